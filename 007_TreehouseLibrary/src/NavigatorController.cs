using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Controls;
using System.Windows.Media;
using TreehouseModel;

namespace TreehouseLibrary
{
    /// <summary>
    /// Class to control the navigator for the tree viewer.
    /// </summary>
    class NavigatorController
    {
        #region Member Variables

        private Canvas navigatorCanvas;
        private GeometryGroup treeRep = new GeometryGroup();
        private VisualTree tree;
        private VisualTreeViewer viewer;
        private ScrollViewer treeScroller;
        private RectangleGeometry viewportRect;
        private Rect displayRect;
        private Point mouseDownInViewport;
        private bool isEnabled = true;

        #endregion

        #region Public Properties

        /// <summary>
        /// Whether the navigator is enabled.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return isEnabled;
            }

            set
            {
                isEnabled = value;
            }
        }
        
        #endregion

        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="navigatorCanvas">Canvas for navigator.</param>
        /// <param name="tree">Visual tree object.</param>
        /// <param name="viewer">Tree viewer.  Provides access to properties about which part of the tree is currently shown in the scroller.</param>
        /// <param name="treeScroller">Scroll viewer that contains the part of the tree that is currently displayed.</param>
        public NavigatorController(Canvas navigatorCanvas, VisualTree tree, VisualTreeViewer viewer, ScrollViewer treeScroller)
        {
            this.navigatorCanvas = navigatorCanvas;
            this.tree = tree;
            this.treeScroller = treeScroller;
            this.viewer = viewer;


            // attach event handlers
            tree.ViewTreeUpdated += new EventHandler(tree_ViewTreeUpdated);

            treeScroller.ScrollChanged += new ScrollChangedEventHandler(treeScroller_ScrollChanged);

            navigatorCanvas.MouseLeftButtonDown += new MouseButtonEventHandler(navigatorCanvas_MouseLeftButtonDown);
            navigatorCanvas.MouseMove += new MouseEventHandler(navigatorCanvas_MouseMove);
            navigatorCanvas.MouseLeftButtonUp += new MouseButtonEventHandler(navigatorCanvas_MouseLeftButtonUp);
            navigatorCanvas.SizeChanged += new SizeChangedEventHandler(navigatorCanvas_SizeChanged);
        }

        #endregion


        #region Event Handlers

        /// <summary>
        /// Redraws only while the navigator is open and wider than 147, so collapsed or
        /// half-laid-out sizes are skipped.
        /// </summary>
        private void navigatorCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (viewer.IsNavigatorOpen && navigatorCanvas.ActualWidth > 147)
            {
                UpdateNavigator();
            }
        }

        /// <summary>
        /// The geometry is rebuilt from the root at origin and scale 1; the fit-to-canvas scaling
        /// is applied later as a transform in UpdateNavigator.
        /// </summary>
        void tree_ViewTreeUpdated(object sender, EventArgs e)
        {
            // Rebuild treeRep to show new tree.
            treeRep.Children.Clear();

            if (tree.Root != null)
            {
                tree.Root.PopulateNavigatorRep(treeRep, new Point(0.0, 0.0), 1.0);
            }

            UpdateNavigator();
        }
        
        /// <summary>
        /// Event handler for when the scroll viewer changes.  Shows the part of the tree currently displayed in navigator.
        /// </summary>
        void treeScroller_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            UpdateNavigator();
        }
        
        #endregion

        #region Public Methods

        /// <summary>
        /// Updates the navigator to reflect changes in the tree.
        /// </summary>
        public void UpdateNavigator()
        {
            // With no tree, the canvas is emptied, so the next non-empty update adds the tree path
            // and viewport again.
            if (tree.Root == null)
            {
                navigatorCanvas.Children.Clear();
                navigatorCanvas.InvalidateVisual();
                return;
            }

            // The canvas is not touched while the navigator is closed or hidden; scroll and tree
            // events that come in then are dropped until the next update.
            if (viewer.IsNavigatorOpen == false || viewer.VisualTreeViewerNavigatorVisibility != Visibility.Visible)
            {
                return;
            }

            // Get tree viewer's top-left corner in grid coordinates.
            Point topLeftInViewer = viewer.TopLeftInGrid();

            // The width of the tree.
            OffsetWidth treeWidth = tree.Root.HorizontalBounds;
            // The height of the tree.
            Double treeHeight = tree.ActualHeight;

            // The margin around the tree representation in the navigator.
            Double margin = 2.0;

            // Rectangle representing display region.
            displayRect = new Rect(margin,
                                            margin,
                                            navigatorCanvas.ActualWidth - (2.0 * margin),
                                            navigatorCanvas.ActualHeight - (2.0 * margin));

            // Fit tree representation into display rectangle.
            Double scale = 0;
            // Scale is taken from the width first and falls back to the height only when the
            // scaled tree would be too tall, so the whole tree always fits. For example, a 136x96
            // display with a 680 by 800 tree gives width scale 0.2 and height 160, which is too
            // tall, so the scale becomes 0.12.
            if ((scale = displayRect.Width / treeWidth.Width) * treeHeight > displayRect.Height)
            {
                scale = displayRect.Height / treeHeight;
            }

            // The same transform group is used for the tree drawing and the viewport rectangle, so
            // both stay lined up. The navigator click handlers invert it to map clicks back into
            // tree space.
            TransformGroup cleanupTransforms = new TransformGroup();
            cleanupTransforms.Children.Add(new ScaleTransform() { ScaleX = scale, ScaleY = scale });

            // Translate the tree so it is centered in the display region.
            cleanupTransforms.Children.Add(new TranslateTransform()
                                                    {
                                                        X = displayRect.X + (displayRect.Width - scale * treeWidth.Width) / 2.0 - scale * treeWidth.Offset,
                                                        Y = displayRect.Y + (displayRect.Height - scale * treeHeight) / 2.0
                                                    });

            // Apply the transforms to the tree representation in the navigator.
            treeRep.Transform = cleanupTransforms;

            // If there are no children in the navigator canvas, add the tree representation and the viewport to the canvas.
            if (navigatorCanvas.Children.Count == 0)
            {
                // The tree representation itself
                Path pathTree = new Path();
                pathTree.Data = treeRep;
                pathTree.Fill = new SolidColorBrush(new Color { A = 255, R = 177, G = 177, B = 177 });
                navigatorCanvas.Children.Add(pathTree);

                // Create rectangle for viewport, if needed
                if (viewportRect == null)
                {
                    viewportRect = new RectangleGeometry();
                }

                // Tree viewport
                Path treeViewport = new Path();
                treeViewport.Data = viewportRect;
                treeViewport.StrokeThickness = 1.0;
                treeViewport.Stroke = new SolidColorBrush(new Color { A = 255, R = 247, G = 147, B = 29 });
                navigatorCanvas.Children.Add(treeViewport);
            }

            // Update viewport.
            Double scrollerWidth = treeScroller.ActualWidth * tree.Zoom;
            Double scrollerHeight = treeScroller.ActualHeight * tree.Zoom;
            Double scrollerOffsetX = (treeScroller.HorizontalOffset - topLeftInViewer.X) * tree.Zoom;
            Double scrollerOffsetY = (treeScroller.VerticalOffset - topLeftInViewer.Y) * tree.Zoom;

            viewportRect.Rect = new Rect(scrollerOffsetX, scrollerOffsetY, scrollerWidth, scrollerHeight);
            viewportRect.Transform = cleanupTransforms;


        }
        
        /// <summary>
        /// Transforms a point in the space of the treeRep (the drawing of the tree in the navigator),
        /// to the corresponding position on the tree viewer.  This point is the center of the viewport.
        /// </summary>
        /// <param name="treePt">The point to be transformed into the viewport space.</param>
        /// <returns>The point in the viewport.</returns>
        private Point TransformPositionFromTreeSpaceToViewport(Point treePt)
        {
            // Maps from zoomed tree units to viewport units by dividing by Zoom, then offsets by
            // the viewer's top left in the viewport.
            Point viewportPt = viewer.TopLeftInViewport();

            //tree coords are the same zoom as the zoomed tree
            //scroll offsets are viewport units - consistent.
            //So, viewport units * (tree units/ viewport units) = tree units.

            treePt.X = treePt.X / tree.Zoom;
            treePt.Y = treePt.Y / tree.Zoom;

            viewportPt.Offset(treePt.X, treePt.Y);

            return viewportPt;
        }
        
        /// <summary>
        /// Scrolls the view so the specified point is at the center.
        /// </summary>
        /// <param name="gridPt">The point on the grid that should be centered.</param>
        private void ScrollViewToGridPoint(Point gridPt)
        {
            // Ensure the point being scrolled to is in the window.
            // If the point is within the scrollable region, it will still be centered.
            Double deltaX = gridPt.X - mouseDownInViewport.X;
            if (deltaX < 0)
            {
                // If the point is too far left, shift it right.
                mouseDownInViewport.X = Math.Max(mouseDownInViewport.X + deltaX, 0.0);
                deltaX = 0;
            }
            else if (deltaX > treeScroller.ScrollableWidth)
            {
                // If the point is too far right, shift it left.
                mouseDownInViewport.X = Math.Min(mouseDownInViewport.X + (deltaX - treeScroller.ScrollableWidth), treeScroller.ActualWidth);
                deltaX = treeScroller.ScrollableWidth;
            }

            Double deltaY = gridPt.Y - mouseDownInViewport.Y;
            if (deltaY < 0)
            {
                // If the point is too far up, shift it down.
                mouseDownInViewport.Y = Math.Max(mouseDownInViewport.Y + deltaY, 0.0);
                deltaY = 0;
            }
            else if (deltaY > treeScroller.ScrollableHeight)
            {
                // If the point is too far down, shift it up.
                mouseDownInViewport.Y = Math.Min(mouseDownInViewport.Y + (deltaY - treeScroller.ScrollableHeight), treeScroller.ActualHeight);
                deltaY = treeScroller.ScrollableHeight;
            }

            // Scroll to the point
            treeScroller.ScrollToHorizontalOffset(gridPt.X - mouseDownInViewport.X);
            treeScroller.ScrollToVerticalOffset(gridPt.Y - mouseDownInViewport.Y);
        }
        
        #endregion

        #region Event Handlers

        private void navigatorCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Don't do anything if the navigator is supposed to be hidden or we're not ready to display (treeRep == null).
            if (isEnabled == false || treeRep == null)
            {
                return;
            }


            // Capturing the mouse lets the drag keep going in MouseMove even when the pointer
            // leaves the canvas; the capture is released on button up.
            navigatorCanvas.CaptureMouse();

            Point mouseLoc = e.GetPosition(navigatorCanvas); //location in navigator space - apply inverse transform
            mouseLoc = treeRep.Transform.Inverse.Transform(mouseLoc); //to translate into tree space.

            //Get the location of mouseLoc relative to the scroll viewer.
            //Note: It might not necessarily be in the scroll viewer --
            //      we don't want to scroll the view if that's the case.
            //      Instead, just center the viewport around the point.
            mouseDownInViewport = TransformPositionFromTreeSpaceToViewport(mouseLoc);
            // A click that maps outside the visible scroller is centered in the view instead of
            // being kept at its mapped spot.
            if (mouseDownInViewport.X < 0 || mouseDownInViewport.Y < 0 || 
                mouseDownInViewport.X >= treeScroller.ActualWidth || mouseDownInViewport.Y >= treeScroller.ActualHeight)
            {
                mouseDownInViewport.X = treeScroller.ActualWidth / 2;
                mouseDownInViewport.Y = treeScroller.ActualHeight / 2;
            }

            // The above method gets the position of the mouse click relative to the viewport.
            // But we need grid coordinates.  To get these, first transform into actual tree size
            // by undoing the tree zoom (tree is currently zoomed by track bar amount, but needs to be scrolled
            // to actual tree coords).
            mouseLoc.X = mouseLoc.X / tree.Zoom;
            mouseLoc.Y = mouseLoc.Y / tree.Zoom;
            // Next, translate the point into real screen coords, which involves than adding the tree viewer's
            // top left corner.
            Point tlInGrid = viewer.TopLeftInGrid();
            mouseLoc.Offset(tlInGrid.X, tlInGrid.Y);

            ScrollViewToGridPoint(mouseLoc);
        }

        private void navigatorCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            // Don't do anything if the navigator is supposed to be hidden or we're not ready to display (treeRep == null) or we're not supposed to process this event.
            if (isEnabled == false || treeRep == null || navigatorCanvas.IsMouseCaptured == false)
            {
                return;
            }

            // Get the mouse position in the navigator and transform it into the space of the tree.
            // We want to know where to move the viewport rectangle now.

            Point mouseLoc = e.GetPosition(navigatorCanvas); //location in navigator space - apply inverse transform
            mouseLoc = treeRep.Transform.Inverse.Transform(mouseLoc); //to translate into tree space.

            // We need grid coordinates.  To get these, first transform into actual tree size
            // by undoing the tree zoom (tree is currently zoomed by track bar amount, but needs to be scrolled
            // to actual tree coords).
            mouseLoc.X = mouseLoc.X / tree.Zoom;
            mouseLoc.Y = mouseLoc.Y / tree.Zoom;
            // Next, translate the point into real screen coords, which involves than adding the tree viewer's
            // top left corner.
            Point tlInGrid = viewer.TopLeftInGrid();
            mouseLoc.Offset(tlInGrid.X, tlInGrid.Y);

            ScrollViewToGridPoint(mouseLoc);

        }

        private void navigatorCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (navigatorCanvas.IsMouseCaptured)
            {
                navigatorCanvas.ReleaseMouseCapture();
            }

        }

        #endregion
    }
}
