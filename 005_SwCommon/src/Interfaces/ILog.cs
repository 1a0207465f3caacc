/*
 * Logging contract with leveled message methods, format variants that take params arguments, an
 * error counter and a configured level. Initialize takes a module name and a severity and returns
 * a string. WorkingDir returns a directory string for the given name.
 */
using System;
using System.Diagnostics;

namespace SW.Common.Interfaces
{
    public interface ILog
    {
        int ErrorsCount { get; set; }
        SourceLevels LogLevel { get; }
        String FileName { get; }

        String WorkingDir(string name);
        String Initialize(string module, SourceLevels severity);
        void ToLog(TraceEventType eventType, string message);
        void Debug(string message);
        void Info(string message);
        void Warn(string message);
        void Error(string message);
        void Fatal(string message);

        void DebugFormat(string message, params object[] args);
        void InfoFormat(string message, params object[] args);
        void ErrorFormat(string message, params object[] args);
        void WarnFormat(string message, params object[] args); 
        void FatalFormat(string message, params object[] args);
    }
}
