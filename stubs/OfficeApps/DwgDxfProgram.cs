// Stand-in for the DWG/DXF program's automation class, found by its ProgId through CreateObject:
// it opens the drawing and "prints" a simple one-page PDF naming the source, the sheets chosen and
// the paper size.
using System.Runtime.InteropServices;

namespace OfficeApps
{
    [ProgId("DwgDxf.Application")]
    public class DwgDxfApplication
    {
        public bool Visible { get; set; }
        public DwgDxfDocument OpenDocument(string FileName)
        {
            return new DwgDxfDocument { FullName = OnePagePdf.Open(FileName) };
        }
        public void Quit() { }
    }

    public class DwgDxfDocument
    {
        private const int UnitMillimeters = 8, UnitInches = 11;

        public string FullName { get; set; }

        /// <summary>
        /// No sheet names print every sheet. Width and height are in the unit given (8 millimeters,
        /// 11 inches); paperName names a standard size when standardPaper is set.
        /// </summary>
        public void PrintToPdf(string OutputFileName, string[] SheetNames, bool StandardPaper, string PaperName,
            double Width, double Height, int Unit)
        {
            double pointsPerUnit = Unit == UnitInches ? 72.0 : Unit == UnitMillimeters ? 72.0 / 25.4 : 0;
            if (pointsPerUnit == 0 || Width <= 0 || Height <= 0)
                throw new System.ArgumentException("Invalid paper size " + Width + " x " + Height + " (unit " + Unit + ").");
            OnePagePdf.Write(OutputFileName, Width * pointsPerUnit, Height * pointsPerUnit, new[]
            {
                "DWG/DXF export of " + FullName,
                "Sheets: " + (SheetNames == null || SheetNames.Length == 0 ? "all" : string.Join(", ", SheetNames)),
                "Paper size: " + (StandardPaper ? PaperName + " " : "custom ") + Width + " x " + Height + (Unit == UnitInches ? " in" : " mm"),
            });
        }

        public void Close() { }
    }
}
