/*
 * A templated control that shows text in a TextBlock and switches to a TextBox for editing on
 * double-click, then commits the edited text when the box loses focus. Once the template is
 * applied, it finds both parts and, according to ColumnName, registers itself on its
 * TreeViewNodeItem data context, so the row can reach its Quantity or destination-path cell. In
 * the File Name column, a double-click starts editing only for certain states of the currently
 * selected node.
 */
using System.ComponentModel; //namespace for INotifyPropertyChanged

namespace TreehouseLibrary
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Documents;
    using System.Windows.Media;


    public class EditableTextBlock : Control, INotifyPropertyChanged
    {
        private Grid m_GridContainer;
        private TextBlock m_TextBlockDisplayText;
        private TextBox m_TextBoxEditText;


        public static DependencyProperty ColumnNameProperty =
                DependencyProperty.Register("ColumnName", typeof(string),
                typeof(EditableTextBlock),
                new UIPropertyMetadata(string.Empty));


        public static DependencyProperty TextProperty =
                DependencyProperty.Register("Text", typeof(string),
                typeof(EditableTextBlock),
                new UIPropertyMetadata(string.Empty));

        /// <summary>
        /// Bindings and XAML set TextProperty through SetValue without running this setter, so only
        /// direct assignments copy the value into both template parts.
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set
            {
                SetValue(TextProperty, value);

                m_TextBoxEditText.Text = value;
                m_TextBlockDisplayText.Text = value;
            }
        }
        public string ColumnName
        {
            get { return (string)GetValue(ColumnNameProperty); }
            set { SetValue(ColumnNameProperty, value); }
        }

        /// <summary>
        /// Makes the control use the default style keyed by its own type; OnApplyTemplate looks for
        /// PART_GridContainer in that style's template.
        /// </summary>
        static EditableTextBlock()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(EditableTextBlock), new FrameworkPropertyMetadata(typeof(EditableTextBlock)));
        }
        public event PropertyChangedEventHandler PropertyChanged;


        #region Private Methods
        private void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        #endregion

        #region public methods
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            m_GridContainer = Template.FindName("PART_GridContainer", this) as Grid;
            if (m_GridContainer != null)
            {
                // The template's grid must hold the display TextBlock first and the editing
                // TextBox second. In any other order these casts yield null.
                m_TextBlockDisplayText = m_GridContainer.Children[0] as TextBlock;
                m_TextBoxEditText = m_GridContainer.Children[1] as TextBox;


                m_TextBoxEditText.LostFocus += new RoutedEventHandler(OnTextBoxLostFocus);
                m_TextBoxEditText.MouseEnter += new MouseEventHandler(OnTextBoxMouseEnter);


                // Text containing ".slddrw" in any letter case, such as "Part.SLDDRW", is shown in
                // blue.
                if (m_TextBlockDisplayText.Text.ToLower().Contains(".slddrw"))
                {
                    m_TextBlockDisplayText.Foreground = Brushes.Blue;
                }
            }



            // Only the "Quantity" and "Destination Folder Path" columns are linked to the row; any
            // other column name leaves the item untouched.
            var item = this.DataContext as TreeViewNodeItem;
            if (item != null)
            {
                if (this.ColumnName == "Quantity")
                { item.EditableQuantity = this; }
                else if (this.ColumnName == "Destination Folder Path")
                {
                    item.EditableDestinationFolderPath = this;
                }
            }
        }

        /// <summary>
        /// Enters edit mode by hiding the display text and showing the box with the same text.
        /// Keyboard focus follows when the pointer enters the box.
        /// </summary>
        public void SetFocusToTextBox()
        {
            m_TextBlockDisplayText.Visibility = Visibility.Hidden;
            m_TextBoxEditText.Text = m_TextBlockDisplayText.Text;
            m_TextBoxEditText.Visibility = Visibility.Visible;
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            // A double-click can land on a Run inside the TextBlock, in which case the Run's
            // parent is used. Clicks on anything else are ignored and left unhandled.
            TextBlock textBlock = e.OriginalSource as TextBlock;

            if (textBlock == null)
            {
                Run runBlock = e.OriginalSource as Run;
                if (runBlock != null)
                {
                    textBlock = runBlock.Parent as TextBlock;
                }

                if (textBlock == null)
                {
                    return;
                }
            }


            // Check document type and disable editing File Name column for Cut list documents.
            if (ColumnName.Equals(Application.Current.FindResource("File Name").ToString()))
            {
                TreeViewNodeItem item = textBlock.DataContext as TreeViewNodeItem;
                if (item != null)
                {

                    // The call sets selectWindow. Editing the file name needs that flag plus an
                    // existing or save-as-new node that is neither a drawing nor virtual; in every
                    // other case the click is swallowed without entering edit mode.
                    bool selectWindow = false;
                    ExportToMultipleFolders.CanAddSaveAsNewAndRemoveOption(item, ref selectWindow);

                    if ((ExportToMultipleFolders.currentSelectedNode.IsExistingDocument ||
                        ExportToMultipleFolders.currentSelectedNode.IsSaveAsNewDoc) &&
                        !ExportToMultipleFolders.currentSelectedNode.IsDrawing && selectWindow)
                    {

                        if (!ExportToMultipleFolders.currentSelectedNode.IsVirtual)
                        {
                            base.OnMouseDoubleClick(e);
                            SetFocusToTextBox();

                            e.Handled = true;
                            return;
                        }
                        else
                        {
                            // Virtual misc items - disable the filename cell edit
                            e.Handled = true;
                            return;
                        }
                    }
                    else
                    {

                        // Cut list items - disable the filename cell edit
                        e.Handled = true;
                        return;
                    }
                }
            }
            // Columns other than File Name always enter edit mode.
            base.OnMouseDoubleClick(e);
            SetFocusToTextBox();

            e.Handled = true;
        }
        private void OnTextBoxMouseEnter(object sender, MouseEventArgs e)
        {
            m_TextBoxEditText.Focus();
        }
        private void OnTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            // Commits the edit: the box's text goes to the display, then through Text into the
            // dependency property, and the box is hidden.
            m_TextBlockDisplayText.Visibility = Visibility.Visible;
            m_TextBlockDisplayText.Text = m_TextBoxEditText.Text;
            this.Text = m_TextBlockDisplayText.Text;
            m_TextBoxEditText.Visibility = Visibility.Hidden;
        }
        #endregion
    }
}
