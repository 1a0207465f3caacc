using System.Windows.Media;
using System;
using System.Collections.Generic;
using System.Linq;
using TreehouseModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media.TextFormatting;
using System.Windows.Input;

namespace TreehouseLibrary
{
    /// <summary>
    /// Represents a ParentSubTree with children on the VisualTree that is being displayed in a VisualTreeViewer
    /// </summary>
    public class ParentSubTree : VisualSubTree
    {
        #region Private data members

        private VisualTreeNode root = null; // Always exists/is non-empty.
        private ParentSubTree parent = null; // Null if and only if it is the root of a visual tree.
        private VisualTree topTree = null; // `this' belongs to the visual tree `topTree'
        private List<ComponentTree> subTrees = new List<ComponentTree>();
        private Dictionary<DocumentTypeEnum, VisualLeafGroup> leafGroups = new Dictionary<DocumentTypeEnum, VisualLeafGroup>();
        private Button expandButton = new Button(); // A button that is displayed when there are child nodes
        private List<OffsetWidth> levelOffsetWidths = null; // The horizontal offset and size of each descendent at each level
        private bool collapsed = false; // If true, we hide/dont display subTrees

        // Space Saving Arrangement Members
        private bool allSuppressed = false; // A value to indicate whether all the intances of the corresponding component are suppressed. If true we should hide the componnent in the displayed tree at parent level
        private bool wasExpandedBeforeSuppression = true;

        #endregion

        #region Public properties


        protected Configuration configThatWillOpenConfigWindow;
        public CppInterface ClientInterface { get; set; }

        public override ParentSubTree ParentTree
        {
            get { return parent; }
        }

        public override VisualTree TopTree
        {
            get { return topTree; }
        }

        public List<ComponentTree> SubTrees
        {
            get { return subTrees; }
        }

        public VisualTreeNode VisualNode
        {
            get { return root; }
        }

        public bool UseLeafGroups
        {
            get
            {
                return TopTree?.ParentView?.Settings?.UseLeafGroups == true;
            }
        }
        public override List<OffsetWidth> LevelOffsetWidths
        {
            get { return levelOffsetWidths; }
        }

        public override bool Collapsed
        {
            get { return collapsed; }
            set
            {
                // Children are shown or hidden only on a real change. The button template and
                // tooltip are refreshed on every set so that a change in the quick-help setting is
                // picked up.
                if (value != collapsed)
                {
                    collapsed = value;

                    if (subTrees.Count > 0)
                    {
                        ShowHideChildren(!collapsed);
                    }
                }

                if (collapsed)
                {
                    expandButton.Template = (ControlTemplate)Application.Current.FindResource("ExpandButtonTemplate");
                    if (ClientInterface.VisualTreeViewer.Settings.ShowQuickHelp == true)
                    {
                        expandButton.ToolTip = Application.Current.FindResource("Shift+Click to expand all descendant components.").ToString();
                    }
                    else
                    {
                        expandButton.ToolTip = null;
                    }
                }
                else
                {
                    expandButton.Template = (ControlTemplate)Application.Current.FindResource("CollapseButtonTemplate");
                    if (ClientInterface.VisualTreeViewer.Settings.ShowQuickHelp == true)
                    {
                        expandButton.ToolTip = Application.Current.FindResource("Shift+Click to collapse all descendant components.").ToString();
                    }
                    else
                    {
                        expandButton.ToolTip = null;
                    }
                }
            }
        }


        #endregion

        #region Constructors

        /// <summary>
        /// Contructor - Handles the construction of a ParentSubTree given a ComponentConfiguration that we want to display
        /// </summary>
        /// <param name="componentConfig">The ComponentConfiguration that we want to display this VisualSubTree from</param>
        /// <param name="topTree"></param>
        public ParentSubTree(Configuration componentConfig, ChildComponent component, ParentSubTree parent, VisualTree topTree, bool isTempCopy, CppInterface clientInterface)
        {
            this.topTree = topTree;
            this.parent = parent;
            this.ClientInterface = clientInterface;

            root = new VisualTreeNode(componentConfig, component, this);

            AddVisualChild(root);

            // Temporary copies register no event handlers and build no children, so CopySubTree
            // fills in their children itself and SetDisconnected has nothing to detach for them.
            if (!isTempCopy)
            {
                TopTree.NodesToFit.Add(root);
                componentConfig.ChildAdded += componentConfig_ChildAdded;
                componentConfig.ChildRemoved += componentConfig_ChildRemoved;

                // Set up event handlers - for space saving arrangements
                if (component != null)
                {
                    // A component counts as all suppressed when every instance is suppressed. A
                    // component with zero instances and zero suppressed also counts.
                    allSuppressed = component.TotalInstanceCount == component.SuppressedCount;
                    component.SuppressedCountChanged += component_SuppressedCountChanged;
                }
            }

            // Check if the visual node should be supressed based on the info from the corresponding component
            if (allSuppressed && !clientInterface.VisualTreeViewer.Settings.DisplaySuppressedDocs)
            {
                root.Visibility = Visibility.Collapsed;
            }

            expandButton.Visibility = Visibility.Collapsed;
            expandButton.Focusable = false;
            expandButton.Template = (ControlTemplate)Application.Current.FindResource("CollapseButtonTemplateImage");
            expandButton.Click += ExpandClick;
            AddVisualChild(expandButton);

            if (!isTempCopy)
            {
                // Construct representations of children
                foreach (var c in componentConfig.ChildComponents())
                {
                    VisualSubTree firstInstanceRepresentation = null;
                    AddRepresentationOfComponent(c.Configuration, c, ref firstInstanceRepresentation, false);
                }
            }

        }

        /// <summary>
        /// The expanded state is remembered when a branch becomes fully suppressed and is restored
        /// when it stops being fully suppressed. A branch the user had already collapsed stays
        /// collapsed.
        /// </summary>
        private void component_SuppressedCountChanged(object sender, ComponentSuppressedCountChangeEventArgs e)
        {
            if (VisualNode.CorrespondingChildComponent == null)
            {
                return;
            }
            else if (VisualNode.CorrespondingChildComponent.SuppressedCount == VisualNode.CorrespondingChildComponent.TotalInstanceCount && !allSuppressed)
            {
                this.allSuppressed = true;
                expandButton.Visibility = Visibility.Collapsed;

                if (!Collapsed)
                {
                    wasExpandedBeforeSuppression = true;
                    Collapsed = true;
                }
                else
                {
                    wasExpandedBeforeSuppression = false;
                }

                InvalidateBranch();
            }
            else if (VisualNode.CorrespondingChildComponent.SuppressedCount != VisualNode.CorrespondingChildComponent.TotalInstanceCount && allSuppressed)
            {
                this.allSuppressed = false;

                // The expand button comes back only when there are children to expand.
                if (subTrees.Count > 0)
                {
                    expandButton.Visibility = Visibility.Visible;
                }

                if (wasExpandedBeforeSuppression)
                {
                    this.Collapsed = false;
                }

                InvalidateBranch();
            }
        }

        private void componentConfig_ChildAdded(object sender, ChildComponentAddedEventArgs e)
        {
            // First, we need to give the parent tree focus...
            TopTree.ParentView.SetFocusNode(VisualNode);

            VisualSubTree firstInstanceRepresentation = null;
            AddRepresentationOfComponent(e.ChildAdded.Configuration, e.ChildAdded, ref firstInstanceRepresentation, false);
        }

        private void componentConfig_ChildRemoved(object sender, ChildComponentRemovedEventArgs e)
        {
            // First, we need to give the parent tree focus...
            TopTree.ParentView.SetFocusNode(VisualNode);
            RemoveRepresentationOfComponent(e.ChildRemoved.Configuration);
        }

        private ComponentTree GetComponentSubtree(Configuration componentConfig)
        {
            foreach (var subtree in SubTrees)
            {
                if (object.ReferenceEquals(subtree.componentConfig, componentConfig))
                {
                    return subtree;
                }
            }

            return null;
        }
        #endregion

        #region General Methods
        public override Point GetLayoutPoint(LayoutLocation loc)
        {
            Point originPoint = new Point(Location.X, Location.Y);

            int maxLevelsAbove = -1; // -1 for infinite levels traversal
            // Tranverse all levels up to the root.
            ParentSubTree tree = this.parent;
            // Location is relative to the parent, so every ancestor's Location is added up to the
            // tree root to get an absolute point. A negative maxLevelsAbove means there is no
            // limit on the number of levels.
            for (int level = 0; tree != null && (level < maxLevelsAbove || maxLevelsAbove < 0); tree = tree.ParentTree, level++)
            {
                originPoint.X += tree.Location.X;
                originPoint.Y += tree.Location.Y;
            }

            switch (loc)
            {
                case VisualSubTree.LayoutLocation.CENTER:
                    originPoint.Offset(DesiredSize.Width / 2, DesiredSize.Height / 2);
                    return originPoint;
                case VisualSubTree.LayoutLocation.TOP_CENTER:
                    originPoint.Offset(DesiredSize.Width / 2, 0);
                    return originPoint;
                case VisualSubTree.LayoutLocation.BOTTOM_CENTER:
                    originPoint.Offset(DesiredSize.Width / 2, DesiredSize.Height);
                    return originPoint;
                case VisualSubTree.LayoutLocation.BOTTOM_LEFT:
                    originPoint.Offset(0, DesiredSize.Height);
                    return originPoint;
                case VisualSubTree.LayoutLocation.TOP_LEFT:
                    return originPoint;
                default:
                    throw new Exception(Application.Current.FindResource("Layout point not supported.").ToString());
            }
        }

        // Convenience method to check if we should put this subtree in a leaf group instead of treating it as a full subtree
        private bool UseLeafGroupForComponent(Configuration componentConfig)
        {
            // If it is the root of a visual tree, it can't go into a leaf group
            // If it is a drawing we only want to use a group if the settings say to
            if (UseLeafGroups == false || componentConfig.Document.DocumentTypeEnum == DocumentTypeEnum.Drawing)
            {
                return false;
            }
            return componentConfig.ChildDocuments.Count == 0 || (componentConfig.ChildDocuments.Count - componentConfig.Drawings.Count == 0 && ClientInterface.VisualTreeViewer.Settings.UseDrawingDrawers);
        }

        // Convenience method to check whether or not this tree should be moved to a leaf group
        private bool ShouldBeMovedIntoGroup
        {
            get
            {
                Configuration config = VisualNode.Configuration;
                if (parent == null || UseLeafGroups == false || config.Document.DocumentTypeEnum == DocumentTypeEnum.Drawing)
                {
                    return false;
                }
                return config.ChildDocuments.Count == 0 || (config.ChildDocuments.Count - config.Drawings.Count == 0 && ClientInterface.VisualTreeViewer.Settings.UseDrawingDrawers);
            }
        }
        private void InsertNewNodeTree(ComponentTree tree)
        {
            int i = 0;
            bool documentTypeMatched = false;
            foreach (var subtree in subTrees)
            {
                // SubTrees stays sorted by Order. Within the same Order, configurations of one
                // document sit together, ordered by ConfigurationOrder, and a new configuration
                // goes after the last of its document's run. A tree with no match in the run is
                // placed after all entries of equal Order.
                if (tree.Order < subtree.Order)
                {
                    break;
                }
                else if (tree.Order == subtree.Order)
                {
                    if (object.ReferenceEquals(tree.componentConfig.Document, subtree.componentConfig.Document))
                    {
                        if (tree.componentConfig.ConfigurationOrder < subtree.componentConfig.ConfigurationOrder)
                        {
                            break;
                        }
                        else
                        {
                            documentTypeMatched = true;
                        }
                    }
                    else
                    {
                        if (documentTypeMatched)
                        {
                            break;
                        }
                    }
                }
                i++;
            }
            subTrees.Insert(i, tree);
        }

        // Takes in the componentConfig and node ID we might add and returns false if we don't need to add anything (in the case that we are displaying attribute nodes on their owner elements there is no new subtree to add)
        public override bool AddRepresentationOfComponent(Configuration componentConfig, ChildComponent component, ref VisualSubTree subTreeOut, bool addCollapsed)
        {
            if (componentConfig == null)
            {
                return false;
            }

            // This test is redundant in every node but the localLevelRoot.
            if (componentConfig.Document.IsDrawing && ClientInterface.VisualTreeViewer.Settings.UseDrawingDrawers)
            {
                subTreeOut = null; // Signal to the caller that we are not representing a new component, only an instance.
                VisualNode.AddDrawingRepresentation(componentConfig, component);
                return true;
            }

            // The first child decides whether this branch starts collapsed. Later children keep
            // the current state.
            if (SubTrees.Count == 0)
            {
                Collapsed = addCollapsed;
            }
            if (UseLeafGroupForComponent(componentConfig))
            {
                VisualLeafGroup group = null;
                if (!leafGroups.TryGetValue(componentConfig.Document.DocumentTypeEnum, out group))
                {
                    // Only one leaf group ever exists. Leaves of any document type go into the
                    // first group that was created, which stays keyed under that group's document
                    // type.
                    if (leafGroups.Count >= 1)
                    {
                        // All document types are stored in the same leaf group.
                        var enumerator = leafGroups.GetEnumerator();
                        enumerator.MoveNext();
                        group = enumerator.Current.Value;
                    }
                    else
                    {
                        group = new VisualLeafGroup(this, componentConfig.Document.DocumentTypeEnum, ClientInterface);
                        InsertNewNodeTree(new ComponentTree(null, group, true, componentConfig.Document.DocumentTypeEnum));
                        leafGroups[componentConfig.Document.DocumentTypeEnum] = group; // This is the single group ALL leaves will go into.
                        if (!Collapsed)
                        {
                            AddVisualChild(group);
                        }
                    }
                }

                subTreeOut = group;
                expandButton.Visibility = Visibility.Visible;
                // The config window is opened only for the configuration that was requested before
                // it arrived. The request is cleared either way so that it applies at most once.
                group.AddLeafRepresentationOfComponent(componentConfig, component, addCollapsed, componentConfig == configThatWillOpenConfigWindow);
                configThatWillOpenConfigWindow = null;
                return true;
            }

            // When this configuration already has a subtree, it is returned and false signals that
            // no new subtree was added.
            ComponentTree componentSubtree = GetComponentSubtree(componentConfig);
            if (componentSubtree != null)
            {
                subTreeOut = componentSubtree.tree as ParentSubTree;
                return false;
            }

            // The child constructor builds its own descendants recursively and subscribes to their
            // events, because isTempCopy is false.
            ParentSubTree subTree = new ParentSubTree(componentConfig, component, this, topTree, false, ClientInterface);
            subTreeOut = subTree;

            InsertNewNodeTree(new ComponentTree(componentConfig, subTree, false, componentConfig.Document.DocumentTypeEnum));

            if (componentConfig == configThatWillOpenConfigWindow)
            {
                subTree.VisualNode.OpenConfigWindow();
            }
            configThatWillOpenConfigWindow = null;

            if (!Collapsed)
            {
                // Visual children are attached only while expanded. ShowHideChildren attaches the
                // rest on expand.
                AddVisualChild(subTree);
            }

            expandButton.Visibility = Visibility.Visible;
            InvalidateBranch();

            return true;
        }


        private bool AddNodeIntoGroup(Configuration componentConfig, ChildComponent component, ref VisualSubTree subTreeOut)
        {
            VisualLeafGroup group = null;
            DocumentNode dn = componentConfig.Document;
            if (!leafGroups.TryGetValue(dn.DocumentTypeEnum, out group))
            {
                group = new VisualLeafGroup(this, dn.DocumentTypeEnum, ClientInterface);
                InsertNewNodeTree(new ComponentTree(null, group, true, dn.DocumentTypeEnum));
                leafGroups[dn.DocumentTypeEnum] = group;
                if (!Collapsed)
                {
                    this.AddVisualChild(group);
                }
            }

            subTreeOut = group;
            expandButton.Visibility = Visibility.Visible;
            group.AddLeafRepresentationOfComponent(componentConfig, component, false, false);
            return true;
        }
        public void RemoveLeafGroup(DocumentTypeEnum groupType)
        {
            VisualLeafGroup group = null;
            if (!leafGroups.TryGetValue(groupType, out group))
            {
                return;
            }
            // Only an empty group may be removed. The group must also be the first group entry of
            // its type in SubTrees, otherwise this throws.
            if (group.LeafCount > 0)
            {
                throw new Exception(Application.Current.FindResource("Attempting to remove a non-empty group.").ToString());
            }
            leafGroups.Remove(groupType);
            if (!Collapsed)
            {
                this.RemoveVisualChild(group);
            }
            int i = 0;
            foreach (var subtree in SubTrees)
            {
                if (subtree.isGroup && subtree.treeType == groupType)
                {
                    if (object.ReferenceEquals(subtree.tree, group))
                    {
                        break;
                    }
                    else
                    {
                        throw new Exception(Application.Current.FindResource("Groups are out of sync.").ToString());
                    }
                }
                i++;
            }
            // If no matching entry is found, i equals Count and RemoveAt throws.
            SubTrees.RemoveAt(i);
            group.SetDisconnected();

            // A node left with no children becomes a leaf, so it moves itself into its parent's
            // leaf group when the settings allow it.
            if (subTrees.Count == 0)
            {
                if (ShouldBeMovedIntoGroup)
                {
                    MoveIntoGroup();
                }
                else
                {
                    expandButton.Visibility = Visibility.Collapsed;
                }
            }
        }

        // Deletes the SubTree that contains the representation of the componentConfig, as well as all its descendants.
        private void RemoveFormerNonLeafTree(Configuration componentConfig)
        {
            ComponentTree subtree = GetComponentSubtree(componentConfig);
            if (subtree == null)
            {
                return;
            }
            SubTrees.RemoveAt(SubTrees.IndexOf(subtree));
            subtree.tree.SetDisconnected();
            if (!Collapsed)
            {
                this.RemoveVisualChild(subtree.tree);
            }

            // Cleanup
            if (subTrees.Count == 0)
            {
                expandButton.Visibility = Visibility.Collapsed;
            }
        }
        // Deletes the SubTree that contains the representation of the componentConfig, as well as all its descendants.
        public void RemoveRepresentationOfComponent(Configuration componentConfig)
        {
            if (componentConfig.Document.IsDrawing && ClientInterface.VisualTreeViewer.Settings.UseDrawingDrawers)
            {
                VisualNode.RemoveDrawingRepresentation(componentConfig);
                return;
            }

            // The same test that placed a component in a leaf group is used here to find it again.
            // If the settings changed in between, the lookup may miss the component.
            if (UseLeafGroupForComponent(componentConfig))
            {
                VisualLeafGroup group = null;
                DocumentTypeEnum groupKey = componentConfig.Document.DocumentTypeEnum;
                if (!leafGroups.TryGetValue(groupKey, out group))
                {
                    if (leafGroups.Count < 1)
                    {
                        return;
                    }
                    groupKey = leafGroups.Keys.First();
                    group = leafGroups[groupKey];
                }
                group.RemoveLeafRepresentationOfComponent(componentConfig);
                if (group.LeafCount < 1)
                {
                    RemoveLeafGroup(groupKey);
                }
                return;
            }

            ComponentTree subtree = GetComponentSubtree(componentConfig);
            if (subtree == null)
            {
                return;
            }
            SubTrees.RemoveAt(SubTrees.IndexOf(subtree));
            subtree.tree.SetDisconnected();
            if (!Collapsed)
            {
                this.RemoveVisualChild(subtree.tree);
            }

            // Cleanup
            if (subTrees.Count == 0)
            {
                if (ShouldBeMovedIntoGroup)
                {
                    MoveIntoGroup();
                }
                else
                {
                    expandButton.Visibility = Visibility.Collapsed;
                }
            }
            InvalidateBranch();
        }


        // This function will invalidate measure/arrange/visuals on this node and its children
        // NOTE: Layout is calculated by the VisualTree - and it does this as soon as it can which may not be soon enough.
        //       When that is the case the tree won't change until the next layout call which comes either when the user
        //       explicitly causes a change or perhaps when a component drag is entered etc...
        //       It may be worthwhile to post a layout operation here, but it would need to be at a higher priority than idle tasks.
        public override void InvalidateSubTree()
        {
            this.InvalidateArrange();
            this.InvalidateMeasure();
            this.InvalidateVisual();
            foreach (var subTree in subTrees)
            {
                subTree.tree.InvalidateSubTree();
            }
        }

        public override void UpdateToolTips()
        {
            VisualNode.UpdateToolTip();
            foreach (var subTree in subTrees)
            {
                subTree.tree.UpdateToolTips();
            }
        }
        public void ShowHideChildren(bool show)
        {
            if (show == true)
            {
                foreach (UIElement ue in sideControls)
                {
                    ue.Visibility = Visibility.Visible;
                }

                foreach (var subtree in subTrees)
                {
                    // The IsDescendantOf checks keep children from being added to or removed from
                    // the visual tree twice.
                    if (!subtree.tree.IsDescendantOf(this))
                    {
                        AddVisualChild(subtree.tree);
                    }
                    subtree.tree.SetExpandedAtParent();
                    subtree.tree.Visibility = Visibility.Visible;
                }
            }
            else
            {
                foreach (UIElement ue in sideControls)
                {
                    ue.Visibility = Visibility.Collapsed;
                }
                foreach (var subtree in subTrees)
                {
                    if (subtree.tree.IsDescendantOf(this))
                    {
                        RemoveVisualChild(subtree.tree);
                    }
                    // Collapse is passed down so that hidden nodes are dropped from the selection,
                    // but it stops at branches that are already collapsed because their children
                    // are already hidden.
                    subtree.tree.SetCollapsedAtParent(); // Removes any selected nodes from the selection
                    subtree.tree.Visibility = Visibility.Collapsed;
                }
            }
        }

        void ExpandClick(object sender, RoutedEventArgs e)
        {
            bool isShiftKeyDown = (Keyboard.Modifiers & ModifierKeys.Shift) != 0;

            TopTree.ParentView.SetFocusNode(VisualNode);

            // Shift+Click expands or collapses every descendant, with the direction chosen by this
            // node's current state.
            if (isShiftKeyDown)
            {
                if (Collapsed)
                {
                    ExpandAll();
                }
                else
                {
                    CollapseAll();
                }
                InvalidateSubTree();
                return;
            }

            Collapsed = !Collapsed;
            InvalidateBranch();
        }

        /// <summary>
        /// Used to copy the tree if it's displayed in multiple locations
        /// </summary>
        /// <param name="keepInstanceCount">Used to determine if we should copy over the suppressed instance count infomation.  We would not copy this over if the component doesn't have multiple instances.</param>
        /// <returns></returns>
        public override VisualSubTree CopySubTree(bool keepInstanceCount, ParentSubTree parentCopy)
        {
            ParentSubTree newTree = null;
            if (keepInstanceCount)
            {
                newTree = new ParentSubTree(VisualNode.Configuration, VisualNode.CorrespondingChildComponent, parentCopy, topTree, true, ClientInterface);
            }
            else
            {
                newTree = new ParentSubTree(VisualNode.Configuration, null, parentCopy, topTree, true, ClientInterface);
            }

            // Only copy over the subTrees if we are not collapsed 
            if (!Collapsed)
            {
                foreach (var subTree in subTrees)
                {
                    var subTreeCopy = new ComponentTree(subTree.componentConfig, subTree.tree.CopySubTree(true, newTree), subTree.isGroup, subTree.treeType);
                    newTree.AddVisualChild(subTreeCopy.tree);
                    newTree.subTrees.Add(subTreeCopy);
                }
            }
            else
            {

                newTree.Collapsed = true;
            }

            return newTree;
        }


        public override Point TopConnectorPoint
        {
            get
            {
                return VisualNode.GetLayoutPoint(VisualTreeNode.LayoutLocation.TOP_CENTER, 1, true);
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var displayedSubtrees = SubTrees;
            if (!ClientInterface.VisualTreeViewer.Settings.DisplaySuppressedDocs)
            {
                displayedSubtrees = new List<ComponentTree>();
                foreach (var subtree in SubTrees)
                {
                    var parentSubtree = subtree.tree as ParentSubTree;
                    var leafGroup = subtree.tree as VisualLeafGroup;
                    if (parentSubtree != null && (parentSubtree.VisualNode.Visibility == Visibility.Visible))
                    {
                        displayedSubtrees.Add(subtree);
                    }
                    else if (leafGroup != null && leafGroup.ContainsNonSuppressedDocuments())
                    {
                        displayedSubtrees.Add(subtree); 
                    }
                        
                }
            }

            if (!collapsed)
            {
                Point myBottomPoint = VisualNode.GetLayoutPoint(VisualTreeNode.LayoutLocation.BOTTOM_CENTER, 0, true);
                if (displayedSubtrees.Count == 1)
                {
                    // The shared pen is frozen before use so that it can be drawn from a frozen,
                    // cross-thread-safe state.
                    if (!ConnectorPen.IsFrozen)
                        ConnectorPen.Freeze();

                    drawingContext.DrawLine(VisualSubTree.ConnectorPen, myBottomPoint, displayedSubtrees[0].tree.TopConnectorPoint);
                }
                else if (displayedSubtrees.Count > 0) // Draws the maze that connects parent to children.
                {
                    Point firstChild = displayedSubtrees[0].tree.TopConnectorPoint;
                    Point lastChild = displayedSubtrees[displayedSubtrees.Count - 1].tree.TopConnectorPoint;
                    // The horizontal bar sits 35% of the way from the children's tops up to the
                    // bottom of this node. Example: a node bottom at 100 and a child top at 200
                    // give a bar at y = 165.
                    double height = firstChild.Y * 0.65 + myBottomPoint.Y * 0.35;
                    drawingContext.DrawLine(VisualSubTree.ConnectorPen, myBottomPoint, new Point(myBottomPoint.X, height));
                    // The bar is extended by half a unit at each end so that it closes cleanly
                    // against the vertical drops at the first and last child.
                    drawingContext.DrawLine(VisualSubTree.ConnectorPen, new Point(firstChild.X - 0.5, height), new Point(lastChild.X + 0.5, height));

                    ComponentTree prevSubtree = null;
                    foreach (var subtree in displayedSubtrees)
                    {
                        Point top = subtree.tree.TopConnectorPoint;
                        drawingContext.DrawLine(VisualSubTree.ConnectorPen, top, new Point(top.X, height));
                        // Neighbouring configurations of the same document are joined by a second
                        // line 50 units below the top of their nodes. Leaf groups have no single
                        // document and are skipped.
                        if (prevSubtree != null && !prevSubtree.isGroup && !subtree.isGroup)
                        {
                            VisualTreeNode prevVisNode = (prevSubtree.tree as ParentSubTree).VisualNode;
                            VisualTreeNode curVisNode = (subtree.tree as ParentSubTree).VisualNode;
                            if (object.ReferenceEquals(prevVisNode.Configuration.Document, curVisNode.Configuration.Document))
                            {
                                Point prevRight = prevVisNode.GetLayoutPoint(VisualTreeNode.LayoutLocation.TOP_RIGHT, 1, false);
                                Point curLeft = curVisNode.GetLayoutPoint(VisualTreeNode.LayoutLocation.TOP_LEFT, 1, false);
                                prevRight.Y -= prevVisNode.NodeMargin.Top;
                                drawingContext.DrawLine(VisualSubTree.ConfigConnectorPen, new Point(prevRight.X, prevRight.Y + 50), new Point(curLeft.X, prevRight.Y + 50));
                            }
                        }
                        prevSubtree = subtree;
                    }
                }
            }
            // When every child is hidden as suppressed, the expand button is hidden as well, even
            // though SubTrees may not be empty.
            if (displayedSubtrees.Count == 0)
            {
                ShowExpandButton(false);
            }

            base.OnRender(drawingContext);
        }
        public override bool NodeIsAlreadyAChild(VisualTreeNode vtn)
        {
            // Leaves of every type may share the one group, so each group is asked.
            if (leafGroups.Values.Any(group => group.NodeIsAlreadyAChild(vtn)))
            {
                return true;
            }

            foreach (var subtree in subTrees)
            {
                ParentSubTree parentSubTree = subtree.tree as ParentSubTree;
                if (parentSubTree != null && object.ReferenceEquals(parentSubTree.VisualNode, vtn))
                {
                    return true;
                }
            }
            return false;
        }

        public override bool ExistingFileIsAlreadyAChild(string filename)
        {
            DocumentNode doc = DocumentNode.GetExistingDocument(filename);
            if (doc == null)
            {
                return false;
            }
            if (leafGroups.Values.Any(group => group.ExistingFileIsAlreadyAChild(filename)))
            {
                return true;
            }
            foreach (var subtree in subTrees)
            {
                if (subtree.componentConfig != null && object.ReferenceEquals(subtree.componentConfig.Document, doc))
                {
                    return true;
                }
            }
            return false;
        }


        // Another `child'-related method that simplifies the logic of the numerous `child'-related methods in this file.
        public override void AddSideControl(UIElement ue)
        {
            sideControls.Add(ue);
            if (!Collapsed)
            {
                ue.Visibility = Visibility.Visible;
            }
            else
            {
                ue.Visibility = Visibility.Collapsed;
            }
        }

        // The wildly different return values that are necessary if the subTree is collapsed seems to bar us from using the 'null' technique to indicate failure.
        protected override int VisualChildrenCount
        {
            get
            {
                // This count must agree with GetVisualChild. Index 0 is always the root and index
                // 1 the expand button, and the subtrees follow only while expanded, because
                // ShowHideChildren removes them from the visual tree on collapse.
                if (Collapsed)
                {
                    return 2; // Only draws the root and the expand button.
                }
                else
                {
                    return subTrees.Count + 2;
                }
            }
        }


        protected override Visual GetVisualChild(int index)
        {
            if (index == 0)
            {
                return root;
            }
            else if (1 == index)
            {
                return expandButton;
            }
            else if (index - 2 < subTrees.Count)
            {
                return subTrees[index - 2].tree;
            }
            else
            {
                return null;
            }
        }



        // Determines the size of this visual subtree based on the available size
        // For space saving nodes we determine the size based on the largest subtree that will fit into the available space
        protected override Size MeasureOverride(Size availableSize)
        {
            // Every child is measured with unlimited space. The real size comes from
            // ArrangeSpaceSaving, which does the layout without placing anything.
            Size infSize = new Size(double.PositiveInfinity, double.PositiveInfinity);
            root.Measure(infSize);

            // Calculate the instance height - used to modify the appropriate amount of space between nodes
            if (SingleInstanceHeight < 0)
            {
                SingleInstanceHeight = (root.DesiredSize.Height - root.NodeMargin.Top);  //For multiple instances
            }

            expandButton.Measure(infSize);
            foreach (var subtree in subTrees)
            {
                subtree.tree.Measure(infSize);
            }

            return ArrangeSpaceSaving(false);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            Size arrangePerformedSize = ArrangeSpaceSaving(true);
            SubTreeArranged?.Invoke(this, EventArgs.Empty);
            return arrangePerformedSize;
        }

        public event EventHandler SubTreeArranged;

        public override OffsetWidth HorizontalBounds
        {
            get
            {
                // Before the first measure there are no levels, and the bounds are reported as
                // zero.
                if (levelOffsetWidths == null || levelOffsetWidths.Count < 1)
                {
                    return new OffsetWidth(0,0);
                }

                // Find the max and min offsets
                double offset = double.PositiveInfinity, rightSideOffset = double.NegativeInfinity;
                foreach (var owl in levelOffsetWidths)
                {
                    if (owl.Offset < offset)
                    {
                        offset = owl.Offset;
                    }
                    if (owl.Offset + owl.Width > rightSideOffset)
                    {
                        rightSideOffset = owl.Offset + owl.Width;
                    }
                }
                return new OffsetWidth(offset, rightSideOffset - offset);
            }
        }

        // Handles the space sacing arrangemnet of the visual tree
        // if the arrange parameter is true this function will actually arrange - otherwise it will just adjust sizes
        // Return the size that the visual subree will occupy
        private Size ArrangeSpaceSaving(bool arrange)
        {
            // This filter must pick the same children that OnRender and PopulateNavigatorRep draw,
            // or the connector lines and thumbnail will not match the arranged positions.
            var displayedSubtrees = SubTrees;
            if (!ClientInterface.VisualTreeViewer.Settings.DisplaySuppressedDocs)
            {
                displayedSubtrees = new List<ComponentTree>();
                foreach (var subtree in SubTrees)
                {
                    var parentSubtree = subtree.tree as ParentSubTree;
                    var leafGroup = subtree.tree as VisualLeafGroup;
                    if (parentSubtree != null && (parentSubtree.VisualNode.Visibility == Visibility.Visible))
                    {
                        displayedSubtrees.Add(subtree);
                    }
                    else if (leafGroup != null && leafGroup.ContainsNonSuppressedDocuments())
                    {
                        displayedSubtrees.Add(subtree); ;
                    }

                }
            }

            Rect arrangeRect = new Rect();
            Size result = new Size(0, 0);

            double spacing = LevelSpacing; //How much space there is between each node

            double totalSubTreeWidth = 0; // How much space all the subTree occupy
            levelOffsetWidths = new List<OffsetWidth>(); // Will store the offsets from the center of each respective descendent
            double childXSum = 0; // Used to calculate were to lie the root node.
            List<Rect> arrangeRects = new List<Rect>(); // Store our arrange rectagnles so we can recenter them

            // Arrange the Children only if we are not collapsed. 
            for (int i = 0; i < displayedSubtrees.Count && !collapsed; i++)
            {
                VisualSubTree subtree = displayedSubtrees[i].tree;
                List<OffsetWidth> currentChildOffsetWidths = subtree.LevelOffsetWidths;

                arrangeRect.Width = subtree.DesiredSize.Width;
                arrangeRect.Height = subtree.DesiredSize.Height;

                // Store offset widths and determine where to position the subtree
                // Also, continue accumulating total width.
                if (i == 0)
                {
                    // Since there's nothing before, we don't need to translate anything.
                    // Store these into levelOffsetWidths first, before we check it next time.
                    for (int j = 0; j < currentChildOffsetWidths.Count; j++)
                    {
                        // Every child except the last widens each of its levels by 15, and levels
                        // below the first by 30, so that neighbouring branches keep a gap at every
                        // depth.
                        int padding = i < displayedSubtrees.Count - 1 ? 15 : 0; //ESTIMATE: children can get close if each ancestor adds a potion of the margin/padding. A different model is needed here.
                        if (j > 0)
                        {
                            padding += i < displayedSubtrees.Count - 1 ? 15 : 0;
                        }
                        var thisWidth = currentChildOffsetWidths[j].Width + padding;
                        totalSubTreeWidth = Math.Max(totalSubTreeWidth, thisWidth);
                        levelOffsetWidths.Add(new OffsetWidth(currentChildOffsetWidths[j].Offset, thisWidth));
                    }
                    // Note: the first child's left edge will always be the left edge, no matter what.
                    // But we don't resolve totalSubTreeWidth here because we will shift everything down
                    // once we realize that `this' node is too wide.

                    arrangeRect.X = 0;
                    arrangeRect.Y = root.DesiredSize.Height + spacing;
                    if (arrange)
                    {
                        subtree.Arrange(arrangeRect);
                        subtree.Location = arrangeRect.TopLeft;
                        arrangeRects.Add(new Rect(arrangeRect.TopLeft, arrangeRect.Size));
                    }
                }
                else
                {
                    // Determine how much subTree i must be translated by.

                    // We need to calculate the cap for the translation so that the left nodes don't get translated to the right.
                    double translation = double.NegativeInfinity;
                    double rightSubTreeBorder = double.NegativeInfinity; // Used to determine where the right next child needs to begin

                    // First, find how far off the right edge of `this' level is.
                    foreach (var owl in levelOffsetWidths)
                    {
                        double levelRightBorder = owl.Offset + owl.Width;
                        if (levelRightBorder > rightSubTreeBorder)
                        {
                            rightSubTreeBorder = levelRightBorder;
                        }
                    }

                    for (int j = 0; j < currentChildOffsetWidths.Count; j++)
                    {
                        // The translation is the largest amount that pushes every level of this
                        // child past the right border reached so far. Example: a right border of
                        // 200 and child level offsets of 0 and -30 give caps of 200 and 230, so
                        // the child is placed at 230.
                        double childCap = rightSubTreeBorder - currentChildOffsetWidths[j].Offset;
                        if (childCap > translation)
                        {
                            translation = childCap;
                        }
                    }

                    arrangeRect.X = translation;
                    arrangeRect.Y = root.DesiredSize.Height + spacing;
                    if (arrange)
                    {
                        subtree.Arrange(arrangeRect);
                        subtree.Location = arrangeRect.TopLeft;
                        arrangeRects.Add(new Rect(arrangeRect.TopLeft, arrangeRect.Size));
                    }

                    // Set the level offset-width markers for the overall tree then:
                    // Potential for optimization: maybe record rightSubTreeBorder periodically.
                    for (int j = 0; j < currentChildOffsetWidths.Count; j++)
                    {
                        int padding = i < displayedSubtrees.Count - 1 ? 15 : 0; // ESTIMATE: children can get close if each ancestor adds a potion of the margin/padding. A different model is needed here.
                        if (j > 0)
                        {
                            padding += i < displayedSubtrees.Count - 1 ? 15 : 0;
                        }
                        double rightEdge = translation + currentChildOffsetWidths[j].Offset + currentChildOffsetWidths[j].Width + padding;
                        if (j < levelOffsetWidths.Count)
                        {
                            OffsetWidth owl = levelOffsetWidths[j];
                            owl.Width = rightEdge - owl.Offset;
                            levelOffsetWidths[j] = owl;
                        }
                        else
                        {
                            levelOffsetWidths.Add(new OffsetWidth(translation + currentChildOffsetWidths[j].Offset, currentChildOffsetWidths[j].Width + padding));
                        }
                        // The total width is tracked as the furthest right edge on any level, so
                        // the recentering below can compare it with the root width.
                        totalSubTreeWidth = Math.Max(totalSubTreeWidth, Math.Max(levelOffsetWidths[j].Offset + levelOffsetWidths[j].Width, levelOffsetWidths[j].Width));
                    }

                }
                // Cumulate the left edge of the subTree, the left edge of the first child, and half its width.
                // We use this to determine where to put the root, which hangs above the local root instance.
                childXSum += (arrangeRect.X + currentChildOffsetWidths[0].Offset + currentChildOffsetWidths[0].Width / 2.0) / displayedSubtrees.Count;

                result.Height = Math.Max(result.Height, arrangeRect.Bottom);
            }

            // Here we recenter / translate to keep all the subtrees (and the default node) oriented in the center
            if (root.DesiredSize.Width > totalSubTreeWidth && totalSubTreeWidth != 0 && !collapsed)
            {
                var parentAdjust = (root.DesiredSize.Width - totalSubTreeWidth) / 2.0;
                for (int i = 0; i < levelOffsetWidths.Count; i++)
                {
                    OffsetWidth owl = levelOffsetWidths[i];
                    owl.Offset += parentAdjust;
                    levelOffsetWidths[i] = owl;
                }

                if (arrange)
                {
                    for (int i = 0; i < arrangeRects.Count; i++)
                    {
                        Rect r = arrangeRects[i];
                        r.Offset(parentAdjust, 0);
                        // arrangeRects was filled in the same order as displayedSubtrees, so index
                        // i refers to the same child in both lists.
                        displayedSubtrees[i].tree.Arrange(r);
                        displayedSubtrees[i].tree.Location = r.TopLeft;
                    }

                }
            }

            // Finish - initialize our miscellaneous geometric interface items.
            result.Width = Math.Max(root.DesiredSize.Width, totalSubTreeWidth);
            result.Height = Math.Max(root.DesiredSize.Height, result.Height); // The tallest child.

            // The root sits centred over the mean of the children's first-level centres, but never
            // left of x = 0. Example: with children centred at 60 and 180 and a root width of 100,
            // childXSum is 120 and X is 120 - 50 = 70; with a root width of 300, X is clamped to
            // 0.
            arrangeRect.X = Math.Max(childXSum, root.DesiredSize.Width / 2.0) - root.DesiredSize.Width / 2.0;
            arrangeRect.Y = 0;
            arrangeRect.Width = root.DesiredSize.Width;
            arrangeRect.Height = root.DesiredSize.Height;

            // Level 0 is always the root itself, so a parent reads this subtree's root as the
            // first entry and its children's levels after it.
            levelOffsetWidths.Insert(0, new OffsetWidth(arrangeRect.X, arrangeRect.Width));

            if (arrange)
            {
                root.Arrange(arrangeRect);
                root.Location = arrangeRect.TopLeft;
            }

            // The expand button is centred just below the root node, and the height is raised so
            // that it still fits when there are no children.
            arrangeRect.Y = arrangeRect.Height;
            arrangeRect.X += (arrangeRect.Width / 2.0 - expandButton.DesiredSize.Width / 2.0);
            arrangeRect.Height = expandButton.DesiredSize.Height;
            arrangeRect.Width = expandButton.DesiredSize.Width;
            if (arrange)
            {
                expandButton.Arrange(arrangeRect);
            }

            result.Height = Math.Max(result.Height, arrangeRect.Y + arrangeRect.Height);


            return result;
        }

        #endregion

        #region Non-PC Methods (UI, etc...)


        public override void ExpandAll()
        {
            foreach (var subTree in SubTrees)
            {
                subTree.tree.ExpandAll();
            }
            Collapsed = false;
        }

        public override void CollapseAll()
        {
            foreach (var subTree in SubTrees)
            {
                subTree.tree.CollapseAll();
            }
            Collapsed = true;
        }
        public override void SetDisconnected()
        {
            foreach (var subtree in subTrees)
            {
                subtree.tree.SetDisconnected();
            }
            // Event handlers are detached here so that a removed branch no longer reacts to
            // changes in its configuration or component.
            if (root != null)
            {
                root.SetDisconnected();

                // Stops tracking the component config for events
                root.Configuration.ChildAdded -= componentConfig_ChildAdded;
                root.Configuration.ChildRemoved -= componentConfig_ChildRemoved;
                if (root.CorrespondingChildComponent != null)
                {
                    root.CorrespondingChildComponent.SuppressedCountChanged -= component_SuppressedCountChanged;
                }

            }
        }
        public override void SetCollapsedAtParent()
        {
            foreach (UIElement ue in sideControls)
            {
                ue.Visibility = Visibility.Collapsed;
            }
            if (root.Selected)
            {
                topTree.ParentView.RemoveNodeFromSelection(root);
                root.Selected = false;
            }
            // Ancestors that are already collapsed have hidden their children already, so the
            // recursion stops there.
            if (Collapsed)
            {
                // No need to inform children of their unrepresentation when recursive collapses don't actually hide children.
                return;
            }
            foreach (var subtree in subTrees)
            {
                subtree.tree.SetCollapsedAtParent();
            }
        }
        public override void SetExpandedAtParent()
        {
            foreach (UIElement ue in sideControls)
            {
                ue.Visibility = Visibility.Visible;
            }

            if (Collapsed)
            {
                // No need to inform children of their unrepresentation when recursive collapses don't actually hide children.
                return;
            }
            foreach (var subtree in subTrees)
            {
                subtree.tree.SetExpandedAtParent();
            }
        }
        private void MoveIntoGroup()
        {
            // This subtree is removed from its parent and disconnected first, and then re-added as
            // a leaf of the parent's group, so this instance must not be used after this call.
            ParentTree.RemoveFormerNonLeafTree(VisualNode.Configuration);
            VisualSubTree group = null;
            ParentTree.AddNodeIntoGroup(VisualNode.Configuration, VisualNode.CorrespondingChildComponent, ref group);
            if (object.ReferenceEquals(group, ParentTree))
            {
                throw new Exception(Application.Current.FindResource("Attempt to move tree into group failed.").ToString());
            }
        }


        #endregion

        #region Methods Related to the MiniBirdsEye Tool

        public override void PopulateNavigatorRep(GeometryGroup gg, Point offset, double zoom)
        {
            offset.X += Location.X;
            offset.Y += Location.Y;
            RectangleGeometry rg = new RectangleGeometry() { Rect = new Rect((offset.X + VisualNode.Location.X) * zoom, (offset.Y + VisualNode.Location.Y) * zoom, VisualNode.DesiredSize.Width * zoom, VisualNode.DesiredSize.Height * zoom) };
            rg.RadiusX = rg.RadiusY = 0;
            gg.Children.Add(rg);
            if (!Collapsed)
            {
                var displayedSubtrees = SubTrees;
                if (!ClientInterface.VisualTreeViewer.Settings.DisplaySuppressedDocs)
                {
                    displayedSubtrees = new List<ComponentTree>();
                    foreach (var subtree in SubTrees)
                    {
                        var parentSubtree = subtree.tree as ParentSubTree;
                        var leafGroup = subtree.tree as VisualLeafGroup;
                        if (parentSubtree != null && (parentSubtree.VisualNode.Visibility == Visibility.Visible))
                        {
                            displayedSubtrees.Add(subtree);
                        }
                        else if (leafGroup != null && leafGroup.ContainsNonSuppressedDocuments())
                        {
                            displayedSubtrees.Add(subtree); ;
                        }

                    }
                }
                foreach (ComponentTree subTree in displayedSubtrees)
                {
                    subTree.tree.PopulateNavigatorRep(gg, offset, zoom);
                }
            }
        }
        #endregion

        #region Methods to expedite debugging

        public override void InvalidateBranch()
        {
            this.InvalidateMeasure();
            this.InvalidateArrange();
            this.InvalidateVisual();
            // The invalidation climbs to the top tree root, which tells the VisualTree to run the
            // layout again.
            if (ParentTree != null)
            {
                ParentTree.InvalidateBranch();
            }
            else
            {
                TopTree.SetBranchInvalidated();
            }
        }

        #endregion

        #region Private Helper Methods

        public void OpenConfigWindowForComponentASAP(Configuration configAdded)
        {
            ComponentTree found = GetComponentSubtree(configAdded);

            if (found != null)
            {
                ParentSubTree addedTree = found.tree as ParentSubTree;
                if (addedTree != null)
                {
                    addedTree.VisualNode.OpenConfigWindow();
                    return;
                }
            }
            else
            {
                VisualLeafGroup group = null;
                if (leafGroups.TryGetValue(configAdded.Document.DocumentTypeEnum, out group))
                {
                    VisualTreeNode correspondingNode = group.GetVisualNodeForLeaf(configAdded);
                    if (correspondingNode != null)
                    {
                        correspondingNode.OpenConfigWindow();
                        return;
                    }
                }
            }
            // When the configuration is not represented yet, the request is stored and applied by
            // AddRepresentationOfComponent when it is added.
            configThatWillOpenConfigWindow = configAdded;
        }

        public void RemoveVisualChildFromTree(VisualSubTree vtn)
        {
            this.RemoveVisualChild(vtn);
        }

        public void AddVisualChildToTree(VisualSubTree vtn)
        {
            this.AddVisualChild(vtn);
        }

        /// <summary>
        /// shows or hides the expand button. This is used when the suppressedCount is changed
        /// </summary>
        /// <param name="bShow">if it is true, showns the button.</param>
        public void ShowExpandButton(bool bShow)
        {
            if (bShow)
            {
                expandButton.Visibility = Visibility.Visible;
            }
            else
            {
                expandButton.Visibility = Visibility.Collapsed;
            }
        }

        public static System.Action EmptyDelegate = delegate () { };

        #endregion
    }
}
