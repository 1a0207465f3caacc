/*
 * A content control that records one stylus stroke and, when the pen lifts, raises Toss with two
 * averaged points taken from the end of the stroke, which together describe the final direction of
 * movement. Stylus down captures the stylus and starts a fresh point collection, moves append to
 * it, and stylus up appends the last points, computes the averages and fires the event. It then
 * clears the collection and releases the capture, so moves or lifts without a preceding down are
 * ignored.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Ink;
using System.Windows.Controls;
using System.Collections.ObjectModel;

namespace TreehouseLibrary
{
  public class InkControl : ContentControl
  {
    /// <summary>
    /// The Samples property defaults to 4 points per average.
    /// </summary>
    public static readonly DependencyProperty SamplesProperty = DependencyProperty.Register("Samples", typeof(int), typeof(InkControl), new PropertyMetadata(4));

    [Description("Samples"),
      Browsable(true),
      DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    public int Samples
    {
      get { return (int)GetValue(SamplesProperty); }
      set { SetValue(SamplesProperty, value); }
    }

    public event TossEventHandler Toss;

    private StylusPointCollection stylusPoints;

    protected override void OnStylusDown(StylusDownEventArgs e)
    {
      // Capturing the stylus keeps move and up events coming to this control even when the pen
      // leaves its bounds.
      Stylus.Capture(this);
      stylusPoints = new StylusPointCollection();
      StylusPointCollection newPoints = e.GetStylusPoints(this, stylusPoints.Description);
      
      stylusPoints.Add(newPoints);
      base.OnStylusDown(e);
    }

    protected override void OnStylusMove(StylusEventArgs e)
    {
      if (stylusPoints == null)
        return;

      StylusPointCollection newPoints = e.GetStylusPoints(this, stylusPoints.Description);
      stylusPoints.Add(newPoints);

      base.OnStylusMove(e);
    }

    protected override void OnStylusUp(StylusEventArgs e)
    {
      if (stylusPoints == null)
        return;

      StylusPointCollection newPoints = e.GetStylusPoints(this, stylusPoints.Description);
      stylusPoints.Add(newPoints);

      // At most half the points are used for each average. For example, with Samples 4 and 10
      // points, length is 4: p1 averages points 2 to 5 and p2 averages points 6 to 9. With 5
      // points, length is 2, and the averages cover points 1 to 2 and 3 to 4.
      int length = Math.Min(Samples, stylusPoints.Count / 2);
      StylusPoint p1 = PointFitAverage(stylusPoints, stylusPoints.Count - length * 2, length);
      StylusPoint p2 = PointFitAverage(stylusPoints, stylusPoints.Count - length, length);
      // The two averaged stylus points are converted to Points, with p1 earlier in the stroke than
      // p2.
      if (Toss != null) Toss(this, new TossEventArgs((Point)p1, (Point)p2, length));

      stylusPoints = null;
      Stylus.Capture(null);
      base.OnStylusUp(e);
    }

    /// <summary>
    /// This returns the mean X and Y of points[start] up to points[start + length - 1]; pressure
    /// and other stylus data are not averaged.
    /// </summary>
    public static StylusPoint PointFitAverage(Collection<StylusPoint> points, int start, int length)
    {
      StylusPoint avg = new StylusPoint(0, 0);
      int end = start + length;
      for (int i = start; i < end; i++)
      {
        avg.X += points[i].X;
        avg.Y += points[i].Y;
      }
      avg.X /= length;
      avg.Y /= length;
      return avg;
    }
  }
  /// <summary>
  /// Point1 and Point2 carry the earlier and later averaged positions, and Samples carries how many
  /// points went into each average.
  /// </summary>
  public class TossEventArgs : RoutedEventArgs
  {
    public Point Point1;
    public Point Point2;
    public int Samples;

    public TossEventArgs(Point point1, Point point2, int samples)
    {
      Point1 = point1;
      Point2 = point2;
      Samples = samples;
    }
  }
}
