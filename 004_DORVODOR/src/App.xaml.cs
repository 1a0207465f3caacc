/*
 * Runs startup only after scanning the process command-line arguments, whose first entry is the
 * executable path. Any argument exactly equal to "/q" requests shutdown before the base startup
 * runs.
 */
using System;
using System.Windows;
using SW.Common.Logger;

namespace DORVODOR
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            ProcessCommandLineArgs();
            base.OnStartup(e);
        }

        private void ProcessCommandLineArgs()
        {
            var args = Environment.GetCommandLineArgs();
            foreach (var s in args)
            {
                if (s=="/q")
                {
                    Shutdown();
                }
            }
        }
    }
}
