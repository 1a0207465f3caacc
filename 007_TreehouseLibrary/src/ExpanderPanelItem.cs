using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TreehouseLibrary;
using TreehouseModel;

namespace TreehouseLibrary
{
    /// <summary>
    /// This StackPanel class is used when custom expander items are added to the expander on a node.  It
    /// mainly draws the Text and Content for each line that is displayed in the expander.
    /// </summary>
    public class ExpanderPanelItem : StackPanel
    {
        private CustomExpanderItem _item;
        private DocumentNode _node;

        /// <summary>
        /// The constructor is passed the item that is to be drawn, the node it applies to, and whether
        /// in Edit Mode (or not).  A call can be made by the client to ReloadExpander which will call
        /// ShowProperties and redisplay all the custom expander items which in turn will redraw with
        /// this function.
        /// </summary>
        public ExpanderPanelItem(CustomExpanderItem item, VisualTreeNode node, bool editMode)
        {
            // One row per expander item: a header label, then a grid holding an optional icon, the
            // value box and, in edit mode, a Save button.
            _item = item;
            _node = node.Node;

            var type = typeof(DocumentNode);
            // A null or unknown PropertyName leaves prop null, and the row then shows
            // item.PropertyValue.
            var prop = type.GetProperty(item.PropertyName ?? string.Empty);

            HorizontalAlignment = HorizontalAlignment.Stretch;
            Orientation = Orientation.Horizontal;
            Width = 192;
            Margin = new Thickness(0, 2, 0, 0);

            object nodeProp;
            // A read-only item with a non-blank fixed value shows that value. Otherwise the node's
            // property is read. A blank result falls back to PropertyValue or an empty string, and
            // a non-blank one is copied into PropertyValue so that Save writes it back.
            if (!(item.Editable) && !string.IsNullOrWhiteSpace(item?.PropertyValue?.ToString()))
            {
                nodeProp = item.PropertyValue;
            }
            else
            {                
                nodeProp = prop?.GetValue(_node);
                if(string.IsNullOrWhiteSpace(nodeProp != null ? nodeProp.ToString() : null))                
                    nodeProp = item.PropertyValue ?? string.Empty;
                else                
                    item.PropertyValue = nodeProp;                
            }

            if (nodeProp == null) return;

            var lbl = new TextBoxWithEllipsis
            {
                Text = item.Header + " :",
                IsReadOnly = true,
                IsEllipsisEnabled = true,
                UseLongTextForToolTip = true,
                Width = 58,
                Margin = new Thickness(9, 0, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Left,
                Foreground = new SolidColorBrush(item.TextColor),
                Background = new SolidColorBrush(Colors.Transparent),
                BorderThickness = new Thickness(0),
                FontFamily = new FontFamily("Segoe UI"),
                FontSize = 11,
            };
            Children.Add(lbl);

            var grid = new Grid() { MinWidth = 190 };

            bool isIcon = false;

            if (item.IconImage != null)            
            {
                var iconImage = new Image
                {
                    Source = item.IconImage,
                    Height = 16,
                    Width = 16,
                    Margin = new Thickness(9, 0, 0, 0),
                    HorizontalAlignment = HorizontalAlignment.Left,
                };
                grid.Children.Add(iconImage);
                isIcon = true;
            }
            
            if (item.Editable & editMode)
            {
                var name = _node.Name + "_" + item.PropertyName;
                // The element Name cannot contain '+', '/' or '=', so each becomes '_'. For
                // example, a Base64 text of "YWI=" turns into "YWI_". The same name is the lookup
                // key and the Save button's name.
                var encoded = Convert.ToBase64String(Encoding.UTF8.GetBytes(name)).Replace('=', '_').Replace('+', '_').Replace('/', '_');

                var valueContent = new TextBoxWithEllipsis
                {
                    Name = encoded,
                    IsReadOnly = false,
                    UseLongTextForToolTip = true,
                    Text = nodeProp.ToString(),
                    ToolTip = nodeProp.ToString(),                    
                    Width = isIcon ? 100 : 125,
                    Margin = new Thickness(isIcon ? 25 : 9, 0, 9, 0),
                    HorizontalAlignment = HorizontalAlignment.Left,
                    Background = new SolidColorBrush(Colors.Transparent),
                    Foreground = new SolidColorBrush(item.PropValueTextColor),
                    BorderThickness = new Thickness(0),
                    FontFamily = new FontFamily("Segoe UI"),
                    FontSize = 11,
                };

                grid.Children.Add(valueContent);

                // ClickMode.Press raises Click on mouse-down rather than on release.
                var button = new Button()
                {
                    Name = valueContent.Name,
                    Content = "Save",
                    Width = 35,
                    Margin = new Thickness(5, 0, 0, 0),
                    HorizontalAlignment = HorizontalAlignment.Right,
                    ClickMode = ClickMode.Press
                };

                button.Click += EditPropertyButton_Click;

                grid.Children.Add(button);
                // Registration is first-come: if a key already exists, the node stored with it is
                // kept.
                ExpanderItemsNodeLookup.AddNode(valueContent.Name, _node);
                valueContent.TextChanged += ValueText_TextChanged;
                
                //the following adds a callback for when the value is edited if the callback was set:
                if (item.ExpanderItemChanged != null)
                    ExpanderItemsLookup.AddExpanderItemsCallback(valueContent.Name, item);

            }
            else
            {
                var name = node.Name + "_" + item.PropertyName;
                var encoded = Convert.ToBase64String(Encoding.UTF8.GetBytes(name)).Replace('=', '_').Replace('+', '_').Replace('/', '_');

                var valueContent = new TextBoxWithEllipsis
                {
                    Name = encoded,
                    IsReadOnly = true,
                    IsEllipsisEnabled = true,
                    UseLongTextForToolTip = true,
                    Text = nodeProp.ToString(),
                    ToolTip = nodeProp.ToString(),
                    Width = isIcon ? 100 : 125,
                    Margin = new Thickness(isIcon ? 25 : 9, 0, 9, 0),
                    HorizontalAlignment = HorizontalAlignment.Left,
                    Background = new SolidColorBrush(Colors.Transparent),
                    Foreground = new SolidColorBrush(item.PropValueTextColor),
                    BorderThickness = new Thickness(0),
                    FontFamily = new FontFamily("Segoe UI"),
                    FontSize = 11,
                };

                grid.Children.Add(valueContent);
            }

            Children.Add(grid);
        }

        /// <summary>
        /// Takes the value entered and then uses the Property name to reflect and find the actual property
        /// to set its value.
        /// </summary>
        private void EditPropertyButton_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button == null)
                return;

            var prop = typeof(DocumentNode).GetProperty(_item.PropertyName ?? string.Empty);
            if (prop != null)
            {
                // This writes item.PropertyValue, which ValueText_TextChanged keeps up to date,
                // not the text box directly. PropertyInfo.SetValue throws ArgumentException if the
                // value does not fit the property's type.
                prop.SetValue(_node, _item.PropertyValue);
                _node.ChangedSinceSave = true;
                _node.Notify(_item.PropertyName);
            }

            if (_item.ExpanderItemChanged == null)
                return;
                       

            // The element name encoding cannot be reversed, so the node name is read from the
            // node itself.
            _item?.ExpanderItemChanged(_node.Name ?? string.Empty, _item);

        }

        private void ValueText_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textbox = sender as TextBox;
            if (textbox == null)
                return;

            if(string.IsNullOrWhiteSpace(textbox.Name))
                return;

            // Each keystroke changes only the item. The node is updated when Save is clicked.
            _item.PropertyValue = textbox.Text;

           
        }        
    }
}
