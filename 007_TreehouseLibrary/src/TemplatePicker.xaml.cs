/*
 * Shows document templates as draggable buttons, split into assembly, part and drawing lists. The
 * main stack holds one representative of each kind, and a pop-out sublist offers the alternatives.
 * SetTemplates rebuilds all four collections and picks the first template of each kind as the main
 * entry. Assigning ParentWindow subscribes to the visual tree's updates, so part and drawing
 * entries turn on only once a root exists. Each TemplateWrapper routes its mouse events back to
 * the picker, which starts in-process drags, promotes templates dragged from a sublist into the
 * main stack and animates sublist visibility. Template_Toss adds the tossed template to the parent
 * window when the toss direction points close enough to the selected node.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.ComponentModel;

using TreehouseModel;

namespace TreehouseLibrary
{
    /// <summary>
    /// Interaction logic for TemplatePicker.xaml
    /// </summary>
    public partial class TemplatePicker : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised through Notify after the collections are rebuilt or the main stack is reordered,
        /// so bindings on those collection properties refresh.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when nobody has subscribed, so it is harmless to call before any binding
        /// exists.
        /// </summary>
        void Notify(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        #region Templates

        /// <summary>
        /// Stays null until ParentWindow is assigned, and RootEstablished reports false while it is
        /// null.
        /// </summary>
        private VisualTreeViewer parentWindow;

        /// <summary>
        /// Main-stack entries, each built with the copying constructor and inMainSet true.
        /// SetTemplates adds at most one per kind, in assembly, part, drawing order.
        /// </summary>
        private ObservableCollection<TemplateWrapper> mainTemplates = new ObservableCollection<TemplateWrapper>();
        /// <summary>
        /// Sublist entries are built with the plain constructor, so their inMainSet stays false and
        /// they get no hover handlers.
        /// </summary>
        private ObservableCollection<TemplateWrapper> assemblyTemplates = new ObservableCollection<TemplateWrapper>();
        private ObservableCollection<TemplateWrapper> partTemplates = new ObservableCollection<TemplateWrapper>();
        private ObservableCollection<TemplateWrapper> drawingTemplates = new ObservableCollection<TemplateWrapper>();

        public ObservableCollection<TemplateWrapper> MainTemplates { get { return mainTemplates; } }
        public ObservableCollection<TemplateWrapper> AssemblyTemplates { get { return assemblyTemplates; } }
        public ObservableCollection<TemplateWrapper> PartTemplates { get { return partTemplates; } }
        public ObservableCollection<TemplateWrapper> DrawingTemplates { get { return drawingTemplates; } }

        /// <summary>
        /// Returns the first main entry whose template is an assembly, or null when the main stack
        /// has none; the part and drawing getters below work the same way.
        /// </summary>
        public DocumentTemplate MainAssemblyTemplate
        {
            get
            {
                foreach (TemplateWrapper wrapper in mainTemplates)
                    if (wrapper.DocumentTemplate.IsAssembly)
                        return wrapper.DocumentTemplate;
                return null;
            }
        }

        public DocumentTemplate MainPartTemplate
        {
            get
            {
                foreach (TemplateWrapper wrapper in mainTemplates)
                    if (wrapper.DocumentTemplate.IsPart)
                        return wrapper.DocumentTemplate;
                return null;
            }
        }

        public DocumentTemplate MainDrawingTemplate
        {
            get
            {
                foreach (TemplateWrapper wrapper in mainTemplates)
                    if (wrapper.DocumentTemplate.IsDrawing)
                        return wrapper.DocumentTemplate;
                return null;
            }
        }


        /// <summary>
        /// Any changes to the templates should be placed here to ensure that the tooltips are properly updated
        /// </summary>
        public void SetTemplates(DocumentTemplateList templates)
        {
            // All four collections are cleared first, so a repeated call replaces the previous set
            // rather than appending to it.
            mainTemplates.Clear();
            assemblyTemplates.Clear();
            partTemplates.Clear();
            drawingTemplates.Clear();

            // The kind checks run in assembly, part, drawing order. A template that matches none
            // of them is dropped, and one that matches several lands only in the first matching
            // list.
            foreach (DocumentTemplate tmp in templates)
            {
                if (tmp.IsAssembly)
                    assemblyTemplates.Add(new TemplateWrapper(tmp, this));
                else if (tmp.IsPart)
                    partTemplates.Add(new TemplateWrapper(tmp, this));
                else if (tmp.IsDrawing)
                    drawingTemplates.Add(new TemplateWrapper(tmp, this));
            }

            // Each main entry copies the first wrapper of its sublist. For example, input [PartA,
            // Asm1, PartB] gives assembly [Asm1], part [PartA, PartB] and main [Asm1, PartA], with
            // no drawing entry.
            if (assemblyTemplates.Count > 0)
                mainTemplates.Add(new TemplateWrapper(assemblyTemplates[0], true));

            if (partTemplates.Count > 0)
                mainTemplates.Add(new TemplateWrapper(partTemplates[0], true));

            if (drawingTemplates.Count > 0)
                mainTemplates.Add(new TemplateWrapper(drawingTemplates[0], true));

            // Fresh wrappers start enabled, so this brings part and drawing entries in line with
            // the current root state. That state is false while no parent window is set.
            DisableEnablePartDrawingTemplates(RootEstablished);

            Notify("MainTemplates");
            Notify("AssemblyTemplates");
            Notify("PartTemplates");
            Notify("DrawingTemplates");
        }

        /// <summary>
        /// Tooltips depend on IsEnabled, the quick-help setting and the root state, so this must
        /// run whenever any of those may have changed. It covers the main stack and all three
        /// sublists.
        /// </summary>
        public void UpdateToolTips()
        {
            foreach (TemplateWrapper wrapper in mainTemplates)
                wrapper.UpdateTooltip();

            foreach (TemplateWrapper wrapper in assemblyTemplates)
                wrapper.UpdateTooltip();

            foreach (TemplateWrapper wrapper in partTemplates)
                wrapper.UpdateTooltip();

            foreach (TemplateWrapper wrapper in drawingTemplates)
                wrapper.UpdateTooltip();
        }

        /// <summary>
        /// Subscribed by the ParentWindow setter, so enablement follows the tree as roots appear or
        /// vanish.
        /// </summary>
        private void ViewTreeUpdated(object sender, EventArgs e)
        {
            DisableEnablePartDrawingTemplates(RootEstablished);
        }

        /// <summary>
        /// Part and drawing templates can only be used once a root assembly exists
        /// </summary>
        private void DisableEnablePartDrawingTemplates(bool enable)
        {
            // Only main-stack entries that are not assemblies change. Assemblies stay usable so
            // that a root can be placed, and sublist wrappers are left alone. The tooltip is
            // refreshed because a disabled wrapper shows none.
            foreach (TemplateWrapper wrapper in mainTemplates)
            {
                if (!wrapper.DocumentTemplate.IsAssembly)
                {
                    wrapper.IsEnabled = enable;
                    wrapper.UpdateTooltip();
                }
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// The value must not be null, because its visualTree is dereferenced at once to hook the
        /// update event.
        /// </summary>
        public VisualTreeViewer ParentWindow
        {
            get { return parentWindow; }
            set
            {
                parentWindow = value;

                // add event handler for Visual Tree Update so we can enable/disable templates accordingly
                parentWindow.visualTree.ViewTreeUpdated += ViewTreeUpdated;

                DisableEnablePartDrawingTemplates(RootEstablished);
            }
        }

        /// <summary>
        /// True only when a parent window is set and its visual tree has a root node.
        /// </summary>
        public bool RootEstablished
        {
            get
            {
                if (parentWindow == null)
                    return false;
                else
                    return parentWindow.visualTree.Root != null;
            }
        }

        private bool interactionDisabled = false;

        /// <summary>
        /// Disables the template picker
        /// </summary>
        public bool InteractionDisabled
        {
            get { return interactionDisabled; }
            set
            {
                foreach (TemplateWrapper tw in mainTemplates)
                    tw.IsEnabled = !value;

                interactionDisabled = value;
            }
        }

        /// <summary>
        /// Largest angle, in degrees, by which a toss direction may miss the selected node and
        /// still count, as compared in Template_Toss.
        /// </summary>
        public double TossForgiveness = 20.0;

        #endregion

        #region Constructor

        /// <summary>
        /// Each list's DataContext is the picker, so bindings and style triggers in the XAML
        /// resolve against its properties. Size changes in any sublist re-run the positioning so
        /// borders stay aligned with the main stack.
        /// </summary>
        public TemplatePicker()
        {
            InitializeComponent();

            // to allow for style triggers
            mainTemplateList.DataContext = this;
            assemblyTemplateListView.DataContext = this;
            partTemplateListView.DataContext = this;
            drawingTemplateListView.DataContext = this;

            assemblyTemplateListView.SizeChanged += ListView_SizeChanged;
            partTemplateListView.SizeChanged += ListView_SizeChanged;
            drawingTemplateListView.SizeChanged += ListView_SizeChanged;

            Focusable = false;
        }

        /// <summary>
        /// Sublist heights can change after layout, so positions are recomputed on every resize
        /// rather than once.
        /// </summary>
        private void ListView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            PositionSecondaryTemplates();
        }

        #endregion

        #region PositionSecondaryTemplates

        /// <summary>
        /// Positions templates next to the main stack.
        /// </summary>
        private void PositionSecondaryTemplates()
        {
            // need at least one main template for this to run
            if (mainTemplates.Count < 1)
                return;

            // Running y offset within the main stack, built from each entry's top margin, height
            // and bottom margin in turn.
            double currentPos = 0;
            double minY = mainTemplates[0].Margin.Top; // the first template is never displaced, so we can use it to get a minimum y postion
            
            foreach (TemplateWrapper templateWrapper in mainTemplates)
            {
                // Adding the top margin here makes currentPos the top edge of the current entry's
                // visible area.
                currentPos += templateWrapper.Margin.Top;
                Border sublistBorder = null;
                Border mainBorder = null;

                // The kind picks which pair to align: the sublist border and the highlight border
                // drawn behind the main entry.
                if (templateWrapper.DocumentTemplate.IsDrawing)
                {
                    sublistBorder = drawingBorder;
                    mainBorder = mainDrawingBorder;
                }
                else if (templateWrapper.DocumentTemplate.IsAssembly)
                {
                    sublistBorder = assemblyBorder;
                    mainBorder = mainAssemblyBorder;
                }
                else if (templateWrapper.DocumentTemplate.IsPart)
                {
                    sublistBorder = partBorder;
                    mainBorder = mainPartBorder;
                }

                if (sublistBorder != null)
                {
                    // the template borders can stick up above the main template, and their heights can change
                    // during frame render

                    Thickness bordermargin = sublistBorder.Margin;
                    // Centres the sublist on the entry, but never above minY. With top and bottom
                    // margins of 5 and entry height 50, an 80-high sublist for the first entry
                    // gives 5+25-40=-10, clamped to 5. For the second entry, currentPos is 65,
                    // giving 65+25-40=50.
                    bordermargin.Top = Math.Max(minY, currentPos + (templateWrapper.ActualHeight / 2) - (sublistBorder.ActualHeight / 2));
                    sublistBorder.Margin = bordermargin;

                    // The highlight border starts at the entry's top and left. It is 40 wider than
                    // the entry and taller by its own bottom padding.
                    mainBorder.Margin = new Thickness(0)
                    {
                        Top = currentPos,
                        Left = templateWrapper.Margin.Left
                    };
                    mainBorder.Height = templateWrapper.ActualHeight + mainBorder.Padding.Bottom;
                    mainBorder.Width = templateWrapper.ActualWidth + 40;
                }

                // Moves past this entry so the next entry's top margin is added from its bottom
                // edge.
                currentPos += templateWrapper.Margin.Bottom + templateWrapper.ActualHeight;
            }
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Searches an element's children for one with the specified name
        /// </summary>
        private DependencyObject GetChildOfTypeWithName(DependencyObject elt, Type type, string name)
        {
            if (elt == null)
                return null;

            if (elt.GetType() == type && ((FrameworkElement)elt).Name.Equals(name))
                return elt;

            int numChildren = VisualTreeHelper.GetChildrenCount(elt);
            for (int i = 0; i < numChildren; i++)
            {
                DependencyObject result = GetChildOfTypeWithName(VisualTreeHelper.GetChild(elt, i), type, name);
                // The recursive call only ever returns null or a match, so this repeated check
                // never rejects a non-null result.
                if (result != null && result.GetType() == type && ((FrameworkElement)result).Name.Equals(name))
                    return result;
            }

            return null;
        }

        /// <summary>
        /// Searches an element's ancestors for one with the specified name
        /// </summary>
        private DependencyObject GetAncestorOfTypeWithName(DependencyObject elt, Type type, string name)
        {
            if (elt == null)
                return null;

            if (elt.GetType() == type && ((FrameworkElement)elt).Name.Equals(name))
                return elt;

            return GetAncestorOfTypeWithName(VisualTreeHelper.GetParent(elt), type, name);
        }

        #endregion

        #region DragDrop Handlers

        /// <summary>
        /// Armed by a press on an allowed wrapper. Cleared once a drag starts or the button is
        /// released, so a single press starts at most one drag.
        /// </summary>
        private bool dragging = false;

        /// <summary>
        /// Before a root exists, only assembly templates can arm a drag; after that, any kind can.
        /// The event is then passed to the picker's own preview handler.
        /// </summary>
        public void ListBoxItemDragBegin(object sender, MouseButtonEventArgs e)
        {
            if (InteractionDisabled)
                return;

            TemplateWrapper tw = sender as TemplateWrapper;
            if (tw != null)
            {
                if (!RootEstablished && !tw.DocumentTemplate.IsAssembly)
                    return;
                else
                    dragging = true;
            }

            base.OnPreviewMouseDown(e);
        }

        /// <summary>
        /// A drag starts on the first move after arming, and only when the parent window is not
        /// already dragging. The grab point must sit on or inside the border named
        /// DocumentTemplateBorder; otherwise the flag stays armed and the next move tries again.
        /// </summary>
        public void ListBoxItemDragMove(object sender, MouseEventArgs e)
        {
            if (InteractionDisabled)
                return;

            if (dragging && sender is TemplateWrapper && !ParentWindow.IsDragging)
            {
                TemplateWrapper tw = sender as TemplateWrapper;
                DataObject dataObject = new DataObject();

                FrameworkElement source = e.OriginalSource as FrameworkElement;

                FrameworkElement handle = GetChildOfTypeWithName(source, typeof(Border), "DocumentTemplateBorder") as FrameworkElement;
                if (handle == null)
                    handle = GetAncestorOfTypeWithName(source, typeof(Border), "DocumentTemplateBorder") as FrameworkElement;

                if (handle == null)
                {
                    base.OnPreviewMouseMove(e);
                    return;
                }

                // The drop target receives the DocumentTemplate itself as the data payload.
                dataObject.SetData(tw.DocumentTemplate);

                // A separate wrapper with the static look serves as the drag visual, so the
                // original button stays in place in its list.
                TemplateWrapper staticTemplateWrapper = new TemplateWrapper(tw.DocumentTemplate, this);
                staticTemplateWrapper.Template = (ControlTemplate)FindResource("StaticTemplateTemplate");
                // The mouse position relative to the grabbed wrapper is passed so the drag visual
                // keeps the same offset under the pointer.
                ParentWindow.StartDragInProcAdorner(sender, e, ParentWindow, staticTemplateWrapper, true, dataObject, DragDropEffects.Copy, e.MouseDevice.GetPosition(tw), 0.25);

                // Dragging from a sublist promotes that template into the main stack, replacing
                // the current entry of its type.
                if (!tw.IsInMainSet)
                    ReplaceWrapperInMainSet(tw);

                dragging = false;
            }

            base.OnPreviewMouseMove(e);
        }

        /// <summary>
        /// Removes the first main entry with the same DocumentType, then inserts a new main copy
        /// after every entry whose DocumentOrder is less than or equal to the new one. For orders
        /// [1,2,3], replacing the order-2 entry leaves [1,3], and the new entry goes in at index 1.
        /// If no entry shares the type, nothing is removed.
        /// </summary>
        private void ReplaceWrapperInMainSet(TemplateWrapper wrapper)
        {
            for (int i = 0; i < mainTemplates.Count; i++)
                if (mainTemplates[i].DocumentTemplate.DocumentType == wrapper.DocumentTemplate.DocumentType)
                {
                    mainTemplates.RemoveAt(i);
                    break;
                }

            int order = wrapper.DocumentTemplate.DocumentOrder;
            int newPos = 0;
            for (int i = 0; i < mainTemplates.Count; i++)
            {
                if (mainTemplates[i].DocumentTemplate.DocumentOrder > order)
                    break;
                newPos++;
            }

            mainTemplates.Insert(newPos, new TemplateWrapper(wrapper, true));

            Notify("MainTemplates");
        }

        /// <summary>
        /// A release always disarms the drag, and also ends any zoom-to-area capture the parent
        /// window has in progress.
        /// </summary>
        public void ListBoxItemMouseUp(object sender, MouseButtonEventArgs e)
        {
            dragging = false;
            if (ParentWindow.CapturingZoomArea)
                ParentWindow.EndZoomToArea();
            base.OnPreviewMouseUp(e);
        }

        #endregion

        #region Mouse Over Handlers

        /// <summary>
        /// The sublist and highlight border currently shown. Both are set together, and both are
        /// cleared together when hidden.
        /// </summary>
        private Border activeSublistBorder;
        private Border activeMainBorder;

        /// <summary>
        /// The pair being faded out after the pointer left the picker, with their storyboard. They
        /// are non-null only while that fade runs and are cleared in OnHideCompleted.
        /// </summary>
        private Border animatingSublist;
        private Border animatingMainBorder;
        private Storyboard animatingStoryboard;

        /// <summary>
        /// Shows the hovered entry's sublist and highlight only when its kind has more than one
        /// template, since a single one is already in the main stack. A different kind's open pair
        /// is hidden first. Part and drawing entries react only once a root exists; before that,
        /// hovering them closes any open pair.
        /// </summary>
        public void MainTemplateEntered(object sender, MouseEventArgs e)
        {
            if (InteractionDisabled)
                return;

            TemplateWrapper tw = sender as TemplateWrapper;
            // Stays empty in the pre-root part or drawing case, so the loop at the end fades every
            // main entry, including the hovered one.
            string activeType = "";

            if (tw.DocumentTemplate.IsAssembly)
            {
                if (activeSublistBorder != null && activeSublistBorder != assemblyBorder)
                {
                    activeSublistBorder.Visibility = Visibility.Hidden;
                    activeMainBorder.Visibility = Visibility.Hidden;
                }

                activeType = tw.DocumentTemplate.DocumentType;

                // hide the assembly placing message when hovering
                ParentWindow.HideAssemblyMessage();
                ParentWindow.HideNextStepMessage();

                if (assemblyTemplates.Count > 1)
                {
                    assemblyBorder.Visibility = Visibility.Visible;
                    activeSublistBorder = assemblyBorder;
                    activeMainBorder = mainAssemblyBorder;
                    activeMainBorder.Visibility = Visibility.Visible;
                }
            }
            else if (tw.DocumentTemplate.IsPart && RootEstablished)
            {
                if (activeSublistBorder != null && activeSublistBorder != partBorder)
                {
                    activeSublistBorder.Visibility = Visibility.Hidden;
                    activeMainBorder.Visibility = Visibility.Hidden;
                }

                activeType = tw.DocumentTemplate.DocumentType;

                // hide the next step message
                ParentWindow.HideNextStepMessage();

                if (partTemplates.Count > 1)
                {
                    partBorder.Visibility = Visibility.Visible;
                    activeSublistBorder = partBorder;
                    activeMainBorder = mainPartBorder;
                    activeMainBorder.Visibility = Visibility.Visible;
                }
            }
            else if (tw.DocumentTemplate.IsDrawing && RootEstablished)
            {
                if (activeSublistBorder != null && activeSublistBorder != drawingBorder)
                {
                    activeSublistBorder.Visibility = Visibility.Hidden;
                    activeMainBorder.Visibility = Visibility.Hidden;
                }

                activeType = tw.DocumentTemplate.DocumentType;

                // hide the next step message
                ParentWindow.HideNextStepMessage();

                if (drawingTemplates.Count > 1)
                {
                    drawingBorder.Visibility = Visibility.Visible;
                    activeSublistBorder = drawingBorder;
                    activeMainBorder = mainDrawingBorder;
                    activeMainBorder.Visibility = Visibility.Visible;
                }
            }
            else if (!tw.DocumentTemplate.IsAssembly && !RootEstablished)
            {
                activeType = "";

                if (activeSublistBorder != null)
                {
                    activeSublistBorder.Visibility = Visibility.Hidden;
                    activeMainBorder.Visibility = Visibility.Hidden;
                }

                activeSublistBorder = null;
                activeMainBorder = null;
            }

            // Every main entry of another type fades. The hovered entry, when accepted, is
            // excluded because its DocumentType equals activeType.
            foreach (TemplateWrapper twrap in mainTemplates)
                if (twrap.DocumentTemplate.DocumentType != activeType)
                    FadeOutTemplate(twrap);
        }

        /// <summary>
        /// When we leave the template picker, hide any sub-lists that were previously visible
        /// and fade out the main templates
        /// </summary>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            if (InteractionDisabled)
                return;

            base.OnMouseLeave(e);

            if (activeSublistBorder != null)
            {
                if (animatingSublist != null)
                {
                    activeSublistBorder.Visibility = Visibility.Hidden;
                    activeSublistBorder = null;
                    return;
                }

                Storyboard boardH = new Storyboard();

                Duration duration = new Duration(TimeSpan.FromSeconds(0.25));

                DoubleAnimation daH = new DoubleAnimation(0, duration);
                // The animations target elements by name, so both borders need names that resolve
                // from the element passed to Begin.
                Storyboard.SetTargetName(daH, activeSublistBorder.Name);
                Storyboard.SetTargetProperty(daH, new PropertyPath(OpacityProperty));
                boardH.Children.Add(daH);

                DoubleAnimation daH2 = new DoubleAnimation(0, duration);
                Storyboard.SetTargetName(daH2, activeMainBorder.Name);
                Storyboard.SetTargetProperty(daH2, new PropertyPath(OpacityProperty));
                boardH.Children.Add(daH2);

                boardH.Completed += OnHideCompleted;

                animatingStoryboard = boardH;
                animatingSublist = activeSublistBorder;
                activeSublistBorder = null;
                
                animatingMainBorder = activeMainBorder;
                activeMainBorder = null;
                

                // Begun as controllable, so OnHideCompleted can remove it from the same containing
                // element.
                boardH.Begin(animatingSublist, true);
            }

            foreach (TemplateWrapper t in mainTemplates)
                FadeOutTemplate(t);
        }

        /// <summary>
        /// Removing the storyboard releases its held end value. Without that, the animated opacity
        /// would stay at zero and resetting it to 1 would have no visible effect. Both borders end
        /// hidden but fully opaque, ready to be shown again.
        /// </summary>
        private void OnHideCompleted(object sender, EventArgs e)
        {
            if (animatingStoryboard != null)
            {
                animatingStoryboard.Remove(animatingSublist);

                animatingSublist.Visibility = Visibility.Hidden;
                animatingSublist.Opacity = 1;
                animatingStoryboard = null;
                animatingSublist = null;


                animatingMainBorder.Visibility = Visibility.Hidden;
                animatingMainBorder.Opacity = 1;
                animatingMainBorder = null;
            }
        }

        /// <summary>
        /// Looks up the named parts in the wrapper's control template and dims the image to 0.25
        /// and the active background brush to 0.4, both over 0.25 s. Templates without ColorImage
        /// are skipped. When the image exists, the template is expected to define the brush too,
        /// because the cast happens unchecked.
        /// </summary>
        private void FadeOutTemplate(TemplateWrapper tw)
        {
            Image img = (Image)tw.Template.FindName("ColorImage", tw);

            if (img != null)
            {
                DoubleAnimation colorAnimation = new DoubleAnimation(0.25, new Duration(TimeSpan.FromSeconds(0.25)));
                img.BeginAnimation(OpacityProperty, colorAnimation);

                LinearGradientBrush bg = (LinearGradientBrush)tw.Template.FindName("templateActiveBGBrush", tw);
                DoubleAnimation bgAnimation = new DoubleAnimation(0.4, new Duration(TimeSpan.FromSeconds(0.25)));
                bg.BeginAnimation(Brush.OpacityProperty, bgAnimation);
            }
        }

        #endregion

        #region Node Mouse Handlers

        /// <summary>
        /// Dims the main entry the pointer leaves, unless the sublist of its kind is the open one.
        /// That keeps the entry highlighted while the pointer moves into its alternatives.
        /// </summary>
        public void NodeMouseExit(object sender, MouseEventArgs e)
        {
            if (InteractionDisabled)
                return;

            TemplateWrapper tw = sender as TemplateWrapper;

            bool fadeOut = false;
            // if we have an active assembly border, but the mouse isn't over an assembly template, hide it
            if (tw.DocumentTemplate.IsAssembly && assemblyBorder != activeSublistBorder)
                fadeOut = true;

            // if we have an active part border, but the mouse isn't over a part template, hide it
            else if (tw.DocumentTemplate.IsPart && partBorder != activeSublistBorder)
                fadeOut = true;

            else if (tw.DocumentTemplate.IsDrawing && drawingBorder != activeSublistBorder)
                fadeOut = true;

            if (fadeOut)
                FadeOutTemplate(tw);
        }

        /// <summary>
        /// When the pointer leaves one of the sublist list boxes, finds the main entry of the same
        /// kind and dims it, unless the pointer is back over that entry.
        /// </summary>
        public void ListMouseExit(object sender, MouseEventArgs e)
        {
            if (InteractionDisabled)
                return;

            ListBox lb = sender as ListBox;
            TemplateWrapper tw = null;
            TemplateWrapper partWrapper = null;
            TemplateWrapper assemblyWrapper = null;
            TemplateWrapper drawingWrapper = null;

            // Scans the main stack for one entry per kind. If several share a kind, the last one
            // found wins.
            for (int i = 0; i < mainTemplateList.Items.Count; i++)
            {
                TemplateWrapper wrapper = (TemplateWrapper)mainTemplateList.Items[i];
                if (wrapper.DocumentTemplate.IsPart)
                    partWrapper = wrapper;

                if (wrapper.DocumentTemplate.IsAssembly)
                    assemblyWrapper = wrapper;

                if (wrapper.DocumentTemplate.IsDrawing)
                    drawingWrapper = wrapper;
            }
            if (lb == assemblyTemplateListView)
                tw = assemblyWrapper;
            else if (lb == partTemplateListView)
                tw = partWrapper;
            else if (lb == drawingTemplateListView)
                tw = drawingWrapper;

            if (tw != null && !tw.IsMouseOver)
                FadeOutTemplate(tw);

        }

        #endregion

        #region Notch Support

        /// <summary>
        /// Both toss points and the selected node's bounds are converted into the picker's
        /// coordinates, so the angle test compares like with like. The InkControl's Content must be
        /// a TemplateWrapper, whose template is added when the direction misses the node by at most
        /// TossForgiveness degrees.
        /// </summary>
        public void Template_Toss(object sender, TossEventArgs e)
        {
            InkControl ic = (InkControl)sender;
            Point pt1 = ic.TranslatePoint(e.Point1, this);
            Point pt2 = ic.TranslatePoint(e.Point2, this);

            VisualTreeNode selectedNode = parentWindow.SelectedVisualNodes.First;

            // Without a selected node there is no target, so the toss is ignored.
            if (selectedNode == null)
                return;

            Rect selectedRect = new Rect(selectedNode.TranslatePoint(new Point(0, 0), this),
                selectedNode.TranslatePoint(new Point(selectedNode.ActualWidth, selectedNode.ActualHeight), this));

            double angleOff = Math.Abs(GetAngleOff(pt1, pt2, selectedRect));
            if (angleOff <= TossForgiveness)
                ParentWindow.Add(((TemplateWrapper)ic.Content).DocumentTemplate);
        }

        /// <summary>
        /// Uses the wedge between the two corners nearest to origin and returns 0 when the
        /// direction to point lies inside it, otherwise the signed angle outside it in degrees. For
        /// origin (0,0) and a rect from (10,0) to (20,10), the nearest corners are (10,0) and
        /// (10,10), giving a 45° wedge. Direction (10,5) is at 26.6°, so it returns 0. Direction
        /// (0,10) returns 45, and direction (10,-5) returns -26.6.
        /// </summary>
        private static double GetAngleOff(Point origin, Point point, Rect rectangle)
        {
            // Starting at infinite length lets the first corner always become closest.
            Vector closest = new Vector(double.PositiveInfinity, double.PositiveInfinity);
            Vector secondClosest = new Vector(double.PositiveInfinity, double.PositiveInfinity);
            var points = new Point[]
            {
                rectangle.BottomLeft,
                rectangle.BottomRight,
                rectangle.TopLeft,
                rectangle.TopRight
            };

            // A corner replaces closest when it is at least as near, and the old closest moves
            // into secondClosest; otherwise it replaces secondClosest when nearer than it, so
            // secondClosest always holds the second-nearest corner.
            foreach (Point p in points)
            {
                if ((p - origin).LengthSquared <= closest.LengthSquared)
                {
                    secondClosest = closest;
                    closest = p - origin;
                }
                else if ((p - origin).LengthSquared < secondClosest.LengthSquared)
                    secondClosest = p - origin;
            }

            // Vector.AngleBetween returns a signed angle in degrees, so the wedge can come out as
            // either a positive or a negative angle.
            double toV1 = Vector.AngleBetween(closest, secondClosest);
            double toTarget = Vector.AngleBetween(closest, point - origin);

            // A wedge at negative angles is mirrored so it lies at positive angles.
            if (toV1 < 0)
            {
                toV1 = -toV1;
                toTarget = -toTarget;
            }

            // Above the wedge, the excess over its far edge is returned. Below zero, the negative
            // angle is returned as it is, and the caller takes the absolute value.
            if (toTarget >= 0 && toTarget <= toV1)
                return 0;
            else if (toTarget > 0)
                return toTarget - toV1;
            return toTarget;
        }

        #endregion
    }

    /// <summary>
    /// Button standing for one DocumentTemplate. Built with the plain constructor, it serves as a
    /// sublist entry or a drag visual. Built with the copying constructor and inMainSet true, it
    /// becomes a main-stack entry with hover handlers and the larger control template.
    /// </summary>
    public class TemplateWrapper : Button
    {
        #region Variables

        private DocumentTemplate docTemplate;
        private TemplatePicker picker;
        /// <summary>
        /// Set only by the copying constructor. It picks the control template, the hover wiring and
        /// the name-length limit used for tooltips.
        /// </summary>
        private bool inMainSet;

        #endregion

        #region Properties

        public DocumentTemplate DocumentTemplate { get { return docTemplate; } }
        public string TemplateName { get { return docTemplate.TemplateName; } }
        public bool IsInMainSet { get { return inMainSet; } }

        /// <summary>
        /// The strings are keys looked up in the application's resources, chosen by kind. The
        /// assembly text also depends on whether a root exists. It is empty when the template is
        /// none of the three kinds.
        /// </summary>
        public string TooltipMessage
        {
            get
            {
                if (docTemplate.IsAssembly && !picker.RootEstablished)
                    return Application.Current.FindResource("Drag and drop to insert a new assembly.").ToString();
                else if (docTemplate.IsAssembly)
                    return Application.Current.FindResource("Drag and drop onto other assemblies.").ToString();
                else if (docTemplate.IsPart)
                    return Application.Current.FindResource("Drag and drop onto an assembly to insert a new part.").ToString();
                else if (docTemplate.IsDrawing)
                    return Application.Current.FindResource("Drag and drop onto a part or assembly to insert a new drawing.").ToString();

                return "";
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// UpdateTooltip runs here, so the picker's ParentWindow must already be set whenever the
        /// wrapper is enabled. Press, move and release are routed to the picker's drag handlers.
        /// The final Template assignment overrides the first, so wrappers built only through this
        /// constructor use the small static look.
        /// </summary>
        public TemplateWrapper(DocumentTemplate template, TemplatePicker picker)
            : base()
        {
            this.picker = picker;
            docTemplate = template;
            Template = (ControlTemplate)picker.FindResource("TemplateTemplate");
            UpdateTooltip();

            PreviewMouseDown += picker.ListBoxItemDragBegin;
            PreviewMouseMove += picker.ListBoxItemDragMove;
            PreviewMouseUp += picker.ListBoxItemMouseUp;

            Focusable = false;

            Template = (ControlTemplate)picker.FindResource("SmallStaticTemplateTemplate");
        }

        /// <summary>
        /// Chains to the plain constructor, so drag handlers are wired here too. The tooltip is
        /// refreshed after inMainSet is set because the name-length limit depends on it. Only
        /// main-set copies get the enter and leave handlers that drive the sublists.
        /// </summary>
        public TemplateWrapper(TemplateWrapper src, bool inMainSet)
            : this(src.DocumentTemplate, src.picker)
        {
            this.inMainSet = inMainSet;
            UpdateTooltip();

            if (inMainSet)
            {
                MouseLeave += src.picker.NodeMouseExit;
                MouseEnter += picker.MainTemplateEntered;
                Template = (ControlTemplate)picker.FindResource("TemplateTemplate");
            }
            else
            {
                Template = (ControlTemplate)picker.FindResource("SmallStaticTemplateTemplate");
            }
        }

        #endregion

        /// <summary>
        /// A disabled wrapper shows no tooltip. With quick help on, the guidance text is shown, and
        /// the template name is appended on a new line when it exceeds 9 characters in the main
        /// stack or 12 elsewhere. With quick help off, only an over-long name is shown. A
        /// 16-character name in the main stack therefore gets the message plus the name, while a
        /// 7-character one gets the message alone.
        /// </summary>
        public void UpdateTooltip()
        {
            if (!IsEnabled)
                ToolTip = null;

            else if (picker.ParentWindow.Settings.ShowQuickHelp)
            {
                if (inMainSet)
                {
                    if (DocumentTemplate.TemplateName.Length > 9)
                        ToolTip = TooltipMessage + "\n" + DocumentTemplate.TemplateName;
                    else
                        ToolTip = TooltipMessage;
                }
                else
                {
                    if (DocumentTemplate.TemplateName.Length > 12)
                        ToolTip = TooltipMessage + "\n" + DocumentTemplate.TemplateName;
                    else
                        ToolTip = TooltipMessage;
                }
            }
            else
            {
                if (inMainSet)
                {
                    if (DocumentTemplate.TemplateName.Length > 9)
                        ToolTip = DocumentTemplate.TemplateName;
                    else
                        ToolTip = null;
                }
                else
                {
                    if (DocumentTemplate.TemplateName.Length > 12)
                        ToolTip = DocumentTemplate.TemplateName;
                    else
                        ToolTip = null;
                }
            }
        }

        /// <summary>
        /// Orders wrappers by DocumentOrder. Both arguments must be TemplateWrappers, or the casts
        /// throw.
        /// </summary>
        public static int CompareOrder(object template1, object template2)
        {
            return ((TemplateWrapper)template1).DocumentTemplate.DocumentOrder.CompareTo(((TemplateWrapper)template2).DocumentTemplate.DocumentOrder);
        }
    }

    /// <summary>
    /// Used for testing Animations
    /// </summary>
    public class TestElement : FrameworkElement
    {
        /// <summary>
        /// Creates a Button with fixed text content and registers it with AddVisualChild.
        /// </summary>
        public TestElement()
        {
            Button b = new Button();
            b.Content = "al;kdjfla;ksdjf";
            AddVisualChild(b);
        }
    }
}
