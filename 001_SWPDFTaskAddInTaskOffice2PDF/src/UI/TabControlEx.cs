using System.Windows.Forms;

namespace SWPDFTaskAddIn.Task.Office2PDF.UI
{
    /// <summary>The tab control of the option pages.</summary>
    public class TabControlEx : TabControl
    {
    }
}
