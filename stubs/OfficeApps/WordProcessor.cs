// Stand-in for the word processor's automation class, found by its ProgId through CreateObject:
// it opens the document and "exports" a simple one-page PDF naming the source and the options.
using System.Runtime.InteropServices;

namespace OfficeApps
{
    [ProgId("Word.Application")]
    public class WordApplication
    {
        public bool Visible { get; set; }
        public WordDocuments Documents { get; } = new WordDocuments();
        /// <summary>
        /// Empty here; Word's Quit ends the application.
        /// </summary>
        public void Quit() { }
    }

    public class WordDocuments
    {
        public WordDocument Open(string FileName, bool ConfirmConversions, bool ReadOnly)
        {
            return new WordDocument { FullName = OnePagePdf.Open(FileName) };
        }
    }

    public class WordDocument
    {
        private const int ExportFormatPdf = 17, ExportFromTo = 3;

        public string FullName { get; set; }

        public void ExportAsFixedFormat(string OutputFileName, int ExportFormat, bool OpenAfterExport, int OptimizeFor,
            int Range, int From, int To, int Item, bool IncludeDocProps)
        {
            if (ExportFormat != ExportFormatPdf)
                throw new System.ArgumentException("Only PDF export is supported.", nameof(ExportFormat));
            OnePagePdf.Write(OutputFileName, OnePagePdf.A4Width, OnePagePdf.A4Height, new[]
            {
                "Word processor export of " + FullName,
                "Pages: " + (Range == ExportFromTo ? From + " to " + To : "all"),
                "Document properties: " + IncludeDocProps,
                "Paper size: A4",
            });
        }

        /// <summary>
        /// Empty here and SaveChanges is ignored; Word closes the document and saves it when asked.
        /// </summary>
        public void Close(bool SaveChanges) { }
    }
}
