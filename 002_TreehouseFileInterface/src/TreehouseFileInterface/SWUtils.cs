/*
 * Finds or launches a SOLIDWORKS instance over COM and wraps it in an SWApp, keeping the last
 * wrapper in a static field. GetSolidworksApp attaches to a running instance or starts one, then
 * polls until it is ready; GetRunningSolidWorksApp only attaches. SWApp calls ReleaseSWAppObject
 * from its DestroyNotify handler, which clears the cached wrapper. IsFileOpen checks for the
 * process first, then attaches and asks SOLIDWORKS about the document.
 */
using System;
using System.Windows;
using System.Diagnostics;
using System.Runtime.InteropServices;
using TreehouseObjectLib;

namespace TreehouseFileInterface
{
    public class SWUtils
    {
        /// <summary>
        /// Last wrapper handed out by either getter; set back to null when SOLIDWORKS signals it is
        /// being destroyed.
        /// </summary>
        private static SWApp swApp = null;

        public static void ReleaseSWAppObject()
        {
            swApp = null;
        }

        public static SWApp GetRunningSolidWorksApp( AppSettings settings )
        {
            string swName = @"SldWorks.Application";
            SolidWorks.Interop.sldworks.SldWorks sw = null;
            try
            {
                // Throws when no instance is registered as running; the empty catch leaves sw
                // null.
                sw = Marshal.GetActiveObject(swName) as SolidWorks.Interop.sldworks.SldWorks;
            }
            catch { }

            if( sw != null )
            {
                // Passes false for startedProcess so SWApp.Exit and its finalizer leave an
                // instance this code did not launch running.
                swApp = new SWApp(sw, false, settings);
            }

            return swApp;
        }

        public static SWApp GetSolidworksApp( AppSettings settings )
        {
            string swName = @"SldWorks.Application";
            SolidWorks.Interop.sldworks.SldWorks sw = null;
            bool didStartSw = false;
            
            // 1 sec/attempt, ~3 minutes if things are really slow...
            TimeSpan attemptPeriod     = new TimeSpan(0, 0, 1);
            TimeSpan totalAttemptPeriod = new TimeSpan(0, 3, 0);
            TimeSpan totalWaited = TimeSpan.Zero;

            // The first failed pass starts SOLIDWORKS once; later passes sleep one second each, so
            // the limit is reached after 181 waits (181 s > 180 s).
            while (sw == null)
            {
                try
                {
                    sw = Marshal.GetActiveObject(swName) as SolidWorks.Interop.sldworks.SldWorks;
                }
                catch { }
                if (sw == null && !didStartSw && String.IsNullOrEmpty(SolidWorksPath.SolidWorksExecutablePath))
                {
                    // No executable is named: the application is created by its ProgId; when that
                    // fails too, the check after the loop gives the message.
                    try { sw = Activator.CreateInstance(Type.GetTypeFromProgID(swName)) as SolidWorks.Interop.sldworks.SldWorks; }
                    catch { }
                    didStartSw = true;
                    if (sw == null)
                        break;
                }
                if (sw == null)
                {
                    if (!didStartSw)
                    {
                        Process p = new Process {StartInfo =
                        {FileName = SolidWorksPath.SolidWorksExecutablePath, WindowStyle = ProcessWindowStyle.Minimized}};
                        p.Start();
                        didStartSw = true;

                    }
                    System.Threading.Thread.Sleep(attemptPeriod);
                    totalWaited += attemptPeriod;

                    if (totalWaited > totalAttemptPeriod) // ~3 minute timeout
                        break;
                }
                if (sw != null)
                {
                    // Once attached, blocks until SOLIDWORKS reports startup finished, so callers
                    // get a usable instance.
                    while (!sw.StartupProcessCompleted)
                    {
                        System.Threading.Thread.Sleep(10);
                    }
                }
            }
           
            // Reached after the timeout, or after creation by ProgId failed.
            if (sw == null)
            {
                var msg = Application.Current.FindResource("Treehouse failed to find or launch an appropriate version of SOLIDWORKS.") + "";
                throw new Exception(msg);
            }

            // didStartSw is true when this call launched the process or created it by ProgId,
            // which lets SWApp.Exit close it later.
            swApp = new SWApp(sw, didStartSw, settings);
            return swApp;
        }

        public static bool IsSolidWorksRunning
        {
            get
            {
                return Process.GetProcessesByName("SLDWORKS").Length > 0;
            }
        }
        
        public static bool IsFileOpen(string filename, AppSettings settings)
        {
            if (!SWUtils.IsSolidWorksRunning)
                return false;

            SWApp swApp = SWUtils.GetRunningSolidWorksApp(settings);

            if( swApp == null )
            {
                return false;
            }

            return swApp.TheApp.GetOpenDocument(filename) != null;
        }

        public static bool IsSWInstalled()
        {
            return !String.IsNullOrEmpty(SolidWorksPath.SolidWorksExecutablePath)
                && !RegistryUtils.StandaloneInstanceEnabled();
        }
    }
}
