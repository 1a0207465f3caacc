using System.Windows.Controls;

namespace Treehouse_Properties
{
    /// <summary>
    /// The default properties (title, subject, author, keywords, comments) of the nodes the
    /// properties dialog shows, bound to its MergedDefaultProperties; a value that differs between
    /// the nodes shows in grey italics, and typing a value sets it for all of them.
    /// </summary>
    public partial class DefaultPropertiesTabMergedView : UserControl
    {
        public DefaultPropertiesTabMergedView()
        {
            InitializeComponent();
        }
    }
}
