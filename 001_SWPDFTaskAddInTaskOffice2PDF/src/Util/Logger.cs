using System;
using System.IO;

namespace SWPDFTaskAddIn.Task.Office2PDF.Util
{
    /// <summary>
    /// The add-in's log: one file per task run (the process that runs the task) in the log folder
    /// under the user's temp folder. The run files it into the vault when it ends.
    /// </summary>
    public static class Logger
    {
        public enum LogLevel
        {
            Info,
            Warning,
            Error
        }

        private static readonly object sync = new object();
        private static readonly string fileName = "Office2PDF_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + "_" + Guid.NewGuid().ToString("N") + ".log";

        public static string GetFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "SWPDFTaskAddIn", "Logs");
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static string GetFileName()
        {
            return fileName;
        }

        public static void LogMsg(string msg, LogLevel level)
        {
            lock (sync)
            {
                File.AppendAllText(Path.Combine(GetFolder(), fileName), string.Format("{0:yyyy-MM-dd HH:mm:ss} [{1}] {2}{3}", DateTime.Now, level, msg, Environment.NewLine));
            }
        }
    }
}
