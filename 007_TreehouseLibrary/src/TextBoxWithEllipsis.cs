/*
 * Keeps the whole text in longText and, while ellipsis is enabled and the box is not focused, puts
 * a cut copy ending in an ellipsis into Text so it fits the width. The TextChanged handler records
 * edits into longText only while showingShort is false, so the cut copy never overwrites the kept
 * text. Focus puts the whole text back; losing focus, resizing and loading cut it again.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TreehouseLibrary
{
    /// <summary>
    /// A TextBox that, while IsEllipsisEnabled and not focused, shows its text cut to the box's
    /// width with a trailing ellipsis. The whole text is kept, and focusing the box shows it
    /// again. With UseLongTextForToolTip a cut text gets the whole text as tool tip.
    /// </summary>
    public class TextBoxWithEllipsis : TextBox
    {
        private string longText = "";
        private bool showingShort;

        public TextBoxWithEllipsis()
        {
            // While a cut copy is shown, Text changes come from SetShown and must not replace the
            // kept text.
            TextChanged += (s, e) => { if (!showingShort) longText = Text; };
            SizeChanged += (s, e) => Shorten();
            Loaded += (s, e) => Shorten();
        }

        public bool IsEllipsisEnabled { get; set; }
        public bool UseLongTextForToolTip { get; set; }

        protected override void OnGotKeyboardFocus(System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            SetShown(longText, false);
            base.OnGotKeyboardFocus(e);
        }

        protected override void OnLostKeyboardFocus(System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            Shorten();
        }

        private void Shorten()
        {
            if (!IsEllipsisEnabled || IsKeyboardFocused || ActualWidth <= 0)
                return;
            // The room for text is the width minus padding, borders and a fixed 6 units; for
            // example, width 100 with padding 2+2 and border 1+1 leaves 88.
            double room = ActualWidth - Padding.Left - Padding.Right - BorderThickness.Left - BorderThickness.Right - 6;
            string shown = longText;
            if (Measure(shown) > room)
            {
                int length = longText.Length;
                // Drops one character at a time until the prefix plus the ellipsis fits; at length
                // 0 only the ellipsis is shown, even if it is still too wide.
                while (length > 0 && Measure(longText.Substring(0, length) + "\u2026") > room)
                    length--;
                shown = longText.Substring(0, length) + "\u2026";
            }
            SetShown(shown, shown != longText);
            if (UseLongTextForToolTip && shown != longText)
                ToolTip = longText;
        }

        private void SetShown(string text, bool isShort)
        {
            // Set before the Text assignment so that the TextChanged handler, which runs during
            // that assignment, already sees whether the new text is a cut copy.
            showingShort = isShort;
            if (Text != text)
                Text = text;
            showingShort = isShort;
        }

        private double Measure(string text)
        {
            // Measures with the box's current font and DPI, and counts trailing spaces toward the
            // width.
            return new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection, new Typeface(FontFamily, FontStyle, FontWeight, FontStretch),
                FontSize, Foreground, VisualTreeHelper.GetDpi(this).PixelsPerDip).WidthIncludingTrailingWhitespace;
        }
    }
}
