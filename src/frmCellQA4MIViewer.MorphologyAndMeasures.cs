/*
 * Binary morphology and per-object measurements for the viewer form, on images held as int arrays
 * mostly indexed [row, column]. Thresholds come either from a smoothed histogram (getThreshold via
 * getHistogram and smoothHistogram) or from Otsu's criterion over a mask. The 0/1 masks they give
 * can be eroded, dilated or hole-filled, and fillHoles runs invertImage, conlab2d and getSize2d in
 * that order. Preprocessing routines apply median, Gaussian, background and phase-contrast
 * corrections frame by frame, and some read form state such as xydim, backgroundCompensation,
 * menuChecks, enabledChannels and grayImageGlobal. Measurement helpers start from getCoordinates
 * and getBoundary point lists, derive a centre of mass and boundary distances, and reduce these to
 * radii, roundness, appendage counts, roughness and channel statistics.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections.Generic;
using System.Linq;

using BackGroundCompensation;


namespace CellQA4MI
{
    public partial class frmCellQA4MIViewer : Form
    {
        /// <summary>
        /// Erodes a 0/1 image ntimes by counting neighbours rather than by a structuring element:
        /// an object pixel (value 1) off the image border is cleared when fewer than severity of
        /// its eight neighbours are object pixels. The caller's array is only read, because im is
        /// rebound to a clone after the first pass. With ntimes 0 the result is a plain copy.
        /// </summary>
        private int[,] erodeImage(int[,] im, int xdim, int ydim, int ntimes, int severity)
        {
            int x, y, k, l, n, m;
            int[,] out_im;
            const int objectPixel = 1;

            // Starting from a copy keeps every pixel that is never cleared, including border
            // pixels and values other than 1. Because out_im is never reset, clearings accumulate
            // across passes.
            out_im = new int[ydim, xdim];

            for (y = 0; y < ydim; y++)
            {
                for (x = 0; x < xdim; x++)
                {
                    out_im[y, x] = im[y, x];
                }
            }

            // Each pass reads im, which then takes the pass's result for the next pass.
            for (n = 0; n < ntimes; n++)
            {
                for (y = 0; y < ydim; y++)
                {
                    for (x = 0; x < xdim; x++)
                    {
                        if (im[y, x] == objectPixel)
                        {
                            // The 3x3 scan below also counts the centre pixel, which is known to
                            // be an object pixel, so starting at -1 leaves m as the number of
                            // object neighbours only.
                            m = -1;
                            // Pixels in the first or last row or column fail this test and are
                            // never eroded.
                            if (y - 1 >= 0 && y + 1 < ydim && x - 1 >= 0 && x + 1 < xdim)
                            {
                                for (k = -1; k <= 1; k++)
                                {
                                    for (l = -1; l <= 1; l++)
                                    {
                                        if (im[y + k, x + l] == objectPixel)
                                            m++;
                                    }
                                }
                                // Example with severity 3: a pixel with two object neighbours gets
                                // m = 2 and is cleared, while one with three stays. Severity 0
                                // never clears anything, since m is never negative here.
                                if (m < severity)
                                {                                    
                                    out_im[y, x] = 0;
                                }
                            }
                        }
                    }
                }
                // Cloning rather than aliasing matters here: if im and out_im shared one array,
                // pixels cleared earlier in a pass would change the neighbour counts of later
                // pixels in the same pass.
                im = (int[,])out_im.Clone();
            }
            return out_im;
        }

        /// <summary>
        /// Fills background regions enclosed by the object. The inverted image is labelled with
        /// 4-connectivity, and each background component with a label above 1 and at most maxSize
        /// pixels is set to 1 in a copy of im. Example with maxSize 20: a 12-pixel hole is filled,
        /// while a 50-pixel background pocket stays open.
        /// </summary>
        private int[,] fillHoles(int[,] im, int xdim, int ydim, int maxSize)
        {
            int x, y;
            int[,] inv_im, cim;
            int[] csize;
            //invert the image
            inv_im = invertImage(im, xdim, ydim);

            //connected component label holes
            cim = conlab2d(inv_im, xdim, ydim, 4);

            //get component label sizes
            csize = getSize2d(cim, xdim, ydim);

            //copy im
            for (y = 0; y < ydim; y++)
            {
                for (x = 0; x < xdim; x++)
                {
                    // inv_im is no longer needed after labelling and sizing, so its array is
                    // reused to hold the output copy of im.
                    inv_im[y, x] = im[y, x];
                }
            }

            //remove holes and merge
            for (y = 0; y < ydim; y++)
            {
                for (x = 0; x < xdim; x++)
                {
                    // Labels 0 and 1 are skipped; the component holding the top-left background
                    // pixel normally receives label 1 and is taken to be the outer background.
                    if (cim[y, x] > 1 && csize[cim[y, x]] <= maxSize)
                    {
                        // csize is indexed by label, and getSize2d sizes it from the largest label
                        // in cim, so every label met here has a slot.
                        inv_im[y, x] = 1;
                    }
                }
            }
            return inv_im;
        }

        /// <summary>
        /// Computes 1 - value for each pixel, which swaps 0 and 1 for a binary image. A new [ydim,
        /// xdim] array is returned and im is left unchanged.
        /// </summary>
        private int[,] invertImage(int[,] im, int xdim, int ydim)
        {
            int x, y;
            int[,] new_im;
            new_im = new int[ydim, xdim];
            for (y = 0; y < ydim; y++)
            for (x = 0; x < xdim; x++)
                new_im[y, x] = 1 - im[y, x];
            return new_im;
        }

        /// <summary>
        /// Counts pixels per label. The array has one slot for each value from 0 to the largest
        /// label, so labels index it directly and size[0] holds the background count. Example:
        /// labels 0..3 give a four-element array. Because labels are used as indices, they must not
        /// be negative.
        /// </summary>
        private int[] getSize2d(int[,] im, int xdim, int ydim)
        {
            int x, y;
            int maxLabel = 0;

            //find the largest label
            for (y = 0; y < ydim; y++)
            {
                for (x = 0; x < xdim; x++)
                {
                    if (im[y, x] > maxLabel)
                        maxLabel = im[y, x];
                }
            }
            maxLabel++;

            int[] size = new int[maxLabel];
            for (x = 0; x < maxLabel; x++)
            {
                size[x] = 0;
            }

            //count the pixels of each label
            for (y = 0; y < ydim; y++)
            {
                for (x = 0; x < xdim; x++)
                {
                    size[im[y, x]]++;
                }
            }
            return size;
        }

        //****************************************************************
        //labels the connected components of a binary image in two passes:
        //the first pass assigns provisional labels and records equivalences in a table,
        //the second pass resolves the equivalences and numbers the components consecutively
        //****************************************************************
        private int[,] conlab2d(int[,] data, int xdim, int ydim, int nneighbor)
        {
            // Union-find style: table[l] points toward the representative of provisional label l,
            // and a label is a root when table[l] == l. Neighbours are read from out_im, where
            // pixels not yet visited in the raster scan are still 0. So only already labelled
            // pixels contribute, even though the whole 3x3 window is examined.
            int x, y, i, j;
            int[] comp;
            int[,] out_im;
            int tlab, lab, count, nx, ny, minLab;
            // The table starts with room for 3500 provisional labels and is enlarged in steps of
            // 2000 when lab nears its end.
            int tablelen = 3500;
            int[] table, tmptable;

            // cn collects the distinct table entries of labelled neighbours. A 3x3 window has at
            // most nine positions, so ten slots are enough.
            int[] cn = new int[10];

            out_im = new int[ydim, xdim];
            for (y = 0; y < ydim; y++)
            {
                for (x = 0; x < xdim; x++)
                {
                    out_im[y, x] = 0;
                }
            }

            // Provisional labels start at 1, because 0 reads as "unlabelled": the neighbour test
            // only accepts out_im > 0 and the final pass skips zeros.
            table = new int[tablelen];
            lab = 1;

            for (y = 0; y < ydim; y++)
            {
                for (x = 0; x < xdim; x++)
                {
                    // Any nonzero input value counts as foreground.
                    if (data[y, x] != 0)
                    {
                        count = 0;
                        // For nneighbor other than 4 or 8 no neighbour is examined, count stays 0,
                        // and every foreground pixel gets a label of its own.
                        switch (nneighbor)
                        {
                            case 4: // 2-D 4-connected neighborhood
                                for (i = -1; i <= 1; i++)
                                {
                                    for (j = -1; j <= 1; j++)
                                    {
                                        // |i| + |j| <= 1 keeps the centre and the four edge
                                        // neighbours and drops the diagonals.
                                        if (Math.Abs(i) + Math.Abs(j) <= 1)
                                        {
                                            nx = x + j;
                                            ny = y + i;
                                            if (nx >= 0 && nx < xdim && ny >= 0 && ny < ydim && out_im[ny, nx] > 0)
                                            {
                                                int m = 0;
                                                // The linear search deduplicates entries. Two
                                                // neighbours whose table entries are equal add one
                                                // entry to cn, so a pixel beside two pixels of the
                                                // same region takes the single-neighbour path.
                                                while (m < count && cn[m] != table[out_im[ny, nx]])
                                                    m++;
                                                if (m == count)
                                                    cn[count++] = table[out_im[ny, nx]];
                                            }
                                        }
                                    }
                                }
                                break;

                            case 8: // 2-D 8-connected neighborhood
                                for (i = -1; i <= 1; i++)
                                {
                                    for (j = -1; j <= 1; j++)
                                    {
                                        nx = x + j;
                                        ny = y + i;
                                        if (nx >= 0 && nx < xdim && ny >= 0 && ny < ydim && out_im[ny, nx] > 0)
                                        {
                                            int m = 0;
                                            while (m < count && cn[m] != table[out_im[ny, nx]])
                                                m++;
                                            if (m == count) cn[count++] = table[out_im[ny, nx]];
                                        }
                                    }
                                }
                                break;
                        }

                        switch (count) // all right - which value do we use??
                        {
                            case 0: // no neighbors, so create new region with new label
                                out_im[y, x] = lab;
                                table[lab] = lab;
                                lab++;

                                // Growth example: with tablelen 3500 the table is enlarged once
                                // lab reaches 3498, and the new array holds 5501 entries. Entries
                                // 0..lab are copied through tmptable, so all existing parent links
                                // survive.
                                if (lab >= tablelen - 2)
                                {
                                    tablelen += 2000;
                                    tmptable = new int[tablelen];
                                    // DoEvents lets the form process pending window messages
                                    // during long labelling runs. Any handler that runs here
                                    // executes in the middle of this method.
                                    System.Windows.Forms.Application.DoEvents();
                                    for (i = 0; i < lab + 1; i++)
                                        tmptable[i] = table[i];
                                    table = null;

                                    table = new int[tablelen + 1];
                                    for (j = 0; j < lab + 1; j++)
                                        table[j] = tmptable[j];
                                }

                                break;

                            case 1: // one neighbor, so used its value
                                // cn[0] may be a non-root label here. The final pass follows the
                                // table chain from it, so the pixel still ends up with its
                                // component's number.
                                out_im[y, x] = cn[0];
                                break;

                            // Each neighbour label is first followed to its root, and every
                            // other root is redirected to the smallest one, which keeps table
                            // entries pointing to labels no larger than themselves, so the chains
                            // followed below end at a root.
                            default: // several neighbors, so use the smallest label and merge the others into it
                                // Example: neighbours labelled 5 and 3, where table[5] = 2, give
                                // cn = {2, 3}. minLab is then 2, table[3] is set to 2, and the
                                // pixel is labelled 2.
                                for (i = 0; i < count; i++)
                                    while (table[cn[i]] != cn[i]) cn[i] = table[cn[i]];
                                minLab = cn[0];
                                for (i = 0; i < count; i++)
                                    if (cn[i] < minLab) minLab = cn[i];
                                for (i = 0; i < count; i++)
                                    if (cn[i] != minLab)
                                        table[cn[i]] = minLab; // min
                                out_im[y, x] = minLab;
                                break;
                        }
                    }
                }
            }
            // comp maps each root to a consecutive component number in increasing root order.
            // Non-root slots stay 0 and are never read, because every chain ends at a root.
            // Example: roots 1, 4 and 7 become components 1, 2 and 3.
            comp = new int[lab + 1];
            tlab = 0;

            for (i = 1; i <= lab; i++)
                if (table[i] == i) comp[i] = ++tlab;

            for (y = 0; y < ydim; y++)
                for (x = 0; x < xdim; x++)
                    if (out_im[y, x] > 0)
                    {
                        var ii = out_im[y, x];
                        // Following the chain to its root makes the output independent of how
                        // deeply labels were merged. Background stays 0, so output labels run from
                        // 1 to the component count.
                        while (table[ii] != ii)
                        {
                            ii = table[ii];
                        }

                        out_im[y, x] = comp[ii];
                    }

            System.Windows.Forms.Application.DoEvents();
            return out_im;

        }

        /// <summary>
        /// Writes 1 where the value is strictly above threshold and 0 elsewhere, over dim.Height
        /// rows and dim.Width columns. A pixel equal to the threshold counts as background.
        /// </summary>
        private int[,] imageThreshold(int[,] imageIn, Size dim, int threshold)
        {
            int[,] imageOut = new int[dim.Height, dim.Width];

            for (int i = 0; i < dim.Height; i++)
            {
                for (int j = 0; j < dim.Width; j++)
                {
                    if (imageIn[i, j] > threshold)
                        imageOut[i, j] = 1;
                    else
                        imageOut[i, j] = 0;
                }
            }
            return imageOut;
        }

        /// <summary>
        /// An output pixel is 1 when any in-bounds disk position around it covers a nonzero data
        /// pixel, so each object grows by the disk radius. Positions outside the image are ignored,
        /// so the border does not seed new pixels. Since se2 = seSize / 2, even sizes behave like
        /// the next odd size: seSize 4 and 5 both give se2 = 2.
        /// </summary>
        private int[,] imgDilate(int[,] data, int xdim, int ydim, int seSize)
        //! This image dilation operator takes a binary (0/1) image and
        //! dilates each "1" using a circular structuring element (SE).
        //! The actual operator is integral to this
        //! routine - see the operator code in the conditional statements below.
        //! @param data data image to be dilated
        //! @param seSize sets the size of the structuring element (filter)
        //! @return the dilated image
        {
            int tval = 1;        //! pixel value representing a target in the structuring element
            int othval = 0;       //! pixel value representing a non-target in the structuring element
            int se = seSize;             //! size of the square structuring element (seSize is diameter)
            // For seSize 5, se2 = 2 and the element spans -2..2.
            int se2 = se / 2;           //! distance from the square structuring element's center to an edge
            int x, y, ii, jj, fnd;
            int[,] out_im;
            int[,] SEfilt = new int[2 * se2 + 1, 2 * se2 + 1];
            for (ii = -se2; ii <= se2; ii++)
            {
                for (jj = -se2; jj <= se2; jj++)
                {
                    SEfilt[ii + se2, jj + se2] = tval;
                    // A position belongs to the disk when its distance from the centre is below
                    // se2 + 1. For seSize 5 every position of the 5x5 square qualifies, because
                    // the corner distance is about 2.83 < 3. For seSize 7 only the four corners
                    // (distance about 4.24) drop out.
                    if (Math.Sqrt(Math.Pow(ii, 2) + Math.Pow(jj, 2)) >= se2 + 1) SEfilt[ii + se2, jj + se2] = othval;
                }
            }

            out_im = new int[ydim, xdim];

            for (y = 0; y < ydim; y++)
            {
                for (x = 0; x < xdim; x++)
                {
                    fnd = 0;
                    for (ii = -se2; ii <= se2; ii++)
                    {
                        for (jj = -se2; jj <= se2; jj++)
                        {
                            if (y + ii >= 0 && y + ii < ydim && x + jj >= 0 && x + jj < xdim &&
                                SEfilt[ii + se2, jj + se2] == tval && data[y + ii, x + jj] != 0)
                                fnd = 1;
                        }
                    }
                    if (fnd == 1)
                        out_im[y, x] = 1;
                    else
                        out_im[y, x] = 0;
                }
            }

            return out_im;
        }

        /// <summary>
        /// An output pixel stays 1 only when every in-bounds disk position covers a nonzero pixel.
        /// Any nonzero value counts as object, and the result is 0/1 whatever the input values. The
        /// disk is built exactly as in imgDilate.
        /// </summary>
        private int[,] imgErode(int[,] data, int xdim, int ydim, int seSize)
        //! This image erosion operator takes a binary (0/1) image and
        //! erodes it using a circular structuring element (SE).
        //! The actual operator is integral to this
        //! routine - see the operator code in the conditional statements below.
        //! @param data data image to be eroded
        //! @param seSize sets the size of the structuring element (filter)
        //! @return the eroded image
        {
            int othval = 0;      //! pixel value representing a non-target in the structuring element
            int tval = 1;       //! pixel value representing a target in the structuring element
            int se = seSize;             //! size of the square structuring element (seSize is diameter)
            int se2 = se / 2;           //! distance from the square structuring element's center to an edge
            int x, y, ii, jj, fnd;
            int[,] SEfilt, out_im;

            SEfilt = new int[2 * se2 + 1, 2 * se2 + 1];
            for (ii = -se2; ii <= se2; ii++)
            {
                for (jj = -se2; jj <= se2; jj++)
                {
                    SEfilt[ii + se2, jj + se2] = tval;
                    if (Math.Sqrt(Math.Pow(ii, 2) + Math.Pow(jj, 2)) >= se2 + 1)
                        SEfilt[ii + se2, jj + se2] = othval;
                }
            }

            out_im = new int[ydim, xdim];

            for (y = 0; y < ydim; y++)
            {
                for (x = 0; x < xdim; x++)
                {
                    // fnd starts at 1, and any disk position lying over a zero clears it.
                    fnd = 1;
                    for (ii = -se2; ii <= se2; ii++)
                    {
                        for (jj = -se2; jj <= se2; jj++)
                        {
                            // A zero under a disk position clears the pixel. Out-of-bounds
                            // positions are ignored, so the edges do not erode the object by
                            // themselves.
                            if (y+ii >= 0 && y+ii < ydim && x+jj >=0 && x+jj < xdim &&
                                (SEfilt[ii + se2, jj + se2] == tval && data[y + ii, x + jj] == 0))
                                fnd = 0;
                        }
                    }
                    if (fnd == 1)
                        out_im[y, x] = 1;
                    else
                        out_im[y, x] = 0;
                }
            }
            return out_im;
        }

        /// <summary>
        /// Counts how often each pixel value occurs over imSize.Height rows and imSize.Width
        /// columns. getThreshold then smooths the result and searches it for a flat stretch.
        /// </summary>
        private double[] getHistogram(int[,] image, Size imSize)
        {
            double[] histogram = new double[256];
            double sum = 0;
            for (int i = 0; i < 255; i++)
            {
                histogram[i] = 0;
            }

            //this loop grabs the total number of values for each pixel value(0 - 255)
            for (int j = 0; j < imSize.Height; j++)
            {
                for (int k = 0; k < imSize.Width; k++)
                {
                    // Pixel values are used directly as bin indices, so every value must lie in
                    // 0..255, or the lookup throws IndexOutOfRangeException.
                    histogram[image[j, k]] = histogram[image[j, k]] + 1;
                }
            }

            for (int i = 0; i < 255; i++)
            {
                sum = histogram[i] + sum;
            }

            for (int i = 0; i < 255; i++)
            {
                histogram[i] = histogram[i] / sum;
            }
            return histogram;
        } // end getHistogram

        /// <summary>
        /// A 5-tap moving average: output bin i is the mean of input bins i-2..i+2, with bin 0
        /// repeated for the missing bins left of the start. Example: h[0] = 0.1, h[1] = 0.2 and
        /// h[2] = 0.3 give a first output of (0.1 + 0.1 + 0.1 + 0.2 + 0.3) / 5 = 0.16.
        /// </summary>
        private double[] smoothHistogram(double[] histogram)
        {
            double[] newHistogram = new double[256]; //declare smoothed histogram
            double[] pixelArray; //declare array that contain pixel values
            int loop1, loop2; //declare for loop index objects
            pixelArray = new double[5]{
                //initialize array
              ((histogram[0])/5),
              ((histogram[0])/5),
              ((histogram[0])/5),
              ((histogram[1])/5),
              ((histogram[2])/5)
              };

            for (loop1 = 0; loop1 < 255; loop1++)
            {
                newHistogram[loop1] = 0;
            }

            // The window slides one bin per step. The sum is written, the four newer entries move
            // down, and bin loop2 + 3 enters, so at loop2 = 251 the window holds bins 249..253.
            // Output bins 252 and up keep their initial 0.
            for (loop2 = 0; loop2 < 252; loop2++)
            {
                newHistogram[loop2] = pixelArray[0] + pixelArray[1] + pixelArray[2] + pixelArray[3] + pixelArray[4];
                pixelArray[0] = pixelArray[1];
                pixelArray[1] = pixelArray[2];
                pixelArray[2] = pixelArray[3];
                pixelArray[3] = pixelArray[4];
                pixelArray[4] = (histogram[loop2 + 3]) / 5;
            }
            return newHistogram;
        }

        /// <summary>
        /// Scans the smoothed histogram from bin 5 upward for the first bin where the slope over
        /// the previous three bins is negative but above the tolerance localZero. The threshold is
        /// that bin plus 1, or 20 when no bin qualifies.
        /// </summary>
        private int getThreshold(int[,] data, Size imSze, int thresholdValue)
        {
            int t = 20;
            double[] histogram;
            double[] newHistogram;
            double deriv = 0;
            double localZero = 0;

            // thresholdValue selects the tolerance: 1 allows slopes down to -0.1, and each step up
            // to 4 makes it ten times tighter. Any other value, including 0 or negatives, uses
            // -0.00001.
            if (thresholdValue == 1) { localZero = -.1; }
            else if (thresholdValue == 2) { localZero = -.01; }
            else if (thresholdValue == 3) { localZero = -.001; }
            else if (thresholdValue == 4) { localZero = -.0001; }
            else { localZero = -.00001; }

            histogram = getHistogram(data, imSze);
            newHistogram = smoothHistogram(histogram);
            for (int runs = 5; runs < 252; runs++) // Bins 0..251 are smoothed
            {
                // Example: smoothed values of 0.0503 at bin 7 and 0.0500 at bin 10 give a slope of
                // -0.0001. That passes with thresholdValue 3 (tolerance -0.001) and yields t = 11.
                // A zero slope never passes, because the test needs a value strictly below 0.
                deriv = (newHistogram[runs] - newHistogram[runs - 3]) / 3;
                if (deriv > localZero && deriv < 0)
                {
                    t = runs + 1;
                    break;
                }
            }

            // When menuChecks.PhaseContrast is set and Blue is the only channel enabled, the
            // threshold is halved and truncated, so 11 becomes 5.
            if (frmCellQA4MIViewer.menuChecks.PhaseContrast &&
                frmCellQA4MIViewer.enabledChannels.Blue &&
                frmCellQA4MIViewer.enabledChannels.Green == false &&
                frmCellQA4MIViewer.enabledChannels.Red == false)
            {
                double tmpt = (t * (.500));
                t = (int)tmpt;
            }
            return t;
        }
        
        ///  getOtsu()
        ///
        /// Otsu's selection criterion    
        /// select the threshold with the smallest total intensity variance
        /// the idea is to make each cluster as tight as possible, thus minimizing
        /// their overlap.
        /// based on the fact that the total variance of a mixture of two
        /// distributions is equal to the sum of the variances
        ///
        ///
        /// where sigma_t^2 = sum[i = 1 to N of ((tauNot-i)-mu_t)^2 * p(tauNot-i)]
        /// and mu_t = sum[i = 1 tot N of (t-i) * p(t-i)]
        ///
        /// N.Otsu: A threshold selection method from gray - level histograms
        /// IEEE Trans. Systems, Man and Cybernetics,Vol. 9, 62 - 66
        private int getOtsu(int[,] data, int[,] mask, int xdim, int ydim)
        {
            // Only pixels with mask > 0 take part. Each candidate t splits them into class a
            // (values below t) and class b (the rest). var_a and var_b are sums of squared
            // deviations, not averages, so their total is the pixel count times the weighted
            // within-class variance, and the t with the smallest total is chosen. Each candidate
            // rescans the image twice, so the cost grows with the value range times the pixel
            // count.
            int x, y, t, thresh, min_t, max_t;

            double[] sigma_sq = new double[65536];
            double var_a, var_b;
            double mu_a, mu_b;
            double num_a, num_b;
            double min_sigma_sq, max_sigma_sq;

            min_t = 256;
            max_t = 0;

            //determine the minimum and maximum values in the data set
            //subject to mask
            for (y = 0; y < ydim; y++)
            {
                for (x = 0; x < xdim; x++)
                {
                    if (mask[y, x] > 0)
                    {
                        if (data[y, x] > max_t) max_t = data[y, x];
                        if (data[y, x] < min_t) min_t = data[y, x];
                    }
                }
            }

            // thresh stays -1 when no candidate exists. That happens when no pixel is masked,
            // since min_t and max_t then keep 256 and 0, or when max_t - min_t < 2.
            thresh = -1;
            min_sigma_sq = 1e9;
            max_sigma_sq = -1;

            // Starting at min_t + 1 and stopping below max_t puts the minimum in class a and the
            // maximum in class b, so num_a and num_b are never zero in the divisions below.
            // Example: masked values 10, 12, 20 and 22 give candidates t = 11..21. Every t from 13
            // to 20 splits {10, 12} from {20, 22} with total 4, and 13 is kept because a later
            // equal total does not replace it.
            for (t = min_t + 1; t < max_t; t ++)
            {
                var_b = 0;
                var_a = 0;

                mu_b = 0;
                mu_a = 0;

                num_a = 0;
                num_b = 0;

                //split the data in two classes, each having it's own mean (mu) and variance (sigma_sq) 
                for (y = 0; y < ydim; y++)
                {
                    for (x = 0; x < xdim; x++)
                    {
                        if (mask[y, x] > 0)
                        {
                            if (data[y, x] < t)
                            {
                                // if t = background value, then we are looking at the sigma_sq of the
                                // foreground, vice-versa for variance_a
                                mu_a = mu_a + (data[y, x]);
                                num_a = num_a + 1;
                            }
                            else
                            {
                                mu_b = mu_b + (data[y, x]);
                                num_b = num_b + 1;
                            }
                        }
                    }
                }
                mu_a /= num_a;
                mu_b /= num_b;

                for (y = 0; y < ydim; y++)
                {
                    for (x = 0; x < xdim; x++)
                    {
                        if (mask[y, x] > 0)
                        {
                            if (data[y, x] < t)
                            {
                                // if t = background value, then we are looking at the sigma_sq of the
                                // foreground, vice-versa for variance_a
                                var_a = var_a + (data[y, x] - mu_a) * (data[y, x] - mu_a);
                            }
                            else
                            {
                                var_b = var_b + (data[y, x] - mu_b) * (data[y, x] - mu_b);
                            }
                        }
                    }
                }

                sigma_sq[t] = var_a + var_b; /* SUM(t) */

                if (sigma_sq[t] < min_sigma_sq) //minimize sigma_sq
                {
                    min_sigma_sq = sigma_sq[t];
                    thresh = t;
                }

                if (sigma_sq[t] > max_sigma_sq) max_sigma_sq = sigma_sq[t];
            }

            // DoEvents lets the form process pending window messages once the search ends.
            System.Windows.Forms.Application.DoEvents();
            return thresh;
        }


        /// <summary>
        /// For each frame, replaces every pixel with its absolute distance from the frame mean
        /// rounded to an integer, then adds an edge term via getEnhancedEdges. Arrays here are
        /// indexed [first dimension of size xdim, second of size ydim, frame]. Example: a frame
        /// mean of 100.4 rounds to 100, so pixels 90 and 112 become 10 and 12.
        /// </summary>
        private int[,,] phaseContrastConversion(int[,,] array, int xdim, int ydim, int frames)
        {
            int[,,] phase = new int[xdim, ydim, frames];
            double offset = 0;
            for (int frmCount = 0; frmCount < frames; frmCount++)
            {
                for (int rowCount = 0; rowCount < xdim; rowCount++)
                {
                    for (int colCount = 0; colCount < ydim; colCount++)
                    {
                        offset = array[rowCount, colCount, frmCount] + offset;
                    }
                }
                offset = offset / (xdim * ydim);
                for (int rowCount = 0; rowCount < xdim; rowCount++)
                {
                    for (int colCount = 0; colCount < ydim; colCount++)
                    {
                        phase[rowCount, colCount, frmCount] = Math.Abs(array[rowCount, colCount, frmCount] - (int)Math.Round(offset));
                    }
                }
                // offset is reset per frame because the sum above accumulates into it.
                offset = 0;
            }

            phase = getEnhancedEdges(phase, xdim, ydim, frames);
            return phase;
        }

        /// <summary>
        /// For each frame, copies the plane out, passes it to backgroundCompensation.getStdev, adds
        /// the result to the plane and caps the sum at 255. The array passed in is modified in
        /// place and also returned. phaseContrastConversion passes its own new array, so its input
        /// stays unchanged.
        /// </summary>
        private int[,,] getEnhancedEdges(int[,,] array, int xdim, int ydim, int frames)
        {
            int[,] image = new int[xdim, ydim];

            for (int framCounter = 0; framCounter < frames; framCounter++)
            {
                for (int rowCount = 0; rowCount < xdim; rowCount++)
                {
                    for (int colCount = 0; colCount < ydim; colCount++)
                    {
                        image[rowCount, colCount] = array[rowCount, colCount, framCounter];
                    }
                }
                image = backgroundCompensation.getStdev(image, ydim, xdim, 1, false);
                for (int rowCount = 0; rowCount < xdim; rowCount++)
                {
                    for (int colCount = 0; colCount < ydim; colCount++)
                    {
                        array[rowCount, colCount, framCounter] = image[rowCount, colCount] + array[rowCount, colCount, framCounter];
                        if (array[rowCount, colCount, framCounter] > 255)
                        {
                            array[rowCount, colCount, framCounter] = 255;
                        }
                    }
                }
            }
            return array;
        }


        /// <summary>
        /// Subtracts a background estimate from tmpA and clamps the result to 0..255. It also adds
        /// the rounded estimate into grayImageGlobal.backgroundConversion, which therefore
        /// accumulates over repeated calls. The estimate comes from
        /// backgroundCompensation.correctBackground with a histogram threshold, and getThreshold is
        /// given the form's xydim, so xydim must describe tmpA. Three shape checks compare edge
        /// samples with the centre value before the subtraction.
        /// </summary>
        private int[,] getBackground(int[,] tmpA, int xdim, int ydim, int frames, bool batch)
        {
            int thresholdValue_Array = 0;
            double[,] backgroundImage;
            int[,] cleanData = new int[ydim, xdim];


            int threshold = getThreshold(tmpA, xydim, 1);

            backgroundImage = backgroundCompensation.correctBackground(tmpA, xdim, ydim, batch, threshold);

            // If all four corners exceed the centre, the estimate is negated. Example: corners of
            // 40 and a centre of 30 become -40 and -30, which puts the corners below the centre.
            double centerIntensityValue = backgroundImage[ydim / 2, xdim / 2];
            if (backgroundImage[0, 0] > centerIntensityValue && backgroundImage[0, xdim - 1] > centerIntensityValue &&
                backgroundImage[ydim - 1, 0] > centerIntensityValue && backgroundImage[ydim - 1, xdim - 1] > centerIntensityValue)
            {
                for (int xCount = 0; xCount < ydim; xCount++)
                {
                    for (int yCount = 0; yCount < xdim; yCount++)
                    {
                        backgroundImage[xCount, yCount] = -1 * backgroundImage[xCount, yCount];
                    }
                }
            }
            // After a possible negation, the estimate is set to zero, so nothing is subtracted,
            // when either pair of opposite corners both exceed the centre. Example: corners (0,0)
            // and (ydim-1, xdim-1) at 50, the other two at 10 and the centre at 30. The first test
            // fails, this one succeeds, and the whole estimate becomes 0.
            centerIntensityValue = backgroundImage[ydim / 2, xdim / 2];
            if ((backgroundImage[0, 0] > centerIntensityValue && backgroundImage[ydim - 1, xdim - 1] > centerIntensityValue)
                || (backgroundImage[ydim - 1, 0] > centerIntensityValue && backgroundImage[0, xdim - 1] > centerIntensityValue))
            {
                for (int xCount = 0; xCount < ydim; xCount++)
                {
                    for (int yCount = 0; yCount < xdim; yCount++)
                    {
                        backgroundImage[xCount, yCount] = 0;
                    }
                }
            }

            // The same zeroing applies when the left and right midpoints of the middle row, or the
            // top and bottom midpoints of the middle column, both exceed the centre.
            centerIntensityValue = backgroundImage[ydim / 2, xdim / 2];
            if ((backgroundImage[ydim / 2, 0] > centerIntensityValue && backgroundImage[ydim / 2, xdim - 1] > centerIntensityValue)
                || (backgroundImage[ydim - 1, xdim / 2] > centerIntensityValue && backgroundImage[0, xdim / 2] > centerIntensityValue))
            {
                for (int xCount = 0; xCount < ydim; xCount++)
                {
                    for (int yCount = 0; yCount < xdim; yCount++)
                    {
                        backgroundImage[xCount, yCount] = 0;
                    }
                }
            }
            // xCount walks rows and yCount walks columns, matching the [row, column] layout of
            // tmpA. Example: a pixel of 120 over an estimate of 30.6 gives (int)89.4 = 89 in
            // cleanData, while Math.Round adds 31 to backgroundConversion.
            for (int xCount = 0; xCount < ydim; xCount++)
            {
                for (int yCount = 0; yCount < xdim; yCount++)
                {
                    thresholdValue_Array = (int)(tmpA[xCount, yCount] - backgroundImage[xCount, yCount]);
                    if (thresholdValue_Array < 0) { thresholdValue_Array = 0; }
                    if (thresholdValue_Array > 255) { thresholdValue_Array = 255; }
                    cleanData[xCount, yCount] = thresholdValue_Array;
                    frmCellQA4MIViewer.grayImageGlobal.backgroundConversion[xCount, yCount] =
                        (int)Math.Round(backgroundImage[xCount, yCount]) + frmCellQA4MIViewer.grayImageGlobal.backgroundConversion[xCount, yCount];
                }
            }
            return cleanData;
        }

        /// <summary>
        /// Stretches img to the range 0..255. The minimum and maximum are found and both divided by
        /// frame with integer division. Each pixel's img / frame is then shifted by the divided
        /// minimum and scaled so that the divided maximum maps to 255. Example with frame 2,
        /// minimum 20 and maximum 520: aveMin is 10 and aveMax is 250, so 520 maps to (260 - 10) *
        /// 255 / 250 = 255 and 20 maps to 0.
        /// </summary>
        private int[,] normalizeImage(int[,] img, Size dim, int frame)
        {
            int aveMin = int.MaxValue, aveMax = 0;

            int[,] image = new int[dim.Height, dim.Width]; //return array

            for (int row = 0; row < xydim.Height; row++)
            {
                for (int col = 0; col < xydim.Width; col++)
                {
                    if (img[row, col] < aveMin)//get average mins
                    {
                        aveMin = img[row, col];
                    }
                    if (img[row, col] > aveMax)//get average maxes
                    {
                        aveMax = img[row, col];
                    }
                }
            }

            aveMin /= frame;//average the mins based on frame
            aveMax = (aveMax / frame) - aveMin;//average the maxes based on frame and the mins

            for (int row = 0; row < dim.Height; row++)
            {
                for (int col = 0; col < dim.Width; col++)
                {
                    image[row, col] = (int)Math.Round((((img[row, col] / (double)frame) - aveMin) * (255.0 / (double)aveMax)));
                    if (image[row, col] > 255)
                    {//do not exceed 255 value
                        image[row, col] = 255;
                    }
                }

            }
            return image;
        }

        /// <summary>
        /// Runs medianFilter on each frame plane and stacks the results into a new array of the
        /// same [xdim, ydim, frames] shape.
        /// </summary>
        private int[,,] MedFilt4Channels(int[,,] array, int xdim, int ydim, int frames)
        {
            int[,,] out_im = new int[xdim, ydim, frames];
            int[,] array2d = new int[xdim, ydim];
            int[,] retval;

            for (int i = 0; i < frames; i++)
            {
                for (int j = 0; j < xdim; j++)
                {
                    for (int k = 0; k < ydim; k++)
                    {
                        array2d[j, k] = array[j, k, i];
                    }
                }

                // The plane's first dimension has length xdim, and medianFilter treats its xdim
                // argument as the second dimension. Passing ydim and xdim in swapped order
                // therefore matches the plane's shape. array2d can be reused for the next frame
                // because medianFilter returns a new array.
                retval = medianFilter(array2d, ydim, xdim);

                for (int j = 0; j < xdim; j++)
                {
                    for (int k = 0; k < ydim; k++)
                    {
                        out_im[j, k, i] = retval[j, k];
                    }
                }
            }
            return out_im;
        }

        /// <summary>
        /// Follows the same per-frame scheme as MedFilt4Channels, with gaussianFilter and the same
        /// swapped size arguments. The filter's zero border band appears in every output plane.
        /// </summary>
        private int[,,] GaussianFilt4Channels(int[,,] array, int xdim, int ydim, int frames)
        {
            int[,,] out_im = new int[xdim, ydim, frames];
            int[,] array2d = new int[xdim, ydim];
            int[,] retval;

            for (int i = 0; i < frames; i++)
            {
                for (int j = 0; j < xdim; j++)
                {
                    for (int k = 0; k < ydim; k++)
                    {
                        array2d[j, k] = array[j, k, i];
                    }
                }
                retval = gaussianFilter(array2d, ydim, xdim);
                for (int j = 0; j < xdim; j++)
                {
                    for (int k = 0; k < ydim; k++)
                    {
                        out_im[j, k, i] = retval[j, k];
                    }
                }
            }
            return out_im;
        }

        private int[,] gaussianFilter(int[,] im, int xdim, int ydim)
        {
            int x, y, j, k, l;
            float sum, pix;
            const int size = 9;
            int half = size / 2;

            // With half = 4 this is 32 / ln(100), about 6.95, so each kernel weight is exp(-r^2 /
            // 6.95). That gives 1 at the centre, 0.1 at distance 4 along a row or column, and 0.01
            // at the corners, where r^2 = 32.
            double smoothing_factor = -2 * half * half / Math.Log(0.01);

            float[,] kernel = new float[size, size];
            float kernelSum = 0;

            int[,] out_im = new int[ydim, xdim];

            for (y = 0; y < size; y++)
            {
                for (x = 0; x < size; x++)
                {
                    double radialdist = Math.Sqrt(((x - half) * (x - half) + (y - half) * (y - half)));
                    kernel[y, x] = (float)Math.Exp(-radialdist * radialdist / smoothing_factor);
                    kernelSum = kernel[y, x] + kernelSum;
                }
            }

            // Only pixels at least half = 4 pixels from every edge are computed, so the 4-pixel
            // border band of out_im keeps its default 0.
            for (x = half; x < xdim - half; x++)
            {
                for (y = half; y < ydim - half; y++)
                {
                    sum = 0;
                    for (k = -half; k <= half; k++) //move right now
                    {
                        j = x + k;
                        for (l = -half; l <= half; l++) //move down now
                        {
                            // The kernel is indexed [k, l] with k as the column offset, but the
                            // kernel is symmetric, so the index order does not change the result.
                            pix = kernel[(k + half), (l + half)];
                            int ii = y + l;
                            sum = sum + pix * im[ii, j];
                        }
                    }
                    // Dividing by kernelSum makes the weights sum to 1, so a flat region keeps its
                    // value.
                    out_im[y, x] = (int)Math.Round(sum / kernelSum);
                }
            }
            return out_im;
        }

        /// <summary>
        /// A 3x3 median filter on [ydim, xdim] images. The outer rows and columns are copied from
        /// im unchanged.
        /// </summary>
        private int[,] medianFilter(int[,] im, int xdim, int ydim)
        {
            int x, y, j, k, l, t;
            int[,] out_im;
            int[] pix1d;
            const int MEDSIZE = 9;

            out_im = new int[ydim, xdim];
            pix1d = new int[MEDSIZE];


            for (y = 0; y < ydim; y++)
            {
                for (x = 0; x < xdim; x++)
                {
                    out_im[y, x] = im[y, x];
                }
            }
            for (y = 1; y < ydim - 1; y++)
            {
                for (x = 1; x < xdim - 1; x++)
                {
                    k = 0;
                    for (j = -1; j <= 1; j++)
                    {
                        for (t = -1; t <= 1; t++)
                        {
                            pix1d[k++] = im[y + j, x + t];
                            // Insertion sort keeps pix1d ordered as each value arrives, so after
                            // nine values pix1d[4] is the median. Example: 5, 1, 9, 3, 7, 2, 8, 4,
                            // 6 sort to 1..9 and give 5.
                            for (l = k - 1; l > 0 && pix1d[l] < pix1d[l - 1]; l--)
                            {
                                int tmp = pix1d[l];
                                pix1d[l] = pix1d[l - 1];
                                pix1d[l - 1] = tmp;
                            }
                        }
                    }
                    out_im[y, x] = pix1d[4];
                }
            }
            return out_im;
        }

        /// <summary>
        /// A 3-point median on a signal of the given length, with the first and last samples copied
        /// unchanged. Values are read from sig, so earlier outputs never feed later medians.
        /// Example: neighbours 1, 9 and 2 give 2 at the middle position, which removes a one-sample
        /// spike.
        /// </summary>
        private double[] medianFilter1D(double[] sig, int length)
        {
            int i, j, k, n;
            double[] sig1d;
            double[] pix1d;
            sig1d = new double[length];
            pix1d = new double[3];

            for (i = 0; i < length; i++)
            {
                sig1d[i] = sig[i];
            }
            for (n = 1; n < length - 1; n++)
            {
                k = 0;
                for (j = -1; j <= 1; j++)
                {
                    pix1d[k++] = sig[n + j];
                    for (i = k - 1; i > 0 && pix1d[i] < pix1d[i - 1]; i--)
                    {
                        double tmp = pix1d[i];
                        pix1d[i] = pix1d[i - 1];
                        pix1d[i - 1] = tmp;
                    }
                }
                sig1d[n] = pix1d[1];
            }
            return sig1d;
        }

        private int[,] medianRoot(int[,] data, int xdim, int ydim)
        {
            int[,] im;
            int trigger = 0;

            im = new int[ydim, xdim];

            for (int y = 0; y < ydim; y++)
            {
                for (int x = 0; x < xdim; x++)
                {
                    im[y, x] = data[y, x];
                }
            }

            while (trigger > 0)
            {
                im = medianFilter(im, xdim, ydim);
                trigger = 0;
                for (int y = 0; y < ydim; y++)
                {
                    for (int x = 0; x < xdim; x++)
                    {
                        trigger = data[y, x] - im[y, x] + trigger;
                    }
                }
            }
            return im;
        }


        /// <summary>
        /// A circular 5-point moving average: each output is the mean of samples i-2..i+2, with
        /// indices wrapping around the ends. It is computed as a running sum that subtracts the
        /// sample leaving the window and adds the one entering. Signals of length 5 or less are
        /// returned as an unchanged copy.
        /// </summary>
        private double[] meanFilter1D(double[] sig, int length)
        {
            int i;
            double[] sig1d;
            double[] pix1d;
            double sum = 0;
            sig1d = new double[length];
            pix1d = new double[5];

            for (i = 0; i < length; i++)
            {
                sig1d[i] = sig[i];
            }

            if (length > 5)
            {

                // The first window wraps to the end of the signal: output 0 averages samples L-2,
                // L-1, 0, 1 and 2, where L is length.
                pix1d[0] = sig[length - 2] / 5;
                pix1d[1] = sig[length - 1] / 5;
                pix1d[2] = sig[0] / 5;
                pix1d[3] = sig[1] / 5;
                pix1d[4] = sig[2] / 5;

                for (i = 0; i < 5; i++)
                {
                    sum = sum + pix1d[i];
                }
                sig1d[0] = sum;
                sig1d[1] = sig1d[0] - sig[length - 2] / 5 + sig[3] / 5;
                sig1d[2] = sig1d[1] - sig[length - 1] / 5 + sig[4] / 5;

                for (i = 3; i < length - 3; i++)
                {
                    sig1d[i] = sig1d[i - 1] - sig[i - 3] / 5 + sig[i + 2] / 5;
                }
                // The last three outputs add samples that wrap back to the start of the signal;
                // output L-2, for example, adds sample 0. With length 6 the loop above is skipped,
                // and these lines compute outputs 3 through 5 directly from output 2.
                sig1d[length - 3] = sig1d[length - 4] - sig[length - 6] / 5 + sig[length - 1] / 5;
                sig1d[length - 2] = sig1d[length - 3] - sig[length - 5] / 5 + sig[0] / 5;
                sig1d[length - 1] = sig1d[length - 2] - sig[length - 4] / 5 + sig[1] / 5;
            }
            return sig1d;
        }

        /// <summary>
        /// Collects the points whose value equals classIndex, in row-major order, with X as the
        /// column and Y as the row.
        /// </summary>
        private List<Point> getCoordinates(int[,] classData, Size dim, int classIndex)
        {
            List<Point> coords = new List<Point>();
            Point p = new Point();
            for (int j = 0; j < dim.Height; j++)
            {
                for (int k = 0; k < dim.Width; k++)
                {
                    if (classData[j, k] == classIndex)
                    {
                        p.Y = j;
                        p.X = k;
                        // Point is a struct, so Add stores a copy, and reusing p for later points
                        // does not change earlier entries.
                        coords.Add(p);
                    }
                }
            }
            return coords;
        }

        /// <summary>
        /// Averages the points and rounds each coordinate. Example: (0,0), (1,0) and (2,1) give X =
        /// 3 / 3 = 1 and Y = 1 / 3 ≈ 0.33, so the result is (1, 0). Math.Round rounds halves to
        /// even, so an average of 2.5 becomes 2.
        /// </summary>
        private Point getCenterOfMass(List<Point> coords)
        {
            int coord_cnt = coords.Count;
            Point centerPoints = new Point();
            centerPoints.X = 0;
            centerPoints.Y = 0;
            for (int i = 0; i < coord_cnt; i++)
            {
                centerPoints.X = coords[i].X + centerPoints.X;
                centerPoints.Y = coords[i].Y + centerPoints.Y;
            }
            centerPoints.X = (int)Math.Round(centerPoints.X / (float)coord_cnt);
            centerPoints.Y = (int)Math.Round(centerPoints.Y / (float)coord_cnt);
            return centerPoints;
        }

        /// <summary>
        /// Keeps the pixels equal to th and passes that mask through imgClearBorders. It then marks
        /// with th each remaining nonzero pixel that has a zero among its eight neighbours. The
        /// result is an inner boundary one pixel thick, and the outer rows and columns are never
        /// marked. Example: an isolated 3x3 block of th marks its eight outer pixels and leaves the
        /// centre 0.
        /// </summary>
        private int[,] getBoundary(int[,] imTh, int xdim, int ydim, int th)
        {
            int x, y, i, j;
            int[,] out_im = new int[ydim, xdim];
            for (y = 0; y < ydim; y++)
            {
                for (x = 0; x < xdim; x++)
                {
                    if (imTh[y, x] == th)
                        out_im[y, x] = th;
                    else
                        out_im[y, x] = 0;
                }
            }

            out_im = imgClearBorders(out_im, xdim, ydim);

            var boundary = new int[ydim, xdim];
            for (i = 0; i < ydim; i++)
            {
                for (j = 0; j < xdim; j++)
                {
                    boundary[i, j] = 0;
                }
            }

            for (y = 1; y < ydim - 1; y++)
            {
                for (x = 1; x < xdim - 1; x++)
                {
                    if (out_im[y, x] != 0)
                    {
                        int a = 0;
                        for (i = -1; i <= 1; i++)
                        {
                            for (j = -1; j <= 1; j++)
                            {
                                if (out_im[y + i, x + j] == 0)
                                {
                                    a = a + 1;
                                }
                            }
                        }
                        if (a != 0)
                        {
                            boundary[y, x] = th;
                        }
                    }
                }
            }
            return boundary;
        }

        /// <summary>
        /// Computes the Euclidean distance from the centre to each boundary point in list order, so
        /// index i matches boundaryCoords[i].
        /// </summary>
        private double[] getDistance(Point centerPoints, List<Point> boundaryCoords)
        {
            int coordCount = boundaryCoords.Count;
            double[] distance = new double[coordCount];
            for (int i = 0; i < coordCount; i++)
            {
                distance[i] = Math.Sqrt(Math.Pow(boundaryCoords[i].X - centerPoints.X, 2) + Math.Pow(boundaryCoords[i].Y - centerPoints.Y, 2));
            }
            return distance;
        }

        /// <summary>
        /// Checks rows 0 and ydim-1, then columns 0 and xdim-1, for the label. Each break leaves
        /// only the inner loop.
        /// </summary>
        private bool getIsOut(int[,] im, int xdim, int ydim, int index)
        {
            // Returns true when label index appears anywhere on the image edge. Stepping by ydim -
            // 1 visits only the first and last rows: for ydim 5, y takes 0 and 4, and then 8 ends
            // the loop. The column loop below does the same with xdim - 1.
            int x, y;
            bool isOut = false;
            for (y = 0; y < ydim; y += ydim - 1)
            {
                for (x = 0; x < xdim; x++)
                {
                    if (im[y, x] == index)
                    {
                        isOut = true;
                        break;
                    }
                }
            }
            for (y = 0; y < ydim; y++)
            {
                for (x = 0; x < xdim; x += xdim - 1)
                {
                    if (im[y, x] == index)
                    {
                        isOut = true;
                        break;
                    }
                }
            }
            return isOut;
        }

        /// <summary>
        /// Compares the area with that of a circle of the largest radius: 4π·area / (2π·maxRad)^2
        /// simplifies to area / (π·maxRad^2), expressed as a percentage capped at 100. Example:
        /// area 314 and maxRad 10 give about 99.95. An empty or all-zero distance array gives 0.
        /// </summary>
        private double getRoundness(double[] distance, int area)
        {
            int length = distance.Length;
            double maxRad = 0;
            double roundness = 0;
            for (int i = 0; i < length; i++)
            {
                if (distance[i] > maxRad)
                {
                    maxRad = distance[i];
                }
            }
            if (maxRad > 0)
            {
                roundness = ((4 * Math.PI) * area / (Math.Pow((2 * Math.PI * maxRad), 2))) * 100;
            }
            if (roundness > 100) { roundness = 100; }
            return roundness;
        }

        /// <summary>
        /// Returns the smallest centre-to-boundary distance. With an empty list, the starting value
        /// 10000000 is returned.
        /// </summary>
        private double getMinimumRadius(Point centerPoints, List<Point> bCoords)
        {
            int cPCount = bCoords.Count;
            double[] newDistance = new double[cPCount];
            double MinRad = 10000000;
            for (int i = 0; i < cPCount; i++)
            {
                newDistance[i] = Math.Sqrt((Math.Pow((bCoords[i].X - centerPoints.X), 2) + Math.Pow((bCoords[i].Y - centerPoints.Y), 2)));
            }
            for (int i = 0; i < cPCount; i++)
            {
                if (newDistance[i] < MinRad) { MinRad = newDistance[i]; }
            }
            return MinRad;
        }

        /// <summary>
        /// Returns the largest value in distance, or 0 for an empty array.
        /// </summary>
        private double getMaximumRadius(double[] distance)
        {
            int length = distance.Length;
            double maxRad = 0;
            for (int i = 0; i < length; i++)
            {
                if (distance[i] > maxRad)
                {
                    maxRad = distance[i];
                }
            }
            return maxRad;
        }

        /// <summary>
        /// Counts appendages as short stretches where the boundary distance sits more than 20%
        /// above a second, filtered distance profile. Both profiles must have more than 30 samples,
        /// and each is first passed through medianFilter1D. That function returns new arrays, so
        /// the caller's arrays are not changed.
        /// </summary>
        private int getAppendageNumber(double[] distance, double[] distanceFilt)
        {
            int orgDistLength = distance.Length;
            int newDistLength = distanceFilt.Length;
            int numAppend = 0;
            int count = 0;
            bool inVal = false;
            int inCount = 0;

            if ((orgDistLength > 30) && (newDistLength > 30))
            {
                distance = medianFilter1D(distance, orgDistLength);
                distanceFilt = medianFilter1D(distanceFilt, newDistLength);
                for (int i = 1; i < orgDistLength - 1; i++)
                {
                    // Index i is mapped proportionally onto distanceFilt, so profiles of different
                    // lengths are compared at matching fractions. Example: lengths 101 and 51 at i
                    // = 50 give floor(50 / 100 * 50) = 25.
                    inCount = (int)Math.Floor((i / (double)(orgDistLength - 1) * (newDistLength - 1)));
                    // Example: a filtered value of 10 makes any distance above 12 part of a run.
                    if (distance[i] > (distanceFilt[inCount] * 1.2))
                    {
                        inVal = true;
                        count++;
                    }
                    else
                    {
                        // A run of 3..6 samples is counted, and every run ends with count reset.
                        if (count > 2 && count < 7)
                        {
                            // Runs of seven or more samples are not counted, and a run still open
                            // when the loop ends is not counted either.
                            if (inVal) numAppend++;
                        }
                        count = 0;
                        inVal = false;
                    }
                }
            }
            return numAppend;
        }

        /// <summary>
        /// Counts the pixels where the object (origImage == index) and a 0/1 filtered mask
        /// (filtImage == 1) disagree, and expresses that count as a percentage of area. Example:
        /// with an object of area 100, a filtered mask that misses 5 object pixels and adds 3
        /// others gives 8%.
        /// </summary>
        private double getRoughness(int[,] origImage, int[,] filtImage, int area, Size imSize, int index)
        {
            double totalDifference = 0;
            int intensities = 0;
            int pixelCount = 0;

            // Here x walks rows (imSize.Height) and y walks columns.
            for (int x = 0; x < imSize.Height; x++)
            {
                for (int y = 0; y < imSize.Width; y++)
                {
                    if ((origImage[x, y] == index || filtImage[x, y] == 1))
                    {
                        if (origImage[x, y] == index)
                        {
                            intensities = 1;
                            pixelCount = pixelCount + 1;
                        }
                        else
                            intensities = 0;

                        totalDifference = Math.Abs(intensities - filtImage[x, y]) + totalDifference;
                    }
                }
            }

            // When the disagreement exceeds the number of object pixels, the result is reported as
            // 0.
            if (totalDifference > pixelCount) { totalDifference = 0; }
            return 100.0 * totalDifference / area;
        }


        /// <summary>
        /// Computes the mean and standard deviation of three channel planes over coordPoints at
        /// plane thePlane, with arrays indexed [row, column, plane]. Results are ordered cha3,
        /// cha2, cha1: slots 0-2 hold the means and slots 3-5 the standard deviations in the same
        /// channel order.
        /// </summary>
        private double[] getDensityAndVariance(int[,] origImage, int[,,] cha1, int[,,] cha2, int[,,] cha3, Size imSize, int thePlane, int area, int index, bool red, bool green, bool blue, List<Point> coordPoints)
        {
            int coordCount;
            int yLength = imSize.Height;
            int xLength = imSize.Width;
            double[] DensVar = { 0, 0, 0, 0, 0, 0 };

            double SSarrCh1 = 0;
            double SSarrCh2 = 0;
            double SSarrCh3 = 0;
            int pointCount = 0;


            for (coordCount = 0; coordCount < coordPoints.Count(); coordCount++)
            {
                DensVar[0] = cha3[coordPoints[coordCount].Y, coordPoints[coordCount].X, thePlane] + DensVar[0];
                DensVar[1] = cha2[coordPoints[coordCount].Y, coordPoints[coordCount].X, thePlane] + DensVar[1];
                DensVar[2] = cha1[coordPoints[coordCount].Y, coordPoints[coordCount].X, thePlane] + DensVar[2];
            }

            // The means divide by area rather than by the point count, so they are true averages
            // only when area matches the number of points. With area 0 the means are set to 0.
            if (area > 0) //NONZERO
            {
                DensVar[0] = DensVar[0] / area;
                DensVar[1] = DensVar[1] / area;
                DensVar[2] = DensVar[2] / area;
            }
            else
            {
                DensVar[0] = 0;
                DensVar[1] = 0;
                DensVar[2] = 0;
            }

            // variance part......

            for (coordCount = 0; coordCount < coordPoints.Count(); coordCount++)
            {
                SSarrCh1 = Math.Pow((cha3[coordPoints[coordCount].Y, coordPoints[coordCount].X, thePlane] - DensVar[0]), 2) + SSarrCh1;
                SSarrCh2 = Math.Pow((cha2[coordPoints[coordCount].Y, coordPoints[coordCount].X, thePlane] - DensVar[1]), 2) + SSarrCh2;
                SSarrCh3 = Math.Pow((cha1[coordPoints[coordCount].Y, coordPoints[coordCount].X, thePlane] - DensVar[2]), 2) + SSarrCh3;
                pointCount = pointCount + 1;
            }
            // This is a population standard deviation: the squared deviations are divided by the
            // point count. Example: values 10, 20 and 30 with area 3 give a mean of 20 and
            // sqrt(200 / 3) ≈ 8.16.
            DensVar[3] = (Math.Sqrt(SSarrCh1 / (pointCount)));
            DensVar[4] = (Math.Sqrt(SSarrCh2 / (pointCount)));
            DensVar[5] = (Math.Sqrt(SSarrCh3 / (pointCount)));

            return DensVar;
        }
    }
}
