/*
 * Converts multi-page 24-bit images into per-channel integer stacks, reduces them to gray planes,
 * and segments them. A chamfer distance map of a binary mask is median filtered, then flooded from
 * its highest level downward by a marker watershed that labels regions and marks pixels where
 * labels meet. Each label then gets its own focus frame, the frame with the brightest sum over the
 * region, and its own threshold; the union of those masks is eroded, dilated and hole-filled.
 * Results are drawn back into bitmaps with colors for boundaries and channel overlaps, and numbers
 * are painted at region centers. Shared state is read from menuChecks, enabledChannels and the
 * waterShed*Global holders, and timing lines go to a log file when testing is set.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;
using System.Drawing.Imaging;
using System.Collections.Generic;
using Excel = Microsoft.Office.Interop.Excel;
using System.Linq;
using System.Drawing;

namespace CellQA4MI
{
    public partial class frmCellQA4MIViewer : System.Windows.Forms.Form
    {

        /// <summary>
        /// Picks an odd window size from 3 to 13 for the level in menuChecks.Measure. LOW, MEDIUM
        /// and HIGH scale what getMinimumRadius returns for measuresOut.CenterOfMass and
        /// boundCoords by 0.25, 0.5 and 0.75, and any other setting keeps the default 3. The value
        /// is raised to at least 3, rounded up, capped at 13 and bumped to odd. For a minimum
        /// radius of 10, LOW gives 2.5 then 3, MEDIUM gives 5, and HIGH gives 7.5, rounded to 8,
        /// then 9.
        /// </summary>
        public double selectRadius(List<System.Drawing.Point> boundCoords)
        {
            double radius = 3;
            if (menuChecks.Measure.Equals("LOW"))
            {
                radius = (0.25) * getMinimumRadius(measuresOut.CenterOfMass, boundCoords);
            }
            if (menuChecks.Measure.Equals("MEDIUM"))
            {
                radius = (0.5) * getMinimumRadius(measuresOut.CenterOfMass, boundCoords);
            }
            if (menuChecks.Measure.Equals("HIGH"))
            {
                radius = (0.75) * getMinimumRadius(measuresOut.CenterOfMass, boundCoords);
            }
            radius = (int)Math.Ceiling(Math.Max(radius, 3));
            radius = (int)Math.Ceiling(Math.Min(radius, 13));
            // Because the cap 13 is odd, the bump to odd can never push the result past 13.
            if ((radius % 2) == 0)
            {
                radius += 1;
            }
            return radius;
        }


        /// <summary>
        /// This concatenates every page of a multi-page image as 24bpp rows, without the stride
        /// padding. The buffer is sized from the first page, so all pages must share its size. It
        /// returns null when frameCount is 0.
        /// </summary>
        private byte[] ConvertBitmap(Bitmap bitmap, int frameCount)
        {
            BitmapData bitmapData = null;
            byte[] bitmapPixels = null;
            byte[] rgbs = null;
            int iAux = 0;
            int sAux = 0;
            bool firstCopy = false;

            for (int f = 0; f < frameCount; f++)
            {
                // Each page is made active before locking, so LockBits reads that page's pixels.
                bitmap.SelectActiveFrame(FrameDimension.Page, f);
                {
                    try
                    {
                        // Locking as Format24bppRgb hands back three bytes per pixel in blue,
                        // green, red memory order, whatever format the page is stored in.
                        bitmapData = bitmap.LockBits(
                            new Rectangle(0, 0, bitmap.Width, bitmap.Height),
                            ImageLockMode.ReadOnly,
                            PixelFormat.Format24bppRgb);

                        sAux = bitmapData.Height * bitmapData.Width * 3;

                        bitmapPixels = new byte[sAux];
                        // Only Width*3 bytes of each Stride-long row are copied, so row padding is
                        // dropped; a 10-pixel row has 30 data bytes in a 32-byte stride.
                        for (int y = 0; y < bitmapData.Height; y++)
                            Marshal.Copy(bitmapData.Scan0 + y * bitmapData.Stride, bitmapPixels, y * bitmapData.Width * 3, bitmapData.Width * 3);

                        // The output buffer is allocated once, on the first page, to hold
                        // frameCount pages of sAux bytes each.
                        if (!firstCopy)
                        {
                            rgbs = new byte[sAux * frameCount];
                            firstCopy = true;
                        }

                        bitmapPixels.CopyTo(rgbs, iAux);
                    }
                    finally
                    {
                        if (bitmapData != null)
                        {
                            bitmap.UnlockBits(bitmapData);
                        }
                    }
                    // Page f therefore lands at offset f*sAux in the result.
                    iAux += sAux;
                }
            }
            return rgbs;
        }

        /// <summary>
        /// Pulls one color byte out of the interleaved buffer from ConvertBitmap, starting at index
        /// and stepping by 3, so index 0, 1 and 2 select blue, green and red. The bytes are poured
        /// into outArray with the second index varying fastest, so that index walks along one
        /// stored row. For the [row, column, frame] layout read by getImageZSum and rgb2Gray3d,
        /// xdim must be the image height and ydim its width, and rgbArray must hold at least
        /// xdim*ydim*frames pixels.
        /// </summary>
        private int[,,] ConvertChannels(byte[] rgbArray, int xdim, int ydim, int frames, long index)
        {
            long bLength = rgbArray.LongLength;
            byte[] channel = new byte[bLength / 3];
            int[,,] outArray = new int[xdim, ydim, frames];
            long iAux = 0;

            // Because the length is a multiple of 3, any index from 0 to 2 gathers exactly
            // bLength/3 bytes; a 12-byte buffer with index 1 reads bytes 1, 4, 7 and 10.
            for (long s = index; s < bLength; s += 3)
            {
                channel[iAux] = rgbArray[s];
                iAux += 1;
            }

            iAux = 0;
            for (int f = 0; f < frames; f++)
            {
                for (int i = 0; i < xdim; i++)
                {
                    for (int j = 0; j < ydim; j++)
                    {
                        outArray[i, j, f] = channel[iAux];

                        iAux += 1;
                    }
                }
            }
            return outArray;
        }




        /// <summary>
        /// Builds a 24bpp overlay from the label mask data, the gray image and the watershed
        /// globals, all indexed [y, x]. When only blue is enabled, phase contrast is checked and a
        /// boundary array exists, boundary pixels turn blue and the rest show inverted gray.
        /// Otherwise the colors come from the green and red result arrays and from data, as traced
        /// below.
        /// </summary>
        static System.Drawing.Bitmap byteToBitmap(int[,] data, int[,] grayData, System.Drawing.Size dim)
        {
            // Lock the bitmap's bits.  
            long dataSize = (dim.Height * dim.Width) * 3;
            byte[] rgbValues = new byte[dataSize];
            int s = 0;
            bool isPhaseContrast = (enabledChannels.Blue && !enabledChannels.Red && !enabledChannels.Green &&
                        menuChecks.PhaseContrast);
            for (int x = 0; x < dataSize; x++)
            {
                rgbValues[x] = 0;
            }

            if (isPhaseContrast && waterShedBoundaryGlobal.waterShedBoundary != null)
            {
                for (int y = 0; y < dim.Height; y++)
                {
                    for (int x = 0; x < dim.Width; x++)
                    {
                        if (waterShedBoundaryGlobal.waterShedBoundary[y, x] > 0)
                        {
                            // Bytes go in blue, green, red order, so 255, 0, 0 is pure blue.
                            rgbValues[s] = 255;
                            rgbValues[s + 1] = 0;
                            rgbValues[s + 2] = 0;
                        }
                        else
                        {
                            // Gray is inverted for display, so a gray value of 40 becomes 215.
                            rgbValues[s] = (byte)(255 - grayData[y, x]);
                            rgbValues[s + 1] = (byte)(255 - grayData[y, x]);
                            rgbValues[s + 2] = (byte)(255 - grayData[y, x]);
                        }
                        s += 3;
                    }
                }
            }
            else
            {

                for (int y = 0; y < dim.Height; y++)
                {
                    for (int x = 0; x < dim.Width; x++)
                    {
                        if (data[y, x] > 0)
                        {
                            // Where data is positive, green and red together give bytes 0, 165,
                            // 255, which is orange (red 255, green 165). Green alone gives green,
                            // red alone gives red, and neither gives blue.
                            if ((waterShedResultGlobal.waterShedResultGreen[y, x] > 0))
                            {
                                rgbValues[s] = 0;
                                rgbValues[s + 1] = 255;
                                rgbValues[s + 2] = 0;
                                if ((waterShedResultGlobal.waterShedResultRed[y, x] > 0))
                                {
                                    rgbValues[s] = 0;
                                    rgbValues[s + 1] = 165;
                                    rgbValues[s + 2] = 255;
                                }
                            }
                            else
                            {
                                if ((waterShedResultGlobal.waterShedResultRed[y, x] > 0))
                                {
                                    rgbValues[s] = 0;
                                    rgbValues[s + 1] = 0;
                                    rgbValues[s + 2] = 255;
                                }
                                else
                                {
                                    rgbValues[s] = 255;
                                    rgbValues[s + 1] = 0;
                                    rgbValues[s + 2] = 0;
                                }
                            }
                        }
                        else
                        {
                            // Where data is not positive, the green and red cases match the branch
                            // above; only when neither is set does inverted gray show. The first
                            // byte is already 0 from the green write, so the orange case sets just
                            // the other two.
                            if ((waterShedResultGlobal.waterShedResultGreen[y, x] > 0))
                            {
                                rgbValues[s] = 0;
                                rgbValues[s + 1] = 255;
                                rgbValues[s + 2] = 0;
                                if ((waterShedResultGlobal.waterShedResultRed[y, x] > 0))
                                {
                                    rgbValues[s + 1] = 165;
                                    rgbValues[s + 2] = 255;
                                }
                            }
                            else
                            {
                                if ((waterShedResultGlobal.waterShedResultRed[y, x] > 0))
                                {
                                    rgbValues[s] = 0;
                                    rgbValues[s + 1] = 0;
                                    rgbValues[s + 2] = 255;
                                }
                                else
                                {
                                    rgbValues[s] = (byte)(255 - grayData[y, x]);
                                    rgbValues[s + 1] = (byte)(255 - grayData[y, x]);
                                    rgbValues[s + 2] = (byte)(255 - grayData[y, x]);
                                }
                            }
                        }
                        s += 3;
                    }
                }
            }
            // The rows are copied one at a time, because the bitmap pads each row to a multiple
            // of 4 bytes.
            Bitmap bmp = new Bitmap(dim.Width, dim.Height, PixelFormat.Format24bppRgb);
            // WriteOnly locking gives direct access to the bitmap's memory, and UnlockBits must
            // follow before the bitmap is returned.
            BitmapData bmpData = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.WriteOnly, bmp.PixelFormat);

            for (int y = 0; y < dim.Height; y++)
                Marshal.Copy(rgbValues, y * dim.Width * 3, bmpData.Scan0 + y * bmpData.Stride, dim.Width * 3);
            bmp.UnlockBits(bmpData);
            return bmp;
        }


        /// <summary>
        /// This draws any positive data pixel as mid-gray (128) on black.
        /// </summary>
        public System.Drawing.Bitmap byteToBitmap(int[,] data, System.Drawing.Size dim)
        {
            // Lock the bitmap's bits.  
            long dataSize = (dim.Height * dim.Width) * 3;
            byte[] rgbValues = new byte[dataSize];
            int s = 0;
            for (int x = 0; x < dataSize; x++)
            {
                rgbValues[x] = 0;
            }

            for (int y = 0; y < dim.Height; y++)
            {
                for (int x = 0; x < dim.Width; x++)
                {
                    // Only the sign matters: any positive value becomes 128 in all three bytes,
                    // and zero or negative stays black.
                    if (data[y, x] > 0)
                    {
                        rgbValues[s] = 128;
                        rgbValues[s + 1] = 128;
                        rgbValues[s + 2] = 128;
                    }
                    else
                    {
                        rgbValues[s] = 0;
                        rgbValues[s + 1] = 0;
                        rgbValues[s + 2] = 0;
                    }
                    s += 3;
                }
            }
            Bitmap bmp = new Bitmap(dim.Width, dim.Height, PixelFormat.Format24bppRgb);
            BitmapData bmpData = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.WriteOnly, bmp.PixelFormat);

            for (int y = 0; y < dim.Height; y++)
                Marshal.Copy(rgbValues, y * dim.Width * 3, bmpData.Scan0 + y * bmpData.Stride, dim.Width * 3);
            bmp.UnlockBits(bmpData);
            return bmp;
        }

        /// <summary>
        /// Shows data as gray by writing the same value into all three bytes of each pixel. The
        /// byte cast keeps only the low 8 bits in the default unchecked context, so 300 shows as 44
        /// and -1 as 255.
        /// </summary>
        public System.Drawing.Bitmap byteToBitmapGray(int[,] data, System.Drawing.Size dim)
        {
            // Lock the bitmap's bits.  
            long dataSize = (dim.Height * dim.Width) * 3;
            byte[] rgbValues = new byte[dataSize];
            int s = 0;
            for (int x = 0; x < dataSize; x++)
            {
                rgbValues[x] = 0;
            }

            for (int y = 0; y < dim.Height; y++)
            {
                for (int x = 0; x < dim.Width; x++)
                {
                    rgbValues[s] = (byte)data[y, x];
                    rgbValues[s + 1] = (byte)data[y, x];
                    rgbValues[s + 2] = (byte)data[y, x];
                    s += 3;
                }
            }
            Bitmap bmp = new Bitmap(dim.Width, dim.Height, PixelFormat.Format24bppRgb);
            BitmapData bmpData = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.WriteOnly, bmp.PixelFormat);

            for (int y = 0; y < dim.Height; y++)
                Marshal.Copy(rgbValues, y * dim.Width * 3, bmpData.Scan0 + y * bmpData.Stride, dim.Width * 3);
            bmp.UnlockBits(bmpData);
            return bmp;
        }

        /// <summary>
        /// Draws each measure's 1-based list position into inputImage in place, at its
        /// CenterOfMass. IsOut entries are drawn in tomato, IsSmall ones in yellow-green and the
        /// rest in black. The counter rises for every entry, so each number always matches the list
        /// position.
        /// </summary>
        private void createImage4Screen(Bitmap inputImage, List<dataMeasures> measures)
        {
            System.Drawing.Graphics graph = Graphics.FromImage(inputImage);
            System.Drawing.Font labelFont = new System.Drawing.Font("Arial", 10);
            int measure = 1;
            int x, y;
            int x1, y1;
            foreach (dataMeasures dataMs in measures)
            {
                if (dataMs.IsOut)
                {
                    x = dataMs.CenterOfMass.X;
                    y = dataMs.CenterOfMass.Y;
                    // A label within 12 pixels of the right or bottom edge is moved 12 pixels left
                    // or up; at width 100, a center at x 90 is drawn at x 78.
                    if (dataMs.CenterOfMass.X + 12 > inputImage.Width)
                    {
                        x -= 12;
                    }
                    if (dataMs.CenterOfMass.Y + 12 > inputImage.Height)
                    {
                        y -= 12;
                    }
                    graph.DrawString(measure.ToString(), labelFont, Brushes.Tomato, new PointF(x, y));
                }
                else
                {
                    if (dataMs.IsSmall)
                    {
                        if (!dataMs.IsOut)
                        {
                            x1 = dataMs.CenterOfMass.X;
                            y1 = dataMs.CenterOfMass.Y;
                            if (dataMs.CenterOfMass.X + 12 > inputImage.Width)
                            {
                                x1 -= 12;
                            }
                            if (dataMs.CenterOfMass.Y + 12 > inputImage.Height)
                            {
                                y1 -= 12;
                            }
                            graph.DrawString(measure.ToString(), labelFont, Brushes.YellowGreen, new PointF(x1, y1));
                        }
                    }
                    else
                    {
                            // Black labels get no edge shift.
                            graph.DrawString(measure.ToString(), labelFont, Brushes.Black, new PointF(dataMs.CenterOfMass.X, dataMs.CenterOfMass.Y));
                        
                    }
                }
                measure++;
            }
            // The Graphics object and the one Font used for every label are disposed here.
            labelFont.Dispose();
            graph.Dispose();
        }

        /// <summary>
        /// Computes a chamfer distance map with step costs 2 for horizontal or vertical moves and 3
        /// for diagonal ones, so values are about twice the Euclidean distance to the nearest
        /// background pixel. Only pixels equal to 1 are foreground and start at INFI; every other
        /// value is background at 0. A forward and a backward raster pass each push a finite value
        /// plus the step cost into neighbours holding more. The result is indexed [ydim, xdim], and
        /// foreground no finite value reaches stays 3000.
        /// </summary>
        private int[,] imageDistanceMap(int[,] data, int xdim, int ydim)
        {

            int[] u = new int[4];
            int[,] bwImg;

            int AXIS = 2;
            int PERP = 3;
            int INFI = 3000;
            bwImg = new int[ydim, xdim];


            for (int y = 0; y < ydim; y++)
            {
                for (int x = 0; x < xdim; x++)
                {
                    if (data[y, x] == 1)
                    {
                        bwImg[y, x] = INFI;
                    }
                    else
                    {
                        bwImg[y, x] = 0;

                    }
                }
            }

            // The outermost rows and columns never act as sources, which keeps every neighbour
            // index in range; interior neighbours can still lower them.
            for (int y = 1; y < (ydim - 1); y++)
            {
                for (int x = 1; x < (xdim - 1); x++)
                {
                    if (bwImg[y, x] != INFI)
                    {

                        // Sums are capped at INFI, so no pixel rises above the foreground start
                        // value.
                        if ((bwImg[y, x] + AXIS) > INFI)
                        {
                            u[1] = INFI;
                        }
                        else
                        {
                            u[1] = (bwImg[y, x] + AXIS);

                        }

                        if ((bwImg[y, x] + PERP) > INFI)
                        {
                            u[2] = INFI;
                        }
                        else
                        {
                            u[2] = (bwImg[y, x] + PERP);
                        }

                        // The forward pass feeds the left and right neighbours and the three
                        // below. A foreground pixel just right of background gets 0+2=2 and the
                        // next one 4, while one diagonally below gets 3.
                        if (bwImg[y, x - 1] > u[1])
                        {
                            bwImg[y, x - 1] = u[1];

                        }
                        if (bwImg[y, x + 1] > u[1])
                        {
                            bwImg[y, x + 1] = u[1];
                        }
                        if (bwImg[y + 1, x - 1] > u[2])
                        {
                            bwImg[y + 1, x - 1] = u[2];
                        }
                        if (bwImg[y + 1, x] > u[1])
                        {
                            bwImg[y + 1, x] = u[1];
                        }
                        if (bwImg[y + 1, x + 1] > u[2])
                        {
                            bwImg[y + 1, x + 1] = u[2];
                        }
                    }

                }

            }


            // The backward pass runs from the bottom right and feeds upward and sideways, reaching
            // foreground whose nearest background lies below or to the right.
            for (int y = (ydim - 2); y > 0; y--)
            {
                for (int x = (xdim - 2); x > 0; x--)
                {

                    if (bwImg[y, x] != INFI)
                    {
                        if ((bwImg[y, x] + AXIS) > INFI)
                        {
                            u[1] = INFI;
                        }
                        else
                        {
                            u[1] = (bwImg[y, x] + AXIS);
                        }
                        if ((bwImg[y, x] + PERP) > INFI)
                        {
                            u[2] = INFI;
                        }
                        else
                        {
                            u[2] = (bwImg[y, x] + PERP);
                        }

                        if (bwImg[y - 1, x - 1] > u[2])
                        {
                            bwImg[y - 1, x - 1] = u[2];
                        }
                        if (bwImg[y - 1, x] > u[1])
                        {
                            bwImg[y - 1, x] = u[1];
                        }
                        if (bwImg[y - 1, x + 1] > u[2])
                        {
                            bwImg[y - 1, x + 1] = u[2];
                        }
                        if (bwImg[y, x - 1] > u[1])
                        {
                            bwImg[y, x - 1] = u[1];
                        }
                        if (bwImg[y, x + 1] > u[1])
                        {
                            bwImg[y, x + 1] = u[1];
                        }

                    }
                }

            }

            return bwImg;
        }



        /// <summary>
        /// Labels dmap by flooding from its highest level down. Each level is the next lower
        /// distinct value from getMaximum, and each pass gathers all pixels still NONE at or above
        /// it, so earlier skipped pixels are retried. A pixel joins the single positive label among
        /// its four direct neighbours and becomes BORDER if there are two or more. With none, it
        /// starts a new label, counting up from 1, only when it lies farther than mindist from
        /// every pixel already set to something other than NONE. The loop ends once the next level
        /// is 0 or less, so zero pixels stay NONE unless the first level is itself 0.
        /// </summary>
        private unsafe int[,] Watershed(int[,] dmap, int xdim, int ydim, int mindist)
        {


            DateTime startTime = this.printBeginMethodInfo("Watershed", true);

            int x, y, ins, nn, lab, i, dx, dy, np;
            int h;
            int[,] res;
            System.Drawing.Point[] pl;
            // Only four neighbours are checked, so at most four of these slots are used per pixel.
            int[] nbLab = new int[100];
            /* init */
            res = new int[ydim, xdim];
            for (y = 0; y < ydim; y++)
            {
                for (x = 0; x < xdim; x++)
                    res[y, x] = NONE;
            }

            ins = 0;
            // Searching below IMAX makes h the largest value in dmap under that bound.
            h = getMaximum(dmap, xdim, ydim, IMAX);
            do
            {
                pl = getPointList(dmap, res, xdim, ydim, h, &np);

                /* put markers with greatest height in dmap */
                for (i = 0; i < np; i++)
                {
                    x = pl[i].X;
                    y = pl[i].Y;
                    nn = 0;
                    for (dy = -1; dy <= 1; dy++)
                    {
                        for (dx = -1; dx <= 1; dx++)
                        {
                            // Only the four neighbours with |dx|+|dy| equal to 1 count; diagonals
                            // are ignored.
                            if (Math.Abs(dy) + Math.Abs(dx) == 1)
                            {
                                x = pl[i].X;
                                y = pl[i].Y;
                                if ((x + dx < 0) || (x + dx >= xdim) || (y + dy < 0) || (y + dy >= ydim))
                                {
                                    continue;
                                }

                                lab = res[(y + dy), (x + dx)];
                                // Labels of 0 or less and BORDER carry no region, so they neither
                                // join nor split a pixel.
                                if ((lab <= 0) || (lab == BORDER))
                                    continue;
                                int k;
                                // The search keeps nbLab free of duplicates, so two neighbours
                                // with the same label leave nn at 1.
                                for (k = 0; k < nn; k++)
                                {
                                    if (lab == nbLab[k])
                                        break;
                                }
                                if (k >= nn)
                                    nbLab[nn++] = lab;
                            }
                        }
                    }

                    // Pixels are handled in raster order within a level, so a label set earlier in
                    // the same pass already counts here.
                    if (nn > 1)
                    {
                        res[y, x] = BORDER;
                    }
                    else if (nn == 1)
                    {
                        res[y, x] = nbLab[0];

                    }
                    else
                    {
                        // getDistance scans the whole image for each candidate. With mindist 5, a
                        // pixel exactly 5 from the nearest set pixel is not a seed, but one at
                        // about 5.1 is; a rejected pixel stays NONE and is tried again at lower
                        // levels.
                        double dist = getDistance(res, xdim, ydim, x, y);
                        if (dist > mindist)
                        {
                            res[y, x] = ++ins;
                        }
                    }
                }

                if (np > 0)
                {
                    pl = null;
                }
                /* get next height level */
                h = getMaximum(dmap, xdim, ydim, h);

                // Lets the form process pending messages between levels, since the flood can take
                // many passes.
                Application.DoEvents();
            } while (h > 0);
            this.printEndMethodInfo("Watershed", startTime);

            return res;
        }

        /// <summary>
        /// Collects, in raster order, each pixel with dmap at least val and a lab value of NONE.
        /// The buffer is sized for the whole image, so only the first entries, as many as the count
        /// written through npp, are meaningful.
        /// </summary>
        private unsafe System.Drawing.Point[] getPointList(int[,] dmap, int[,] lab, int xdim, int ydim, int val, int* npp)
        {
            System.Drawing.Point[] pl;//allocate buffer
            int x, y;

            int np = 0;
            pl = new System.Drawing.Point[xdim * ydim];

            for (y = 0; y < ydim; y++)
            {
                for (x = 0; x < xdim; x++)
                {
                    if ((dmap[y, x] >= val) && (lab[y, x] == NONE))
                    {
                        pl[np].X = x;
                        pl[np].Y = y;
                        np++;
                    }
                }
            }
            *npp = np;
            return pl;
        }

        /// <summary>
        /// Returns the largest value strictly below maxi, or -1 when there is none. With values 0,
        /// 4 and 7, maxi 7 gives 4, maxi 4 gives 0 and maxi 0 gives -1; this is how Watershed steps
        /// through distinct levels.
        /// </summary>
        private int getMaximum(int[,] data, int xdim, int ydim, int maxi)
        {
            int x, y, res;
            res = -1;
            for (y = 0; y < ydim; y++)
                for (x = 0; x < xdim; x++)
                    if ((data[y, x] < maxi) && (data[y, x] > res))
                        res = data[y, x];
            return (res);

        }

        /// <summary>
        /// Returns the Euclidean distance from (x, y) to the nearest pixel whose label is not NONE,
        /// found by a full scan. With nothing labelled yet, the start value 1e7 is kept and about
        /// 3162.3 is returned, so the first seed passes any smaller mindist.
        /// </summary>
        private double getDistance(int[,] lab, int xdim, int ydim, int x, int y)
        {
            int i, j;
            double dista = 1e7, d;

            for (j = 0; j < ydim; j++)
            {
                for (i = 0; i < xdim; i++)
                {
                    if (lab[j, i] != NONE)
                    {
                        d = ((x - i) * (x - i) + (y - j) * (y - j));
                        if (d < dista)
                            dista = d;
                    }
                }
            }

            return (Math.Sqrt(dista));
        }

        /// <summary>
        /// Averages each pixel over the first frameNumb frames of a [y, x, frame] stack. Math.Round
        /// sends halves to even, so values 2 and 3 give 2, while 3 and 4 give 4.
        /// </summary>
        private int[,] getImageZSum(int[,,] dataIn, System.Drawing.Size imSize, int frameNumb)
        {
            int[,] result = new int[imSize.Height, imSize.Width];
            for (int y = 0; y < imSize.Height; y++)
            {
                for (int x = 0; x < imSize.Width; x++)
                {
                    int sum = 0;
                    for (int z = 0; z < frameNumb; z++)
                    {
                        sum += dataIn[y, x, z];
                    }
                    result[y, x] = (int)Math.Round((float)sum / frameNumb);
                }
            }
            return result;
        }

        /// <summary>
        /// Copies frame 0 of a [y, x, frame] stack into a new [y, x] plane.
        /// </summary>
        private int[,] getImageZValues(int[,,] dataIn, System.Drawing.Size imSize, int frameNumb)
        {
            int[,] result = new int[imSize.Height, imSize.Width];
            for (int y = 0; y < imSize.Height; y++)
            {
                for (int x = 0; x < imSize.Width; x++)
                {
                    result[y, x] = dataIn[y, x, 0];
                }
            }
            return result;
        }

        /// <summary>
        /// Weighted gray with luma weights 0.2989, 0.587 and 0.114. A disabled channel is
        /// multiplied by 0 and the weights are not rescaled, so the output darkens as channels are
        /// turned off; with only green on, 200 gives 117.4, stored as 117.
        /// </summary>
        private int[,] rgb2Gray(int[,] rIma, int[,] gIma, int[,] bIma, System.Drawing.Size imaSize, bool red, bool green, bool blue)
        {
            int[,] result = new int[imaSize.Height, imaSize.Width];
             int redChannel = 1, greenChannel = 1, blueChannel = 1;
             if (!red)
             {
                 redChannel = 0;
             }
             if (!green)
             {
                 greenChannel = 0;
             }
             if (!blue)
             {
                 blueChannel = 0;
             }

            for (int y = 0; y < imaSize.Height; y++)
            {
                for (int x = 0; x < imaSize.Width; x++)
                {
                    result[y, x] = (int)Math.Round(0.2989 * rIma[y, x] * redChannel + 0.587 * gIma[y, x] * greenChannel + 0.114 * bIma[y, x] * blueChannel);
                }
            }
            return result;
        }

        /// <summary>
        /// Plain mean of the enabled channels, without weights.
        /// </summary>
        private int[,] rgb2CoreGray(int[,] rIma, int[,] gIma, int[,] bIma, System.Drawing.Size imaSize, bool red, bool green, bool blue)
        {
            int[,] result = new int[imaSize.Height, imaSize.Width];
            int redChannel = 1, greenChannel = 1, blueChannel = 1;
            int chosen = 3;
            if (!red)
            {
                redChannel = 0;
                chosen--;
            }
            if (!green)
            {
                greenChannel = 0;
                chosen--;
            }
            if (!blue)
            {
                blueChannel = 0;
                chosen--;
            }
            // When no channel is chosen, chosen is forced to 1 so the division below cannot
            // divide by zero.
            if (chosen == 0)
            {
                chosen = 1;
            }
            for (int y = 0; y < imaSize.Height; y++)
            {
                for (int x = 0; x < imaSize.Width; x++)
                {
                    // The rounding applies to the integer sum, and the cast truncates the
                    // quotient; red 100 and green 101 with blue off give 201 / 2 = 100.5, stored
                    // as 100.
                    result[y, x] = (int)(Math.Round(((float)rIma[y, x] * redChannel + (float)gIma[y, x] * greenChannel + (float)bIma[y, x] * blueChannel)) / chosen);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns a copy of im with the first and last row and column set to 0.
        /// </summary>
        private int[,] imgClearBorders(int[,] im, int xdim, int ydim)
        {
            int x, y;
            int[,] res = new int[ydim, xdim];
            for (int i = 0; i < ydim; i++)
            {
                for (int j = 0; j < xdim; j++)
                {
                    res[i, j] = im[i, j];
                }
            }
            // A step of ydim-1 visits row 0, then the last row; with ydim 5, y takes 0 and 4, and
            // 8 ends the loop. The column loop works the same way with xdim.
            for (y = 0; y < ydim; y += (ydim - 1))
                for (x = 0; x < xdim; x++) res[y, x] = 0;

            for (y = 0; y < ydim; y++)
                for (x = 0; x < xdim; x += (xdim - 1)) res[y, x] = 0;

            return res;
        }

        private int[,] imgMakeZero(int xdim, int ydim)
        {
            int[,] res = new int[ydim, xdim];
            for (int y = 0; y < ydim; y++)
            {
                for (int x = 0; x < xdim; x++)
                {
                    res[y, x] = 0;
                }
            }
            return res;
        }

        private int[,] imgMakeOnes(int xdim, int ydim)
        {
            int[,] res = new int[ydim, xdim];
            for (int y = 0; y < ydim; y++)
            {
                for (int x = 0; x < xdim; x++)
                {
                    res[y, x] = 1;
                }
            }
            return res;
        }

        /// <summary>
        /// Sum and division are in integers, so the mean is truncated before becoming a double; a
        /// sum of 10 over 4 pixels gives 2, not 2.5. An empty size gives 0.
        /// </summary>
        private double getAverage(int[,] im, int xdim, int ydim)
        {
            int t = 0;
            for (int i = 0; i < ydim; i++)
            {
                for (int j = 0; j < xdim; j++)
                {
                    t = im[i, j] + t;
                }
            }
            if (xdim > 0 && ydim > 0)
            {
                return t / (xdim * ydim);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Builds a binary mask by thresholding each labelled region at its own best-focused frame.
        /// Labels run from 1 to the largest below IMAX; getFocusInfo picks the frame with the
        /// greatest summed gray over the region. Only that frame's values at the region's pixels go
        /// into an otherwise zero image, which getThreshold and imageThreshold turn into a mask.
        /// Mask pixels equal to 1 inside the region are OR-ed into imgMaskC, so one region's
        /// threshold never touches another's pixels. Focus frames are stored at index label minus
        /// 1.
        /// </summary>
        private int[,] imageThresholdNew(int[,] segmentedImg2d, int[,,] cha1, int[,,] cha2, int[,,] cha3, System.Drawing.Size xydim, int frameNumb, bool red, bool green, bool blue)
        {
            int[,,] grayImg3d = rgb2Gray3d(cha1, cha2, cha3, xydim, frameNumb, red, green, blue);
            int[,] imgMaskC = imgMakeZero(xydim.Width, xydim.Height);
            int[,] maskImg = new int[xydim.Height, xydim.Width];
            int contIm = getMaximum(segmentedImg2d, xydim.Width, xydim.Height, IMAX);
            int[] focusPlane = new int[contIm];

            for (int ic = 1; ic <= contIm; ic++)
            {
                List<System.Drawing.Point> maskCoords = getCoordinates(segmentedImg2d, xydim, ic);
                focusPlane[ic - 1] = getFocusInfo(grayImg3d, frameNumb, maskCoords);
                int[,] maskG = imgMakeZero(xydim.Width, xydim.Height);
                for (int ii = 0; ii < maskCoords.Count(); ii++)
                {
                    maskG[maskCoords[ii].Y, maskCoords[ii].X] = grayImg3d[maskCoords[ii].Y, maskCoords[ii].X, focusPlane[ic - 1]];
                }

                int threshold = getThreshold(maskG, xydim, thresholdGlobal.threshold);
                maskImg = imageThreshold(maskG, xydim, threshold);

                for (int ii = 0; ii < maskCoords.Count(); ii++)
                {
                    if (imgMaskC[maskCoords[ii].Y, maskCoords[ii].X] == 1 || maskImg[maskCoords[ii].Y, maskCoords[ii].X] == 1)
                    {
                        imgMaskC[maskCoords[ii].Y, maskCoords[ii].X] = 1;
                    }
                }
            }
            // These run once on the merged mask, after every region has been added.
            imgMaskC = erodeImage(imgMaskC, xydim.Width, xydim.Height, 1, 1);
            imgMaskC = dilateImage(imgMaskC, xydim.Width, xydim.Height, 1, 1);
            imgMaskC = fillHoles(imgMaskC, xydim.Width, xydim.Height, 1000);


            waterShedResultGlobal.focusPlane = focusPlane;
            return imgMaskC;
        }

        /// <summary>
        /// Converts the stacks frame by frame with rgb2Gray, taking cha1 as blue, cha2 as green and
        /// cha3 as red, the order of ConvertChannels indexes 0, 1 and 2. The plane buffers are
        /// refilled each frame, which works because rgb2Gray returns a new array and keeps none of
        /// its inputs.
        /// </summary>
        private int[,,] rgb2Gray3d(int[,,] cha1, int[,,] cha2, int[,,] cha3, System.Drawing.Size xydim, int frameNumb, bool red, bool green, bool blue)
        {
            int[,,] grayImg = new int[xydim.Height, xydim.Width, frameNumb];
            int[,] rImg = new int[xydim.Height, xydim.Width];
            int[,] gImg = new int[xydim.Height, xydim.Width];
            int[,] bImg = new int[xydim.Height, xydim.Width];
            int[,] grayImg2 = new int[xydim.Height, xydim.Width];
            for (int z = 0; z < frameNumb; z++)
            {
                for (int y = 0; y < xydim.Height; y++)
                {
                    for (int x = 0; x < xydim.Width; x++)
                    {

                        bImg[y, x] = cha1[y, x, z];
                        gImg[y, x] = cha2[y, x, z];
                        rImg[y, x] = cha3[y, x, z];
                    }
                }
                grayImg2 = rgb2Gray(rImg, gImg, bImg, xydim, red, green, blue);
                for (int y = 0; y < xydim.Height; y++)
                {
                    for (int x = 0; x < xydim.Width; x++)
                    {
                        grayImg[y, x, z] = grayImg2[y, x];
                    }
                }
            }
            return grayImg;
        }

        /// <summary>
        /// Picks the frame whose gray values summed over maskCoords are largest. The strict
        /// comparison lets the earliest frame win a tie, and an empty list or an all-zero region
        /// returns frame 0.
        /// </summary>
        private int getFocusInfo(int[,,] grayImg3d, int frameNumb, List<System.Drawing.Point> maskCoords)
        {
            int fPlane = 0;
            int sum = 0;
            int maskValue = 0;
            for (int z = 0; z < frameNumb; z++)
            {
                for (int ii = 0; ii < maskCoords.Count(); ii++)
                {
                    sum = sum + grayImg3d[maskCoords[ii].Y, maskCoords[ii].X, z];
                }
                if (sum > maskValue)
                {
                    maskValue = sum;
                    fPlane = z;
                }
                sum = 0;
            }
            return fPlane;
        }

        /// <summary>
        /// Registers methodName with addMethod and returns the start time for printEndMethodInfo.
        /// When testing is set, the begin line is written whether emphasize is true or false.
        /// </summary>
        private DateTime printBeginMethodInfo(string methodName, bool emphasize)
        {
            addMethod(methodName);
            DateTime start = DateTime.Now;
            string message = start + " " + methodName + " begin\n";
            if (testing)
            {
                if (emphasize)
                {
                    printToFile(message);
                }
            }
            if (testing && !emphasize)
            {
                printToFile(message);
            }
            return start;
        }

        /// <summary>
        /// If the log file is missing it is created with a blank line, in a results folder made
        /// when missing, and the message is then appended.
        /// </summary>
        private void printToFile(string output)
        {

            if (!File.Exists(path))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (StreamWriter sw = File.CreateText(path))
                {
                    sw.WriteLine("");
                }
            }
            using (StreamWriter sw = File.AppendText(path))
            {
                sw.WriteLine(output);
            }

        }

        /// <summary>
        /// Appends the end time and the elapsed TimeSpan, only when testing is set. It opens the
        /// log with File.AppendText directly, without first creating the folder as printToFile
        /// does.
        /// </summary>
        private void printEndMethodInfo(string methodName, DateTime start)
        {
            DateTime end = DateTime.Now;
            string message = end + " " + methodName + " end " + (end - start);
            if (testing)
            {
                using (StreamWriter sw = File.AppendText(path))
                {
                    sw.WriteLine(message);
                }
            }
        }



        /// <summary>
        /// The distance map is median-filtered, and the managed watershed labels it with the
        /// result indexed [height, width].
        /// </summary>
        private int[,] segmentateImage(int[,] openedImage, System.Drawing.Size xydim, int sens)
        {
            DateTime startTime = this.printBeginMethodInfo("segmentateImage", false);
            int[,] imageDist;
            // openedImage must mark foreground with exactly 1, since imageDistanceMap treats every
            // other value as background.
            imageDist = imageDistanceMap(openedImage, xydim.Width, xydim.Height);
            imageDist = medianRoot(imageDist, xydim.Width, xydim.Height);

            // sens becomes the minimum distance a new seed must keep from set pixels, so a larger
            // value yields fewer seeds.
            int[,] segmentedImg2d = Watershed(imageDist, xydim.Width, xydim.Height, sens);
            imageDist = null;
                this.printEndMethodInfo("End: segment", startTime);

            return segmentedImg2d;
        }

        /// <summary>
        /// Returns a [height, width] mask with 1 where maskImg equals index, such as one watershed
        /// label, and 0 elsewhere.
        /// </summary>
        private int[,] getMask(int[,] maskImg, System.Drawing.Size dim, int index)
        {
            int[,] mask = new int[dim.Height, dim.Width];
            for (int y = 0; y < dim.Height; y++)
            {
                for (int x = 0; x < dim.Width; x++)
                {
                    if (maskImg[y, x] == index)
                    {
                        mask[y, x] = 1;
                    }
                    else
                    {
                        mask[y, x] = 0;
                    }
                }
            }
            return mask;
        }

        /// <summary>
        /// Composes a display image of the given frame pixel by pixel with GetPixel and SetPixel.
        /// The image edge is drawn deep pink, boundary pixels of labels assigned to this frame are
        /// colored, and the rest is copied from initialBitmap. printStatsToFile runs once the image
        /// is built.
        /// </summary>
        private System.Drawing.Image createObjBitmapBoundaries(System.Drawing.Bitmap initialBitmap, int[,] waterShedResult, int[,] imgBlueBoundaries,
                                int[,] imgRedBoundaries, int[,] imgGreenBoundaries, System.Drawing.Size dimXY, int[] frameList, int frame)
        {
            System.Drawing.Bitmap obj = new System.Drawing.Bitmap(dimXY.Width, dimXY.Height);

            initialBitmap.SelectActiveFrame(FrameDimension.Page, frame);
            bool isPhaseContrast = (enabledChannels.Blue && !enabledChannels.Red && !enabledChannels.Green &&
                        menuChecks.PhaseContrast);

            // Without a frameList, a 257-entry list set entirely to frame is made, so labels 1 to
            // 257 all belong to this frame.
            if (frameList == null)
            {
                frameList = new int[257];
                for (int ii = 0; ii < 257; ii++)
                {
                    frameList[ii] = frame;
                }
            }
            for (int i = 0; i < dimXY.Height; i++)
            {
                for (int j = 0; j < dimXY.Width; j++)
                {
                    int valLab = waterShedResult[i, j];
                    // index is the label minus 1, so pixels with a label of 0 or less get a
                    // negative index and show the source pixel.
                    int index = valLab - 1;
                    if (i == 0 || j == 0 || i == (dimXY.Height - 1) || j == (dimXY.Width - 1))
                    {
                        obj.SetPixel(j, i, System.Drawing.Color.DeepPink);
                    }
                    else
                    {

                        if (index >= 0)
                        {
                            if (frameList[index] == frame)
                            {
                                // A blue boundary shows cyan. Outside phase contrast, green over
                                // it turns it lime, red as well turns it yellow, and red without
                                // green turns it red.
                                if (imgBlueBoundaries[i, j] > 0)
                                {
                                    obj.SetPixel(j, i, System.Drawing.Color.Cyan);
                                    if (!isPhaseContrast)
                                    {
                                        if (imgGreenBoundaries[i, j] > 0)
                                        {
                                            obj.SetPixel(j, i, System.Drawing.Color.Lime);
                                            if (imgRedBoundaries[i, j] > 0)
                                            {
                                                obj.SetPixel(j, i, System.Drawing.Color.Yellow);
                                            }
                                        }
                                        else
                                        {
                                            if (imgRedBoundaries[i, j] > 0)
                                            {
                                                obj.SetPixel(j, i, System.Drawing.Color.Red);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Without blue, green shows lime or yellow and red shows red
                                    // only outside phase contrast; in phase contrast such pixels
                                    // are left unset rather than copied.
                                    if (imgGreenBoundaries[i, j] > 0)
                                    {
                                        if (!isPhaseContrast)
                                        {
                                            obj.SetPixel(j, i, System.Drawing.Color.Lime);
                                            if (imgRedBoundaries[i, j] > 0)
                                            {
                                                obj.SetPixel(j, i, System.Drawing.Color.Yellow);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (imgRedBoundaries[i, j] > 0)
                                        {
                                            if (!isPhaseContrast)
                                            {
                                                obj.SetPixel(j, i, System.Drawing.Color.Red);
                                            }
                                        }
                                        else
                                        {
                                            obj.SetPixel(j, i, initialBitmap.GetPixel(j, i));
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Labels assigned to another frame show the source pixel
                                // unchanged.
                                obj.SetPixel(j, i, initialBitmap.GetPixel(j, i));
                            }
                        }
                        else
                        {
                            obj.SetPixel(j, i, initialBitmap.GetPixel(j, i));
                        }
                    }
                }
            }
            printStatsToFile();
            return obj;
        }

        /// <summary>
        /// Turns 0 pixels into BCKGRND, here 1, based on their 3x3 neighbourhood; only interior
        /// pixels change. num counts neighbourhood pixels that are not 1, minus the centre itself,
        /// and nn counts those that are neither 0 nor 1. A 0 pixel becomes 1 when num is below
        /// severity and nn is 0; with severity 1 that means all eight neighbours are 1. Each pass
        /// reads only the previous result, so changes never spread within a pass.
        /// </summary>
        private int[,] dilateImage(int[,] im, int xdim, int ydim, int ntimes, int severity)
        {

            int j, k, m, n, nn, num;
            int[,] out_img;
            int BCKGRND = 1;

            /* prepara data */
            out_img = new int[ydim, xdim];
            for (int y = 0; y < ydim; y++)
            {
                for (int x = 0; x < xdim; x++)
                {
                    out_img[y, x] = im[y, x];
                }
            }

            for (j = 0; j < ntimes; j++)
            {
                for (n = 0; n < ydim; n++)
                {
                    for (m = 0; m < xdim; m++)
                    {
                        if (im[n, m] == 0)
                        {
                            num = -1;
                            nn = 0;
                            if ((n - 1 >= 0) && (n + 1 < ydim) && (m - 1 >= 0) && (m + 1 < xdim))
                            {


                                for (k = -1; k <= 1; k++)
                                {
                                    for (int i = -1; i <= 1; i++)
                                    {
                                        if (im[n + k, m + i] != BCKGRND)
                                            num++;
                                        if ((im[n + k, m + i] != BCKGRND) && (im[n + k, m + i] != 0))
                                            nn++;
                                    }
                                }


                                if ((num < severity) && (nn == 0))
                                    out_img[n, m] = BCKGRND;
                            }
                        }
                    }
                }
                im = (int[,])out_img.Clone(); // The next pass reads this pass's result
            }
            return out_img;
        }

    }
}
