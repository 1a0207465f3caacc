/*
 * Supplies a DataGrid column that shows a bound value in a TextBlock and edits it in a ComboBox
 * whose item list depends on which column it serves, told apart by the path of
 * ClipboardContentBinding. GenerateEditingElement builds and fills the ComboBox,
 * PrepareCellForEdit focuses it and decides whether to drop the list down, and OnDropDownClosed
 * acts on the item picked. The bOpenDropDown flag is shared by them: OnDropDownClosed clears it
 * before re-entering edit mode, and GenerateElement sets it again.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TreehouseModel;

namespace TreehouseLibrary
{
	public class DataGridComboBoxColumn : DataGridBoundColumn
	{
		/// <summary>
		/// Each time a display element is built, bOpenDropDown is set back to true so that a later
		/// edit may open the list again.
		/// </summary>
		protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
		{
			bOpenDropDown = true;
			TextBlock textBlock = new TextBlock();
			textBlock.Margin = new Thickness(5, 3, 0, 0);
			BindingOperations.SetBinding(textBlock, TextBlock.TextProperty, this.Binding);
			return textBlock;
		}

		protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
		{
			// The ComboBox edits the same Binding as the display TextBlock, and text search is off
			// so typed text is not completed from the items.
			ComboBox comboBox = new ComboBox();
			comboBox.IsEditable = true;
			comboBox.IsTextSearchEnabled = false;
			comboBox.DropDownClosed += new System.EventHandler(OnDropDownClosed);
			BindingOperations.SetBinding(comboBox, ComboBox.TextProperty, this.Binding);
			System.Windows.Data.Binding binding = this.ClipboardContentBinding as System.Windows.Data.Binding;
			if (binding != null)
			{
				// The property-name column offers the known names, while the value column's list
				// depends on the row's property type.
				if (binding.Path.Path.Equals("Exemplar.PropertyName")) // column properties
					comboBox.ItemsSource = PropertiesDialog.PropertyNamesList;
				else if (binding.Path.Path.Equals("Exemplar.ValueTextExp")) // column value
				{
					var row = PropertiesDialog.FindVisualParent<DataGridRow>(cell); // get row item
					if (row != null && row.Item != null)
					{
						var propGroup = row.Item as CustomPropertyGroup;
						if (propGroup != null && propGroup.Exemplar != null)
						{
							// Yes/No values can only be picked, not typed: the list opens at once
							// and the current value chooses the index, so "No" gives 1 and
							// anything else gives 0.
							if (propGroup.Exemplar.PropertyType == CustomProperty.PropertyTypes.YesNo)
							{
								comboBox.IsDropDownOpen = true; // open dropdown
								comboBox.IsEditable = false;
								comboBox.ItemsSource = PropertiesDialog.YesNo;
								comboBox.SelectedIndex = 0; // default is Yes
								if (propGroup.Exemplar.ValueTextExp.Equals("No"))
									comboBox.SelectedIndex = 1;
							}
							else
								comboBox.ItemsSource = PropertiesDialog.TextExpressionList;
						}
					}
				}
			}
			return comboBox;
		}

		protected override object PrepareCellForEdit(FrameworkElement editingElement, RoutedEventArgs editingEventArgs)
		{
			ComboBox comboBox = editingElement as ComboBox;
			if (comboBox == null) return null;

			comboBox.Focus();

			// A click counts as on the arrow when it lies within 17 pixels of the right edge: a
			// box 120 wide clicked at X = 110 gives 10 and opens the list, while X = 50 leaves it
			// closed. When bOpenDropDown is false, the list stays closed wherever the click lands.
			Point mouseCoordinates = Mouse.GetPosition(comboBox);
			if (bOpenDropDown && comboBox.ActualWidth - mouseCoordinates.X <= 17)
				comboBox.IsDropDownOpen = true; // don't open drop down if the click is in text part (where allow typing)

			comboBox.BorderBrush = Brushes.Black;
			comboBox.BorderThickness = new Thickness(0);

			if (comboBox.Text.Equals("<" + Application.Current.FindResource("Type a new property").ToString() + ">")) // clear out arrows placeholder when user wants to type in a new property
			{
				comboBox.Text = "";
			}

			return comboBox.Text;
		}

		/// <summary>
		/// Read by PrepareCellForEdit, cleared by OnDropDownClosed and set again by
		/// GenerateElement.
		/// </summary>
		private bool bOpenDropDown = true;
		/// <summary>
		/// Runs when the editor's list closes, and identifies the column by the
		/// ClipboardContentBinding path as GenerateEditingElement does.
		/// </summary>
		private void OnDropDownClosed(object sender, EventArgs e)
		{
			ComboBox comboBox = sender as ComboBox; // sender is ComboBox
			if (comboBox == null) return;

			System.Windows.Data.Binding binding = this.ClipboardContentBinding as System.Windows.Data.Binding;
			if (binding != null)
			{
				if (binding.Path.Path.Equals("Exemplar.PropertyName")) // column properties
				{
					DataGridCell cell = comboBox.Parent as DataGridCell;
					PropertiesDialog propDialog = Window.GetWindow(comboBox) as PropertiesDialog;
					if (cell != null && propDialog != null)
					{
						// Committing pushes the picked name into the row, then editing starts
						// again on the same grid with the list kept closed.
						propDialog.currentDataGrid.CommitEdit(); // Trigger propertyName ChangeValue
						bOpenDropDown = false; // don't re-open dropdown
						propDialog.currentDataGrid.BeginEdit();
					}
				}
				else if (binding.Path.Path.Equals("Exemplar.ValueTextExp")) // column value
				{
					var row = PropertiesDialog.FindVisualParent<DataGridRow>(comboBox); // get row item
					if (row != null && row.Item != null)
					{
						var propGroup = row.Item as CustomPropertyGroup;
						// Only a pick from the list is handled here; a SelectedIndex of -1 leaves
						// the typed text alone.
						if (propGroup != null && propGroup.Exemplar != null && comboBox.SelectedIndex != -1)
						{
							// Date and Number values cannot come from the list, so the picked text
							// is cleared and a warning is shown.
							if (propGroup.Exemplar.PropertyType == CustomProperty.PropertyTypes.Date ||
								propGroup.Exemplar.PropertyType == CustomProperty.PropertyTypes.Number)
							{
								comboBox.Text = ""; // clear out ticks
								MessageBox.Show(Application.Current.FindResource("Invalid value entered for type").ToString() + " \"" +
												propGroup.Exemplar.PropertyTypeStr + "\".", Application.Current.FindResource("Treehouse").ToString(), MessageBoxButton.OK, MessageBoxImage.Exclamation);
								return;
							}
							else if (propGroup.Exemplar.PropertyType == CustomProperty.PropertyTypes.YesNo)
							{
								// The choice is written to the model directly and the cell then
								// leaves edit mode.
								propGroup.Exemplar.ValueTextExp = comboBox.SelectedItem as string;

								DataGridCell cell = comboBox.Parent as DataGridCell;
								if (cell != null && cell.IsEditing)
									cell.IsEditing = false;
							}
							else if (propGroup.Exemplar.PropertyType == CustomProperty.PropertyTypes.String) // store link notation
							{
								var propDialog2 = Window.GetWindow(comboBox) as PropertiesDialog;
								if (propDialog2 != null)
								{
									string func = "\"SW-";
									string at = "@";
									DocumentNode selectedNode = PropertiesDialog.SelectedNode;
									// thisDocLoc is the file name followed by a quote character,
									// and it uses the imported name for a virtual node that has
									// one.
									string thisDocLoc = (selectedNode.IsVirtual && selectedNode.ImportedFileName.Length > 0 ? // use imported file name if it exists
															selectedNode.ImportedFileName : selectedNode.Filename) + "\"";

									if (comboBox.Text.Contains(func) && comboBox.Text.Contains(at + thisDocLoc)) // link; don't overwrite surrounding code
										return;

									comboBox.Text = comboBox.Text.Replace(" ", ""); // 2018-04-05 no spaces allowed

									// LinkToChange dialog uses local file name
									if(propDialog2.currentDataGrid.Name.Equals("customPropDataGrid"))
										comboBox.Text = func + comboBox.Text + at + thisDocLoc;
									else // File.Name doesn't have extension
										comboBox.Text = func + comboBox.Text + at + at + propDialog2.configCombo.SelectedItem?.ToString() + at + thisDocLoc;

									propGroup.Exemplar.ValueTextExp = comboBox.Text; // commit that we changed the text
								}
							}
						}
					}
				}
			}
		}
	}
}
