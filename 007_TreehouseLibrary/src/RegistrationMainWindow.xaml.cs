/*
 * Code-behind for the registration window, whose two buttons both close it; only the
 * register-later button sets DialogResult to false, which a ShowDialog caller receives.
 */
using System.Windows;
using System.Windows.Controls;

namespace TreehouseLibrary
{
    public partial class RegistrationMainWindow : Window
    {
        public RegistrationMainWindow()
        {
            this.InitializeComponent();
        }

        private void Next_Click(object sender, RoutedEventArgs e)
        {
            // The RegistrationMainPage built here is never shown; the window only hides and closes.
            RegistrationMainPage theReg = new RegistrationMainPage();
            this.Hide();
            this.Close();
        }

        private void RegisterLater_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult requires the window to have been opened with ShowDialog.
            this.DialogResult = false;
            this.Close();
        }


    }
}
