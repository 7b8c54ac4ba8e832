/*
 * Loads a saved cell analysis from an Excel worksheet and handles the mouse on the result picture
 * box. readExcelCell fills globalDataMeasures.arrayDataMeasures with one entry per data row, then
 * copies settings into the shared static holders and the matching form controls. The click
 * handlers later search that list by distance to the mouse. The text of btnAnalyze acts as the
 * mode switch: "Re-Analyze Data" enables freehand drawing and label toggling, and "Analyze Data"
 * lets a double click swap the boundary view. MouseDown, MouseMove and MouseUp share pen,
 * drawGraphics, startingPoint and the two flags, and must run in that order.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;
using System.Drawing.Imaging;

namespace CellQA4MI
{
    public partial class frmCellQA4MIViewer : Form
    {
        /// <summary>
        /// Returns true only when the file check, the format check, every row and every setting
        /// parse without error. Any failure shows a message box and returns false, possibly after
        /// some globals and controls have already been overwritten. It reads row 1 for a marker,
        /// rows 2 onward of columns B to AF for measures, and the even cells CA2 to CA34 for
        /// settings.
        /// </summary>
        private bool readExcelCell(Microsoft.Office.Interop.Excel.Worksheet ws)
        {
            // The timing begun here is closed by printEndMethodInfo only on the success path; the
            // early returns and the catch skip it.
            DateTime beginMethodTime = printBeginMethodInfo(MethodInfo.GetCurrentMethod().Name,
                                                            false);
            // Data rows start at worksheet row 2; row 1 is used only for the A1 marker check.
            int currentCell = 2;
            Microsoft.Office.Interop.Excel.Range range = ws.get_Range("B" + currentCell.ToString(),
                                                                       "B" + currentCell.ToString());
            frmCellQA4MIViewer.dataMeasures measures = new frmCellQA4MIViewer.dataMeasures();
            // The shared list is replaced before any validation, so after a failed read it is
            // empty or holds only the rows parsed before the failure.
            frmCellQA4MIViewer.globalDataMeasures.arrayDataMeasures = new List<frmCellQA4MIViewer.dataMeasures>();
            try
            {
                // A1 holding the exact text "INVALID!" marks the workbook as unusable, and the
                // load stops there. An empty A1 passes the check.
                range = ws.get_Range("A1", "A1");
                if (range.Value2 != null)
                {
                    string checkInvalid = (range.Cells.Value2).ToString();
                    if (checkInvalid.Equals("INVALID!"))
                    {
                        MessageBox.Show("The Excel batch mode worksheet has been corrupted!", "Error",
                                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                }
                // CA12 holds a numeric format value that must be at least the form's format field.
                // An empty cell and a smaller value both reject the file.
                range = ws.get_Range("CA12", "CA12");
                if (range.Value2 == null)
                {
                    MessageBox.Show("This Acca version is not compatible with the Excel file!", "Error",
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                else
                {
                    // A non-numeric CA12 makes double.Parse throw, which ends in the catch block
                    // below rather than in the compatibility message.
                    double checkValue = double.Parse((range.Cells.Value2).ToString());
                    if (checkValue < format)
                    {
                        MessageBox.Show("This Acca version is not compatible with the Excel file!", "Error",
                                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                }
                // The loop ends at the first row whose column B is empty, so a blank row in the
                // middle cuts off every row after it. Example: data in rows 2 to 4 with row 5
                // empty gives three entries.
                range = ws.get_Range("B" + currentCell.ToString(),
                                     "B" + currentCell.ToString());
                // For a non-empty B cell, Excel's Value2 gives numbers as double. ToString of a
                // whole value such as 12.0 gives "12", which int.Parse accepts. A fractional value
                // or an empty cell in any int column makes int.Parse throw, and the whole load
                // fails.
                while (range.Value2 != null)
                {
                    range = ws.get_Range("B" + currentCell.ToString(),
                                         "B" + currentCell.ToString());
                    measures.CenterOfMass.X = int.Parse((range.Cells.Value2).ToString());

                    range = ws.get_Range("C" + currentCell.ToString(),
                                        "C" + currentCell.ToString());
                    measures.CenterOfMass.Y = int.Parse((range.Cells.Value2).ToString());

                    range = ws.get_Range("D" + currentCell.ToString(),
                                        "D" + currentCell.ToString());
                    measures.Area = int.Parse((range.Cells.Value2).ToString());

                    range = ws.get_Range("E" + currentCell.ToString(),
                                        "E" + currentCell.ToString());
                    measures.Roundness = double.Parse((range.Cells.Value2).ToString());

                    range = ws.get_Range("F" + currentCell.ToString(),
                                        "F" + currentCell.ToString());
                    measures.FiltRound = double.Parse((range.Cells.Value2).ToString());

                    range = ws.get_Range("G" + currentCell.ToString(),
                                        "G" + currentCell.ToString());
                    measures.FiltDiff = double.Parse((range.Cells.Value2).ToString());

                    range = ws.get_Range("H" + currentCell.ToString(),
                                        "H" + currentCell.ToString());
                    measures.Appendage = double.Parse((range.Cells.Value2).ToString());

                    range = ws.get_Range("I" + currentCell.ToString(),
                                        "I" + currentCell.ToString());
                    measures.MaxApp = double.Parse((range.Cells.Value2).ToString());

                    range = ws.get_Range("J" + currentCell.ToString(),
                                        "J" + currentCell.ToString());
                    measures.MedianApp = double.Parse((range.Cells.Value2).ToString());

                    range = ws.get_Range("K" + currentCell.ToString(),
                                        "K" + currentCell.ToString());
                    measures.Roughness = double.Parse((range.Cells.Value2).ToString());

                    range = ws.get_Range("L" + currentCell.ToString(),
                                        "L" + currentCell.ToString());
                    measures.DensityRed = double.Parse((range.Cells.Value2).ToString());

                    range = ws.get_Range("M" + currentCell.ToString(),
                                        "M" + currentCell.ToString());
                    measures.DensityGreen = double.Parse((range.Cells.Value2).ToString());

                    range = ws.get_Range("N" + currentCell.ToString(),
                                        "N" + currentCell.ToString());
                    measures.DensityBlue = double.Parse((range.Cells.Value2).ToString());

                    range = ws.get_Range("O" + currentCell.ToString(),
                                        "O" + currentCell.ToString());
                    measures.AppNumb = int.Parse((range.Cells.Value2).ToString());

                    range = ws.get_Range("P" + currentCell.ToString(),
                                        "P" + currentCell.ToString());
                    measures.VarianceRed = double.Parse((range.Cells.Value2).ToString());

                    range = ws.get_Range("Q" + currentCell.ToString(),
                                        "Q" + currentCell.ToString());
                    measures.VarianceGreen = double.Parse((range.Cells.Value2).ToString());

                    range = ws.get_Range("R" + currentCell.ToString(),
                                        "R" + currentCell.ToString());
                    measures.VarianceBlue = double.Parse((range.Cells.Value2).ToString());

                    range = ws.get_Range("S" + currentCell.ToString(),
                                        "S" + currentCell.ToString());
                    measures.Closest = double.Parse((range.Cells.Value2).ToString());

                    range = ws.get_Range("T" + currentCell.ToString(),
                                        "T" + currentCell.ToString());
                    measures.Neighbors = int.Parse((range.Cells.Value2).ToString());

                    range = ws.get_Range("U" + currentCell.ToString(),
                                        "U" + currentCell.ToString());
                    measures.SharedBound = int.Parse((range.Cells.Value2).ToString());

                    range = ws.get_Range("V" + currentCell.ToString(),
                                        "V" + currentCell.ToString());
                    measures.RedAreaRatio = double.Parse((range.Cells.Value2).ToString());

                    range = ws.get_Range("W" + currentCell.ToString(),
                                        "W" + currentCell.ToString());
                    measures.RedDiamRatio = double.Parse((range.Cells.Value2).ToString());

                    range = ws.get_Range("X" + currentCell.ToString(),
                                        "X" + currentCell.ToString());
                    measures.RedCellNumber = int.Parse((range.Cells.Value2).ToString());

                    range = ws.get_Range("Y" + currentCell.ToString(),
                                        "Y" + currentCell.ToString());
                    measures.RedAverageArea = double.Parse((range.Cells.Value2).ToString());

                    range = ws.get_Range("Z" + currentCell.ToString(),
                                        "Z" + currentCell.ToString());
                    measures.GreenAreaRatio = double.Parse((range.Cells.Value2).ToString());

                    range = ws.get_Range("AA" + currentCell.ToString(),
                                        "AA" + currentCell.ToString());
                    measures.GreenDiamRatio = double.Parse((range.Cells.Value2).ToString());

                    range = ws.get_Range("AB" + currentCell.ToString(),
                                        "AB" + currentCell.ToString());
                    measures.GreenCellNumber = int.Parse((range.Cells.Value2).ToString());

                    range = ws.get_Range("AC" + currentCell.ToString(),
                                        "AC" + currentCell.ToString());
                    measures.GreenAverageArea = double.Parse((range.Cells.Value2).ToString());

                    range = ws.get_Range("AD" + currentCell.ToString(),
                                        "AD" + currentCell.ToString());
                    // Column AD is stored one-based and kept zero-based in memory. The tooltip
                    // adds the 1 back, so a sheet value of 3 is held as 2 and shown as "Focus
                    // Plane: 3".
                    measures.FocusPlane = int.Parse((range.Cells.Value2).ToString()) - 1;

                    range = ws.get_Range("AE" + currentCell.ToString(),
                                        "AE" + currentCell.ToString());
                    // Boolean cells come back from Value2 as bool, whose text "True" or "False"
                    // bool.Parse accepts. Any other text in AE or AF throws.
                    measures.IsSmall = bool.Parse((range.Cells.Value2).ToString());

                    range = ws.get_Range("AF" + currentCell.ToString(),
                                        "AF" + currentCell.ToString());
                    measures.IsOut = bool.Parse((range.Cells.Value2).ToString());

                    // The entry is appended in row order, so list index k matches worksheet row k
                    // + 2 and the structure number k + 1 used by the click handlers.
                    frmCellQA4MIViewer.globalDataMeasures.arrayDataMeasures.Add(measures);
                    currentCell++;
                    // Advances to the next row's B cell, so the loop test looks at the next row
                    // before parsing it.
                    range = ws.get_Range("B" + currentCell.ToString(),
                                         "B" + currentCell.ToString());
                }

                // Settings sit in column CA on even rows. Each is stored in its static holder and,
                // where one exists, pushed into its control, so the form reflects the loaded file.
                range = ws.get_Range("CA2", "CA2");
                frmCellQA4MIViewer.sensitivityGlobal.sensitivity = int.Parse((range.Cells.Value2).ToString());
                this.textBoxSensitivity.Text = frmCellQA4MIViewer.sensitivityGlobal.sensitivity.ToString();

                range = ws.get_Range("CA4", "CA4");
                frmCellQA4MIViewer.userReDrawGlobal.userReDraw = bool.Parse((range.Cells.Value2).ToString());

                range = ws.get_Range("CA6", "CA6");
                frmCellQA4MIViewer.thresholdGlobal.threshold = int.Parse((range.Cells.Value2).ToString());
                // Assigning a NumericUpDown value outside its Minimum and Maximum throws
                // ArgumentOutOfRangeException, which the catch reports as a load failure.
                this.numericUpDown1.Value = frmCellQA4MIViewer.thresholdGlobal.threshold;

                range = ws.get_Range("CA8", "CA8");
                frmCellQA4MIViewer.smallestGlobal.smallest = int.Parse((range.Cells.Value2).ToString());
                this.txtSmallest.Text = frmCellQA4MIViewer.smallestGlobal.smallest.ToString();

                // CA10 is not read here, and CA12 was read only for the format check above.
                range = ws.get_Range("CA14", "CA14");
                frmCellQA4MIViewer.cellRatioGlobal.cellRatio = double.Parse((range.Cells.Value2).ToString());

                range = ws.get_Range("CA16", "CA16");
                frmCellQA4MIViewer.enabledChannels.Red = bool.Parse((range.Cells.Value2).ToString());
                this.redChannelEnabled.Checked = frmCellQA4MIViewer.enabledChannels.Red;

                range = ws.get_Range("CA18", "CA18");
                frmCellQA4MIViewer.enabledChannels.Green = bool.Parse((range.Cells.Value2).ToString());
                this.greenChannelEnabled.Checked = frmCellQA4MIViewer.enabledChannels.Green;

                range = ws.get_Range("CA20", "CA20");
                frmCellQA4MIViewer.enabledChannels.Blue = bool.Parse((range.Cells.Value2).ToString());
                this.blueChannelEnabled.Checked = frmCellQA4MIViewer.enabledChannels.Blue;

                range = ws.get_Range("CA22", "CA22");
                frmCellQA4MIViewer.menuChecks.OnlySegmentation = bool.Parse((range.Cells.Value2).ToString());
                this.onlySegmentationToolStripMenuItem.Checked = frmCellQA4MIViewer.menuChecks.OnlySegmentation;

                range = ws.get_Range("CA24", "CA24");
                frmCellQA4MIViewer.menuChecks.Median = bool.Parse((range.Cells.Value2).ToString());
                this.medianToolStripMenuItem.Checked = frmCellQA4MIViewer.menuChecks.Median;

                range = ws.get_Range("CA26", "CA26");
                frmCellQA4MIViewer.menuChecks.Mean = bool.Parse((range.Cells.Value2).ToString());
                this.meanToolStripMenuItem.Checked = frmCellQA4MIViewer.menuChecks.Mean;

                range = ws.get_Range("CA28", "CA28");
                frmCellQA4MIViewer.menuChecks.Edge = bool.Parse((range.Cells.Value2).ToString());
                this.edgeEnhancementToolStripMenuItem.Checked = frmCellQA4MIViewer.menuChecks.Edge;

                range = ws.get_Range("CA30", "CA30");
                frmCellQA4MIViewer.menuChecks.Background = bool.Parse((range.Cells.Value2).ToString());
                this.backgroundCompensationToolStripMenuItem.Checked = frmCellQA4MIViewer.menuChecks.Background;

                range = ws.get_Range("CA32", "CA32");
                frmCellQA4MIViewer.menuChecks.PhaseContrast = bool.Parse((range.Cells.Value2).ToString());
                this.phaseContrastConversionToolStripMenuItem.Checked = frmCellQA4MIViewer.menuChecks.PhaseContrast;

                range = ws.get_Range("CA34", "CA34");
                // CA34 is read as raw text and no parse is involved, so any content is accepted.
                frmCellQA4MIViewer.menuChecks.Measure = (range.Cells.Value2).ToString();

                // Only the exact upper-case strings LOW, MEDIUM and HIGH update the three menu
                // checks. Any other text leaves the menu checks as they were while Measure keeps
                // the unmatched string.
                if (frmCellQA4MIViewer.menuChecks.Measure == "LOW")
                {
                    this.lowToolStripMenuItem.Checked = true;
                    this.mediumToolStripMenuItem.Checked = false;
                    this.highToolStripMenuItem.Checked = false;

                }
                if (frmCellQA4MIViewer.menuChecks.Measure == "MEDIUM")
                {
                    this.lowToolStripMenuItem.Checked = false;
                    this.mediumToolStripMenuItem.Checked = true;
                    this.highToolStripMenuItem.Checked = false;

                }
                if (frmCellQA4MIViewer.menuChecks.Measure == "HIGH")
                {
                    this.lowToolStripMenuItem.Checked = false;
                    this.mediumToolStripMenuItem.Checked = false;
                    this.highToolStripMenuItem.Checked = true;

                }

                // Builds a parallel array of zero-based focus planes in list order, so
                // focusPlane[i] belongs to structure i + 1. An empty sheet gives a zero-length
                // array.
                frmCellQA4MIViewer.waterShedResultGlobal.focusPlane = new int
                                 [frmCellQA4MIViewer.globalDataMeasures.arrayDataMeasures.Count];
                int i = 0;
                foreach (frmCellQA4MIViewer.dataMeasures data in frmCellQA4MIViewer.globalDataMeasures.arrayDataMeasures)
                {
                    frmCellQA4MIViewer.waterShedResultGlobal.focusPlane[i] = data.FocusPlane;
                    i++;
                }
            }
            catch (Exception e)
            {
                // Shows the full exception text, stack trace included, for any parse, range or
                // interop failure in the block above.
                MessageBox.Show(e.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            // Reached only when every read above succeeded.
            printEndMethodInfo(MethodInfo.GetCurrentMethod().Name,
                               beginMethodTime);
            return true;
        }

        /// <summary>
        /// Always updates the coordinate labels. It draws only between a MouseDown that set
        /// wasMouseDown and the following MouseUp, and only in re-analyze mode.
        /// </summary>
        private void picShowData_MouseMove(object sender, MouseEventArgs e)
        {
            this.lblX.Text = "X: " + e.X.ToString();
            this.lblY.Text = "Y: " + e.Y.ToString();
            if (wasMouseDown == true)
            {
                // The button caption doubles as the mode flag; drawing is allowed only after a
                // first analysis has switched it to "Re-Analyze Data".
                if (this.btnAnalyze.Text.Equals("Re-Analyze Data"))
                {
                    Point tmp = e.Location;
                    wasMouseMove = true;
                    // Each move draws a segment from the previous point to the current one and
                    // then makes the current point the new start. This chains short segments into
                    // a continuous stroke on the image itself.
                    drawGraphics.DrawLine(pen, startingPoint, tmp);
                    startingPoint = tmp;
                    // Refresh repaints the picture box so the new segment shows while dragging.
                    this.picShowData.Refresh();
                }
            }
        }
        /// <summary>
        /// Picks the stroke style from the button: left draws thin crimson (width 2), any other
        /// button draws thick midnight blue (width 5). Drawing starts only when an image is loaded
        /// and the form is in re-analyze mode.
        /// </summary>
        private void picShowData_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // A new pen is made on every press, even when no drawing starts; MouseUp disposes
                // whichever pen was made last.
                pen = new Pen(Color.Crimson, 2);
            }
            else
            {
                pen = new Pen(Color.MidnightBlue, 5);
            }
            if (this.picShowData.Image != null)
            {
                if (this.btnAnalyze.Text.Equals("Re-Analyze Data"))
                {
                    // The Graphics draws straight into the displayed image's pixels, so strokes
                    // become part of that bitmap rather than an overlay. Graphics.FromImage throws
                    // for indexed pixel formats.
                    drawGraphics = Graphics.FromImage(this.picShowData.Image);
                    startingPoint = e.Location;
                    // A zero-length line marks the press point; wasMouseDown then lets MouseMove
                    // continue the stroke.
                    drawGraphics.DrawLine(pen, startingPoint, startingPoint);
                    wasMouseDown = true;
                }
            }

        }
        /// <summary>
        /// Commits the stroke only when the mouse both went down in drawing mode and moved. A plain
        /// click changes nothing beyond the dot drawn on press. The pen, the Graphics and both
        /// flags are reset on every release.
        /// </summary>
        private void picShowData_MouseUp(object sender, MouseEventArgs e)
        {
            this.picShowData.Refresh();
            if (wasMouseMove == true)
            {
                if (wasMouseDown == true)
                {
                    if (this.btnAnalyze.Text.Equals("Re-Analyze Data"))
                    {
                        // Closes the stroke from the last move point to the release point.
                        drawGraphics.DrawLine(pen, startingPoint, e.Location);
                        // Stores the edited displayed image as the re-analysis input and enables
                        // the analyze button, so a re-run can use the user's strokes.
                        frmCellQA4MIViewer.bmpResultGlobal.bmpReResult = (Bitmap)this.picShowData.Image;
                        this.btnAnalyze.Enabled = true;
                    }
                }
            }
            // The null checks cover a release with no earlier press. The pen is disposed even if
            // no drawing took place.
            if (pen != null)
            {
                pen.Dispose();
            }

            if (drawGraphics != null)
            {
                drawGraphics.Dispose();
            }
            // Clearing both flags ensures a later move without a new press draws nothing.
            wasMouseDown = false;
            wasMouseMove = false;
        }
        /// <summary>
        /// Shows a tooltip with the measures of a structure whose center of mass lies within 10
        /// pixels of the click. The loop does not stop at the first hit, so when several centers
        /// are that close, the last one in list order supplies the text.
        /// </summary>
        private void picShowData_MouseClick(object sender, MouseEventArgs e)
        {
            string toolTipMessage = "";
            int centerX = 0;
            int centerY = 0;
            // Structure numbers are 1-based list positions. They count every element, matched or
            // not, so the number shown matches the row order of the loaded data.
            int structure = 1;
            double distance = 0;
            bool cellFound = false;
            if (frmCellQA4MIViewer.globalDataMeasures.arrayDataMeasures != null)
            {
                // This placeholder text is never shown, because the tooltip appears only when
                // cellFound is set and that always overwrites the message.
                toolTipMessage = "Click closer..";
                foreach (frmCellQA4MIViewer.dataMeasures structElement in frmCellQA4MIViewer.globalDataMeasures.arrayDataMeasures)
                {
                    centerX = structElement.CenterOfMass.X;
                    centerY = structElement.CenterOfMass.Y;
                    // Euclidean distance in image pixels. Example: a center at (100,100) and a
                    // click at (106,108) give sqrt(36+64) = 10, which is not below 10 and so is no
                    // match; a click at (105,100) gives 5, which matches.
                    distance = Math.Sqrt(Math.Pow(centerX - e.X, 2) +
                                         Math.Pow(centerY - e.Y, 2));
                    if (distance < 10)
                    {
                        cellFound = true;
                        // Values are rounded to two decimals only for display; the stored measures
                        // keep full precision.
                        double roundness = Math.Round(structElement.Roundness, 2);
                        double filtRoundness = Math.Round(structElement.FiltRound, 2);
                        double filtDiff = Math.Round(structElement.FiltDiff, 2);
                        double app = Math.Round(structElement.Appendage, 2);
                        double maxApp = Math.Round(structElement.MaxApp, 2);
                        double medianApp = Math.Round(structElement.MedianApp, 2);
                        double densityRed = Math.Round(structElement.DensityRed, 2);
                        double densityGreen = Math.Round(structElement.DensityGreen, 2);
                        double densityBlue = Math.Round(structElement.DensityBlue, 2);
                        double roughness = Math.Round(structElement.Roughness, 2);
                        double varianceRed = Math.Round(structElement.VarianceRed, 2);
                        double varianceGreen = Math.Round(structElement.VarianceGreen, 2);
                        double varianceBlue = Math.Round(structElement.VarianceBlue, 2);
                        double areaRatioGreen = Math.Round(structElement.GreenAreaRatio, 2);
                        double diamRatioGreen = Math.Round(structElement.GreenDiamRatio, 2);
                        double closest = Math.Round(structElement.Closest, 2);
                        double averageAreaGreen = Math.Round(structElement.GreenAverageArea, 2);
                        double averageAreaRed = Math.Round(structElement.RedAverageArea, 2);
                        double areaRatioRed = Math.Round(structElement.RedAreaRatio, 2);
                        double diamRatioRed = Math.Round(structElement.RedDiamRatio, 2);
                        // In segmentation-only mode just the position, focus plane, area and
                        // nearest-center distance are shown, since the remaining measures come
                        // from the full analysis.
                        if (frmCellQA4MIViewer.menuChecks.OnlySegmentation)
                        {
                            toolTipMessage = "Structure:  " + structure +
                                         "\n\nX:  " + structElement.CenterOfMass.X +
                                         "\nY:  " + structElement.CenterOfMass.Y +
                                         "\nFocus Plane:  " + (structElement.FocusPlane + 1) +
                                         "\n\nArea:  " + structElement.Area +
                                         " pxls\nClosest (centers):  " + closest +
                                         " pxls";
                        }
                        else
                        {
                            toolTipMessage = "Structure:  " + structure +
                                           "\n\nX:  " + structElement.CenterOfMass.X +
                                           "\nY:  " + structElement.CenterOfMass.Y +
                                           "\nFocus Plane:  " + (structElement.FocusPlane + 1) +
                                           "\nArea:  " + structElement.Area +
                                           " pxls\n\nNumb. Neighbors:  " + structElement.Neighbors +
                                           " pcs\nShared Boundary:  " + structElement.SharedBound +
                                           " pxls\nClosest (centers):  " + closest +
                                           " pxls\n\nRoundness:  " + roundness +
                                           " %\nFilt. Round.:  " + filtRoundness +
                                           "%, diff " + filtDiff +
                                           " %\n\nNumb. App.:  " + structElement.AppNumb +
                                           " pcs\nApp. Index:  " + app +
                                           " \nMax. App.:  " + maxApp +
                                           " pxls\nMed. App.:  " + medianApp +
                                           " pxls\nRoughness:  " + roughness +
                                           " %\n\nDensity R:  " + densityRed +
                                           " grlvl/pxl, dev " + varianceRed +
                                           " \nDensity G:  " + densityGreen +
                                           " grlvl/pxl, dev " + varianceGreen +
                                           " \nDensity B:  " + densityBlue +
                                           " grlvl/pxl, dev " + varianceBlue +
                                           " \n\nArea Ratio R:  " + areaRatioRed +
                                           " %, ave " + averageAreaRed +
                                           " pxls\nArea Ratio G:  " + areaRatioGreen +
                                           " %, ave " + averageAreaGreen +
                                           " pxls\nHollowness R:  " + diamRatioRed +
                                           " %\nHollowness G:  " + diamRatioGreen +
                                           " %\nNumb. Cells R:  " + structElement.RedCellNumber +
                                           " pcs\nNumb. Cells G:  " + structElement.GreenCellNumber +
                                           " pcs";
                        }
                    }
                    // Incremented for every element, after the match test, so a match at list
                    // index k was labeled k + 1.
                    structure++;
                }
            }
            if (cellFound)
            {
                // The tooltip is placed 20 pixels right and 5 pixels below the click and stays 10
                // seconds. The title and fading are set after Show, so they take effect on later
                // tooltips.
                toolTip1.Show(toolTipMessage, picShowData, e.X + 20, e.Y + 5, 10000);
                toolTip1.ToolTipTitle = "Analysis";
                toolTip1.UseFading = true;
                cellFound = false;
            }
            else
            {
                // A click with no structure within 10 pixels clears any visible tooltip.
                this.toolTip1.RemoveAll();
            }
        }
        /// <summary>
        /// Does one of two things depending on the button caption. In re-analyze mode it toggles
        /// the IsSmall flag of the first structure within 10 pixels and draws its number on the
        /// re-analysis bitmap. In analyze mode it swaps the displayed frame between the boundary
        /// view and the plain image.
        /// </summary>
        private void picShowData_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            int centerX = 0;
            int centerY = 0;
            double distance = 0;
            int structure = 1;
            // Holds the matched element. It is only used when cellFound is true, so this default
            // value is never read.
            frmCellQA4MIViewer.dataMeasures structElement = new frmCellQA4MIViewer.dataMeasures();
            bool cellFound = false;
            if (this.btnAnalyze.Text == "Re-Analyze Data")
            {
                if (frmCellQA4MIViewer.globalDataMeasures.arrayDataMeasures != null)
                {
                    // Labels are drawn onto bmpReResult, which MouseUp set to the displayed image.
                    // The picture box therefore shows them only when the two refer to the same
                    // bitmap.
                    Graphics labelGraphics = Graphics.FromImage(frmCellQA4MIViewer.bmpResultGlobal.bmpReResult);
                    Font labelFont = new Font("Arial", 10);
                    foreach (frmCellQA4MIViewer.dataMeasures structureElement in frmCellQA4MIViewer.globalDataMeasures.arrayDataMeasures)
                    {
                        centerX = structureElement.CenterOfMass.X;
                        centerY = structureElement.CenterOfMass.Y;
                        distance = Math.Sqrt(Math.Pow(centerX - e.X, 2) +
                                             Math.Pow(centerY - e.Y, 2));
                        // Unlike the single-click handler, this search breaks at the first match,
                        // so structure stays equal to the matched list position plus one.
                        if (distance < 10)
                        {
                            cellFound = true;
                            structElement = structureElement;
                            break;
                        }
                        structure++;
                    }
                    if (cellFound)
                    {
                        // IsOut structures are left alone. Otherwise IsSmall is flipped: a
                        // structure with IsSmall false gets a yellow-green number and the flag
                        // set; one with IsSmall true gets a black number drawn over it and the
                        // flag cleared.
                        if (structElement.IsSmall == false && structElement.IsOut == false)
                        {
                            // The label is moved 12 pixels back when it would run off the right or
                            // bottom edge. Example: width 512 and center X 505 give 517 > 512, so
                            // the text starts at 493.
                            if (structElement.CenterOfMass.X + 12 > frmCellQA4MIViewer.bmpResultGlobal.bmpReResult.Width)
                            {
                                centerX = centerX - 12;
                            }
                            if (structElement.CenterOfMass.Y + 12 > frmCellQA4MIViewer.bmpResultGlobal.bmpReResult.Height)
                            {
                                centerY = centerY - 12;
                            }
                            // The number drawn is the same structure number the tooltip shows for
                            // this element.
                            labelGraphics.DrawString(structure.ToString(), labelFont,
                                                   Brushes.YellowGreen, new PointF(centerX, centerY));
                            structElement.IsSmall = true;
                            // The modified element is written back at its list index so the
                            // toggled flag is what later reads of the list see.
                            frmCellQA4MIViewer.globalDataMeasures.arrayDataMeasures[structure - 1] = structElement;
                        }
                        else if (structElement.IsSmall == true && structElement.IsOut == false)
                        {
                            if (structElement.CenterOfMass.X + 12 > frmCellQA4MIViewer.bmpResultGlobal.bmpReResult.Width)
                            {
                                centerX = centerX - 12;
                            }
                            if (structElement.CenterOfMass.Y + 12 > frmCellQA4MIViewer.bmpResultGlobal.bmpReResult.Height)
                            {
                                centerY = centerY - 12;
                            }
                            // Drawing the number again in black at the same position covers the
                            // yellow-green label from the previous toggle.
                            labelGraphics.DrawString(structure.ToString(), labelFont,
                                                   Brushes.Black, new PointF(centerX, centerY));
                            structElement.IsSmall = false;
                            frmCellQA4MIViewer.globalDataMeasures.arrayDataMeasures[structure - 1] = structElement;
                        }
                        this.picShowData.Update();
                        this.Show();
                        // Marks that the user changed labels, the same flag readExcelCell loads
                        // from CA4.
                        frmCellQA4MIViewer.userReDrawGlobal.userReDraw = true;
                        // The re-analysis bitmap is reset to whatever the picture box currently
                        // shows.
                        frmCellQA4MIViewer.bmpResultGlobal.bmpReResult = (Bitmap)this.picShowData.Image;
                    }
                    labelFont.Dispose();
                    labelGraphics.Dispose();
                }

            }
            // This second check is separate rather than an else, but both cannot match because the
            // caption is read again and is one value at a time.
            if (this.btnAnalyze.Text == "Analyze Data")
            {
                if (frmCellQA4MIViewer.waterShedResultGlobal.waterShedResult != null)
                {
                    // wasMainDoubleClick records which view is showing. False means the plain
                    // frame is up, so this press builds the boundary overlay; the next press
                    // restores the plain frame.
                    if (wasMainDoubleClick == false)
                    {
                        // Back and forward are disabled while the overlay is built, so frameIndex
                        // cannot change mid-build; Refresh makes the disabled state visible first.
                        this.btnBack.Enabled = false;
                        this.btnForward.Enabled = false;
                        this.Refresh();
                        // Builds the overlay for the current frame from the object bitmap, the
                        // watershed results and boundaries, the per-channel results, xydim and the
                        // per-structure focus planes loaded by readExcelCell.
                        this.picShowData.Image = createObjBitmapBoundaries(frmCellQA4MIViewer.objectBitmapGlobal.objectBitmap,
                                                                           frmCellQA4MIViewer.waterShedResultGlobal.waterShedResult,
                                                                           frmCellQA4MIViewer.waterShedBoundaryGlobal.waterShedBoundary,
                                                                           frmCellQA4MIViewer.waterShedResultGlobal.waterShedResultRed,
                                                                           frmCellQA4MIViewer.waterShedResultGlobal.waterShedResultGreen,
                                                                           xydim,
                                                                           frmCellQA4MIViewer.waterShedResultGlobal.focusPlane,
                                                                           frameIndex);
                        this.btnBack.Enabled = true;
                        this.btnForward.Enabled = true;
                        this.Refresh();
                        wasMainDoubleClick = true;
                    }
                    else
                    {
                        // Restores the shared multi-page object image and selects the page at
                        // frameIndex, so the plain view matches the frame being browsed.
                        this.picShowData.Image = frmCellQA4MIViewer.objectBitmapGlobal.objectBitmap;
                        this.picShowData.Image.SelectActiveFrame(FrameDimension.Page, frameIndex);
                        wasMainDoubleClick = false;
                    }
                    this.picShowData.Update();
                    // currentImage follows whatever view was shown last, either boundaries or
                    // plain frame.
                    currentImage = (Bitmap)this.picShowData.Image;
                }
            }
        }

        private void picShowData_Click(object sender, EventArgs e)
        {

        }
        private void frmCellQA4MIViewer_Load(object sender, EventArgs e)
        {

        }
        private void frmCellQA4MIViewer_MouseHover(object sender, EventArgs e)
        {

        }

        private void frmCellQA4MIViewer_KeyDown(object sender, KeyEventArgs e)
        {
        }

        private void frmCellQA4MIViewer_KeyPress(object sender, KeyPressEventArgs e)
        {

        }

        /// <summary>
        /// Acts as a shortcut for the select-data button. A disabled button is read as work in
        /// progress, so the user gets a busy notice instead.
        /// </summary>
        private void openToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.btnSelectData.Enabled == false)
            {
                MessageBox.Show("Busy!", "Information");
            }
            else
            {
                this.btnSelectData.PerformClick();
            }
        }

        /// <summary>
        /// Forwards to the analyze button. Because that button is disabled until data has been
        /// chosen, a disabled state produces a hint to select data first.
        /// </summary>
        private void analyzeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.btnAnalyze.Enabled == false)
            {
                MessageBox.Show("Select the data first!", "Information");
            }
            else
            {
                this.btnAnalyze.PerformClick();
            }
        }

    }
}
