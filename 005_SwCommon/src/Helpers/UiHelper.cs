/*
 * WPF and WinForms UI helpers. ShowModalDialog runs a WPF window on a new STA thread with its own
 * dispatcher. That thread builds the window and signals. The caller then posts ShowDialog to the
 * window's dispatcher and blocks on Join until closing the window shuts the dispatcher down.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SW.Common.FileReferences;
using Sw.Common.Forms;
using WinFormsApplication = System.Windows.Forms.Application;

namespace SW.Common.Helpers
{
    public static class UiHelper
    {
        internal static ImageSource ToImageSource(this Icon icon)
        {
            return Imaging.CreateBitmapSourceFromHIcon(
                icon.Handle,
                Int32Rect.Empty,
                BitmapSizeOptions.FromEmptyOptions());
        }

        internal static string AddKeyAccellerator(this string input)
        {
            if (input.Contains("_"))
                return input;

            // "Save" becomes "_Save", which makes its first letter the access key; text that
            // already has an underscore anywhere is left alone.
            return "_" + input;
        }


        public static bool ShowMissingPartsDialog(List<FileReferenceDiff> missingPartsList)
        {
            var form = new MissingPartsForm();
            form.SetMissingParts(missingPartsList);
            // ShowDialog returns a nullable bool, so only an explicit true counts.
            return form.ShowDialog() == true;
        }

        /// <summary>
        /// Show modal window in STA Thread
        /// Use only for Modal Dialog Xaml Windows!!!
        /// </summary>
        /// <param name="windowType"> Dialog window xaml type </param>
        /// <param name="ctorParams"> Arguments provided to constructor </param>
        public static object ShowModalDialog(Type windowType, params object[] ctorParams)
        {
            object result = null;

            var _eventStart = new EventWaitHandle(false, EventResetMode.AutoReset);
            Window dialog = null;

            Thread newWindowThread = new Thread(new ParameterizedThreadStart(thread =>
            {
                // windowType must be a Window with a constructor that matches ctorParams.
                dialog = Activator.CreateInstance(windowType, ctorParams) as Window;
                ResourceHelper.LoadResources(dialog.Resources);

                // Shutting the dispatcher down on close ends Dispatcher.Run, which lets the thread
                // exit and Join return.
                dialog.Closed += (sender2, e2) => dialog.Dispatcher.InvokeShutdown();
                _eventStart.Set();
                System.Windows.Threading.Dispatcher.Run();
            }));

            // Set the apartment state
            newWindowThread.SetApartmentState(ApartmentState.STA);
            newWindowThread.Start();

            _eventStart.WaitOne();

            Action showDialog = () =>
            {
                dialog.ShowDialog();
                // The window type must expose a DlgResult member, which is read late-bound. The
                // Join below makes this write visible to the calling thread.
                result = ((dynamic)dialog).DlgResult;
            };

            dialog.Dispatcher.BeginInvoke(showDialog);

            newWindowThread.Join();

            return result;
        }
    }
}
