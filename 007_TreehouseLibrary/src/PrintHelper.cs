/*
 * Renders a WPF element, scaled to fit a page or a given size, into a canvas that is saved as a
 * PNG in a temp file and, for the two dialog methods, also sent to a printer. Each public method
 * computes a scale from the target area less the margin. It draws the element into a DrawingVisual
 * through GetImage or GetDisplayImage, wraps that in a top-left VisualBrush whose viewbox starts
 * below the toolbar strip, and centres it on a Canvas with padding. The VisualTreeViewer paths
 * collapse the viewer's controls before the capture and make them visible again at the end.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.IO;

namespace TreehouseLibrary
{
    public static class PrintHelper
    {
        // Define Page Margins (physical and look)
        private static double margin = 40;
        /// <summary>
        /// Subtracted from the viewer's width and used as a negative x offset in GetDisplayImage,
        /// so this strip on the viewer's left side falls outside the printed or saved image.
        /// </summary>
        private static double leftMargin = 70;  // Left offset for overlap on screen
        /// <summary>
        /// Each brush viewbox starts at this y, so the top 24 units of the already scaled drawing
        /// are left off the page.
        /// </summary>
        private static double toolbarTopMargin = 24;

        /// <summary>
        /// Paints the source through a VisualBrush into a rectangle of scale times its full render
        /// size, shifted left by leftMargin times scale, so the left strip lands at negative x. For
        /// example, a 670-wide source at scale 0.5 gives a rect from -35 to 300, which is 335 wide
        /// in total and 300 wide from zero onward.
        /// </summary>
        private static DrawingVisual GetDisplayImage(FrameworkElement source, double scale)
        {
            var height = source.RenderSize.Height;
            var width = source.RenderSize.Width - leftMargin;

            var sourceBrush = new VisualBrush(source);

            var visual = new DrawingVisual();
            var drawingContext = visual.RenderOpen();

            using (drawingContext)
            {
                drawingContext.DrawRectangle(sourceBrush, null, new Rect(new Point(-leftMargin * scale, 0), new Point(width * scale, height * scale)));
            }

            return visual;
        }

        /// <summary>
        /// Same drawing without the shift: the rect runs from the origin to scale times the render
        /// size, so the whole element is kept.
        /// </summary>
        private static DrawingVisual GetImage(FrameworkElement source, double scale)
        {
            var height = source.RenderSize.Height;
            var width = source.RenderSize.Width;

            var sourceBrush = new VisualBrush(source);

            var visual = new DrawingVisual();
            var drawingContext = visual.RenderOpen();

            using (drawingContext)
            {
                drawingContext.DrawRectangle(sourceBrush, null, new Rect(new Point(0, 0), new Point(width * scale, height * scale)));
            }

            return visual;
        }

        /// <summary>
        /// Holds the PNG path from the latest PrintPreviewTree call, which replaces it with a new
        /// temp file each time; it is null until the first call.
        /// </summary>
        public static string tempPrintPreviewBMPfile = null;

        /// <summary>
        /// Treats point.X and point.Y as the target width and height in place of a printable area,
        /// then follows the steps of PrintDisplayTree, but only writes the PNG and never prints.
        /// </summary>
        public static void PrintPreviewTree(VisualTreeViewer vtw, Point point)
        {
            VisualBrush printArea = new VisualBrush();

            printArea.AlignmentX = AlignmentX.Left;
            printArea.AlignmentY = AlignmentY.Top;
            printArea.Stretch = Stretch.None;
            printArea.TileMode = TileMode.None;
            // With Absolute units and Stretch None, the brush shows the drawing's region of the
            // target size starting at (0, toolbarTopMargin), unscaled and pinned top-left, so
            // anything outside it is clipped rather than shrunk.
            printArea.Viewbox = new Rect(0, toolbarTopMargin, point.X, point.Y);
            printArea.ViewboxUnits = BrushMappingMode.Absolute;
      
            // Collapsed so the viewer's own controls stay out of the capture; they are made
            // visible again at the end of the method.
            vtw.VisualTreeViewerControlsVisibility = Visibility.Collapsed;

            double scale;

            // The smaller ratio keeps the tree inside both dimensions after reserving margin. E.g.
            // target 800x600 and viewer 1070x500: (600-40)/500 is 1.12 and (800-40)/1000 is 0.76,
            // so scale is 0.76.
            scale = Math.Min((point.Y - margin) / (vtw.ActualHeight), (point.X - margin) / ((vtw.ActualWidth - leftMargin)));

            DrawingVisual img = GetDisplayImage(vtw, scale);

            RenderOptions.SetBitmapScalingMode(printArea, BitmapScalingMode.HighQuality);

            printArea.Visual = img;

            // Positive leftover space is split evenly to centre the image, otherwise margin is
            // used. Continuing the example, horizontal 800-760=40 gives 20 per side, vertical
            // 600-380=220 gives 110.
            double verticalPadding = point.Y - (vtw.ActualHeight * scale);
            double horizonalPadding = point.X - ((vtw.ActualWidth - leftMargin) * scale);

            horizonalPadding = horizonalPadding > 0 ? horizonalPadding / 2 : margin;
            verticalPadding = verticalPadding > 0 ? verticalPadding / 2 : margin;

            Canvas canvas = new Canvas();
            canvas.Margin = new Thickness(horizonalPadding, verticalPadding, horizonalPadding, verticalPadding);
            canvas.Background = printArea;
            canvas.Height = point.Y;
            canvas.Width = point.X;

            // GetTempFileName creates an empty file with a unique name, which SaveToBitmap then
            // overwrites with the PNG data.
            tempPrintPreviewBMPfile = System.IO.Path.GetTempFileName();
            SaveToBitmap(canvas, tempPrintPreviewBMPfile);

            vtw.VisualTreeViewerControlsVisibility = Visibility.Visible;

        }



        /// <summary>
        /// Returns without changes if the print dialog is cancelled; otherwise fits the viewer,
        /// minus its left strip, onto the chosen printer's printable area.
        /// </summary>
        public static void PrintDisplayTree(VisualTreeViewer vtw)
        {
            PrintDialog printDialog = new PrintDialog();

            if (printDialog.ShowDialog() == false)
            {
                return;
            }

            VisualBrush printArea = new VisualBrush();

            printArea.AlignmentX = AlignmentX.Left;
            printArea.AlignmentY = AlignmentY.Top;
            printArea.Stretch = Stretch.None;
            printArea.TileMode = TileMode.None;
            printArea.Viewbox = new Rect(0, toolbarTopMargin, printDialog.PrintableAreaWidth, printDialog.PrintableAreaHeight);
            printArea.ViewboxUnits = BrushMappingMode.Absolute;

            vtw.VisualTreeViewerControlsVisibility = Visibility.Collapsed;

            double scale;

            scale = Math.Min((printDialog.PrintableAreaHeight - margin) / (vtw.ActualHeight), (printDialog.PrintableAreaWidth - margin) / ((vtw.ActualWidth - leftMargin)));

            DrawingVisual img = GetDisplayImage(vtw, scale);

            RenderOptions.SetBitmapScalingMode(printArea, BitmapScalingMode.HighQuality);

            printArea.Visual = img;

            double verticalPadding = printDialog.PrintableAreaHeight - (vtw.ActualHeight * scale);
            double horizonalPadding = printDialog.PrintableAreaWidth - ((vtw.ActualWidth - leftMargin) * scale);

            horizonalPadding = horizonalPadding > 0 ? horizonalPadding / 2 : margin;
            verticalPadding = verticalPadding > 0 ? verticalPadding / 2 : margin;

            Canvas canvas = new Canvas();
            canvas.Margin = new Thickness(horizonalPadding, verticalPadding, horizonalPadding, verticalPadding);
            canvas.Background = printArea;
            canvas.Height = printDialog.PrintableAreaHeight;
            canvas.Width = printDialog.PrintableAreaWidth;

            string tempBMPfile = System.IO.Path.GetTempFileName();
            SaveToBitmap(canvas, tempBMPfile);

            // The canvas itself goes to the printer, not the PNG; the string is the job
            // description shown for the print job.
            printDialog.PrintVisual(canvas, "SOLIDWORKS TreeHouse Print");

            File.Delete(tempBMPfile);

            vtw.VisualTreeViewerControlsVisibility = Visibility.Visible;
            
        }

        /// <summary>
        /// General version for any element: GetImage keeps the full width, leftMargin plays no part
        /// in scale or padding, and no viewer controls are toggled.
        /// </summary>
        public static void PrintTree(FrameworkElement fe)
        {
            PrintDialog printDialog = new PrintDialog();

            if (printDialog.ShowDialog() == false)
            {
                return;
            }

            VisualBrush printArea = new VisualBrush();

            printArea.AlignmentX = AlignmentX.Left;
            printArea.AlignmentY = AlignmentY.Top;
            printArea.Stretch = Stretch.None;
            printArea.TileMode = TileMode.None;
            printArea.Viewbox = new Rect(0, toolbarTopMargin, printDialog.PrintableAreaWidth, printDialog.PrintableAreaHeight);
            printArea.ViewboxUnits = BrushMappingMode.Absolute;

            double scale;

            scale = Math.Min((printDialog.PrintableAreaHeight - margin) / fe.ActualHeight, (printDialog.PrintableAreaWidth - margin) / (fe.ActualWidth));

            DrawingVisual img = GetImage(fe, scale);

            RenderOptions.SetBitmapScalingMode(printArea, BitmapScalingMode.HighQuality);

            printArea.Visual = img;

            double verticalPadding = printDialog.PrintableAreaHeight - (fe.ActualHeight * scale);
            double horizonalPadding = printDialog.PrintableAreaWidth - (fe.ActualWidth * scale);

            horizonalPadding = horizonalPadding > 0 ? horizonalPadding / 2 : margin;
            verticalPadding = verticalPadding > 0 ? verticalPadding / 2 : margin;

            Canvas canvas = new Canvas();
            canvas.Margin = new Thickness(horizonalPadding, verticalPadding, horizonalPadding, verticalPadding);
            canvas.Background = printArea;
            canvas.Height = printDialog.PrintableAreaHeight;
            canvas.Width = printDialog.PrintableAreaWidth;

            string tempBMPfile = System.IO.Path.GetTempFileName();
            SaveToBitmap(canvas, tempBMPfile);

            printDialog.PrintVisual(canvas, "SOLIDWORKS TreeHouse Print");

            File.Delete(tempBMPfile);

        }

        /// <summary>
        /// The canvas is never placed in a window, so it is measured and arranged here at its own
        /// size to get a layout before rendering. Sizes are truncated to whole pixels; at 96 DPI
        /// one device-independent unit is one pixel.
        /// </summary>
        private static void SaveToBitmap(Canvas canvas, string filename)
        {
            // just in case since this is being done programmatically
            canvas.Measure(new Size((int)canvas.Width, (int)canvas.Height));

            canvas.Arrange(new Rect(new Size((int)canvas.Width, (int)canvas.Height)));

            // 96,96 for screen resolution
            RenderTargetBitmap rtb = new RenderTargetBitmap((int)canvas.Width, (int)canvas.Height, 96, 96,
                PixelFormats.Pbgra32);

            rtb.Render(canvas);

            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(rtb));

            // File.Create truncates any existing file, so the PNG replaces the empty temp file.
            using (var fs = File.Create(filename))
            {
                encoder.Save(fs);
            }
        }


    }
}
