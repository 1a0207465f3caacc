/*
 * Shows the sibling leaf documents of one document type under a parent subtree as one WPF element,
 * in one of three forms: a single node; an expanded bordered grid of nodes joined by dashed
 * connector lines; or a collapsed summary node that shows counts. AddLeafRepresentationOfComponent
 * and RemoveLeafRepresentationOfComponent keep the full leaf list, the cut-list and attachment
 * sublists, and the summary node's counts in step, and they subscribe or unsubscribe each leaf
 * configuration's child events. VisualChildrenCount and GetVisualChild work out the child order
 * from the leaf count and the Collapsed flag, so every path that adds or removes visual children
 * must keep those two values in agreement. Layout runs MeasureOverride and then ArrangeOverride,
 * and both place leaves through ArrangePartGrid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using TreehouseModel;

namespace TreehouseLibrary
{
    /// <summary>
    /// Holds only leaf nodes. When a leaf's configuration gains a non-drawing child,
    /// AddRepresentationOfComponent moves that leaf out into the parent tree as a full subtree.
    /// </summary>
    public class VisualLeafGroup : VisualSubTree
    {
        public CppInterface ClientInterface { get; set; }

        /// <summary>
        /// Leaves of the same document stay next to each other, ordered by ConfigurationOrder,
        /// because InsertLeafIntoGroup is the only code that adds to this list.
        /// </summary>
        private List<VisualTreeNode> leaves = new List<VisualTreeNode>();
        /// <summary>
        /// Each entry here is also in leaves, and this list feeds only the summary node's
        /// attachment count.
        /// </summary>
        private List<VisualTreeNode> attachmentLeaves = new List<VisualTreeNode>();
        /// <summary>
        /// Each entry here is also in leaves, and this list feeds only the summary node's cut-list
        /// count.
        /// </summary>
        private List<VisualTreeNode> cutListItemLeaves = new List<VisualTreeNode>();
        private ParentSubTree parentTree;
        private Border border;
        private Button expandButton = new Button();
        /// <summary>
        /// Rebuilt on each measure pass, with one entry per layout level, and returned through
        /// LevelOffsetWidths.
        /// </summary>
        private List<OffsetWidth> levelOffsetWidths = new List<OffsetWidth>();
        private DocumentTypeEnum groupType;
        /// <summary>
        /// Backing field for Collapsed. Some paths write it directly so that they skip the visual
        /// swap that the setter performs.
        /// </summary>
        private bool leavesCollapsed;
        /// <summary>
        /// Set by the last ArrangePartGrid call. It counts only the leaves that passed the
        /// suppressed-document filter.
        /// </summary>
        private int rows;
        /// <summary>
        /// Takes the place of the leaves when a group of two or more is collapsed. Its expand link
        /// only expands the group, through MultiPartClicked.
        /// </summary>
        private MultiLeafNode multiNode;
        /// <summary>
        /// The setter swaps visual children only when the value really changes, but it refreshes
        /// the expand button template every time, even when the value is unchanged.
        /// </summary>
        public override bool Collapsed
        {
            get
            {
                return leavesCollapsed;
            }
            set
            {
                if (value != leavesCollapsed)
                {
                    leavesCollapsed = value;
                    ExpandCollapseParts(!leavesCollapsed);
                }
                ResetExpandCheckImage();
            }
        }
        public int Rows { get { return rows; } }
        public int LeafCount { get { return leaves.Count; } }
        public List<VisualTreeNode> Leaves { get { return leaves; } }
        private List<VisualTreeNode> AttachmentLeaves { get { return attachmentLeaves; } }
        private List<VisualTreeNode> CutListItemLeaves { get { return cutListItemLeaves; } }

        /// <summary>
        /// Holds the dashed connector lines. UpdateConnectorLines clears and rebuilds it on each
        /// arrange pass.
        /// </summary>
        private Canvas LineCanvas = new Canvas();
        /// <summary>
        /// Adds no visual children here. The border, button, canvas and summary node enter the
        /// visual tree only once a second leaf arrives.
        /// </summary>
        public VisualLeafGroup(ParentSubTree parent, DocumentTypeEnum groupType, CppInterface clientInterface)
        {
            ClientInterface = clientInterface;
            parentTree = parent;
            this.groupType = groupType;
            multiNode = new MultiLeafNode(groupType, ClientInterface);

            border = new Border();
            border.BorderBrush =
                new SolidColorBrush(
                    new System.Windows.Media.Color { A = 255, R = 131, G = 161, B = 195 });
            border.CornerRadius = new CornerRadius(0);
            border.BorderThickness = new Thickness(2);
            
            expandButton = new Button();
            expandButton.Click += expandButton_Click;
            expandButton.Focusable = false;
            // Clicking the summary node's expand link always expands the group; it never toggles.
            multiNode.ExpandLinkClick += MultiPartClicked;
        }

        /// <summary>
        /// While collapsed the button shows the expand template, and while expanded it shows the
        /// collapse template. Both templates are looked up by resource key.
        /// </summary>
        private void ResetExpandCheckImage()
        {
            if (expandButton == null) return;
            if (leavesCollapsed)
            {
                expandButton.Template = FindResource("ExpandButtonTemplate") as ControlTemplate;
            }
            else
            {
                expandButton.Template = FindResource("CollapseButtonTemplate") as ControlTemplate;
            }
        }

        /// <summary>
        /// Compares configurations by reference and returns null when no leaf matches, which
        /// includes a null config.
        /// </summary>
        public VisualTreeNode GetVisualNodeForLeaf(Configuration config)
        {
            foreach (VisualTreeNode child in leaves)
            {
                if (config == child.Configuration)
                {
                    return child;
                }
            }
            return null;
        }

        /// <summary>
        /// Runs when a leaf's configuration gets a new child. In drawing-drawer mode a drawing
        /// child is attached to the existing leaf node, and the leaf stays in the group. Otherwise
        /// the parent tree builds a full subtree for the leaf's configuration, every other existing
        /// child is re-added under that subtree, and the new child is added last with the caller's
        /// addCollapsed flag so that subTreeOut receives its subtree. The old leaf is then removed
        /// from this group.
        /// </summary>
        public override bool AddRepresentationOfComponent(Configuration componentConfig, ChildComponent component, ref VisualSubTree subTreeOut, bool addCollapsed)
        {
            //Is this the inter-leaf representation of our leaf??
            subTreeOut = null;
            Configuration parentConfig = component == null ? null : component.Parent;
            if (component.Document.IsDrawing && this.ClientInterface.VisualTreeViewer.Settings.UseDrawingDrawers)
            {
                VisualTreeNode parentVisNode = GetVisualNodeForLeaf(parentConfig);
                parentVisNode.AddDrawingRepresentation(componentConfig, component);
                return true;
            }
            // Looked up before the restructuring, because the parent tree needs the leaf's child
            // component to build its replacement.
            VisualTreeNode parentLeaf = GetVisualNodeForLeaf(parentConfig);
            TopTree.ParentView.SetFocusNode(parentTree.VisualNode);
            VisualSubTree addedLeaf = null;
            // addedLeaf becomes the new subtree for the leaf's configuration; every following step
            // adds into it.
            parentTree.AddRepresentationOfComponent(parentConfig, parentLeaf.CorrespondingChildComponent, ref addedLeaf, false);
            foreach (KeyValuePair<DocumentNode, Dictionary<string, ChildComponent>> pair in parentConfig.ChildDocuments)
            {
                VisualSubTree discard = null;
                foreach (KeyValuePair<string, ChildComponent> childPair in pair.Value)
                {
                    // Skips the new child here so that it is added only once, in the call below,
                    // where it uses the caller's flags.
                    if (childPair.Value.Configuration != componentConfig)
                    {
                        addedLeaf.AddRepresentationOfComponent(childPair.Value.Configuration, childPair.Value, ref discard, false);
                    }
                }
            }
            //Add representation at intra-leaf level.
            bool retVal = addedLeaf.AddRepresentationOfComponent(componentConfig, component, ref subTreeOut, addCollapsed);
            // The old leaf is removed only after its replacement subtree is filled. This removal
            // also unsubscribes its configuration's child events.
            RemoveLeafRepresentationOfComponent(parentConfig);
            if (leaves.Count == 0) //for now this can never happen, but may happen if we change how nesting works...
            {
                this.parentTree.RemoveLeafGroup(parentConfig.Document.DocumentTypeEnum);
            }
            return retVal;
        }

        /// <summary>
        /// Handles only drawings in drawing-drawer mode. Any other removed child has no
        /// representation in this group, so nothing happens for it.
        /// </summary>
        public void RemoveRepresentationOfComponent(Configuration nodeConfig, Configuration parentConfig)
        {
            if (nodeConfig.Document.IsDrawing && this.ClientInterface.VisualTreeViewer.Settings.UseDrawingDrawers)
            {
                VisualTreeNode parentVisNode = GetVisualNodeForLeaf(parentConfig);
                parentVisNode.RemoveDrawingRepresentation(nodeConfig);
            }
        }

        /// <summary>
        /// Inserts after the last leaf of the same document whose ConfigurationOrder is not greater
        /// than the new one's. Example with leaves [A1, A3, B1]: A2 stops at A3 (2 &lt; 3), giving
        /// index 1; A4 passes A1 and A3, then stops at B1 because a same-document leaf has been
        /// seen, giving index 2. A leaf of a new document is appended at the end.
        /// </summary>
        private void InsertLeafIntoGroup(VisualTreeNode leaf)
        {
            int i = 0;
            bool seenSameType = false;
            foreach (VisualTreeNode l in leaves)
            {
                if (l.Configuration.Document == leaf.Configuration.Document)
                {
                    if (leaf.Configuration.ConfigurationOrder < l.Configuration.ConfigurationOrder)
                    {
                        break;
                    }
                    seenSameType = true;
                }
                else if (seenSameType) break;
                i++;
            }
            leaves.Insert(i, leaf);
            // The type match ignores case. Sublist entries are appended, so the sublists keep
            // insertion order rather than leaf order.
            if (leaf.DocumentType.ToLower() == "weldmentcutlist")
            {
                cutListItemLeaves.Insert(cutListItemLeaves.Count, leaf);
            }
            else if (leaf.DocumentType.ToLower() == "attachment")
            {
                attachmentLeaves.Insert(attachmentLeaves.Count, leaf);
            }
        }

        /// <summary>
        /// Returns false and changes nothing when the configuration already has a leaf, so
        /// duplicates are rejected by configuration reference.
        /// </summary>
        public bool AddLeafRepresentationOfComponent(Configuration componentConfig, ChildComponent component, bool addCollapsed, bool openConfigWindow)
        {
            VisualTreeNode node = GetVisualNodeForLeaf(componentConfig);
            if (node != null)
                return false; //already there!
            // The first leaf takes addCollapsed as is. With one existing leaf, a mismatch always
            // resolves to expanded, set directly because a lone leaf is always shown. With two or
            // more leaves, the setter runs so that the visuals swap.
            if (leaves.Count == 0) leavesCollapsed = addCollapsed;
            else if (leavesCollapsed != addCollapsed)
            {
                if (leaves.Count == 1)
                    leavesCollapsed = false;
                else
                    Collapsed = addCollapsed;
            }

            node = new VisualTreeNode(componentConfig, component, this);
            // In drawing-drawer mode the configuration's drawing children become attachments on
            // the node instead of separate leaves.
            if (ClientInterface.VisualTreeViewer.Settings.UseDrawingDrawers)
            {
                foreach (ChildComponent docRep in componentConfig.ChildComponents())
                {
                    if (docRep.Document.IsDrawing)
                        node.AddDrawingRepresentation(docRep.Configuration, docRep);
                }
            }
            InsertLeafIntoGroup(node);

            TopTree.NodesToFit.Add(node);

            multiNode.DocumentCount = leaves.Count;
            multiNode.AttachmentCount = attachmentLeaves.Count;
            multiNode.CutListItemCount = cutListItemLeaves.Count;
            // A new leaf becomes a visual child only when the group is expanded or when it is the
            // only leaf. In a collapsed group it exists only as a count on the summary node.
            if (!Collapsed || leaves.Count == 1)
            {
                AddVisualChild(node);
                if(openConfigWindow)
                    node.OpenConfigWindow();
                this.InvalidateVisual();
            }
            // Going from one leaf to two adds the group chrome. If the group is collapsed, the
            // first leaf, which had been shown alone, is swapped out for the summary node; the
            // second leaf was never added above.
            if (leaves.Count == 2)
            {
                this.AddVisualChild(expandButton);
                if (!Collapsed)
                {
                    this.AddVisualChild(border);
                    this.AddVisualChild(LineCanvas);
                }
                else
                {
                    this.RemoveVisualChild(leaves[0]);
                    this.AddVisualChild(multiNode);
                }

                Panel.SetZIndex(expandButton, 99);
                ResetExpandCheckImage();
            }
            multiNode.DocumentCount = leaves.Count;
            multiNode.AttachmentCount = attachmentLeaves.Count;
            multiNode.CutListItemCount = cutListItemLeaves.Count;
            // These subscriptions are removed in RemoveLeafRepresentationOfComponent and in
            // SetDisconnected.
            componentConfig.ChildAdded += componentConfig_ChildAdded;
            componentConfig.ChildRemoved += componentConfig_ChildRemoved;
            this.InvalidateBranch();
            return true;
        }

        private void componentConfig_ChildRemoved(object sender, ChildComponentRemovedEventArgs e)
        {
            Configuration sendConfig = sender as Configuration;
            if (sender != null)
                RemoveRepresentationOfComponent(e.ChildRemoved.Configuration, sendConfig);
        }

        /// <summary>
        /// A new child of any leaf's configuration moves that leaf out into its own expanded
        /// subtree.
        /// </summary>
        private void componentConfig_ChildAdded(object sender, ChildComponentAddedEventArgs e)
        {
            VisualSubTree addedLeaf = null;
            AddRepresentationOfComponent(e.ChildAdded.Configuration, e.ChildAdded, ref addedLeaf, false);
        }

        /// <summary>
        /// Reverses the two-leaf setup. A collapsed group did not have the remaining leaf as a
        /// visual child, so it is added back and the flag is cleared to match the one-leaf case in
        /// VisualChildrenCount.
        /// </summary>
        private void ResetToOneNodeRep()
        {
            this.RemoveVisualChild(expandButton);
            if (!Collapsed)
            {
                this.RemoveVisualChild(border);
                this.RemoveVisualChild(LineCanvas);
            }
            else
            {
                this.RemoveVisualChild(multiNode);
                this.AddVisualChild(leaves[0]);
                leavesCollapsed = false;
            }
        }

        /// <summary>
        /// Does nothing when the configuration has no leaf in this group.
        /// </summary>
        public void RemoveLeafRepresentationOfComponent(Configuration componentConfig)
        {
            VisualTreeNode node = GetVisualNodeForLeaf(componentConfig);
            if (node != null)
            {
                leaves.Remove(node);
                if (node.DocumentType.ToLower() == "weldmentcutlist")
                {
                    cutListItemLeaves.Remove(node);
                }
                else if (node.DocumentType.ToLower() == "attachment")
                {
                    attachmentLeaves.Remove(node);
                }
                node.Configuration.ChildAdded -= componentConfig_ChildAdded;
                node.Configuration.ChildRemoved -= componentConfig_ChildRemoved;
                node.SetDisconnected();
                multiNode.DocumentCount = leaves.Count;
                multiNode.AttachmentCount = attachmentLeaves.Count;
                multiNode.CutListItemCount = cutListItemLeaves.Count;

                // A collapsed group never made the leaf a visual child, so there is nothing to
                // remove from the visual tree.
                if (!Collapsed)
                {
                    this.RemoveVisualChild(node);
                    this.InvalidateVisual();
                }
                if (leaves.Count == 1)
                {
                    ResetToOneNodeRep();
                }
                this.InvalidateBranch();
            }
        }

        /// <summary>
        /// Each element is checked with IsDescendantOf before it is added or removed, so repeated
        /// calls do not add a child twice; AddVisualChild throws if the child already has a parent.
        /// A lone leaf is always shown, so a one-leaf group is left alone.
        /// </summary>
        void ExpandCollapseParts(bool expand)
        {
            if (leaves.Count == 1) return; //do nothing in this case;
            bool isVisualChild = multiNode.IsDescendantOf(this);
            if (expand)
            {
                if (isVisualChild)
                {
                    this.RemoveVisualChild(multiNode);
                    multiNode.Visibility = Visibility.Hidden;
                }
                isVisualChild = border.IsDescendantOf(this);
                if (!isVisualChild)
                {
                    this.AddVisualChild(border);
                }
                border.Visibility = Visibility.Visible;
                isVisualChild = LineCanvas.IsDescendantOf(this);
                if (!isVisualChild)
                {
                    this.AddVisualChild(LineCanvas);
                }
                LineCanvas.Visibility = Visibility.Visible;
                foreach (VisualTreeNode vtn in leaves)
                {
                    if (!vtn.IsDescendantOf(this))
                    {
                        this.AddVisualChild(vtn);
                    }
                    vtn.Visibility = Visibility.Visible;
                }

                // The inherited side controls follow the leaves: they are visible when expanded
                // and hidden when collapsed.
                foreach (UIElement side in sideControls)
                    side.Visibility = Visibility.Visible;
            }
            else
            {
                foreach (UIElement side in sideControls)
                    side.Visibility = Visibility.Hidden;
                foreach (VisualTreeNode vtn in leaves)
                {
                    if(vtn.IsDescendantOf(this))
                    {
                        this.RemoveVisualChild(vtn);
                    }
                    vtn.Visibility = Visibility.Hidden;
                }
                isVisualChild = border.IsDescendantOf(this);
                if (isVisualChild)
                {
                    this.RemoveVisualChild(border);
                }
                border.Visibility = Visibility.Hidden;
                isVisualChild = LineCanvas.IsDescendantOf(this);
                if (isVisualChild)
                {
                    this.RemoveVisualChild(LineCanvas);
                }
                LineCanvas.Visibility = Visibility.Hidden;
                isVisualChild = multiNode.IsDescendantOf(this);
                if (!isVisualChild)
                {
                    this.AddVisualChild(multiNode);
                    multiNode.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Must agree with GetVisualChild. One leaf gives 1 child. Collapsed gives 2: the summary
        /// node and the button. Expanded gives leaves + 3: the border, the button, each leaf, and
        /// the canvas. For example, 3 expanded leaves give 6 children: border at 0, button at 1,
        /// leaves at 2 to 4, and the canvas at 5.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get
            {
                if (leaves.Count == 1)
                    return 1;
                if (Collapsed)
                    return 2;
                return leaves.Count + 3;
            }
        }
        /// <summary>
        /// The expanded order puts the border first and the canvas last, so the canvas's connector
        /// lines render above the leaves.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            if (leaves.Count == 1)
            {
                if (index == 0)
                    return leaves[0];
            }
            else if (Collapsed)
            {
                if (index == 0) return multiNode;
                if (1 == index) return expandButton;
            }

            if (index == 0)
                return border;
            if (1 == index)
                return expandButton;
            if (index - 2 < leaves.Count)
                return leaves[index - 2];
            return LineCanvas;
        }
        /// <summary>
        /// Ignores availableSize and measures children with infinite space, so each child reports
        /// its natural size. The result is the group's own desired size.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            Size size = new Size((Double.PositiveInfinity), (Double.PositiveInfinity));
            Size groupSize = new Size(0, 0);
            VisualTreeNode firstLeaf = null;
            if (!Collapsed || leaves.Count == 1)
            {
                int i = 0;
                // Starts at 160, so the border is never narrower than 178 (160 + 18) when two or
                // more leaves are shown.
                double rightmostLeafEdge = 160;
                foreach (VisualTreeNode vtn in leaves)
                {
                    if (i++ == 0)
                    {
                        firstLeaf = vtn;
                    }
                    vtn.Measure(size);
                    // The negative value marks these as unset, so they are taken once, from the
                    // first leaf measured. ArrangePartGrid uses SingleInstanceHeight as the height
                    // of one level.
                    if (SingleInstanceHeight < 0)
                    {
                        SingleInstanceHeight = vtn.DesiredSize.Height - vtn.NodeMargin.Top;
                    }
                    if (SingleInstanceWidth < 0)
                    {
                        SingleInstanceWidth = vtn.DesiredSize.Width - vtn.NodeMargin.Top;
                    }
                    // Location comes from the previous arrange pass, so this right edge reflects
                    // the last layout rather than the one now being computed.
                    double leafLeft = vtn.Location.X;
                    if (rightmostLeafEdge < leafLeft + vtn.DesiredSize.Width)
                    {
                        rightmostLeafEdge = leafLeft + vtn.DesiredSize.Width;
                    }
                }
                if (leaves.Count > 1)
                {
                    groupSize = ArrangePartGrid(false);
                    if (groupSize.Width > 0 && groupSize.Height > 0)
                    {
                        double bt = border.BorderThickness.Bottom;
                        // Example: a grid width of 400 with a thickness of 2 and a rightmost leaf
                        // edge of 300 gives max(398, 318) = 398.
                        border.Width = Math.Max(groupSize.Width - bt, (rightmostLeafEdge + 18));
                        border.Height = groupSize.Height - bt;
                    }
                    border.Measure(size);
                    LineCanvas.Measure(size);
                    expandButton.Measure(size);
                }
                else
                {
                    groupSize = firstLeaf.DesiredSize;
                    levelOffsetWidths.Clear();
                    levelOffsetWidths.Add(new OffsetWidth(0, firstLeaf.DesiredSize.Width));
                }
            }
            else
            {
                // When collapsed, the group takes the size of the summary node, and there is a
                // single level of that width.
                multiNode.Measure(size);
                expandButton.Measure(size);
                groupSize = multiNode.DesiredSize;
                levelOffsetWidths.Clear();
                levelOffsetWidths.Add(new OffsetWidth(0, multiNode.DesiredSize.Width));
            }
            return groupSize;
        }

        /// <summary>
        /// Returns the computed grid size rather than finalSize.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            Size groupSize = new Size(0, 0);
            if (!Collapsed || leaves.Count == 1)
            {
                if (leaves.Count > 1)
                {
                    groupSize = ArrangePartGrid(true);
                    // Runs after ArrangePartGrid has positioned the leaves, because the lines read
                    // the leaves' layout points.
                    UpdateConnectorLines();
                    if (groupSize.Width > 0 && groupSize.Height > 0)
                    {
                        double bT = border.BorderThickness.Bottom;
                        // The border is inset by half its thickness so that its stroke stays
                        // inside the canvas, which covers the border plus the full thickness.
                        border.Arrange(new Rect(bT / 2, bT / 2, border.DesiredSize.Width, border.DesiredSize.Height));
                        LineCanvas.Arrange(new Rect(0, 0, border.DesiredSize.Width + bT, border.DesiredSize.Height + bT));
                    }
                    // Centres the button on the group's top edge, with half of it above the group
                    // at a negative y.
                    expandButton.Arrange(new Rect(groupSize.Width / 2 - expandButton.DesiredSize.Width / 2,
                                                    -expandButton.DesiredSize.Height / 2, expandButton.DesiredSize.Width, expandButton.DesiredSize.Height));
                }
                else
                {
                    VisualTreeNode node = leaves[0];
                    node.Arrange(new Rect(0, 0, node.DesiredSize.Width, node.DesiredSize.Height));
                    node.Location = new Point(0, 0);
                    groupSize = node.DesiredSize;
                }
            }
            else
            {
                multiNode.Arrange(new Rect(0, 0, multiNode.DesiredSize.Width, multiNode.DesiredSize.Height));
                groupSize = multiNode.DesiredSize;
                expandButton.Arrange(new Rect(groupSize.Width / 2 - expandButton.DesiredSize.Width / 2,
                                                -expandButton.DesiredSize.Height / 2, expandButton.DesiredSize.Width, expandButton.DesiredSize.Height));
            }
            return groupSize;
        }

        /// <summary>
        /// With arrange false it only computes the size, for the measure pass; with true it also
        /// positions the leaves. Leaves whose instances are all suppressed are left out unless
        /// DisplaySuppressedDocs is set. Nodes fill the grid row by row.
        /// </summary>
        private Size ArrangePartGrid(bool arrange)
        {
            List<VisualTreeNode> nodes = Leaves;
            if (!this.ClientInterface.VisualTreeViewer.Settings.DisplaySuppressedDocs)
            {
                nodes = new List<VisualTreeNode>();
                foreach (VisualTreeNode vtn in Leaves)
                {
                    if (vtn.CorrespondingChildComponent.SuppressedCount < vtn.CorrespondingChildComponent.TotalInstanceCount)
                    {
                        nodes.Add(vtn);
                    }
                }
            }

            int columns = 1;
            this.rows = nodes.Count;
            // Adds columns until rows / columns (integer division) is at most 4. Example with 10
            // nodes: 1 column gives 10 / 1 = 10; 2 columns give 5 rows and 5 / 2 = 2, so the grid
            // is 5 rows by 2 columns.
            while (this.rows / columns > 4)
            {
                columns++;
                this.rows = (int)Math.Ceiling(((double)nodes.Count) / ((double)columns));
            }
            Size arrangeSize = new Size(00, 00);
            // An empty list returns a zero size and leaves levelOffsetWidths as it was.
            if (nodes.Count <= 00)
            {
                return arrangeSize;
            }
            // Only nodeSize.Height feeds the level count below. It is 96 until a leaf has been
            // measured.
            Size nodeSize = new Size(105, 96);
            if (this.SingleInstanceHeight > 0)
            {
                nodeSize.Height = this.SingleInstanceHeight;
            }
            nodeSize.Width = 160;
            Size[,] childSizes = new Size[rows, columns];
            for (int i = 0; i < nodes.Count; i++)
            {
                int row = i / columns;
                int column = i % columns;
                childSizes[row, column] = new Size(nodes[i].DesiredSize.Width, nodes[i].DesiredSize.Height);
            }
            double[] columnWidths = new double[columns];
            for (int column = 0; column < columns; column++)
            {
                // Each column width is the widest node in that column. Grid cells past the last
                // node stay at zero size.
                columnWidths[column] = childSizes[0, column].Width;
                for (int row = 1; row < rows; row++)
                {
                    if (childSizes[row, column].Width > columnWidths[column])
                    {
                        columnWidths[column] = childSizes[row, column].Width;
                    }
                }
            }

            for (int i = 0; i < nodes.Count; i++)
            {
                int row = i / columns;
                int column = i % columns;
                nodeSize.Width = nodes[i].DesiredSize.Width;
                double newX = 0;
                // x is 18 plus, for each earlier column, that column's width plus 18. Example with
                // column widths 120 and 150: a node in column 1 gets x = 120 + 18 + 18 = 156.
                for (int prevCol = 0; prevCol < column; prevCol++)
                {
                    newX += columnWidths[prevCol] + 18;
                }
                Rect nodeRect = new Rect(newX + 18, 0, nodeSize.Width, nodes[i].DesiredSize.Height);
                double newY = 0;
                // y is the sum of the heights of the nodes above in the same column, plus an 18
                // gap per row including the current one. Example: two 90-high nodes above give 180
                // + 3 × 18 = 234.
                for (int prevRow = 0; prevRow < row; prevRow++)
                {
                    int prevNode = prevRow * columns + column;
                    if (prevNode < nodes.Count)
                    {
                        newY += nodes[prevNode].DesiredSize.Height;
                    }
                }
                nodeRect.Y = newY + ((row + 1) * 18);

                if (arrange)
                {
                    Rect overlapRect = new Rect(nodeRect.Location, nodes[i].DesiredSize);
                    overlapRect.Y -= overlapRect.Height - nodes[i].DesiredSize.Height;
                    // The position is stored so that MeasureOverride and the connector lines read
                    // the same place that was arranged.
                    nodes[i].Location = overlapRect.TopLeft;
                    nodes[i].Arrange(overlapRect);
                }

                if (nodeRect.Right > arrangeSize.Width)
                {
                    arrangeSize.Width = nodeRect.Right;
                }
                if (nodeRect.Bottom > arrangeSize.Height)
                {
                    arrangeSize.Height = nodeRect.Bottom;
                }
            }
            // Adds an 18 margin on the right and bottom, matching the 18 left and top gaps.
            arrangeSize.Height += 18;
            arrangeSize.Width += 18;

            // Computes how many levels of height nodeSize.Height + LevelSpacing the grid spans.
            // The list is trimmed or extended to exactly that many entries, and each entry has
            // offset 0 and the full grid width.
            int levels = (int)Math.Ceiling((arrangeSize.Height - LevelSpacing) / (nodeSize.Height + LevelSpacing));
            if (levelOffsetWidths.Count > levels)
                levelOffsetWidths.RemoveRange(levels, levelOffsetWidths.Count - levels);
            for (int i = 0; i < levels; i++)
            {
                if (i >= levelOffsetWidths.Count)
                    levelOffsetWidths.Add(new OffsetWidth(0, arrangeSize.Width));
                else
                    levelOffsetWidths[i] = new OffsetWidth(0, arrangeSize.Width);

            }

            return arrangeSize;
        }
        /// <summary>
        /// Starts from the group's own Location, nudged down by 0.5, then adds the Location of
        /// ancestors starting above parentTree. A negative level walks to the root; a level of n
        /// adds at most n − 1 ancestors, so level 1 adds none. The point is then shifted to the
        /// requested spot inside the desired size. Any location not listed throws.
        /// </summary>
        private Point LayoutPoint(LayoutLocation loc, int level)
        {
            Point q = new Point(Location.X, Location.Y + 0.5);
            ParentSubTree cur = parentTree.ParentTree;
            int i = 1;
            while (cur != null && (i < level || level < 0))
            {
                q.X += cur.Location.X;
                q.Y += cur.Location.Y;
                cur = cur.ParentTree;
                i++;
            }

            switch (loc)
            {
                case LayoutLocation.CENTER:
                    q = Offset(q, DesiredSize.Width / 2, DesiredSize.Height / 2);
                    break;
                case LayoutLocation.TOP_CENTER:
                    q = Offset(q, DesiredSize.Width / 2, 5);
                    break;
                case LayoutLocation.TOP_LEFT:
                    q = Offset(q, DesiredSize.Width / 2, 5);
                    break;
                case LayoutLocation.BOTTOM_CENTER:
                    q = Offset(q, DesiredSize.Width / 2, DesiredSize.Height);
                    break;
                case LayoutLocation.BOTTOM_LEFT:
                    q = Offset(q, 0, DesiredSize.Height);
                    break;
                default:
                    throw new Exception((Application.Current.FindResource("Layout point not supported.")).ToString());
            }
            return q;
        }

        public override Point GetLayoutPoint(LayoutLocation loc)
        {
            return LayoutPoint(loc, -1);
        }
        /// <summary>
        /// Point is a struct, so the shifted copy has to be returned.
        /// </summary>
        private Point Offset(Point p, double x, double y)
        {
            p.X += x;
            p.Y += y;
            return p;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

        }

        /// <summary>
        /// Uses the same row and column rule as ArrangePartGrid, but counts all leaves. Lines are
        /// drawn only between consecutive leaves of the same document. Leaves on the same row get a
        /// horizontal dash 50 below the earlier leaf's top-right point. When a leaf starts a new
        /// row, the line runs from its top centre up to a midline, across, and up to the earlier
        /// leaf's bottom centre.
        /// </summary>
        private void UpdateConnectorLines()
        {
            LineCanvas.Children.Clear();
            if (Collapsed)
            {
                return;
            }

            int columns = 1;
            int rows = leaves.Count;
            // figure out the number of rows/columns
            while (rows / columns > 4)
            {
                columns++;
                rows = (int)Math.Ceiling(((double)leaves.Count) / ((double)columns));
            }

            VisualTreeNode last = null;
            int i = 0;
            int lastRow = -1;
            foreach (VisualTreeNode leaf in leaves)
            {
                int row = i++ / columns;
                if (last != null && last.Configuration.Document == leaf.Configuration.Document)
                {
                    if (row == lastRow) //draw a line from last node directly to this node
                    {
                        Point p1 = last.GetLayoutPoint(VisualTreeNode.LayoutLocation.TOP_RIGHT, 0, false);
                        Point p2 = leaf.GetLayoutPoint(VisualTreeNode.LayoutLocation.TOP_LEFT, 0, false);
                        Line newLine = new Line();
                        newLine.Stroke = VisualSubTree.ConfigConnectorBrush;
                        newLine.StrokeThickness = 1;
                        newLine.StrokeDashArray = DashStyles.Dash.Dashes;
                        newLine.X1 = p1.X;
                        newLine.X2 = p2.X;
                        newLine.Y1 = newLine.Y2 = p1.Y + 50;
                        LineCanvas.Children.Add(newLine);
                        Canvas.SetLeft(newLine, 0);
                        Canvas.SetTop(newLine, 0);
                    }
                    else //draw a line from this node to the mid line, across the gap, and up.
                    {
                        Point p1 = leaf.GetLayoutPoint(VisualTreeNode.LayoutLocation.TOP_CENTER, 0, false);
                        Point p2 = last.GetLayoutPoint(VisualTreeNode.LayoutLocation.BOTTOM_CENTER, 0, false);
                        // The elbow sits 3 above the midpoint. Example: with the earlier leaf's
                        // bottom at 100 and this leaf's top at 118, the midline is at 106.
                        double midling = (p1.Y + p2.Y) / 2 - 3;
                        PathFigure figure = new PathFigure();
                        PathGeometry geometry = new PathGeometry();
                        figure.StartPoint = p1;
                        figure.Segments.Add(new LineSegment(new Point(p1.X, midling), true));
                        figure.Segments.Add(new LineSegment(new Point(p2.X, midling), true));
                        figure.Segments.Add(new LineSegment(p2, true));
                        figure.IsClosed = false;
                        figure.IsFilled = false;
                        geometry.Figures.Add(figure);
                        Polyline newLine = new Polyline();
                        newLine.Stroke = VisualSubTree.ConfigConnectorBrush;
                        newLine.StrokeThickness = 1;
                        newLine.StrokeDashArray = DashStyles.Dash.Dashes;
                        newLine.Points.Add(p1);
                        newLine.Points.Add(new Point(p1.X, midling));
                        newLine.Points.Add(new Point(p2.X, midling));
                        newLine.Points.Add(p2);
                        LineCanvas.Children.Add(newLine);
                        Canvas.SetLeft(newLine, 0);
                        Canvas.SetTop(newLine, 0);
                    }
                }
                last = leaf;
                lastRow = row;
            }
        }

        /// <summary>
        /// Toggles the group, keeps the parent node in focus, and invalidates layout up to the root
        /// so that ancestors re-place around the new size.
        /// </summary>
        private void expandButton_Click(object sender, RoutedEventArgs e)
        {
            Collapsed = !Collapsed;
            TopTree.ParentView.SetFocusNode(parentTree.VisualNode);
            this.InvalidateBranch();
        }
        private void MultiPartClicked(object sender, RoutedEventArgs e)
        {
            Collapsed = false;
            TopTree.ParentView.SetFocusNode(parentTree.VisualNode);
            this.InvalidateBranch();
        }


        public override ParentSubTree ParentTree
        {
            get { return parentTree; }
        }

        public override VisualTree TopTree
        {
            get { return parentTree.TopTree; }
        }

        /// <summary>
        /// Level 1 adds no ancestor offsets, so the point is relative to the parent tree.
        /// </summary>
        public override Point TopConnectorPoint
        {
            get { return LayoutPoint(LayoutLocation.TOP_CENTER, 1); }
        }

        public override List<OffsetWidth> LevelOffsetWidths
        {
            get { return levelOffsetWidths; }
        }

        /// <summary>
        /// Compares nodes by reference.
        /// </summary>
        public override bool NodeIsAlreadyAChild(VisualTreeNode vtn)
        {
            foreach (VisualTreeNode child in leaves)
            {
                if (child == vtn)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Returns false when no document is loaded for the filename. Otherwise it compares each
        /// leaf's Node by reference with the loaded document.
        /// </summary>
        public override bool ExistingFileIsAlreadyAChild(string filename)
        {
            DocumentNode doc = DocumentNode.GetExistingDocument(filename);
            if (doc == null)
            {
                return false;
            }
            else
            {
                foreach (VisualTreeNode child in leaves)
                {
                    if (child.Node == doc)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// A new side control starts visible only when the leaves are shown, which matches
        /// ExpandCollapseParts.
        /// </summary>
        public override void AddSideControl(UIElement ue)
        {
            sideControls.Add(ue);
            if (leaves.Count == 1 || !Collapsed)
            {
                ue.Visibility = Visibility.Visible;
            }
            else
            {
                ue.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// The copy gets each leaf re-added with this group's Collapsed flag and without opening
        /// config windows. The copy subscribes to the same configuration objects' child events.
        /// </summary>
        public override VisualSubTree CopySubTree(bool keepInstanceCount, ParentSubTree parentCopy)
        {
            VisualLeafGroup copy = new VisualLeafGroup(parentCopy, groupType, this.ClientInterface);
            foreach (VisualTreeNode orig in leaves)
            {
                copy.AddLeafRepresentationOfComponent(orig.Configuration, orig.CorrespondingChildComponent, Collapsed, false);
            }
            return copy;
        }

        public override void UpdateToolTips()
        {
            foreach (VisualTreeNode vtn in leaves)
            {
                vtn.UpdateToolTip();
            }
        }

        public override void ExpandAll()
        {
            Collapsed = false;
        }

        public override void CollapseAll()
        {
            Collapsed = true;
        }

        /// <summary>
        /// Unsubscribes every leaf and disconnects it, but keeps the lists and visual children.
        /// </summary>
        public override void SetDisconnected()
        {
            foreach (VisualTreeNode child in leaves)
            {
                child.Configuration.ChildAdded -= componentConfig_ChildAdded;
                child.Configuration.ChildRemoved -= componentConfig_ChildRemoved;
                child.SetDisconnected();
            }
        }

        /// <summary>
        /// Leaves hidden by a collapsed parent are removed from the view's selection, so nothing
        /// invisible stays selected. When the group is itself collapsed with two or more leaves,
        /// its side controls are already hidden.
        /// </summary>
        public override void SetCollapsedAtParent()
        {
            foreach (VisualTreeNode child in leaves)
            {
                if (child.Selected)
                {
                    ParentTree.TopTree.ParentView.RemoveNodeFromSelection(child);
                    child.Selected = false;
                }
            }
            if (!Collapsed || leaves.Count <= 1)
            {
                foreach (UIElement control in sideControls)
                    control.Visibility = Visibility.Hidden;
            }
        }

        public override void SetExpandedAtParent()
        {
            if (!Collapsed || leaves.Count <= 1)
            {
                foreach (UIElement control in sideControls)
                    control.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Adds one rectangle for the whole group at the zoomed position. offset is a struct copy,
        /// so the caller's point is unchanged.
        /// </summary>
        public override void PopulateNavigatorRep(System.Windows.Media.GeometryGroup gg, Point offset, double zoom)
        {
            offset.X += Location.X;
            offset.Y += Location.Y;
            RectangleGeometry rgBlock = new RectangleGeometry
            {
                Rect = new Rect((offset.X * zoom), (offset.Y * zoom), DesiredSize.Width * zoom, DesiredSize.Height * zoom)
            };
            rgBlock.RadiusX = rgBlock.RadiusY = 0;
            gg.Children.Add(rgBlock);
        }

        /// <summary>
        /// Based on ActualWidth, so it reflects the last arrange pass.
        /// </summary>
        public override OffsetWidth HorizontalBounds
        {
            get
            {
                return new OffsetWidth(0, this.ActualWidth);
            }
        }

        /// <summary>
        /// Invalidates this element and then each ancestor up to the root, because a change in the
        /// group's size moves its siblings. InvalidateSubTree below touches only this element.
        /// </summary>
        public override void InvalidateBranch()
        {
            this.InvalidateMeasure();
            this.InvalidateArrange();
            if (this.ParentTree != null)
                this.ParentTree.InvalidateBranch();

        }

        public override void InvalidateSubTree()
        {
            this.InvalidateArrange();
            this.InvalidateMeasure();
        }

        /// <summary>
        /// Only leaves whose instances are all suppressed are shown or hidden. Every leaf is
        /// notified, so its UI can update its suppressed look.
        /// </summary>
        public void DisplaySuppressedDocuments(bool bDisplay)
        {

            foreach (VisualTreeNode node in leaves)
            {
                if (node.CorrespondingChildComponent != null &&
                    node.CorrespondingChildComponent.SuppressedCount == node.CorrespondingChildComponent.TotalInstanceCount)
                {
                    ShowVisualChild(bDisplay, node);
                }
                node.NotifyUIComponents();
            }
            this.InvalidateBranch();
        }

        /// <summary>
        /// Uses the same IsDescendantOf guard as ExpandCollapseParts, so calling it twice never
        /// adds the node twice.
        /// </summary>
        public void ShowVisualChild(bool bShow, VisualTreeNode vtn)
        {
            bool isVisualChild = vtn.IsDescendantOf(this);
            if (bShow)
            {
                if (!isVisualChild)
                {
                    this.AddVisualChild(vtn);
                }
                vtn.Visibility = Visibility.Visible;
            }
            else
            {
                if (isVisualChild)
                {
                    this.RemoveVisualChild(vtn);
                }
                vtn.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Stops at the first leaf with at least one unsuppressed instance, and returns false for
        /// an empty group.
        /// </summary>
        public bool ContainsNonSuppressedDocuments()
        {
            bool foundOne = false;
            foreach (VisualTreeNode child in leaves)
            {
                if (child.CorrespondingChildComponent.SuppressedCount < child.CorrespondingChildComponent.TotalInstanceCount)
                {
                    foundOne = true;
                    break;
                }
            }
            return foundOne;
        }

        /// <summary>
        /// Changes only visibility; the button stays a visual child, so VisualChildrenCount is
        /// unaffected.
        /// </summary>
        public void ShowExpandButton(bool bShow)
        {
            if (bShow)
                this.expandButton.Visibility = Visibility.Visible;
            else
                this.expandButton.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Hides the summary node without removing it from the visual children, so the child count
        /// stays consistent.
        /// </summary>
        public void HideMultiNode()
        {
            this.multiNode.Visibility = Visibility.Hidden;
        }
    }
}
