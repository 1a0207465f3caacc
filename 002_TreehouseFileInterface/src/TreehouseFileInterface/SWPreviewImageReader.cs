/*
 * Builds preview thumbnails for document nodes on one background thread. GetDocumentPreviewAsync
 * queues documents that exist on disk and then starts or interrupts the reader thread. The thread
 * empties the queue, enables the Excel export button on the application's UI dispatcher, and
 * sleeps until it is interrupted again. For each document, the preview bytes are read read-only
 * through the Document Manager (PNG first, then bitmap) and can be cropped around the content with
 * the border background made transparent. The result is fitted into 256 by 256, turned into a
 * frozen WPF image and passed to DocumentNode.SetDocumentPreview through a dispatcher. The queue,
 * the thread handle and both flags are static and shared by all callers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Linq;
using System.Windows.Threading;
using System.Diagnostics.CodeAnalysis;

using SW = SolidWorks.Interop.sldworks;
using SWConst = SolidWorks.Interop.swconst;
using SWDocMgr = SolidWorks.Interop.swdocumentmgr;
using TreehouseModel;
using TreehouseObjectLib;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using SolidWorks.Interop.swdocumentmgr;


namespace TreehouseFileInterface
{
    public class SWPreviewImageReader
    {
        /// <summary>
        /// Unbounded queue filled by GetDocumentPreviewAsync and read only by ReaderThreadLoop. The
        /// static constructor creates it before any member can use it.
        /// </summary>
        private static BlockingCollection<DocumentNode> previewGetQueue;

        /// <summary>
        /// Read on the reader thread in GetPreviewUsingSWDocMgr. When it is false, previews skip
        /// cropping and transparency and are only scaled.
        /// </summary>
        public static bool TreatPreviewImages
        {
            get { return treatPreviewImages; }
            set { treatPreviewImages = value; }
        }

        /// <summary>
        /// Created by the first WakeReaderThread call and never set back to null in this class, so
        /// every later call interrupts that same thread.
        /// </summary>
        private static Thread imageReaderThread = null;
        /// <summary>
        /// Once ShutdownThread sets this, no code clears it. Both reader loops test it, so the
        /// thread stops taking work for good.
        /// </summary>
        private static bool shutdownThread = false;

        private static bool treatPreviewImages = true;

        /// <summary>
        /// The flag is set before the interrupt. A thread woken from its infinite sleep or its
        /// timed wait then sees shutdownThread and leaves both loops instead of going back to
        /// sleep.
        /// </summary>
        public static void ShutdownThread()
        {
            shutdownThread = true;
            if (imageReaderThread != null)
            {
                // If the thread is busy reading a preview, the interrupt takes effect at its next
                // blocking call. ReaderThreadLoop catches the resulting
                // ThreadInterruptedException.
                imageReaderThread.Interrupt();
            }
        }

        public static void GetDocumentPreviewAsync(DocumentNode doc)
        {
            // A document with no existing file has nothing to read a preview from, so it is never
            // queued.
            if (!doc.IsExistingDocument)
            {
                return;
            }

            // The collection has no capacity bound, and the result of TryAdd is ignored.
            previewGetQueue.TryAdd(doc);

            // The wake comes after the add, so a thread asleep in Sleep(Infinite) finds the new
            // item when it resumes.
            WakeReaderThread();
        }

        /// <summary>
        /// The first call creates and starts the thread. Every later call interrupts it, which ends
        /// either its infinite sleep or its 500 ms TryTake wait with ThreadInterruptedException,
        /// and the outer loop then resumes taking items.
        /// </summary>
        private static void WakeReaderThread()
        {
            if (imageReaderThread == null)
            {
                imageReaderThread = new System.Threading.Thread(new ThreadStart(ReaderThreadLoop));
                imageReaderThread.Name = "Image reader thread";
                imageReaderThread.Start();
            }
            else
            {
                imageReaderThread.Interrupt();
            }
        }

        /// <summary>
        /// Runs before the first use of any static member, so previewGetQueue exists before
        /// GetDocumentPreviewAsync adds to it.
        /// </summary>
        static SWPreviewImageReader() 
        {
            previewGetQueue = new BlockingCollection<DocumentNode>();
        }

        /// <summary>
        /// The inner loop takes documents until none arrives for 500 ms. Unless shutting down, the
        /// thread then enables the export button and sleeps with no timeout. An interrupt from
        /// WakeReaderThread throws ThreadInterruptedException, which is swallowed, and the outer
        /// loop starts taking again. Any other exception from a preview is swallowed as well, so
        /// one failing document does not end the thread, but that document is not queued again.
        /// </summary>
        private static void ReaderThreadLoop()
        {
            while (!shutdownThread)
            {
                try
                {
                    while (!shutdownThread)
                    {
                        DocumentNode aDoc = null;
                        // aDoc stays null when nothing arrives within 500 ms, and the null marks
                        // the end of the current batch.
                        previewGetQueue.TryTake(out aDoc, 500);

                        if (aDoc == null)
                        {
                            break;
                        }

                        ReadPreview(aDoc);
                    }

                    if (!shutdownThread)
                    {
                        // Invoke blocks the reader thread until the UI thread has run the lambda.
                        // The button is enabled only after the queue has been drained, and nothing
                        // happens when TreehouseClient.Client is null.
                        System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            var clientWindow = TreehouseClient.Client;
                            if (clientWindow != null)
                            {
                                clientWindow.EnableExcelExportButton(true);
                            }
                        }));

                        // Only an Interrupt from WakeReaderThread or ShutdownThread ends this
                        // sleep, through the exception caught below.
                        System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
                    }
                }
                catch (ThreadInterruptedException)
                {
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Documents of type attachment go to a separate routine and nothing else. Every other
        /// document is opened read-only, with its Document Manager type derived from its path, and
        /// a preview is read only when opening reports no error. A null application from
        /// GetApplication ends the call with no preview.
        /// </summary>
        private static void ReadPreview(DocumentNode doc)
        {
            if (doc.DocumentType == "attachment")
            {
                GetPreviewImageUsingExplorer(doc);
                return;
            }

            // A new class factory and Document Manager application are created for every document,
            // using the licence key from SwVersion.
            SwDMClassFactory swClassFact = (SwDMClassFactory)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("00AB5D8D-2B8F-416B-9761-92FACC8872BE")));

            SwDMApplication swDocMgrApp = swClassFact.GetApplication(SwVersion.SwDocumentManagerLicenseKey());
            
            if (swDocMgrApp == null)
            { 
                return; 
            }

            SwDmDocumentOpenError nRetVal = SwDmDocumentOpenError.swDmDocumentOpenErrorNone;

            ISwDMDocument swDMDocumentToWalk = swDocMgrApp.GetDocument(doc.ExistingFullPath, SWDocumentImporter.GetDocumentType(doc.ExistingFullPath), /*Read only*/true, out nRetVal);

            if (swDMDocumentToWalk != null)
            {
                if (nRetVal == SwDmDocumentOpenError.swDmDocumentOpenErrorNone)
                {
                    GetPreviewUsingSWDocMgr(swDMDocumentToWalk, doc);
                }
                // The document is closed whenever GetDocument returned one, even with an error
                // code. GetPreviewUsingSWDocMgr swallows its own exceptions, so this line is still
                // reached after it.
                swDMDocumentToWalk.CloseDoc();
            }
        }

        private static void GetPreviewUsingSWAPI(ModelDoc2 swAPIDocument, DocumentNode doc)
        {
        }

        /// <summary>
        /// Reads the preview bytes and decodes them with GDI+, then applies the optional treatment
        /// and the 256 by 256 fit. The WPF image is passed to DocumentNode.SetDocumentPreview, and
        /// the method waits for that call. A document without ISwDMDocument11 gets no preview. Any
        /// exception from decoding, treatment or the dispatcher is swallowed, which leaves the node
        /// without a preview.
        /// </summary>
        private static void GetPreviewUsingSWDocMgr(ISwDMDocument swDMDocumentToWalk, DocumentNode doc)
        {
            try
            {
                SwDmPreviewError pngError = SwDmPreviewError.swDmPreviewErrorNone;
                SwDmPreviewError bitmapError = SwDmPreviewError.swDmPreviewErrorNone;
                ISwDMDocument11 doc11 = swDMDocumentToWalk as ISwDMDocument11;
                if (doc11 != null)
                {
                    object pngImage = doc11.GetPreviewPNGBitmapBytes(out pngError);
                    // A null result or the no-preview code switches to the older bitmap bytes. Any
                    // other PNG error code that comes with non-null bytes still goes on to
                    // decoding, because pngError is not tested afterwards.
                    if (pngImage == null || pngError == SwDmPreviewError.swDmPreviewErrorNoPreview)
                    {
                        pngError = SwDmPreviewError.swDmPreviewErrorNone;
                        pngImage = doc11.GetPreviewBitmapBytes(out bitmapError);
                    }

                    // bitmapError is only set by the fallback call, so on the PNG path it stays at
                    // None and only the null check applies.
                    if (pngImage != null && bitmapError == SwDmPreviewError.swDmPreviewErrorNone)
                    {
                        // The stream wraps the returned array without copying it and is read-only.
                        // Setting imageBuffer to null only drops the local reference, since the
                        // stream still holds the array.
                        byte[] imageBuffer = (byte[])pngImage;
                        System.IO.MemoryStream imageStream = new System.IO.MemoryStream(imageBuffer, 0, imageBuffer.Length, false, false);
                        imageBuffer = null;
                        // TreatPreviewImage works on this bitmap, so when treatment is on its
                        // result replaces it.
                        Bitmap bmp = new Bitmap(imageStream);
                        if (treatPreviewImages)
                        {
                            bmp = TreatPreviewImage(bmp);
                        }

                        // TreatPreviewImage returns null for an image in which every pixel matches
                        // the background colour, and such a preview is dropped.
                        if (bmp == null)
                        {
                            return;
                        }

                        // Images that already fit within 256 by 256 are returned unchanged. Larger
                        // ones are drawn onto a new 256 by 256 canvas.
                        bmp = DownsizeImage(bmp, 256, 256);

                        BitmapSource bitmapImage = BitmapToBitmapImage(bmp);
                        // BeginInvoke calls SetDocumentPreview with doc as its first argument and
                        // bitmapImage as its second. The call is queued on
                        // Dispatcher.CurrentDispatcher, which on the shown call path belongs to
                        // the reader thread.
                        DocumentNode.DocumentPreviewSetDelegateType docPreviewDelegate = DocumentNode.SetDocumentPreview;
                        object[] parameters = new object[] { bitmapImage };
                        DispatcherOperation disOp = Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Normal, docPreviewDelegate, doc, parameters);
                        DispatcherOperationStatus opStatus = disOp.Status;
                        // Waits in 60 ms steps until the operation reports Completed. An Aborted
                        // status also ends the loop.
                        while (opStatus != DispatcherOperationStatus.Completed)
                        {
                            opStatus = disOp.Wait(TimeSpan.FromMilliseconds(60));
                            if (opStatus == DispatcherOperationStatus.Aborted)
                            {
                                break;
                            }
                        }
                    }
                    doc11 = null;
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Re-encoding as PNG keeps the alpha channel made by the flood fill. Freeze makes the
        /// image read-only and usable from threads other than the one that created it, which lets
        /// it cross the dispatcher hand-off.
        /// </summary>
        private static BitmapSource BitmapToBitmapImage(System.Drawing.Bitmap bitmap)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                // Save leaves the position at the end, so the stream is rewound for BitmapImage to
                // decode from the first byte.
                stream.Position = 0;
                BitmapImage result = new BitmapImage();
                result.BeginInit();
                // According to MSDN, "The default OnDemand cache option retains access to the stream until the image is needed."
                // Force the bitmap to load right now so we can dispose the stream.
                result.CacheOption = BitmapCacheOption.OnLoad;
                result.StreamSource = stream;
                result.EndInit();
                result.Freeze();
                return result;
            }
        }

        private static void GetPreviewImageUsingExplorer(DocumentNode doc)
        {
        }


        /// <summary>
        /// Finds background colors of non-transparent images to prepare them to be treated later
        /// </summary>
        /// <param name="input">Original image</param>
        /// <returns>Most common color of the image's part and edges</returns>
        private static Color FindBackgroundColor(Bitmap input)
        {
            // Counts every border pixel exactly once. The first pair of loops covers the left and
            // right columns in full, and the second covers the top and bottom rows without their
            // corners; for a 10 by 10 image that is 20 plus 16, which is 36 pixels. The colour
            // with the highest count wins. On a tie, the one enumerated first keeps the lead
            // because the test is strictly greater. Color includes alpha, so equal RGB values with
            // different alpha are counted apart.
            Dictionary<Color, int> colorCount = new Dictionary<Color, int>();
            for (int i = 0; i < input.Width; i += input.Width - 1)
                for (int j = 0; j < input.Height; j++)
                {
                    Color c = input.GetPixel(i, j);
                    if (colorCount.ContainsKey(c))
                    {
                        colorCount[c]++;
                    }
                    else
                    {
                        colorCount[c] = 1;
                    }
                }
            for (int i = 1; i < input.Width - 1; i++)
                for (int j = 0; j < input.Height; j += input.Height - 1)
                {
                    Color c = input.GetPixel(i, j);
                    if (colorCount.ContainsKey(c))
                    {
                        colorCount[c]++;
                    }
                    else
                    {
                        colorCount[c] = 1;
                    }
                }
            Color winner = Color.White;
            int count = 0;
            foreach (var kvp in colorCount)
            {
                if (kvp.Value > count)
                {
                    count = kvp.Value;
                    winner = kvp.Key;
                }
            }
            return winner;
        }

        /// <summary>
        /// Checks if the pixel in (integer) parameters is a target color. If seed is outside the image, it returns false
        /// </summary>
        private static bool IsTargetColor(byte[] values, int w, int h, int seedX, int seedY, Color targetColor)
        {
            // Coordinates outside the image never match, and that keeps the FloodFill scans and
            // neighbour checks inside the buffer.
            if (seedX < 0 || seedX >= w || seedY < 0 || seedY >= h) return false;
            // Each pixel takes four bytes in B, G, R, A order starting at (y*w + x)*4, which is
            // the memory layout of Format32bppArgb. For example, with w=10 the pixel (3,2) starts
            // at byte 92. All four bytes must match, so alpha is compared too.
            if (
                values[seedY * w * 4 + seedX * 4] != targetColor.B ||
                values[seedY * w * 4 + seedX * 4 + 1] != targetColor.G ||
                values[seedY * w * 4 + seedX * 4 + 2] != targetColor.R ||
                values[seedY * w * 4 + seedX * 4 + 3] != targetColor.A)
                return false;
            return true;
        }

        /// <summary>
        /// Scanline fill over the BGRA buffer. Each dequeued seed that still matches is scanned
        /// leftwards from the seed (direction 0) and rightwards from one past it (direction 1).
        /// Every matching pixel in the run gets alpha 0 and queues the matching pixels directly
        /// above and below it. Zeroing alpha stops a filled pixel from matching a target whose
        /// alpha is non-zero, so it is not filled again, and stale queue entries fail the check at
        /// the top. Only pixels joined to the seed by horizontal and vertical steps over matching
        /// pixels change.
        /// </summary>
        private static void FloodFill(byte[] values, int w, int h, int seedX, int seedY, Color targetColor)
        {
            Queue<KeyValuePair<int, int>> fillQueue = new Queue<KeyValuePair<int, int>>();
            fillQueue.Enqueue(new KeyValuePair<int, int>(seedX, seedY));
            while (fillQueue.Count > 0)
            {
                KeyValuePair<int, int> k = fillQueue.Dequeue();
                seedX = k.Key;
                seedY = k.Value;
                if (IsTargetColor(values, w, h, seedX, seedY, targetColor))
                {
                    for (int direction = 0; direction < 2; direction++)
                    {
                        int i = seedX + direction;
                        while (IsTargetColor(values, w, h, i, seedY, targetColor))
                        {
                            values[seedY * w * 4 + i * 4 + 3] = 0;  // Adjust alpha
                            if (IsTargetColor(values, w, h, i, seedY + 1, targetColor))
                            {
                                fillQueue.Enqueue(new KeyValuePair<int, int>(i, seedY + 1));
                            }
                            if (IsTargetColor(values, w, h, i, seedY - 1, targetColor))
                            {
                                fillQueue.Enqueue(new KeyValuePair<int, int>(i, seedY - 1));
                            }
                            if (direction == 0)
                            {
                                i--;
                            }
                            else
                            {
                                i++;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the bounding box of pixels whose RGB differs from the border background and pads
        /// it by 10 pixels. The shorter side is widened to give a square crop centred on the
        /// content. The crop falls back to the whole image when the square would leave the bitmap.
        /// The crop is cloned as 32-bit ARGB, and when enough background was found, the background
        /// joined to the four corners becomes transparent. Returns null for a null input or for an
        /// image with no pixel that differs from the background.
        /// </summary>
        private static Bitmap TreatPreviewImage(Bitmap input)
        {
            if (input == null) return null;
            Bitmap final = null;
            Color background = FindBackgroundColor(input);
            int backgroundPixels = 0;
            // p holds the smallest x and y of any non-background pixel and q the largest. p starts
            // at the image size and q at 0, so the first such pixel sets both.
            int[] p = new int[2], q = new int[2];
            q[0] = q[1] = 0;
            p[0] = input.Width;
            p[1] = input.Height;
            for (int i = 0; i < input.Width; i++)
            {
                for (int j = 0; j < input.Height; j++)
                {
                    Color temp = input.GetPixel(i, j);
                    // Only RGB is compared here, whereas the flood fill later also requires alpha
                    // to match.
                    if (temp.R == background.R && temp.G == background.G && temp.B == background.B)
                    {
                        backgroundPixels++;
                    }
                    else
                    {
                        if (i > q[0]) q[0] = i;
                        if (i < p[0]) p[0] = i;
                        if (j > q[1]) q[1] = j;
                        if (j < p[1]) p[1] = j;
                    }
                }
            }
            if (backgroundPixels == (input.Width * input.Height))
            {
                // Don't process this bitmap since it is entirely the background color
                return null;
            }
            // Cropping and transparency happen only when more than 10% of the pixels are
            // background; for a 100 by 100 image that means at least 1001.
            bool colorsExtracted = backgroundPixels > (0.1 * input.Width * input.Height);
            Rectangle crop = Rectangle.Empty;
            if (colorsExtracted)
            {
                //This padding represents an increase in the recognized image area to prevent edge cases
                int padding = 10;
                p[0] = Math.Max(p[0] - padding, 0);
                p[1] = Math.Max(p[1] - padding, 0);
                q[0] = Math.Min(q[0] + padding, input.Width);  // Upper x value
                q[1] = Math.Min(q[1] + padding, input.Height); // Upper y value

                int deltaX = q[0] - p[0];
                int deltaY = q[1] - p[1];

                // Example: a 400 by 300 image with content from (100,50) to (200,250). Padding
                // gives p=(90,40) and q=(210,260), so deltaX=120 and deltaY=220. The taller branch
                // applies because 220 fits in the width of 400, and divDelta=50 gives the crop
                // (40,40,220,220), which stays inside the image.
                if (deltaY > deltaX)
                {
                    // Vertical resizings
                    if (deltaY <= input.Width)
                    {
                        // New approach: add spaces on each side of the non transparent part of the image, 
                        // until the picture becomes square.
                        int divDelta = (deltaY - deltaX) / 2;
                        // The square's left edge moves left by half the size difference. When the
                        // difference is odd, the extra pixel falls on the right because of integer
                        // division.
                        crop = new Rectangle(p[0] - divDelta, p[1], deltaY, deltaY);
                    }
                    else
                    {
                        // If I cant crop, I shrink the image
                        crop = new Rectangle(0, 0, input.Width, input.Height);
                    }
                }
                else
                {
                    // Horizontal resizings
                    if (deltaX <= input.Height)
                    {
                        int divDelta = (deltaX - deltaY) / 2;
                        // Same centring on the vertical axis: the top edge moves up by half the
                        // difference, and the side of the square is deltaX.
                        crop = new Rectangle(p[0], p[1] - divDelta, deltaX, deltaX);
                    }
                    else
                    {
                        // If I cant crop, I shrink the image
                        crop = new Rectangle(0, 0, input.Width, input.Height);
                    }
                }
            }
            else
            {
                // We haven't detected any change in the image, so we don't do the crop
                crop = new Rectangle(0, 0, input.Width, input.Height);
            }
            // If we exceeded the width or height -> load again the whole picture
            if (crop.X + crop.Width > input.Width || crop.Y + crop.Height > input.Height || crop.X < 0 || crop.Y < 0)
            {
                // Centring can push X or Y below zero or the square past the far edge. Any such
                // crop becomes the full image, so Clone always receives a rectangle inside the
                // bitmap.
                crop = new Rectangle(0, 0, input.Width, input.Height);
            }
            // Cloning to Format32bppArgb guarantees the four-byte BGRA layout that IsTargetColor
            // and FloodFill index into, whatever format the preview was decoded in.
            final = input.Clone(crop, PixelFormat.Format32bppArgb);
            // Flood fill to prepare image and replace white pixels with transparency (flood fill because images might have holes in them to be transparented).
            if (colorsExtracted)
            {
                // The pixels are copied into a managed buffer, edited, and copied back before
                // UnlockBits; without the copy back the edits would not reach the bitmap. At four
                // bytes per pixel, Stride equals Width*4, which matches FloodFill's row
                // arithmetic.
                System.Drawing.Imaging.BitmapData data = final.LockBits(new Rectangle(0, 0, final.Width, final.Height), ImageLockMode.ReadWrite, final.PixelFormat);
                IntPtr ptr = data.Scan0;
                int numBytes = data.Stride * final.Height;
                byte[] buffer = new byte[numBytes];
                System.Runtime.InteropServices.Marshal.Copy(ptr, buffer, 0, numBytes);
                // Seeding from all four corners also reaches background regions that are cut off
                // from one another, for example when the part spans the image and splits the
                // border.
                FloodFill(buffer, final.Width, final.Height, 0, 0, background);
                FloodFill(buffer, final.Width, final.Height, final.Width - 1, 0, background);
                FloodFill(buffer, final.Width, final.Height, 0, final.Height - 1, background);
                FloodFill(buffer, final.Width, final.Height, final.Width - 1, final.Height - 1, background);
                System.Runtime.InteropServices.Marshal.Copy(buffer, 0, ptr, numBytes);
                final.UnlockBits(data);
            }
            return final;
        }

        /// <summary>
        /// Downsizes the image in order to save CPU time and memory while also increasing queries velocity
        /// </summary>
        /// <param name="input">
        /// The original image to be downsized
        /// </param>
        /// <param name="newWidth">
        /// This will be the max width of the image to downsize to
        /// </param>
        /// <param name="newHeight">
        /// This will be the max height of the image to downsize to
        /// </param>
        /// <returns>
        /// The downsized image
        /// </returns>
        private static Bitmap DownsizeImage(Bitmap input, int newWidth, int newHeight)
        {
            // Minimizes the image
            if (input.Width <= newWidth && input.Height <= newHeight)
            {
                return input;
            }
            // The canvas always has the requested size and starts fully transparent. A scaled
            // image that does not fill it is therefore surrounded by transparent bands rather than
            // stretched.
            Bitmap final = new Bitmap(newWidth, newHeight, PixelFormat.Format32bppArgb);
            using (var graphic = Graphics.FromImage(final))
            {
                graphic.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                graphic.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                graphic.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

                double ratioX = (double)newWidth / input.Width;
                double ratioY = (double)newHeight / input.Height;

                double calculatedWidth;
                double calculatedHeight;
                double xLocation;
                double yLocation;

                // Uses the smaller of the two scale factors so that both sides fit, then centres
                // along the other axis. Example: fitting 512 by 256 into 256 by 256 gives
                // ratioX=0.5, and 0.5*256=128 is not above 256, so the image is drawn at 256 by
                // 128 at (0,64).
                if (ratioX * input.Height > newHeight)
                {
                    calculatedWidth = ratioY * input.Width;
                    calculatedHeight = ratioY * input.Height;
                    xLocation = (newWidth - calculatedWidth) / 2;
                    yLocation = 0;
                }
                else
                {
                    calculatedWidth = ratioX * input.Width;
                    calculatedHeight = ratioX * input.Height;
                    xLocation = 0;
                    yLocation = (newHeight - calculatedHeight) / 2;
                }
                graphic.DrawImage(input, new Rectangle((int)xLocation, (int)yLocation, (int)calculatedWidth, (int)calculatedHeight), 0, 0, input.Width, input.Height, GraphicsUnit.Pixel); /*Has to be 0,0 because of the calculated width and value*/
            }
            return final;
        }
    }
}
