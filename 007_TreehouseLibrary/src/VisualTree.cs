/*
 * Hosts one ParentSubTree, built from a DocumentNode's configuration, as visual child 0. After it
 * come overlay children: DrawingDrawers keyed by tree node, then timed TextBubble messages placed
 * next to an element. SetTree and SetRootConfiguration unhook and disconnect the old subtree, then
 * build a new one and invalidate layout. Each SubTreeArranged from the subtree makes the parent
 * view fit everything on the first arrangement, fit queued NodesToFit, or otherwise keep focus on
 * a node. Zoom and horizontal centring share one LayoutTransform whose two children are replaced
 * by index. Measuring gives every child unlimited space but reports only the root subtree's
 * desired size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TreehouseModel;
using System.Drawing.Imaging;
using System.Windows.Input;
using System.Windows.Documents;
using System.Collections;

namespace TreehouseLibrary
{
    /// <summary>
    /// Pairs a horizontal offset with a width; OnRenderSizeChanged reads the first entry of the
    /// root's LevelOffsetWidths to centre the tree.
    /// </summary>
    public struct OffsetWidth
    {
        public double Offset;
        public double Width;
        public OffsetWidth(double offset, double width)
        {
            Offset = offset;
            Width = width;
        }
    };

	public class VisualTree : FrameworkElement
    {
        /// <summary>
        /// Null before the first SetTree and after ClearTree; otherwise replaced by a new instance
        /// on every SetTree or SetRootConfiguration.
        /// </summary>
        ParentSubTree rootTree = null;
        TreehouseModel.Configuration rootConfiguration = null;
        VisualTreeViewer parentView = null;

        public event EventHandler ViewTreeUpdated = null;

        public Configuration RootConfiguration
        {
            get { return rootConfiguration; }
        }

        /// <summary>
        /// Reads through ParentView, so ParentView must be assigned before SetTree runs.
        /// </summary>
        public CppInterface ClientInterface
        {
            get { return ParentView.ClientInterface; }
        }

		Size totalSize = new Size(0, 0);
		/// <summary>
		/// The zoom value is clamped between 0.1 and zoomToFit.
		/// </summary>
		double zoom = 1;
        double zoomToFit = 1;
        List<VisualTreeNode> nodesToFit = new List<VisualTreeNode>();

        /// <summary>
        /// Children[0] is the scale and Children[1] the translation; Zoom and OnRenderSizeChanged
        /// replace them by these indexes, so the order set up in the constructor must stay.
        /// </summary>
        TransformGroup layoutTransform = new TransformGroup();

        public VisualTree()
        {
            layoutTransform.Children.Add(new ScaleTransform(1.0, 1.0));
            layoutTransform.Children.Add(new TranslateTransform(0, 0));
            this.LayoutTransform = layoutTransform;
		}

        void OnViewTreeUpdated()
        {
            if (ViewTreeUpdated != null)
                ViewTreeUpdated(this, EventArgs.Empty);
        }

        /// <summary>
        /// Stores only the new upper limit; the current zoom is not re-clamped until Zoom is set
        /// again.
        /// </summary>
        public void SetZoomToFit(double dZoomToFit)
        {
            zoomToFit = dZoomToFit;
        }

        public double Zoom
        {
            get { return zoom; }
            set
            {
                // The equality check uses the unclamped value. With zoomToFit 2, setting 5 gives
                // zoom 2 and scale 0.5; setting 0.05 gives 0.1 and scale 10. A larger zoom
                // therefore draws the tree smaller.
                if (zoom != value)
                {
                    zoom = value;

                    if (zoom > zoomToFit)
                        zoom = zoomToFit;
                    else if (zoom < 0.1)
                        zoom = 0.1;
                    
                    layoutTransform.Children[0] = new ScaleTransform(1.0/zoom, 1.0/zoom);
                }
            }
        }

        public ParentSubTree Root
        {
            get { return rootTree; }
        }

        public VisualTreeViewer ParentView
        {
            get { return parentView; }
            set { parentView = value; }
        }

        public List<VisualTreeNode> NodesToFit
        {
            get { return nodesToFit; }
        }

        public double BoundedWidth
        {
            get 
            {
                // Reports 0 until a tree is set.
                if (rootTree == null)
                    return 0;

                return rootTree.HorizontalBounds.Width;
            }
        }

        /// <summary>
        /// Dereferences rootTree, so a tree must be set first. Layout and subtree are invalidated
        /// and ViewTreeUpdated is raised before the view fits to any queued nodes, clearing the
        /// queue, or otherwise keeps focus on a node.
        /// </summary>
        public void InvalidateTree()
        {
            InvalidateVisual();
            InvalidateArrange();
            InvalidateMeasure();
            rootTree.InvalidateSubTree();
            OnViewTreeUpdated();

            if (NodesToFit.Count > 0)
            {
                ParentView.FitViewToShowNodes(NodesToFit);
                NodesToFit.Clear();
            }
            else
            {
                ParentView.MaintainFocusOnNode();
            }
        }

        public void SetBranchInvalidated()
        {

        }

        public void HideAllDrawingDrawers()
        {
            if (rootTree != null)
            {
                // Calls HideDrawingDrawers on each node that currently has an overlay drawer.
                foreach (KeyValuePair<VisualTreeNode, DrawingDrawer> kvp in drawingDrawers)
                {
                    kvp.Key.HideDrawingDrawers();
                }
            }
        }

        /// <summary>
        /// Overlay drawers and messages are not touched. The disconnectTreeModel flag also drops
        /// the configuration, detaches the save-status handler, clears the document's root flag and
        /// the unique filenames, and resets the configuration control. That path needs
        /// rootConfiguration to be set whenever rootTree is.
        /// </summary>
        public void ClearTree(bool disconnectTreeModel, bool resetVisual)
        {
            if (rootTree != null)
            {
                RemoveVisualChild(rootTree);
                rootTree.SubTreeArranged -= rootTree_SubTreeArranged;
                rootTree.SetDisconnected();
                rootTree = null;

                if (disconnectTreeModel)
                {
                    rootConfiguration.Document.NeedsSaveStatusChanged -= root_NeedsSaveStatusChanged;
                    rootConfiguration.Document.IsRoot = false;
                    DocumentNode.ClearUniqueFilenames();
                    parentView.UpdateNavigator();

                    rootConfiguration = null;

                    //Hide the config duff if this tree is going away.
                    parentView.ConfigurationControl.ResetControl();
                }
            }

            if (resetVisual)
            {
                InvalidateVisual();
            }
        }
        
        /// <summary>
        /// Set when a different document is loaded; rootTree_SubTreeArranged reads it once to do a
        /// full FitView and then clears it.
        /// </summary>
        bool firstArrangement = true;
        public void SetTree(DocumentNode root, string rootConfigName)
        {
            this.Visibility = Visibility.Visible;

            // When the same document is set again, rootConfigName is not consulted and the current
            // configuration is kept; only the subtree is rebuilt.
            bool bConfigurationHasChanged = RootConfiguration == null || RootConfiguration.Document != root;

            ClearTree(bConfigurationHasChanged, false);

            if (bConfigurationHasChanged) //Need to make a new configuration
            {
                // An empty name means the active configuration, and an unknown name also falls
                // back to it.
                rootConfiguration = root.GetConfiguration(rootConfigName != "" ? rootConfigName : root.ActiveConfiguration);

                if (rootConfiguration == null)
                    rootConfiguration = root.GetConfiguration(root.ActiveConfiguration);

                root.NeedsSaveStatusChanged += root_NeedsSaveStatusChanged;
                parentView.SetTitleFilenameDamageIndicator(root.ChangedSinceSave);
            }
            
            // A fresh subtree is built even when the configuration is unchanged, so the view
            // matches the current document state.
            rootTree = new ParentSubTree(rootConfiguration, null, null, this, false, ClientInterface);
            
            if(bConfigurationHasChanged)
                firstArrangement = true;
            
            rootTree.SubTreeArranged += rootTree_SubTreeArranged;
            AddVisualChild(rootTree);
            InvalidateVisual();
            InvalidateArrange();
            InvalidateMeasure();

            // The configuration control is moved to the new root's VisualNode only if it already
            // shows this document and is visible.
            if (ParentView.ConfigurationControl.AssociatedDocumentNode == root &&
                ParentView.ConfigurationControl.CanBeSeen)
            {
                ParentView.ShowConfigControlForNode(rootTree.VisualNode);
            }

            parentView.SetFocusNode(null);
            //Update all the paths, unless there is a complete run that will do it at the end
            if (!this.ClientInterface?.InRefreshTree ?? false)
                parentView.BuildNodePaths();

            if (ClientInterface?.TopLevelOnly ?? false)
                parentView.ShowTopLevel();
        }

        void root_NeedsSaveStatusChanged(object sender, EventArgs e)
        {
            // When no configuration is loaded, the title indicator is cleared.
            bool bChanged = RootConfiguration != null && RootConfiguration.Document.ChangedSinceSave;

            parentView.SetTitleFilenameDamageIndicator(bChanged);
        }

        public void SetRootConfiguration(string configName)
        {
            TreehouseModel.Configuration newConfiguration;

            // Does nothing when no configuration is loaded or the name is not found in the current
            // document.
            if (rootConfiguration != null && ((newConfiguration = rootConfiguration.Document.GetConfiguration(configName)) != null))
            {
                RemoveVisualChild(rootTree);
                rootTree.SubTreeArranged -= rootTree_SubTreeArranged;
                rootTree.SetDisconnected();

                rootConfiguration = newConfiguration;

                rootTree = new ParentSubTree(rootConfiguration, null, null, this, false, ClientInterface);

                // Switching configuration marks the document as changed since save.
                rootConfiguration.Document.ChangedSinceSave = true;

                // firstArrangement is left as it is, so unless no arrangement has happened yet the
                // next arrangement fits NodesToFit or keeps focus instead of doing a full fit.
                rootTree.SubTreeArranged += rootTree_SubTreeArranged;
                
                AddVisualChild(rootTree);

				if (ParentView.ConfigurationControl.AssociatedDocumentNode == rootConfiguration.Document)
				{
					ParentView.ShowConfigControlForNode(rootTree.VisualNode);
				}

                parentView.SetFocusNode(null);

                InvalidateVisual();
                InvalidateArrange();
                InvalidateMeasure();
            }
        }

        void rootTree_SubTreeArranged(object sender, EventArgs e)
        {
            OnViewTreeUpdated();

            if (firstArrangement)
            {
                ParentView.FitView();
                // The full fit already covers any queued nodes, so the queue is emptied without
                // fitting to them separately.
                NodesToFit.Clear();
                firstArrangement = false;
            }
            else if (NodesToFit.Count > 0)
            {
                ParentView.FitViewToShowNodes(NodesToFit);
                NodesToFit.Clear();
            }
            else
            {
                ParentView.MaintainFocusOnNode();
            }
        }

        #region OverlayModeDrawing
        /// <summary>
        /// Overlay drawers keyed by the node they sit over; messages map each bubble to where it
        /// sits next to its element.
        /// </summary>
        Dictionary<VisualTreeNode, DrawingDrawer> drawingDrawers = new Dictionary<VisualTreeNode, DrawingDrawer>();
        Dictionary<TextBubble, MessageLocation> messages = new Dictionary<TextBubble, MessageLocation>();

        protected override int VisualChildrenCount
        {
            // The count must match the layout used by GetVisualChild: the root subtree, then
            // drawers, then messages.
            get { return 1 + drawingDrawers.Count + messages.Count; }
        }

        /// <summary>
        /// Walks the enumerator index+1 times, so index 2 returns the third entry. This relies on
        /// the dictionary not changing between the count and the lookup.
        /// </summary>
        DrawingDrawer GetDrawerAtIndex(int index)
        {
            IEnumerator<KeyValuePair<VisualTreeNode, DrawingDrawer>> enumerator = drawingDrawers.GetEnumerator();

            enumerator.MoveNext();
            while (index-- > 0)
                enumerator.MoveNext();

            return enumerator.Current.Value;
        }

        TextBubble GetMessageAtIndex(int index)
        {
            IEnumerator<KeyValuePair<TextBubble, MessageLocation>> enumerator = messages.GetEnumerator();

            enumerator.MoveNext();
            while (index-- > 0)
                enumerator.MoveNext();

            return enumerator.Current.Key;
        }

        /// <summary>
        /// With 2 drawers and 1 message, index 0 is the root, 1–2 are drawers, and 3 becomes 2,
        /// then 0, giving the first message.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            if (index == 0)
                return rootTree;
            else
                index--;

            if (index < drawingDrawers.Count)
            {
                return GetDrawerAtIndex(index);
            }
            else
                index -= drawingDrawers.Count;

            if (index < messages.Count)
            {
                return GetMessageAtIndex(index);
            }
            else
                index -= messages.Count;
            return null;
        }

        #endregion

        protected override Size MeasureOverride(Size availableSize)
        {
            if (rootTree == null)
                return new Size(0, 0);

            Size infiniteSize = new Size(double.PositiveInfinity, double.PositiveInfinity);

            // Unlimited space lets each child report its natural size; overlays do not add to the
            // size returned.
            rootTree.Measure(infiniteSize);
            
            foreach (KeyValuePair<VisualTreeNode, DrawingDrawer> kvp in drawingDrawers)
                kvp.Value.Measure(infiniteSize);

            foreach (KeyValuePair<TextBubble, MessageLocation> kvp in messages)
                kvp.Key.Measure(infiniteSize);

            return ArrangeSubtree(false);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            if (rootTree == null)
                return new Size(0, 0);

            Size arrangeSize = ArrangeSubtree(true);

            foreach (KeyValuePair<VisualTreeNode, DrawingDrawer> kvp in drawingDrawers)
            {
                // Each drawer sits 10 units up and left of its node's TOP_LEFT_SHIFT_LEFT layout
                // point, at its own desired size.
                Point overlayorigin = kvp.Key.GetLayoutPoint(VisualTreeNode.LayoutLocation.TOP_LEFT_SHIFT_LEFT, -1, false);
				kvp.Value.Arrange(new Rect(overlayorigin.X - 10, 
											overlayorigin.Y - 10, //Make this 0 for items with Background.
											kvp.Value.DesiredSize.Width, 
											kvp.Value.DesiredSize.Height));
            }

            foreach (KeyValuePair<TextBubble, MessageLocation> kvp in messages)
            {
                Point offsetFromNextTo;
                try
                {
                    // TransformToDescendant maps this element's origin into the target's
                    // coordinates; when only translations separate them, negating it gives the
                    // target's top-left in this element's coordinates. It throws if the element is
                    // no longer a descendant, and that bubble is then hidden and skipped.
                    offsetFromNextTo = TransformToDescendant(kvp.Value.ElementNextTo).Transform(new Point(0, 0));
                    offsetFromNextTo.X = -offsetFromNextTo.X;
                    offsetFromNextTo.Y = -offsetFromNextTo.Y;
                }
                catch (Exception)
                {
                    kvp.Key.Visibility = Visibility.Hidden;
                    continue;
                }

                // The bubble goes at the element's top-left plus the offset stored when the
                // message was added.
                kvp.Key.Arrange(new Rect(kvp.Value.LocationNextToElement.X + offsetFromNextTo.X, 
                                            kvp.Value.LocationNextToElement.Y + offsetFromNextTo.Y,
                                            kvp.Key.DesiredSize.Width,
                                            kvp.Key.DesiredSize.Height));
            }

            return arrangeSize; // Our existing size works fine
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

			// Shifting left by the centre of the first level's span, for example Offset 100 and
			// Width 40 giving -120, moves that centre to x = 0.
			if (rootTree != null)
			{
				//Negative to shift tree
				layoutTransform.Children[1] = new TranslateTransform(-rootTree.LevelOffsetWidths[0].Offset -
						rootTree.LevelOffsetWidths[0].Width / 2, 0);
			}
		}

        /// <summary>
        /// Places the root at (0,0) at its desired size and caches that size. The measure pass
        /// calls this with false only to get the size.
        /// </summary>
        Size ArrangeSubtree(bool arrange)
        {
            Rect rootBounds = new Rect();
            rootBounds.X = 0;
            rootBounds.Y = 0;
            rootBounds.Width = rootTree.DesiredSize.Width;
            rootBounds.Height = rootTree.DesiredSize.Height;

            if (arrange)
            {
                rootTree.Arrange(rootBounds);
                rootTree.Location = rootBounds.TopLeft;
            }
            totalSize = new Size(rootBounds.Width, rootBounds.Height);

            return totalSize;
        }
        
        protected override void OnRender(DrawingContext drawingContext)
        {
		}

        public void AddDrawingDrawerForNode(DrawingDrawer dd, VisualTreeNode vtn)
        {
            drawingDrawers[vtn] = dd;
            // Hooking the node's LayoutUpdated re-arranges overlays whenever that node moves.
            vtn.LayoutUpdated += OverlayedElementLayoutChanged;
            AddVisualChild(dd);
            InvalidateMeasure();
            InvalidateArrange();            
        }

        public void RemoveDrawingDrawerForNode(VisualTreeNode vtn)
        {
            DrawingDrawer dd = null;
            // Nodes without a drawer are ignored.
            if (drawingDrawers.TryGetValue(vtn, out dd))
            {
                RemoveVisualChild(dd);
                vtn.LayoutUpdated -= OverlayedElementLayoutChanged;
                drawingDrawers.Remove(vtn);
            }
        }

        /// <summary>
        /// LocationNextToElement is an offset from ElementNextTo's top-left, not an absolute point.
        /// </summary>
        struct MessageLocation
        {
            public UIElement ElementNextTo;
            public Point LocationNextToElement;

            public MessageLocation(UIElement nextTo, Point nextToLocation)
            {
                ElementNextTo = nextTo;
                LocationNextToElement = nextToLocation;
            }
        }

        public void DisplayMessageNextToElementForSpecifiedTime(string message, UIElement nextToElement, bool placeToRight, double secondsToDisplay)
        {
            TextBubble messageBubble = new TextBubble();
            messageBubble.ParentWindow = parentView;
            messageBubble.Text = message;
            // The bubble is measured first because its width decides where it goes when placed on
            // the left.
            messageBubble.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Size bubbleSize = messageBubble.DesiredSize;

            Point offsetFromNextTo;
            try
            {
                // If nextToElement is not below this element the transform throws, and no bubble
                // is added.
                offsetFromNextTo = TransformToDescendant(nextToElement).Transform(new Point(0, 0));
                offsetFromNextTo.X = -offsetFromNextTo.X;
                offsetFromNextTo.Y = -offsetFromNextTo.Y;
            }
            catch (Exception)
            {
                return;
            }

            Point adjustedLocation = new Point();
            if (placeToRight)
            {
                messageBubble.ArrowLocation = TextBubble.ArrowLocations.TopLeft;
                // On the right, the bubble overlaps the element's right edge by 5 at half its
                // height.
                adjustedLocation.X = nextToElement.DesiredSize.Width - 5;
                adjustedLocation.Y = nextToElement.DesiredSize.Height / 2;
            }
            else
            {
                messageBubble.ArrowLocation = TextBubble.ArrowLocations.TopRight;
                // On the left, the bubble's right edge overlaps the element by 5, so a bubble 80
                // wide starts at x = -75.
                adjustedLocation.X = -(bubbleSize.Width - 5);
                adjustedLocation.Y = nextToElement.DesiredSize.Height / 2;
            }

            messages[messageBubble] = new MessageLocation(nextToElement, adjustedLocation);

            AddVisualChild(messageBubble);
            InvalidateArrange();

            messageBubble.BubbleHidden += MessageBubbleHidden;
            // A value of zero or less leaves the bubble up until something else raises
            // BubbleHidden.
            if (secondsToDisplay > 0)
                messageBubble.HideAfter(secondsToDisplay);

            nextToElement.LayoutUpdated += OverlayedElementLayoutChanged;
        }

        void MessageBubbleHidden(object sender, EventArgs e)
        {
            TextBubble tb = sender as TextBubble;

            // Removes the bubble's visual child, its layout hook and its own hidden handler,
            // undoing DisplayMessageNextToElementForSpecifiedTime.
            if (tb != null)
            {
                RemoveVisualChild(tb);
                MessageLocation mt;
                if (messages.TryGetValue(tb, out mt))
                {
                    mt.ElementNextTo.LayoutUpdated -= OverlayedElementLayoutChanged;
                    messages.Remove(tb);
                }
                tb.BubbleHidden -= MessageBubbleHidden;
            }
        }

        void OverlayedElementLayoutChanged(object sender, EventArgs e)
        {
            UIElement uiElement = sender as UIElement;
            if (uiElement == null)
                return;

            // Any layout change of an overlaid node or element re-arranges all overlays.
            InvalidateArrange();
        }

        private struct NodeToAdd
        {
            public DocumentNode node;
            public DocumentNode parentNode;
            public VisualSubTree parentTree;
            public int instanceCount;

            public NodeToAdd(DocumentNode node, int instanceCount, VisualSubTree parentTree, DocumentNode parentNode)
            {
                this.instanceCount = instanceCount;
                this.node = node;
                this.parentTree = parentTree;
                this.parentNode = parentNode;
            }
        }
    }
}
