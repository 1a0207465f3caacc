/*
 * A TextBox for node names that starts read-only and grayed out, with no text selection allowed
 * while read-only. It goes back to that state when it loses focus or Enter is pressed. Drags
 * carrying a DocumentTemplate or VisualTreeNode skip the TextBox's own drag-and-drop handling.
 */
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using System.Windows.Media;
using TreehouseModel;

namespace TreehouseLibrary
{
    public class NodeNameBox : TextBox
	{
        /// <summary>
        /// Returning before base skips TextBox drag handling for these two payload types and leaves
        /// e.Handled as it was.
        /// </summary>
        protected override void OnDragEnter(DragEventArgs e)
        {
			if (e.Data.GetData(typeof(DocumentTemplate)) != null ||
				e.Data.GetData(typeof(VisualTreeNode)) != null)
				return;

            base.OnDragEnter(e);
        }

		/// <summary>
		/// Uses the same payload filter as OnDragEnter.
		/// </summary>
		protected override void OnDragLeave(DragEventArgs e)
		{
			if (e.Data.GetData(typeof(DocumentTemplate)) != null ||
				e.Data.GetData(typeof(VisualTreeNode)) != null)
				return;

			base.OnDragLeave(e);
		}

		/// <summary>
		/// Uses the same payload filter as OnDragEnter.
		/// </summary>
		protected override void OnDragOver(DragEventArgs e)
		{
			if (e.Data.GetData(typeof(DocumentTemplate)) != null ||
				e.Data.GetData(typeof(VisualTreeNode)) != null)
				return;

			base.OnDragOver(e);
		}

        /// <summary>
        /// Uses the same payload filter as OnDragEnter, so these payloads are never inserted as
        /// text.
        /// </summary>
        protected override void OnDrop(DragEventArgs e)
        {
			if (e.Data.GetData(typeof(DocumentTemplate)) != null ||
				e.Data.GetData(typeof(VisualTreeNode)) != null)
				return;
			
			base.OnDrop(e);
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            EnableTextBox(false);
            base.OnLostFocus(e);
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
        }
        protected override void OnMouseMove(MouseEventArgs e)
        {
            // While read-only the arrow cursor is shown, so the box does not look editable.
            if (IsReadOnly)
                Cursor = Cursors.Arrow;
            else Cursor = Cursors.IBeam;
            base.OnMouseMove(e);
        }
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
			// Marking the wheel event handled stops it bubbling to this box's ancestors.
			e.Handled = true;
			base.OnMouseWheel(e);
        }

        public NodeNameBox()
        {
            EnableTextBox(false);
            SelectionChanged += NodeNameBox_SelectionChanged;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
				EnableTextBox(false);

				// Leaves edit mode first; the focus move then raises OnLostFocus, which sets the
				// same read-only state again.
				MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
            base.OnKeyDown(e);
        }

        private void EnableTextBox(bool bEnable)
        {
            if (!bEnable)
            {
                IsReadOnly = true;
                Background = SystemColors.ControlBrush;
				Foreground = SystemColors.GrayTextBrush;
            }
            else
            {
                IsReadOnly = false;
                Background = Brushes.White;
                Foreground = SystemColors.ActiveCaptionTextBrush;
            }
        }

        void NodeNameBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            // Any read-only selection collapses, for example a 4-character drag-select is set back
            // to length 0. The SelectionChanged this raises finds length 0 and stops.
            if (SelectionLength > 0 && IsReadOnly)
                SelectionLength = 0;
        }
        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
        }
    }
}
