/*
 * Starts a program without shell execution and without waiting for it to finish. Any start
 * failure, such as a missing file, is swallowed, so the caller gets no signal.
 */
using System.Diagnostics;

namespace SW.Common.Helpers
{
    public class ProcessHelper
    {
        public static void StartProcess(string path, string args = "")
        {
            var info = new ProcessStartInfo();
            info.CreateNoWindow = false;
            info.UseShellExecute = false;
            info.FileName = path;
            info.WindowStyle = ProcessWindowStyle.Normal;
            info.Arguments = args;
            try
            {
                Process.Start(info);
            }
            catch
            {
            }
        }
    }
}
