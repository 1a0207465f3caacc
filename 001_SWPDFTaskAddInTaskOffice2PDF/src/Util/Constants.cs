using System.Collections.Generic;

namespace SWPDFTaskAddIn.Task.Office2PDF.Util
{
    public static class Constants
    {
        public enum ScriptType
        {
            DWGDXFToPDF,
            Office2PDF
        }

        /// <summary>
        /// The date formats that an output path may name as &lt;#format#&gt;, by key. Key 0 is the
        /// default for a format that is not listed.
        /// </summary>
        public static readonly Dictionary<int, string> dateFormatMap = new Dictionary<int, string>
        {
            { 0, "yyyy-MM-dd" },
            { 1, "yyyyMMdd" },
            { 2, "dd-MM-yyyy" },
            { 3, "MM-dd-yyyy" },
            { 4, "yyyy-MM-dd_HH-mm-ss" },
        };
    }
}
