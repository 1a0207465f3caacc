namespace TreehouseLibrary
{
    // System namespaces
    using System.Windows;

    /// <summary>
    /// Interaction logic for OverwriteDialog.xaml
    /// </summary>
    public partial class OverwriteDialog : Window
    {
        private string filename;

        /// <summary>
        /// What did the user select
        /// </summary>
        public enum OverwriteResultType
        {
            /// <summary>
            /// User selected No
            /// </summary>
            No,
            /// <summary>
            /// User selected No To All
            /// </summary>
            NoToAll,
            /// <summary>
            /// User selected Yes
            /// </summary>
            Yes,
            /// <summary>
            /// User selected Yes To All
            /// </summary>
            YesToAll,
        }

        /// <summary>
        /// Starts as No; Cancel does not change it.
        /// </summary>
        private OverwriteResultType overwriteResult;

        public OverwriteDialog()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// File that will be overwritten
        /// </summary>
        public string Filename
        {
            set
            {
                this.filename = value;
                // The resource text must contain {0} for the file name; FindResource throws if the
                // key is missing.
                this.userPrompt.Text = string.Format(Application.Current.FindResource("File {0} already exists on disk. Overwrite?").ToString(), this.filename);
            }

            get
            {
                return this.filename;
            }
        }

        /// <summary>
        /// User selection from the dialog
        /// </summary>
        public OverwriteResultType OverwriteResult
        {
            set
            {
                this.overwriteResult = value;
            }

            get
            {
                return this.overwriteResult;
            }
        }

        private void yesButton_Click(object sender, RoutedEventArgs e)
        {
            this.OverwriteResult = OverwriteResultType.Yes;
            // Every answer button sets DialogResult true, so the actual choice is read from
            // OverwriteResult.
            this.DialogResult = true;
            this.Close();
        }

        private void yesToAllButton_Click(object sender, RoutedEventArgs e)
        {
            this.OverwriteResult = OverwriteResultType.YesToAll;
            this.DialogResult = true;
            this.Close();
        }

        private void noButton_Click(object sender, RoutedEventArgs e)
        {
            this.OverwriteResult = OverwriteResultType.No;
            this.DialogResult = true;
            this.Close();
        }

        private void noToAll_Click(object sender, RoutedEventArgs e)
        {
            this.OverwriteResult = OverwriteResultType.NoToAll;
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// DialogResult stays unset here, so ShowDialog returns false; callers should check that
        /// before reading OverwriteResult.
        /// </summary>
        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
