/*
 * Presents library names as a checklist and, on OK, returns the checked names joined with commas
 * in SelectedLibs. SetLibraryList fills the list and checks the names found case-insensitively in
 * the prior selection, or every name when that selection is empty. It records the empty case in
 * isAllSelected for the select-all check box created in ListView_Loaded. A select-all click sets
 * every item to the box's state. The last grid column is resized on load and on every size change
 * to fill the width the other columns leave.
 */
using SW.Common;
using SW.Common.Helpers;
using SW.Common.Interfaces;
using SW.Common.Logger;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DORVODOR
{
    /// <summary>
    /// Interaction logic for SelectSWELibsForm.xaml
    /// </summary>
    public partial class SelectSWELibsForm : Window
    {
        // If no library is selected then select all libs(default behavior).
        bool isAllSelected;
        private CheckBox selectAllCheckBox;
        private ILog _logger = LogManager.GetLogger("SelectSWELibsForm");
        public string SelectedLibs = "";

        public SelectSWELibsForm()
        {
            InitializeComponent();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            // Only checked items are joined, in list order.
            SelectedLibs = StringUtil.ListToString(LibraryList.ItemsSource.Cast<LibraryListItem>().Where(li=> li.isSelected).Select(li1 => li1.libName).ToList(),",");
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            this.Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            
        }

        private void ListView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateColumnsWidth(sender as ListView);
        }
        private void ListView_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateColumnsWidth(sender as ListView);
            // Creates a check box from the first column's cell template; SetLibraryList must run
            // before the list loads for isAllSelected to take effect here.
            selectAllCheckBox = (LibraryList.View as GridView).Columns[0]?.CellTemplate?.LoadContent() as CheckBox;
            if (isAllSelected && selectAllCheckBox != null)
            {
                selectAllCheckBox.IsChecked = true;
            }
        }
        /// <summary>
        /// Gives the last column the list width minus the other columns and a 20-unit margin,
        /// floored at 0; e.g. width 300 with other columns totalling 80 gives 200.
        /// </summary>
        private void UpdateColumnsWidth(ListView listView)
        {
            int lastColumnIndex = (listView.View as GridView).Columns.Count - 1;
            if (listView.ActualWidth == double.NaN)
            {
                listView.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            }
            double usedWidth = listView.ActualWidth;
            for (int i = 0; i < (listView.View as GridView).Columns.Count; i++)
            {
                if (i != lastColumnIndex)
                {
                    usedWidth -= (listView.View as GridView).Columns[i].ActualWidth;
                }
            }
            (listView.View as GridView).Columns[lastColumnIndex].Width = usedWidth >= 20 ? usedWidth - 20 : 0;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ResourceHelper.LoadResources(this.Resources);
        }

        public void SetLibraryList(List<string> libsList, List<string> selectedLibrarieslist)
        {
            List<LibraryListItem> LibraryListItems = new List<LibraryListItem>();

            foreach (string s in libsList)
            {
                LibraryListItem li = new LibraryListItem();
                li.libName = s;

                var selected = selectedLibrarieslist.Contains(li.libName, StringComparer.OrdinalIgnoreCase);
                selected = selected || selectedLibrarieslist.Count == 0;
                li.isSelected = selected;

                LibraryListItems.Add(li);
            }
            LibraryList.ItemsSource = LibraryListItems;
            isAllSelected = selectedLibrarieslist.Count == 0;
            // Refreshing the default view makes the list redraw item states, since LibraryListItem
            // raises no change notifications.
            System.Windows.Data.CollectionViewSource.GetDefaultView(LibraryList.ItemsSource).Refresh();
        }
        private void cbkSelectAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (LibraryListItem li in LibraryList.ItemsSource)
            {
                // A null IsChecked counts as unchecked.
                li.isSelected = (sender as CheckBox).IsChecked ?? false;
            }
            System.Windows.Data.CollectionViewSource.GetDefaultView(LibraryList.ItemsSource).Refresh();
        }
    }
    /// <summary>
    /// Row model for the checklist: a library name and whether it is checked.
    /// </summary>
    public class LibraryListItem
    {
        public bool isSelected { get; set; }
        public string libName { get; set; }
    }
}
