/*
 * Tracks whether the user is currently using touch/stylus or the mouse and exposes the answer as
 * the bindable Touch dependency property. The constructor hooks preview events on the given
 * element. A stylus-down sets Touch true and resets a move counter. Mouse moves that did not come
 * from a stylus increment the counter.
 */
using System;
using System.Windows;
using System.Windows.Input;
using TreehouseModel;

namespace TreehouseLibrary
{
    public class InterfaceChooser : DependencyObject
    {
        public static DependencyProperty MouseProperty =
            DependencyProperty.Register("Mouse", typeof(Boolean), typeof(InterfaceChooser));

        public Boolean Mouse
        {
            get { return (Boolean)GetValue(MouseProperty); }
            set { SetValue(MouseProperty, value); }
        }

        public static DependencyProperty TouchProperty =
            DependencyProperty.Register("Touch", typeof(Boolean), typeof(InterfaceChooser));

        public Boolean Touch
        {
            get { return (Boolean)GetValue(TouchProperty); }
            set { SetValue(TouchProperty, value); }
        }

        private int mouseMoveCount;

        public InterfaceChooser(UIElement element)
        {
            element.PreviewMouseMove += new MouseEventHandler(element_PreviewMouseMove);
            element.PreviewStylusDown += new StylusDownEventHandler(element_PreviewStylusDown);
        }

        private void element_PreviewStylusDown(object sender, StylusDownEventArgs e)
        {
            TouchEvent();
        }

        private void element_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Stylus input also raises promoted mouse events whose StylusDevice is non-null, so
            // only real mouse moves reach MouseEvent.
            if (e.StylusDevice == null)
            {
                MouseEvent();
            }
        }

        public void TouchEvent()
        {
            Touch = true;
            mouseMoveCount = 0;
        }

        public void MouseEvent()
        {
            mouseMoveCount += 1;
            // After a touch, the first two mouse moves leave Touch true and the third sets it
            // false.
            if (mouseMoveCount > 2)
            {
                Touch = false;
            }
        }

    }
}
