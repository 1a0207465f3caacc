using SW.Common.Interfaces;
using System;
using System.Diagnostics;
using System.IO;

namespace SW.Common.Logger
{
    /// <summary>
    /// ILog writing one line a message into "module_stamp.log" in the log folder, at or above the
    /// severity set by Initialize or, without it, by the log section.
    /// </summary>
    public class FileLog : ILog
    {
        /// <summary>
        /// This lock is static, so appends from every FileLog in the process are serialized. It
        /// does not coordinate with other processes.
        /// </summary>
        private static readonly object fileLock = new object();
        private string _module;
        /// <summary>
        /// Null until Initialize is called. Until then the severity is read from the log section on
        /// every call.
        /// </summary>
        private SourceLevels? _severity;

        public FileLog(string module)
        {
            _module = module;
        }

        public int ErrorsCount { get; set; }

        public SourceLevels LogLevel
        {
            // Read each time, so a changed settings provider takes effect without a new logger.
            get { return _severity ?? LogManager.ParseSeverity(LogManager.Settings().Severity); }
        }

        public string FileName
        {
            // Rebuilt on each call, so a changed log directory applies to the next line.
            get { return Path.Combine(WorkingDir(null), $"{_module}_{LogManager.RunStamp}.log"); }
        }

        /// <summary>
        /// The log folder, or its subfolder of that name.
        /// </summary>
        public string WorkingDir(string name)
        {
            string directory = LogManager.LogDirectory();
            return string.IsNullOrEmpty(name) ? directory : Path.Combine(directory, name);
        }

        /// <summary>
        /// Returns the file the logger writes to.
        /// </summary>
        public string Initialize(string module, SourceLevels severity)
        {
            _module = module;
            _severity = severity;
            return FileName;
        }

        public void ToLog(TraceEventType eventType, string message)
        {
            // Errors are counted before the severity filter, so they count even when not written.
            if (eventType == TraceEventType.Error || eventType == TraceEventType.Critical)
            {
                ErrorsCount++;
            }
            // SourceLevels is a mask of TraceEventType bits. Warning is 7 (Critical 1, Error 2,
            // Warning 4), so an Information event (8) gives 0 and is dropped. Information is 15,
            // which still drops Verbose (16).
            if (((int)LogLevel & (int)eventType) == 0)
            {
                return;
            }
            string fileName = FileName;
            string directory = Path.GetDirectoryName(fileName);
            string line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{eventType}] {message}{Environment.NewLine}";
            lock (fileLock)
            {
                // An empty log directory makes the name relative, and the file lands in the
                // current directory.
                if (!string.IsNullOrEmpty(directory))
                {
                    // Does nothing when the folder already exists.
                    Directory.CreateDirectory(directory);
                }
                // Opens and closes the file for every line. IO failures reach the caller.
                File.AppendAllText(fileName, line);
            }
        }

        public void Debug(string message) { ToLog(TraceEventType.Verbose, message); }
        public void Info(string message) { ToLog(TraceEventType.Information, message); }
        public void Warn(string message) { ToLog(TraceEventType.Warning, message); }
        public void Error(string message) { ToLog(TraceEventType.Error, message); }
        public void Fatal(string message) { ToLog(TraceEventType.Critical, message); }

        /// <summary>
        /// Formatting happens before the severity filter, and bad placeholders throw
        /// FormatException.
        /// </summary>
        public void DebugFormat(string message, params object[] args) { Debug(string.Format(message, args)); }
        public void InfoFormat(string message, params object[] args) { Info(string.Format(message, args)); }
        public void ErrorFormat(string message, params object[] args) { Error(string.Format(message, args)); }
        public void WarnFormat(string message, params object[] args) { Warn(string.Format(message, args)); }
        public void FatalFormat(string message, params object[] args) { Fatal(string.Format(message, args)); }
    }
}
