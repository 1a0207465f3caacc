using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Media.TextFormatting;
using System.Windows.Media.Imaging;
using System.Configuration;
using System.Security.Policy;
using Convert = System.Convert;
using CheckBox = System.Windows.Controls.CheckBox;

namespace TreehouseLibrary
{
    /// <summary>
    /// Wraps a raw window handle so it can be passed where Windows Forms expects an IWin32Window
    /// owner. The handle is stored as given and never checked or released.
    /// </summary>
    class WindowWrapper : IWin32Window
    {
        IntPtr _hwnd;

        public WindowWrapper(IntPtr handle)
        {
            _hwnd = handle;
        }

        public IntPtr Handle
        {
            get { return _hwnd; }
        }
    }

    public partial class HideGridViewColumns : Window
    {
        /// <summary>
        /// Exposes the panel so the caller can read each checkbox's IsChecked after the dialog
        /// closes. Children come in this order: the XAML placeholders, then custom columns, then
        /// config columns.
        /// </summary>
        public System.Windows.Controls.StackPanel StackPanel { get { return MyStackPanel; } }
        
        /// <summary>
        /// 
        /// </summary>
        /// <param name="customCols"></param>
        /// <param name="configCols"></param>
        /// <param name="columnsStatus"></param>
        public HideGridViewColumns(List<string> customCols, List<string> configCols, Dictionary<string, bool> columnsStatus)
        {
            InitializeComponent();

            foreach (var customColumnHeader in customCols)
            {
                // The header is formatted into a string, so a null header becomes empty Content
                // instead of null.
                var customCheckBox = new CheckBox { Content = string.Format(@"{0}", customColumnHeader) };
                customCheckBox.Margin = new Thickness(5);
                MyStackPanel.Children.Add(customCheckBox);
            }

            foreach (var configColumnHeader in configCols)
            {
                // The blue brush marks this as a config column; the status loop below depends on
                // it.
                var configCheckBox = new CheckBox { Content = string.Format(@"{0}", configColumnHeader) , Foreground = Brushes.Blue};
                configCheckBox.Margin = new Thickness(5);
                MyStackPanel.Children.Add(configCheckBox);
            }

            // Uses the status of the dictionary to set the status of the checkbox
            foreach (var child in MyStackPanel.Children)
            {
                var checkbox = child as CheckBox;
                if (checkbox == null) continue;
                // Any column with no entry in columnsStatus stays checked. New columns and an
                // empty dictionary both show every column.
                checkbox.IsChecked = true;  // Default state, all column headers displayed.
                
                // Check the column header status
                foreach (var customColumn in columnsStatus)
                {
                    // We determine if the checkbox is a user defined custom checkbox or a configuration type checkbox.
                    var checkboxHeader = checkbox.Foreground != Brushes.Blue ? checkbox.Content?.ToString() ?? "" : "config" + checkbox.Content?.ToString();

                    // Keys are compared with string.Equals, which is case-sensitive and ordinal. A
                    // saved "Name" therefore does not restore a column shown as "name". A custom
                    // column is keyed by its header text, and a config column by "config" plus its
                    // header. This lets a custom and a config column share a header and still keep
                    // separate states.
                    if (checkboxHeader.Equals(customColumn.Key))
                    {
                        // Set the colCheckBox checkmark to the user setting.
                        checkbox.IsChecked = customColumn.Value;
                        // Dictionary keys are unique, so at most one entry can match and the scan
                        // can stop at the first hit.
                        break;
                    }
                }               
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window and becomes the return value of ShowDialog.
            // It throws if the window was opened with Show instead of ShowDialog.
            DialogResult = false;
        }
        
        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void oKButton_Click(object sender, RoutedEventArgs e)
        {
            // IsDefault only triggers this handler on Enter; it is this assignment that closes the
            // dialog. Cancel is closed by IsCancel as well.
            DialogResult = true;
        }

    }

    #region ExpanderView / GridView Columns, Nodes Configuration, NodeTile Buttons, Toolbar Configuration, Menubar Configuration

    /// <summary>
    /// NodeTitle configuration for the ExpanderView Node tile title.
    /// </summary>
    public class NodeTitles
    {
        /// <summary>
        /// Retrieves or sets the flag for enabling the NodeTitles configuration.
        /// </summary>
        public Boolean Enabled { get; set; }

        /// <summary>
        /// Retrieves or sets the "main" node title itself.
        /// </summary>
        public NodeTitle Header { get; set; }

        /// <summary>
        /// Retrieves or sets the list of node subtitles.
        /// </summary>
        public List<NodeTitle> SubHeaders { get; set; }
    }

    /// <summary>
    /// NodeTitle configuration for control and options over ExpanderView Node tile subtitle.
    /// </summary>
    public class NodeTitle
    {
        /// <summary>
        /// Retrieves or sets the NodeTitle ID.
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// Retrieves or sets the NodeTitle Text.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Retrieves or sets the flag for the NodeTitle Editable.
        /// </summary>
        public Boolean Editable { get; set; }

        /// <summary>
        /// Retrieves or sets the NodeTitle changed delegate.
        /// </summary>
        public NodeTitleChangedCallback NodeTitleChanged { get; set; }

        /// <summary>
        /// Retrieves or sets the NodeTitle font family.
        /// </summary>
        public FontFamily FontFamily { get; set; }

        /// <summary>
        /// Retrieves or sets the NodeTitle font size.
        /// </summary>
        public int FontSize { get; set; }

        /// <summary>
        /// Retrieves or sets the node title font weight.
        /// </summary>
        public FontWeight Weight { get; set; }

        /// <summary>
        /// Retrieves or sets the node title font style.
        /// </summary>
        public FontStyle Style { get; set; }

        /// <summary>
        /// An unset Color is default(Color), whose alpha is 0, so the title text draws fully
        /// transparent until a color is assigned.
        /// </summary>
        public System.Windows.Media.Color TextColor { get; set; }
    }

    /// <summary>
    /// NodeAppearance controls the visual style of every ExpanderView node.
    /// </summary>
    public class NodeAppearance
    {
        /// <summary>
        /// Retrieves or sets the flag for enabling / disabling the ExpanderView NodeAppearance settings.
        /// </summary>
        public Boolean Enabled { get; set; }

        /// <summary>
        /// Retrieves or sets the name of the WPF node template.
        /// </summary>
        public string NodeTemplateName { get; set; }

        /// <summary>
        /// Gets the ExpanderButtonVisibility setting for the expander button.
        /// </summary>
        public ExpanderButtonVisibility ExpanderButtonVisibility { get; set; }

        /// <summary>
        /// Gets the CountsVisibility.
        /// </summary>
        public ActionButtonVisibility CountsVisibility { get; set; }

        /// <summary>
        /// Determines if buttoncounts are user editable.
        /// </summary>
        public bool CountsReadOnly { get; set; }

        /// <summary>
        /// Gets the TileBackground color.
        /// </summary>
        public System.Windows.Media.Color TileBackground { get; set; }

        /// <summary>
        /// Gets the TileBackground opacity.
        /// </summary>
        public double TileBackgroundOpacity { get; set; }

        /// <summary>
        /// Gets the TileBoarderColor.
        /// </summary>
        public System.Windows.Media.Color TileBoarderColor { get; set; }

        /// <summary>
        /// Retrieves or sets the TileBoarderThickness.
        /// </summary>
        public double TileBoarderThickness { get; set; }

        /// <summary>
        /// Retrieves or sets the TileBoarderStyle.
        /// </summary>
        public System.Windows.Media.DoubleCollection TileBoarderStyle { get; set; }

        /// <summary>
        /// Gets the TileLeftStripeColor.
        /// </summary>
        public System.Windows.Media.Color TileLeftStripeColor { get; set; }

        /// <summary>
        /// Gets the TileLeftStripeWidth.
        /// </summary>
        public double TileLeftStripeWidth { get; set; }
    }

    /// <summary>
    /// NodeButtonsConfiguration class for button management for the ExpanderView, ExplorerView.
    /// </summary>
    public class NodeButtonsConfiguration
    {
        /// <summary>
        /// Retrieves or sets the flag for enabling / disabling the ExpanderView NodeButton settings.
        /// </summary>
        public Boolean Enabled { get; set; }

        /// <summary>
        /// Gets the DrawingButtonVisible.
        /// </summary>
        public ActionButtonVisibility DrawingButtonVisible { get; set; }

        /// <summary>
        /// Gets array of up to 8 CustomNodeButtons.
        /// </summary>
        public CustomNodeButton[] CustomNodeButtons { get; private set; }

        public NodeButtonsConfiguration()
        {
            // Always exactly 8 slots, because the setter is private. Every slot is null until a
            // button is assigned, so readers must skip null entries.
            CustomNodeButtons = new CustomNodeButton[8];
        }
    }

    /// <summary>
    /// CustomNodeButton class for all User-generated buttons for ExpanderView, GridView and ExplorerView.
    /// </summary>
    public class CustomNodeButton
    {
        /// <summary>
        /// Gets the ButtonType.
        /// </summary>
        public ButtonType Type { get; set; }

        /// <summary>
        /// Gets the Tooltip. 
        /// </summary>
        public string Tooltip { get; set; }

        /// <summary>
        /// Gets the Callback for the buttons function.
        /// </summary>
        public CustomNodeButtonCallback Callback { get; set; }

        /// <summary>
        /// Gets the Custom Button displayed Icon.
        /// </summary>
        public BitmapImage IconImage { get; set; }

        /// <summary>
        /// Gets the custom button visibility.
        /// </summary>
        public ActionButtonVisibility CustomButtonVisibility { get; set; }
    }

    /// <summary>
    /// ToolbarConfiguration class for toolbar management.
    /// </summary>
    public class ToolbarConfiguration
    {
        public List<ToolbarButton> ToolbarButtons { get; set; }

        /// <summary>
        /// Retrieves or sets the flag for enabling / disabling the toolbar controls.
        /// </summary>
        public Boolean Enabled { get; set; }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="buttonName"></param>
        /// <returns></returns>
        public bool Contains(string buttonName)
        {
            // A null list means no buttons, not an error.
            if (ToolbarButtons == null) return false;
            foreach (var button in ToolbarButtons)
            {
                // Matching is case-sensitive and ordinal. A null entry or a button with a null
                // Name throws here.
                if (button.Name.Equals(buttonName))
                    return true;
            }
            return false;
        }
    }

    /// <summary>
    /// ToolbarButton class for creating and displaying custom Treehouse toolbar buttons. 
    /// </summary>
    public class ToolbarButton
    {
        public string Name { get; set; }
        
        public string FriendlyName { get; set; }
        
        public CppInterface.ToolbarButtonCallback Callback { get; set; }

        public BitmapImage IconImage { get; set; }

        /// <summary>
        /// Retrieves or sets the flag for enabling / disabling the ToolbarButton.
        /// </summary>
        public Boolean Enabled { get; set; }
    }

    /// <summary>
    /// MenuConfiguration class for user managed menu items.
    /// </summary>
    public class MenuConfiguration
    {
        /// <summary>
        /// Retrieves or sets the list of custom menu items.
        /// </summary>
        public List<CustomMenuItem> CustomMenuItems { get; set; }

        /// <summary>
        /// Retrieves or sets the menubar button menu choice.
        /// </summary>
        public MenuChoice MenuButtonChoice { get; set; }

        /// <summary>
        /// Retrieves or sets the right click menu choice.
        /// </summary>
        public MenuChoice RightClickChoice { get; set; }

        /// <summary>
        /// Retrieves or sets the flag for enabling / disabling custom menu items.
        /// </summary>
        public Boolean CustomMenuItemsEnabled { get; set; }

        public MenuConfiguration()
        {
            // The list starts out empty rather than null, but the public setter can still replace
            // it with null.
            CustomMenuItems = new List<CustomMenuItem>();
        }
    }

    /// <summary>
    /// CustomMenuItem class for a user-defined menu item.
    /// </summary>
    public class CustomMenuItem
    {
        public string Header { get; set; }
        
        public MenuItemCallback Callback { get; set; }

        public BitmapImage IconImage { get; set; }

        public Boolean Enabled { get; set; }
    }

    /// <summary>
    /// ExpanderConfiguration class for control and options over ExpanderView Node info region content.
    /// </summary>
    public class ExpanderConfiguration
    {
        /// <summary>
        /// Retrieves or sets the flag for enabling custom expander item controls.
        /// </summary>
        public Boolean CustomExpanderItemsEnabled { get; set; }

        /// <summary>
        /// Gets the CustomExpanderItem list for display.
        /// </summary>
        public List<CustomExpanderItem> Items { get; private set; }

        public ExpanderConfiguration()
        {
            // Items is never null. The private setter means callers add to this list instead of
            // replacing it.
            Items = new List<CustomExpanderItem>();
        }
    }

    /// <summary>
    /// CustomExpanderItem class for control over single item display in the ExpanderView header region.
    /// </summary>
    public class CustomExpanderItem
    {
        /// <summary>
        /// This is a public field rather than a property, so it is assigned directly and can be
        /// null when no handler is set.
        /// </summary>
        public ExpanderItemChangedCallback ExpanderItemChanged;
        
        public string Header { get; set; }
        
        public string PropertyName { get; set; }
        
        public object PropertyValue { get; set; }
        
        public Boolean Editable { get; set; }
        
        public ImageSource IconImage { get; set; }
        
        /// <summary>
        /// Both colors default to alpha 0 (transparent) when left unset.
        /// </summary>
        public System.Windows.Media.Color TextColor { get; set; }

        public System.Windows.Media.Color PropValueTextColor { get; set; }
    }
    #endregion

    /// <summary>
    /// Interaction logic for LoadingWindow.xaml
    /// </summary>
    public partial class LoadingWindow : Window
    {
        public LoadingWindow()
        {
            InitializeComponent();
        }
    }
}
