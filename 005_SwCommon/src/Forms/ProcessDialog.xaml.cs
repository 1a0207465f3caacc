/*
 * The progress window itself, which passes its events on to two delegates set by its owner. The
 * cancel button shows the Cancelling text and calls CancellationDelegate. A close request is
 * refused while the cancel button is disabled; otherwise the window hides and passes the request
 * to ClosingDelegate, which can still refuse it.
 */
using SW.Common.Helpers;
using System;
using System.ComponentModel;
using System.Windows;

namespace SW.Common.Forms
{
    public partial class ProcessDialog : Window
    {
        public Action<object, CancelEventArgs> ClosingDelegate { get; set; }

        public Action<object> CancellationDelegate { get; set; }

        public ProcessDialog()
        {
            InitializeComponent();
        }

        private void btnEdfCancel_Click(object sender, RoutedEventArgs e)
        {
            Action action = () => btnCancel.Content = ResourceHelper.GetResourceString("Cancelling");
            Dispatcher.BeginInvoke(action);
            CancellationDelegate?.Invoke(sender);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!btnCancel.IsEnabled)
            {
                e.Cancel = true;
            }
            else
            {
                Hide();
                ClosingDelegate?.Invoke(sender, e);
            }
        }
    }
}
