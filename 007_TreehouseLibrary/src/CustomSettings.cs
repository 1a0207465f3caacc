/*
 * Holds the serializable settings tree for the library, builds a cached default instance in code,
 * and reads or writes that tree as XML. CustomSettings is the root. The classes at the end of the
 * file are plain property bags for titles, node buttons, menus, expander items and toolbar buttons
 * that XmlSerializer can write. CustomSettingsUtils keeps one static XmlSerializer, a static
 * default file path and the lazily built default instance. BuildCustomSettings() fills and caches
 * the defaults, the path overload loads a file without filling defaults, and SaveCustomSettings
 * writes any instance back; file errors are traced, not thrown.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Media;

namespace TreehouseLibrary 
{
    /// <summary>
    /// Root of the settings tree. Each public read/write property becomes an XML element when
    /// CustomSettingsUtils serializes it, and a property left null is left out of the XML.
    /// </summary>
    [Serializable]
    public class CustomSettings
    {
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create instances while
        /// deserializing. Nothing is set here, so every section starts null and
        /// DisplayFileNameExtension starts false.
        /// </summary>
        public CustomSettings()
        {
        }        

        public NodeAppearance NodeAppearance { get; set; }

        public NodeButtonsConfigurationNoCallback NodeButtonsConfiguration { get; set; }        

        public NodeTitlesNoCallback NodeTitles { get; set; }

        /// <summary>
        /// A plain bool, so when the XML has no element for it, it reads back as false.
        /// </summary>
        public bool DisplayFileNameExtension { get; set; }

        /// <summary>
        /// These icon paths are stored only as strings; BuildCustomSettings leaves all three null.
        /// </summary>
        public string AssemblyIconPath { get; set; }

        public string PartIconPath { get; set; }

        public string DocumentIconPath { get; set; }

        /// <summary>
        /// BuildCustomSettings never fills this section or ToolbarConfiguration, so the code-built
        /// defaults carry both as null.
        /// </summary>
        public ExpanderConfigurationNoCallback ExpanderConfiguration { get; set; }

        public MenuConfigurationNoCallback MenuConfiguration { get; set; }

        public ToolbarConfigurationNoCallback ToolbarConfiguration { get; set; }
    }

    /// <summary>
    /// Static helper that owns the shared serializer, the default file path and the cached default
    /// settings; all of this state is static and lasts for the life of the application domain.
    /// </summary>
    public static class CustomSettingsUtils
    {
        /// <summary>
        /// Default target for the one-argument SaveCustomSettings. It is set by the static
        /// constructor and can be changed by the client afterward. The path overload of
        /// BuildCustomSettings ignores it and uses its own argument.
        /// </summary>
        public static string CustomSettingsPath { get; set; }

        /// <summary>
        /// Built once and reused for every load and save. Static field initializers run before the
        /// static constructor body, so the serializer exists before any method of the class can
        /// run.
        /// </summary>
        private static XmlSerializer CustomSettingsSerializer = new XmlSerializer(typeof(CustomSettings));

        static CustomSettingsUtils()
        {
            // Joins the user's Personal (Documents) folder to a fixed file name with a backslash;
            // a folder of C:\Docs gives C:\Docs\CustomSettings.xml.
            CustomSettingsPath = System.Environment.GetFolderPath(
                System.Environment.SpecialFolder.Personal) +
                "\\CustomSettings.xml";

            System.Diagnostics.Trace.WriteLine("Constructing CustomSettingsUtils", "CustomSettingsUtils");
            System.Diagnostics.Trace.WriteLine("CustomSettingsPath = " + CustomSettingsPath, "CustomSettingsUtils");
        }

        /// <summary>
        /// Cache for the code-built defaults. Only BuildCustomSettings() assigns it, so after the
        /// first call every later call gets this same instance, including any changes callers made
        /// to it.
        /// </summary>
        public static CustomSettings customSettings { get; private set; }

        /// <summary>
        /// Buildcustom settings is called once by the Treehouse app to retrieve a custom settings object created
        /// in code.  In addition, Treehouse defines its own default custom settings object.  The client app may
        /// change the custom settings path after calling this function.
        /// </summary>
        public static CustomSettings BuildCustomSettings()
        {
            // The defaults are built only once. On later calls this whole block is skipped and the
            // cached object is returned as it stands, not a copy.
            if(customSettings == null)
            {
                // A fresh object has every section null, so each null check below passes on this
                // first build and every default section is created.
                customSettings = new CustomSettings();

                if (customSettings.NodeAppearance == null)
                {
                    customSettings.NodeAppearance = new NodeAppearance();
                    customSettings.NodeAppearance.Enabled = true;
                    // The template is chosen by name only; this file keeps no list of valid
                    // template names.
                    customSettings.NodeAppearance.NodeTemplateName = "ThreeOrMoreNodeTemplateWide";
                    customSettings.NodeAppearance.ExpanderButtonVisibility = ExpanderButtonVisibility.VisibleOnHover;

                    //the following were left as defaults for colors and tile boarder thickness and color:
                    customSettings.NodeAppearance.TileBackground = System.Windows.Media.Color.FromArgb(255, 240, 240, 241); //VS2017Light VisualTree Light Gray (getDefaultColorsDict)
                    customSettings.NodeAppearance.TileBoarderColor = System.Windows.Media.Color.FromArgb(255, 182, 182, 183); //VS2017Light, VisualTree.Node.Common.BorderHovered Medium Gray (getDefaultColorsDict)

                    //the following were added in order to remove the red stripe on the left:
                    customSettings.NodeAppearance.TileLeftStripeColor = System.Windows.Media.Color.FromArgb(1, 182, 182, 183);                    
                    // The stripe is hidden two ways: its width is 0, and its color has an alpha of
                    // 1 out of 255, which is almost fully transparent.
                    customSettings.NodeAppearance.TileLeftStripeWidth = 0;
                    customSettings.NodeAppearance.TileBoarderThickness = 1;

                    customSettings.NodeAppearance.CountsVisibility = ActionButtonVisibility.On;                    
                    customSettings.NodeAppearance.CountsReadOnly = true;
                    // DashStyles.Solid has an empty dash collection, so the border is stored as a
                    // solid line.
                    customSettings.NodeAppearance.TileBoarderStyle = DashStyles.Solid.Dashes;
                    // Opacity runs from 0 to 1; 1.0 keeps the tile background fully opaque.
                    customSettings.NodeAppearance.TileBackgroundOpacity = 1.0;
                }

                if (customSettings.NodeButtonsConfiguration == null)
                {
                    customSettings.NodeButtonsConfiguration = new NodeButtonsConfigurationNoCallback();
                    customSettings.NodeButtonsConfiguration.Enabled = true;
                    customSettings.NodeButtonsConfiguration.DrawingButtonVisible = ActionButtonVisibility.On;
                    // Eight fixed slots. The first four are live buttons (Properties,
                    // Configuration, EditMode, Menu). The last four are placeholders with type
                    // None, visibility Off and tooltip "None".
                    customSettings.NodeButtonsConfiguration.CustomNodeButtons = new CustomNodeButtonNoCallback[]
                        {
                            new CustomNodeButtonNoCallback() { Type = ButtonType.Properties, CustomButtonVisibility = ActionButtonVisibility.On, Tooltip = "Properties" },
                            new CustomNodeButtonNoCallback() { Type = ButtonType.Configuration, CustomButtonVisibility = ActionButtonVisibility.On, Tooltip = "Configuration" },
                            new CustomNodeButtonNoCallback() { Type = ButtonType.EditMode, CustomButtonVisibility = ActionButtonVisibility.On, Tooltip = "EditMode" },
                            new CustomNodeButtonNoCallback() { Type = ButtonType.Menu, CustomButtonVisibility = ActionButtonVisibility.On, Tooltip = "Menu" },
                            new CustomNodeButtonNoCallback() { Type = ButtonType.None, CustomButtonVisibility = ActionButtonVisibility.Off, Tooltip = "None" },
                            new CustomNodeButtonNoCallback() { Type = ButtonType.None, CustomButtonVisibility = ActionButtonVisibility.Off, Tooltip = "None" },
                            new CustomNodeButtonNoCallback() { Type = ButtonType.None, CustomButtonVisibility = ActionButtonVisibility.Off, Tooltip = "None" },
                            new CustomNodeButtonNoCallback() { Type = ButtonType.None, CustomButtonVisibility = ActionButtonVisibility.Off, Tooltip = "None" } };
                }

                if (customSettings.NodeTitles == null)
                {
                    customSettings.NodeTitles = new NodeTitlesNoCallback();

                    customSettings.NodeTitles.Enabled = true;

                    // The header gets ID 1 and the two sub-headers get IDs 2 and 3, so each title
                    // line has its own ID. The header text is empty, and the sub-headers never set
                    // Text, so theirs stays null.
                    customSettings.NodeTitles.Header = new NodeTitleNoCallback();
                    customSettings.NodeTitles.Header.ID = 1;
                    customSettings.NodeTitles.Header.Text = "";
                    customSettings.NodeTitles.Header.Editable = false;
                    customSettings.NodeTitles.Header.FontFamily = "Segoe UI";
                    // The header uses size 13 and the sub-headers use 11. Weight is never set on
                    // any title line, so all three keep the FontWeight struct default.
                    customSettings.NodeTitles.Header.FontSize = 13;
                    customSettings.NodeTitles.Header.Style = FontStyles.Normal;
                    customSettings.NodeTitles.Header.TextColor = System.Windows.Media.Colors.Black;

                    customSettings.NodeTitles.SubHeaders = new List<NodeTitleNoCallback>();

                    customSettings.NodeTitles.SubHeaders.Add(
                        new NodeTitleNoCallback()
                        {
                            ID = 2,
                            Editable = false,
                            FontFamily = "Segoe UI",
                            FontSize = 11,
                            Style = FontStyles.Normal,
                            TextColor = Colors.Black,
                        });

                    customSettings.NodeTitles.SubHeaders.Add(
                        new NodeTitleNoCallback()
                        {
                            ID = 3,
                            Editable = false,
                            FontFamily = "Segoe UI",
                            FontSize = 11,
                            Style = FontStyles.Normal,
                            TextColor = Colors.Black,
                        });
                }

                // CustomMenuItems is already an empty list from the constructor, so only the
                // enable flag and the menu choices are set here. The menu button and right-click
                // both use WindowsMenuByClient.
                if (customSettings.MenuConfiguration == null)
                {
                    customSettings.MenuConfiguration = new MenuConfigurationNoCallback();
                    customSettings.MenuConfiguration.CustomMenuItemsEnabled = true;
                    customSettings.MenuConfiguration.MenuButtonChoice = MenuChoice.WindowsMenuByClient;
                    customSettings.MenuConfiguration.RightClickChoice = MenuChoice.WindowsMenuByClient;
                }
                // DisplayFileNameExtension is always false on the fresh object, so this check
                // always passes and the default ends up true.
                if (!customSettings.DisplayFileNameExtension)
                {
                    customSettings.DisplayFileNameExtension = true;
                }
            }

            return customSettings;
        }

        /// <summary>
        /// Loads settings from an explicit path. Unlike the parameterless overload, it fills in no
        /// defaults and never touches the cached instance.
        /// </summary>
        public static CustomSettings BuildCustomSettings(string customSettingsPath)
        {
            // This local hides the static customSettings property, so nothing loaded here is
            // cached. It stays null if opening or deserializing throws.
            CustomSettings customSettings = null;

            try
            {
                System.Diagnostics.Trace.WriteLine("Entering BuildCustomSettings2", "CustomSettingsUtils");

                // File.Exists returns false for a null or empty path instead of throwing, so such
                // a path takes the not-found branch.
                if (File.Exists(customSettingsPath))
                {
                    // The file is opened read-only. The using block closes it even when
                    // Deserialize throws, so a bad file is not left open.
                    using (Stream file = new FileStream(customSettingsPath, FileMode.Open, FileAccess.Read))
                    {
                        // If the XML is malformed or its root element does not match
                        // CustomSettings, Deserialize throws InvalidOperationException, which
                        // lands in the catch below.
                        customSettings = (CustomSettings)CustomSettingsSerializer.Deserialize(file);                        
                    }

                    System.Diagnostics.Trace.WriteLine("Custom settings file " + customSettingsPath + " read.", "CustomSettingsUtils");
                }
                else
                {
                    // A missing file is not an error. It is traced, and a new object with every
                    // section null is returned.
                    customSettings = new CustomSettings();
                    System.Diagnostics.Trace.WriteLine("Custom settings file " + customSettingsPath + " not found.", "CustomSettingsUtils");
                }              
            }
            catch (Exception ex)
            {
                // Only the message is traced, with no category and no newline. The method still
                // returns normally, so to the caller a failed load shows up only as a null result.
                System.Diagnostics.Trace.Write(ex.Message);
            }

            return customSettings;
        }

        /// <summary>
        /// SaveCustomSettings is called when the Client app wants to save custom settings.  A default Treehouse one or one
        /// created by the client in code may be saved.
        /// </summary>
        /// <param name="settings"></param>
        public static void SaveCustomSettings(CustomSettings settings)
        {
            try
            {
                // Saves to the current value of CustomSettingsPath, so a path the client set after
                // startup is used.
                SaveCustomSettings(CustomSettingsPath, settings);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.Write(ex.Message);
            }
        }

        /// <summary>
        /// Writes any instance, whether the cached defaults or one the client built, to the given
        /// path. Errors are traced rather than thrown.
        /// </summary>
        public static void SaveCustomSettings(string customSettingsPath, CustomSettings settings)
        {
            try
            {
                // File.Create creates the file or truncates an existing one, so any earlier
                // settings at this path are replaced in full.
                using (FileStream fs = File.Create(customSettingsPath))
                {
                    CustomSettingsSerializer.Serialize(fs, settings);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.Write(ex.Message);
            }
        }
    }

    /// <summary>
    /// A header plus an ordered list of sub-headers; the defaults fill one header and two
    /// sub-headers.
    /// </summary>
    public class NodeTitlesNoCallback
    {
        public bool Enabled { get; set; }
        public NodeTitleNoCallback Header { get; set; }
        public List<NodeTitleNoCallback> SubHeaders { get; set; }
    }

    public class NodeTitleNoCallback
    {
        public int ID { get; set; }
        public string Text { get; set; }
        public bool Editable { get; set; }
        public string FontFamily { get; set; }
        public int FontSize { get; set; }
        public FontWeight Weight { get; set; }
        public FontStyle Style { get; set; }
        public System.Windows.Media.Color TextColor { get; set; }
    }

    /// <summary>
    /// Note that the configuration class was unable to remain without the callbacks, so the callback function was removed when
    /// it was used to serialize from the CustomSettings class.
    /// </summary>
    public class ExpanderConfigurationNoCallback
    {
        /// <summary>
        /// The constructor starts Items as an empty list, so a new instance never holds a null
        /// list, while CustomExpanderItemsEnabled starts false.
        /// </summary>
        public bool CustomExpanderItemsEnabled { get; set; }
        public List<CustomExpanderItemNoCallback> Items { get; set; }

        public ExpanderConfigurationNoCallback()
        {
            Items = new List<CustomExpanderItemNoCallback>();
        }
    }

    /// <summary>
    /// Note that the configuration class was unable to remain without the callbacks, so the callback function was removed when
    /// it was used to serialize from the CustomSettings class.
    /// </summary>
    public class CustomExpanderItemNoCallback
    {
        public string Header { get; set; }
        public string PropertyName { get; set; }
        /// <summary>
        /// Typed as object, so XmlSerializer can write only values of types it already knows, such
        /// as strings and primitives. Any other runtime type makes serialization throw.
        /// </summary>
        public object PropertyValue { get; set; }
        public bool Editable { get; set; }        
        public string IconImagePath { get; set; }
        public System.Windows.Media.Color TextColor { get; set; }
    }

    /// <summary>
    /// Note that the configuration class was unable to remain without the callbacks, so the callback function was removed when
    /// it was used to serialize from the CustomSettings class.
    /// </summary>
    public class NodeButtonsConfigurationNoCallback
    {
        public bool Enabled { get; set; }
        public ActionButtonVisibility DrawingButtonVisible { get; set; }
        /// <summary>
        /// An array rather than a list, so the number of slots is fixed by whoever assigns it; the
        /// defaults use eight.
        /// </summary>
        public CustomNodeButtonNoCallback[] CustomNodeButtons { get; set; }
    }


    public class CustomNodeButtonNoCallback
    {
        public ButtonType Type { get; set; }
        public string Tooltip { get; set; }
        public string IconImagePath { get; set; }
        public ActionButtonVisibility CustomButtonVisibility { get; set; }
    }

    public class MenuConfigurationNoCallback 
    {
        public List<CustomMenuItemNoCallback> CustomMenuItems { get; set; }
        public MenuChoice MenuButtonChoice { get; set; }
        public MenuChoice RightClickChoice { get; set; }
        public bool CustomMenuItemsEnabled { get; set; }

        /// <summary>
        /// Starts CustomMenuItems as an empty list, so BuildCustomSettings can leave the list
        /// alone. Both MenuChoice fields start at the enum's zero value.
        /// </summary>
        public MenuConfigurationNoCallback()
        {
            CustomMenuItems = new List<CustomMenuItemNoCallback>();
        }
    }

    /// <summary>
    /// Note that the configuration class was unable to remain without the callbacks, so the callback function was removed when
    /// it was used to serialize from the CustomSettings class.
    /// </summary>
    public class CustomMenuItemNoCallback 
    {
        public string Header { get; set; }
        public string IconImagePath { get; set; }
        public bool Enabled { get; set; }       
    }

    public class ToolbarConfigurationNoCallback
    {
        /// <summary>
        /// This class has no constructor, unlike the expander and menu sections, so ToolbarButtons
        /// starts null.
        /// </summary>
        public List<ToolbarButtonNoCallback> ToolbarButtons { get; set; }
        public bool Enabled { get; set; }
    }

    /// <summary>
    /// Note that the configuration class was unable to remain without the callbacks, so the callback function was removed when
    /// it was used to serialize from the CustomSettings class.
    /// </summary>
    public class ToolbarButtonNoCallback
    {
        public string Name { get; set; }
        public string FriendlyName { get; set; }
        public string IconImagePath { get; set; }
        public bool Enabled { get; set; }
    }
}
