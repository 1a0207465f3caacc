/*
 * An adorner that draws a dragged element over a scope element and follows the pointer. The
 * constructor either paints a copy of the element through a VisualBrush or adopts the element
 * itself, and it records a scaled grab point. Setting X and Y offsets the position by that point
 * and asks the adorner layer to update. GetDesiredTransform then scales, applies the layer's
 * transform and translates the single visual child to that spot.
 */
using System;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows;
using System.Windows.Documents;

namespace TreehouseLibrary
{
  public class DragAdorner : Adorner
  {
    //  Adorner For Drag and Drop Behavior

    private UIElement scope;

    //Visual:
    private UIElement draggedVisual;
    Rectangle rect;
    private Point rectCenter;

    //X and Y:
    private double x;
    private double y;
    private double scale = 1.0;

    //Constructor:
    public DragAdorner(UIElement scope, UIElement draggedElt, bool orphanedElt, double opacity, Point centerOn, double scale) : base(scope)
    {
      this.scope = scope;
      this.scale = scale;

      // When the element is not orphaned, it is copied through a VisualBrush onto a Rectangle
      // sized to its DesiredSize, so the original element stays where it is.
      if (!orphanedElt)
      {
        VisualBrush brush = new VisualBrush(draggedElt);
        brush.Opacity = opacity;

        rect = new Rectangle();

        rect.Width = draggedElt.DesiredSize.Width;
        rect.Height = draggedElt.DesiredSize.Height;
        // A negative centerOn.Y asks for the element's centre as the grab point. For example, an
        // 80 by 40 element at scale 0.5 gives a centre of (20, 10).
        if (centerOn.Y < 0.0)
        {
          rectCenter.X = draggedElt.DesiredSize.Width / 2.0;
          rectCenter.Y = draggedElt.DesiredSize.Height / 2.0;

          rectCenter.X *= this.scale;
          rectCenter.Y *= this.scale;
        }
        else
        {
          rectCenter = centerOn;

          rectCenter.X = centerOn.X * this.scale;
          rectCenter.Y = centerOn.Y * this.scale;
        }

        rect.Fill = brush;
        rect.ClipToBounds = false;
        draggedVisual = rect;
      }
      else
      {
        // An orphaned element becomes the adorner's own visual child, so opacity and clipping are
        // set on it directly.
        draggedVisual = draggedElt;

      
        draggedVisual.ClipToBounds = false;
        draggedVisual.Opacity = opacity;
        if (centerOn.Y < 0.0)
        {
          // An element that has never been measured reports zero size, so it is measured with
          // unbounded space before its centre is taken.
          if (draggedElt.DesiredSize.Width == 0.0)
            draggedElt.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
          rectCenter.X = draggedElt.DesiredSize.Width / 2.0;
          rectCenter.Y = draggedElt.DesiredSize.Height / 2.0;

          rectCenter.X *= this.scale;
          rectCenter.Y *= this.scale;
        }
        else
        {
          rectCenter = centerOn;

          rectCenter.X = centerOn.X * this.scale;
          rectCenter.Y = centerOn.Y * this.scale;
        }
      }
    }

    public double X
    {
      get{ return x; }
      // The stored offset is the pointer position minus the grab point: setting X to 100 with a
      // centre X of 20 stores 80.
      set { x = value - rectCenter.X; UpdatePosition(); }
    }

    public double Y
    {
      get{ return y; }
      set { y = value - rectCenter.Y; UpdatePosition(); }
    }

    private void UpdatePosition()
    {
      // Parent is null until the adorner is added to a layer, and in that case no update is
      // requested.
      AdornerLayer adornerLayer = (AdornerLayer) this.Parent;
      if (adornerLayer != null)
        adornerLayer.Update(AdornedElement);
    }

    protected override Visual GetVisualChild(int index)
    {
      // The adorner always has exactly one child, so the index is ignored.
      return draggedVisual;
    }

    protected override int VisualChildrenCount
    {
      get
      {
        return 1;
      }
    }

    protected override Size MeasureOverride(Size finalSize)
    {
      draggedVisual.Measure(finalSize);
      return draggedVisual.DesiredSize;
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
      draggedVisual.Arrange(new Rect(draggedVisual.DesiredSize));
      return finalSize;
    }

    public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
    {
      GeneralTransformGroup result = new GeneralTransformGroup();
      result.Children.Add(new ScaleTransform(scale, scale));
      result.Children.Add(base.GetDesiredTransform(transform));
      // The scale is applied first and the translation last, so x and y are in the layer's
      // coordinates and are not scaled.
      result.Children.Add(new TranslateTransform(x, y));
      return result;
    }
  }
}
