/*
 * Lets the user pick one string from a set of choices in a combo box. Each choice is displayed
 * through WindowHelper.GetModelUIName while the raw string is kept in the item's Tag. DlgResult
 * reports the outcome: the chosen Tag on OK, or an empty string on Cancel. Closing is vetoed while
 * the Cancel button is disabled; otherwise the window hides as it closes.
 */
using SW.Common.Configs.Sections;
using SW.Common.Logger;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using SW.Common.Helpers;
using System.ComponentModel;
using SW.Common.Helpers.Validate;

namespace DORVODOR
{
    /// <summary>
    /// Interaction logic for ModelSelectionForm.xaml
    /// </summary>
    public partial class ModelSelectionForm : Window
    {
        public System.Action<object, CancelEventArgs> ClosingDelegate { get; set; }
        public System.Action<object> CancellationDelegate { get; set; }
        public string DlgResult;

        public ModelSelectionForm(System.Collections.IEnumerable choices, DorvodorConfigurationSection dorvodor, string selectedValue = "")
        {
            //Modify Resources Locale based on Actual Selection
            ResourceHelper.LoadResources(this.Resources);
            
            //Initialize the New Window
            InitializeComponent();

            FillSelectionCombo(choices, dorvodor);

            //Verify/Update the selected value
            var selectedIndex = 0;
            var itemIndex = 0;
            // Finds the first item whose Tag equals selectedValue, ignoring case; with no match,
            // or an empty selectedValue, the first item is selected.
            if (!String.IsNullOrWhiteSpace(selectedValue))
            {
                foreach (System.Windows.Controls.ComboBoxItem item in cmbModel.Items)
                {
                    if (item.Tag.ToString().Equals(selectedValue, StringComparison.OrdinalIgnoreCase))
                    {
                        selectedIndex = itemIndex;
                        break;
                    }
                    else
                    {
                        itemIndex++;
                    }
                }
            }
            cmbModel.SelectedIndex = selectedIndex;
        }

        private void FillSelectionCombo(System.Collections.IEnumerable choices, DorvodorConfigurationSection dorvodor)
        {
            // Each element is cast to String, so the enumerable must hold only strings.
            foreach (String choice in choices)
            {
                var item = new System.Windows.Controls.ComboBoxItem();
                item.Content = Helpers.WindowHelper.GetModelUIName(choice, dorvodor);
                item.Tag = choice;
                cmbModel.Items.Add(item);
            }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // This is called when the OK Button is pressed.
            // We return a selection and try to close the dialog.
            this.DlgResult = (cmbModel.SelectedItem as ComboBoxItem)?.Tag.ToString();
                this.Close();
            
        }

        /// <summary>
        /// While Cancel is disabled, every close attempt is canceled, including the one from OK,
        /// even though DlgResult has already been set.
        /// </summary>
        private void Window_Closing(System.Object sender, System.ComponentModel.CancelEventArgs e)
        {
            if(!btnCancel.IsEnabled)
            {
                e.Cancel = true;
            }
            else
            {
                this.Hide();
            }
        }
        
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // An empty string distinguishes cancel from an OK selection.
            this.DlgResult = "";
            this.Close();
        }
    }
}
