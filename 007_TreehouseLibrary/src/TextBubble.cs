/*
 * Implements a speech-bubble control that shows text, draws a small arrow at one of four corners,
 * and shows a close button on the side opposite the arrow. The three dependency properties feed
 * UpdateArrowLocation, which sets the arrow opacities and button visibility together. Hiding goes
 * through SetHidden from three paths: the timed fade started by HideAfter, the close button, and
 * moving the pointer 75 units or more from where it left the bubble. Entering the bubble cancels
 * any pending fade and restores full opacity. ParentWindow must be set before the pointer first
 * leaves, because leaving subscribes to its MouseMove.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace TreehouseLibrary
{
    public partial class TextBubble : UserControl
    {
        public enum ArrowLocations
        {
            TopLeft,
            TopRight,
            BottomLeft,
            BottomRight
        }

        /// <summary>
        /// Each property has a change callback and AffectsRender and AffectsMeasure, so values set
        /// by binding, style or SetValue also reach the visuals. Text defaults to null,
        /// ArrowLocation to TopLeft and ShowCloseButton to true.
        /// </summary>
        public static DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextBubble), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnTextChange), null) { AffectsRender = true, AffectsMeasure = true });
        public static DependencyProperty ArrowLocationProperty = DependencyProperty.Register("ArrowLocation", typeof(ArrowLocations), typeof(TextBubble), new FrameworkPropertyMetadata(ArrowLocations.TopLeft, new PropertyChangedCallback(OnArrowLocationChange), null) { AffectsRender = true, AffectsMeasure = true });
        public static DependencyProperty ShowCloseButtonProperty = DependencyProperty.Register("ShowCloseButton", typeof(bool), typeof(TextBubble), new FrameworkPropertyMetadata(true, new PropertyChangedCallback(ShowCloseButtonChange), null) { AffectsRender = true, AffectsMeasure = true });

        /// <summary>
        /// The running fade storyboard, kept so a later HideAfter or the pointer entering can stop
        /// it; null when no fade is pending.
        /// </summary>
        System.Windows.Media.Animation.Storyboard hidingAnimation;
        /// <summary>
        /// Pointer position, relative to this bubble, when it left; WindowMouseMoved measures
        /// distance from here in the same coordinate space.
        /// </summary>
        System.Windows.Point mouseLeaveLocation;
        /// <summary>
        /// True while WindowMouseMoved is attached to ParentWindow.MouseMove, so repeated leaves
        /// subscribe only once; SetHidden clears it.
        /// </summary>
        bool registeredMouseListener;
        /// <summary>
        /// Set on leave and cleared on enter; the window listener only fades the bubble while this
        /// is true.
        /// </summary>
        bool mouseLeft;

        /// <summary>
        /// Tells the text bubble where to look to register "mouse moved" type events
        /// </summary>
        public VisualTreeViewer ParentWindow { get; set; }

        public TextBubble()
        {
            //the actual visuals for this speech bubble are defined
            //in textbubble.xaml
            //Visual Studio compiles this xaml down into code for us
            InitializeComponent();
        }

        /// <summary>
        /// Raised from SetHidden after Visibility becomes Hidden, whichever path caused the hide.
        /// </summary>
        public event EventHandler BubbleHidden;

        #region TextDependencyProperty : The text that will be shown inside the bubble

        private static void OnTextChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TextBubble)d).bubbleTextBlock.Text = (string)e.NewValue;
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { 
                SetValue(TextProperty, value);
                this.bubbleTextBlock.Text = value;
            }
        }
        #endregion

        #region location of the arrow inside the bubble
        private static void OnArrowLocationChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TextBubble)d).UpdateArrowLocation();
        }

        /// <summary>
        /// Gets/sets where the text bubble should display its little arrow poitner
        /// </summary>
        public ArrowLocations ArrowLocation
        {
            get { return (ArrowLocations)GetValue(ArrowLocationProperty); }
            set { 
                SetValue(ArrowLocationProperty, value);
                UpdateArrowLocation();
            }
        }

        /// <summary>
        /// Displays or shows the little arrow that points at its parent element
        /// </summary>
        private void UpdateArrowLocation()
        {
            // Hidden, unlike Collapsed, keeps the button's layout space, so toggling it does not
            // shift the bubble's contents.
            var closeButtonVisibility = ShowCloseButton ? Visibility.Visible : Visibility.Hidden;
            switch (ArrowLocation)
            {
                // The close button always goes on the side opposite the arrow's horizontal side:
                // left arrows use the right button and right arrows the left one. The other button
                // is forced Hidden even when ShowCloseButton is true.
                case ArrowLocations.TopLeft:
                    TopLeftArrow.Opacity = 1;
                    TopRightArrow.Opacity = 0;
                    BottomLeftArrow.Opacity = 0;
                    BottomRightArrow.Opacity = 0;

                    LeftCloseButton.Visibility = Visibility.Hidden;
                    RightCloseButton.Visibility = closeButtonVisibility;
                    break;
                case ArrowLocations.TopRight:
                    TopLeftArrow.Opacity = 0;
                    TopRightArrow.Opacity = 1;
                    BottomLeftArrow.Opacity = 0;
                    BottomRightArrow.Opacity = 0;

                    LeftCloseButton.Visibility = closeButtonVisibility;
                    RightCloseButton.Visibility = Visibility.Hidden;
                    break;
                case ArrowLocations.BottomLeft:
                    TopLeftArrow.Opacity = 0;
                    TopRightArrow.Opacity = 0;
                    BottomLeftArrow.Opacity = 1;
                    BottomRightArrow.Opacity = 0;

                    LeftCloseButton.Visibility = Visibility.Hidden;
                    RightCloseButton.Visibility = closeButtonVisibility;
                    break;
                case ArrowLocations.BottomRight:
                    TopLeftArrow.Opacity = 0;
                    TopRightArrow.Opacity = 0;
                    BottomLeftArrow.Opacity = 0;
                    BottomRightArrow.Opacity = 1;

                    LeftCloseButton.Visibility = closeButtonVisibility;
                    RightCloseButton.Visibility = Visibility.Hidden;
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region ShowCloseButton : defines whether the little X in the corner is shown.  Default is shown
        /// <summary>
        /// Routes through UpdateArrowLocation because button visibility depends on both this flag
        /// and the arrow side.
        /// </summary>
        private static void ShowCloseButtonChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TextBubble)d).UpdateArrowLocation();
        }

        public bool ShowCloseButton
        {
            get { return (bool)GetValue(ShowCloseButtonProperty); }
            set { 
                SetValue(ShowCloseButtonProperty, value);
                UpdateArrowLocation();
            }
        }
        #endregion

        #region fading when mouse leaves

        /// <summary>
        /// Animates the text bubble hiding after a given duration
        /// </summary>
        public void HideAfter(double secondsUntilHide)
        {
            //correct for animation time delay
            secondsUntilHide = Math.Max(0, secondsUntilHide - 1.2);
            //convert my one parameter, into two that Storyboard asks for
            int seconds = (int)Math.Floor(secondsUntilHide);
            // Example: HideAfter(5) leaves 3.8, giving 3 s and roughly 800 ms (truncation can drop
            // a millisecond), so the 1.2 s fade starts at 3.8 s and ends at 5 s. Any value of 1.2
            // or less starts the fade at once and still takes 1.2 s.
            int milliseconds = (int)((secondsUntilHide - seconds) * 1000);

            //just in case
            if (hidingAnimation != null)
            {
                // Stopping the previous storyboard removes its animated Opacity, so the new fade
                // starts from the property's base value. This works only because every storyboard
                // here is begun as controllable.
                hidingAnimation.Stop(this);
            }

            // Create new Storyboard
            System.Windows.Media.Animation.Storyboard storyboard = new System.Windows.Media.Animation.Storyboard();
            //fade bubble over the course of 1.2 seconds
            System.Windows.Media.Animation.DoubleAnimation animateOpacity = new System.Windows.Media.Animation.DoubleAnimation(0, new Duration(new TimeSpan(0, 0, 0, 1, 200)));
            // BeginTime delays the fade inside the storyboard, so the whole hide is one Begin call
            // and can be cancelled as a unit.
            animateOpacity.BeginTime = new TimeSpan(0, 0, 0, seconds, milliseconds);
            System.Windows.Media.Animation.Storyboard.SetTargetProperty(animateOpacity, new PropertyPath(OpacityProperty));
            //ask to be informed when the fade ends, but there's no Timeline.Destroyed like I'd expect
            animateOpacity.Completed += opac_Completed;
            storyboard.Children.Add(animateOpacity);
            // Passing true makes the storyboard controllable; without it, the Stop calls here and
            // in OnMouseEnter would have no effect.
            storyboard.Begin(this, true);
            hidingAnimation = storyboard;
        }

        /// <summary>
        /// Hides the bubble once the opacity fade finishes, detaching the window listener and
        /// raising BubbleHidden.
        /// </summary>
        private void opac_Completed(object sender, EventArgs e)
        {
            SetHidden();
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            // Stopping removes the animation's hold on Opacity; the assignment below then also
            // undoes any partial fade from WindowMouseMoved.
            if (hidingAnimation != null)
            {
                hidingAnimation.Stop(this);
                hidingAnimation = null;
            }
            mouseLeft = false;
            Opacity = 1;
        }

        private double Distance(Point p1, Point p2)
        { 
            return Math.Sqrt(Math.Pow(p1.X - p2.X, 2) + Math.Pow(p1.Y - p2.Y, 2));
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            mouseLeaveLocation = e.GetPosition(this);
            mouseLeft = true;
            if (!registeredMouseListener)
            {
                // The window is used rather than this control because the bubble stops receiving
                // MouseMove once the pointer is outside it.
                ParentWindow.MouseMove += WindowMouseMoved;
                registeredMouseListener = true;
            }
            base.OnMouseLeave(e);
        }

        private void WindowMouseMoved(object sender, MouseEventArgs e)
        {
            if (mouseLeft)
            {
                var dist = Distance(mouseLeaveLocation, e.GetPosition(this));
                // Opacity falls linearly over 75 units: 30 units away gives 1 - 30/75 = 0.6, and
                // 75 or more clamps to 0 and hides the bubble.
                var percentKeep = Math.Max(0, 1.0 - dist / 75);
                if (percentKeep <= 0)
                {
                    SetHidden();
                }
                // This runs after SetHidden too, so a hidden bubble is left with Opacity 0.
                Opacity = percentKeep;
            }
            
        }

        private void SetHidden()
        {
            // Detaching here means the next leave subscribes again, and the hidden bubble no
            // longer reacts to window movement.
            if (registeredMouseListener)
            {
                ParentWindow.MouseMove -= WindowMouseMoved;
                registeredMouseListener = false;
            }
            Visibility = Visibility.Hidden;
            if (BubbleHidden != null)
            {
                BubbleHidden.Invoke(this, EventArgs.Empty);
            }
        }
        #endregion

        /// <summary>
        /// The button takes the same SetHidden path as the fades, so the listener is detached and
        /// BubbleHidden fires.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            SetHidden();
        }
    }
}
