/*
 * Joins two VisualTreeNodes, each at a chosen layout location, and draws a one-unit-wide black
 * straight line between those two points.
 */
using System.Windows.Media;
using System.Windows;
using TreehouseModel;

namespace TreehouseLibrary
{
	public class VisualTreeEdge
	{
		VisualTreeNode startNode;
		VisualTreeNode endNode;
		VisualTreeNode.LayoutLocation startOffset;
		VisualTreeNode.LayoutLocation endOffset;

		public VisualTreeEdge(VisualTreeNode startNode, VisualTreeNode.LayoutLocation startOffset, 
								VisualTreeNode endNode, VisualTreeNode.LayoutLocation endOffset)
		{
			this.startNode = startNode;
			this.endNode = endNode;
			this.startOffset = startOffset;
			this.endOffset = endOffset;
		}

		public void Draw(DrawingContext drawingContext)
		{
            Pen linePen = new Pen(Brushes.Black, 1.0);

            // Both points are read when drawing, so the line follows the nodes' current layout.
            drawingContext.DrawLine(linePen, startNode.GetLayoutPoint(startOffset), endNode.GetLayoutPoint(endOffset));
        }
	}
}
