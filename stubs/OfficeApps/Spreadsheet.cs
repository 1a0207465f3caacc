// Stand-in for the spreadsheet program's automation class, found by its ProgId through
// CreateObject: it opens the workbook and "exports" a simple one-page PDF naming the source and
// the options.
using System.Runtime.InteropServices;

namespace OfficeApps
{
    [ProgId("Excel.Application")]
    public class ExcelApplication
    {
        public bool DisplayAlerts { get; set; }
        public ExcelWorkbooks Workbooks { get; } = new ExcelWorkbooks();
        public void Quit() { }
    }

    public class ExcelWorkbooks
    {
        public ExcelWorkbook Open(string Filename)
        {
            return new ExcelWorkbook { FullName = OnePagePdf.Open(Filename) };
        }
    }

    public class ExcelWorkbook
    {
        private const int TypePdf = 0;

        public string FullName { get; set; }

        /// <summary>From and To of 0 export every sheet.</summary>
        public void ExportAsFixedFormat(int Type, string Filename, int Quality, bool IncludeDocProperties,
            bool IgnorePrintAreas, int From, int To)
        {
            if (Type != TypePdf)
                throw new System.ArgumentException("Only PDF export is supported.", nameof(Type));
            OnePagePdf.Write(Filename, OnePagePdf.A4Width, OnePagePdf.A4Height, new[]
            {
                "Spreadsheet export of " + FullName,
                "Sheets: " + (From > 0 ? From + " to " + To : "all"),
                "Document properties: " + IncludeDocProperties,
                "Ignore print areas: " + IgnorePrintAreas,
                "Paper size: A4",
            });
        }

        public void Close(bool SaveChanges) { }
    }
}
