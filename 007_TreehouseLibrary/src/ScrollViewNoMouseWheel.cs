using System.Windows.Controls;
using System.Windows.Input;

namespace TreehouseLibrary
{
    /// <summary>
    /// A ScrollViewer that does not scroll on the mouse wheel, so the wheel reaches the viewer,
    /// which zooms with it.
    /// </summary>
    public class ScrollViewNoMouseWheel : ScrollViewer
    {
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
        }
    }
}
