/*
 * Shows a short caption in its own window next to a control and closes it after three seconds or
 * when its close button is clicked. The constructor converts the control's top-left corner to
 * screen coordinates, places the window on the chosen side, and then starts a one-shot timer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace TreehouseLibrary
{
    /// <summary>
    /// Summary description for BalloonMessage.
    /// </summary>
    public partial class BalloonMessage : System.Windows.Window
    {
        public BalloonMessage(Control control, string caption, Position position)
        {
            this.InitializeComponent();
            this.bubbleTextBlock.Text = caption;
            const int positionOffset = 2;
            Point point = GetControlPosition(control);

            // With Position.Left, the window's left edge sits 2 units left of the control's
            // horizontal center. Otherwise its right edge lines up with the control's right edge
            // plus 1, because positionOffset / 2 is integer division.
            if (position == Position.Left)
                this.Left = point.X + (control.ActualWidth / 2) - positionOffset;
            else
                this.Left = point.X - this.Width + control.ActualWidth + (positionOffset / 2);

            this.Top = point.Y + (control.ActualHeight / 2);
            this.StartCloseTimer();
        }

        private static Point GetControlPosition(Control control)
        {
            // PointToScreen returns device pixels, and the transform turns them into the
            // device-independent units that Window.Left and Top use.
            Point point = control.PointToScreen(new Point(0, 0));
            return PresentationSource.FromVisual(control).CompositionTarget.TransformFromDevice.Transform(point);
        }

        private void DoubleAnimationCompleted(object sender, EventArgs e)
        {
            // Leaves the balloon open while the pointer is over it.
            if (!this.IsMouseOver)
                this.Close();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void StartCloseTimer()
        {
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = System.TimeSpan.FromSeconds(3);
            timer.Tick += new EventHandler(TimerTick);
            timer.Start();
        }

        private void TimerTick(object sender, EventArgs e)
        {
            DispatcherTimer timer = (DispatcherTimer)sender;
            timer.Stop();
            timer.Tick -= new EventHandler(TimerTick);
            this.Close();
        }
        public enum Position
        {
            Left,
            Right
        }
    }
}
