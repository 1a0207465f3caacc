using System.Drawing;
using System.Windows.Forms;

namespace TreehouseLibrary
{
    /// <summary>
    /// The print preview of the tree: a Windows Forms preview opened large enough to read the
    /// page, whose toolbar the caller trims.
    /// </summary>
    public class CustomPrintPreviewDialog : PrintPreviewDialog
    {
        public CustomPrintPreviewDialog()
        {
            Size = new Size(800, 900);
            StartPosition = FormStartPosition.CenterScreen;
            UseAntiAlias = true;
        }
    }
}
