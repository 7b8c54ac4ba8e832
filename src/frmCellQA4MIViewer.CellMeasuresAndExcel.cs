/*
 * Helpers of the viewer form that turn label images and distance profiles into per-cell measures,
 * and export the measure table to Excel through COM interop. The radius helpers reduce distance
 * arrays to medians and appendage sizes. The boundary helpers merge user-drawn marks with a
 * watershed result. The neighbour helpers dilate labels and compare them against a label-sum
 * image, and getChannelInfo thresholds one channel inside a cell while marking shared
 * waterShedResultGlobal layers. getDistances fills Closest in globalDataMeasures and sets
 * cellRatioGlobal. The Excel writers switch the thread culture to en-US, write headings and rows
 * through helper writers, save a copy, then close and release the COM objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;
using System.Globalization;
using System.Runtime.InteropServices;

using Microsoft.Office.Interop.Excel;
using System.Reflection;
using Application = Microsoft.Office.Interop.Excel.Application;
using Point = System.Drawing.Point;

namespace CellQA4MI
{
    public partial class frmCellQA4MIViewer : Form
    {
        /// <summary>
        /// Returns the median of distance. It sorts the caller's array in place, so the caller sees
        /// the array reordered afterwards. Length 5 reads index ceil(2.5)-1 = 2, sorted [1,2,3,4]
        /// gives (2+3)/2 = 2.5, and an empty array gives 0.
        /// </summary>
        private double getMedianRadius(double[] distance)
        {
            int imax = distance.Length;
            double medianRadius = 0;

            Array.Sort(distance);

            // The one-element case gives the same value the odd branch would, since ceil(0.5)-1 =
            // 0.
            if (imax == 1)
            {
                medianRadius = distance[0];
            }
            else if (imax == 0)
            {
                medianRadius = 0;
            }
            else if (imax % 2 == 0)
            {
                medianRadius = (distance[(imax / 2) - 1] + distance[imax / 2]) / 2;
            }
            else
            {
                medianRadius = distance[(int)Math.Ceiling(((double)imax / 2)) - 1];
            }

            return medianRadius;
        }

        /// <summary>
        /// Returns [median, maximum] of the gap between a distance profile and a filtered profile,
        /// which may have a different length. Both arrays may come back reordered, because the
        /// short path sorts them in place through getMedianRadius.
        /// </summary>
        private double[] getAppendageness(double[] distance, double[] distanceFilt)
        {
            int i, k;

            int imax = distance.Length;
            int imaxFilt = distanceFilt.Length;
            double[] distanceDiff = new double[imax];
            double[] appendageness = new double[2];

            int indFilt;
            double medianAppSize = 0;
            double maxApp = 0;

            // The point-by-point comparison runs only when both profiles have more than 30
            // samples. Shorter profiles fall back to comparing summary statistics.
            if (imax > 30 && imaxFilt > 30)
            {

                // Only the local parameters are reassigned to medianFilter1D's results; the
                // caller's array references are not replaced.
                distance = medianFilter1D(distance, imax);
                distanceFilt = medianFilter1D(distanceFilt, imaxFilt);

                // The endpoints 0 and imax-1 are skipped, so distanceDiff[0] and
                // distanceDiff[imax-1] stay 0 and still take part in the maximum and the median
                // below.
                for (i = 1; i < imax - 1; i++)
                {
                    // Maps sample i proportionally onto the filtered array's index range. For
                    // example, imax 41, imaxFilt 31 and i 20 give floor(20/40*30) = 15.
                    indFilt = (int)Math.Floor(((double)i / (imax - 1) * (imaxFilt - 1)));
                    distanceDiff[i] = Math.Abs(distance[i] - distanceFilt[indFilt]);
                }

                // maxApp starts at 0 and every difference is absolute, so the result is the
                // largest difference, or 0.
                for (k = 0; k < imax; k++)
                {
                    if (distanceDiff[k] > maxApp)
                    {
                        maxApp = distanceDiff[k];
                    }
                }

                // This uses the same median rule as getMedianRadius on the sorted differences. No
                // empty case is needed because imax > 30 here.
                Array.Sort(distanceDiff);

                if (imax % 2 == 0)
                {
                    medianAppSize = (distanceDiff[(imax / 2) - 1] + distanceDiff[imax / 2]) / 2;
                }
                else
                {
                    medianAppSize = distanceDiff[(int)Math.Ceiling(((double)imax / 2)) - 1];
                }
            }
            else
            {
                // With few samples, the median size is the gap between the two medians. The
                // maximum is the gap between the filtered median and the largest raw distance
                // returned by getMaximumRadius.
                double medianFilt = getMedianRadius(distanceFilt);
                double maxDistance = getMaximumRadius(distance);

                medianAppSize = Math.Abs(medianFilt - getMedianRadius(distance));
                maxApp = Math.Abs(medianFilt - maxDistance);
            }

            appendageness[0] = medianAppSize;
            appendageness[1] = maxApp;

            return appendageness;
        }

        /// <summary>
        /// Builds a ydim-by-xdim map of drawn marks by matching plane 0 of three channels against
        /// two fixed value triples. The result holds 1 for the separation triple, 2 for the
        /// background triple and 0 for anything else. All arrays are indexed [y, x].
        /// </summary>
        private int[,] getDrawnBoundaries(int[,,] ch1, int[,,] ch2, int[,,] ch3, int xdim, int ydim)
        {
            int i, j;
            int[,] drawnBoundaries = new int[ydim, xdim];

            for (i = 0; i < xdim; i++)
            {
                for (j = 0; j < ydim; j++)
                {
                    if (ch1[j, i, 0] == 112 && ch2[j, i, 0] == 25 && ch3[j, i, 0] == 25)
                    {
                        // Separation line
                        drawnBoundaries[j, i] = 1;
                    }
                    else if (ch1[j, i, 0] == 60 && ch2[j, i, 0] == 20 && ch3[j, i, 0] == 220)
                    {
                        // Background
                        drawnBoundaries[j, i] = 2;
                    }
                    else
                    {
                        drawnBoundaries[j, i] = 0;
                    }
                }
            }
            return drawnBoundaries;
        }

        /// <summary>
        /// Merges drawn marks into a 0/1 boundary image, so drawn marks always override the
        /// watershed. Background marks force 0 and separation marks force 1. Elsewhere, any
        /// watershed value of 1 or more becomes 1 and anything below 1 becomes 0.
        /// </summary>
        private int[,] applyDrawnBoundaries(int[,] waterShed, int[,] drawnBoundaries, int xdim, int ydim)
        {
            int i, j;
            int[,] resultantBoundaries = new int[ydim, xdim];

            for (i = 0; i < xdim; i++)
            {
                for (j = 0; j < ydim; j++)
                {
                    if (drawnBoundaries[j, i] == 2)
                    {
                        resultantBoundaries[j, i] = 0;
                    }
                    else if (drawnBoundaries[j, i] == 1)
                    {
                        resultantBoundaries[j, i] = 1;
                    }
                    else
                    {
                        resultantBoundaries[j, i] = waterShed[j, i];

                        if (resultantBoundaries[j, i] >= 1)
                        {
                            resultantBoundaries[j, i] = 1;
                        }
                        else
                        {
                            resultantBoundaries[j, i] = 0;
                        }
                    }
                }
            }

            for (i = 0; i < xdim; i++)
            {
                for (j = 0; j < ydim; j++)
                {
                    if (resultantBoundaries[j, i] > 0)
                    {
                        resultantBoundaries[j, i] = 1;
                    }
                }
            }
            return resultantBoundaries;
        }

        /// <summary>
        /// For each entry in dM, finds the Euclidean distance from its center of mass to the
        /// nearest other center whose IsSmall is false. This takes n² comparisons, and the result
        /// is stored as Closest.
        /// </summary>
        private void getDistances(List<dataMeasures> dM)
        {
            int index = 0;
            int cellArea = 0;
            int dmLength = dM.Count;

            double[] distance = new double[dmLength];

            foreach (dataMeasures obj in dM)
            {
                // Starts from the image area (Height*Width) as an upper bound, so a cell with no
                // qualifying partner keeps that value as its Closest.
                double dMin = xydim.Height * xydim.Width;
                double dist = 0;
                cellArea = obj.Area + cellArea;

                foreach (dataMeasures obj2 in dM)
                {
                    // Skipping equal centers excludes the cell itself, and also any other cell
                    // with exactly the same center. Small cells still get their own distance; they
                    // are only excluded as partners.
                    if (!(obj.CenterOfMass == obj2.CenterOfMass) && obj2.IsSmall == false)
                    {
                        dist = Math.Sqrt(Math.Pow(obj.CenterOfMass.X - obj2.CenterOfMass.X, 2) + Math.Pow(obj.CenterOfMass.Y - obj2.CenterOfMass.Y, 2));
                        if (dist < dMin)
                            dMin = dist;
                    }
                }
                distance[index] = dMin;
                index++;
            }

            // Writes back by position, so dM must list cells in the same order as
            // globalDataMeasures.arrayDataMeasures and have no more entries than it. Each element
            // is copied out, updated and stored back into its slot.
            for (int i = 0; i < index; i++)
            {
                dataMeasures temp = globalDataMeasures.arrayDataMeasures[i];
                temp.Closest = distance[i];
                globalDataMeasures.arrayDataMeasures[i] = temp;
            }

            // Diagnosis purposes
            cellRatioGlobal.cellRatio = 100 * ((double)cellArea / (xydim.Height * xydim.Width));
        }

        /// <summary>
        /// Measures one channel inside one cell and returns four values: the percentage of the
        /// cell's pixels at threshold 1, the area-weighted mean blob distance from centerP as a
        /// percentage of medianRadius, the blob count, and the mean blob area. As a side effect, it
        /// marks segmented pixels in the shared green or red watershed layer.
        /// </summary>
        private double[] getChannelInfo(int[,] cellStructure, int[,,] cellInnerStructures, Size dim, int index,
                                        Point centerP, int area, double medianRadius, bool isRed, List<Point> coordPoints)
        {
            // Initialize outpust
            double[] result = new double[4];

            // Initialize variables
            int i, j, max, T;
            double distance, avAreaCell2, countCell;

            // Allocate memory for all images
            int[,] dstImg = imgMakeZero(dim.Width, dim.Height);
            // maskImg is 1 exactly on this cell's coordPoints. It is passed with dstImg to getOtsu
            // so the threshold is taken over this cell.
            int[,] maskImg = imgMakeZero(dim.Width, dim.Height);
            int[,] threshImg, sgmtImg;

            // Create and threshold dstImg for the current cell
            int sum = 0;
            distance = 0;
            countCell = 0;
            avAreaCell2 = 0;

            // Measuring intensities
            for (i = 0; i < coordPoints.Count(); i++)
            {
                // Copy coordinates from this cell to dstImg
                dstImg[coordPoints[i].Y, coordPoints[i].X] = cellInnerStructures[coordPoints[i].Y, coordPoints[i].X, waterShedResultGlobal.focusPlane[index - 1]];
                // index is 1-based here, since the plane read above is focusPlane[index - 1]. sum
                // totals the raw intensities so that a cell whose pixels are all 0 can be
                // recognised later.
                sum = dstImg[coordPoints[i].Y, coordPoints[i].X] + sum;
                maskImg[coordPoints[i].Y, coordPoints[i].X] = 1;
            }

            // Otsu thresholding
            T = getOtsu(dstImg, maskImg, xydim.Width, xydim.Height);
            threshImg = imageThreshold(dstImg, xydim, T);

            // The labels 1..max of sgmtImg are treated as separate blobs below, with max read by
            // getMaximum.
            sgmtImg = segmentateImage(threshImg, xydim, 3);
            for (i = 0; i < coordPoints.Count(); i++)
            {
                if (threshImg[coordPoints[i].Y, coordPoints[i].X] == 1)
                {
                    countCell++;
                }
                if (sgmtImg[coordPoints[i].Y, coordPoints[i].X] > 0)
                {
                    // Segmented pixels get 150 in the green layer or 100 in the red layer. These
                    // writes are undone below if the cell turns out to be empty.
                    if (isRed == false)
                    {
                        waterShedResultGlobal.waterShedResultGreen[coordPoints[i].Y, coordPoints[i].X] = 150;
                    }
                    else
                    {
                        waterShedResultGlobal.waterShedResultRed[coordPoints[i].Y, coordPoints[i].X] = 100;
                    }
                }
            }

            max = getMaximum(sgmtImg, xydim.Width, xydim.Height, IMAX);

            // A single blob has three cases: an all-zero cell, a blob with more pixels than area,
            // or an ordinary blob.
            if (max == 1)
            {
                List<Point> temp = getCoordinates(sgmtImg, xydim, 1);
                Point center = getCenterOfMass(temp);

                if (sum == 0) // Then there is no cell there
                {
                    // For an empty cell every output is reset and the layer pixels set above go
                    // back to 0. Because distance and medianRadius are both 1, result[1] comes out
                    // as 100 while the other results are 0.
                    avAreaCell2 = 0;
                    countCell = 0;
                    distance = 1;
                    max = 0;
                    medianRadius = 1;
                    for (i = 0; i < coordPoints.Count(); i++)
                    {
                        if (sgmtImg[coordPoints[i].Y, coordPoints[i].X] > 0)
                        {
                            if (isRed == false)
                            {
                                waterShedResultGlobal.waterShedResultGreen[coordPoints[i].Y, coordPoints[i].X] = 0;
                            }
                            else
                            {
                                waterShedResultGlobal.waterShedResultRed[coordPoints[i].Y, coordPoints[i].X] = 0;
                            }
                        }
                    }
                }
                else if (area < temp.Count)
                {
                    // A blob larger than area counts as the whole cell at distance 0, which gives
                    // result[1] = 0 and result[3] = area.
                    avAreaCell2 = area;
                    distance = 0;
                }
                else
                {
                    // Accumulates the pixel-weighted distance of the blob's center of mass from
                    // centerP. The division by the total pixel count below turns this into a
                    // weighted mean.
                    distance = temp.Count * Math.Sqrt(Math.Pow(center.X - centerP.X, 2) + Math.Pow(center.Y - centerP.Y, 2)) + distance;
                    avAreaCell2 = temp.Count + avAreaCell2;
                }
            }
            else
            {
                // When max is 0, this loop does not run, and distance and avAreaCell2 stay at 0.
                for (j = 1; j <= max; j++)
                {
                    List<Point> temp = getCoordinates(sgmtImg, xydim, j);
                    Point center = getCenterOfMass(temp);

                    distance = temp.Count * Math.Sqrt(Math.Pow(center.X - centerP.X, 2) + Math.Pow(center.Y - centerP.Y, 2)) + distance;

                    avAreaCell2 = temp.Count + avAreaCell2;
                }
            }

            // For example, blobs of 10 px at distance 2 and 30 px at distance 4 give distance
            // (20+120)/40 = 3.5 and mean area 40/2 = 20.
            if (max > 0 && avAreaCell2 > 0)
            {
                distance = distance / avAreaCell2;
                avAreaCell2 = avAreaCell2 / max;
            }

            // countCell is a double, so this is a real division; 50 of 200 pixels gives 25.
            result[0] = 100 * (countCell / area);
            if (medianRadius > 0)
            {
                // Expresses the mean blob distance as a percentage of the cell's median radius. A
                // non-positive radius gives 0 instead.
                result[1] = 100 * (distance / medianRadius);
            }
            else
            {
                result[1] = 0;
            }
            result[2] = max;
            result[3] = avAreaCell2;

            return result;
        }

        /// <summary>
        /// Returns an image where each pixel holds the sum of the labels t whose 3-dilated region
        /// covers it. A pixel reached by cells 2 and 3 holds 5. Labels run from 1 to maxIndex.
        /// </summary>
        private int[,] getWaterShedNeighborImg(int[,] waterShedImg, Size dim, int maxIndex)
        {
            int i, j, t;
            int[,] newWaterShedImg = new int[dim.Height, dim.Width];
            int[,] sum = imgMakeZero(dim.Width, dim.Height);

            // Each label costs a full pass, a dilation and a second pass, so the work grows with
            // the label count times the image size. A sum does not identify its labels: 5 may be
            // label 5 alone, or labels 2 and 3.
            for (t = 1; t <= maxIndex; t++)
            {
                for (i = 0; i < dim.Height; i++)
                {
                    for (j = 0; j < dim.Width; j++)
                    {
                        if (waterShedImg[i, j] == t)
                        {
                            newWaterShedImg[i, j] = 1;
                        }
                        else // If it is either surrounding gutters or the background
                        {
                            newWaterShedImg[i, j] = 0;
                        }
                    }
                }

                newWaterShedImg = imgDilate(newWaterShedImg, dim.Width, dim.Height, 3);

                for (i = 0; i < dim.Height; i++)
                {
                    for (j = 0; j < dim.Width; j++)
                    {
                        sum[i, j] = sum[i, j] + (newWaterShedImg[i, j] * t);
                    }
                }
            }

            return sum;
        }

        /// <summary>
        /// Looks at the ring of pixels added by dilating the 0/1 image currentImg with imgDilate(…,
        /// 3), that is, pixels where dilated minus original is 1. Returns [neighbour count, number
        /// of ring pixels kept].
        /// </summary>
        private int[] getNeighbors(int[,] currentImg, int[,] sumImg, Size dim, int index)
        {
            int[] neighborAndShared = new int[2];
            // Initialize variables
            int i, j;
            int[,] dilatedImg;
            int neighbor = 0;
            int sharedB = 0;
            List<int> neighbors = new List<int>();

            // Allocate memory for all images
            dilatedImg = imgDilate(currentImg, dim.Width, dim.Height, 3);

            //More than itself (index)

            for (i = 0; i < dim.Height; i++)
            {
                for (j = 0; j < dim.Width; j++)
                {
                    // A ring pixel is kept only when its label sum exceeds index. A pixel reached
                    // only by labels whose sum stays at or below index is not kept.
                    if (sumImg[i, j] > index && (dilatedImg[i, j] - currentImg[i, j] == 1))
                    {
                        sharedB++;
                        neighbors.Add(sumImg[i, j]);
                    }
                }
            }

            // After sorting, each change of value adds one distinct sum, so [5,5,7,7,9] gives 3.
            neighbors.Sort();

            if (neighbors.Count > 0)
                neighbor = 1;

            for (i = 1; i < neighbors.Count(); i++)
            {
                if ((neighbors[i] - neighbors[i - 1]) > 0)
                    neighbor++;
            }

            // One is then subtracted when the top value is strictly greater than the one below it.
            // So [5,5,7,7,9] ends at 2 and [5,5,7] ends at 1, while a repeated top value leaves
            // the count unchanged.
            if (neighbors.Count > 1)
                if (neighbors[neighbors.Count - 1] > neighbors[neighbors.Count - 2])
                    neighbor--;

            neighborAndShared[0] = neighbor;
            neighborAndShared[1] = sharedB;

            return neighborAndShared;
        }

        /// <summary>
        /// Saves the thread culture in oldCI and switches to en-US, so numbers go to Excel in en-US
        /// format. It must be paired with ResetCurrentCulture; a second call before the reset would
        /// overwrite oldCI with en-US.
        /// </summary>
        private void SetNewCurrentCulture()
        {
            oldCI = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
        }
        private void ResetCurrentCulture()
        {
            // Restores whatever oldCI currently holds, which is the culture saved by the last
            // SetNewCurrentCulture.
            Thread.CurrentThread.CurrentCulture = oldCI;
        }

        private bool saveCsv(string fileName, int startInd)
        {
            bool output = false;

            string shortFilename = fileName.Remove(0, fileName.LastIndexOf(System.IO.Path.DirectorySeparatorChar) + 1);
            shortFilename = shortFilename.Replace("_anal.csv", "");
            shortFilename = shortFilename.ToLower();

            return output;
        }

        /// <summary>
        /// Writes the global measure table into a new workbook and saves it to fileName. Returns
        /// true on success, and false if Excel, the worksheet or the save fails.
        /// </summary>
        private bool saveExcel(string fileName, int startInd) // Accepts 6 arrays of cell measures for both channels
        {
            DateTime start;
            start = printBeginMethodInfo("saveExcel", false);

            SetNewCurrentCulture();
            Application xlApp = new ApplicationClass();
            Workbook workbook;
            Worksheet worksheet;

            // Shorten name to write only the filename without the path or extension
            string shortFilename = fileName.Remove(0, fileName.LastIndexOf(System.IO.Path.DirectorySeparatorChar) + 1);
            // LastIndexOf returns -1 when there is no separator, so Remove(0, 0) keeps the whole
            // name. For example, data\Run1_anal.xls becomes run1.
            shortFilename = shortFilename.Replace("_anal.xls", "");
            shortFilename = shortFilename.ToLower();
            // End of shortening

            if (xlApp == null)
            {
                MessageBox.Show("Excel could not be started.");
                btnShowResults.PerformClick();
                return false;
            }

            xlApp.Visible = false;
            xlApp.UserControl = false;
            xlApp.DisplayClipboardWindow = false;

            // xlWBATWorksheet creates a workbook with one worksheet, which index 1 selects, since
            // COM collections are 1-based.
            workbook = xlApp.Workbooks.Add(XlWBATemplate.xlWBATWorksheet);
            worksheet = (Worksheet)workbook.Worksheets[1];

            if (worksheet == null)
            {
                MessageBox.Show("Excel worksheet could not be created.");
                btnShowResults.PerformClick();
                return false;
            }

            if (xlApp != null)
            {
                // createExcelHeadings writes the 50 column titles into row startInd.
                worksheet = createExcelHeadings(worksheet, startInd);

                int row = 2; // Second row, because the first one is taken by headings.
                int column = startInd + 1;

                worksheet = createExcelHeadings4GV(worksheet, column);

                // writeMeasures2Excel receives row then column here and returns the next positions
                // in the same order, which then go on to writeFileInfo2Excel.
                int[] offsets = writeMeasures2Excel(worksheet, globalDataMeasures.arrayDataMeasures, row, column, shortFilename);

                row = offsets[0];
                column = offsets[1];

                int xInd = startInd + 1;
                int yInd = 51;

                writeFileInfo2Excel(worksheet, shortFilename, xInd, yInd, column);

                try
                {
                    // SaveCopyAs writes the file without renaming the open workbook, which is
                    // later closed with SaveChanges set to false.
                    workbook.SaveCopyAs(fileName);
                }
                catch (System.Exception err)
                {
                    MessageBox.Show("Could not save Excel file!\n" + err, "Error", 
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    workbook.Close(false, Type.Missing, Type.Missing);
                    xlApp.Quit();
                    ResetCurrentCulture();
                    return false;
                }

                //Dispose of all the resources

                GC.Collect();
                // Collecting and waiting for finalizers first lets runtime wrappers of
                // intermediate COM objects, such as the Cells and Worksheets collections, be
                // finalized before the explicit releases. This helps the Excel process exit after
                // Quit.
                GC.WaitForPendingFinalizers();

                // Release order is the worksheet, then the workbook (closed without saving, since
                // the copy already exists), then the quit application. FinalReleaseComObject drops
                // all reference counts of each wrapper.
                if (worksheet != null)
                {
                    if (Marshal.IsComObject(worksheet)) Marshal.FinalReleaseComObject(worksheet);
                }

                if (workbook != null)
                {
                    workbook.Close(false, Type.Missing, Type.Missing);
                    if (Marshal.IsComObject(workbook)) Marshal.FinalReleaseComObject(workbook);
                }

                if (xlApp != null)
                {
                    xlApp.Quit();
                    if (Marshal.IsComObject(xlApp)) Marshal.FinalReleaseComObject(xlApp);
                }

            }
            ResetCurrentCulture();
            printEndMethodInfo("saveExcel", start);

            return true;
        }

        /// <summary>
        /// Writes the global measure table into the first worksheet of a running Excel instance,
        /// adding a workbook if none is open, and saves a copy to excelName. Returns the same
        /// Application for reuse. After a failed save it returns null, by which time the instance
        /// has already been quit and released.
        /// </summary>
        private Application writeExistingExcel(Application xlApp, string excelName, string filename, int startInd,
            int memoInd, int memoLength)
        {
            DateTime start;
            start = printBeginMethodInfo("writeExistingExcel", false);


            Workbook workbook;
            Worksheet worksheet;
            // Shorten name to write only the filename without the path or extension (none when
            // filename is null)
            string shortFilename = filename ?? "";
            // A null filename stays an empty string here. Otherwise the directory part and ".tif"
            // are removed and the name is lower-cased.
            shortFilename = shortFilename.Remove(0, shortFilename.LastIndexOf(System.IO.Path.DirectorySeparatorChar) + 1);
            shortFilename = shortFilename.Replace(".tif","");
            shortFilename = shortFilename.ToLower();
            // End of shortening

            // Perhaps these could stop Excel thing from breaking sometimes.
            xlApp.Visible = false;
            xlApp.UserControl = false;
            xlApp.DisplayClipboardWindow = false;

            if (xlApp.Workbooks.Count < 1)
            {
                workbook = xlApp.Workbooks.Add(XlWBATemplate.xlWBATWorksheet);
                worksheet = (Worksheet)workbook.Worksheets[1];
            }
            else
            {
                // xlApp.Worksheets refers to the sheets of the active workbook, so its first sheet
                // is used.
                workbook = xlApp.Workbooks[1];
                worksheet = (Worksheet)xlApp.Worksheets[1];
            }

            if (filename == null)
            {
                // A null filename still reaches the save below, with only "INVALID!" written in
                // cell A1.
                worksheet.Cells[1, 1] = "INVALID!";
            }
            else
            {
                if (xlApp != null)
                {
                    // Headings are written only when startInd is 2, into row 2. Other calls add
                    // rows without writing headings.
                    if (startInd == 2)
                        worksheet = createExcelHeadings(worksheet, startInd);

                    int row = startInd + 1;// Second row, because the first one is taken by headings.
                    int column = 2;

                    worksheet = createExcelHeadings4GV(worksheet, row);

                    // Internal or external (with respect to t-file)
                    worksheet.Cells[3, 78] = "Internal";
                    // Column 78 holds bookkeeping: row 3 the text "Internal", row 4 memoLength,
                    // and row 4 + memoInd this file's data row. For example, memoInd 3 and
                    // startInd 5 write "6" into row 7.
                    worksheet.Cells[4, 78] = memoLength.ToString();
                    worksheet.Cells[4 + memoInd, 78] = row.ToString();

                    // Here writeMeasures2Excel receives column 2 and then row, and the offsets are
                    // read back in that order. The full filename is passed, not shortFilename.
                    int[] offsets = writeMeasures2Excel(worksheet, globalDataMeasures.arrayDataMeasures, column, row, filename);

                    column = offsets[0];
                    row = offsets[1];

                    int xInd = startInd + 1;
                    int yInd = 51;

                    writeFileInfo2Excel(worksheet, shortFilename, xInd, yInd, row);
                }
                else
                {
                    MessageBox.Show("Could not launch Excel!", "Error",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }

            try
            {
                // The save runs on both the normal path and the "INVALID!" path.
                workbook.SaveCopyAs(excelName);
            }
            catch (System.Exception err)
            {
                MessageBox.Show("Could not save Excel file!\n" + err, "Error", 
                    MessageBoxButtons.OK, MessageBoxIcon.Error);

                // On a failed save, the same cleanup as in saveExcel runs and the culture is
                // reset. On success nothing is released, so the caller keeps a usable xlApp.
                GC.Collect();
                GC.WaitForPendingFinalizers();

                if (worksheet != null)
                {
                    if (Marshal.IsComObject(worksheet)) Marshal.FinalReleaseComObject(worksheet);
                }
                if (workbook != null)
                {
                    workbook.Close(false, Type.Missing, Type.Missing);
                    if (Marshal.IsComObject(workbook)) Marshal.FinalReleaseComObject(workbook);
                }
                if (xlApp != null)
                {
                    xlApp.Quit();
                    if (Marshal.IsComObject(xlApp)) Marshal.FinalReleaseComObject(xlApp);
                }
                
                xlApp = null;
                ResetCurrentCulture();
            }

            printEndMethodInfo("writeExistingExcel", start);
            return xlApp;
        }

        /// <summary>
        /// Returns a fixed comma-separated header with the same 50 names in the same order as
        /// createExcelHeadings. Only the spelling of X, Y and UserMod differs.
        /// </summary>
        private string  createCsvHeadings(string csv)
        {
            string o = "Structure,X,Y,Area,Roundness,FiltRound,RoundDiff,AppIndex,MaxApp,MedApp,Roughness,DensityR,DensityG,DensityB,AppNumber,DeviationR,DeviationG,DeviationB,Closest,Neighbors,SharedBound,AreaRatioR,HollownessR,CellNumberR,AveAreaR,AreaRatioG,HollownessG,CellNumberG,AveAreaG,FocusPlane,IsSmall,IsOut,Sensitivity,UserMod,Threshold,Smallest,Version,Format,CellRatio,RedEnabled,GreenEnabled,BlueEnabled,FileName,OnlySegmentation,MedianFiltering,GaussianFiltering,EdgeFiltering,BackgroundCompensation,PhaseContrastConversion,MeasureSensitivity";

            return o;
        }

        /// <summary>
        /// Writes the 50 titles across row startInd, in columns 1 to 50 (A to AX), and returns the
        /// same worksheet.
        /// </summary>
        private Worksheet createExcelHeadings(Worksheet ws, int startInd) // This is the old one (working with everything by now)
        {
            ws.Cells[startInd, 1] = "Structure";
            ws.Cells[startInd, 2] = "x";
            ws.Cells[startInd, 3] = "y";
            ws.Cells[startInd, 4] = "Area";
            ws.Cells[startInd, 5] = "Roundness";
            ws.Cells[startInd, 6] = "FiltRound";
            ws.Cells[startInd, 7] = "RoundDiff";
            ws.Cells[startInd, 8] = "AppIndex";
            ws.Cells[startInd, 9] = "MaxApp";
            ws.Cells[startInd, 10] = "MedApp";
            ws.Cells[startInd, 11] = "Roughness";
            ws.Cells[startInd, 12] = "DensityR";
            ws.Cells[startInd, 13] = "DensityG";
            ws.Cells[startInd, 14] = "DensityB";
            ws.Cells[startInd, 15] = "AppNumber";
            ws.Cells[startInd, 16] = "DeviationR";
            ws.Cells[startInd, 17] = "DeviationG";
            ws.Cells[startInd, 18] = "DeviationB";
            ws.Cells[startInd, 19] = "Closest";
            ws.Cells[startInd, 20] = "Neighbors";
            ws.Cells[startInd, 21] = "SharedBound";
            ws.Cells[startInd, 22] = "AreaRatioR";
            ws.Cells[startInd, 23] = "HollownessR";
            ws.Cells[startInd, 24] = "CellNumberR";
            ws.Cells[startInd, 25] = "AveAreaR";
            ws.Cells[startInd, 26] = "AreaRatioG";
            ws.Cells[startInd, 27] = "HollownessG";
            ws.Cells[startInd, 28] = "CellNumberG";
            ws.Cells[startInd, 29] = "AveAreaG";
            ws.Cells[startInd, 30] = "FocusPlane";
            ws.Cells[startInd, 31] = "IsSmall";
            ws.Cells[startInd, 32] = "IsOut";
            ws.Cells[startInd, 33] = "Sensitivity";
            ws.Cells[startInd, 34] = "UserMod.";
            ws.Cells[startInd, 35] = "Threshold";
            ws.Cells[startInd, 36] = "Smallest";
            ws.Cells[startInd, 37] = "Version";
            ws.Cells[startInd, 38] = "Format";
            ws.Cells[startInd, 39] = "CellRatio";
            ws.Cells[startInd, 40] = "RedEnabled";
            ws.Cells[startInd, 41] = "GreenEnabled";
            ws.Cells[startInd, 42] = "BlueEnabled";
            ws.Cells[startInd, 43] = "FileName";
            ws.Cells[startInd, 44] = "OnlySegmentation";
            ws.Cells[startInd, 45] = "MedianFiltering";
            ws.Cells[startInd, 46] = "GaussianFiltering";
            ws.Cells[startInd, 47] = "EdgeFiltering";
            ws.Cells[startInd, 48] = "BackgroundCompensation";
            ws.Cells[startInd, 49] = "PhaseContrastConversion";
            ws.Cells[startInd, 50] = "MeasureSensitivity";

            return ws;
        }
    }

}
