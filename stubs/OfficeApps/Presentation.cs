// Stand-in for the presentation program's automation class, found by its ProgId through
// CreateObject: it opens the presentation and "exports" a simple one-page PDF naming the source
// and the options.
using System.Runtime.InteropServices;

namespace OfficeApps
{
    /// <summary>
    /// Opens a presentation only to check that the file reads, then writes one A4 landscape page
    /// listing the chosen options instead of rendering slides, unlike PowerPoint.
    /// </summary>
    [ProgId("PowerPoint.Application")]
    public class PowerPointApplication
    {
        public PowerPointPresentations Presentations { get; } = new PowerPointPresentations();
        public void Quit() { }
    }

    public class PowerPointPresentations
    {
        public PowerPointPresentation Open(string FileName, int ReadOnly, int Untitled, int WithWindow)
        {
            return new PowerPointPresentation { FullName = OnePagePdf.Open(FileName) };
        }
    }

    public class PowerPointPresentation
    {
        private const int FixedFormatTypePdf = 2, PrintSlideRange = 4;

        public string FullName { get; set; }
        public PowerPointPrintOptions PrintOptions { get; } = new PowerPointPrintOptions();

        public void ExportAsFixedFormat(string Path, int FixedFormatType, int Intent, int FrameSlides, int HandoutOrder,
            int OutputType, int PrintHiddenSlides, PowerPointPrintRange PrintRange, int RangeType, string SlideShowName,
            bool IncludeDocProperties)
        {
            // Any format but PDF throws here, whereas PowerPoint also exports XPS.
            if (FixedFormatType != FixedFormatTypePdf)
                throw new System.ArgumentException("Only PDF export is supported.", nameof(FixedFormatType));
            OnePagePdf.Write(Path, OnePagePdf.A4Height, OnePagePdf.A4Width, new[]
            {
                "Presentation export of " + FullName,
                "Slides: " + (RangeType == PrintSlideRange ? PrintRange.Start + " to " + PrintRange.End : "all"),
                "Frame slides: " + (FrameSlides != 0) + ", hidden slides: " + (PrintHiddenSlides != 0),
                "Document properties: " + IncludeDocProperties,
                "Paper size: A4 landscape",
            });
        }

        public void Close() { }
    }

    public class PowerPointPrintOptions
    {
        public PowerPointPrintRanges Ranges { get; } = new PowerPointPrintRanges();
    }

    public class PowerPointPrintRanges
    {
        public PowerPointPrintRange Add(int Start, int End)
        {
            return new PowerPointPrintRange { Start = Start, End = End };
        }
    }

    public class PowerPointPrintRange
    {
        public int Start { get; set; }
        public int End { get; set; }
    }
}
