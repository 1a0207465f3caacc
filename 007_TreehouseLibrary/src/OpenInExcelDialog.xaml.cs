/*
 * A modal OK/Cancel dialog whose result comes from DialogResult, plus a help button that opens the
 * file returned by VisualTreeViewer.TreehouseHelpFile in the program associated with it.
 */
using System.Windows.Controls;
using System.Windows;
using System.Diagnostics;

namespace TreehouseLibrary
{
    /// <summary>
    /// Interaction logic for OpenInExcelDialog.xaml
    /// </summary>
    public partial class OpenInExcelDialog : Window
    {

        public OpenInExcelDialog()
        {
            InitializeComponent();

        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
        private void oKButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void helpButton_Click(object sender, RoutedEventArgs e)
        {
            // Help does nothing unless a window owns the dialog.
            Window window = this.Owner;

            if (window == null)
                return;

            string fileName = VisualTreeViewer.TreehouseHelpFile();

            // If the file fails to open, a localized error message followed by the file path is
            // shown instead of an exception.
            try
            {
                System.Diagnostics.Process.Start(fileName);
            }
            catch
            {
                MessageBox.Show(Application.Current.FindResource("Error opening file.").ToString() + "\n" + fileName);
            }
        }
    }
}
