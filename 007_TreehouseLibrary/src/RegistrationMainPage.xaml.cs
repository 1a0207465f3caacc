/*
 * Code-behind for the first registration page; it binds to the running application and either
 * navigates on to the form page or closes its host window.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace TreehouseLibrary
{
    public partial class RegistrationMainPage : Page
    {
        public RegistrationMainPage()
        {
            // Set before InitializeComponent so bindings created while loading the XAML resolve
            // against the application.
            this.DataContext = Application.Current;
            
            this.InitializeComponent();
        }

        private void Next_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Uri("RegistrationFormPage.xaml", UriKind.Relative));
        }

        private void RegisterLater_Click(object sender, RoutedEventArgs e)
        {
            Window window = Window.GetWindow(this);
            window.Close();
        }


    }
}
