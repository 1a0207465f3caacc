/*
 * Builds a centred, bordered, nearly opaque white box with a bold wrapping headline and a wrapping
 * second line below it. It exposes the text of both lines, and the visibility of the second, as
 * plain properties that write straight through to the two TextBlocks.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TreehouseLibrary
{
    /// <summary>
    /// The panel shown over the view while a tree is read, imported or exported: a message and an
    /// optional sub-message that the file interface updates as it goes.
    /// </summary>
    public class WaitDisplay : UserControl
    {
        private readonly TextBlock waitMessage = new TextBlock { FontSize = 16, FontWeight = FontWeights.Bold, TextWrapping = TextWrapping.Wrap };
        private readonly TextBlock subMessage = new TextBlock { Margin = new Thickness(0, 8, 0, 0), TextWrapping = TextWrapping.Wrap };

        public WaitDisplay()
        {
            var panel = new StackPanel { Margin = new Thickness(20) };
            panel.Children.Add(waitMessage);
            panel.Children.Add(subMessage);
            // Alpha 230 of 255 lets what lies under the panel show faintly; MaxWidth 500 together
            // with wrapping keeps long messages within that width.
            Content = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(230, 255, 255, 255)),
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(1),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                MaxWidth = 500,
                Child = panel
            };
        }

        public string WaitMessage
        {
            get { return waitMessage.Text; }
            set { waitMessage.Text = value; }
        }

        public string SubMessage
        {
            get { return subMessage.Text; }
            set { subMessage.Text = value; }
        }

        /// <summary>
        /// Collapsed removes the sub-message from layout along with its 8-unit top margin, while
        /// Hidden keeps its space.
        /// </summary>
        public Visibility SubMessageVisibility
        {
            get { return subMessage.Visibility; }
            set { subMessage.Visibility = value; }
        }
    }
}
