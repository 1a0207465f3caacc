/*
 * A dialog that lists missing parts and returns OK or Cancel through DialogResult. Callers fill it
 * with SetMissingParts before showing it. That method turns each FileReferenceDiff into a
 * MissingPartListItem row built from the BomLine held in ModifiedReference. The list view's last
 * column is resized to fill the leftover width when the list loads and on every resize.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using SW.Common.FileReferences;
using SW.Common.Helpers;
using SW.Common.Bom;

namespace Sw.Common.Forms
{
    public partial class MissingPartsForm
    {
        public MissingPartsForm()
        {
            InitializeComponent();
            ResourceHelper.LoadResources(this.Resources);
        }

        public void SetMissingParts(List<FileReferenceDiff> missingParts)
        {
            foreach (FileReferenceDiff missingPart in missingParts)
            {
                MissingPartListItem item = new MissingPartListItem();

                // Precondition: every diff passed in must carry a BomLine as ModifiedReference,
                // because the result of the as-cast is used without a null check.
                BomLine bl = missingPart.ModifiedReference as BomLine;
                // libName stays null for parts whose BomLine has no Library attribute.
                if (bl.Attributes.ContainsKey("Library"))
                    item.libName = bl.Attributes["Library"].ToString();

                // The display reference is the manufacturer and the part reference joined by one
                // space.
                item.partRef = bl.Manufacturer + " " + bl.Reference;
                item.partTag = bl.Tag;

                MissingPartsList.Items.Add(item);
            }
        }

        /// <summary>
        /// Setting DialogResult tells the code that called ShowDialog whether the user confirmed.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        private void ListView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Update last column width so it will occupy full area of the ListView
            UpdateColumnsWidth(sender as ListView);
        }

        private void ListView_Loaded(object sender, RoutedEventArgs e)
        {
            // Update last column width so it will occupy full area of the ListView
            UpdateColumnsWidth(sender as ListView);
        }

		private void UpdateColumnsWidth(ListView listView)
        {
			GridView gridView    = (listView.View as GridView);
			int      lastColIdx  = gridView.Columns.Count - 1;
			if (listView.ActualWidth == double.NaN)
			{
				listView.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
			}

			// Example: a 500-wide list with columns of 120 and 80 before the last leaves 300, so
			// the last column gets 290 once 10 is kept for the scrollbar.
			double remainingSpace = listView.ActualWidth;

			// Sum widths of all columns to all last one, keep remaining space
            for (int j = 0; j < gridView.Columns.Count; j++)
            {
				if (j != lastColIdx)
					remainingSpace -= gridView.Columns[j].ActualWidth;
            }

			// Force last column to occupy all remaining width
			gridView.Columns[lastColIdx].Width = remainingSpace >= 0 ? remainingSpace - 10 : 0;//10 px for vertical scrollbar
        }
    }

    /// <summary>
    /// Row object added to MissingPartsList; each property holds one display value.
    /// </summary>
    class MissingPartListItem
    {
        public string partRef { get; set; }
        public string partTag { get; set; }
        public string libName { get; set; }
    }
}
