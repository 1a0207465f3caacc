/*
 * Draws one configuration of a document node as a tile in the visual tree. The tile has up to
 * three stacked instance shapes, count inputs, titles, an expander panel, action buttons and an
 * optional drawing drawer. Most of what the template shows comes from computed properties; setters
 * and model-event handlers raise PropertyChanged for every name whose value depends on what
 * changed, so the bindings re-read them. The constructor subscribes to the node, configuration and
 * child component, reads host settings and applies a template, and OnApplyTemplate wires the named
 * template parts. Mouse and drag handlers drive selection, drag, drop and import, the static Add,
 * Remove and Move edit the parent document's configuration, and SetDisconnected undoes the model
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Windows;
using System.ComponentModel;
using TreehouseModel;
using System.IO;
using System.Threading;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Diagnostics;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using ToolTipData = System.Windows.Controls.ToolTip;
using System.Windows.Resources;
using System.Runtime.InteropServices;
using TreehouseFileInterface;
using System.Windows.Interop;

namespace TreehouseLibrary
{
    /// <summary>
    /// Derives from Button for its template and press handling, and implements
    /// INotifyPropertyChanged so template bindings to the computed properties refresh when Notify
    /// names them; a dependent property that is not notified keeps its old bound value.
    /// </summary>
    public class VisualTreeNode : Button, INotifyPropertyChanged
    {
        /// <summary>
        /// Subtree that hosts this tile, or null for a tile built outside the tree through the
        /// configuration-only constructor. GetLayoutPoint and NodeWouldIntroduceCycle climb upward
        /// from it through ParentTree.
        /// </summary>
        private VisualSubTree tree;
        /// <summary>
        /// Offset of the tile inside its own subtree, not in the whole canvas; GetLayoutPoint adds
        /// the location of each ancestor subtree to reach outer coordinates.
        /// </summary>
        private Point location;
        /// <summary>
        /// Backs Selected: one instance of this tile is selected. The two setters keep it
        /// consistent with allSelected: AllSelected true forces Selected true, and Selected false
        /// clears AllSelected.
        /// </summary>
        private bool selected;
        /// <summary>
        /// Backs AllSelected: every instance counts as selected, so SelectedInstanceCount reports
        /// the full InstanceCount. The InstanceCount setter clears it once fewer than two instances
        /// remain.
        /// </summary>
        private bool allSelected;
        /// <summary>
        /// True while a drag over the tile carries data that CanDropData accepts; notified for the
        /// template and cleared on drag leave and on drop.
        /// </summary>
        private bool dragIsOver;
        /// <summary>
        /// Armed on mouse down when the press may start a drag and cleared on mouse up; while set,
        /// SelectedInstanceCount counts the tile even if it is not selected.
        /// </summary>
        private bool dragging;
        /// <summary>
        /// Total instance count of the child component, or 1 for a tile without one; written
        /// directly in the constructor and through the InstanceCount setter afterwards.
        /// </summary>
        private long instanceCount;
        /// <summary>
        /// Suppressed instance count mirrored from the component's SuppressedCountChanged event; 0
        /// without a component.
        /// </summary>
        private long suppressedCount;
        /// <summary>
        /// Position of the Edit Mode item in the menu LoadMenu last built; EditMode_Click reads the
        /// item at this index in both context menus to sync its check mark.
        /// </summary>
        private int editModeMenuItemIndex;
        /// <summary>
        /// Dependency Property
        /// </summary>
        public static DependencyProperty InstanceCountOpacityProperty =
    DependencyProperty.Register("InstanceCountOpacity", typeof(double),
    typeof(VisualTreeNode), new FrameworkPropertyMetadata(0.0d,
        FrameworkPropertyMetadataOptions.AffectsRender,
        OnInstanceCountOpacityChange));
        /// <summary>
        /// Set when the name does not fit its text block or was cut by TruncateName; ToolTipText
        /// then includes CompleteName so the full name stays readable.
        /// </summary>
        private bool nameTooLarge;
        /// <summary>
        /// When true, TextBoxLoaded focuses the name box once and clears the flag, so a just-added
        /// node can be renamed right away.
        /// </summary>
        private bool startWithNameHighlighted;
        /// <summary>
        /// Checked in ConfigNameVisibility after the Tiny and title checks but before the
        /// ShowConfigNames setting, so it wins over that setting.
        /// </summary>
        private bool overrideConfigNameVisibilityAsHidden;
        /// <summary>
        /// Text the name box held after the last NameTextChanged run; restored when new text
        /// contains characters invalid in a file name or exceeds 249 characters.
        /// </summary>
        private string lastGoodName = "";
        /// <summary>
        /// Editable titles built in edit mode, keyed by NodeTitle.ID; BuidHeader fills it and
        /// AddTitles clears it before each rebuild. Two editable titles with the same ID make
        /// Dictionary.Add throw.
        /// </summary>
        private Dictionary<int, NodeTitle> _titles = new Dictionary<int, NodeTitle>();
        /// <summary>
        /// Pending text per editable title ID, updated on every keystroke by TxtBx_TextChanged and
        /// handed to the title callback by EditHeaderButton_Click when Save is pressed.
        /// </summary>
        private Dictionary<int, string> _titleNewContent = new Dictionary<int, string>();

        /// <summary>
        /// Shared by all tiles: the constructor compares each new tile's document with this value,
        /// and its subtree chain with NewlyAddedNodeParent, to decide whether the name box starts
        /// focused.
        /// </summary>
        private static DocumentNode NewlyAddedNode = null;
        /// <summary>
        /// Subtree under which the recorded node must sit for the name highlight; null matches only
        /// a tile built outside any tree.
        /// </summary>
        private static VisualSubTree NewlyAddedNodeParent = null;
        /// <summary>
        /// Panel for the header and sub-header titles, looked up from the current template in
        /// AddTitles.
        /// </summary>
        private StackPanel headersStackPanel;
        /// <summary>
        /// Panel with up to three expander items shown while the tile is collapsed; null until
        /// AddTitles runs with titles enabled, and FillCollapsedValues does nothing until then.
        /// </summary>
        private StackPanel collapsedStackPanel;
        /// <summary>
        /// Set when the name box raises Loaded; TruncateName only measures LineCount after this,
        /// and SetTemplate clears it when a new template brings a new box.
        /// </summary>
        private bool textBoxLoaded;

        /// <summary>
        /// Drawing document whose drawer should open when that drawing's representation arrives;
        /// AddDrawingRepresentation compares against it and clears it on every call.
        /// </summary>
        private DocumentNode openDrawingDrawerForThisNode;
        /// <summary>
        /// Ctrl state at mouse down; chooses Copy rather than Move for the drag started in
        /// MouseMoveOnNode and lifts the drag restrictions on save-as-new documents and
        /// non-removable children.
        /// </summary>
        private bool doCopy;
        /// <summary>
        /// Set when a plain press lands on an all-selected multi-instance tile; MouseUpOnNode
        /// reduces the selection to one instance only if no drag followed, so the same press can
        /// still drag every instance.
        /// </summary>
        private bool delayUnselectAll;
        /// <summary>
        /// Set by a Ctrl press on an already selected tile; the deselect waits for mouse up and is
        /// dropped if the press turned into a drag.
        /// </summary>
        private bool delayUnselect;
        /// <summary>
        /// True once MouseMoveOnNode has started a drag from the current press; it cancels the
        /// deferred deselects and is reset in MouseUpOnNode.
        /// </summary>
        private bool dragged;
        /// <summary>
        /// Press point in tile coordinates; the drag starts only after the pointer has moved at
        /// least the system minimum drag distance from it.
        /// </summary>
        private Point startMousePosition;
        /// <summary>
        /// AllSelected at the moment the drag was armed; Remove, Move and SelectedInstanceCount
        /// read it instead of AllSelected while dragging.
        /// </summary>
        private bool wasAllSelectedBeforeDrag;
        /// <summary>
        /// Side panel listing the drawings of this configuration; created by the first
        /// AddDrawingRepresentation and detached in SetDisconnected.
        /// </summary>
        private DrawingDrawer drawingDrawer;
        /// <summary>
        /// Limits the zoom pulse in SetNodeFittedWithZoom to one per tile; set after the first call
        /// whatever the zoom was.
        /// </summary>
        private bool alreadyAnimatedZoomFocusForThisNode;

        /// <summary>
        /// Viewer that owns the tile; resources, settings and the host interface are all reached
        /// through it, so it has to be set before nearly any other member is used.
        /// </summary>
        public VisualTreeViewer ParentWindow { get; set; }
        /// <summary>
        /// Host callbacks and display settings, reached through ParentWindow, so reading this
        /// throws NullReferenceException while ParentWindow is null.
        /// </summary>
        private CppInterface ClientInterface => ParentWindow.ClientInterface;
        /// <summary>
        /// Raised by the Location setter before queued loading messages are shown.
        /// </summary>
        public event EventHandler LocationUpdated;

        /// <summary>
        /// Resource key of the control template SetTemplate applies. Precedence: a node without
        /// read access gets the hatch template; then a non-blank override from the viewer settings,
        /// with the Tiny name replaced by Small; then the name from an enabled NodeAppearance; else
        /// Small. Example: an override of ThreeOrMoreNodeTemplateTiny yields
        /// ThreeOrMoreNodeTemplateSmall, and the node's appearance is never consulted.
        /// </summary>
        public string NodeTemplatName
        {
            get
            {
                if (Node.IsNoReadAccessToFile)
                {
                    return NodeTemplateNames.Hatch_ThreeOrMoreNodeTemplate.ToString();
                }
                if(!string.IsNullOrWhiteSpace(ClientInterface.VisualTreeViewer.Settings.NodeTemplateStyleOverride))
                {
                    if(ClientInterface.VisualTreeViewer.Settings.NodeTemplateStyleOverride.Equals(NodeTemplateNames.ThreeOrMoreNodeTemplateTiny.ToString()))
                    {
                        return NodeTemplateNames.ThreeOrMoreNodeTemplateSmall.ToString();
                    }
                    return ClientInterface.VisualTreeViewer.Settings.NodeTemplateStyleOverride;
                }
                
                if(NodeAppearance != null && NodeAppearance.Enabled && !string.IsNullOrWhiteSpace(NodeAppearance.NodeTemplateName))
                {
                    return NodeAppearance.NodeTemplateName;
                }

                return NodeTemplateNames.ThreeOrMoreNodeTemplateSmall.ToString();
            }
        }
        
        /// <summary>
        /// Landscape configuration; selects the wide widths 367 or 217, the 500 pixel expanded
        /// width and the drawer side.
        /// </summary>
        public bool WideTemplate
        {
            get { return (ClientInterface.NodeConfiguration == NodeConfiguration.Landscape); }
        }

        /// <summary>
        /// Portrait configuration; used by HeadersMargin and by the title box widths.
        /// </summary>
        public bool TallTemplate
        {
            get { return (ClientInterface.NodeConfiguration == NodeConfiguration.Portrait); }
        }

        /// <summary>
        /// True for both Compact and Tiny, so every Small check also applies to Tiny tiles.
        /// </summary>
        public bool SmallTemplate
        {
            get
            {
                return (ClientInterface.NodeConfiguration == NodeConfiguration.Compact
                    || ClientInterface.NodeConfiguration == NodeConfiguration.Tiny);
            }
        }

        /// <summary>
        /// Tiny only; most visibility properties return Collapsed first when this is true, leaving
        /// a bare tile.
        /// </summary>
        public bool UltraSmallTemplate
        {
            get { return (ClientInterface.NodeConfiguration == NodeConfiguration.Tiny); }
        }

        /// <summary>
        /// Host switch; ImageButtonGridVisibility collapses the top button row when it is off.
        /// </summary>
        public bool EnableTopNodeButtons => ClientInterface.EnableTopNodeButtons;
        

        /// <summary>
        /// Besides storing the value and raising LocationUpdated, the setter shows any messages
        /// queued on the node during loading next to the tile and then clears them; later sets with
        /// nothing queued only store and raise.
        /// </summary>
        public Point Location
        {
            get
            {
                return this.location;
            }
            set
            {
                this.location = value;
                LocationUpdated?.Invoke(this, EventArgs.Empty);
                if (Node.LoadingMessages != null && Node.LoadingMessages.Count > 0)
                {
                    // Messages are joined with blank lines: queued messages A and B show as A, an
                    // empty line, then B.
                    string msg = "";
                    foreach (string s in Node.LoadingMessages)
                    {
                        if (msg != "")
                        {
                            msg += "\n\n";
                        }
                        msg += s;
                    }
                    this.tree.TopTree.DisplayMessageNextToElementForSpecifiedTime(msg, this, true, -1);
                    // Cleared after display so a later Location set does not show the same
                    // messages again.
                    Node.ClearLoadingMessages();
                }
            }
        }

        public VisualSubTree Tree
        {
            get { return tree; }
        }
        
		/// <summary>
		/// Null when the tile has no subtree or the chain up to the viewer is incomplete.
		/// </summary>
		public VisualTreeViewer TreeViewer => this.tree?.TopTree?.ParentView;

        public DocumentNode Node
        {
            // The document is taken from the configuration, so each tile stands for one
            // configuration of one document.
            get { return this.Configuration.Document; }
        }

        /// <summary>
        /// Document of the configuration that holds this child component, i.e. the parent in the
        /// tree; null for a tile created without a child component.
        /// </summary>
        public DocumentNode ParentNode
        {
            get
            {
                if(this.CorrespondingChildComponent == null)
                {
                    return null;
                }
                return this.CorrespondingChildComponent.Parent.Document;
            }
        }

        /// <summary>
        /// Set once in the constructor; Node, CompleteName, the menus and the add and remove calls
        /// read the document and configuration name from it.
        /// </summary>
        public Configuration Configuration { get; private set; }

        /// <summary>
        /// Parent-side record of this child: total, existing, new and suppressed instance counts
        /// and the parent configuration; null when the tile was built without one.
        /// </summary>
        public ChildComponent CorrespondingChildComponent { get; private set; }

        /// <summary>
        /// Existing documents show their file name, or the imported name for a virtual node that
        /// has one; new documents show Name. The tile's configuration name is appended only when
        /// the document has more than one: file Plate shown in configuration Long gives Plate
        /// (Long).
        /// </summary>
        public string CompleteName
        {
            get
            {
                string ret = "";
                if(this.Node.IsExistingDocument)
                {
                    if(this.Node.IsVirtual && this.Node.ImportedFileName.Length > 0)
                    {
                        ret += this.Node.ImportedFileName;
                    }
                    else
                    {
                        ret += this.Node.Filename;
                    }
                }
                else
                {
                    ret += this.Node.Name;
                }
                if(this.Node.ConfigurationCount > 1)
                {
                    ret += " (" + this.Configuration.Name + ")";
                }
                return ret;
            }
        }

        /// <summary>
        /// Toggled by EditMode_Click; switches editable titles to text boxes and decides which of
        /// the two edit buttons shows.
        /// </summary>
        public bool EditMode { get; private set; }
        /// <summary>
        /// Set once CreateButton has placed the edit-mode button pair; EditMode_Click only swaps
        /// their visibility when this is set.
        /// </summary>
        public bool HasEditModeButton { get; private set; }



        /// <summary>
        /// True from an accepted mouse down until mouse up, even before the pointer has moved far
        /// enough to start the drag.
        /// </summary>
        public bool Dragging
        {
            get
            {
                return this.dragging;
            }
        }

        /// <summary>
        /// The setter does its work only on an actual change, and fans out to every bound property
        /// whose value depends on the count.
        /// </summary>
        public long InstanceCount
        {
            get
            {
                return instanceCount;
            }

            set
            {
                if(this.instanceCount != value)
                {
                    long oldInstanceCount = this.instanceCount;
                    this.instanceCount = value;
                    // All-instance selection needs at least two instances, so dropping below two
                    // clears it.
                    if (this.instanceCount < 2 && this.AllSelected)
                    {
                        AllSelected = false;
                    }

                    // The tooltip depends on the count: with one instance, quick help off and a
                    // fitting name it is empty.
                    ToolTip = ToolTipText;
                    
                    // The input is written only when it shows a different value, so a count that
                    // came from the input itself does not rewrite its text.
                    IntegerControl IC = InstanceCountInput;
                    if(IC != null && value != IC.IntegerValue)
                    {
                        IC.SetIntegerValue(value);
                    }
                    Notify("InstanceCount");
                    // Crossing 2 fades the count in or out and toggles the second stacked shape: 1
                    // to 2 shows, 2 to 1 hides, 2 to 5 does neither.
                    if (oldInstanceCount < 2 && this.instanceCount >= 2)
                    {
                        Notify("SecondInstanceVisibility");
                        ShowInstanceCount();
                    }
                    else if (oldInstanceCount >= 2 && this.instanceCount < 2)
                    {
                        Notify("SecondInstanceVisibility");
                        HideInstanceCount();
                    }

                    // Same threshold test at 3 for the third stacked shape.
                    if (oldInstanceCount < 3 && this.instanceCount >= 3)
                    {
                        Notify("ThirdInstanceVisibility");
                    }
                    else if (oldInstanceCount >= 3 && this.instanceCount < 3)
                    {
                        Notify("ThirdInstanceVisibility");
                    }

                    // Margins depend only on min(count, 3), so they are renotified only when that
                    // changes: 2 to 5 compares 2 with 3 and notifies, 3 to 7 compares 3 with 3 and
                    // does not.
                    if (Math.Min(oldInstanceCount, 3) != Math.Min(this.instanceCount, 3))
                    {
                        Notify("NodeMargin");
                        Notify("SecondInstanceMargin");
                        Notify("InstanceCountMargin");
                        // A tile with a drawer also asks the top tree to arrange again after the
                        // margin change.
                        if(this.drawingDrawer != null)
                        {
                            this.tree.TopTree.InvalidateArrange();
                        }
                    }
                    // Fills and dash styles depend on the count through the suppression rules, so
                    // they are renotified on every change.
                    Notify("SuppressedCountMargin");
                    Notify("FirstInstanceStrokeDash");
                    Notify("FirstInstanceFill");
                    Notify("SecondInstanceFill");
                    Notify("ThirdInstanceFill");
                    Notify("SecondInstanceStrokeDash");
                    Notify("ThirdInstanceStrokeDash");
                }
            }
        }

        /// <summary>
        /// Private; changed only from the component's SuppressedCountChanged event, and keeps the
        /// input control, dashes, fills and margins in step.
        /// </summary>
        private long SuppressedCount
        {
            get
            {
                return suppressedCount;
            }
            set
            {
                if(this.suppressedCount != value)
                {
                    this.suppressedCount = value;
                    IntegerControl IC = SuppressedCountInput;
                    if(IC != null)
                    {
                        IC.SetIntegerValue(value);
                        // A positive count is shown at once; hiding happens on mouse leave and
                        // focus loss instead.
                        if (value > 0)
                        {
                            ShowSuppressedCount();
                        }
                    }
                    // Suppression changes which stacked shapes are dashed or tinted and, through
                    // the second and third visibilities, the margins.
                    Notify("FirstInstanceStrokeDash");
                    Notify("SecondInstanceStrokeDash");
                    Notify("ThirdInstanceStrokeDash");
                    Notify("FirstInstanceFill");
                    Notify("SecondInstanceFill");
                    Notify("ThirdInstanceFill");

                    Notify("NodeMargin");
                    Notify("SecondInstanceMargin");
                    Notify("InstanceCountMargin");
                    Notify("SuppressedCountMargin");
                }
            }
        }

        /// <summary>
        /// Instances this tile contributes to a selection-wide action. All-selected, or dragging
        /// after an all-selected press, counts every instance; selected or dragging counts one;
        /// otherwise none. Example: 4 instances with AllSelected gives 4; Selected alone gives 1.
        /// </summary>
        public long SelectedInstanceCount
        {
            get
            {
                if(this.AllSelected || (this.dragging && this.wasAllSelectedBeforeDrag))
                {
                    return this.InstanceCount;
                }
                else if(this.Selected || this.dragging)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
        }

        public NodeTitles NodeTitles { get; set; }

        public NodeButtonsConfiguration ButtonConfig { get; set; }
        public NodeAppearance NodeAppearance { get; set; }
        public MenuConfiguration MenuConfiguration { get; private set; }

        /// <summary>
        /// The top button row is collapsed for Tiny tiles and when the host turns top buttons off.
        /// </summary>
        public Visibility ImageButtonGridVisibility
        {
            get
            {
                if (UltraSmallTemplate || !EnableTopNodeButtons)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Hidden, unlike Collapsed, keeps the element's space, so a missing existing document
        /// leaves a gap instead of shifting the neighbouring buttons.
        /// </summary>
        public Visibility NodePropertiesVisibility
        {
            get
            {
                if(UltraSmallTemplate)
                {
                    return Visibility.Collapsed;
                }
                if (this.Node.IsExistingDocument && this.Node.IsMissingComponent)
                { 
                    return Visibility.Hidden;
                }

                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Same rule as the Remove Document menu item: neither root nor drawing, and either
        /// removable according to CanAddSaveAsNewAndRemoveOption or created from a template.
        /// </summary>
        public Visibility DeleteNodeButtonVisibility
        {
            get
            {
                if (UltraSmallTemplate)
                {
                    return Visibility.Collapsed;
                }
                bool validRemove = false;
                // validRemove starts false because CanAddSaveAsNewAndRemoveOption only ever sets
                // it to true.
                CanAddSaveAsNewAndRemoveOption(this.Node, ref validRemove);
                if (!this.Node.IsRoot && !this.Node.IsDrawing)
                {
                    if (validRemove || this.Node.Template != null)
                    {
                        return Visibility.Visible;
                    }
                }
                return Visibility.Hidden;
            }
        }

        /// <summary>
        /// An explicit Off in the button configuration wins; otherwise the button shows only when
        /// drawers are enabled and the configuration has at least one drawing.
        /// </summary>
        public Visibility DrawingButtonVisibility
        {
            get
            {
                if (UltraSmallTemplate)
                {
                    return Visibility.Collapsed;
                }
                if (ButtonConfig != null && ButtonConfig.DrawingButtonVisible == ActionButtonVisibility.Off)
                {
                    return Visibility.Hidden;
                }
                else if (this.ClientInterface.VisualTreeViewer.Settings.UseDrawingDrawers && this.Configuration.Drawings.Count > 0)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Only a real assembly or part, not a missing or virtual one, offers the configuration
        /// switch.
        /// </summary>
        public Visibility ConfigurationButtonVisibility
        {
            get
            {
                if (UltraSmallTemplate)
                {
                    return Visibility.Collapsed;
                }
                if ((this.Node.IsAssembly || this.Node.IsPart) && !(this.Node.IsMissingComponent || this.Node.IsVirtual))
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Enter-edit button: needs an enabled button configuration and a real assembly or part,
        /// and shows only while not in edit mode; EditModeOnButtonVisibility mirrors it, so at most
        /// one of the pair is visible.
        /// </summary>
        public Visibility EditModeButtonVisibility
        {
            get
            {
                if (UltraSmallTemplate)
                {
                    return Visibility.Collapsed;
                }
                if (ButtonConfig == null || !ButtonConfig.Enabled)
                {
                    return Visibility.Collapsed;
                }
                if ((this.Node.IsAssembly || this.Node.IsPart) && !(this.Node.IsMissingComponent || this.Node.IsVirtual))
                {
                    if (!this.EditMode)
                    {
                        return Visibility.Visible;
                    }
                    else
                    {
                        return Visibility.Collapsed;
                    }
                }
                else
                {
                    return Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Exit-edit button: visible only in edit mode, under the same conditions as the enter
        /// button.
        /// </summary>
        public Visibility EditModeOnButtonVisibility
        {
            get
            {
                if (UltraSmallTemplate)
                {
                    return Visibility.Collapsed;
                }
                if (ButtonConfig == null || !ButtonConfig.Enabled)
                {
                    return Visibility.Collapsed;
                }
                if ((this.Node.IsAssembly || this.Node.IsPart) && !(this.Node.IsMissingComponent || this.Node.IsVirtual))
                {
                    if (!this.EditMode)
                    {
                        return Visibility.Collapsed;
                    }
                    else
                    {
                        return Visibility.Visible;
                    }
                }
                else
                {
                    return Visibility.Hidden;
                }
            }
        }

        public string EditModeButtonTooltip => "Enter edit mode";
        public string EditModeOnButtonTooltip => "Exit edit mode";

        /// <summary>
        /// Menu button for real assemblies and parts only; every other node keeps its space hidden.
        /// </summary>
        public Visibility MenuButtonVisibility
        {
            get
            {

                if (UltraSmallTemplate)
                {
                    return Visibility.Collapsed;
                }
                if (this.Node.IsAssembly || this.Node.IsPart)
                {
                    if (this.Node.IsMissingComponent || this.Node.IsVirtual)
                    {
                        return Visibility.Hidden;
                    }
                    else
                    {
                        return Visibility.Visible;
                    }
                }
                else
                {
                    return Visibility.Hidden;
                }
            }
        }

        public string MenuButtonTooltip
        {
            get
            {
                return "Menu";
            }
        }

        public string ConfigurationButtonTooltip
        {
            get
            {
                // Localized strings are looked up with their English text as resource key;
                // FindResource throws when the key is missing, and {0} receives the configuration
                // name.
                return string.Format(Application.Current.FindResource("Active configuration: {0}. Click to change.").ToString(), this.Configuration.Name);
            }
        }

        public string ConfigNameTooltip
        {
            get
            {
                // Same lookup without the click hint, for the configuration name label.
                return string.Format(Application.Current.FindResource("Active configuration: {0}.").ToString(), Configuration.Name);
            }
        }


        /// <summary>
        /// New-document marker: shown for new or save-as-new documents whose IsValueTextExp is
        /// false. Outside Tiny tiles and enabled titles it is the exact complement of
        /// ExistingDocVisibility, so one of the two markers shows.
        /// </summary>
        public Visibility NewDocVisibility
        {
            get
            {
                if (UltraSmallTemplate)
                {
                    return Visibility.Collapsed;
                }
                if (this.NodeTitles?.Header != null && this.NodeTitles.Enabled)
                {
                    return Visibility.Collapsed;
                }
                if (!this.Node.IsExistingDocument || this.Node.IsSaveAsNewDoc)
                {
                    if (!this.Node.IsValueTextExp)
                    {
                        return Visibility.Visible;
                    }
                }
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Existing-document marker: existing and not save-as-new, or IsValueTextExp set.
        /// </summary>
        public Visibility ExistingDocVisibility
        {
            get
            {
                if (UltraSmallTemplate)
                {
                    return Visibility.Collapsed;
                }
                if (this.NodeTitles?.Header != null && this.NodeTitles.Enabled)
                {
                    return Visibility.Collapsed;
                }
                if (this.Node.IsExistingDocument && !this.Node.IsSaveAsNewDoc || this.Node.IsValueTextExp)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Checks in order: Tiny, enabled titles, the forced-hidden flag, the ShowConfigNames
        /// setting, then drawings, which keep the row's space but hide it.
        /// </summary>
        public Visibility ConfigNameVisibility
        {
            get
            {
                if (UltraSmallTemplate)
                {
                    return Visibility.Collapsed;
                }
                if (this.NodeTitles?.Header != null && this.NodeTitles.Enabled)
                {
                    return Visibility.Collapsed;
                }
                if (overrideConfigNameVisibilityAsHidden)
                {
                    return Visibility.Hidden;
                }
                if (!this.ClientInterface.VisualTreeViewer.Settings.ShowConfigNames)
                {
                    return Visibility.Collapsed;
                }
                if (this.Node.IsDrawing)
                {
                    return Visibility.Hidden;
                }
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// The titles panel shows only when a header exists and titles are enabled; the name and
        /// configuration rows collapse in exactly that case.
        /// </summary>
        public Visibility HeadersVisibility
        {
            get
            {
                if (this.NodeTitles?.Header != null && this.NodeTitles.Enabled)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Expander toggle rules in order. Collapsed for Tiny, for Small without images, for
        /// document types outside the five listed, for drawings when the toolbar drawer toggle is
        /// enabled and drawers are on, and for appearance Off or AlwaysExpanded. Visible for
        /// appearance On or when the host supplies expander items. Otherwise Hidden, keeping its
        /// space.
        /// </summary>
        public Visibility ExpanderVisibility
        {
            get
            {
                if (UltraSmallTemplate || (SmallTemplate && !this.ClientInterface.VisualTreeViewer.Settings.ShowFileImages))
                {
                    return Visibility.Collapsed;
                }

                if (this.DocumentType != "assembly" && this.DocumentType != "part" && this.DocumentType != "attachment"
                    && this.DocumentType != "weldmentcutlist" && this.DocumentType != "drawing")
                {
                    return Visibility.Collapsed;
                }

                if (this.DocumentType == "drawing" && this.TreeViewer.toolbar.UseDrawersToggleButton.IsEnabled
                    && this.TreeViewer.Settings.UseDrawingDrawers)
                {
                    return Visibility.Collapsed;
                }

                if (this.NodeAppearance != null)
                {
                    if (this.NodeAppearance.ExpanderButtonVisibility == ExpanderButtonVisibility.Off
                        || this.NodeAppearance.ExpanderButtonVisibility == ExpanderButtonVisibility.AlwaysExpanded)
                    {
                        return Visibility.Collapsed;
                    }
                }
                if (this.NodeAppearance != null &&
                    this.NodeAppearance.ExpanderButtonVisibility == ExpanderButtonVisibility.On)
                {
                    return Visibility.Visible;
                }
                if (this.ClientInterface?.GetCustomExpanderItemsForNode != null)
                {
                    return Visibility.Visible;
                }
                return Visibility.Hidden;
            }
        }

        /// <summary>
        /// TileLeftStripeWidth is a plain double, so the pattern fails only when NodeAppearance is
        /// null; the stripe width then becomes the left margin, and there is no margin without an
        /// appearance.
        /// </summary>
        public Thickness LeftStripeMargin
        {
            get
            {
                if (this.NodeAppearance?.TileLeftStripeWidth is double leftStripeWidth)
                {
                    return new Thickness(NodeAppearance.TileLeftStripeWidth, 0, 0, 0);
                }
                return new Thickness(0, 0, 0, 0);
            }
        }

        /// <summary>
        /// Same null test for the stripe colour; transparent when there is no appearance.
        /// </summary>
        public SolidColorBrush LeftStripeColor
        {
            get
            {
                if(NodeAppearance?.TileLeftStripeColor is Color stripecolor)
                {
                    return new SolidColorBrush(NodeAppearance.TileLeftStripeColor);
                }

                return new SolidColorBrush(Colors.Transparent);
            }
        }

        /// <summary>
        /// Stacked instance shapes show behind the tile, so the main shape moves down 5 per visible
        /// extra shape: 10 with second and third visible, 5 with only the second, else 0.
        /// GetLayoutPoint uses the same 5 and 10, taken from the count alone.
        /// </summary>
        public Thickness NodeMargin
        {
            get
            {
                if (InstanceCount >= 3 && SecondInstanceVisibility == Visibility.Visible && ThirdInstanceVisibility == Visibility.Visible)
                {
                    return new Thickness(0, 10, 0, 0);
                }
                else if (InstanceCount >= 2 && SecondInstanceVisibility == Visibility.Visible)
                {
                    return new Thickness(0, 5, 0, 0);
                }
                return new Thickness(0, 0, 0, 0);
            }
        }

        /// <summary>
        /// The second shape sits 5 to the right; with a visible third shape it also moves 5 down
        /// and reaches 5 past the bottom and right edges.
        /// </summary>
        public Thickness SecondInstanceMargin
        {
            get
            {
                if (InstanceCount >= 3 && ThirdInstanceVisibility == Visibility.Visible)
                {
                    return new Thickness(5.0d, 5.0d, -5, -5);
                }
                else
                {
                    return new Thickness(5.0d, 0.0d, -5, 0.0d);

                }
            }

        }

        /// <summary>
        /// Fixed to Center; renotified together with the image components.
        /// </summary>
        public HorizontalAlignment ICHorizontalAlignment
        {
            get
            {
                return HorizontalAlignment.Center;
            }
        }

        /// <summary>
        /// The count box follows the stacked shapes: top 40, 45 or 50 and right 10, 12 or 14 for
        /// one, two or three visible shapes, left fixed at 52.
        /// </summary>
        public Thickness InstanceCountMargin
        {
            get
            {
                if (InstanceCount >= 3 && SecondInstanceVisibility == Visibility.Visible && ThirdInstanceVisibility == Visibility.Visible)
                {
                    return new Thickness(52d, 50d, 14d, 0d);
                }

                if (InstanceCount >= 2 && SecondInstanceVisibility == Visibility.Visible)
                {
                    return new Thickness(52d, 45d, 12d, 0d);
                }
                return new Thickness(52d, 40d, 10d, 0d);
            }
        }

        /// <summary>
        /// The suppressed count box sits 18 below the count box: with three visible shapes its top
        /// is 50 + 18 = 68.
        /// </summary>
        public Thickness SuppressedCountMargin
        {
            get
            {

                // Thickness is a struct, so changing the copy leaves InstanceCountMargin
                // untouched.
                Thickness t = this.InstanceCountMargin;
                t.Top += 18;
                return t;
            }
        }

        /// <summary>
        /// The collapsed summary starts 150 in from the left when preview images are shown,
        /// otherwise at the left edge, and 66 down.
        /// </summary>
        public Thickness CollapsedMargin
        {
            get
            {
                Thickness t;
                if (ClientInterface.VisualTreeViewer.Settings.ShowFileImages)
                {
                    t = new Thickness(150, 66, 9, 0);
                }
                else
                {
                    t = new Thickness(0, 66, 9, 0);

                }
                return t;
            }
        }

        /// <summary>
        /// The header's left offset clears whatever sits on the left: image and icon 200, image
        /// alone 159 (wide only), icon 50 on wide or tall, icon 37 on small, nothing 9. Example:
        /// Portrait with images and icons gives 50, because both image cases require WideTemplate.
        /// </summary>
        public Thickness HeadersMargin
        {
            get
            {
                Thickness t;
                if (ClientInterface.VisualTreeViewer.Settings.ShowFileImages && WideTemplate && ClientInterface.VisualTreeViewer.Settings.ShowFileIcons)
                {
                    t = new Thickness(200, 9, 9, 0);
                }
                else if (ClientInterface.VisualTreeViewer.Settings.ShowFileImages && WideTemplate)
                {
                    t = new Thickness(159, 9, 9, 0);
                }
                else if (ClientInterface.VisualTreeViewer.Settings.ShowFileIcons && (WideTemplate || TallTemplate))
                {
                    t = new Thickness(50, 9, 9, 0);
                }
                else if(ClientInterface.VisualTreeViewer.Settings.ShowFileIcons && SmallTemplate)
                {
                    t = new Thickness(37, 9, 9, 0);
                }
                else
                {
                    t = new Thickness(9, 9, 9, 0);
                }
                return t;
            }
        }

        /// <summary>
        /// Same left offsets as CollapsedMargin, with 38 kept free at the bottom.
        /// </summary>
        public Thickness ExpanderItemsMarginMargin
        {
            get
            {
                Thickness t;
                if (ClientInterface.VisualTreeViewer.Settings.ShowFileImages)
                {
                    t = new Thickness(150, 66, 9, 38);
                }
                else
                {
                    t = new Thickness(0, 66, 9, 38);

                }
                return t;
            }
        }

        /// <summary>
        /// Icons start at 159 when images show, otherwise at 9.
        /// </summary>
        public Thickness IconsMargin
        {
            get
            {
                Thickness t;
                if (ClientInterface.VisualTreeViewer.Settings.ShowFileImages)
                {
                    t = new Thickness(159, 9, 9, 0);
                }
                else
                {
                    t = new Thickness(9, 9, 9, 0);

                }
                return t;
            }
        }

        /// <summary>
        /// Display name without its extension: the name is lowercased before EndsWith, so Plate.PRT
        /// with Extension .prt gives Plate, and GetFileNameWithoutExtension then cuts at the last
        /// dot.
        /// </summary>
        public string NodeName
        {
            get
            {
                string s = this.Node.DisplayName;
                if (s.ToLower().EndsWith(Node.Extension))
                {
                    s = System.IO.Path.GetFileNameWithoutExtension(s);
                }
                return s;
            }
        }

        /// <summary>
        /// Refreshes everything that shows the name: the node's display name, NodeName bindings,
        /// the new and existing markers and the name box text.
        /// </summary>
        public void ChangeTileName()
        {
            this.Node.Notify("DisplayName");
            this.Notify("NodeName");
            Document_ExistingStatusChanged(this, null);
            if (NameTextBox != null)
            {
                this.NameTextBox.Text = NodeName;
            }
        }

        /// <summary>
        /// Called when image display changes; renotifies what is bound to the image layout and the
        /// instance margins.
        /// </summary>
        public void NotifyTileImagesComponents()
        {
            this.NotifyUIComponents();
            this.Notify("ICHorizontalAlignment");
            this.Notify("PreviewImageVisibility");
            this.Notify("FileNameMaxHeight");
        }

        public Visibility PreviewImageVisibility
        {
            get
            {
                if (this.ClientInterface.VisualTreeViewer.Settings.ShowFileImages)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Freeze makes the shared bitmap immutable so it can be read on any thread; only a 56
        /// pixel image keeps its size, any other is shown 135 by 100.
        /// </summary>
        public double PreviewImageWidth
        {
            get
            {
                if (!Node.PreviewImage.IsFrozen)
                {
                    Node.PreviewImage.Freeze();
                }
                return Node.PreviewImage.Width == 56d ? 56 : 135;
            }
        }

        public double PreviewImageHeight
        {
            get
            {
                if (!Node.PreviewImage.IsFrozen)
                {
                    Node.PreviewImage.Freeze();
                }
                return Node.PreviewImage.Height == 56d ? 56 : 100;
            }
        }

        /// <summary>
        /// The warning icon is 32 pixels for Landscape and Portrait and 24 for Compact, Tiny or any
        /// other value; the height, width and rect properties below repeat the same sizes.
        /// </summary>
        public BitmapSource WarningNodeIcon
        {
            get
            {
                switch (ClientInterface.NodeConfiguration)
                {
                    case NodeConfiguration.Landscape:
                    case NodeConfiguration.Portrait:
                        {
                            return Node.GetWarningNodeIcon(32);
                        }

                    case NodeConfiguration.Compact:
                    case NodeConfiguration.Tiny:
                        {
                            return Node.GetWarningNodeIcon(24);
                        }
                }
                return Node.GetWarningNodeIcon(24);
            }
        }

        public Visibility IconImageVisibility
        {
            get
            {
                if (ClientInterface.VisualTreeViewer.Settings.ShowFileIcons)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// The file name area is 65 high without a preview image and 35 with one.
        /// </summary>
        public int FileNameMaxHeight
        {
            get
            {
                if (!ClientInterface.VisualTreeViewer.Settings.ShowFileImages)
                {
                    return 65;
                }

                else
                {
                    return 35;
                }
            }
        }


        /// <summary>
        /// The third shape counts as suppressed as soon as any instance is suppressed among three
        /// or more.
        /// </summary>
        private bool ThirdInstanceSuppressed
        {
            get
            {
                if (this.CorrespondingChildComponent != null && this.CorrespondingChildComponent.SuppressedCount > 0
                    && this.CorrespondingChildComponent.TotalInstanceCount > 2)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// The second shape counts as suppressed with two instances and at least one suppressed, or
        /// when more than half are suppressed under integer division. Example: 5 total and 3
        /// suppressed gives 3 &gt; 2, true; 5 and 2 gives 2 &gt; 2, false.
        /// </summary>
        private bool SecondInstanceSuppressed
        {
            get
            {
                if (this.CorrespondingChildComponent == null)
                {
                    return false;
                }
                if (this.CorrespondingChildComponent.TotalInstanceCount == 2 && this.CorrespondingChildComponent.SuppressedCount >= 1)
                {
                    return true;
                }
                if (this.CorrespondingChildComponent.SuppressedCount > this.CorrespondingChildComponent.TotalInstanceCount / 2 &&
                this.CorrespondingChildComponent.TotalInstanceCount > 1)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// True when suppressed equals total, including 0 of 0; false without a component.
        /// </summary>
        private bool AllInstancesSuppressed
        {
            get
            {
                if (this.CorrespondingChildComponent != null)
                {
                    if (this.CorrespondingChildComponent.SuppressedCount == this.CorrespondingChildComponent.TotalInstanceCount)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// An appearance border style wins; otherwise the main shape is dashed only when every
        /// instance is suppressed.
        /// </summary>
        public DoubleCollection FirstInstanceStrokeDash
        {
            get
            {
                if (NodeAppearance?.TileBoarderStyle is DoubleCollection StrokeDash)
                {
                    return StrokeDash;
                }

                if (AllInstancesSuppressed)
                {
                    return DashStyles.Dash.Dashes;
                }
                return DashStyles.Solid.Dashes;
            }
        }

        /// <summary>
        /// Hover and selected colours come in a dark set for BlackMode and a light set otherwise;
        /// each read builds a new brush.
        /// </summary>
        public Brush FirstInstanceFillMouseOver
        {
            get
            {
                return new SolidColorBrush(ClientInterface.BlackMode ? Color.FromRgb(34, 34, 34) : Color.FromRgb(230, 231, 233));
            }
        }

        public Brush InstanceStrokeColorMouseOver
        {
            get
            {
                return new SolidColorBrush(ClientInterface.BlackMode ? Color.FromRgb(24, 95, 171) : Color.FromRgb(125, 125, 125));
            }
        }

        public Brush FirstInstanceFillSelected
        {
            get
            {
                return new SolidColorBrush(ClientInterface.BlackMode ? Color.FromRgb(18, 18, 18) : Color.FromRgb(223, 223, 224));
            }
        }

        public Brush InstanceStrokeColorSelected
        {
            get
            {
                return new SolidColorBrush(ClientInterface.BlackMode ? Color.FromRgb(47, 119, 196) : Color.FromRgb(90, 90, 90));
            }
        }

        /// <summary>
        /// Dot pattern: a 2 unit black dot in a 10 by 10 viewbox, drawn into an 8 by 8 tile, so
        /// everything is scaled to 80 percent and repeated every 8 units.
        /// </summary>
        public Brush HatchPatternBrush
        {
            get
            {
                VisualBrush Brush = new VisualBrush
                {
                    TileMode = TileMode.Tile,
                    Viewport = new Rect(0, 0, 8, 8),
                    ViewportUnits = BrushMappingMode.Absolute,
                    Viewbox = new Rect(0, 0, 10, 10),
                    ViewboxUnits = BrushMappingMode.Absolute
                };
                Ellipse ellipse = new Ellipse();
                ellipse.Width = 2;
                ellipse.Height = 2;
                ellipse.Fill = Brushes.Black;
                Brush.Visual = ellipse;

                return Brush;
            }
        }

        /// <summary>
        /// Warning text starts right of the icon: 50 after a 32 pixel icon, 37 after a 24 pixel
        /// one.
        /// </summary>
        public Thickness WarningTextMargin
        {
            get
            {
                switch (ClientInterface.NodeConfiguration)
                {
                    case NodeConfiguration.Landscape:
                    case NodeConfiguration.Portrait:
                        {
                            return new Thickness(50, 9, 9, 0);
                        }

                    case NodeConfiguration.Compact:
                    case NodeConfiguration.Tiny:
                        {
                            return new Thickness(37, 9, 9, 0);
                        }

                    default:
                        {
                            return new Thickness(37, 9, 9, 0);
                        }
                }
            }
        }

        public double WarningIconHeight
        {
            get
            {
                switch (ClientInterface.NodeConfiguration)
                {
                    case NodeConfiguration.Landscape:
                    case NodeConfiguration.Portrait:
                        {
                            return 32;
                        }

                    case NodeConfiguration.Compact:
                    case NodeConfiguration.Tiny:
                        {
                            return 24;
                        }
                }
                return 24;
            }
        }

        public double WarningIconWidth
        {
            get
            {
                switch (ClientInterface.NodeConfiguration)
                {
                    case NodeConfiguration.Landscape:
                    case NodeConfiguration.Portrait:
                        {
                            return 32;
                        }

                    case NodeConfiguration.Compact:
                    case NodeConfiguration.Tiny:
                        {
                            return 24;
                        }
                }
                return 24;
            }
        }

        public Rect WarningIconRect
        {
            get
            {
                switch (ClientInterface.NodeConfiguration)
                {
                    case NodeConfiguration.Landscape:
                    case NodeConfiguration.Portrait:
                        {
                            return new Rect(0, 0, 32,32);
                        }

                    case NodeConfiguration.Compact:
                    case NodeConfiguration.Tiny:
                        {
                            return new Rect(0, 0, 24, 24);
                        }

                }
                return new Rect(0, 0, 24, 24);
            }
        }

       

        /// <summary>
        /// Fill precedence: an appearance background with nonzero alpha, so a fully transparent
        /// colour counts as unset; then light green for a save-as-new document that is not missing;
        /// then the dark or light default.
        /// </summary>
        public Brush FirstInstanceFill
        {
            get
            {
                if(NodeAppearance?.TileBackground is Color bgColor)
                {
                    if (bgColor.A > 0)
                    {
                        return new SolidColorBrush(NodeAppearance.TileBackground);
                    }
                }

                if (this.Node.IsSaveAsNewDoc && !this.Node.IsMissingComponent)
                {
                    return Brushes.LightGreen;
                }
                return new SolidColorBrush(ClientInterface.BlackMode ? Color.FromRgb(43,43,43) : Color.FromRgb(240, 240, 241));
            }
        }

        /// <summary>
        /// Border colour follows the same rule: the appearance colour unless it is fully
        /// transparent.
        /// </summary>
        public Brush InstanceStrokeColor
        {
            get
            {
                if(NodeAppearance?.TileBoarderColor is Color b)
                {
                    if (b.A != 0)
                    {
                        return new SolidColorBrush(NodeAppearance.TileBoarderColor);
                    }
                }
                return new SolidColorBrush(ClientInterface.BlackMode ? Color.FromRgb(195, 195, 195) : Color.FromRgb(182, 182, 183));
            }
        }

        /// <summary>
        /// The appearance thickness is used only when positive; otherwise 1.
        /// </summary>
        public double InstanceStrokeThickness
        {
            get
            {
                if (NodeAppearance?.TileBoarderThickness is double t && t > 0)
                {
                    return NodeAppearance.TileBoarderThickness;
                }
                return 1.0d;
            }
        }

        /// <summary>
        /// An appearance style wins; otherwise dashed per SecondInstanceSuppressed.
        /// ThirdInstanceStrokeDash does the same with ThirdInstanceSuppressed.
        /// </summary>
        public DoubleCollection SecondInstanceStrokeDash
        {
            get
            {
                if (NodeAppearance?.TileBoarderStyle is DoubleCollection StrokeDash)
                {
                    return StrokeDash;
                }

                if (SecondInstanceSuppressed)
                {
                    return DashStyles.Dash.Dashes;
                }
                return DashStyles.Solid.Dashes;
            }
        }

        /// <summary>
        /// Stacked shapes use the NodeBrush or SuppressedNodeBrush resources rather than the fixed
        /// default of the main shape, and their save-as-new green does not depend on the missing
        /// state.
        /// </summary>
        public Brush SecondInstanceFill
        {
            get
            {
                if (NodeAppearance?.TileBackground is Color bgColor)
                {
                    if (bgColor.A > 0)
                    {
                        return new SolidColorBrush(NodeAppearance.TileBackground);
                    }
                }

                if (this.Node.IsSaveAsNewDoc)
                {
                    return Brushes.LightGreen;
                }
                if (this.SecondInstanceSuppressed)
                {
                    return (Brush)this.FindResource("SuppressedNodeBrush");
                }
                
                return (Brush)this.FindResource("NodeBrush");
            }
        }

        public DoubleCollection ThirdInstanceStrokeDash
        {
            get
            {
                if (NodeAppearance?.TileBoarderStyle is DoubleCollection StrokeDash)
                {
                    return StrokeDash;
                }

                if (this.ThirdInstanceSuppressed)
                {
                    return DashStyles.Dash.Dashes;
                }
                return DashStyles.Solid.Dashes;
            }
        }

        public Brush ThirdInstanceFill
        {
            get
            {
                if (NodeAppearance?.TileBackground is Color bgColor)
                {
                    if (bgColor.A > 0)
                    {
                        return new SolidColorBrush(NodeAppearance.TileBackground);
                    }
                }

                if (this.Node.IsSaveAsNewDoc)
                {
                    return Brushes.LightGreen;
                }
                if (this.ThirdInstanceSuppressed)
                {
                    return (Brush)this.FindResource("SuppressedNodeBrush");
                }
                return (Brush)this.FindResource("NodeBrush");
            }
        }

        /// <summary>
        /// The second shape shows for two or more instances unless it is suppressed while
        /// suppressed documents are hidden; Tiny tiles never show it.
        /// </summary>
        public Visibility SecondInstanceVisibility
        {
            get
            {
                Visibility ret = Visibility.Visible;
                if (UltraSmallTemplate)
                {
                    ret = Visibility.Collapsed;
                }
                else if (this.InstanceCount >= 2)
                {
                    if (this.SecondInstanceSuppressed)
                    {
                        if (!ClientInterface.VisualTreeViewer.Settings.DisplaySuppressedDocs)
                        {
                            ret = Visibility.Collapsed;
                        }
                    }
                }
                else
                {
                    ret = Visibility.Collapsed;
                }

                return ret;
            }
        }

        /// <summary>
        /// Third shape: the same rule at three instances.
        /// </summary>
        public Visibility ThirdInstanceVisibility
        {
            get
            {
                Visibility ret = Visibility.Visible;
                if (UltraSmallTemplate)
                {
                    ret = Visibility.Collapsed;
                }
                else if (this.InstanceCount >= 3)
                {
                    if (this.ThirdInstanceSuppressed)
                    {
                        if (!ClientInterface.VisualTreeViewer.Settings.DisplaySuppressedDocs)
                        {
                            ret = Visibility.Collapsed;
                        }
                    }
                }
                else
                {
                    ret = Visibility.Collapsed;
                }

                return ret;
            }
        }

        /// <summary>
        /// Overlay for a fully suppressed component; Hidden rather than Collapsed outside Tiny, so
        /// it keeps its space.
        /// </summary>
        public Visibility AllSuppressedVisibility
        {
            get
            {
                if (UltraSmallTemplate)
                {
                    return Visibility.Collapsed;
                }
                if(this.CorrespondingChildComponent == null)
                {
                    return Visibility.Hidden;
                }
                if (this.CorrespondingChildComponent.TotalInstanceCount == this.CorrespondingChildComponent.SuppressedCount)
                {
                    return Visibility.Visible;
                }
                return Visibility.Hidden;
            }
        }

        /// <summary>
        /// Does nothing; AffectsRender in the registration already redraws the tile when the
        /// opacity changes.
        /// </summary>
        private static void OnInstanceCountOpacityChange(DependencyObject d,
    DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Opacity of the count box; set at construction and animated to 1 or 0 by
        /// ShowInstanceCount and HideInstanceCount.
        /// </summary>
        public double InstanceCountOpacity
        {
            get { return (double)GetValue(InstanceCountOpacityProperty); }
            set { SetValue(InstanceCountOpacityProperty, value); }
        }

        /// <summary>
        /// The found brush applies unless the node is an existing document missing on disk.
        /// </summary>
        public Brush ExistingBrush
        {
            get
            {
                if (!this.Node.IsExistingDocument || !this.Node.IsMissingComponent)
                {
                    return (Brush)this.ParentWindow.FindResource("FileFoundBrush");
                }
                else
                {
                    return (Brush)this.ParentWindow.FindResource("FileNotFoundBrush");
                }
            }
        }

        /// <summary>
        /// A null node, or one with neither a template nor an existing file, reports part.
        /// </summary>
        public string DocumentType
        {
            get
            {
                if (this.Node == null || (this.Node.Template == null && !this.Node.IsExistingDocument))
                {
                    return "part";
                }
                return this.Node.DocumentType;
            }
        }

        public string DocumentName
        {
            get
            {
                if (this.Node == null || (this.Node.Template == null && !this.Node.IsExistingDocument))
                {
                    return "part";
                }
                return this.Node.Name;
            }
            // Renaming through this property only applies to template-based nodes; other values
            // are ignored.
            set
            {
                if (this.Node == null || this.Node.Template == null)
                {
                    return;
                }

                this.Node.Name = value;
            }
        }

        /// <summary>
        /// Notifies on every set, even when the value did not change.
        /// </summary>
        public bool DragIsOver
        {
            get
            {
                return this.dragIsOver;
            }
            set
            {
                this.dragIsOver = value;
                Notify("DragIsOver");
            }
        }

        /// <summary>
        /// Clearing Selected also clears AllSelected. The host's NodeSelectedChanged is raised
        /// unless its InSelectNode flag is set.
        /// </summary>
        public bool Selected
        {
            get
            {
                return this.selected;
            }

            set
            {
                this.selected = value;
                if (AllSelected && !value)
                {
                    AllSelected = false;
                }
                if(ClientInterface != null && !ClientInterface.InSelectNode)
                {
                    ClientInterface.NodeSelectedChanged?.Invoke(this.Node, value);
                }
                Notify("Selected");
            }
        }

        /// <summary>
        /// Setting AllSelected also selects the tile; clearing it leaves Selected as it was.
        /// </summary>
        public bool AllSelected
        {
            get
            {
                return this.allSelected;

            }

            set
            {
                this.allSelected = value;
                if (this.allSelected && !this.Selected)
                {
                    Selected = true;
                }
                Notify("AllSelected");
            }
        }

        public bool IsPart
        {
            get
            {
                return this.Node.IsPart;
            }
        }

        public bool IsAssembly
        {
            get
            {
                return this.Node.IsAssembly;
            }
        }

        public bool IsDrawing
        {
            get
            {
                return this.Node.IsDrawing;
            }
        }

        /// <summary>
        /// False when the template has no name box.
        /// </summary>
        public bool TextBoxHasFocus
        {
            get
            {
                NodeNameBox nTB = NameTextBox;
                if (nTB != null)
                {
                    return nTB.IsFocused;
                }

                return false;
            }
        }

        /// <summary>
        /// True when the pointer is over the name box or either count input; MouseDownOnNode then
        /// leaves focus in that input instead of moving it to the viewer.
        /// </summary>
        public bool IsMouseOverTextBox
        {
            get
            {
                NodeNameBox nTB = NameTextBox;
                IntegerControl instC = InstanceCountInput;
                IntegerControl suppC = SuppressedCountInput;
                if ((nTB != null && nTB.IsMouseOver) || (instC != null && instC.IsMouseOver) || (suppC != null && suppC.IsMouseOver))
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Template parts are looked up on every access; each lookup returns null before a template
        /// is applied or when the current template lacks the part.
        /// </summary>
        public NodeNameBox NameTextBox
        {
            get
            {

                return this.Template.FindName("nameInput", this) as NodeNameBox;
            }
        }

        public IntegerControl InstanceCountInput
        {
            get
            {

                return this.Template.FindName("InstanceCountInput", this) as IntegerControl;
            }
        }

        public IntegerControl SuppressedCountInput
        {
            get
            {
                return this.Template.FindName("SuppressedCountInput", this) as IntegerControl;
            }
        }

        /// <summary>
        /// Counts show only for tiles with a child component that are not drawings, never on Tiny
        /// tiles, and never when the appearance turns counts off.
        /// </summary>
        public Visibility InstanceCountVisibility
        {
            get
            {
                if (UltraSmallTemplate)
                {
                    return Visibility.Collapsed;
                }
                if (NodeAppearance != null && NodeAppearance.CountsVisibility == ActionButtonVisibility.Off)
                {
                    return Visibility.Hidden;
                }
                if (UltraSmallTemplate)
                {
                    return Visibility.Hidden;
                }
                if (this.CorrespondingChildComponent != null && !this.Node.IsDrawing)
                {
                    return Visibility.Visible;
                }
                return Visibility.Hidden;
            }
        }

        public bool InstanceCountReadOnly
        {
            get
            {
                return NodeAppearance != null && NodeAppearance.CountsReadOnly;
            }
        }

        public Button DrawingDrawerButton
        {
            get
            {

                return this.Template.FindName("drawingDrawerButton", this) as Button;
            }
        }

        public Button ConfigurationButton
        {
            get
            {
                return this.Template.FindName("configurationButton", this) as Button;
            }
        }

        public Button MenuButton
        {
            get
            {
                return this.Template.FindName("menuButton", this) as Button;
            }
        }

        public bool StartWithNameHighlighted
        {
            get { return startWithNameHighlighted; }
            set { startWithNameHighlighted = value; }
        }

        /// <summary>
        /// Builds the tile tooltip, returning null instead of an empty text. With quick help off,
        /// one instance and a fitting name it is null even for a missing file. Otherwise lines in
        /// order: a drag hint with quick help for a new document that has parents; CompleteName
        /// when the name is cut, there are several configurations or the file is missing; then a
        /// not-found line by type. Example with quick help on: a missing existing part shows its
        /// complete name, then Part not found on disk.
        /// </summary>
        private Object ToolTipText
        {
            get
            {
                if (this.Tree == null 
                    || this.Tree.TopTree == null
                    || this.Tree.TopTree.ParentView == null
                    || this.Tree.TopTree.ParentView.Settings == null
                    || Application.Current == null
                    )
                {
                    return null;
                }
                if (!this.Tree.TopTree.ParentView.Settings.ShowQuickHelp && instanceCount <= 1 && !this.nameTooLarge)
                {
                    return null;
                }
                string ret = "";
                if (!this.Node.IsMissingComponent && !this.Node.IsVirtual && this.Tree.TopTree.ParentView.Settings.ShowQuickHelp
                    && this.Node.ParentCount > 0 && !this.Node.IsExistingDocument)
                {
                    ret += Application.Current.FindResource("Drag to move.").ToString();
                }
                if (this.nameTooLarge || this.Node.ConfigurationCount > 1 || this.Node.IsMissingComponent)
                {
                    if (ret != "")
                    {
                        ret += "\n";
                    }
                    ret += this.CompleteName;
                }
                if (this.Node.IsMissingComponent && this.Node.IsExistingDocument)
                {
                    if (ret != "")
                    {
                        ret += "\n";
                    }
                    if (this.Node.IsPart)
                    {
                        ret += Application.Current.FindResource("Part not found on disk.").ToString();
                    }
                    else if (this.Node.IsAssembly)
                    {
                        ret += Application.Current.FindResource("Assembly not found on disk.").ToString();
                    }
                    else
                    {
                        ret += Application.Current.FindResource("File not found on disk.").ToString();
                    }
                }
                if (ret != "")
                {
                    return ret;
                }

                return null;
            }
        }

        /// <summary>
        /// Panel for the full expander item list; found in the template's BaseButtonGrid when
        /// expansion starts, and FillExpanderValues does nothing while it is null.
        /// </summary>
        public StackPanel Expanderpanel { get; set; }
        /// <summary>
        /// The state lives on the document node, not on the tile. The setter ignores nodes without
        /// read access, plays the open or close storyboard from the template unless the host asks
        /// for no animation, and refills both item panels.
        /// </summary>
        public bool Expanded
        {
            get
            {
                return Node.Expanded;
            }
            set
            {
                if(Node.IsNoReadAccessToFile)
                {
                    return;
                }
                Node.Expanded = value;
                if(this.Node.Expanded)
                {
                    if (ClientInterface == null || !ClientInterface.AutoSizeNoAnimation)
                    {
                        FrameworkElement template = this.Template.FindName("nodeBorder", this) as FrameworkElement;
                        if (template != null)
                        {
                            // The open animation differs with and without preview images; for
                            // closing, Tiny tiles use a variant without buttons.
                            Storyboard openExpander = template.
                                FindResource(ClientInterface.
                                VisualTreeViewer.Settings.ShowFileImages ? "OpenExpanderAnim" : "OpenExpanderNoImageAnim") as Storyboard;

                            if (openExpander != null)
                            {
                                openExpander.Begin(template);
                            }
                        }
                    }
                    // Each fill clears its panel and repopulates only for the matching state, so
                    // expanding empties the collapsed summary and collapsing empties the full
                    // list.
                    FillExpanderValues();
                    FillCollapsedValues();

                    // An expanded tile becomes the viewer's focus node.
                    Tree.TopTree.ParentView.SetFocusNode(this);
                }
                else
                {
                    if (ClientInterface == null || !ClientInterface.AutoSizeNoAnimation)
                    {
                        FrameworkElement template = this.Template.FindName("nodeBorder", this) as FrameworkElement;
                        if (template != null)
                        {
                            string template_to_use = ClientInterface.VisualTreeViewer.Settings.ShowFileImages ? "CloseExpanderAnim" : "CloseExpanderNoImageAnim";
                            if (UltraSmallTemplate)
                            {
                                template_to_use = "CloseExpanderNoImageNoButtonsAnim";
                            }
                            Storyboard closeExpander = template.
                                FindResource(template_to_use) as Storyboard;

                            if (closeExpander != null)
                            {
                                closeExpander.Begin(template);
                            }
                        }
                    }
                    FillExpanderValues();
                    FillCollapsedValues();
                }
            }
        }

        /// <summary>
        /// Collapsed summary: the first three host expander items; the counter reaches 4 on the
        /// fourth item and the loop returns before adding it. Unlike the full list,
        /// CustomExpanderItemsEnabled is not checked here.
        /// </summary>
        private void FillCollapsedValues()
        {
            if (collapsedStackPanel == null)
            {
                return;
            }
            collapsedStackPanel.Children.Clear();
            if (this.Expanded)
            {
                return;
            }
            if (this.ClientInterface?.GetCustomExpanderItemsForNode == null)
            {
                return;
            }
            ExpanderConfiguration eConfig = this.ClientInterface.GetCustomExpanderItemsForNode(this.Node);
            if (eConfig?.Items == null)
            {
                return;
            }
            int i = 0;
            foreach (CustomExpanderItem item in eConfig.Items)
            {
                i++;
                if (i > 3)
                {
                    return;
                }
                ExpanderPanelItem it = new ExpanderPanelItem(item, this, this.EditMode);
                collapsedStackPanel.Children.Add(it);
            }
        }

        /// <summary>
        /// Full list: every host item, when the configuration enables custom items and has at least
        /// one.
        /// </summary>
        private void FillExpanderValues()
        {
            if (Expanderpanel == null)
            {
                return;
            }

            Expanderpanel.Children.Clear();
            if (!Expanded)
            {
                return;
            }

            if (this.ClientInterface?.GetCustomExpanderItemsForNode == null)
            {
                return;
            }
            ExpanderConfiguration eConfig = this.ClientInterface.GetCustomExpanderItemsForNode(this.Node);
            if (eConfig?.Items == null || eConfig.Items.Count == 0 || !eConfig.CustomExpanderItemsEnabled)
            {
                return;
            }

            foreach (CustomExpanderItem item in eConfig?.Items)
            {
                // In BlackMode the colours are written onto the host's item objects themselves.
                if(this.ClientInterface.BlackMode)
                {
                    item.TextColor = Colors.White;
                    item.PropValueTextColor = Colors.White;
                }
                ExpanderPanelItem it = new ExpanderPanelItem(item, this, this.EditMode);
                Expanderpanel.Children.Add(it);
            }
            
            
        }

        /// <summary>
        /// Tile for a configuration shown outside the tree, in the given viewer. Its configuration
        /// name row keeps its space but stays hidden.
        /// </summary>
        public VisualTreeNode(Configuration dummyConfig, VisualTreeViewer parentWindow)
            : this(dummyConfig, null, null, parentWindow)
        {
            this.overrideConfigNameVisibilityAsHidden = true;
        }

        /// <summary>
        /// Builds a tile for one configuration, optionally tied to the child component that places
        /// it under a parent and to the subtree that hosts it.
        /// </summary>
        public VisualTreeNode(Configuration configuration, ChildComponent componentRep, VisualSubTree tree, VisualTreeViewer parentWindow = null)
        {
            // The setup runs inside a try whose catch discards any exception, so a failure leaves
            // the tile with whatever was set up before it.
            try
            {
                // A tile outside the tree has no subtree and takes the viewer it is given.
                ParentWindow = tree?.TopTree.ParentView ?? parentWindow;
                // Without a child component the tile counts as one unsuppressed instance.
                long initialInstanceCount = componentRep != null ? componentRep.TotalInstanceCount : 1;
                this.suppressedCount = (componentRep != null) ? componentRep.SuppressedCount : 0;
                this.Configuration = configuration;
                this.CorrespondingChildComponent = componentRep;
                if (this.CorrespondingChildComponent != null)
                {
                    // Count events keep InstanceCount and SuppressedCount in step with the model;
                    // SetDisconnected removes these and the two subscriptions below.
                    this.CorrespondingChildComponent.InstanceCountChanged += new EventHandler<ComponentInstanceCountChangeEventArgs>(CorrespondingChildComponent_InstanceCountChanged);
                    this.CorrespondingChildComponent.SuppressedCountChanged += new EventHandler<ComponentSuppressedCountChangeEventArgs>(CorrespondingChildComponent_SuppressedCountChanged);
                }
                Configuration.Document.ExistingStatusChanged +=
                    new EventHandler(Document_ExistingStatusChanged);
                Configuration.DrawingsChanged += new EventHandler(Configuration_DrawingsChanged);

                this.startWithNameHighlighted = false;
                // Only the node recorded as newly added gets a highlighted name, and only where
                // its tile sits under the recorded parent subtree: the loop climbs from this
                // subtree through ParentTree. A tile outside any tree matches only when the
                // recorded parent is null.
                if (configuration.Document == NewlyAddedNode)
                {
                    bool parentFound = false;
                    if (tree != null)
                    {
                        for (VisualSubTree t = tree; t != null; t = t.ParentTree)
                        {
                            if (t == NewlyAddedNodeParent)
                            {
                                parentFound = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        parentFound = (VisualTreeNode.NewlyAddedNodeParent == null);
                    }
                    if (parentFound)
                    {
                        this.startWithNameHighlighted = true;
                    }
                }

                // Starting point for NameTextChanged's rollback.
                this.lastGoodName = Node.Name;

                this.tree = tree;
                // The tile itself takes no keyboard focus; MouseDownOnNode focuses the viewer
                // instead.
                this.Focusable = false;

                // Name and save-as-new changes on the document refresh the tile through
                // NodePropertyChanged.
                Node.PropertyChanged += new PropertyChangedEventHandler(NodePropertyChanged);

                // Appearance comes from the host callback when there is one; otherwise, outside
                // legacy mode, from a default matching the built-in colours, while legacy mode
                // leaves it null so each property's own fallback applies. UpdateNodeAppearance
                // repeats this choice.
                if (ClientInterface?.GetNodeAppearance != null)
                {
                    NodeAppearance = ClientInterface.GetNodeAppearance(configuration.Document);
                }
                else if (!ClientInterface.LegacyMode)
                {
                    // The default uses the settings override as template name, or the wide
                    // template when none is set, and starts with counts hidden.
                    NodeAppearance = new NodeAppearance()
                    {
                        NodeTemplateName = ParentWindow?.Settings?.NodeTemplateStyleOverride ?? "ThreeOrMoreNodeTemplateWide",
                        ExpanderButtonVisibility = ExpanderButtonVisibility.VisibleOnHover,
                        CountsVisibility = ActionButtonVisibility.Off,
                        TileBackground = ClientInterface.BlackMode ?
                        Color.FromArgb(255, 43, 43, 43) : Color.FromArgb(255, 240, 240, 241),
                        TileBackgroundOpacity = 1.0d,
                        TileBoarderStyle = DashStyles.Solid.Dashes,
                        TileBoarderThickness = 1d,
                        TileBoarderColor = ClientInterface.BlackMode ? 
                        Color.FromArgb(255, 195, 195, 195):Color.FromArgb(255, 182, 182, 183),
                        TileLeftStripeColor = Colors.Transparent,
                        TileLeftStripeWidth = 0
                    };
                }
                // Writes the field rather than the property, so the setter's notifications and
                // count animations do not run before a template exists; the configuration gets the
                // same count.
                this.instanceCount = initialInstanceCount;
                configuration.InstanceCount = initialInstanceCount;

                // The count box starts visible for two or more instances or when the appearance
                // forces counts on; later changes animate it.
                if (initialInstanceCount >= 2 || (NodeAppearance != null && NodeAppearance.CountsVisibility == ActionButtonVisibility.On))
                {
                    this.InstanceCountOpacity = 1.0d;
                }
                else
                {
                    this.InstanceCountOpacity = 0.0d;
                }

                // The template is applied before sizing and before the Tiny branch sets Expanded,
                // which looks up template parts.
                SetTemplate();

                // Width per configuration: Landscape 367 with images or 217 without, the others
                // 177. Here only Tiny gets a height; UpdateNodeAppearance sets heights for
                // Portrait and Compact too.
                switch (ClientInterface.NodeConfiguration)
                {
                    case NodeConfiguration.Landscape:
                        {
                            this.Width = ClientInterface.VisualTreeViewer.Settings.ShowFileImages ? 367 : 217;
                            break;
                        }

                    case NodeConfiguration.Portrait:
                        {
                            this.Width = 177;
                            break;
                        }
                    case NodeConfiguration.Tiny:
                        {
                            // Tiny tiles start collapsed.
                            Expanded = false;
                            this.Width = 177;
                            break;
                        }
                    case NodeConfiguration.Compact:
                        {
                            this.Width = 177;
                            break;
                        }
                }


                this.AllowDrop = true;
                // Tiny tiles get no custom buttons, since they show no button rows.
                if (!UltraSmallTemplate)
                {
                    if (ClientInterface?.GetButtonConfigurationForNode != null)
                    {
                        ButtonConfig = ClientInterface.GetButtonConfigurationForNode(configuration.Document);
                    }
                    

                }

                if (ClientInterface?.GetNodeTitles != null)
                {
                    NodeTitles = ClientInterface.GetNodeTitles(configuration);
                }

                // Without enabled host titles, non-legacy tiles get three default titles: the name
                // as header, then the active configuration and the instance count at creation as
                // sub-headers.
                if (NodeTitles == null || !NodeTitles.Enabled)
                {
                    if (!ClientInterface.LegacyMode)
                    {
                        NodeTitles = new NodeTitles
                        {
                            Enabled = true,
                            Header = new NodeTitle { ID = 1, Text = Node.Name,
                                Editable = false, Weight = FontWeights.Normal, FontSize = 13,
                                FontFamily = new System.Windows.Media.FontFamily("Segoe UI"),
                                Style = FontStyles.Normal, TextColor = ClientInterface.BlackMode ? Colors.White :Colors.Black },
                        };

                        NodeTitles.SubHeaders = new List<NodeTitle>() {
                            new NodeTitle(){ ID = 2, Text = Node.ActiveConfiguration, Editable = false, Weight = FontWeights.Normal,
                                FontSize = 11, FontFamily = new System.Windows.Media.FontFamily("Segoe UI"), Style = FontStyles.Normal,
                                TextColor = ClientInterface.BlackMode ? Colors.White :Colors.Black},
                            new NodeTitle(){ ID = 3, Text = InstanceCount.ToString(), Editable = false, Weight = FontWeights.Normal,
                                FontSize = 11, FontFamily = new System.Windows.Media.FontFamily("Segoe UI"), Style = FontStyles.Normal,
                                TextColor = ClientInterface.BlackMode ? Colors.White :Colors.Black} };
                    }
                }

                if (ClientInterface?.GetNodeIconImage != null)
                {
                    NodeIcon = ClientInterface.GetNodeIconImage(Node);
                }

                if (ClientInterface?.GetMenuConfigurationForNode != null)
                {
                    MenuConfiguration = ClientInterface.GetMenuConfigurationForNode(Node);
                }

                // Tiny height: 150 with images, 36 without.
                if (UltraSmallTemplate)
                {
                    this.Height = (ClientInterface.VisualTreeViewer.Settings.ShowFileImages ? 150 : 36);
                }

                // Registered with handledEventsToo, so the tile still sees mouse events that
                // Button's own press handling or child controls have marked handled.
                this.AddHandler(UIElement.MouseDownEvent, new MouseButtonEventHandler(MouseDownOnNode), true);
                this.AddHandler(UIElement.MouseUpEvent, new MouseButtonEventHandler(MouseUpOnNode), true);
                this.AddHandler(UIElement.MouseRightButtonDownEvent, new MouseButtonEventHandler(MouseRightClickOnNode), true);
                this.AddHandler(UIElement.MouseMoveEvent, new MouseEventHandler(MouseMoveOnNode), true);
                // Drag enter and drag over share one handler that recomputes the drop highlight
                // each time.
                this.DragEnter += new DragEventHandler(DragOverNode);
                this.DragOver += new DragEventHandler(DragOverNode);
                this.DragLeave += new DragEventHandler(DragLeaveNode);
                this.Drop += new DragEventHandler(DropOnNode);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Re-reads the appearance after a host change and rebuilds the tile: template, size and
        /// bound colours. Returns false when the template lacks FirstInstanceGrid or any step
        /// throws, true otherwise.
        /// </summary>
        public bool UpdateNodeAppearance()
        {
            try
            {
                if (ClientInterface?.GetNodeAppearance != null)
                {
                    NodeAppearance = ClientInterface.GetNodeAppearance(Configuration.Document);
                }
                else if (!ClientInterface.LegacyMode)
                {
                    NodeAppearance = new NodeAppearance()
                    {
                        NodeTemplateName = ParentWindow?.Settings?.NodeTemplateStyleOverride ?? "ThreeOrMoreNodeTemplateWide",
                        ExpanderButtonVisibility = ExpanderButtonVisibility.VisibleOnHover,
                        CountsVisibility = ActionButtonVisibility.Off,
                        TileBackground = ClientInterface.BlackMode ?
                        Color.FromArgb(255, 43, 43, 43) : Color.FromArgb(255, 240, 240, 241),
                        TileBackgroundOpacity = 1.0d,
                        TileBoarderStyle = DashStyles.Solid.Dashes,
                        TileBoarderThickness = 1d,
                        TileBoarderColor = ClientInterface.BlackMode ?
                        Color.FromArgb(255, 195, 195, 195) : Color.FromArgb(255, 182, 182, 183),
                        TileLeftStripeColor = Colors.Transparent,
                        TileLeftStripeWidth = 0
                    };
                }

                // Sets the count opacity outright, without animation.
                if (instanceCount >= 2 || (NodeAppearance != null && NodeAppearance.CountsVisibility == ActionButtonVisibility.On))
                {
                    this.InstanceCountOpacity = 1.0d;
                }
                else
                {
                    this.InstanceCountOpacity = 0.0d;
                }

                SetTemplate();

                // Same widths as the constructor, with explicit heights for Portrait, Tiny and
                // Compact: Compact is 177 high with images and 63 without.
                switch (ClientInterface.NodeConfiguration)
                {
                    case NodeConfiguration.Landscape:
                        {
                            this.Width = ClientInterface.VisualTreeViewer.Settings.ShowFileImages ? 367 : 217;
                            break;
                        }

                    case NodeConfiguration.Portrait:
                        {
                            this.Width = 177;
                            this.Height = ClientInterface.VisualTreeViewer.Settings.ShowFileImages ? 212 : 97;
                            break;
                        }
                    case NodeConfiguration.Tiny:
                        {
                            Expanded = false;
                            this.Width = 177;

                            this.Height = (ClientInterface.VisualTreeViewer.Settings.ShowFileImages ? 150 : 36);
                            break;
                        }
                    case NodeConfiguration.Compact:
                        {
                            this.Width = 177;
                            this.Height = (ClientInterface.VisualTreeViewer.Settings.ShowFileImages ? 177 : 63);
                            break;
                        }
                }


                this.AllowDrop = true;

                // Stroke and fill bindings are renotified only once the template part exists.
                Grid template = this.Template.FindName("FirstInstanceGrid", this) as Grid;
                if (template == null)
                {
                    return false;
                }
                Notify("InstanceStrokeColor");
                Notify("InstanceStrokeThickness");
                Notify("FirstInstanceStrokeDash");
                Notify("FirstInstanceFill");
                Notify("LeftStripeMargin");
                Notify("LeftStripeColor");

                // An expanded tile is widened and expanded again after a delay by the expander
                // thread.
                if (Expanded)
                {
                    // Chained FindName through the nested template parts; any missing link leaves
                    // the grid and toggle null.
                    Grid imageButtonGrid = ((template.FindName("nodeBorder") as Rectangle)?.FindName("NodeStackPanel")
                        as DockPanel)?.FindName("BaseButtonGrid") as Grid;
                    CheckBox expander = imageButtonGrid?.FindName("ShowHideExpander") as CheckBox;

                    LaunchExpanderThread(template, imageButtonGrid, expander);
                }
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Re-fetches the custom button configuration and rebuilds the button rows. Returns false
        /// for Tiny tiles, without a host callback, or when an exception is caught; true otherwise,
        /// even when nothing was rebuilt because the configuration is disabled.
        /// </summary>
        public bool UpdateNodeButtons()
        {
            if(UltraSmallTemplate || ClientInterface?.GetButtonConfigurationForNode == null)
            {
                return false;
            }
            try
            {
                ButtonConfig = ClientInterface.GetButtonConfigurationForNode(Configuration.Document);

                Grid FirstInstanceGrid = this.Template.FindName("FirstInstanceGrid", this) as Grid;
                DockPanel NodeDockPanel = FirstInstanceGrid?.FindName("NodeStackPanel") as DockPanel;
                Grid ImageButtonGrid = NodeDockPanel?.FindName("ImageButtonGrid") as Grid;
                Grid BaseButtonGrid = NodeDockPanel?.FindName("BaseButtonGrid") as Grid;
                if (FirstInstanceGrid != null)
                {
                    

                    if (ButtonConfig?.CustomNodeButtons != null && ButtonConfig.Enabled)
                    {
                        // The top row is emptied; in the base row only the drawer button and the
                        // expander toggle survive and are put back first, so custom buttons follow
                        // them.
                        ImageButtonGrid.Children.Clear();
                        List<ContentControl> toRetain = new List<ContentControl>();
                        foreach (ContentControl c in BaseButtonGrid.Children)
                        {
                            if (c.Name.Equals("drawingDrawerButton") || c.Name.Equals("ShowHideExpander"))
                            {
                                toRetain.Add(c);
                            }
                        }
                        BaseButtonGrid.Children.Clear();
                        foreach(ContentControl c in toRetain)
                        {
                            BaseButtonGrid.Children.Add(c);
                        }
                        // h is the slot counter shared by all CreateButton calls: slots 0 to 4 go
                        // to the top grid, 5 to 7 to the base grid, and later entries are dropped.
                        int h = 0;
                        int[] hOffsets = { 5, 30, 55, 80, 105 };

                        foreach (CustomNodeButton cb in ButtonConfig.CustomNodeButtons)
                        {
                            CreateButton(ref h, hOffsets, cb, (h < 5) ? ImageButtonGrid : BaseButtonGrid);
                        }
                    }
                }
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Rebuilds the title panel from NodeTitles. Does nothing when titles are off, so the panel
        /// keeps its last content.
        /// </summary>
        private void AddTitles()
        {
            if (NodeTitles != null && NodeTitles.Enabled)
            {
                _titles.Clear();
                _titleNewContent.Clear();

                // Both panels are looked up in the current template here; collapsedStackPanel
                // stays null until this runs with titles enabled.
                headersStackPanel = this.Template.FindName("HeadersStackPanel", this) as StackPanel;
                collapsedStackPanel = this.Template.FindName("CollapsedStackpanel", this) as StackPanel;


                if (headersStackPanel != null)
                {
                    headersStackPanel.Children.Clear();
                    headersStackPanel.Children.Add(BuidHeader(NodeTitles.Header));

                    // Small and Tiny tiles show only the header.
                    if (NodeTitles.SubHeaders != null && !SmallTemplate)
                    {
                        foreach (NodeTitle subheader in NodeTitles.SubHeaders)
                        {
                            headersStackPanel.Children.Add(BuidHeader(subheader));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds one title row. In edit mode an editable title becomes a text box plus a Save
        /// button, both named header followed by the ID, so the handlers recover the ID from the
        /// sender's name; every other title is a read-only box.
        /// </summary>
        private UIElement BuidHeader(NodeTitle header)
        {
            Grid g = new Grid();

            

            if (header.Editable && EditMode)
            {
                // The title object and its starting text are kept by ID for TxtBx_TextChanged and
                // EditHeaderButton_Click.
                _titles.Add(header.ID, header);
                _titleNewContent.Add(header.ID, header.Text);

                
                TextBoxWithEllipsis e = new TextBoxWithEllipsis()
                {
                    Name = $"header{header.ID}",
                    Text = header.Text,
                    Height = 17,
                    ToolTip = header.Text,
                    IsReadOnly = false,
                    FontFamily = header.FontFamily ?? new System.Windows.Media.FontFamily("Segoe UI"),
                    FontSize = header.FontSize,
                    FontWeight = header.Weight,
                    FontStyle = header.Style,
                    Margin = new Thickness(0, 0, 40, 0),
                    Foreground = new SolidColorBrush(header.TextColor)
                };

                // The width leaves room for the icon: 131 on small tiles, 118 on tall ones, else
                // 159.
                if (SmallTemplate && ClientInterface.VisualTreeViewer.Settings.ShowFileIcons)
                {
                    e.Width = 131;
                }
                else if (TallTemplate && ClientInterface.VisualTreeViewer.Settings.ShowFileIcons)
                {
                    e.Width = 118;
                }
                else
                {
                    e.Width = 159;
                }

                e.TextChanged += new TextChangedEventHandler(TxtBx_TextChanged);

                g.Children.Add(e);


                Button b = new Button()
                {
                    Name = $"header{header.ID}",
                    Content = "Save",
                    Width = 35,
                    Height = 17,
                    Margin = new Thickness(5, 0, 0, 0),
                    HorizontalAlignment = HorizontalAlignment.Right,
                    ClickMode = ClickMode.Press
                };

                // Save reports the pending text; the NodeTitle's own text already changes while
                // typing.
                b.Click += new RoutedEventHandler(EditHeaderButton_Click);
                g.Children.Add(b);
            }
            else
            {
                TextBoxWithEllipsis txt = new TextBoxWithEllipsis()
                {
                    Text = header.Text,
                    ToolTip = header.Text,
                    IsReadOnly = true,
                    Height = 17,
                    BorderThickness = new Thickness(0)
                };
                // Styling failures are caught and ignored, leaving the box with default fonts and
                // colours.
                try
                {
                    if (SmallTemplate && ClientInterface.VisualTreeViewer.Settings.ShowFileIcons)
                    {
                        txt.Width = 131;
                    }
                    else if (TallTemplate && ClientInterface.VisualTreeViewer.Settings.ShowFileIcons)
                    {
                        txt.Width = 118;
                    }
                    else
                    {
                        // In the default case the read-only box is one unit narrower than the
                        // editable one: 158 against 159.
                        txt.Width = 158;
                    }
                    txt.FontFamily = header.FontFamily ?? new System.Windows.Media.FontFamily("Segoe UI");
                    txt.FontSize = header.FontSize;
                    txt.FontWeight = header.Weight;
                    txt.FontStyle = header.Style;
                    txt.Foreground = new SolidColorBrush(header.TextColor);
                    txt.Background = new SolidColorBrush(Colors.Transparent);
                }
                catch { }
                g.Children.Add(txt);
            }
            return g;
        }

        /// <summary>
        /// Recovers the title ID from the box name: header12 gives 12. Both the pending text and
        /// the NodeTitle's Text are updated on every keystroke.
        /// </summary>
        private void TxtBx_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox s = sender as TextBox;
            if (s == null)
            {
                return;
            }

            string name = s.Name;
            int id;
            if (name.StartsWith("header") && int.TryParse(name.Replace("header", string.Empty), out id))
            {
                this._titleNewContent[id] = s.Text;
                this._titles[id].Text = s.Text;
            }
        }

        /// <summary>
        /// Hands the tile's NodeName, the title ID and the pending text to the title's
        /// NodeTitleChanged callback, if any; the tile itself stores nothing.
        /// </summary>
        private void EditHeaderButton_Click(object sender, RoutedEventArgs e)
        {
            Button s = sender as Button;
            if (s == null)
            {
                return;
            }

            string name = s.Name;
            int id;
            if (name.StartsWith("header") && int.TryParse(name.Replace("header", string.Empty), out id))
            {
                NodeTitle t = this._titles[id];
                string newValue = this._titleNewContent[id];

                t.NodeTitleChanged?.Invoke(this.NodeName, id, newValue);
            }
        }

        ~VisualTreeNode()
        {
        }
        /// <summary>
        /// Undoes the constructor's model subscriptions so the tile stops reacting after removal.
        /// Removing a newly created delegate works because delegates compare equal by target and
        /// method. A drawer is also removed from the top tree and from the subtree.
        /// </summary>
        public void SetDisconnected()
        {
            this.Node.PropertyChanged -= new PropertyChangedEventHandler(NodePropertyChanged);
            if (this.CorrespondingChildComponent != null)
            {
                this.CorrespondingChildComponent.InstanceCountChanged -= new EventHandler<ComponentInstanceCountChangeEventArgs>(CorrespondingChildComponent_InstanceCountChanged);
                this.CorrespondingChildComponent.SuppressedCountChanged -= new EventHandler<ComponentSuppressedCountChangeEventArgs>(CorrespondingChildComponent_SuppressedCountChanged);
            }
            this.Configuration.DrawingsChanged -= new EventHandler(Configuration_DrawingsChanged);
            this.Configuration.Document.ExistingStatusChanged -= new EventHandler(Document_ExistingStatusChanged);
            if (this.drawingDrawer != null)
            {
                this.Tree.TopTree.RemoveDrawingDrawerForNode(this);
                this.Tree.RemoveSideControl(this.drawingDrawer);
            }
        }


        /// <summary>
        /// Hides the drawer only if it exists and is shown, on the side that matches the template.
        /// </summary>
        public void HideDrawingDrawers()
        {
            if (drawingDrawer != null && drawingDrawer.IsShown)
            {
                this.drawingDrawer.HideDrawer(this.WideTemplate);
            }
        }

        /// <summary>
        /// A name change refreshes the tile; a name from the properties dialog is applied only
        /// while the user is not typing in the box; a save-as-new change refreshes markers, fills
        /// and tooltip.
        /// </summary>
        private void NodePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Name")
            {
                ChangeTileName();
                this.Notify("ConfigurationButtonTooltip");
            }
            else if (e.PropertyName == "NameFromPropertiesDialog")
            {
                if(NameTextBox != null && !TextBoxHasFocus)
                {
                    ChangeTileName();
                    this.TruncateName(this.NameTextBox);
                    this.Document_ExistingStatusChanged(this, null);
                }
            }
            else if (e.PropertyName == "SavedAsNewDoc")
            {
                Document_ExistingStatusChanged(this, null);
                Notify("FirstInstanceFill");
                Notify("SecondInstanceFill");
                Notify("ThirdInstanceFill");
                UpdateToolTip();
            }
        }

        /// <summary>
        /// Looks up the template by NodeTemplatName in the viewer's resources and assigns it only
        /// when it differs, since assigning rebuilds the visual tree and calls OnApplyTemplate. A
        /// new template brings a name box that has not loaded yet.
        /// </summary>
        private void SetTemplate()
        {
            ControlTemplate toUse = (ControlTemplate)this.ParentWindow.FindResource(NodeTemplatName);
            if (this.Template != toUse)
            {
                textBoxLoaded = false;
                this.Template = toUse;
            }
            ToolTip = ToolTipText;
        }

        /// <summary>
        /// Wires the parts of a freshly applied template: hover handlers, heights, default or
        /// custom buttons, titles, expander state, count inputs and name box. Runs again on every
        /// template change, starting from the new template's parts.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            Grid FirstInstanceGrid = this.Template.FindName("FirstInstanceGrid", this) as Grid;
            if (FirstInstanceGrid != null)
            {
                FirstInstanceGrid.MouseEnter += new MouseEventHandler(nodeGrid_MouseEnter);
                FirstInstanceGrid.MouseLeave += new MouseEventHandler(nodeGrid_MouseLeave);

                // Heights per configuration unless the host disables animation: Landscape 152
                // either way, Portrait 212 or 97, Compact 177 or 63, Tiny 150 or 36, the larger
                // value with images.
                if (ClientInterface != null && !ClientInterface.AutoSizeNoAnimation)
                {
                    switch (ClientInterface.NodeConfiguration)
                    {
                        case NodeConfiguration.Landscape:
                            {
                                FirstInstanceGrid.Height = (ClientInterface.VisualTreeViewer.Settings.ShowFileImages ? 152 : 152);
                                break;
                            }

                        case NodeConfiguration.Portrait:
                            {
                                FirstInstanceGrid.Height = ClientInterface.VisualTreeViewer.Settings.ShowFileImages ? 212 : 97;
                                break;
                            }


                        case NodeConfiguration.Compact:
                            {
                                FirstInstanceGrid.Height = (ClientInterface.VisualTreeViewer.Settings.ShowFileImages ? 177 : 63);
                                break;
                            }

                        case NodeConfiguration.Tiny:
                            {
                                FirstInstanceGrid.Height = (ClientInterface.VisualTreeViewer.Settings.ShowFileImages ? 150 : 36);
                                break;
                            }

                    }
                }
            }

            // All button wiring below depends on the template having a drawer button.
            Button db = this.Template.FindName("drawingDrawerButton", this) as Button;
            if (db != null)
            {
                db.Click += new RoutedEventHandler(DrawingDrawerClicked);

                // For non-Tiny tiles without an enabled custom configuration, the built-in buttons
                // keep their template places and get their handlers here; otherwise they are
                // collapsed, and a custom configuration later moves the chosen ones into slots
                // through CreateButton.
                if (!UltraSmallTemplate && (ButtonConfig?.CustomNodeButtons == null || !ButtonConfig.Enabled))
                {
                    Button pb = this.Template.FindName("nodePropertiesButton", this) as Button;
                    pb.Click += new RoutedEventHandler(PropertiesButtonClick);
                    if (this.Tree != null && this.Tree.TopTree.ParentView.Settings.ShowQuickHelp)
                    {
                        pb.ToolTip = (Application.Current.FindResource(
                                "Show Document Properties").ToString());
                    }
                    else
                    {
                        pb.ToolTip = null;
                    }

                    Button cb = this.Template.FindName("configurationButton", this) as Button;
                    cb.Click += new RoutedEventHandler(ConfigurationButtonClicked);

                    Button eb = this.Template.FindName("editModeButton", this) as Button;
                    eb.Click += new RoutedEventHandler(EditMode_Click);


                    Button eob = this.Template.FindName("editModeOnButton", this) as Button;
                    eob.Click += new RoutedEventHandler(EditMode_Click);

                    Button mb = this.Template.FindName("menuButton", this) as Button;
                    mb.Click += new RoutedEventHandler(MenuButton_Click);
                }
                else
                {
                    Button db2 = this.Template.FindName("deleteNodeButton", this) as Button;
                    if (db2 != null)
                    {
                        db2.Visibility = Visibility.Collapsed;
                    }

                    Button pb2 = this.Template.FindName("nodePropertiesButton", this) as Button;
                    if (pb2 != null)
                    {
                        pb2.Visibility = Visibility.Collapsed;
                    }
                    Button cb2 = this.Template.FindName("configurationButton", this) as Button;
                    if (cb2 != null)
                    {
                        cb2.Visibility = Visibility.Collapsed;
                    }
                    Button eb2 = this.Template.FindName("editModeButton", this) as Button;
                    if (eb2 != null)
                    {
                        eb2.Visibility = Visibility.Collapsed;
                    }
                    Button eob2 = this.Template.FindName("editModeOnButton", this) as Button;
                    if (eob2 != null)
                    {
                        eob2.Visibility = Visibility.Collapsed;
                    }
                    Button mb2 = this.Template.FindName("menuButton", this) as Button;
                    if (mb2 != null)
                    {
                        mb2.Visibility = Visibility.Collapsed;
                    }
                }
            }
            // Titles come first because FillCollapsedValues needs the collapsed panel that
            // AddTitles finds.
            AddTitles();
            FillCollapsedValues();

            DockPanel nodePanel = null;
            Rectangle nodeBorder = FirstInstanceGrid.FindName("nodeBorder") as Rectangle;
            if(nodeBorder != null)
            {
                nodePanel = (nodeBorder?.FindName("NodeStackPanel") as DockPanel);
            }

            if (nodePanel != null)
            {
                Grid ImageButtonGrid = nodePanel?.FindName("ImageButtonGrid") as Grid;
                Grid BaseButtonGrid = nodePanel?.FindName("BaseButtonGrid") as Grid;
                if (FirstInstanceGrid != null)
                {
                    // Custom buttons are placed only when both grids exist; the expander toggle
                    // then follows the appearance, except on drawings.
                    if (ButtonConfig?.CustomNodeButtons != null && ButtonConfig.Enabled)
                    {
                        int h = 0;
                        int[] hOffsets = { 5, 30, 55, 80, 105 };

                        if (ImageButtonGrid != null && BaseButtonGrid != null)
                        {
                            foreach (CustomNodeButton cb in ButtonConfig.CustomNodeButtons)
                            {
                                CreateButton(ref h, hOffsets, cb, (h < 5) ? ImageButtonGrid : BaseButtonGrid);
                            }
                        }
                        if (BaseButtonGrid != null)
                        {
                            CheckBox expander = BaseButtonGrid?.FindName("ShowHideExpander") as CheckBox;
                            if (NodeAppearance != null
                                && DocumentType != "drawing" && expander != null)
                            {
                                switch (NodeAppearance.ExpanderButtonVisibility)
                                {
                                    case ExpanderButtonVisibility.Off:
                                        {
                                            expander.Opacity = 0;
                                            expander.Visibility = Visibility.Collapsed;
                                            break;
                                        }


                                    case ExpanderButtonVisibility.On:
                                        {
                                            expander.Opacity = 1;
                                            expander.Visibility = Visibility.Visible;
                                            break;
                                        }

                                    // VisibleOnHover keeps the toggle in layout but transparent;
                                    // OnMouseEnter fades it in and OnMouseLeave out.
                                    case ExpanderButtonVisibility.VisibleOnHover:
                                        {
                                            expander.Opacity = 0;
                                            expander.Visibility = Visibility.Visible;
                                            break;
                                        }
                                    case ExpanderButtonVisibility.OnWithItems:
                                        {
                                            expander.Opacity = 1;
                                            expander.Visibility = Visibility.Visible;
                                            break;
                                        }
                                    // AlwaysExpanded hides the toggle, sizes grid and tile to
                                    // their expanded size at once (Landscape with images 367 by
                                    // 223) and expands without delay.
                                    case ExpanderButtonVisibility.AlwaysExpanded:
                                        {
                                            expander.Visibility = Visibility.Collapsed;
                                            switch (ClientInterface.NodeConfiguration)
                                            {
                                                case NodeConfiguration.Landscape:
                                                    {
                                                        FirstInstanceGrid.Width = ClientInterface.VisualTreeViewer.Settings.ShowFileImages ? 367 : 217;
                                                        FirstInstanceGrid.Height = ClientInterface.VisualTreeViewer.Settings.ShowFileImages ? 223 : 193;
                                                        break;
                                                    }

                                                case NodeConfiguration.Portrait:
                                                    {
                                                        FirstInstanceGrid.Width = 177;
                                                        FirstInstanceGrid.Height = ClientInterface.VisualTreeViewer.Settings.ShowFileImages ? 304 : 189;
                                                        break;
                                                    }
                                                case NodeConfiguration.Compact:
                                                    {
                                                        FirstInstanceGrid.Width = 217;
                                                        FirstInstanceGrid.Height = (ClientInterface.VisualTreeViewer.Settings.ShowFileImages ? 270 : 189);
                                                        break;
                                                    }
                                                case NodeConfiguration.Tiny:
                                                    {
                                                        FirstInstanceGrid.Width = 177;
                                                        FirstInstanceGrid.Height = (ClientInterface.VisualTreeViewer.Settings.ShowFileImages ? 270 : 189);
                                                        break;
                                                    }
                                            }
                                            this.Width = FirstInstanceGrid.Width;
                                            this.Height = FirstInstanceGrid.Height;
                                            if (BaseButtonGrid != null)
                                            {
                                                Expanderpanel = BaseButtonGrid?.FindName("ExpanderStackpanel") as StackPanel;
                                            }
                                            Expanded = true;
                                            break;
                                        }
                                    default:
                                        {
                                            expander.Visibility = Visibility.Collapsed;
                                            break;
                                        }
                                }
                            }
                        }
                    }
                }
                // A node stored as expanded, when the appearance is not AlwaysExpanded, is widened
                // and expanded after a delay on a worker thread.
                if (Node.Expanded && NodeAppearance.ExpanderButtonVisibility != ExpanderButtonVisibility.AlwaysExpanded &&
                    BaseButtonGrid != null)
                {
                    CheckBox expander = BaseButtonGrid?.FindName("ShowHideExpander") as CheckBox;
                    LaunchExpanderThread(FirstInstanceGrid, BaseButtonGrid, expander);
                }
            }


            // The count inputs start at the current values, then report edits and focus loss to
            // the handlers below.
            IntegerControl ic = this.Template.FindName("InstanceCountInput", this) as IntegerControl;
            if (ic != null)
            {
                ic.SetIntegerValue(InstanceCount);
                ic.IntegerValueChanged += new EventHandler<IntegerChangedEventArgs>(InstanceCountInput_IntegerValueChanged);
                ic.LostFocus += new RoutedEventHandler(InstanceCountInput_LostFocus);
            }
            IntegerControl sc = this.Template.FindName("SuppressedCountInput", this) as IntegerControl;
            if (sc != null)
            {
                sc.SetIntegerValue(SuppressedCount);
                sc.IntegerValueChanged += new EventHandler<IntegerChangedEventArgs>(SuppressedCountInput_IntegerValueChanged);
                sc.LostFocus += new RoutedEventHandler(SuppressedCountInput_LostFocus);
            }

            NodeNameBox TB = this.Template.FindName("nameInput", this) as NodeNameBox;
            if (TB != null)
            {
                TB.TextChanged += new TextChangedEventHandler(NameTextChanged);
                TB.LostFocus += new RoutedEventHandler(NameTextLostFocus);
                TB.KeyDown += new KeyEventHandler(NameTextKeyDown);
                TB.Loaded += new RoutedEventHandler(TextBoxLoaded);
                // Only new documents get their text set here; TextBoxLoaded later truncates it.
                if (!Node.IsExistingDocument)
                {
                    TB.Text = NodeName;
                }
            }

            TextBlock tb = this.Template.FindName("nameBlock", this) as TextBlock;
            if (tb != null)
            {
                // Size changes recheck whether the name fits, which drives the tooltip.
                tb.SizeChanged += NameTexblockSizeChanged;
            }
        }

        /// <summary>
        /// Runs ExpandThread on a new thread with the three elements packed into one argument.
        /// </summary>
        private void LaunchExpanderThread(Grid FirstInstanceGrid, Grid baseButtonGrid, CheckBox expander)
        {
            Thread expandThread = new Thread(ExpandThread);
            expandThread.Start(new ExpandElements() { FirstInstanceGrid = FirstInstanceGrid, BaseButtonGrid = baseButtonGrid, Expander = expander });
        }

        /// <summary>
        /// Waits one second off the UI thread, then widens grid and tile to 500 on wide templates
        /// or 360 otherwise, finds the expander panel, sets Expanded, which fills it, and unchecks
        /// the toggle. Each step goes through Dispatcher.Invoke because WPF elements may only be
        /// touched on the thread that owns them.
        /// </summary>
        private void ExpandThread(object elements)
        {
            if(!(elements is ExpandElements ee))
            {
                return;
            }
            Thread.Sleep(1000);

            ee.FirstInstanceGrid.Dispatcher.Invoke(new Action(() =>
            {
                ee.FirstInstanceGrid.Width = (WideTemplate ? 500 : 360);

            }));

            this.Dispatcher.Invoke(new Action(() =>
            {
                this.Width = (WideTemplate ? 500 : 360);

            }));
            // These lambdas return the assigned value only to match Invoke's Func overload; the
            // results are ignored.
            ee.BaseButtonGrid.Dispatcher.Invoke(() =>
            {
                return Expanderpanel = ee.BaseButtonGrid?.FindName("ExpanderStackpanel") as StackPanel;
            });
            Dispatcher.Invoke(() =>
            {
                return Expanded = true;
            });

            ee.Expander.Dispatcher.Invoke(() =>
            {
                return ee.Expander.IsChecked = false;
            });
            

        }

        /// <summary>
        /// Carrier for the three elements, since a thread start passes a single object argument.
        /// </summary>
        class ExpandElements
        {
            public Grid FirstInstanceGrid { get; set; }
            public Grid BaseButtonGrid { get; set; }
            public CheckBox Expander { get; set; }
        }

        /// <summary>
        /// The menu button uses the configured choice, defaulting to the built-in menu.
        /// </summary>
        private void MenuButton_Click(object sender, RoutedEventArgs e)
        {
            Button b = sender as Button;

            if(b == null)
            {
                return;
            }

            ShowMenu(b, this.MenuConfiguration?.MenuButtonChoice ?? MenuChoice.TreehouseMenu);
        }

        /// <summary>
        /// Shows one of four menus by choice: a native menu the host builds, a menu the host shows
        /// itself, the shell menu of the node's file, or the built-in WPF menu. Any exception is
        /// caught and only its message traced.
        /// </summary>
        private void ShowMenu(Button button, MenuChoice choice)
        {
            

            try
            {
                Trace.WriteLine("Entering ShowMenu for node " + NodeName);
                Trace.WriteLine($"Menu choice is {choice}");
                // Menus appear at the pointer, converted to screen coordinates.
                Point p = this.PointToScreen(Mouse.GetPosition(this));
                if (choice == MenuChoice.WindowsMenuFromClientTreehouseShows)
                {
                    if (ClientInterface?.GetContextMenu != null)
                    {
                        Trace.WriteLine("Calling GetContextMenu for node " + NodeName);
                        // The host returns a native menu handle that ShellContextMenu displays;
                        // the local handle is zeroed afterwards.
                        IntPtr hMenu = ClientInterface.GetContextMenu(this.Node);

                        Trace.WriteLine("Showing Context Menu for node " + NodeName);
                        ShellContextMenu.Instance.ShowContextMenu(new System.Drawing.Point((int)p.X, (int)p.Y), hMenu);
                        hMenu = IntPtr.Zero;
                        ShellContextMenu.Instance.Dispose();
                        Trace.WriteLine("Context Menu disposed for node " + NodeName);
                        return;
                    }
                }
                if (choice == MenuChoice.WindowsMenuByClient)
                {
                    if (ClientInterface?.ShowContextMenu != null)
                    {
                        Trace.WriteLine("Calling ShowContextMenu for node " + NodeName);
                        ClientInterface.ShowContextMenu(this.Node, new System.Drawing.Point((int)p.X, (int)p.Y));
                        ShellContextMenu.Instance.Dispose();
                        Trace.WriteLine("Context Menu disposed for node " + NodeName);
                        return;
                    }
                }

                // For a file that exists on disk, the shell menu is built for that file.
                if (choice == MenuChoice.WindowsMenuByTreehouse && !string.IsNullOrWhiteSpace(this.Node.ExistingFullPath) && File.Exists(this.Node.ExistingFullPath))
                {
                    Trace.WriteLine("Showing Windows Context Menu for node " + NodeName);
                    ShellContextMenu ctxMnu = ShellContextMenu.Instance;

                    IntPtr hMenu = IntPtr.Zero;

                    FileInfo[] fileArr = new FileInfo[1];
                    fileArr[0] = new FileInfo(this.Node.ExistingFullPath);

                    hMenu = ctxMnu.GetContextMenu(fileArr);
                    ctxMnu.ShowContextMenu(new System.Drawing.Point((int)p.X, (int)p.Y), hMenu);
                    ctxMnu.Dispose();
                    Trace.WriteLine("Windows Context Menu disposed for node " + NodeName);
                    return;
                }
                // With a file name but no file on disk, the shell menu is built for a placeholder
                // FileInfo named after the node type; FileInfo does not require the file to exist.
                if (choice == MenuChoice.WindowsMenuByTreehouse && !string.IsNullOrWhiteSpace(this.Node.Filename))
                {
                    Trace.WriteLine("Showing Windows Context Menu for node " + NodeName);
                    ShellContextMenu ctxMnu = ShellContextMenu.Instance;

                    IntPtr hMenu = IntPtr.Zero;

                    FileInfo[] fileArr = new FileInfo[1];

                    if (Node.IsAssembly)
                    {
                        fileArr[0] = new FileInfo("Assembly.sldasm");
                    }
                    if (Node.IsPart)
                    {
                        fileArr[0] = new FileInfo("Part.sldprt");
                    }

                    hMenu = ctxMnu.GetContextMenu(fileArr);
                    ctxMnu.ShowContextMenu(new System.Drawing.Point((int)p.X, (int)p.Y), hMenu);
                    ctxMnu.Dispose();
                    Trace.WriteLine("Windows Context Menu disposed for node " + NodeName);
                    return;
                }


                // The built-in menu is rebuilt by LoadMenu on every opening and attached to the
                // clicked button.
                if (choice == MenuChoice.TreehouseMenu)
                {
                    Trace.WriteLine("Showing Treehouse Context Menu for node " + NodeName);
                    ContextMenu ctxM = new ContextMenu();
                    button.ContextMenu = ctxM;
                    LoadMenu(ctxM);
                    ctxM.PlacementTarget = button;
                    ctxM.IsOpen = true;
                }


            }
            catch (Exception ex)
            {
                Trace.Write(ex.Message);
            }
        }



        /// <summary>
        /// Places one custom button in slot h, then increments h, also for buttons that end up
        /// hidden. Slots 0 to 4 are right-aligned in the top grid with right margin hOffsets[4 -
        /// h], so the first slot sits furthest left at 105 and the fifth at 5. Slots 5 to 7 are
        /// left-aligned in the base grid with left margin hOffsets[h - 4]: 30, 55, 80. From slot 8
        /// nothing is placed.
        /// </summary>
        private void CreateButton(ref int h, int[] hOffsets, CustomNodeButton customButton, Grid hostGrid)
        {
            if (h >= 8)
            {
                return;
            }

            Thickness marg;
            if (h < 5)
            {
                int n = 4 - h++;
                marg = new Thickness(0, 9, hOffsets[n], 0);
            }
            else
            {
                int n = h++ - 4;
                marg = new Thickness(hOffsets[n], 0, 0, 0);
            }
            Button b;

            switch (customButton.Type)
            {
                case ButtonType.None:
                case ButtonType.Custom:
                case ButtonType.IconOnly:
                    {
                        // The name number is the slot plus 2, since h was already incremented:
                        // slot 0 is Custom_Node_Button_2, and Cb_Click subtracts 2 to get the list
                        // index back.
                        b = new Button()
                        {
                            Name = $"Custom_Node_Button_{h + 1}",
                            ToolTip = customButton.Tooltip,
                            Content = new System.Windows.Controls.Image { Source = customButton.IconImage },
                            Focusable = false,
                            Margin = marg,
                            IsTabStop = false,
                            HorizontalAlignment = h < 6 ? HorizontalAlignment.Right : HorizontalAlignment.Left,
                            VerticalAlignment = VerticalAlignment.Bottom,
                            Height = 20,
                            Width = 20,
                            Background = new SolidColorBrush(Colors.Transparent),
                            BorderThickness = new Thickness(0)
                        };
                        // IconOnly buttons get no click handler; None buttons are added but
                        // collapsed, so they still take their slot.
                        if (customButton.Type != ButtonType.IconOnly)
                        {
                            b.Click += new RoutedEventHandler(Cb_Click);
                        }
                        hostGrid.Children.Add(b);
                        if (customButton.Type == ButtonType.None)
                        {
                            b.Visibility = Visibility.Collapsed;
                            return;
                        }
                        break;
                    }
                // Built-in buttons are taken from the template and moved into the host grid; an
                // element can have only one parent, hence the removal first. The handler is
                // removed before it is added so repeated placement never attaches it twice.
                case ButtonType.Configuration:
                    {
                        b = this.Template.FindName("configurationButton", this) as Button;
                        if (b != null)
                        {
                            b.Click -= new RoutedEventHandler(ConfigurationButtonClicked);
                            b.Click += new RoutedEventHandler(ConfigurationButtonClicked);
                            b.Margin = marg;
                            if (h > 5)
                            {
                                b.HorizontalAlignment = HorizontalAlignment.Left;
                                b.VerticalAlignment = VerticalAlignment.Bottom;
                            }
                            ((Grid)b.Parent)?.Children.Remove(b);
                            hostGrid.Children.Add(b);
                        }
                        break;
                    }
                case ButtonType.Properties:
                    {
                        b = this.Template.FindName("nodePropertiesButton", this) as Button;
                        if (b != null)
                        {
                            b.Margin = marg;
                            b.Click -= new RoutedEventHandler(PropertiesButtonClick);
                            b.Click += new RoutedEventHandler(PropertiesButtonClick);
                            if (this.Tree != null && this.Tree.TopTree.ParentView.Settings.ShowQuickHelp)
                            {
                                b.ToolTip = (Application.Current.FindResource(
                                        "Show Document Properties").ToString());
                            }
                            else
                            {
                                b.ToolTip = null;
                            }
                            if (h > 5)
                            {
                                b.HorizontalAlignment = HorizontalAlignment.Left;
                                b.VerticalAlignment = VerticalAlignment.Bottom;
                            }
                            ((Grid)b.Parent)?.Children.Remove(b);
                            hostGrid.Children.Add(b);
                        }
                        break;
                    }
                // Small tiles skip edit mode, leaving HasEditModeButton false. Otherwise the enter
                // and exit buttons share the slot's margin and lie on top of each other, the enter
                // button above, and EditMode_Click swaps their visibility.
                case ButtonType.EditMode:
                    {
                        if (SmallTemplate)
                        {
                            return;
                        }
                        b = this.Template.FindName("editModeButton", this) as Button;
                        if (b != null)
                        {
                            b.Margin = marg;
                            b.Click -= new RoutedEventHandler(EditMode_Click);
                            b.Click += new RoutedEventHandler(EditMode_Click);
                            Panel.SetZIndex(b, 10);
                            if (h > 5)
                            {
                                b.HorizontalAlignment = HorizontalAlignment.Left;
                                b.VerticalAlignment = VerticalAlignment.Bottom;
                            }
                            ((Grid)b.Parent)?.Children.Remove(b);
                            hostGrid.Children.Add(b);
                        }

                        Button eb2 = this.Template.FindName("editModeOnButton", this) as Button;
                        if (eb2 != null)
                        {
                            eb2.Margin = marg;
                            eb2.Click -= new RoutedEventHandler(EditMode_Click);
                            eb2.Click += new RoutedEventHandler(EditMode_Click);
                            Panel.SetZIndex(eb2, 0);
                            if (h > 5)
                            {
                                eb2.HorizontalAlignment = HorizontalAlignment.Left;
                                eb2.VerticalAlignment = VerticalAlignment.Bottom;
                            }
                            ((Grid)eb2.Parent)?.Children.Remove(eb2);
                            hostGrid.Children.Add(eb2);
                            HasEditModeButton = true;
                        }
                        break;
                    }
                case ButtonType.Menu:
                    {
                        b = this.Template.FindName("menuButton", this) as Button;
                        b.Margin = marg;
                        b.Click -= new RoutedEventHandler(MenuButton_Click);
                        b.Click += new RoutedEventHandler(MenuButton_Click);
                        if (h > 5)
                        {
                            b.HorizontalAlignment = HorizontalAlignment.Left;
                            b.VerticalAlignment = VerticalAlignment.Bottom;
                        }
                        ((Grid)b.Parent)?.Children.Remove(b);
                        hostGrid.Children.Add(b);
                        break;
                    }
                case ButtonType.Delete:
                    {
                        b = this.Template.FindName("deleteNodeButton", this) as Button;
                        b.Margin = marg;
                        b.Click -= new RoutedEventHandler(DeleteButtonClick);
                        b.Click += new RoutedEventHandler(DeleteButtonClick);
                        if (h > 5)
                        {
                            b.HorizontalAlignment = HorizontalAlignment.Left;
                            b.VerticalAlignment = VerticalAlignment.Bottom;
                        }
                        ((Grid)b.Parent)?.Children.Remove(b);
                        hostGrid.Children.Add(b);
                        // After placement, a delete button for a root, a drawing, or a node
                        // neither removable nor template-based returns early and skips the
                        // visibility setting below.
                        bool answer = false;
                        CanAddSaveAsNewAndRemoveOption(Node, ref answer);
                        if (Node.IsRoot || Node.IsDrawing || (!answer && Node.Template == null))
                        {
                            return;
                        }
                        break;
                    }
                default:
                    {
                        return;
                    }

            }
            // Applies the configured visibility; VisibleOnHover leaves the button present but
            // transparent until OnMouseEnter fades it in.
            switch (customButton.CustomButtonVisibility)
            {
                case ActionButtonVisibility.Off:
                    {
                        b.Opacity = 0;
                        b.Visibility = Visibility.Collapsed;
                        break;
                    }

                case ActionButtonVisibility.On:
                    {
                        b.Opacity = 1;
                        b.Visibility = Visibility.Visible;
                        break;
                    }
                case ActionButtonVisibility.VisibleOnHover:
                    {
                        b.Opacity = 0;
                        b.Visibility = Visibility.Visible;
                        break;
                    }
                default:
                    {
                        b.Visibility = Visibility.Collapsed;
                        break;
                    }
            }

        }

        /// <summary>
        /// Maps the clicked button back to its configuration entry through the number in its name
        /// minus 2: Custom_Node_Button_4 is entry 2. The callback receives NodeName and the raw
        /// number.
        /// </summary>
        private void Cb_Click(object sender, RoutedEventArgs e)
        {
            Button b = sender as Button;
            if (b == null)
            {
                return;
            }
            if (b.Name.StartsWith("Custom_Node_Button_") && int.TryParse(b.Name.Replace("Custom_Node_Button_", string.Empty), out int v))
            {
                ButtonConfig.CustomNodeButtons[v - 2].Callback(NodeName, v);
            }
        }

        /// <summary>
        /// Fades the count box to full opacity over 300 ms from its current value, unless the
        /// appearance hides counts.
        /// </summary>
        private void ShowInstanceCount()
        {
            if (NodeAppearance != null && NodeAppearance.CountsVisibility == ActionButtonVisibility.Off)
            {
                return;
            }
            Storyboard sb = new Storyboard();
            DoubleAnimation animation = new DoubleAnimation(1, new Duration(new TimeSpan(0, 0, 0, 0, 300)));
            Storyboard.SetTargetProperty(animation,
                new PropertyPath(VisualTreeNode.InstanceCountOpacityProperty));
            sb.Children.Add(animation);
            sb.Begin(this);
        }

        /// <summary>
        /// Fades it out over 300 ms unless counts are forced on, the input is missing, or the input
        /// has keyboard focus.
        /// </summary>
        private void HideInstanceCount()
        {
            if (NodeAppearance != null && NodeAppearance.CountsVisibility == ActionButtonVisibility.On)
            {
                return;
            }

            if (InstanceCountInput == null || InstanceCountInput.IsFocused)
            {
                return;
            }
            Storyboard sb = new Storyboard();
            DoubleAnimation animation = new DoubleAnimation(0, new Duration(new TimeSpan(0, 0, 0, 0, 300)));
            Storyboard.SetTargetProperty(animation,
                new PropertyPath(VisualTreeNode.InstanceCountOpacityProperty));
            sb.Children.Add(animation);
            sb.Begin(this);
        }



        /// <summary>
        /// The suppressed count uses storyboards defined in the template.
        /// </summary>
        private void ShowSuppressedCount()
        {
            if (NodeAppearance != null && NodeAppearance.CountsVisibility == ActionButtonVisibility.Off)
            {
                return;
            }
            Grid FirstInstanceGrid = this.Template.FindName("FirstInstanceGrid", this) as Grid;
            if (FirstInstanceGrid != null)
            {
                Storyboard sb = FirstInstanceGrid.FindResource("ShowSuppressCountAnim") as Storyboard;
                if (sb != null)
                {
                    sb.Begin(FirstInstanceGrid);
                }
            }
        }

        private void HideSuppressedCount()
        {
            if (NodeAppearance != null && NodeAppearance.CountsVisibility == ActionButtonVisibility.On)
            {
                return;
            }

            IntegerControl SC = this.SuppressedCountInput;
            if (SC != null && SC.IsFocused)
            {
                return;
            }
            Grid FirstInstanceGrid = this.Template.FindName("FirstInstanceGrid", this) as Grid;
            if (FirstInstanceGrid != null)
            {
                Storyboard sb = FirstInstanceGrid.FindResource("HideSuppressCountAnim") as Storyboard;
                if (sb != null)
                {
                    sb.Begin(FirstInstanceGrid);
                }
            }
        }
        /// <summary>
        /// On focus loss the count box hides when fewer than two instances remain and the pointer
        /// is on neither the tile nor the box. A lone minus sign left from an unfinished entry is
        /// replaced with the current count.
        /// </summary>
        private void InstanceCountInput_LostFocus(object sender, RoutedEventArgs e)
        {
            if (this.InstanceCount < 2 && !this.IsMouseOver && !this.InstanceCountInput.IsMouseOver)
            {
                HideInstanceCount();
            }
            IntegerControl IC = sender as IntegerControl;
            if (IC.Text == "-")
            {
                IC.SetIntegerValue(InstanceCount);
            }
        }

        /// <summary>
        /// A leave reported while the point is still strictly inside the grid's bounds is ignored,
        /// so only a real exit runs the hover-out fades.
        /// </summary>
        private void nodeGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            double origin = 0;
            Grid template = sender as Grid;
            Point mouse = e.GetPosition(template);
            if (mouse.X > origin &&
                    mouse.X < template.ActualWidth - origin &&
                    mouse.Y > origin &&
                    mouse.Y < template.ActualHeight - origin)
            {
                return;
            }
            try
            {
                OnMouseLeave();
            }
            catch (Exception es)
            {
                Trace.Write(es.Message);
            }
        }

        private void nodeGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                OnMouseEnter();
            }
            catch (Exception ex)
            {
                Trace.Write(ex.Message);
            }
        }

        /// <summary>
        /// Hover entry: shows the count, fades in each custom button set to VisibleOnHover or plays
        /// the template's show storyboards, then the expander toggle and the suppressed count.
        /// </summary>
        private void OnMouseEnter()
        {
            ShowInstanceCount();
            Grid FirstInstanceGrid = this.Template.FindName("FirstInstanceGrid", this) as Grid;
            if (FirstInstanceGrid != null)
            {
                // One 30 ms fade-in is retargeted with SetTarget to each button and begun on it.
                DoubleAnimation animation = new DoubleAnimation(0, 1, new Duration(new TimeSpan(0, 0, 0, 0, 30)));
                Storyboard sb = new Storyboard();
                Storyboard.SetTargetProperty(animation,
                        new PropertyPath(FrameworkElement.OpacityProperty));
                sb.Children.Add(animation);
                Storyboard expanderSb = sb;
                Rectangle nodeBorder = FirstInstanceGrid.FindName("nodeBorder") as Rectangle;
                DockPanel nodePanel = nodeBorder?.FindName("NodeStackPanel") as DockPanel;
                Grid ImageButtonGrid = nodePanel?.FindName("ImageButtonGrid") as Grid;
                Grid BaseButtonGrid = nodePanel?.FindName("BaseButtonGrid") as Grid;
                if (ButtonConfig?.CustomNodeButtons != null && ButtonConfig.Enabled)
                {
                    if (ImageButtonGrid != null)
                    {
                        // Custom buttons are the last children of the top grid, after any children
                        // the template had. The start index is child count minus 5, minus one more
                        // per EditMode entry because that entry holds two buttons. Example: 2
                        // template children and five entries, one of them EditMode, give 8
                        // children and 8 - 5 - 1 = 2.
                        int h = ImageButtonGrid.Children.Count - 5;
                        for (int j = 0; j < 5; j++)
                        {
                            // Entries 0 to 7 of CustomNodeButtons are read by index in these
                            // loops.
                            if (ButtonConfig?.CustomNodeButtons[j].Type == ButtonType.EditMode)
                            {
                                h--;
                            }
                        }
                        if (h < 0)
                        {
                            h = 0;
                        }
                        for (int n = 0; n < 5; n++)
                        {
                            if (ButtonConfig?.CustomNodeButtons[n]?.Type != ButtonType.None &&
                                ButtonConfig?.CustomNodeButtons[n]?.CustomButtonVisibility == ActionButtonVisibility.VisibleOnHover)
                            {
                                if (ImageButtonGrid.Children.Count > h)
                                {
                                    if (ImageButtonGrid.Children[h] is Button b)
                                    {
                                        Storyboard.SetTarget(animation, b);
                                        sb.Begin(b);
                                    }
                                    // An EditMode entry owns two adjacent children, so the exit
                                    // button is faded too and the index moves past it.
                                    if (ButtonConfig?.CustomNodeButtons[n].Type == ButtonType.EditMode)
                                    {
                                        h++;
                                        b = ImageButtonGrid.Children[h] as Button;
                                        if (b != null)
                                        {
                                            Storyboard.SetTarget(animation, b);
                                            sb.Begin(b);
                                        }
                                    }
                                }
                            }
                            else if (ButtonConfig?.CustomNodeButtons[n].Type == ButtonType.EditMode)
                            {
                                h++;
                            }
                            h++;
                        }
                    }


                    // Base row entries 5 to 7 are matched starting at child index 0.
                    if (BaseButtonGrid != null)
                    {
                        int h = 0;
                        for (int n = 5; n < 8; n++)
                        {
                            if (ButtonConfig?.CustomNodeButtons[n]?.Type != ButtonType.None)
                            {
                                if (ButtonConfig?.CustomNodeButtons[n]?.CustomButtonVisibility == ActionButtonVisibility.VisibleOnHover
                                    && BaseButtonGrid.Children.Count > h)
                                {
                                    if (BaseButtonGrid.Children[h] is Button b)
                                    {
                                        Storyboard.SetTarget(animation, b);
                                        sb.Begin(b);
                                    }
                                    if (ButtonConfig?.CustomNodeButtons[n].Type == ButtonType.EditMode)
                                    {
                                        h++;
                                        b = BaseButtonGrid.Children[h] as Button;
                                        if (b != null)
                                        {
                                            Storyboard.SetTarget(animation, b);
                                            sb.Begin(b);
                                        }
                                    }
                                }

                            }
                            h++;
                        }
                    }
                }
                else
                {
                    // Without custom buttons the template storyboards show the properties,
                    // configuration and menu buttons, except on Tiny tiles.
                    if (!UltraSmallTemplate)
                    {
                        sb = FirstInstanceGrid.FindResource("ShowPropButtonAnim") as Storyboard;
                        if (sb != null)
                        {
                            sb.Begin(FirstInstanceGrid);
                        }

                        sb = FirstInstanceGrid.FindResource("ShowConfigButtonAnim") as Storyboard;
                        if (sb != null)
                        {
                            sb.Begin(FirstInstanceGrid);
                        }

                        sb = FirstInstanceGrid.FindResource("ShowMenuButtonAnim") as Storyboard;
                        if (sb != null)
                        {
                            sb.Begin(FirstInstanceGrid);
                        }
                    }
                }
                // The expander toggle fades in when the appearance wants it on hover or when the
                // toggle is visible anyway.
                if((NodeAppearance != null && NodeAppearance.Enabled && NodeAppearance.ExpanderButtonVisibility == ExpanderButtonVisibility.VisibleOnHover)
                    || this.ExpanderVisibility == Visibility.Visible)
                {
                    CheckBox expander = BaseButtonGrid?.FindName("ShowHideExpander") as CheckBox;
                    Storyboard.SetTarget(animation, expander);
                    expanderSb.Begin(expander);
                }
            }
            ShowSuppressedCount();
        }

        /// <summary>
        /// Hover exit mirrors OnMouseEnter with fade-outs; the count stays for two or more
        /// instances, and the suppressed count stays while some of two or more instances are
        /// suppressed.
        /// </summary>
        private void OnMouseLeave()
        {
            if (InstanceCount < 2)
            {
                HideInstanceCount();
            }
            Grid FirstInstanceGrid = this.Template.FindName("FirstInstanceGrid", this) as Grid;
            if (FirstInstanceGrid != null)
            {
                DoubleAnimation animation = new DoubleAnimation(1, 0, new Duration(new TimeSpan(0, 0, 0, 0, 30)));
                Storyboard sb = new Storyboard();
                Storyboard.SetTargetProperty(animation,
                new PropertyPath(FrameworkElement.OpacityProperty));
                sb.Children.Add(animation);
                Rectangle nodeBorder = FirstInstanceGrid.FindName("nodeBorder") as Rectangle;
                DockPanel nodePanel = nodeBorder?.FindName("NodeStackPanel") as DockPanel;
                Grid ImageButtonGrid = nodePanel?.FindName("ImageButtonGrid") as Grid;
                Grid BaseButtonGrid = nodePanel?.FindName("BaseButtonGrid") as Grid;
                if (ButtonConfig?.CustomNodeButtons != null && ButtonConfig.Enabled)
                {
                    if (ImageButtonGrid != null)
                    {
                        int h = ImageButtonGrid.Children.Count - 5;
                        for (int j = 0; j < 5; j++)
                        {
                            if (ButtonConfig?.CustomNodeButtons[j].Type == ButtonType.EditMode)
                            {
                                h--;
                            }
                        }
                        if (h < 0)
                        {
                            h = 0;
                        }
                        for (int n = 0; n < 5; n++)
                        {
                            if (ButtonConfig?.CustomNodeButtons[n]?.Type != ButtonType.None &&
                                ButtonConfig?.CustomNodeButtons[n]?.CustomButtonVisibility == ActionButtonVisibility.VisibleOnHover)
                            {
                                if (ImageButtonGrid.Children.Count > h)
                                {
                                    if (ImageButtonGrid.Children[h] is Button b)
                                    {
                                        Storyboard.SetTarget(animation, b);
                                        sb.Begin(b);
                                    }
                                    if (ButtonConfig?.CustomNodeButtons[n].Type == ButtonType.EditMode)
                                    {
                                        h++;
                                        b = ImageButtonGrid.Children[h] as Button;
                                        if (b != null)
                                        {
                                            Storyboard.SetTarget(animation, b);
                                            sb.Begin(b);
                                        }
                                    }
                                }
                            }
                            else if (ButtonConfig?.CustomNodeButtons[n].Type == ButtonType.EditMode)
                            {
                                h++;
                            }
                            h++;
                        }
                    }


                    if (BaseButtonGrid != null)
                    {
                        int h = 0;
                        for (int n = 5; n < 8; n++)
                        {
                            if (ButtonConfig?.CustomNodeButtons[n]?.Type != ButtonType.None &&
                                ButtonConfig?.CustomNodeButtons[n]?.CustomButtonVisibility == ActionButtonVisibility.VisibleOnHover)
                            {
                                if (BaseButtonGrid.Children.Count > h)
                                {
                                    if (BaseButtonGrid.Children[h] is Button b)
                                    {
                                        Storyboard.SetTarget(animation, b);
                                        sb.Begin(b);
                                    }
                                    if (ButtonConfig?.CustomNodeButtons[n].Type == ButtonType.EditMode)
                                    {
                                        h++;
                                        b = BaseButtonGrid.Children[h] as Button;
                                        if (b != null)
                                        {
                                            Storyboard.SetTarget(animation, b);
                                            sb.Begin(b);
                                        }
                                    }
                                }

                            }
                            else if (ButtonConfig?.CustomNodeButtons[n].Type == ButtonType.EditMode)
                            {
                                h++;
                            }
                            h++;
                        }
                    }
                }
                else
                {
                    sb = FirstInstanceGrid.FindResource("HidePropButtonAnim") as Storyboard;
                    if (sb != null)
                    {
                        sb.Begin(FirstInstanceGrid);
                    }

                    sb = FirstInstanceGrid.FindResource("HideConfigButtonAnim") as Storyboard;
                    if (sb != null)
                    {
                        sb.Begin(FirstInstanceGrid);
                    }

                    sb = FirstInstanceGrid.FindResource("HideMenuButtonAnim") as Storyboard;
                    if (sb != null)
                    {
                        sb.Begin(FirstInstanceGrid);
                    }
                }
                if ((NodeAppearance != null && NodeAppearance.Enabled && NodeAppearance.ExpanderButtonVisibility == ExpanderButtonVisibility.VisibleOnHover) || ExpanderVisibility == Visibility.Visible)
                {
                    CheckBox expander = BaseButtonGrid?.FindName("ShowHideExpander") as CheckBox;
                    if (expander != null)
                    {
                        Storyboard.SetTarget(animation, expander);
                        sb.Begin(expander);
                    }
                }
            }
            if (SuppressedCount < 1 || InstanceCount < 2)
            {
                HideSuppressedCount();
            }
        }

        /// <summary>
        /// Measures the full name, the file name for existing documents and Name otherwise, in the
        /// text block's font and compares it with the width the block actually got.
        /// </summary>
        private void NameTexblockSizeChanged(object sender, SizeChangedEventArgs e)
        {
            TextBlock t = sender as TextBlock;
            if (t != null)
            {
                if (TextUtils.TextWidth(this.Node.IsExistingDocument ? this.Node.Filename : this.Node.Name,
                    t.FontFamily, t.FontStyle, t.FontWeight, t.FontStretch, t.FontSize) > t.ActualWidth)
                {
                    nameTooLarge = true;
                }
                else
                {
                    nameTooLarge = false;
                }
                UpdateToolTip();
            }
        }


        /// <summary>
        /// Refreshes the tile tooltip and the properties button's quick-help tooltip.
        /// </summary>
        public void UpdateToolTip()
        {
            ToolTip = ToolTipText;
            Button b = this.Template.FindName("nodePropertiesButton", this) as Button;
            if (b != null)
            {
                if (this.Tree != null && this.Tree.TopTree.ParentView.Settings.ShowQuickHelp)
                {
                    b.ToolTip = (Application.Current.FindResource(
                            "Show Document Properties"));
                }
                else
                {
                    b.ToolTip = null;
                }
            }
        }

        /// <summary>
        /// Marks the box loaded, truncates the name to fit, and focuses the box once when the tile
        /// was created for a newly added node.
        /// </summary>
        private void TextBoxLoaded(object sender, RoutedEventArgs e)
        {
            textBoxLoaded = true;
            NodeNameBox tb = this.Template.FindName("nameInput", this) as NodeNameBox;
            if (tb == null)
            {
                return;
            }

            this.TruncateName(tb);

            if (this.startWithNameHighlighted)
            {
                tb.Focus();
                startWithNameHighlighted = false;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for one bound property; nothing happens without subscribers.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Anchor points of the tile that GetLayoutPoint can return.
        /// </summary>
        public enum LayoutLocation { CENTER, TOP_CENTER, TOP_LEFT, TOP_RIGHT, BOTTOM_CENTER, BOTTOM_LEFT, BOTTOM_RIGHT, LEFT_CENTER, RIGHT_CENTER, TOP_LEFT_SHIFT_LEFT }

        /// <summary>
        /// Anchor in top-tree coordinates: all ancestor subtrees are summed and the stacked
        /// instance offset is skipped.
        /// </summary>
        public Point GetLayoutPoint(LayoutLocation loc)
        {
            return this.GetLayoutPoint(loc, -1, false);
        }

        /// <summary>
        /// Returns an anchor point of the tile. The location is offset by each subtree up to level
        /// ancestors, or all of them for a negative level. Without incorporateInstances, the
        /// stacked offset (5 for two instances, 10 for three or more) is added to Y and taken off
        /// both sides of the size, so the anchor refers to the main shape.
        /// </summary>
        public Point GetLayoutPoint(LayoutLocation loc, int level, bool incorporateInstances)
        {
            Point p = new Point(location.X, location.Y);
            int margin = 0;
            if (!incorporateInstances)
            {
                if (this.InstanceCount == 2)
                {
                    margin = 5;
                }
                else if (this.InstanceCount >= 3)
                {
                    margin = 10;
                }
            }
            p.Y += margin;

            VisualSubTree currentNode = this.tree;
            int i;
            // Example: location (10, 20) in a subtree at (100, 0) whose parent sits at (0, 300)
            // gives (110, 320) for level -1 but (110, 20) for level 1.
            for (i = 0; currentNode != null && (i < level || level < 0); currentNode = currentNode.ParentTree, i++)
            {
                p.X += currentNode.Location.X;
                p.Y += currentNode.Location.Y;
            }


            // DesiredSize is the size from the last measure pass.
            Size s = this.DesiredSize;
            if (s.Height > margin)
            {
                s.Height -= margin;
                s.Width -= margin;
            }
            switch (loc)
            {
                // Shifts left by a tile width plus a gap: 377 = 367 + 10 for wide with images, 227
                // = 217 + 10 for wide without, 190 for the other templates.
                case LayoutLocation.TOP_LEFT_SHIFT_LEFT:
                    {
                        if (this.PreviewImageVisibility == Visibility.Visible)
                        {
                            p.Offset(this.WideTemplate ? -377 : -190, 0.0d);
                        }
                        else
                        {
                            p.Offset(this.WideTemplate ? -227 : -190, 0.0d);

                        }
                        break;
                    }

                case LayoutLocation.CENTER:
                    {
                        // CENTER takes half of the full desired height, not of the reduced one.
                        p.Offset(s.Width / 2, (this.DesiredSize.Height / 2));
                        break;
                    }


                case LayoutLocation.TOP_CENTER:
                    {
                        p.Offset(s.Width / 2, 0.0d);
                        break;
                    }

                case LayoutLocation.TOP_RIGHT:
                    {
                        p.Offset(s.Width, 0.0d);
                        break;
                    }

                case LayoutLocation.BOTTOM_CENTER:
                    {
                        p.Offset(s.Width / 2, s.Height);
                        break;
                    }

                case LayoutLocation.BOTTOM_LEFT:
                    {
                        p.Offset(0, s.Height);
                        break;
                    }

                case LayoutLocation.BOTTOM_RIGHT:
                    {
                        p.Offset(s.Width, s.Height);
                        break;
                    }

                case LayoutLocation.LEFT_CENTER:
                    {
                        p.Offset(0, s.Height / 2);
                        break;
                    }

                case LayoutLocation.RIGHT_CENTER:
                    {
                        p.Offset(s.Width, s.Height / 2);
                        break;
                    }

                case LayoutLocation.TOP_LEFT:
                    {
                        break;
                    }

                // Reached only for values outside the enum, since every member has a case.
                default:
                    {
                        throw new Exception(Application.Current.FindResource("Layout point not supported.").ToString());
                    }
            }
            return p;
        }



        /// <summary>
        /// Checks whether adding node under this tile would place a document inside itself.
        /// Breadth-first over node and its assembly descendants from ConfigurationChildren, each
        /// compared with the documents of this tile and every ancestor tile. Parts and drawings are
        /// not searched, so they never count as a cycle. Example: dropping assembly A on a tile
        /// below A finds A among the ancestors.
        /// </summary>
        private bool NodeWouldIntroduceCycle(DocumentNode node)
        {
            if (node.IsPart || node.IsDrawing)
            {
                return false;
            }
            Queue<DocumentNode> nodesToCheck = new Queue<DocumentNode>();
            nodesToCheck.Enqueue(node);
            while (nodesToCheck.Count > 0)
            {
                DocumentNode n = nodesToCheck.Dequeue();
                VisualTreeNode t = this;
                while (t != null)
                {
                    if (t.Node == n)
                    {
                        return true;
                    }

                    if (t.tree.ParentTree != null)
                    {
                        t = t.tree.ParentTree.VisualNode;
                    }
                    else
                    {
                        t = null;
                    }
                }


                foreach (DocumentNode child in n.ConfigurationChildren())
                {
                    if (child.IsAssembly)
                    {
                        nodesToCheck.Enqueue(child);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Tile overload: checks the tile's document.
        /// </summary>
        private bool NodeWouldIntroduceCycle(VisualTreeNode vtn)
        {
            return this.NodeWouldIntroduceCycle(vtn.Node);
        }


        /// <summary>
        /// Delegates the duplicate check to the hosting subtree.
        /// </summary>
        private bool NodeIsAlreadyAChild(VisualTreeNode vtn)
        {
            return this.Tree.NodeIsAlreadyAChild(vtn);
        }

        /// <summary>
        /// A file with no loaded document cannot close a cycle; otherwise its document is checked.
        /// </summary>
        private bool ExistingFileWouldIntroduceCycle(string filename)
        {
            DocumentNode docNode = DocumentNode.GetExistingDocument(filename);
            if (docNode == null)
            {
                return false;
            }
            return this.NodeWouldIntroduceCycle(docNode);

        }

        /// <summary>
        /// Delegates the file duplicate check to the hosting subtree.
        /// </summary>
        private bool ExistingFileIsAlreadyAChild(string filename)
        {
            return this.Tree.ExistingFileIsAlreadyAChild(filename);
        }

        /// <summary>
        /// Breadth-first over node and all of its descendants; false at the first one whose
        /// IsNameUnique is false.
        /// </summary>
        private bool NodeNamesAreUnique(DocumentNode node)
        {
            Queue<DocumentNode> nodesToCheck = new Queue<DocumentNode>();
            nodesToCheck.Enqueue(node);
            while (nodesToCheck.Count > 0)
            {
                DocumentNode n = nodesToCheck.Dequeue();
                if (!n.IsNameUnique)
                {
                    return false;
                }


                foreach (DocumentNode child in n.ConfigurationChildren())
                {
                    nodesToCheck.Enqueue(child);
                }
            }
            return true;
        }


        /// <summary>
        /// Decides whether child may be dropped here: not itself, nothing under drawings, only
        /// drawings under parts, no drawing already listed for this configuration, an existing
        /// child only as a copy, and no cycle.
        /// </summary>
        public bool CanAddChild(VisualTreeNode child, bool doCopy)
        {
            if (child == this)
            {
                return false;
            }
            if (this.Node.IsDrawing)
            {
                return false;
            }
            if (this.Node.IsPart)
            {
                if (!child.Node.IsDrawing)
                {
                    return false;
                }
            }
            if (child.Node.IsDrawing)
            {
                if (this.Configuration.Drawings.Contains(child.Node))
                {
                    return false;
                }
            }
            if (this.NodeIsAlreadyAChild(child))
            {

                if (!doCopy)
                {
                    return false;
                }

            }

            if (this.NodeWouldIntroduceCycle(child))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Get why it is not possible to pass the specified node as a child
        /// </summary>
        /// <param name="childToAdd">Node to check</param>
        /// <returns>Exception describing what went wrong with adding this node</returns>
        public NodeAddException GetNodeAddException(VisualTreeNode childToAdd)
        {
            if (childToAdd == this)
            {
                return new NodeAddWouldCreateCycle(Application.Current.FindResource("Cannot add node to itself.").ToString());
            }
            if (this.Node.IsDrawing)
            {
                return new NodeDoesNotSupportAddingChildType(Application.Current.FindResource("Cannot add children to drawing nodes.").ToString());
            }
            if (this.Node.IsPart)
            {
                if (!childToAdd.Node.IsDrawing)
                {
                    return new NodeDoesNotSupportAddingChildType(Application.Current.FindResource("Only drawings can be added to parts.").ToString());
                }
            }
            // Unlike CanAddChild this does not look at existing children or listed drawings, so
            // Add and Move accept those cases.
            if (this.NodeWouldIntroduceCycle(childToAdd))
            {
                return new NodeAddWouldCreateCycle();
            }
            return null;
        }

        /// <summary>
        /// Template drops only check the target's type: drawings take nothing, parts take only
        /// drawing templates.
        /// </summary>
        public bool CanAddChild(DocumentTemplate template)
        {
            if (this.Node.IsDrawing)
            {
                return false;
            }
            if (this.Node.IsPart)
            {
                if (!template.IsDrawing)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Decides whether the dragged data can land here. The host can disable drops, and the
        /// target must be template-based, existing or save-as-new. Tile data goes to CanAddChild
        /// with the copy flag from the allowed effects, templates to the template overload, and
        /// file lists are accepted on assemblies and roots unless a part or assembly file would
        /// close a cycle; other files pass this check unexamined. Anything else is refused.
        /// </summary>
        private bool CanDropData(DragEventArgs e)
        {
            if (ClientInterface?.DisableDrop ?? false)
            {
                return false;
            }
            if (this.Node == null || (this.Node.Template == null && !this.Node.IsExistingDocument && !this.Node.IsSaveAsNewDoc))
            {
                return false;
            }
            if (e.Data.GetData(typeof(VisualTreeNode)) != null)
            {
                bool doCopy = (e.Effects & DragDropEffects.Copy) != 0;
                VisualTreeNode vvn = e.Data.GetData(typeof(VisualTreeNode)) as VisualTreeNode;
                return this.CanAddChild(vvn, doCopy);
            }
            else if (e.Data.GetData(typeof(DocumentTemplate)) != null)
            {
                DocumentTemplate template = e.Data.GetData(typeof(DocumentTemplate)) as DocumentTemplate;
                return this.CanAddChild(template);
            }
            else if (e.Data.GetData(DataFormats.FileDrop) != null)
            {
                Array data = (Array)e.Data.GetData(DataFormats.FileDrop);

                if (data != null)
                {
                    if (this.Node.IsAssembly || this.Node.IsRoot)
                    {
                        foreach (string f in data)
                        {
                            if (TreehouseFileInterface.SolidWorksPath.IsFileSolidworksPartOrAssembly(f))
                            {
                                if (this.ExistingFileWouldIntroduceCycle(f))
                                {
                                    return false;
                                }
                            }
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Internal access to the drawing whose drawer AddDrawingRepresentation should open.
        /// </summary>
        internal DocumentNode OpenDrawingDrawerForThisNode
        {
            get
            {
                return this.openDrawingDrawerForThisNode;
            }
            set
            {
                this.openDrawingDrawerForThisNode = value;
            }
        }

        /// <summary>
        /// Import callback: hides the wait display, shows errors as given, refuses documents with
        /// clashing names or a cycle, otherwise remembers the import folder, adds one instance of
        /// the imported document's active configuration to this configuration and rebuilds node
        /// paths.
        /// </summary>
        private void DocumentImportCompleted(DocumentNode importedDocument, string errors)
        {
            this.Tree.TopTree.ParentView.HideWaitDisplay();
            if (errors != "")
            {
                MessageBox.Show(errors);
            }
            else
            {
                if (importedDocument != null)
                {

                    if (!this.NodeNamesAreUnique(importedDocument))
                    {
                        MessageBox.Show(Application.Current.FindResource("Cannot import document because of conflicting file names.").ToString(), Application.Current.FindResource("Treehouse").ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
                        this.DragIsOver = false;
                        return;
                    }
                    if (this.NodeWouldIntroduceCycle(importedDocument))
                    {
                        MessageBox.Show(Application.Current.FindResource("Cannot import document because it would create a circular reference.").ToString(), Application.Current.FindResource("Treehouse").ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
                        this.DragIsOver = false;
                        return;
                    }

                    this.ClientInterface.VisualTreeViewer.Settings.LastImportDirectory = System.IO.Path.GetDirectoryName(importedDocument.ExistingFullPath);
                    this.Node.AddChildToConfiguration(Configuration.Name, importedDocument, importedDocument.ActiveConfiguration, false, 1, false, true);
                    this.TreeViewer.BuildNodePaths();
                }
            }
        }

        /// <summary>
        /// Plays the pulse animation when the fit zoom exceeds 1.2, at most once: the flag is set
        /// by any call, so a first call at 1.0 prevents all later pulses.
        /// </summary>
        public void SetNodeFittedWithZoom(double zoom)
        {
            if (zoom > 1.2 && !alreadyAnimatedZoomFocusForThisNode)
            {
                FrameworkElement template = this.Template.FindName("nodeBorder", this) as FrameworkElement;
                if (template != null)
                {
                    Storyboard pulse = template.FindResource("PulseNodeAnimation") as Storyboard;

                    pulse.Begin(template);
                }
            }
            alreadyAnimatedZoomFocusForThisNode = true;
        }

        /// <summary>
        /// Validates with GetNodeAddException, throwing the exception it returns, then adds count
        /// instances of the child's configuration to the parent's configuration.
        /// </summary>
        public static void Add(VisualTreeNode parent, VisualTreeNode childToAdd, long count)
        {
            NodeAddException err = parent.GetNodeAddException(childToAdd);
            if (err != null)
            {
                throw err;
            }
            Configuration parentConfig = parent.Configuration;
            Configuration childConfig = childToAdd.Configuration;
            parentConfig.Document.AddChildToConfiguration(parentConfig.Name, childConfig.Document, childConfig.Name, false, count, false, true);
        }

        /// <summary>
        /// Removes each tile in turn with the selection-aware overload, which rebuilds node paths
        /// after each tile.
        /// </summary>
        public static void Remove(IEnumerable<VisualTreeNode> nodes)
        {
            foreach (VisualTreeNode n in nodes)
            {
                VisualTreeNode.Remove(n);
            }
        }

        /// <summary>
        /// Removes every instance when the tile is all-selected, or was when its drag began,
        /// otherwise one; then clears its node path and rebuilds all paths. Returns the count the
        /// removal reported.
        /// </summary>
        public static long Remove(VisualTreeNode node)
        {
            long ret = VisualTreeNode.Remove(node, node.dragging ? node.wasAllSelectedBeforeDrag : node.AllSelected);
            node.Node.NodePath = string.Empty;
            node.TreeViewer.BuildNodePaths();
            return ret;
        }

        /// <summary>
        /// Only instances added since load (NewInstanceCount) can be removed; instances present on
        /// load stay, and one the parent cannot delete because of other configurations is
        /// suppressed instead. Messages next to the tile explain what was left. Returns 0 when
        /// nothing applies.
        /// </summary>
        public static long Remove(VisualTreeNode node, bool removeAllInstances)
        {
            if (node != null && node.Node.HasParents)
            {
                DocumentNode n = node.Node;
                Configuration parentConfig = node.CorrespondingChildComponent.Parent;
                DocumentNode pn = parentConfig.Document;
                // Computed before any change; the all-instances branch returns it.
                long numChildInstancesThatCanBeRemoved = pn.GetNumberOfChildInstancesThatCanBeRemovedForConfiguration(parentConfig.Name, node.Configuration);
                if (node.CorrespondingChildComponent.NewInstanceCount != 0)
                {
                    if (removeAllInstances)
                    {
                        pn.DecrementChildInstanceCountForConfiguration(parentConfig.Name, node.Configuration, node.CorrespondingChildComponent.NewInstanceCount, true);
                        // New instances still counted after the decrement were suppressed rather
                        // than deleted.
                        if (node.CorrespondingChildComponent.NewInstanceCount > 0)
                        {
                            if (node.CorrespondingChildComponent.ExistingInstanceCount > 0)
                            {
                                node.tree.TopTree.DisplayMessageNextToElementForSpecifiedTime(
                                    string.Format(Application.Current.FindResource("Some instance(s) were suppressed (and not deleted) because {0} is configured differently in other configurations of {1}, and some instance(s) were not deleted because they existed in {2} on load.").ToString(), n.Name,
                                    parentConfig.Document.Name, parentConfig.Document.Name)
                                    , node, true, 15);
                            }
                            else
                            {
                                node.tree.TopTree.DisplayMessageNextToElementForSpecifiedTime(
                                    string.Format(Application.Current.FindResource("Some instance(s) were suppressed (and not deleted) because {0} is configured differently in other configurations of {1}.").ToString(), n.Name,
                                    parentConfig.Document.Name)
                                    , node, true, 15);
                            }

                        }
                        else if (node.CorrespondingChildComponent.ExistingInstanceCount > 0)
                        {
                            node.tree.TopTree.DisplayMessageNextToElementForSpecifiedTime(
                                string.Format(Application.Current.FindResource("Instances that were children of {0} when imported could not be deleted.").ToString(), parentConfig.Document.Name),
                                node, true, 15);
                        }
                        return numChildInstancesThatCanBeRemoved;
                    }
                    else
                    {
                        long previousTotal = node.CorrespondingChildComponent.NewInstanceCount;
                        pn.DecrementChildInstanceCountForConfiguration(parentConfig.Name, node.Configuration, 1, true);
                        // An unchanged new count means the instance was suppressed, not deleted; 1
                        // is returned either way.
                        if (previousTotal == node.CorrespondingChildComponent.NewInstanceCount)
                        {
                            node.tree.TopTree.DisplayMessageNextToElementForSpecifiedTime(
                                string.Format(Application.Current.FindResource("An instance was suppressed (and not deleted) because {0} is configured differently in other configurations of {1}.").ToString(), n.Name,
                        parentConfig.Document.Name)
                                , node, true, 15);
                        }

                        return 1;
                    }
                }
                else if (node.Tree.ParentTree != null)
                {
                    node.tree.TopTree.DisplayMessageNextToElementForSpecifiedTime(
                        string.Format(Application.Current.FindResource("Cannot delete instances of {0} that were in {1} when imported.").ToString(), node.CompleteName, node.Tree.ParentTree.VisualNode.CompleteName),
                        node, true, 15);
                }
            }

            return 0;
        }

        public static long Move(VisualTreeNode newParent, VisualTreeNode childToMove)
        {
            return VisualTreeNode.Move(newParent, childToMove, childToMove.dragging ? childToMove.wasAllSelectedBeforeDrag : childToMove.AllSelected);
        }

        /// <summary>
        /// Validates first, then removes and adds back under the new parent exactly the number
        /// removed: removing 2 adds 2, and nothing is added when nothing was removed.
        /// </summary>
        public static long Move(VisualTreeNode newParent, VisualTreeNode childToMove, bool moveAllInstaces)
        {
            NodeAddException err = newParent.GetNodeAddException(childToMove);
            if (err != null)
            {
                throw err;
            }
            long ret = VisualTreeNode.Remove(childToMove, moveAllInstaces);
            if (ret > 0)
            {
                childToMove.Node.NodePath = string.Empty;
                VisualTreeNode.Add(newParent, childToMove, ret);
            }
            return ret;
        }

        /// <summary>
        /// Press handling: decides whether this press may drag, updates the selection and arms the
        /// drag. Ignored while interaction is disabled and for the second press of a double-click.
        /// </summary>
        private void MouseDownOnNode(object sender, MouseButtonEventArgs e)
        {
            if (this.Tree.TopTree.ParentView.InteractionDisabled)
            {
                return;
            }
            if (e.ClickCount > 1)
            {
                return;
            }
            bool allowDrag = true;
            bool controlKey = (Keyboard.Modifiers & ModifierKeys.Control) != 0;
            bool shiftKey = (Keyboard.Modifiers & ModifierKeys.Shift) != 0;
            this.doCopy = controlKey;
            // No drag for existing drawings, a press inside a text box that handled it, roots and
            // parentless nodes, missing or virtual nodes, save-as-new documents or existing
            // children of one unless copying, and children whose parent has no removable instance
            // unless copying.
            if (Node.IsExistingDocument && Node.IsDrawing)
            {
                allowDrag = false;
            }
            else if (e.Handled && e.Source is TextBox)
            {
                allowDrag = false;
            }
            else if (!Node.HasParents || Node.IsRoot)
            {
                allowDrag = false;
            }
            else if (Node.IsMissingComponent || Node.IsVirtual)
            {
                allowDrag = false;
            }
            else if (((this.Node.IsExistingDocument && this.ParentNode != null && this.ParentNode.IsSaveAsNewDoc)
                || this.Node.IsSaveAsNewDoc) && !doCopy)
            {
                allowDrag = false;
            }
            else if (this.ParentNode != null && ((this.ParentNode.IsExistingDocument || this.ParentNode.IsSaveAsNewDoc)
                && this.ParentNode.GetNumberOfChildInstancesThatCanBeRemovedForConfiguration(this.CorrespondingChildComponent.Parent.Name, this.Configuration) < 1) && !doCopy)
            {
                allowDrag = false;
            }
            // Selection: an unselected tile is selected, or added with Ctrl; Ctrl on a selected
            // tile defers deselection; Shift on a multi-instance tile selects all instances; a
            // plain press on an all-selected one that may drag defers reducing it to one instance.
            if (!Selected)
            {
                if (controlKey)
                {
                    TreeViewer.AddNodeToSelection(this);
                }
                else
                {
                    TreeViewer.SetSelectedNode(this);
                }
                Selected = true;
            }
            else if (controlKey && e.RightButton != MouseButtonState.Pressed)
            {
                delayUnselect = true;
            }
            else if (shiftKey && !AllSelected && instanceCount > 1)
            {
                AllSelected = shiftKey;
            }
            else if (!shiftKey && AllSelected && instanceCount > 1 && allowDrag)
            {
                if (!(ClientInterface?.DisableDrop ?? false))
                {
                    delayUnselectAll = true;
                }
            }
            // The drag stays armed until the pointer moves far enough in MouseMoveOnNode.
            if (allowDrag && !(ClientInterface?.DisableDrop ?? false))
            {
                dragging = true;
                wasAllSelectedBeforeDrag = AllSelected;
                startMousePosition = e.GetPosition(this);
            }
            else
            {
                dragging = false;
            }
            // Focus moves to the viewer unless the press is on an input, which keeps it for
            // typing.
            if (!IsMouseOverTextBox)
            {
                TreeViewer.Focus();
            }
        }

        /// <summary>
        /// Straight-line distance: (0, 0) to (3, 4) gives 5.
        /// </summary>
        private double Distance(Point p1, Point p2)
        {
            return Math.Sqrt(Math.Pow(p1.X - p2.X, 2) + Math.Pow(p1.Y - p2.Y, 2));
        }

        /// <summary>
        /// A press that may drag (MouseDownOnNode) starts dragging the tile once the mouse has
        /// moved a few pixels with the button down: a move, or a copy with Ctrl. The drag loop
        /// takes the button's release, so the state that MouseUpOnNode clears is cleared here.
        /// </summary>
        private void MouseMoveOnNode(object sender, MouseEventArgs e)
        {
            if (!dragging || dragged || TreeViewer.IsDragging || e.LeftButton != MouseButtonState.Pressed
                || Distance(startMousePosition, e.GetPosition(this)) < SystemParameters.MinimumHorizontalDragDistance)
            {
                return;
            }
            dragged = true;
            DataObject data = new DataObject();
            // Stored under the VisualTreeNode type, which CanDropData and DropOnNode read back
            // with GetData(typeof(VisualTreeNode)).
            data.SetData(this);
            TreeViewer.StartDragInProcAdorner(this, e, TreeViewer, this, false, data, doCopy ? DragDropEffects.Copy : DragDropEffects.Move, startMousePosition, 0.75);
            MouseUpOnNode(this, null);
        }

        /// <summary>
        /// Drag enter and over: the tile shows whether it takes the data (CanDropData), a copy for
        /// a copy drag, a template or files, else a move.
        /// </summary>
        private void DragOverNode(object sender, DragEventArgs e)
        {
            DragIsOver = CanDropData(e);
            e.Effects = !DragIsOver ? DragDropEffects.None : (e.Effects & DragDropEffects.Copy) != 0 ? DragDropEffects.Copy : DragDropEffects.Move;
            e.Handled = true;
        }

        private void DragLeaveNode(object sender, DragEventArgs e)
        {
            DragIsOver = false;
        }

        /// <summary>
        /// A dragged tile is moved here, or one more instance of it is added for a copy; a template
        /// adds a new child, as VisualTreeViewer.Add does to the selected tile; these drops go on to
        /// the viewer, which rebuilds the node paths. Part and assembly files are imported as
        /// children (DocumentImportCompleted); that drop stops here, or the viewer would open it
        /// as a new tree.
        /// </summary>
        private void DropOnNode(object sender, DragEventArgs e)
        {
            bool canDrop = CanDropData(e);
            // The highlight clears on any drop, accepted or not.
            DragIsOver = false;
            if (!canDrop)
            {
                return;
            }
            VisualTreeNode node = e.Data.GetData(typeof(VisualTreeNode)) as VisualTreeNode;
            DocumentTemplate template = e.Data.GetData(typeof(DocumentTemplate)) as DocumentTemplate;
            // A copy adds one instance; otherwise Move takes all or one instances, depending on
            // the selection at drag start.
            if (node != null && (e.Effects & DragDropEffects.Copy) != 0)
            {
                VisualTreeNode.Add(this, node, 1);
            }
            else if (node != null)
            {
                VisualTreeNode.Move(this, node);
            }
            else if (template != null)
            {
                // A new document from the template is added as one instance of its active
                // configuration.
                DocumentNode child = new DocumentNode(template, TreeViewer.Settings);
                this.Node.AddChildToConfiguration(this.Configuration.Name, child, child.ActiveConfiguration, false, 1, false, true);
            }
            else
            {
                e.Handled = true;
                // Only part and assembly files are imported, with DocumentImportCompleted as the
                // completion callback; CanDropData let other files through.
                string[] files = ((string[])e.Data.GetData(DataFormats.FileDrop)).Where(SolidWorksPath.IsFileSolidworksPartOrAssembly).ToArray();
                if (files.Length > 0)
                {
                    new SWDocumentImporter(TreeViewer.Settings).GetDocumentTreeAndInvokeWhenFinished(files, this.Dispatcher, new SWDocumentImporter.DocumentImportDelegateType(DocumentImportCompleted));
                }
            }
        }
        /// <summary>
        /// Applies the deselects deferred by MouseDownOnNode only when no drag happened, then
        /// resets all press state.
        /// </summary>
        private void MouseUpOnNode(object sender, MouseButtonEventArgs e)
        {
            if (delayUnselect && !dragged)
            {
                Selected = false;
                TreeViewer.RemoveNodeFromSelection(this);
            }
            else if (delayUnselectAll && !dragged)
            {
                AllSelected = false;
            }
            dragging = false;
            dragged = false;
            delayUnselectAll = false;
            delayUnselect = false;
        }

        /// <summary>
        /// Removes all or one instances according to the selection, like Remove(VisualTreeNode).
        /// </summary>
        private void DeleteButtonClick(object sender, RoutedEventArgs e)
        {
            VisualTreeNode.Remove(this);
        }

        /// <summary>
        /// Plays the hover-out fades first, then opens the properties view.
        /// </summary>
        private void PropertiesButtonClick(object sender, RoutedEventArgs e)
        {
            this.OnMouseLeave();
            TreeViewer.ShowProperties(this, false);
        }

        /// <summary>
        /// Validates each edit of the name box as a file name. When document names are not shown
        /// the box holds a custom property value, which is handled on focus loss instead.
        /// </summary>
        private void NameTextChanged(object sender, TextChangedEventArgs e)
        {
            // Only typing in the focused box arms focus-loss handling; programmatic text changes
            // do not.
            if ((sender as TextBox)?.IsFocused == true)
            {
                IsNameTextBoxInEditMode = true;
            }
            if (!this.ClientInterface.VisualTreeViewer.Settings.ShowDocumentName)
            {
                return;
            }
            TextBox tb = sender as TextBox;
            //change handler to prevent infinite recursion
            tb.TextChanged -= new TextChangedEventHandler(NameTextChanged);

            string fileNameWithExtension;
            // The extension is added unless typed: Plate becomes Plate.prt when Extension is .prt.
            if (tb.Text.ToLower().EndsWith(this.Node.Extension))
            {
                fileNameWithExtension = tb.Text;
            }
            else
            {
                fileNameWithExtension = tb.Text + this.Node.Extension;
            }

            // Characters invalid in a file name, or more than 249 characters, restore the last
            // good text and put the caret one step back.
            if (tb.Text.LastIndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0 || tb.Text.Length > 249)
            {
                int pos = tb.CaretIndex - 1;
                tb.Text = lastGoodName;
                if (pos >= 0 && pos <= tb.Text.Length)
                {
                    tb.CaretIndex = pos;
                }

            }
            //if the new text does not conflict with an existing file
            //and the text is not blank, update
            else if (DocumentNode.FilenameIsUnique(fileNameWithExtension) && tb.Text != "")
            {
                // An accepted name goes straight to the node; the tile tooltip shows the full text
                // only when it overflows the box.
                Node.Name = tb.Text;
                tb.Background = Brushes.White;
                tb.ToolTip = null;
                if (tb.ExtentWidth > tb.ActualWidth)
                {
                    this.ToolTip = tb.Text;
                }
                else
                {
                    this.ToolTip = null;
                }
            }
            //if the new text is blank, don't update, don't restore last good name either,
            //but do mark textbox red on an explicit lost focus action
            else if (tb.Text == "")
            {
                if (tb.IsFocused)
                {
                    tb.Background = Brushes.LightPink;
                    tb.ToolTip = (Application.Current.FindResource("Filename cannot be blank.").ToString());
                }
                else
                {
                    tb.Text = Node.Name;
                }
            }
            //if the new text conflicts with an existing file
            //but does not conflict with this file's node
            //(i.e., is not just a different name for the same file)
            //don't update but mark the text box red if the lost focus was an explicit action.
            else if (DocumentNode.DocumentNodeWithFilename(fileNameWithExtension) != Node)
            {
                if (tb.IsFocused)
                {
                    tb.Background = Brushes.LightPink;
                    tb.ToolTip = (Application.Current.FindResource("Filename conflicts with another document in hierarchy.").ToString());
                }
                else
                {
                    tb.Text = Node.Name;
                }
            }
            // The handler is reattached before lastGoodName takes the box's final text.
            tb.TextChanged += new TextChangedEventHandler(NameTextChanged);
            this.lastGoodName = tb.Text;
        }

        /// <summary>
        /// Set by typing in the focused name box and consumed by NameTextLostFocus, so focus loss
        /// after a programmatic change does nothing.
        /// </summary>
        private bool IsNameTextBoxInEditMode;

        /// <summary>
        /// Focus loss after typing. With document names shown, the box is reset to Node.Name, which
        /// holds the last accepted name, dropping rejected text. Otherwise the text goes into the
        /// custom property named by the last selected key: validated and written, or a new property
        /// is created; Node.Notify("Name") then refreshes the tile.
        /// </summary>
        private void NameTextLostFocus(object sender, RoutedEventArgs e)
        {
            if (!IsNameTextBoxInEditMode)
            {
                return;
            }
            IsNameTextBoxInEditMode = false;
            TextBox tb = sender as TextBox;
            if (this.ClientInterface.VisualTreeViewer.Settings.ShowDocumentName)
            {
                tb.Text = Node.Name;
            }
            else
            {
                bool propertyFound = false;
                foreach (CustomProperty p in Node.CustomProperties)
                {
                    if (p.PropertyName == this.ClientInterface.VisualTreeViewer.Settings.LastSelectedCustomProp.Key)
                    {
                        propertyFound = true;
                        if (!PropertiesDialog.IsValueValid(p.PropertyType, tb.Text))
                        {
                            MessageBox.Show(Application.Current.FindResource("Invalid value entered for type").ToString() + " \"" +
                                p.PropertyType + "\".", Application.Current.FindResource("Treehouse").ToString(), MessageBoxButton.OK, MessageBoxImage.Warning);
                            // An invalid value stops here with the box still holding it and the
                            // edit state already cleared.
                            return;
                        }
                        UpdateSpecificPropertyValue(p, tb.Text);
                        break;
                    }
                }
                if (!propertyFound)
                {
                    Node.CustomProperties.Add(CreateCustomProperty(tb.Text));
                }
                Node.Notify("Name");
            }
            if (!tb.IsReadOnly)
            {
                tb.Background = Brushes.White;
            }
            tb.ToolTip = null;
            TruncateName(tb);
        }

        /// <summary>
        /// Writes text into an existing property according to its type. Number and Date are
        /// replaced only when they already hold a value. YesNo accepts "yes" or "no" in any case
        /// and ignores anything else. Callers validate the text first, so Double.Parse gets a valid
        /// number.
        /// </summary>
        private void UpdateSpecificPropertyValue(CustomProperty cp, string propertyValue)
        {
            switch (cp.PropertyType)
            {
                case CustomProperty.PropertyTypes.Number:
                    {
                        if (((CustomNumberProperty)cp).Value != null)
                        {
                            ((CustomNumberProperty)cp).Value = new DoubleWrapper(Double.Parse(propertyValue));
                        }

                        break;
                    }

                case CustomProperty.PropertyTypes.String:
                    {
                        ((CustomStringProperty)cp).Value = propertyValue;
                        break;
                    }

                case CustomProperty.PropertyTypes.YesNo:
                    {
                        if (propertyValue.ToLower() == "yes")
                        {
                            ((CustomYesNoProperty)cp).Yes = true;
                        }
                        else if (propertyValue.ToLower() == "no")
                        {
                            ((CustomYesNoProperty)cp).Yes = false;
                        }
                        break;
                    }

                case CustomProperty.PropertyTypes.Date:
                    {
                        if (((CustomDateProperty)cp).Date != null)
                        {
                            ((CustomDateProperty)cp).Date = new Date(propertyValue);
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// New property of the last selected type and name holding the typed value; null for any
        /// other type.
        /// </summary>
        private CustomProperty CreateCustomProperty(string value)
        {

            switch (this.ClientInterface.VisualTreeViewer.Settings.LastSelectedCustomProp.Value)
            {
                case CustomProperty.PropertyTypes.Date:
                    {
                        return new CustomDateProperty(this.ClientInterface.VisualTreeViewer.Settings.LastSelectedCustomProp.Key, value);
                    }

                case CustomProperty.PropertyTypes.Number:
                    {
                        return new CustomNumberProperty(this.ClientInterface.VisualTreeViewer.Settings.LastSelectedCustomProp.Key, value);
                    }

                case CustomProperty.PropertyTypes.String:
                    {
                        return new CustomStringProperty(this.ClientInterface.VisualTreeViewer.Settings.LastSelectedCustomProp.Key, value, "");
                    }

                case CustomProperty.PropertyTypes.YesNo:
                    {
                        return new CustomYesNoProperty(this.ClientInterface.VisualTreeViewer.Settings.LastSelectedCustomProp.Key, value);
                    }
            }
            return null;
        }

        /// <summary>
        /// Fits the name box into 2 lines with images or 4 without by cutting the name and adding
        /// an ellipsis. Does nothing until the box has loaded, since LineCount depends on layout.
        /// </summary>
        private void TruncateName(TextBox tb)
        {
            
            if (!textBoxLoaded)
            {
                return;
            }
            int lineLimit = (ClientInterface.VisualTreeViewer.Settings.ShowFileImages ? 2 : 4);
            if (tb.LineCount > lineLimit)
            {
                // The handler is detached so the cut text is not taken as a rename.
                tb.TextChanged -= new TextChangedEventHandler(NameTextChanged);
                // The prefix grows from 8 characters until the text overflows, then the final text
                // keeps two fewer than the counter: if 12 characters first overflow, ch ends at 13
                // and 11 are kept, the longest that fitted.
                int ch = 8;
                do
                {
                    tb.Text = NodeName.Substring(0, ch++) + "...";
                } while (tb.LineCount <= lineLimit);
                tb.Text = NodeName.Substring(0, ch - 2) + "...";
                tb.TextChanged += new TextChangedEventHandler(NameTextChanged);
                this.nameTooLarge = true;
            }
            ToolTip = ToolTipText;
        }

        private void NameTextKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Pressing enter while the Node has focus results in the Node
                // name being set to the content of the TextBox that is inside of
                // the Node. So here we explicitly set the content of this 
                // TextBox to the Node name (which will be set to the original
                // value also) to avoid making the Node name empty.
                TextBox tb = sender as TextBox;
                if (tb.Text != this.NodeName)
                {
                    tb.Text = this.NodeName;
                }

                tb.ToolTip = null;
                // Enter also cuts the restored name to fit again.
                this.TruncateName(tb);
            }
        }

        /// <summary>
        /// Opens the file through Process.Start for existing documents present on disk; failures
        /// are shown in a warning box.
        /// </summary>
        private void openDoc_Click(object sender, RoutedEventArgs e)
        {
            if (!this.Node.IsExistingDocument || this.Node.IsMissingComponent)
            {
                return;
            }
            try
            {
                Process.Start(Node.ExistingFullPath);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Application.Current.FindResource("Error opening file.").ToString(), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        public DrawingDrawer DrawingDrawer
        {
            get
            {
                return this.drawingDrawer;
            }
        }

        public BitmapSource NodeIcon { get; set; }

        /// <summary>
        /// Adds a drawing to this node's DrawingDrawer.
        /// </summary>
        /// <param name="dwgConfig">Configuration of drawing node to compare (may be null).</param>
        /// <param name="childComp">Corresponding child component </param>
        public void AddDrawingRepresentation(Configuration dwgConfig, ChildComponent childComp)
        {
            // The drawer is created with the first drawing and registered with the subtree as a
            // side control and with the top tree.
            if (this.drawingDrawer == null)
            {
                this.drawingDrawer = new DrawingDrawer(this.Node, this.WideTemplate);
                this.drawingDrawer.SetParentHeight(this);
                this.Tree.AddSideControl(drawingDrawer);
                this.Tree.TopTree.AddDrawingDrawerForNode(drawingDrawer, this);
            }
            // Opens the drawer when the drawing being added is the one flagged in
            // openDrawingDrawerForThisNode; the flag is cleared on every call.
            if (this.openDrawingDrawerForThisNode != null && dwgConfig != null
                && this.openDrawingDrawerForThisNode == dwgConfig.Document)
            {
                this.drawingDrawer.ShowDrawer(this.WideTemplate);
            }
            this.openDrawingDrawerForThisNode = null;
            this.drawingDrawer.AddDrawing(dwgConfig, childComp, this.Tree);
        }

        /// <summary>
        /// Removes a drawing from this node's DrawingDrawer.
        /// </summary>
        /// <param name="dwgConfig">Configuration of drawing node to remove.</param>
        public void RemoveDrawingRepresentation(Configuration dwgConfig)
        {
            // Throws when no drawer exists, meaning no drawing was added before.
            if (this.drawingDrawer == null)
            {
                throw new Exception(Application.Current.FindResource("Cannot remove drawing node because drawing container is not present.").ToString());
            }
            this.drawingDrawer.RemoveDrawing(dwgConfig);
        }

        /// <summary>
        /// Collapses all drawing tiles in the drawer, sizes drawers (all of them on the viewer's
        /// first drawer click, only this one afterwards), then toggles this drawer.
        /// </summary>
        private void DrawingDrawerClicked(object sender, RoutedEventArgs e)
        {
            if (this.drawingDrawer != null)
            {
                foreach (VisualTreeNode vTN in this.DrawingDrawer.Drawings.Values)
                {
                    vTN.Expanded = false;
                }

                if (!TreeViewer.FirstDrawerClicked)
                {
                    TreeViewer.FirstDrawerClicked = true;
                    TreeViewer.ChangeAllDrawingDrawersHeight();
                }
                else
                {
                    this.DrawingDrawer.SetParentHeight(this);
                }
                if (drawingDrawer.IsShown)
                {
                    drawingDrawer.HideDrawer(this.WideTemplate);
                }
                else
                {
                    drawingDrawer.ShowDrawer(this.WideTemplate);
                }
            }
        }

        private void ConfigurationButtonClicked(object sender, RoutedEventArgs e)
        {
            this.OpenConfigWindow();
        }

        /// <summary>
        /// Opens the viewer's configuration control for this tile.
        /// </summary>
        public void OpenConfigWindow()
        {
            this.tree.TopTree.ParentView.ShowConfigControlForNode(this);
        }

        /// <summary>
        /// Applies a typed instance count. The lowest allowed count is the number of instances
        /// existing on load, and at least 1. Example: with 2 existing, entering 1 sets 2 and
        /// explains why; entering 0 also sets 2, with the zero message.
        /// </summary>
        private void InstanceCountInput_IntegerValueChanged(object sender, IntegerChangedEventArgs e)
        {
            if (this.CorrespondingChildComponent == null)
            {
                return;
            }
            long minInstanceCount = Math.Max(this.CorrespondingChildComponent.ExistingInstanceCount, 1);
            IntegerControl IC = sender as IntegerControl;
            string msg = "";
            long newInstanceCount = this.InstanceCount;
            if (!e.NewValue.HasValue)
            {
                return;
            }
            if (e.NewValue.Value < minInstanceCount)
            {
                newInstanceCount = minInstanceCount;
                if (e.NewValue.Value <= 0)
                {
                    msg += string.Format(Application.Current.FindResource("Could not set the instance count to {0} because there cannot be zero or less instances.").ToString(), e.NewValue.Value);
                }
                else
                {
                    msg += string.Format(Application.Current.FindResource("Could not set the instance count to {0} because there are {1} existing instances in {2}.").ToString(), e.NewValue.Value, this.CorrespondingChildComponent.ExistingInstanceCount, this.tree.ParentTree.VisualNode.CompleteName);
                }
            }
            else
            {
                newInstanceCount = e.NewValue.Value;
            }
            // A changed count goes to the parent document for this configuration; if the resulting
            // total stays above the request, the difference was suppressed instead of deleted and
            // is noted.
            if (newInstanceCount != this.InstanceCount)
            {
                ParentNode.SetChildInstanceCountForConfiguration(this.CorrespondingChildComponent.Parent.Name, this.Configuration, newInstanceCount, true);
                if (newInstanceCount < CorrespondingChildComponent.TotalInstanceCount)
                {
                    if (msg != "")
                        msg += "\n\n";
                    msg += string.Format(Application.Current.FindResource("Note {0} instance(s) were suppressed and not deleted because {1} is configured differently in other configurations of {2}.").ToString(), this.CorrespondingChildComponent.TotalInstanceCount - newInstanceCount,
                        this.Node.Name, this.CorrespondingChildComponent.Parent.Document.Name);
                }
            }
            else
            {
                //IC text becomes empty even if it can't set this.InstanceCount...set it back
                //to what it should be
                IC.SetIntegerValue(InstanceCount);
            }

            // When suppressed documents are hidden and every instance is now suppressed, the
            // subtree is collapsed and its branch redrawn.
            if (!ClientInterface.VisualTreeViewer.Settings.DisplaySuppressedDocs && SuppressedCount == InstanceCount)
            {
                TreeViewer.TravelTreeToCollapseExpandSuppressedTrees(this.tree, ClientInterface.VisualTreeViewer.Settings.DisplaySuppressedDocs);
                if (tree != null)
                {
                    tree.InvalidateBranch();
                }
            }
            if (msg != "")
            {
                tree.TopTree.DisplayMessageNextToElementForSpecifiedTime(msg, this, false, 15);
            }
        }

        /// <summary>
        /// Applies a typed suppressed count clamped to the component's minimum and maximum; a
        /// message explains the clamp only when instances loaded in that state cause it. Example:
        /// minimum 1, maximum 3, entering 5 applies 3.
        /// </summary>
        private void SuppressedCountInput_IntegerValueChanged(object sender, IntegerChangedEventArgs e)
        {
            if (this.CorrespondingChildComponent == null)
            {
                return;
            }
            IntegerControl IC = sender as IntegerControl;
            if (!e.NewValue.HasValue)
            {
                return;
            }
            long val = e.NewValue.Value;
            string msg = "";
            if (val < this.CorrespondingChildComponent.MinimumSuppressedCount)
            {
                if (this.CorrespondingChildComponent.ExistingSuppressedCount > 0)
                {
                    msg += Application.Current.FindResource("Some instances cannot be unsuppressed because they were loaded in an suppressed state.").ToString();
                }
                val = this.CorrespondingChildComponent.MinimumSuppressedCount;
            }
            else if (val > this.CorrespondingChildComponent.MaximumSuppressedCount)
            {
                if (this.CorrespondingChildComponent.ExistingUnsuppressedCount > 0)
                {
                    msg += Application.Current.FindResource("Some instances cannot be suppressed because they were loaded in an unsuppressed state.").ToString();
                    
                }
                val = this.CorrespondingChildComponent.MaximumSuppressedCount;
            }
            if (val != this.SuppressedCount)
            {
                // The change is written through the parent configuration, not to SuppressedCount
                // directly.
                this.CorrespondingChildComponent.Parent.SetSuppressionCountOfChild(this.CorrespondingChildComponent.Document, this.CorrespondingChildComponent.ConfigurationName, val, true);
                if (!ClientInterface.VisualTreeViewer.Settings.DisplaySuppressedDocs && SuppressedCount == InstanceCount)
                {
                    TreeViewer.DisplaySuppressedDocuments(this.ClientInterface.VisualTreeViewer.Settings.DisplaySuppressedDocs);
                }
            }
            else
            {
                IC.SetIntegerValue(SuppressedCount);
            }
            if (msg != "")
            {
                this.tree.TopTree.DisplayMessageNextToElementForSpecifiedTime(msg, this, false, 10);
            }
        }

        /// <summary>
        /// On focus loss the suppressed count hides when it has nothing to show and the pointer is
        /// elsewhere; a lone minus sign is replaced with the current value.
        /// </summary>
        private void SuppressedCountInput_LostFocus(object sender, RoutedEventArgs e)
        {
            if (this.SuppressedCount < 1 || this.InstanceCount < 2)
            {
                if (!this.IsMouseOver && !this.SuppressedCountInput.IsMouseOver)
                {
                    HideSuppressedCount();
                }
            }
            IntegerControl IC = sender as IntegerControl;
            if (IC.Text == "-")
            {
                IC.SetIntegerValue(SuppressedCount);
            }
        }

        /// <summary>
        /// Model events drive the count properties, whose setters refresh the bindings; the stacked
        /// shape visibilities are renotified in any case.
        /// </summary>
        private void CorrespondingChildComponent_SuppressedCountChanged(object sender, ComponentSuppressedCountChangeEventArgs e)
        {
            this.SuppressedCount = e.NewSuppressedCount;
            Notify("SecondInstanceVisibility");
            Notify("ThirdInstanceVisibility");
        }

        private void CorrespondingChildComponent_InstanceCountChanged(object sender, ComponentInstanceCountChangeEventArgs e)
        {
            // A negative count from the model throws instead of being shown.
            if (e.NewInstanceCount < 0)
            {
                throw new Exception(string.Format(Application.Current.FindResource("Instance count of {0} is below zero.").ToString(), this.Node.Name));
            }
            this.InstanceCount = e.NewInstanceCount;
            Notify("SecondInstanceVisibility");
            Notify("ThirdInstanceVisibility");
        }

        private void Configuration_DrawingsChanged(object sender, EventArgs e)
        {
            Notify("DrawingButtonVisibility");
        }

        /// <summary>
        /// Renotifies the document state brush and markers.
        /// </summary>
        private void Document_ExistingStatusChanged(object sender, EventArgs e)
        {
            Notify("ExistingBrush");
            Notify("NewDocVisibility");
            Notify("ExistingDocVisibility");
        }

        /// <summary>
        /// Right-click selects the tile if needed, leaves zoom-to-area mode and opens the
        /// configured right-click menu.
        /// </summary>
        private void MouseRightClickOnNode(object sender, MouseButtonEventArgs e)
        {
            Button b = sender as Button;
            if(b == null)
            {
                return;
            }

            if(!Selected)
            {
                TreeViewer.SetSelectedNode(this);
                Selected = true;
            }

            if(TreeViewer.toolbar.zoomToArea.IsChecked.Value)
            {
                TreeViewer.toolbar.zoomToArea.IsChecked = false;
            }

            ShowMenu(b, this.MenuConfiguration?.RightClickChoice ?? MenuChoice.TreehouseMenu);
        }

        /// <summary>
        /// Fills the built-in menu; a missing component gets an empty one. Items in order: open
        /// file, save as new document, remove document, edit mode, properties, configuration, then
        /// host items.
        /// </summary>
        private void LoadMenu(ContextMenu menu)
        {
            if (Node.IsMissingComponent)
            {
                return;
            }
            if (Node.IsExistingDocument && ! Node.IsMissingComponent && !Node.IsSaveAsNewDoc)
            {
                // Open is disabled when SWUtils.IsSWInstalled returns false.
                MenuItem m = new MenuItem() { IsEnabled = TreehouseFileInterface.SWUtils.IsSWInstalled()};
                string filename = Node.Filename;
                // Underscores are doubled because WPF menu headers treat a single underscore as an
                // access key marker.
                filename = filename.Replace("_", "__");
                m.Header = string.Format(Application.Current.FindResource("Open {0}").ToString(), filename);
                m.Icon = this.GetImage("images/openbutton.png");
                m.Click += new RoutedEventHandler(openDoc_Click);
                menu.Items.Add(m);
                menu.Items.Add(new Separator());
            }

            // Save As New is offered only while at most one tile is selected.
            bool singleSelected = (this.TreeViewer?.SelectedVisualNodes?.Count ?? 0) <= 1;

            bool validRemove = false;
            CanAddSaveAsNewAndRemoveOption(this.Node, ref validRemove);
            if ((this.Node.IsExistingDocument || this.Node.IsSaveAsNewDoc) && !this.Node.IsDrawing && validRemove && singleSelected && !this.Node.IsVirtual)
            {
                MenuItem m = new MenuItem();
                m.Header = string.Format(Application.Current.FindResource("Save As New Document").ToString());
                m.Icon = this.GetImage("images/SaveAs.png");
                m.Click += new RoutedEventHandler(saveAsNewDoc_Click);
                menu.Items.Add(m);
            }

            if (!this.Node.IsRoot && !this.Node.IsDrawing)
            {
                if (validRemove || this.Node.Template != null)
                {
                    MenuItem m = new MenuItem();
                    m.Header = string.Format(Application.Current.FindResource("Remove Document").ToString());
                    m.Icon = this.GetImage("images/Delete.png");
                    m.Click += new RoutedEventHandler(removeDoc_Click);
                    menu.Items.Add(m);
                    menu.Items.Add(new Separator());
                }
            }

            if (NodeTitles != null && !SmallTemplate)
            {
                MenuItem mi = new MenuItem();
                mi.IsChecked = this.EditMode;
                mi.Click += new RoutedEventHandler(EditMode_Click);
                mi.IsCheckable = true;
                mi.Header = "Edit Mode";
                // The index is recorded so EditMode_Click can find this item in either context
                // menu.
                editModeMenuItemIndex = menu.Items.Count;
                menu.Items.Add(mi);
            }
            MenuItem pm = new MenuItem();
            pm.Header = string.Format(Application.Current.FindResource("Properties").ToString());
            pm.Click += new RoutedEventHandler(PropertiesButtonClick);
            pm.Icon = this.GetImage("images/propbutton.png");
            menu.Items.Add(pm);
            
            if(!this.Node.IsVirtual && !this.Node.IsDrawing)
            {
                MenuItem cm = new MenuItem();
                cm.Header = string.Format(Application.Current.FindResource("Configuration").ToString());
                cm.Click += new RoutedEventHandler(ConfigurationButtonClicked);
                cm.Icon = this.GetImage("images/configbutton.png");
                menu.Items.Add(cm);
            }

            // Host items are fetched again on each opening and follow a separator.
            if (ClientInterface?.GetMenuConfigurationForNode != null)
            {
                this.MenuConfiguration = ClientInterface?.GetMenuConfigurationForNode(Node);
                if (this.MenuConfiguration.CustomMenuItems.Count > 0)
                {
                    menu.Items.Add(new Separator());
                    foreach (CustomMenuItem item in this.MenuConfiguration.CustomMenuItems)
                    {
                        AddCustomItemToMenu(menu, item);
                    }
                }
            }
        }

        /// <summary>
        /// Toggles edit mode: a menu item passes its own check state, a button flips the current
        /// mode. Then syncs the Edit Mode items of both menus, swaps the edit buttons, and rebuilds
        /// titles and expander items, which depend on EditMode.
        /// </summary>
        private void EditMode_Click(object sender, RoutedEventArgs e)
        {
            MenuItem s = sender as MenuItem;
            Button b;

            if (s != null)
            {
                EditMode = s.IsChecked;
            }
            else
            {
                b = sender as Button;
                if (b == null)
                {
                    return;
                }
                EditMode = !EditMode;
            }

            MenuItem mi = this.ContextMenu?.Items[editModeMenuItemIndex] as MenuItem;
            if (mi != null)
            {
                mi.IsChecked = EditMode;
            }

            Grid FirstInstanceGrid = this.Template.FindName("FirstInstanceGrid", this) as Grid;
            Button menuBtn = FirstInstanceGrid.FindName("menuButton") as Button;

            if (menuBtn?.ContextMenu != null && menuBtn.ContextMenu.Items.Count > 0)
            {
                mi = menuBtn.ContextMenu.Items[editModeMenuItemIndex] as MenuItem;
                if (mi != null)
                {
                    mi.IsChecked = this.EditMode;
                }
            }

            if (HasEditModeButton)
            {
                Button editModeButton = FirstInstanceGrid.FindName("editModeButton") as Button;
                Button editModeOnButton = FirstInstanceGrid.FindName("editModeOnButton") as Button;
                if (editModeButton != null && editModeOnButton != null && ButtonConfig != null && ButtonConfig.Enabled)
                {
                    if (EditMode)
                    {
                        editModeButton.Visibility = Visibility.Collapsed;
                        editModeButton.Opacity = 0;
                        editModeOnButton.Visibility = Visibility.Visible;
                        editModeOnButton.Opacity = 1;
                    }
                    else
                    {
                        editModeButton.Visibility = Visibility.Visible;
                        editModeButton.Opacity = 1;
                        editModeOnButton.Visibility = Visibility.Collapsed;
                        editModeOnButton.Opacity = 0;
                    }
                }
            }
            
            this.AddTitles();
            this.FillCollapsedValues();
            this.FillExpanderValues();
        }

        private void AddCustomItemToMenu(ContextMenu menu, CustomMenuItem item)
        {
            MenuItem menuItem = new MenuItem();
            // Element names allow only letters, digits and underscores, so the base64 of the node
            // path has =, + and / replaced: a path ab encodes as YWI= and becomes YWI_.
            menuItem.Name = Convert.ToBase64String(Encoding.UTF8.GetBytes(Node.NodePath)).Replace('=', '_').Replace('+', '_').Replace('/', '_');
            menuItem.Header = item.Header;
            menuItem.IsEnabled = item.Enabled;
            if (item.IconImage != null)
            {
                menuItem.Icon = new System.Windows.Controls.Image { Source = item.IconImage };
            }
            if (item.Callback != null)
            {
                // The host callback becomes the click handler directly.
                menuItem.Click += new RoutedEventHandler(item.Callback);
            }
            menu.Items.Add(menuItem);
        }

        /// <summary>
        /// Sets result to true when the node may be removed or saved as new, and never sets it
        /// false, so callers start from false. True for an existing root; for a child with a
        /// component, when the parent document is new or every instance can be removed; otherwise,
        /// when the node is save-as-new, new, or has no template.
        /// </summary>
        private void CanAddSaveAsNewAndRemoveOption(DocumentNode node, ref bool result)
        {
            if (node.IsRoot && node.IsExistingDocument)
            {
                result = true;
                return;
            }
            if (node.HasParents && CorrespondingChildComponent != null)
            {
                Configuration correspondingConfig = CorrespondingChildComponent.Parent;
                if (correspondingConfig != null 
                    && (!correspondingConfig.Document.IsExistingDocument || 
                    ParentNode.GetNumberOfChildInstancesThatCanBeRemovedForConfiguration(this.CorrespondingChildComponent.Parent.Name, this.Configuration) == CorrespondingChildComponent.TotalInstanceCount))
                {
                    result = true;
                    return;
                }
            }
            else if (node.IsSaveAsNewDoc || !node.IsExistingDocument || node.Template == null)
            {
                result = true;
                return;
            }
        }

        /// <summary>
        /// Loads an image packed in the TreehouseLibrary assembly. OnLoad caching reads the whole
        /// stream at EndInit, and freezing makes the bitmap immutable and shareable.
        /// </summary>
        private Image GetImage(string path)
        {
            StreamResourceInfo sri = Application.GetResourceStream(new Uri("pack://application:,,,/TreehouseLibrary;Component/" + path, UriKind.RelativeOrAbsolute));
            sri.Stream.Position = 0;
            BitmapImage bi = new BitmapImage();
            bi.BeginInit();
            bi.CacheOption = BitmapCacheOption.OnLoad;
            bi.StreamSource = sri.Stream;
            bi.EndInit();
            bi.Freeze();
            return new Image() { Source = bi };
        }

        /// <summary>
        /// Loads an image from a relative path, decoded at 16 by 16 pixels.
        /// </summary>
        private Image LoadContextMenuIcon(string iconPath)
        {
            BitmapImage bi = new BitmapImage();
            bi.BeginInit();
            bi.UriSource = new Uri(iconPath, UriKind.Relative);
            bi.DecodePixelHeight = 16;
            bi.DecodePixelWidth = 16;
            bi.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
            bi.EndInit();
            return new Image { Source = bi };
        }

        /// <summary>
        /// Starts save-as-new: detaches NameTextChanged during the switch, takes the node out of
        /// the existing documents, marks the name box loaded and opens the properties view with
        /// true as second argument.
        /// </summary>
        private void saveAsNewDoc_Click(object sender, RoutedEventArgs e)
        {
            NodeNameBox tb = this.Template.FindName("nameInput", this) as NodeNameBox;
            if (tb != null)
            {
                tb.TextChanged -= new TextChangedEventHandler(NameTextChanged);
            }

            DocumentNode.RemoveFromExistingDocuments(Node);

            textBoxLoaded = true;

            TreeViewer.ShowProperties(this, true);
            if (tb != null)
            {
                tb.TextChanged += new TextChangedEventHandler(NameTextChanged);
                tb.LostFocus += new RoutedEventHandler(NameTextLostFocus);
                tb.Loaded += new RoutedEventHandler(TextBoxLoaded);
            }
        }


        /// <summary>
        /// Removes this child's configuration from every configuration of the parent document and
        /// marks the parent changed; nothing happens for a node without parents.
        /// </summary>
        private void removeDoc_Click(object sender, RoutedEventArgs e)
        {
            if (this.Node.HasParents)
            {
                this.CorrespondingChildComponent.Parent.Document.RemoveChildFromAllConfigs(this.Configuration);
                this.ParentNode.ChangedSinceSave = true;
            }
        }
        /// <summary>
        /// Renotifies the stacked instance visibilities and the margins that depend on them.
        /// </summary>
        public void NotifyUIComponents()
        {
            Notify("SecondInstanceVisibility");
            Notify("ThirdInstanceVisibility");
            Notify("NodeMargin");
            Notify("SecondInstanceMargin");
            Notify("InstanceCountMargin");
            Notify("SuppressedCountMargin");
        }
    }
}
