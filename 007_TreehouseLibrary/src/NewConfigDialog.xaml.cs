using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TreehouseModel;

namespace TreehouseLibrary
{
    /// <summary>
    /// Interaction logic for NewConfigDialog.xaml
    /// </summary>
    public partial class NewConfigDialog : Window
    {
        #region Member Variables

        private DocumentNode documentAddingTo; // The document we're adding a configuration to.

        #endregion

        #region Public Properties

        /// <summary>
        /// If the dialog was approved, finalName holds the name the user chose for the new configuration.  Otherwise this is an empty string.
        /// </summary>
        public String FinalName
        {
            get;
            private set;
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="documentAddingTo">The document node we want to add a new configuration to.</param>
        public NewConfigDialog(DocumentNode documentAddingTo)
        {
            // FinalName is empty unless a name passes VerifyName, so callers can treat an empty
            // string as a cancel, including when the window is closed another way.
            InitializeComponent();

            this.documentAddingTo = documentAddingTo;

            FinalName = "";
            ConfigNameTextBox.Focus();
        }

        #endregion

        #region Private Methods

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);

            // Return and Escape are handled in the preview pass, ahead of the text box. An invalid
            // name on Return leaves the dialog open and the key unhandled.
            if (e.Key == Key.Return)
            {
                if (VerifyName())
                {
                    FinalName = ConfigNameTextBox.Text;
                    e.Handled = true;
                    this.Close();
                }
            }
            else if (e.Key == Key.Escape)
            {
                FinalName = "";
                e.Handled = true;
                this.Close();
            }
        }

        /// <summary>
        /// Ensures that the configuration name is acceptable before closing this dialog.
        /// </summary>
        /// <returns>True if the name is acceptable.</returns>
        private Boolean VerifyName()
        {
            String configName = ConfigNameTextBox.Text;

            // Verify the configuration name
            if (configName == "")
            {
                MessageBox.Show(Application.Current.FindResource("Configuration name is empty.").ToString());
                return false;
            }

            if (configName.Contains("@") || configName.Contains("/"))
            {
                MessageBox.Show(Application.Current.FindResource("Configuration name cannot contain the '@' or '/' characters.").ToString());
                return false;
            }

            // Duplicates are checked without regard to case, using the invariant culture, against
            // the target document's existing configurations; the message shows the existing
            // spelling.
            foreach (Configuration config in documentAddingTo.Configurations())
            {
                if (configName.ToLowerInvariant() == config.Name.ToLowerInvariant())
                {
                    MessageBox.Show(String.Format(Application.Current.FindResource("Configuration {0} already exists.").ToString(), config.Name));
                    return false;
                }
            }

            return true;
        }
        #endregion

        #region Event Handlers

        private void OkayButton_Click(object sender, RoutedEventArgs e)
        {
            if (VerifyName() == false)
            {
                return;
            }

            FinalName = ConfigNameTextBox.Text;
            this.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            FinalName = "";
            this.Close();
        }

        #endregion
    }
}
