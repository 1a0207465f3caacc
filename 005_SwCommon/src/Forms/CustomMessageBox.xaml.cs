using SW.Common.Helpers;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SW.Common.Forms
{
    public partial class CustomMessageBox : Window
    {
        /// <summary>
        /// Must be set before the window loads, because Window_Loaded reads it only once to decide
        /// whether the log row is shown.
        /// </summary>
        public string LogFileLocation;
        internal string Caption
        {
            get { return Title; }
            set { Title = value; }
        }
        internal string Message
        {
            get { return TextBlock_Message.Text; }
            set { TextBlock_Message.Text = value; }
        }
        internal string OkButtonText
        {
            get { return lblOk.Content.ToString(); }
            // The label gets the value after UiHelper.AddKeyAccellerator has processed it, so the
            // getter returns that label content as text, which need not equal the string passed
            // in.
            set { lblOk.Content = UiHelper.AddKeyAccellerator(value); }
        }
        internal string CancelButtonText
        {
            get { return lblCancel.Content.ToString(); }
            set { lblCancel.Content = UiHelper.AddKeyAccellerator(value); }
        }
        internal string YesButtonText
        {
            get { return lblYes.Content.ToString(); }
            set { lblYes.Content = UiHelper.AddKeyAccellerator(value); }
        }
        internal string NoButtonText
        {
            get { return lblNo.Content.ToString(); }
            set { lblNo.Content = UiHelper.AddKeyAccellerator(value); }
        }
        /// <summary>
        /// Keeps its default, MessageBoxResult.None, when the window closes any other way, such as
        /// through the title-bar close button or the show-log button.
        /// </summary>
        public MessageBoxResult Result { get; set; }

        /// <summary>
        /// Shows only the message with an OK button and no icon, and leaves the window title
        /// unchanged.
        /// </summary>
        internal CustomMessageBox(string message)
        {
            InitializeComponent();
            Message = message;

            Image_MessageBox.Visibility = Visibility.Collapsed;

            DisplayButtons(MessageBoxButton.OK);
        }

        internal CustomMessageBox(string message, string caption)
        {
            InitializeComponent();

            Message = message;
            Caption = caption;

            Image_MessageBox.Visibility = Visibility.Collapsed;

            DisplayButtons(MessageBoxButton.OK);
        }

        internal CustomMessageBox(string message, string caption, MessageBoxButton button)
        {
            InitializeComponent();

            Message = message;
            Caption = caption;

            Image_MessageBox.Visibility = Visibility.Collapsed;

            DisplayButtons(button);
        }

        /// <summary>
        /// In this overload the image is always shown: MessageBoxImage.None falls through to the
        /// Information icon in DisplayImage.
        /// </summary>
        internal CustomMessageBox(string message, string caption, MessageBoxImage image)
        {
            InitializeComponent();

            Message = message;
            Caption = caption;

            DisplayImage(image);
            DisplayButtons(MessageBoxButton.OK);
        }
        internal CustomMessageBox(string message, string caption,
                                               MessageBoxButton button,
                                               MessageBoxImage image)
        {
            InitializeComponent();

            Message = message;
            Caption = caption;
            // DisplayImage below undoes this collapse and makes the image visible for every value,
            // None included.
            Image_MessageBox.Visibility = Visibility.Collapsed;
            DisplayButtons(button);

            DisplayImage(image);
        }

        #region Private Methods
        /// <summary>
        /// Shows exactly the buttons of the chosen set, collapses the rest and focuses OK or Yes.
        /// Any value other than OKCancel, YesNo or YesNoCancel, OK included, gets the single OK
        /// button.
        /// </summary>
        private void DisplayButtons(MessageBoxButton button)
        {
            switch (button)
            {
                case MessageBoxButton.OKCancel:
                    btnOK.Visibility = Visibility.Visible;
                    btnOK.Focus();
                    btnCancel.Visibility = Visibility.Visible;
                    btnYes.Visibility = Visibility.Collapsed;
                    btnNo.Visibility = Visibility.Collapsed;
                    break;
                case MessageBoxButton.YesNo:
                    btnYes.Visibility = Visibility.Visible;
                    btnYes.Focus();
                    btnNo.Visibility = Visibility.Visible;
                    btnOK.Visibility = Visibility.Collapsed;
                    btnCancel.Visibility = Visibility.Collapsed;
                    break;
                case MessageBoxButton.YesNoCancel:
                    btnYes.Visibility = Visibility.Visible;
                    btnYes.Focus();
                    btnNo.Visibility = Visibility.Visible;
                    btnCancel.Visibility = Visibility.Visible;
                    btnOK.Visibility = Visibility.Collapsed;
                    break;
                default:
                    btnOK.Visibility = Visibility.Visible;
                    btnOK.Focus();
                    btnYes.Visibility = Visibility.Collapsed;
                    btnNo.Visibility = Visibility.Collapsed;
                    btnCancel.Visibility = Visibility.Collapsed;
                    break;
            }
        }

        /// <summary>
        /// Maps the image to a System.Drawing system icon and converts it with ToImageSource. The
        /// enum's aliases share values with the cases listed here, so Stop and Hand give the Error
        /// icon and Asterisk gives Information. None also gives Information.
        /// </summary>
        private void DisplayImage(MessageBoxImage image)
        {
            System.Drawing.Icon icon;
            switch (image)
            {
                case MessageBoxImage.Warning:
                    icon = System.Drawing.SystemIcons.Exclamation;
                    break;

                case MessageBoxImage.Error:
                    icon = System.Drawing.SystemIcons.Hand;
                    break;

                case MessageBoxImage.Information:
                    icon = System.Drawing.SystemIcons.Information;
                    break;

                case MessageBoxImage.Question:
                    icon = System.Drawing.SystemIcons.Question;
                    break;
                default:
                    icon = System.Drawing.SystemIcons.Information;
                    break;
            }
            Image_MessageBox.Source = icon.ToImageSource();
            Image_MessageBox.Visibility = Visibility.Visible;
        }
        #endregion

        #region Event Handlers

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.OK;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.Cancel;
            Close();
        }

        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.Yes;
            Close();
        }

        private void btnNo_Click(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.No;
            Close();
        }

        #endregion

        /// <summary>
        /// Collapses the log row and the show-log panel together when LogFileLocation is empty or
        /// whitespace. It then loads resources into the window dictionary through ResourceHelper
        /// and activates the window so it takes focus.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            logRow.Visibility = string.IsNullOrWhiteSpace(LogFileLocation) ? Visibility.Collapsed : Visibility.Visible;
            showLogPanel.Visibility = logRow.Visibility;

            ResourceHelper.LoadResources(Resources);
            this.Activate();
        }

        /// <summary>
        /// Starts Notepad from the Windows folder with the log path as its argument, then closes
        /// the box without setting Result.
        /// </summary>
        private void btnShowLog_Click(object sender, RoutedEventArgs e)
        {
            ProcessHelper.StartProcess(
                Path.Combine(Environment.ExpandEnvironmentVariables("%windir%"), "notepad.exe"),
                LogFileLocation);
            Close();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // The modifiers must be exactly Control, so Ctrl+Shift+C does nothing.
            if (e.Key == Key.C && Keyboard.Modifiers == ModifierKeys.Control)
            {
                Clipboard.SetText(TextBlock_Message.Text);
            }
        }
    }
}
