using SW.Common.Configs;
using SW.Common.Configs.Elements;
using SW.Common.Configs.Providers;
using SW.Common.Configs.Sections;
using SW.Common.Logger;
using System;
using System.Collections.Generic;
using System.Text;

namespace SW.Common.Configs
{
    /// <summary>
    /// Configuration manager for SWPDM configs.
    /// This manager is intended to be used only by SW Connector.
    /// </summary>
    public class SWPDMConfigManager
    {
        #region Constants
        public const string SWE = "swe";
        public const string EPDM = "epdm";
        const string DORVODOR = "dorvodor";
        const string LOG = "log";
        public const string USER = "user";
        public const string SWE_SWPDM = "swe-swpdm";
        const string DEFAULT_CONFIGS_PATH = "SW.Common";
        public const string SWPDM_DICTIONARY_NAME = "SWE_SWEPDM_Connector_Settings";
        #endregion

        #region Private members
        protected static Dictionary<string, BasicConfigSection> configSections;
        private static BasicConfigProvider _configProvider;
        private static bool _readFromResourceIfAbsent;
        #endregion

        #region Initialization
        /// <summary>
        /// Initializes config manager with default config provider. 
        /// </summary>
        public static void Init(BasicConfigProvider defaultConfigProvider, bool readFromResourceIfAbsent = false)
        {
            _configProvider = defaultConfigProvider;
            _readFromResourceIfAbsent = readFromResourceIfAbsent;
            // Re-running Init drops every cached section.
            configSections = new Dictionary<string, BasicConfigSection>();
        }

        /// <summary>
        /// Get current configuration provider
        /// </summary>
        public static BasicConfigProvider GetConfigProvider()
        {
            return _configProvider;
        }
        #endregion

        #region Getting SolidWorks settings
        /// <summary>
        /// Gets SolidWorks settings.
        /// </summary>
        /// <param name="forceRead">
        /// Forces to read settings from a config file even if they were previously read
        /// and cached.
        /// </param>
        public static SweConfigurationSection SweConfig(bool forceRead = false)
        {
            var section = GetConfigurationSection(GetConfigName(SWE_SWPDM), SWE, forceRead);
            return section as SweConfigurationSection;
        }

        /// <summary>
        /// Gets EPDM settings.
        /// </summary>
        /// <param name="forceRead">
        /// Forces to read settings from a config file even if they were previously read
        /// and cached.
        /// </param>
        public static EpdmConfigurationSection EpdmConfig(bool forceRead = false)
        {
            var section = GetConfigurationSection(GetConfigName(SWE_SWPDM), EPDM, forceRead);
            return section as EpdmConfigurationSection;
        }

        /// <summary>
        /// Gets DORVODOR configuration.
        /// </summary>
        /// <param name="forceRead">
        /// Forces to read settings from a config file even if they were previously read
        /// and cached.
        /// </param>
        public static DorvodorConfigurationSection DorvodorConfig(bool forceRead = false)
        {
            var section = GetConfigurationSection(GetConfigName(DORVODOR), DORVODOR, forceRead);
            return section as DorvodorConfigurationSection;
        }

        /// <summary>
        /// Gets log settings.
        /// </summary>
        /// <param name="forceRead">
        /// Forces to read settings from a config file even if they were previously read
        /// and cached.
        /// </param>
        public static LogConfigurationSection LogConfig(bool forceRead = false)
        {
            var section = GetConfigurationSection(GetConfigName(LOG), LOG, forceRead);
            return section as LogConfigurationSection;
        }

        public static UserConfigurationSection UserConfig(bool forceRead = false)
        {
            var section = GetConfigurationSection(GetConfigName(USER), USER, forceRead);
            return section as UserConfigurationSection;
        }
        #endregion

        #region Private methods        
        /// <summary>
        /// Returns the cached section unless forceRead. A missing section can fall back to embedded
        /// resources; null results are never cached, so they are reread next time.
        /// </summary>
        private static BasicConfigSection GetConfigurationSection(string sourceName, string sectionKey, bool forceRead)
        {
            if (_configProvider == null || configSections == null)
            {
                throw new ArgumentException("Config manager is not initialized. Call Init first");
            }

            if (!forceRead && configSections.ContainsKey(sectionKey))
            {
                return configSections[sectionKey];
            }

            var section = _configProvider.LoadConfigSection(sourceName, sectionKey);
            if (section == null && _readFromResourceIfAbsent)
            {
                section = ConfigProviderFactory
                    .GetResourceConfigProvider(DEFAULT_CONFIGS_PATH)
                    .LoadConfigSection(sourceName, sectionKey);
            }
            if (section != null)
            {
                configSections[sectionKey] = section;
            }

            return section;
        }

        /// <summary>
        /// For example, "user" gives "user.config".
        /// </summary>
        public static string GetConfigName(string sectionKey)
        {
            return $"{sectionKey}.config";
        }

        public static void SaveConfigurationSection(BasicConfigSection section)
        {
            if (_configProvider == null)
            {
                throw new ArgumentException("Config manager is not initialized. Call Init first");
            }
            _configProvider.SaveConfigSection(GetConfigName(section.GetSectionName()), section);
        }
        /// <summary>
        /// SWE and EPDM sections share one file, so both are written together under one root;
        /// saving only one would drop the other.
        /// </summary>
        public static void SaveSWPDMConfiguration(SweConfigurationSection sweConfig, EpdmConfigurationSection epdmConfig, BasicConfigProvider configProvider = null)
        {
            if (configProvider == null)
            {
                configProvider = _configProvider;
            }

            if (configProvider == null)
            {
                throw new ArgumentException("Config manager is not initialized. Call Init first or pass correct config provider");
            }

            string configName = GetConfigName(SWE_SWPDM);
            string sweConfigString = configProvider.SerializeSectionToString(sweConfig);
            string epdmConfigString = configProvider.SerializeSectionToString(epdmConfig);

            var stb = new StringBuilder();
            stb.AppendLine(@"<?xml version=""1.0"" encoding=""utf-8"" ?>")
                .AppendLine("<swe-swpdm>")
                .AppendLine(sweConfigString)
                .AppendLine(epdmConfigString)
                .AppendLine("</swe-swpdm>");

            configProvider.SaveConfig(configName, stb.ToString());
        }
        #endregion
    }
}
