/*
 * A user control holding a horizontal strip of drawing nodes, each a VisualTreeNode kept in a
 * dictionary keyed by its Configuration. Adding or removing a drawing updates the stack panel and
 * the scroller. Removing the last drawing closes the drawer if it is open. The height comes from
 * the parent node through SetParentHeight and feeds ClipRect and DrawerHeight, and ShowDrawer
 * pushes that height into the opening animation. The control is its own DataContext, so its XAML
 * binds to these properties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using TreehouseModel;

namespace TreehouseLibrary
{
  public partial class DrawingDrawer : UserControl, INotifyPropertyChanged
  {
    private double parentHeight = 0;
    /// <summary>
    /// Each configuration maps to the single node shown for it in DrawingStack.
    /// </summary>
    private DocumentNode parentNode;
    /// <summary>
    /// Configuration-to-data mapping
    /// </summary>
    private Dictionary<Configuration, VisualTreeNode> drawings = new Dictionary<Configuration, VisualTreeNode>();

    public event PropertyChangedEventHandler PropertyChanged;
    public void Notify(string propName)
    {
      if (PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(propName));
    }

    public Dictionary<Configuration, VisualTreeNode> Drawings { get { return drawings; } }

    public void SetParentHeight(VisualTreeNode vtn)
    {
      // A zero ActualHeight, as before layout, is ignored so an earlier height is kept.
      if (vtn.ActualHeight == 0)
        return;
      parentHeight = vtn.ActualHeight;
      // Stacked instances shorten the usable height: an ActualHeight of 100 with three instances
      // gives 90, so DrawerHeight is 115 and ClipRect is 25 wide and 90 high.
      if (vtn.InstanceCount == 2) {
        parentHeight -= 5;
      } else if (vtn.InstanceCount >= 3) {
        parentHeight -= 10;
      }
      // ClipRect is computed on read, so the binding is told to fetch it again.
      Notify("ClipRect");
    }

    private FrameworkElement animatingElement;

    public bool CanBeSeen
    {
      // Both this control and its inner border must be Visible for the drawer to count as seen.
      get { return Visibility == Visibility.Visible && OutsideBorder.Visibility == Visibility.Visible; }
    }

    public Rect ClipRect
    {
      // The rectangle's left edge depends on the wide or narrow layout chosen at construction or
      // by ShowDrawer.
      get { return new Rect(isWide ? 387 : 200, 10, 25, parentHeight); }
    }

    public double DrawerHeight
    {
      get { return parentHeight + 25; }
    }

    #region Constructors
  
    public DrawingDrawer(DocumentNode parentNode, bool wide)
    {
      isWide = wide;
      this.parentNode = parentNode;
      // DataContext is set before InitializeComponent so the XAML bindings resolve against this
      // control.
      this.DataContext = this;
      InitializeComponent();

      animatingElement = OutsideBorder;
      SetHiddenProperties();
    }
    
    #endregion Constructors

    private void UpdateDrawerScroller()
    {
      Thickness t = drawingScroller.Margin;
      // A horizontal scroll bar is shown only when more than one drawing is present, and the
      // bottom margin of 10 is dropped when the bar is shown.
      if (drawings.Count > 1)
      {
        drawingScroller.HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;
        t.Bottom = 0;
      }
      else
      {
        drawingScroller.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
        t.Bottom = 10;
      }
      drawingScroller.Margin = t;
    }

    public void AddDrawing(Configuration dwgConfig, ChildComponent childComp, VisualSubTree vst)
    {
      VisualTreeNode vtn = new VisualTreeNode(dwgConfig, childComp, vst);
      // Indexer assignment stores the node under its configuration without throwing on a repeated
      // key.
      drawings[dwgConfig] = vtn;

      vtn.Margin = new System.Windows.Thickness(0, 0, 10, 0);

      DrawingStack.Children.Add(vtn);

      UpdateDrawerScroller();

      // Scrolling to the right end keeps the newly added drawing in view.
      drawingScroller.ScrollToRightEnd();
    }
    public void RemoveDrawing(Configuration dwgConfig)
    {
      VisualTreeNode vtn = null;
      if (!drawings.TryGetValue(dwgConfig, out vtn))
        throw new Exception(Application.Current.FindResource("There is no node for this drawing.").ToString());

      DrawingStack.Children.Remove(vtn);
      // The node is disconnected after it leaves the stack and before its dictionary entry is
      // dropped.
      vtn.SetDisconnected();
      drawings.Remove(dwgConfig);
      UpdateDrawerScroller();

      // The drawer closes itself only when it is open and its last drawing has gone.
      if (DrawingStack.Children.Count == 0 && IsShown)
      {
        HideDrawer(isWide);
      }
    }

    private bool shown;
    private bool isWide;
    public bool IsShown { get { return shown; } }

    public void ShowDrawer(bool wide)
    {
      isWide = wide;
      Storyboard s = (Storyboard) this.FindResource(wide ? "OpenWideAnimation" : "OpenAnimation");
      // The named height animation gets DrawerHeight as its target before the storyboard starts,
      // so the drawer opens to the current parent height.
      foreach (System.Windows.Media.Animation.Timeline anim in s.Children)
      {
        if (anim.Name == (wide ? "HeightWideAnim" : "HeightAnim"))
        {
          (anim as System.Windows.Media.Animation.DoubleAnimation).To = DrawerHeight;
          break;
        }
      }
      s.Begin(this);
      shown = true;
    }
    public void HideDrawer(bool wide)
    {
      Storyboard s = (Storyboard) this.FindResource(wide ? "CloseWideAnimation" : "CloseAnimation");
      s.Begin(this);
      shown = false;
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
      HideDrawer(isWide);
    }

    private void SetHiddenProperties()
    {
      // The hidden state leaves a 5-high, invisible border offset 10 from the top.
      OutsideBorder.MaxWidth = 210;
      OutsideBorder.Height = 5;
      OutsideBorder.Margin = new Thickness(0, 10, 0, 0);
      OutsideBorder.Visibility = Visibility.Hidden;
    }
    private void SetShownProperties()
    {
      OutsideBorder.MaxWidth = 200;
      OutsideBorder.Height = 117;
      OutsideBorder.Margin = new Thickness(0, 0, 0, 0);
      OutsideBorder.Visibility = Visibility.Visible;
    }
  }
}
