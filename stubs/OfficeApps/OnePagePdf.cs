// Stand-in helper for the office programs and the DWG/DXF program: writes the simple one-page PDF
// that each stand-in "exports", naming the source file and the options it was given.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace OfficeApps
{
    internal static class OnePagePdf
    {
        internal const double A4Width = 595.28, A4Height = 841.89;

        /// <summary>Writes a PDF of one page (width and height in points) with one text line per entry.</summary>
        internal static void Write(string path, double width, double height, IEnumerable<string> lines)
        {
            var text = new StringBuilder("BT /F1 11 Tf 40 " + Num(height - 50) + " Td 14 TL\n");
            foreach (string line in lines)
                text.Append("(" + line.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ") '\n");
            text.Append("ET");
            string[] objects =
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 " + Num(width) + " " + Num(height) + "] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
                "<< /Length " + Encoding.ASCII.GetByteCount(text.ToString()) + " >>\nstream\n" + text + "\nendstream",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Length; i++)
            {
                offsets.Add(Encoding.ASCII.GetByteCount(pdf.ToString()));
                pdf.Append((i + 1) + " 0 obj\n" + objects[i] + "\nendobj\n");
            }
            int xref = Encoding.ASCII.GetByteCount(pdf.ToString());
            pdf.Append("xref\n0 " + (objects.Length + 1) + "\n0000000000 65535 f \n");
            foreach (int offset in offsets)
                pdf.Append(offset.ToString("D10") + " 00000 n \n");
            pdf.Append("trailer\n<< /Size " + (objects.Length + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllText(path, pdf.ToString(), Encoding.ASCII);
        }

        /// <summary>The source must be there and readable, as when the program opens it.</summary>
        internal static string Open(string path)
        {
            File.ReadAllBytes(path);
            return Path.GetFullPath(path);
        }

        private static string Num(double value)
        {
            return value.ToString("0.##", CultureInfo.InvariantCulture);
        }
    }
}
