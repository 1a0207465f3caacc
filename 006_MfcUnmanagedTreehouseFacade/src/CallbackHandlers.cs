/*
 * Answers a tree view's per-node display queries (button set, appearance, expander rows, titles,
 * icon and context menu) by building a new configuration object on every call. The constructor
 * fills the static Custom.CustomSettings first. The button, appearance, title and menu queries
 * then read it: they copy its values when their settings section is present (and, except for the
 * menu, enabled), and fall back to built-in defaults otherwise. Buttons and menu items carry
 * delegates that route clicks back into this instance's handlers, while toolbar clicks are
 * forwarded to the host through SendToHost. Disposal follows the Dispose(bool) pattern.
 */
using System;
using System.Windows;
using System.Windows.Controls; 

using TreehouseModel;
using TreehouseLibrary;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using MfcUnmanagedTreehouseFacade;
using System.Collections.Concurrent;
using System.Security.Principal;
using System.Timers;
using System.Runtime.InteropServices;

internal partial class CallbackHandlers: IDisposable
{
    /// <summary>
    /// Opaque host window pointer, stored exactly as passed to SetHostWindow.
    /// </summary>
    private unsafe void* hHostWnd = null;
    public unsafe void* clientPtr=null;

    /// <summary>
    /// Because Custom.CustomSettings is static, constructing a second instance rebuilds the
    /// settings and replaces them for every reader, including earlier instances.
    /// </summary>
    public CallbackHandlers()
    {
      Custom.CustomSettings = CustomSettingsUtils.BuildCustomSettings();
      // GC.KeepAlive(this) keeps this instance reachable up to this point, so it cannot become
      // eligible for collection while its own method is still running; most methods here end with
      // the same call.
      GC.KeepAlive(this);
    }

    public unsafe void SetHostWindow(void* host)
    {
        hHostWnd = host;
    }

    public void NotifySettingsUpdated(string name, string value)
    {

    }

    public void DisplayList()
    {
    }

    public void InitializeListView(DocumentNode node)
    {
    }

    /// <summary>
    /// The node argument is not consulted, so every node gets the same button set. All buttons
    /// built here share the single delegate pointing at CustomNodeButtonClicked.
    /// </summary>
    public NodeButtonsConfiguration GetButtonConfigurationForNode(DocumentNode node)
    {
        NodeButtonsConfiguration buttonConfig = null;

        //instantiate callback handler to be referenced in config
        CustomNodeButtonCallback ccallback = new CustomNodeButtonCallback(CustomNodeButtonClicked);

        buttonConfig = new NodeButtonsConfiguration();

        // The settings branch is taken only when the section exists and is Enabled; a missing or
        // disabled section falls through to the single default button.
        if (Custom.CustomSettings.NodeButtonsConfiguration != null && Custom.CustomSettings.NodeButtonsConfiguration.Enabled)
        {
            buttonConfig.Enabled = Custom.CustomSettings.NodeButtonsConfiguration.Enabled;
            buttonConfig.DrawingButtonVisible = Custom.CustomSettings.NodeButtonsConfiguration.DrawingButtonVisible;

            if (Custom.CustomSettings.NodeButtonsConfiguration.CustomNodeButtons != null)
            {
                // Settings entries are copied index for index, so entry i lands in slot i of
                // buttonConfig.CustomNodeButtons, which must therefore have at least as many slots
                // as there are settings entries.
                for (int i = 0; i < Custom.CustomSettings.NodeButtonsConfiguration.CustomNodeButtons.Length; i++)
                {
                    CustomNodeButtonNoCallback customButton = Custom.CustomSettings.NodeButtonsConfiguration.CustomNodeButtons[i];
                    BitmapImage icon = null;

                    // A null or empty path leaves the button without an icon. A non-empty path
                    // must be an absolute URI, otherwise the Uri constructor throws
                    // UriFormatException and the whole call fails.
                    if (customButton.IconImagePath != null && !customButton.IconImagePath.Equals(""))
                    {
                        //load optional app-specific icon for custom buttons
                        icon = new BitmapImage(new Uri(customButton.IconImagePath, UriKind.Absolute));
                        icon.CacheOption = BitmapCacheOption.OnLoad;
                    }

                    CustomNodeButton cNodeButton = new CustomNodeButton();
                    cNodeButton.Type = customButton.Type;
                    cNodeButton.Tooltip = customButton.Tooltip;
                    cNodeButton.IconImage = icon;
                    cNodeButton.Callback = ccallback;
                    cNodeButton.CustomButtonVisibility = customButton.CustomButtonVisibility;

                    buttonConfig.CustomNodeButtons[i] = cNodeButton;
                }
            }
        }
        else
        {
            //load the treehouse button icon
            BitmapImage treehouseIcon = new BitmapImage(new Uri("pack://application:,,,/TreehouseLibrary;Component/Images/SW_Icon.png", UriKind.RelativeOrAbsolute));
            treehouseIcon.CacheOption = BitmapCacheOption.OnLoad;

            //hardcode single custom nodebutton indicating Treehouse availability
            CustomNodeButton visibilityTreehouse = new CustomNodeButton();
            visibilityTreehouse.Callback = ccallback;
            visibilityTreehouse.IconImage = treehouseIcon;
            // On keeps this button visible without needing a hover.
            visibilityTreehouse.CustomButtonVisibility = ActionButtonVisibility.On;
            visibilityTreehouse.Tooltip = "checked out";
            // The default button is placed in slot 5 only; the other slots keep whatever
            // NodeButtonsConfiguration initialized them to.
            buttonConfig.CustomNodeButtons[5] = visibilityTreehouse;
        }
    
        GC.KeepAlive(this);
        return buttonConfig;
    }

    /// <summary>
    /// Appearance does not depend on the node. In the settings branch TileLeftStripeWidth is not
    /// copied, so it keeps NodeAppearance's own initial value.
    /// </summary>
    public NodeAppearance GetNodeAppearance(DocumentNode node)
    {
        NodeAppearance appearance = null;

        appearance = new NodeAppearance();

        if (Custom.CustomSettings.NodeAppearance != null && Custom.CustomSettings.NodeAppearance.Enabled)
        {
            appearance.Enabled = Custom.CustomSettings.NodeAppearance.Enabled;
            appearance.NodeTemplateName = Custom.CustomSettings.NodeAppearance.NodeTemplateName;

            appearance.ExpanderButtonVisibility = Custom.CustomSettings.NodeAppearance.ExpanderButtonVisibility;

            appearance.TileBackground = Custom.CustomSettings.NodeAppearance.TileBackground;
            appearance.TileBackgroundOpacity = Custom.CustomSettings.NodeAppearance.TileBackgroundOpacity;

            appearance.TileBoarderColor = Custom.CustomSettings.NodeAppearance.TileBoarderColor;
            appearance.TileBoarderStyle = Custom.CustomSettings.NodeAppearance.TileBoarderStyle;
            appearance.TileBoarderThickness = Custom.CustomSettings.NodeAppearance.TileBoarderThickness;

            appearance.TileLeftStripeColor = Custom.CustomSettings.NodeAppearance.TileLeftStripeColor;

            appearance.CountsVisibility = Custom.CustomSettings.NodeAppearance.CountsVisibility;
            appearance.CountsReadOnly = Custom.CustomSettings.NodeAppearance.CountsReadOnly;
        }
        else
        {
            // Defaults: the ThreeOrMoreNodeTemplate layout with an 8-wide red left stripe, plus an
            // expander button and read-only counts that both show on hover.
            appearance.Enabled = true;
            appearance.NodeTemplateName = "ThreeOrMoreNodeTemplate";
            appearance.ExpanderButtonVisibility = ExpanderButtonVisibility.VisibleOnHover;
            appearance.TileLeftStripeWidth = 8;
            appearance.TileLeftStripeColor = Colors.Red;
            appearance.CountsVisibility = ActionButtonVisibility.VisibleOnHover;
            appearance.CountsReadOnly = true;
        }

        GC.KeepAlive(this);
        return appearance;
    }

    /// <summary>
    /// Produces one expander row per entry of node.CustomExpanderItems, in the dictionary's
    /// enumeration order. The key serves as both the header and the property name. An empty
    /// dictionary yields an enabled configuration with no rows.
    /// </summary>
    public ExpanderConfiguration GetCustomExpanderItemsForNode(DocumentNode node)
    {
        CustomExpanderItem expanderItem = null;
        ExpanderConfiguration expanderConfig = null;

        expanderConfig = new ExpanderConfiguration();
        expanderConfig.CustomExpanderItemsEnabled = true;

        foreach (KeyValuePair<string,string> property in node.CustomExpanderItems)
        {
            expanderItem = new CustomExpanderItem();
            expanderItem.Header = property.Key;
            expanderItem.PropertyName = property.Key;
            expanderItem.PropertyValue = property.Value;


            // The key is lowered before comparing, so "State", "state" and "STATE" all receive
            // node.StateIcon; rows with other keys get no icon.
            if (string.Compare(property.Key.ToLower(), "state") == 0)
            {
                expanderItem.IconImage = node.StateIcon;
            }

            // Attachment rows use the same grey for label and value. Other types pair a grey label
            // with a black value.
            if (node.DocumentTypeEnum == DocumentTypeEnum.Attachment)
            {
                expanderItem.TextColor = Color.FromArgb(255, 68,68,68);
                expanderItem.PropValueTextColor = Color.FromArgb(255, 68, 68, 68);
            }
            else
            {
                expanderItem.TextColor = Color.FromArgb(255, 79,75,76);
                expanderItem.PropValueTextColor = Colors.Black;
            }

            expanderConfig.Items.Add(expanderItem);
        }

        GC.KeepAlive(this);
        return expanderConfig;
   }

    /// <summary>
    /// Titles come from the Configuration and its Document, not from a node.
    /// </summary>
    public NodeTitles GetNodeTitles(Configuration config)
    {
        NodeTitles nodeTitles = null;
        NodeTitleNoCallback title = null;
        NodeTitle nTitle = null;
        NodeTitle nSubTitle = null;
        NodeTitle nHeaderTitle = null;

        nodeTitles = new NodeTitles();

        if (Custom.CustomSettings.NodeTitles != null && Custom.CustomSettings.NodeTitles.Enabled)
        {
            nodeTitles.Enabled = Custom.CustomSettings.NodeTitles.Enabled;

            //set the Header
            nodeTitles.Header = new NodeTitle();
            String headerValue = Custom.CustomSettings.NodeTitles.Header.Text;
            // An empty header text in the settings means "use the document": Filename when
            // DisplayFileNameExtension is true, Name otherwise.
            if (headerValue == "")
            {
                headerValue = (Custom.CustomSettings.DisplayFileNameExtension ? config.Document.Filename : config.Document.Name);
            }

            nodeTitles.Header.ID = Custom.CustomSettings.NodeTitles.Header.ID;
            nodeTitles.Header.Text = headerValue;
            nodeTitles.Header.Editable = Custom.CustomSettings.NodeTitles.Header.Editable;
            nodeTitles.Header.Weight = Custom.CustomSettings.NodeTitles.Header.Weight;
            nodeTitles.Header.FontSize = Custom.CustomSettings.NodeTitles.Header.FontSize;
            nodeTitles.Header.FontFamily = new FontFamily(Custom.CustomSettings.NodeTitles.Header.FontFamily);
            nodeTitles.Header.Style = Custom.CustomSettings.NodeTitles.Header.Style;
            nodeTitles.Header.TextColor = Custom.CustomSettings.NodeTitles.Header.TextColor;

            nodeTitles.SubHeaders = new List<NodeTitle>();

            // When the titles section is enabled, SubHeaders must be non-null because its Count is
            // read directly.
            for (int i = 0; i < Custom.CustomSettings.NodeTitles.SubHeaders.Count; i++)
            {
                title = Custom.CustomSettings.NodeTitles.SubHeaders[i];

                String value = title.Text;
                // IDs 2 and 3 act as placeholders whose stored text is replaced. ID 2 becomes
                // config.Name and ID 3 becomes InstanceCount as text, so a count of 4 shows as
                // "4". Any other ID keeps the text from the settings. In the default branch below,
                // ID 2 carries the filename instead.
                if (title.ID == 2) value = config.Name; //set as configuration name
                if (title.ID == 3) value = config.InstanceCount.ToString(); //set as instance count

                nSubTitle = new NodeTitle();
                nSubTitle.ID = title.ID;
                nSubTitle.Text = value;
                nSubTitle.Editable = title.Editable;
                nSubTitle.Weight = title.Weight;
                nSubTitle.FontSize = title.FontSize;
                nSubTitle.FontFamily = new FontFamily(title.FontFamily);
                nSubTitle.Style = title.Style;
                nSubTitle.TextColor = title.TextColor;

                nodeTitles.SubHeaders.Add(nSubTitle);
            }
        }
        else
        {
            // Defaults: a bold 14-point, non-editable header with the document name, and one
            // italic 11-point Segoe UI subheader with the filename.
            nodeTitles.Enabled = true;

            //set the default Header
            nHeaderTitle = new NodeTitle();
            nHeaderTitle.ID = 1; //document title
            nHeaderTitle.Text = config.Document.Name;
            nHeaderTitle.Editable = false;
            nHeaderTitle.Weight = FontWeights.Bold;
            nHeaderTitle.FontSize = 14;
            nodeTitles.Header = nHeaderTitle;

            //set the default Subheaders
            nodeTitles.SubHeaders = new List<NodeTitle>();
            nTitle = new NodeTitle();
            nTitle.ID = 2; //filename
            nTitle.Text = config.Document.Filename;
            nTitle.Editable = false;
            nTitle.Style = FontStyles.Italic;
            nTitle.FontSize = 11;
            nTitle.FontFamily = new FontFamily("Segoe UI");

            nodeTitles.SubHeaders.Add(nTitle);
        }

        GC.KeepAlive(this);
        return nodeTitles;
    }

    /// <summary>
    /// Zoom picks the icon set: at 0.9 or more (for example 1.0) the 32-pixel images are used;
    /// below 0.9 (for example 0.75) the small ones are. Type-specific images apply only when
    /// lPasteShared is 0 and DocumentType is drawing, assembly or part, compared
    /// case-insensitively. Otherwise the node's own icon is returned: NodeSMIcon on the large path
    /// and NodeIcon on the small one.
    /// </summary>
    public BitmapSource GetNodeIconImage(DocumentNode node)
    {
        BitmapSource nodeImage;

        BitmapImage drawingIcon = null;
        BitmapImage assy = null;
        BitmapImage part = null;

        //dynamically resize icon size relative to zoom level
        int iconSize = (int)(25 / DocumentNode.Zoom); //normal icon size is 25, divide by any zoom < 1

        //choose between large and small icons depending on zoom level
        if (DocumentNode.Zoom >= 0.9)
        {
            if (node.lPasteShared == 0)//not instances
            { 
                //we need special custom icons for these types which get mangled at certain zoom levels
                if (node.DocumentType.ToLower().Equals("drawing"))
                {
                    drawingIcon = new BitmapImage(new Uri("pack://application:,,,/TreehouseLibrary;Component/Images/I_DrawingBatch_32.png", UriKind.RelativeOrAbsolute));
                    drawingIcon.CacheOption = BitmapCacheOption.OnLoad;
                    GC.KeepAlive(this);
                    return drawingIcon;
                }

                if (node.DocumentType.ToLower().Equals("assembly"))
                {
                    assy = new BitmapImage(new Uri("pack://application:,,,/TreehouseLibrary;Component/Images/i_assembly_32.png", UriKind.RelativeOrAbsolute));
                    assy.CacheOption = BitmapCacheOption.OnLoad;
                    GC.KeepAlive(this);
                    return assy;
                }

                if (node.DocumentType.ToLower().Equals("part"))
                {
                    part = new BitmapImage(new Uri("pack://application:,,,/TreehouseLibrary;Component/Images/i_assemblypart_32.png", UriKind.RelativeOrAbsolute));
                    part.CacheOption = BitmapCacheOption.OnLoad;
                    GC.KeepAlive(this);
                    return part;
                }
            }

            //otherwise, use pre-configured "zoom-safe" icons provided by PDM system
            if (node.NodeSMIcon != null)
            {
                 nodeImage = node.NodeSMIcon;
                    
                GC.KeepAlive(this);
                return nodeImage;
            }
        }
        else
        {   //small icons

            if (node.lPasteShared == 0)//not instances
            {
                //we need special custom icons for these types which get mangled at certain zoom levels
                if (node.DocumentType.ToLower().Equals("drawing"))
                {
                    drawingIcon = new BitmapImage(new Uri("pack://application:,,,/TreehouseLibrary;Component/Images/drawing.png", UriKind.RelativeOrAbsolute));
                    drawingIcon.CacheOption = BitmapCacheOption.OnLoad;
                    GC.KeepAlive(this);
                    return drawingIcon;
                }

                if (node.DocumentType.ToLower().Equals("assembly"))
                {
                    assy = new BitmapImage(new Uri("pack://application:,,,/TreehouseLibrary;Component/Images/assembly.png", UriKind.RelativeOrAbsolute));
                    assy.CacheOption = BitmapCacheOption.OnLoad;
                    GC.KeepAlive(this);
                    return assy;
                }

                if (node.DocumentType.ToLower().Equals("part"))
                {
                    part = new BitmapImage(new Uri("pack://application:,,,/TreehouseLibrary;Component/Images/part.png", UriKind.RelativeOrAbsolute));
                    part.CacheOption = BitmapCacheOption.OnLoad;
                    GC.KeepAlive(this);
                    return part;
                }
            }

            //otherwise, use pre-configured icons provided by PDM system
            if (node.NodeIcon != null)
            {
                nodeImage = node.NodeIcon;
               
                GC.KeepAlive(this);
                return nodeImage;
            }
        }

        // BitmapSource is a reference type, so this returns null. It is reached when the node's
        // own icon for the chosen path is null.
        return default (BitmapSource);
    }

    /// <summary>
    /// The settings branch is chosen by CustomMenuItems being non-null, with no Enabled check, so
    /// Custom.CustomSettings.MenuConfiguration itself must be non-null. Each item gets its own
    /// delegate to CustomMenuItemCallback.
    /// </summary>
    public MenuConfiguration GetMenuConfigurationForNode(DocumentNode node)
    {
        CustomMenuItemNoCallback custom = null;
        MenuConfiguration menuConfiguration = null;
        CustomMenuItem item;
        CustomMenuItem oitem;

        menuConfiguration = new MenuConfiguration();

        if (Custom.CustomSettings.MenuConfiguration.CustomMenuItems != null)
        {
            menuConfiguration.MenuButtonChoice = Custom.CustomSettings.MenuConfiguration.MenuButtonChoice;
            menuConfiguration.RightClickChoice = Custom.CustomSettings.MenuConfiguration.RightClickChoice;

            for (int i = 0; i < Custom.CustomSettings.MenuConfiguration.CustomMenuItems.Count; i++)
            {
                custom = Custom.CustomSettings.MenuConfiguration.CustomMenuItems[i];
                BitmapImage icon = null;

                if (custom.IconImagePath != null && !custom.IconImagePath.Equals(""))
                {
                    //load optional app-specific icon for custom buttons
                    icon = new BitmapImage(new Uri(custom.IconImagePath, UriKind.Absolute));
                    icon.CacheOption = BitmapCacheOption.OnLoad;
                }

                item = new CustomMenuItem();
                item.Enabled = custom.Enabled;
                item.Header = custom.Header;
                item.IconImage = icon;
                item.Callback = new MenuItemCallback(CustomMenuItemCallback);

                menuConfiguration.CustomMenuItems.Add(item);
            }
        }
        else
        {
            //disable the overlay menu button and the right click menu
            menuConfiguration.MenuButtonChoice = MenuChoice.None; //disable overlay button menu
            menuConfiguration.RightClickChoice = MenuChoice.None;

            //load a custom icon from application
            BitmapImage checkinIcon = new BitmapImage(new Uri("pack://application:,,,/TreehouseLibrary;Component/Images/checkin.png", UriKind.RelativeOrAbsolute));
            checkinIcon.CacheOption = BitmapCacheOption.OnLoad;
            MenuItemCallback mcallback = new MenuItemCallback(CheckinCallback);

            //hardcode interface callback
            item = new CustomMenuItem();
            item.Header = "Check in";
            item.Callback = mcallback;
            item.Enabled = true;

            menuConfiguration.CustomMenuItems.Add(item);

            BitmapImage checkoutIcon = new BitmapImage(new Uri("pack://application:,,,/TreehouseLibrary;Component/Images/checkout.png", UriKind.RelativeOrAbsolute));
            checkoutIcon.CacheOption = BitmapCacheOption.OnLoad;
            MenuItemCallback ocallback = new MenuItemCallback(CheckoutCallback);

            //hardcode interface callback
            oitem = new CustomMenuItem();
            oitem.Header = "Check out";
            oitem.Callback = ocallback;
            oitem.Enabled = false;

            menuConfiguration.CustomMenuItems.Add(oitem);
        }

        GC.KeepAlive(this);
        return menuConfiguration;
    }


    /// <summary>
    /// Forwards the toolbar button's friendly name to the host through SendToHost, tagged with the
    /// HostRequestToolbarButton request.
    /// </summary>
    public void CustomToolbarButtonClicked(string friendlyName)
    {
        SendToHost(HostRequestToolbarButton, friendlyName);

        GC.KeepAlive(this);
    }

    private void Cleanup()
    {
    }

    /// <summary>
    /// Dispose() passes true, and Cleanup runs only on that path. MarshalAs U1 makes the bool
    /// marshal as a single byte.
    /// </summary>
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        if (disposing)
        {
            Cleanup();
        }
    }

    public void Dispose()
    {
        this.Dispose(true);
        // Dispose has already done the cleanup, so the finalizer is suppressed.
        GC.SuppressFinalize(this);
        GC.KeepAlive(this);
    }
}
