/*
 * Shows a modal message with a list of detail lines beneath it. Show creates the window, adds each
 * detail in list order as its own TextBlock in ExpandedContent, and blocks until OK closes it;
 * localized resources are loaded when the window loads.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SW.Common.Helpers;

namespace DORVODOR
{
    public partial class ExpandableMessageBox : Window
    {
        public ExpandableMessageBox(string message)
        {
            InitializeComponent();
            MessageText.Text = message;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public void AddExpandableContent(string text)
        {
            var textBlock = new TextBlock
            {
                Text = text,
                FontWeight = FontWeights.Regular,
                Margin = new Thickness(10, 2, 0, 2),
                Foreground = Brushes.Black
            };
            ExpandedContent.Children.Add(textBlock);
        }


        /// <summary>
        /// The details list must not be null; an empty list shows the message alone.
        /// </summary>
        public static void Show(string message, List<string> details)
        {
            var expandableMessageBox = new ExpandableMessageBox(message);
            foreach (var detail in details)
            {
                expandableMessageBox.AddExpandableContent(detail);
            }
            expandableMessageBox.ShowDialog();
     
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ResourceHelper.LoadResources(this.Resources);
        }
    }
}
