/*
 * Exports cell measurement results to Excel through COM interop. writeExcelAll drives the export:
 * for each image file it opens the matching "_anal.xls" workbook read-only in a hidden Excel
 * instance, passes its first sheet to readExcelCell, releases that instance, then passes the main
 * Excel application to writeExistingExcel with the next free row. At the end it closes and
 * releases everything. writeMeasures2Excel writes one row per entry of
 * globalDataMeasures.arrayDataMeasures, createExcelHeadings4GV writes the current settings as a
 * label/value column, and writeFileInfo2Excel spreads underscore-separated name parts over
 * columns.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace CellQA4MI
{
    public partial class frmCellQA4MIViewer : Form
    {
        /// <summary>
        /// Fills column 79 with 17 label/value pairs: labels go on rows n-1, n+1, ..., n+31, and
        /// each value sits in the row just below its label. The block therefore spans rows n-1 to
        /// n+32, so n must be at least 2 because Excel rows start at 1. Values come from the shared
        /// setting objects at the time of the call, and the same worksheet is returned.
        /// </summary>
        private Microsoft.Office.Interop.Excel.Worksheet createExcelHeadings4GV(Microsoft.Office.Interop.Excel.Worksheet ws, int n)
        {
            ws.Cells[n - 1, 79] = "Sensitivity";
            ws.Cells[n + 1, 79] = "UserMod.";
            ws.Cells[n + 3, 79] = "Threshold";
            ws.Cells[n + 5, 79] = "Smallest";
            ws.Cells[n + 7, 79] = "Version";
            ws.Cells[n + 9, 79] = "Format";
            ws.Cells[n + 11, 79] = "CellRatio";
            ws.Cells[n + 13, 79] = "RedEnabled";
            ws.Cells[n + 15, 79] = "GreenEnabled";
            ws.Cells[n + 17, 79] = "BlueEnabled";
            ws.Cells[n + 19, 79] = "OnlySegmentation";
            ws.Cells[n + 21, 79] = "MedianFiltering";
            ws.Cells[n + 23, 79] = "GaussianFiltering";
            ws.Cells[n + 25, 79] = "EdgeFiltering";
            ws.Cells[n + 27, 79] = "BackgroundCompensation";
            ws.Cells[n + 29, 79] = "PhaseContrastConversion";
            ws.Cells[n + 31, 79] = "MeasureSensitivity";
            ws.Cells[n, 79] = sensitivityGlobal.sensitivity.ToString();
            ws.Cells[n + 2, 79] = userReDrawGlobal.userReDraw.ToString();
            ws.Cells[n + 4, 79] = thresholdGlobal.threshold.ToString();
            ws.Cells[n + 6, 79] = smallestGlobal.smallest.ToString();
            ws.Cells[n + 8, 79] = this.version.ToString();
            ws.Cells[n + 10, 79] = this.format.ToString();
            ws.Cells[n + 12, 79] = cellRatioGlobal.cellRatio.ToString();
            ws.Cells[n + 14, 79] = enabledChannels.Red.ToString();
            ws.Cells[n + 16, 79] = enabledChannels.Green.ToString();
            ws.Cells[n + 18, 79] = enabledChannels.Blue.ToString();
            ws.Cells[n + 20, 79] = menuChecks.OnlySegmentation.ToString();
            ws.Cells[n + 22, 79] = menuChecks.Median.ToString();
            ws.Cells[n + 24, 79] = menuChecks.Mean.ToString();
            ws.Cells[n + 26, 79] = menuChecks.Edge.ToString();
            ws.Cells[n + 28, 79] = menuChecks.Background.ToString();
            ws.Cells[n + 30, 79] = menuChecks.PhaseContrast.ToString();
            ws.Cells[n + 32, 79] = menuChecks.Measure;
            return ws;
        }

        /// <summary>
        /// Writes one row per entry in globalDataMeasures.arrayDataMeasures, starting at row n.
        /// Columns 1 to 32 hold the measures, and columns 33 to 50 repeat the current settings and
        /// the file name on every row. It returns {next k, next row} so the caller can continue.
        /// Example: k=1 and n=2 with three entries fill rows 2 to 4 with indices 0, 1, 2 in column
        /// 1 and return {4, 5}. An empty list returns {k, n} unchanged.
        /// </summary>
        private int[] writeMeasures2Excel(Microsoft.Office.Interop.Excel.Worksheet ws, List<dataMeasures> dataMeasures, int k, int n, string filen)
        {
            int[] result = new int[2];
            foreach (dataMeasures d1 in globalDataMeasures.arrayDataMeasures)
            {
                // The index in column 1 is k-1, so numbering starts one below the k passed in.
                ws.Cells[n, 1] = (k - 1).ToString();
                ws.Cells[n, 2] = d1.CenterOfMass.X.ToString();
                ws.Cells[n, 3] = d1.CenterOfMass.Y.ToString();
                ws.Cells[n, 4] = d1.Area.ToString();
                ws.Cells[n, 5] = d1.Roundness.ToString();
                ws.Cells[n, 6] = d1.FiltRound.ToString();
                ws.Cells[n, 7] = d1.FiltDiff.ToString();
                ws.Cells[n, 8] = d1.Appendage.ToString();
                ws.Cells[n, 9] = d1.MaxApp.ToString();
                ws.Cells[n, 10] = d1.MedianApp.ToString();
                ws.Cells[n, 11] = d1.Roughness.ToString();
                ws.Cells[n, 12] = d1.DensityRed.ToString();
                ws.Cells[n, 13] = d1.DensityGreen.ToString();
                ws.Cells[n, 14] = d1.DensityBlue.ToString();
                ws.Cells[n, 15] = d1.AppNumb.ToString();
                ws.Cells[n, 16] = d1.VarianceRed.ToString();
                ws.Cells[n, 17] = d1.VarianceGreen.ToString();
                ws.Cells[n, 18] = d1.VarianceBlue.ToString();
                ws.Cells[n, 19] = d1.Closest.ToString();
                ws.Cells[n, 20] = d1.Neighbors.ToString();
                ws.Cells[n, 21] = d1.SharedBound.ToString();
                ws.Cells[n, 22] = d1.RedAreaRatio.ToString();
                ws.Cells[n, 23] = d1.RedDiamRatio.ToString();
                ws.Cells[n, 24] = d1.RedCellNumber.ToString();
                ws.Cells[n, 25] = d1.RedAverageArea.ToString();
                ws.Cells[n, 26] = d1.GreenAreaRatio.ToString();
                ws.Cells[n, 27] = d1.GreenDiamRatio.ToString();
                ws.Cells[n, 28] = d1.GreenCellNumber.ToString();
                ws.Cells[n, 29] = d1.GreenAverageArea.ToString();
                // FocusPlane is written one-based, so a stored 0 shows as 1.
                ws.Cells[n, 30] = (d1.FocusPlane + 1).ToString();
                ws.Cells[n, 31] = d1.IsSmall.ToString();
                ws.Cells[n, 32] = d1.IsOut.ToString();
                ws.Cells[n, 33] = sensitivityGlobal.sensitivity.ToString();
                ws.Cells[n, 34] = userReDrawGlobal.userReDraw.ToString();
                ws.Cells[n, 35] = thresholdGlobal.threshold.ToString();
                ws.Cells[n, 36] = smallestGlobal.smallest.ToString();
                ws.Cells[n, 37] = this.version.ToString();
                ws.Cells[n, 38] = this.format.ToString();
                ws.Cells[n, 39] = cellRatioGlobal.cellRatio.ToString();
                ws.Cells[n, 40] = enabledChannels.Red.ToString();
                ws.Cells[n, 41] = enabledChannels.Green.ToString();
                ws.Cells[n, 42] = enabledChannels.Blue.ToString();
                ws.Cells[n, 43] = filen;
                ws.Cells[n, 44] = menuChecks.OnlySegmentation.ToString();
                ws.Cells[n, 45] = menuChecks.Median.ToString();
                ws.Cells[n, 46] = menuChecks.Mean.ToString();
                ws.Cells[n, 47] = menuChecks.Edge.ToString();
                ws.Cells[n, 48] = menuChecks.Background.ToString();
                ws.Cells[n, 49] = menuChecks.PhaseContrast.ToString();
                ws.Cells[n, 50] = menuChecks.Measure;
                n = n + 1;
                k = k + 1;
            }
            result[0] = k;
            result[1] = n;
            return result;
        }

        /// <summary>
        /// Writes each underscore-terminated part of onlyFileName into rows sIndex to n-1 of its
        /// own column, starting at mIndex and moving one column right per part. Text after the last
        /// underscore is never written. Example: "a_b_c" with mIndex 51 puts "a" in column 51 and
        /// "b" in column 52, then stops because "c" has no underscore. If sIndex &gt;= n, nothing
        /// is written, but the columns still advance.
        /// </summary>
        private void writeFileInfo2Excel(Microsoft.Office.Interop.Excel.Worksheet ws, string onlyFileName, int sIndex, int mIndex, int n)
		{
			while (onlyFileName.Contains("_"))
			{
				string part = onlyFileName.Remove(onlyFileName.IndexOf("_"));
				for (int i = sIndex; i < n; i++)
				{
                    ws.Cells[i, mIndex] = part;
				}
				// When the underscore is the last character, the name becomes empty and the loop
				// ends.
				onlyFileName = onlyFileName.Remove(0, part.Length + 1);
				mIndex++;
				// Column 55 is the last one written; once a part has gone there, the method
				// returns even if underscores remain.
				if (mIndex > 55)
				{
					return;
				}
			}
		}

        /// <summary>
        /// Returns true only when every file was read and passed on and the output instance was
        /// closed; any failure returns false after resetting the culture. With files null,
        /// writeExistingExcel is called once with no file and with row, index and count all set to
        /// 1.
        /// </summary>
        private bool writeExcelAll(string excelName, string[] files)
        {
            // Only the successful path reaches printEndMethodInfo with this start time.
            DateTime startTime = printBeginMethodInfo("writeExcelAll", false);
            // Output for the first file starts at row 2.
            int row = 2;
            // The culture is switched for the whole export and reset before every return.
            SetNewCurrentCulture();
            // app holds the output across all files. writeExistingExcel returns the instance to
            // use next, which replaces it, and a null return ends the export.
            Microsoft.Office.Interop.Excel.Application app = new Microsoft.Office.Interop.Excel.Application();
            if (files == null)
			{
				app = writeExistingExcel(app, excelName, null, 1, 1, 1);
				if (app == null)
				{
					ResetCurrentCulture();
					return false;
				}
			}
			else
			{
				int fileIndex = 1;
				int previousRow = 1;
                foreach (string file in files)
				{
					// filen, the lower-cased name, is used only to find the workbook; the
					// unchanged file is what goes to writeExistingExcel.
					string filen = lowerCaseFileName(file);             
					// Each file gets its own hidden Excel instance, separate from app, and that
					// instance is quit before app is written to.
					Microsoft.Office.Interop.Excel.Application tempApp  = new Microsoft.Office.Interop.Excel.Application();
					tempApp.Visible = false;
                    tempApp.UserControl = false;
                    tempApp.DisplayClipboardWindow = false;
                    Microsoft.Office.Interop.Excel.Workbook wb = null;
					Microsoft.Office.Interop.Excel.Worksheet tempWs = null;
					try
					{
						// The path is the image path with its file name lower-cased and ".tif"
						// replaced by "_anal.xls". Any ".tif" inside a folder name is replaced too. The
						// workbook opens read-only, so it is never changed by this step.
						wb = tempApp.Workbooks.Open(filen.Replace(".tif", "_anal.xls"), 0, true, 5, "", "", true, Microsoft.Office.Interop.Excel.XlPlatform.xlWindows, "\t", false, false, 0, true, 1, 0);
                        // Excel collections are one-based, so index 1 is the first worksheet.
                        tempWs = (Microsoft.Office.Interop.Excel.Worksheet)wb.Worksheets[1];
					}
					catch (Exception ex)
					{
						 MessageBox.Show("Could not open Excel file!\n" + ex, "Error" , MessageBoxButtons.OK, MessageBoxIcon.Hand);
						 // Forcing a collection and waiting for finalizers lets unreferenced
						 // runtime wrappers drop their COM references before the explicit
						 // releases, so the Excel processes can exit after Quit.
						 GC.Collect();
                         GC.WaitForPendingFinalizers();
                         if (tempWs != null)
                         {
                             if (Marshal.IsComObject(tempWs)) Marshal.FinalReleaseComObject(tempWs);
                         }
                         if (wb != null)
                         {
                             wb.Close(false, Type.Missing, Type.Missing);
                             if (Marshal.IsComObject(wb)) Marshal.FinalReleaseComObject(wb);
                         }
                         if (tempApp != null)
                         {
                             tempApp.Quit();
                             if (Marshal.IsComObject(tempApp)) Marshal.FinalReleaseComObject(tempApp);
                         }
                         // One failed file aborts the whole batch, so the output instance is quit
                         // as well.
                         app.Quit();
                         if (Marshal.IsComObject(app)) Marshal.FinalReleaseComObject(app);
                         ResetCurrentCulture();
						return false;
					}
					// A false result from readExcelCell aborts with the same cleanup as a failed
					// open.
					if (!readExcelCell(tempWs))
					{
						MessageBox.Show("Could not read Excel file!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                        if (tempWs != null)
                        {
                            if (Marshal.IsComObject(tempWs)) Marshal.FinalReleaseComObject(tempWs);
                        }
                        if (wb != null)
                        {
                            wb.Close(false, Type.Missing, Type.Missing);
                            if (Marshal.IsComObject(wb)) Marshal.FinalReleaseComObject(wb);
                        }
                        if (tempApp != null)
                        {
                            tempApp.Quit();
                            if (Marshal.IsComObject(tempApp)) Marshal.FinalReleaseComObject(tempApp);
                        }
                        app.Quit();
                        if (Marshal.IsComObject(app)) Marshal.FinalReleaseComObject(app);
                        ResetCurrentCulture();
                        return false;
					}
					// The temporary Excel instance is quit and its objects released here.
					if (Marshal.IsComObject(tempWs)) Marshal.FinalReleaseComObject(tempWs);
					// Close(false) discards any changes; the workbook was opened read-only in any
					// case.
					wb.Close(false, Type.Missing, Type.Missing);
					if (Marshal.IsComObject(wb)) Marshal.FinalReleaseComObject(wb);
					tempApp.Quit();
					if (Marshal.IsComObject(tempApp)) Marshal.FinalReleaseComObject(tempApp);
					// row, the one-based fileIndex and the total file count tell
					// writeExistingExcel where this file's block goes.
					app = writeExistingExcel(app, excelName, file, row, fileIndex, files.Length);
					if (app == null)
					{
						ResetCurrentCulture();
						return false;
					}
					previousRow = row;
					// The next block starts at least 35 rows further down, or one row per measure
					// when there are more. Example: from row 2, 10 measures give row 37 and 50
					// measures give row 52.
					row = row + Math.Max(globalDataMeasures.arrayDataMeasures.Count, 35);
					if (row - previousRow < 8)
					{
						row = row + previousRow;
					}
					fileIndex++;
				}
			}
			if (app == null)
			{
				ResetCurrentCulture();
				return false;
			}
			// This is the same collection step as on the error paths, done before the final
			// releases.
			GC.Collect();
			GC.WaitForPendingFinalizers();
            if (app.Worksheets != null)
            {
                if (Marshal.IsComObject(app.Worksheets)) Marshal.FinalReleaseComObject(app.Worksheets);
            }
            if (app.Workbooks != null)
            {
                // Only the first open workbook is closed, without saving, so app must have at
                // least one workbook open at this point.
                app.Workbooks[1].Close(false, Type.Missing, Type.Missing);
                if (Marshal.IsComObject(app.Workbooks)) Marshal.FinalReleaseComObject(app.Workbooks);
            }
            if (app != null)
            {
                app.Quit();
                if (Marshal.IsComObject(app)) Marshal.FinalReleaseComObject(app);
            }
            // The culture is reset here before the successful return, matching every failure
            // return.
            ResetCurrentCulture();
            printEndMethodInfo("writeExcelAll", startTime);
            return true;
        }
    }
}
