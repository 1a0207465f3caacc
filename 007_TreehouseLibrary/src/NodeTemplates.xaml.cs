using System.Windows;
using System.Windows.Controls;

namespace TreehouseLibrary
{
    /// <summary>
    /// The dictionary of node templates, brushes and storyboards (NodeTemplates.xaml). A node's
    /// expander toggle hands its clicks on to the viewer that shows the node.
    /// </summary>
    public partial class NodeTemplates : ResourceDictionary
    {
        public NodeTemplates()
        {
            InitializeComponent();
        }

        private void ShowHideExpander_Checked(object sender, RoutedEventArgs e)
        {
            ((sender as CheckBox)?.TemplatedParent as VisualTreeNode)?.ParentWindow?.ShowHideExpander_Checked(sender, e);
        }

        private void ShowHideExpander_Unchecked(object sender, RoutedEventArgs e)
        {
            ((sender as CheckBox)?.TemplatedParent as VisualTreeNode)?.ParentWindow?.ShowHideExpander_Unchecked(sender, e);
        }
    }
}
