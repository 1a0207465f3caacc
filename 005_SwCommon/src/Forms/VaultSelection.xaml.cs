/*
 * Modal vault chooser. The constructor fills a combo box with the given choices and preselects
 * one, and the buttons store the result in DlgResult before closing. A close is refused while the
 * Cancel button is disabled.
 */
using SW.Common.Helpers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace SW.Common.Forms
{
    /// <summary>
    /// Interaction logic for VaultSelection.xaml
    /// </summary>
    public partial class VaultSelection: Window
    {
        public Action<object, CancelEventArgs> ClosingDelegate { get; set; }

        public Action<object> CancellationDelegate { get; set; }

        public string DlgResult;
        public VaultSelection(IEnumerable choices, string selectedValue = "" )
        {
            ResourceHelper.LoadResources(Resources);
            InitializeComponent();
            cmbVault.ItemsSource = choices;
            int selectedIndex = 0;
            int currentIndex = 0;
            if (!string.IsNullOrWhiteSpace(selectedValue))
            {
                // Each choice is cast to string. Matching ignores case, and an unknown or blank
                // selectedValue leaves the first item selected, e.g. "vault2" in [Vault1, Vault2]
                // selects index 1.
                foreach (string item in cmbVault.ItemsSource)
                {
                    if (item.Equals(selectedValue, StringComparison.OrdinalIgnoreCase))
                    {
                        selectedIndex = currentIndex;
                        break;
                    }
                    ++currentIndex;
                }
            }

            cmbVault.SelectedIndex = selectedIndex;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected, this yields null rather than "".
            DlgResult = cmbVault.SelectedItem?.ToString(); 
            Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if(!btnCancel.IsEnabled)
            {
                e.Cancel= true;
                return;
            }
            Hide();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DlgResult = "";
            Close();
        }
    }
}
