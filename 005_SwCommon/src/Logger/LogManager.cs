using SW.Common.Configs;
using SW.Common.Configs.Sections;
using SW.Common.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace SW.Common.Logger
{
    /// <summary>
    /// Hands out one file logger per module name. Settings come from the log section of the
    /// initialized SWPDMConfigManager, or the section defaults where no log section is loaded.
    /// </summary>
    public static class LogManager
    {
        /// <summary>
        /// One stamp per process run: every module writes "module_stamp.log" for this run.
        /// </summary>
        internal static readonly string RunStamp = DateTime.Now.ToString("yyyyMMdd-HHmmss-fff");
        private const int StampLength = 19;
        private static readonly Dictionary<string, ILog> loggers = new Dictionary<string, ILog>();
        private static LogConfigurationSection _settings;
        private static object _settingsProvider;

        public static ILog GetLogger(string name = null)
        {
            name = string.IsNullOrWhiteSpace(name) ? (Assembly.GetEntryAssembly()?.GetName().Name ?? "SW.Common") : name;
            lock (loggers)
            {
                if (!loggers.TryGetValue(name, out var logger))
                {
                    logger = new FileLog(name);
                    loggers[name] = logger;
                }
                return logger;
            }
        }

        /// <summary>
        /// Read again whenever SWPDMConfigManager gets another provider. Defaults are set first, so
        /// a logger used while the section loads does not read it twice.
        /// </summary>
        internal static LogConfigurationSection Settings()
        {
            var provider = SWPDMConfigManager.GetConfigProvider();
            if (_settings == null || provider != _settingsProvider)
            {
                _settingsProvider = provider;
                _settings = new LogConfigurationSection();
                if (provider != null)
                {
                    try
                    {
                        _settings = SWPDMConfigManager.LogConfig() ?? _settings;
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return _settings;
        }

        /// <summary>
        /// "Info" is the form the settings window writes; other values are SourceLevels names.
        /// </summary>
        internal static SourceLevels ParseSeverity(string severity)
        {
            if ("Info".Equals(severity, StringComparison.OrdinalIgnoreCase))
            {
                return SourceLevels.Information;
            }
            return Enum.TryParse(severity, true, out SourceLevels level) ? level : SourceLevels.All;
        }

        internal static string LogDirectory()
        {
            return Environment.ExpandEnvironmentVariables(Settings().DestinationDirectory ?? string.Empty);
        }

        public static void CleanupOldLogs()
        {
            CleanupOldLogs(null);
        }

        /// <summary>
        /// Keeps the StoryDepth newest logs of each module and deletes the older ones. The set names
        /// the modules to clean; null cleans every module.
        /// </summary>
        public static void CleanupOldLogs(HashSet<string> modules)
        {
            string directory = LogDirectory();
            if (!Directory.Exists(directory))
            {
                return;
            }
            int storyDepth = Math.Max(Settings().StoryDepth, 0);
            var logs = Directory.GetFiles(directory, "*.log")
                .Select(file => new { file, name = Path.GetFileNameWithoutExtension(file) })
                .Where(log => log.name.Length > StampLength + 1 && log.name[log.name.Length - StampLength - 1] == '_')
                .GroupBy(log => log.name.Substring(0, log.name.Length - StampLength - 1))
                .Where(group => modules == null || modules.Contains(group.Key));
            foreach (var group in logs)
            {
                foreach (var old in group.OrderByDescending(log => log.name.Substring(log.name.Length - StampLength), StringComparer.Ordinal).Skip(storyDepth))
                {
                    try
                    {
                        File.Delete(old.file);
                    }
                    catch (IOException)
                    {
                    }
                    catch (UnauthorizedAccessException)
                    {
                    }
                }
            }
        }
    }
}
