using System.Windows;

namespace TreehouseFileInterface
{
    public class SWApp
    {
        private SolidWorks.Interop.sldworks.SldWorks theApp;
        private TreehouseObjectLib.AppSettings Settings;
        private bool startedProcess = false;

        public SWApp(SolidWorks.Interop.sldworks.SldWorks app, bool startedProcess, TreehouseObjectLib.AppSettings settings)
        {
            theApp = app;
            this.startedProcess = startedProcess;
            Settings = settings;
            theApp.DestroyNotify += AppDestroyNotify;
        }

        public SolidWorks.Interop.sldworks.SldWorks TheApp
        {
            get { return theApp; }
        }

        /// <summary>
        /// If destroying treehouse, we need to cleanup SolidWorks
        /// </summary>
        /// <returns>1, indicating that sw is shutting down</returns>
        public int AppDestroyNotify()
        {
            SWUtils.ReleaseSWAppObject();
            return 1;
        }

        /// <summary>
        /// Exit the SOLIDWORKS process if it's our duty to clean up. If we didn't
        /// start it or it has other precious data to save, don't kill it.
        /// </summary>
        public void Exit()
        {
            // The process is closed only when this instance launched it and created documents are
            // not meant to stay open for the user.
            if (startedProcess && theApp != null && !Settings.OpenCreatedDocumentsAfterExport)
            {
                theApp.ExitApp();
                // Clearing the reference makes a second Exit, and the finalizer, skip the
                // shutdown.
                theApp = null;
            }
        }

        ~SWApp()
        {
            if (startedProcess && theApp != null && !Settings.OpenCreatedDocumentsAfterExport)
            {
                try
                {
                    // Errors are swallowed because a finalizer must not throw, and the application
                    // may already be gone.
                    theApp.ExitApp();
                }
                catch { }

            }
        }
    }
}
