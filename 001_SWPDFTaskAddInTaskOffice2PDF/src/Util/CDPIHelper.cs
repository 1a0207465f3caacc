using System;
using System.Drawing;

namespace SWPDFTaskAddIn.Task.Office2PDF.Util
{
    /// <summary>Scales sizes designed at 96 DPI to the screen's DPI.</summary>
    public static class CDPIHelper
    {
        public static int scaleY(int y)
        {
            using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
            {
                return (int)Math.Round(y * g.DpiY / 96f);
            }
        }
    }
}
