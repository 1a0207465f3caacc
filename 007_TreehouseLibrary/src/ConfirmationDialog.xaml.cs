/*
 * A modal yes/no window: the caller sets the message and confirmation texts, shows it, then reads
 * the result and the "don't show again" check box.
 */
using System.Windows.Controls;
using System.Windows;

namespace TreehouseLibrary
{
    /// <summary>
    /// Asks the user to confirm an action.
    /// </summary>
    public partial class ConfirmationDialog : Window
    {
        public CheckBox DontShowAgainCheckBox { get { return DontShowAgainCheck; } }

        public ConfirmationDialog()
        {

            this.InitializeComponent();
        }

        /// <summary>
        /// Setting DialogResult closes the window and makes ShowDialog return true. The no button
        /// returns false the same way.
        /// </summary>
        private void yeButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void noButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        public string MessageText
        {
            set
            {
                this.MessageTextBlock.Text = value;
            }
        }

        public string ConfirmationText
        {
            set
            {
                this.ConfirmationTextBlock.Text = value;
            }
        }

    }
}
