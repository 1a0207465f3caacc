/*
 * Exports the open tree to a new .xlsx workbook in the temp folder and then starts that file. The
 * constructor does all the work. OpenInExcelDialog picks the layout. AddStructure (tree order) or
 * CountParts (totals per configuration) fills a list of row arrays. WriteRows turns those arrays
 * into cells, adding previews from EncodePng in an extra first column when the settings ask for
 * them. Any exception while building, saving or starting the file ends in an error box naming the
 * file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using ClosedXML.Excel;
using TreehouseLibrary;
using TreehouseModel;

namespace TreehouseExcelExporter
{
    /// <summary>
    /// Writes the tree to an Excel workbook and opens it. OpenInExcelDialog chooses between the
    /// indented structure (one row per component, with its level and quantity in its parent) and
    /// the parts only (each part configuration once, with its total quantity in the tree). File
    /// images go beside the rows when the settings ask for them.
    /// </summary>
    public class ExcelExporter
    {
        private const double ImageRowHeight = 60;

        public ExcelExporter(DocumentNode root, CppInterface clientInterface)
        {
            VisualTreeViewer viewer = clientInterface.VisualTreeViewer;
            // The viewer's root configuration wins over the document's active one; if both are
            // null, the method returns without showing the dialog.
            Configuration rootConfig = viewer.VisualTree.RootConfiguration ?? root.GetConfiguration(root.ActiveConfiguration);
            var dialog = new OpenInExcelDialog { Owner = Window.GetWindow(viewer) };
            if (rootConfig == null || dialog.ShowDialog() != true)
                return;

            bool partsOnly = dialog.OpenPartsOnlyRadio.IsChecked == true;
            bool images = viewer.Settings.IncludeFileImagesWhenSavingToExcel;
            // Example: a root named Frame exported as parts becomes Frame parts.xlsx in the temp
            // folder.
            string file = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(root.Name) + (partsOnly ? " parts" : " structure") + ".xlsx");
            try
            {
                using (var workbook = new XLWorkbook())
                {
                    IXLWorksheet sheet = workbook.Worksheets.Add(partsOnly ? "Parts" : "Structure");
                    var rows = new List<object[]>();
                    if (partsOnly)
                    {
                        var totals = new Dictionary<Configuration, long>();
                        CountParts(rootConfig, 1, totals);
                        foreach (var part in totals)
                            rows.Add(new object[] { part.Key.Document, part.Key.Name, part.Value });
                        WriteRows(sheet, new[] { "Name", "Configuration", "Quantity", "File Name", "Type", "Path" }, rows, images, 0);
                    }
                    else
                    {
                        // AddStructure writes only children, so the root is added here at level 0
                        // with quantity 1; the trailing 0 is the level WriteRows reads at index 3.
                        rows.Add(new object[] { root, rootConfig.Name, 1L, 0 });
                        AddStructure(rootConfig, 1, rows);
                        WriteRows(sheet, new[] { "Name", "Configuration", "Quantity", "File Name", "Type", "Path", "Level" }, rows, images, 3);
                    }
                    workbook.SaveAs(file);
                }
                Process.Start(file);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + "\n" + file, "Excel", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Depth-first, so each component row is followed at once by its subtree, giving indented
        /// tree order. Quantities are per direct parent and are not multiplied out.
        /// </summary>
        private static void AddStructure(Configuration config, int level, List<object[]> rows)
        {
            foreach (ChildComponent comp in config.ChildComponents())
            {
                rows.Add(new object[] { comp.Document, comp.ConfigurationName, comp.TotalInstanceCount - comp.SuppressedCount, level });
                if (comp.Configuration != null)
                    AddStructure(comp.Configuration, level + 1, rows);
            }
        }

        private static void CountParts(Configuration config, long multiplier, Dictionary<Configuration, long> totals)
        {
            foreach (ChildComponent comp in config.ChildComponents())
            {
                // The multiplier is the product of quantities down the path: two of assembly A at
                // the root, each holding three of part P, gives A a count of 2 and then P a count
                // of 6.
                long count = (comp.TotalInstanceCount - comp.SuppressedCount) * multiplier;
                // Nothing below a missing configuration or a fully suppressed component is
                // counted.
                if (comp.Configuration == null || count <= 0)
                    continue;
                if (comp.Document.IsPart)
                {
                    // A first sighting leaves total at 0, so every occurrence of one part
                    // configuration adds into a single row.
                    totals.TryGetValue(comp.Configuration, out long total);
                    totals[comp.Configuration] = total + count;
                }
                CountParts(comp.Configuration, count, totals);
            }
        }

        /// <summary>
        /// Each row is the document, its configuration, its quantity and, for the structure, its
        /// level, which indents the name.
        /// </summary>
        private static void WriteRows(IXLWorksheet sheet, string[] headers, List<object[]> rows, bool images, int levelIndex)
        {
            // Column 1 stays free for pictures when images are on, which shifts every data column
            // one to the right.
            int firstColumn = images ? 2 : 1;
            for (int c = 0; c < headers.Length; c++)
                sheet.Cell(1, firstColumn + c).Value = headers[c];
            sheet.Row(1).Style.Font.Bold = true;

            int r = 2;
            foreach (object[] row in rows)
            {
                var doc = (DocumentNode)row[0];
                sheet.Cell(r, firstColumn).Value = doc.Name;
                sheet.Cell(r, firstColumn + 1).Value = (string)row[1];
                sheet.Cell(r, firstColumn + 2).Value = (long)row[2];
                sheet.Cell(r, firstColumn + 3).Value = doc.Filename;
                sheet.Cell(r, firstColumn + 4).Value = doc.DocumentType;
                sheet.Cell(r, firstColumn + 5).Value = (string.IsNullOrEmpty(doc.ExistingFullPath) ? doc.SaveAsNewPath : doc.ExistingFullPath) ?? "";
                // A levelIndex of 0 means there is no level column, since index 0 always holds the
                // document.
                if (levelIndex > 0)
                {
                    int level = (int)row[levelIndex];
                    sheet.Cell(r, firstColumn + 6).Value = level;
                    sheet.Cell(r, firstColumn).Style.Alignment.Indent = level;
                }
                if (images && doc.PreviewImage != null)
                {
                    sheet.Row(r).Height = ImageRowHeight;
                    sheet.AddPicture(EncodePng(doc.PreviewImage)).MoveTo(sheet.Cell(r, 1)).WithSize(80, 80);
                }
                r++;
            }
            if (images)
                sheet.Column(1).Width = 12;
            sheet.Columns(firstColumn, firstColumn + headers.Length - 1).AdjustToContents();
        }

        private static MemoryStream EncodePng(BitmapSource image)
        {
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(image));
            var stream = new MemoryStream();
            encoder.Save(stream);
            // Rewound so the picture is read from the start of the PNG rather than from the end
            // where Save left the position.
            stream.Position = 0;
            return stream;
        }
    }
}
