/*
 * Dialog that edits the shared PropertiesDialog.PropertyNamesList in place: names can be added at
 * the top, deleted, or moved one step up or down. Every handler changes that static list directly,
 * and OK and Cancel only set DialogResult, so Cancel does not undo earlier edits. SelectionChanged
 * enables the move and delete buttons to match the selected position, and OK first tries to add
 * any text still in the box.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace TreehouseLibrary
{
    /// <summary>
    /// Interaction logic for EditCustomPropertyList.xaml
    /// </summary>
    public partial class EditCustomPropertyList : Window
    {
        public EditCustomPropertyList()
        {
            InitializeComponent();

            // The view is bound to the static list itself, so the handlers below change the same
            // list the view shows.
            listView.ItemsSource = PropertiesDialog.PropertyNamesList;
        }

        private void MoveUpBtn_Click(object sender, RoutedEventArgs e)
        {
            int index = listView.SelectedIndex;
            // A move is a remove followed by an insert one slot higher, and the selection then
            // follows the item. With index 2, the item goes to slot 1 and index 1 is selected.
            if (index > 0)
            {
                string temp = PropertiesDialog.PropertyNamesList[index];
                PropertiesDialog.PropertyNamesList.RemoveAt(index);
                PropertiesDialog.PropertyNamesList.Insert(index - 1, temp);
                listView.SelectedIndex = index - 1;

                ListViewItem lstItem = listView.ItemContainerGenerator.ContainerFromIndex(index) as ListViewItem;
                if (lstItem != null)
                {
                    lstItem.Focus();
                }
            }
        }

        private void MoveDownBtn_Click(object sender, RoutedEventArgs e)
        {
            int index = listView.SelectedIndex;
            // A move is allowed only when a later item exists. With 4 items and index 2, 3 < 4
            // holds, so the item moves to slot 3; with index 3, 4 < 4 fails.
            if (index + 1 < PropertiesDialog.PropertyNamesList.Count)
            {
                string temp = PropertiesDialog.PropertyNamesList[index];
                PropertiesDialog.PropertyNamesList.RemoveAt(index);
                PropertiesDialog.PropertyNamesList.Insert(index + 1, temp);
                listView.SelectedIndex = index + 1;

                ListViewItem lstItem = listView.ItemContainerGenerator.ContainerFromIndex(index) as ListViewItem;
                if (lstItem != null)
                {
                    lstItem.Focus();
                }
            }
        }

        /// <summary>
        /// Keeps the buttons in step with the selection, so with nothing selected (index -1)
        /// Delete, Move Up and Move Down are all disabled.
        /// </summary>
        private void listView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int index = listView.SelectedIndex;

            if (index == -1)
            {
                deleteBtn.IsEnabled = false;
            }
            else
            {
                deleteBtn.IsEnabled = true;
            }

            if (index > 0)
            {
                moveUpBtn.IsEnabled = true;
            }
            else
            {
                moveUpBtn.IsEnabled = false;
            }

            // Move Down is enabled only for a selected item that is not last. With 3 items, index
            // 2 gives 3 == 2 + 1, so it is disabled.
            if ((index != -1) && ((PropertiesDialog.PropertyNamesList.Count) != index + 1))
            {
                moveDownBtn.IsEnabled = true;
            }
            else
            {
                moveDownBtn.IsEnabled = false;
            }
        }

        private void DeleteBtn_Click(object sender, RoutedEventArgs e)
        {
            int index = listView.SelectedIndex;
            if (index >= 0)
            {
                PropertiesDialog.PropertyNamesList.RemoveAt(index);
            }
        }

        private void textBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox txt = sender as TextBox;
            if (txt == null)
                return;

            // Any non-empty text enables Add, including text made only of spaces.
            if (txt.Text == "")
            {
                addBtn.IsEnabled = false;
            }
            else
            {
                addBtn.IsEnabled = true;
            }
        }

        private void AddBtn_Click(object sender, RoutedEventArgs e)
        {
            // The duplicate check needs an exact match and runs before the empty check. The
            // message and the caption are looked up as application resources whose keys are the
            // English text.
            if (PropertiesDialog.PropertyNamesList.Contains(textBox.Text))
            {
                MessageBox.Show(Application.Current.FindResource("This name already exists in the list.").ToString(),
                    Application.Current.FindResource("Treehouse").ToString(), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            if (textBox.Text != "")
            {
                // New names go to the top of the list, and the box is then cleared.
                PropertiesDialog.PropertyNamesList.Insert(0, textBox.Text);
                textBox.Text = "";
            }
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            // Text that was typed but not yet added is added before closing. A duplicate still
            // shows the warning, but AddBtn_Click then just returns, so DialogResult is still set
            // to true and the dialog closes as accepted.
            AddBtn_Click(sender, e);
            DialogResult = true;           
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            // Changes already made to the shared list stay in place; only the result tells the
            // caller the dialog was cancelled.
            DialogResult = false;
        }
    }
}
