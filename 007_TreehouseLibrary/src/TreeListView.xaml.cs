using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace TreehouseLibrary
{
    /// <summary>
    /// Represents the top level container for TreeListView control.
    /// </summary>
    public class TreeListView : TreeView
    {

        /// <summary>
        /// Represents the horizontal scroll for header.
        /// </summary>
        private ScrollViewer ScrollViewer_Header;

        /// <summary>
        /// Represents the horizontal scroll for body.
        /// </summary>
        private ScrollViewer ScrollViewer_Body;

        /// <summary>
        /// Represents the AllowsColumnReorder dependency property.
        /// </summary>
        public static readonly DependencyProperty AllowsColumnReorderProperty;

        /// <summary>
        /// Represents the TreeListViewColumns dependency property.
        /// </summary>
        public static readonly DependencyProperty ColumnsProperty;

        /// <summary>
        /// Initializes the static members of the TreeListView class.
        /// </summary>
        static TreeListView()
        {
            AllowsColumnReorderProperty = DependencyProperty.Register("AllowsColumnReorder", typeof(bool), typeof(TreeListView), new UIPropertyMetadata(false));
            ColumnsProperty = DependencyProperty.Register("Columns", typeof(GridViewColumnCollection), typeof(TreeListView), new UIPropertyMetadata(null));
            // Without this override the control would use TreeView's style; its own template must
            // name ScrollViewer_Header and ScrollViewer_Body.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TreeListView), new FrameworkPropertyMetadata(typeof(TreeListView)));

        }

        /// <summary>
        /// Initializes an instance of the TreeListView class
        /// </summary>
        public TreeListView()
        {

            // Each instance gets its own collection. A default given in the property metadata
            // would be one collection shared by every TreeListView.
            Columns = new GridViewColumnCollection();
        }

        /// <summary>
        /// Applies the template and assigns the ScrollViewer to ScrollViewer_Header and ScrollViewer_Body properties.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // FindName returns null when no element has this name, and the hookup below then
            // throws. An element of another type fails the cast.
            ScrollViewer_Header = (ScrollViewer)Template.FindName("ScrollViewer_Header", this);
            ScrollViewer_Body = (ScrollViewer)Template.FindName("ScrollViewer_Body", this);

            ScrollViewer_Body.ScrollChanged += new ScrollChangedEventHandler(ScrollViewer_Body_ScrollChanged);
        }

        /// <summary>
        /// Resposible for synchronizing the horizontal scroll offset between header and body
        /// </summary>
        private void ScrollViewer_Body_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // ScrollChanged bubbles up from inner scroll viewers too. The TextBox content host
            // (PART_ContentHost) is skipped so scrolling inside an edited cell does not move the
            // header.
            ScrollViewer scrollViewer = e.OriginalSource as ScrollViewer;

            if (scrollViewer != null && scrollViewer.Name != "PART_ContentHost")
            {
                // The header width follows the body viewport width so columns stay aligned. It
                // updates on horizontal scroll, on extent change while already matched, or when
                // the viewport grows without extent change; a zero viewport is ignored.
                if (e.HorizontalChange != 0 || (e.ExtentWidthChange != 0 && ScrollViewer_Header.Width == e.ViewportWidth) || (e.ExtentWidthChange == 0 && ScrollViewer_Header.Width <= e.ViewportWidth && e.ViewportWidth != 0))
                {
                    ScrollViewer_Header.Width = e.ViewportWidth;
                    ScrollViewer_Header.ScrollToHorizontalOffset(e.HorizontalOffset);
                }
            }
        }

        /// <summary>
        /// Each wheel event moves a fixed 50 units, whatever the size of Delta.
        /// </summary>
        public void TreeView_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // The first visual child must be a Decorator wrapping the ScrollViewer; otherwise the
            // wheel is ignored.
            Decorator decorator = VisualTreeHelper.GetChild(this, 0) as Decorator;
            if (decorator != null)
            {
                ScrollViewer scroll = decorator.Child as ScrollViewer;
                if (scroll != null)
                {
                    double offset = 0;
                    if (e.Delta < 0)
                    {
                        if (scroll.VerticalOffset + 5 <= scroll.ScrollableHeight + 5)
                            offset = scroll.VerticalOffset + 50;
                        else
                            offset = scroll.VerticalOffset;
                    }
                    else
                    {
                        // Scrolling up happens only when the offset is more than 5; at 4 it stays
                        // 4.
                        if (scroll.VerticalOffset - 5 > 0)
                            offset = scroll.VerticalOffset - 50;
                        else
                            offset = scroll.VerticalOffset;
                    }

                    scroll.ScrollToVerticalOffset(offset);
                }
            }
        }

        /// <summary>
        /// Gets or sets the Columns.
        /// </summary>
        public GridViewColumnCollection Columns
        {
            get { return (GridViewColumnCollection)GetValue(ColumnsProperty); }
            set { SetValue(ColumnsProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating if column reorder is enabled or disabled for all columns at a given time
        /// </summary>
        public bool AllowsColumnReorder
        {
            get { return (bool)GetValue(AllowsColumnReorderProperty); }
            set { SetValue(AllowsColumnReorderProperty, value); }
        }
    }
}
