/*
 * Holds the library's enumerations for button and expander visibility, button kinds, menu sources,
 * node layouts, node template names and toolbar button names. System.ComponentModel is imported
 * only for the Description attributes on ExpanderButtonVisibility.
 */
using System.ComponentModel;

namespace TreehouseLibrary
{
    public enum ActionButtonVisibility
    {
        /// <summary>
        /// Off is zero, so a field of this type that is never assigned reads as Off.
        /// </summary>
        Off = 0,
        VisibleOnHover,
        On
    }

    public enum ButtonType
    {
        None = 0,
        Properties,
        Configuration,
        EditMode,
        Menu,
        Delete,
        Custom,
        IconOnly
    }

    public enum ExpanderButtonVisibility
    {
        /// <summary>
        /// Each Description text states the member's behaviour and can be read back through
        /// reflection.
        /// </summary>
        [Description("No button, never expanded")]
        Off = 0,
        [Description("Button on hover when expander items exist")]
        VisibleOnHover,
        [Description("Button is always on if expander items are defined")]
        OnWithItems,
        [Description("Button always visible even when there are no items")]
        On,
        [Description("No button, always expanded")]
        AlwaysExpanded
    }

    public enum MenuChoice
    {
        None = 0,
        TreehouseMenu,
        WindowsMenuByTreehouse,
        WindowsMenuByClient,
        WindowsMenuFromClientTreehouseShows
    }

    public enum NodeConfiguration
    {
        Landscape = 0,
        Portrait,
        Compact,
        Tiny
    }

    public enum NodeTemplateNames
    {
        /// <summary>
        /// Members take consecutive values from zero, so inserting or reordering one shifts the
        /// integer value of every later member.
        /// </summary>
        ThreeOrMoreNodeTemplateWide = 0,
        ThreeOrMoreNodeTemplate,
        ThreeOrMoreNodeTemplateSmall,
        ThreeOrMoreNodeTemplateTiny,
        Hatch_ThreeOrMoreNodeTemplate
    }

    public enum ToolbarButtonNames
    {
        /// <summary>
        /// Casing is mixed, and ToString returns each name exactly as written here.
        /// </summary>
        zoomToArea = 0,
        fitAll,
        stayZoomed,
        ExportToMultipleFolders,
        New,
        open,
        save,
        export,
        exportToExcel,
        UseGroupingToggleButton,
        UseDrawersToggleButton,
        ShowNodeButtonsButton,
        ShowFileImagesToggleButton,
        ShowFileIconsToggleButton,
        BlackModeToggleButton,
        nodeStyleButton,
        viewOptionsButton,
        printButton,
        settings,
        help,
        Custom
    }
}
