/*
 * Handles what happens after an image stack has been analysed: it shows the result in a read-only
 * viewer window, saves it, and runs a batch mode that analyses many TIFF files in one go. Saving
 * writes three things: the painted result TIFF, a one-byte-per-pixel boundary map, and an Excel
 * sheet. If the stack came from an earlier batch, saving also rewrites that batch's combined Excel
 * file. All steps share state held in the global holder objects (watershed result, measures,
 * thresholds, channels), so an analysis must have filled them before any show or save.
 * writeIntArrayToFile and readByteArrayFromFile use the same 0/1/11/31/41 byte code for boundary
 * pixels, which lets a saved map be read back.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using Excel = Microsoft.Office.Interop.Excel;
using System.Drawing.Imaging;
using System.Linq;



namespace CellQA4MI
{
    public partial class frmCellQA4MIViewer : Form
    {

        public void btnShowResults_Click(object sender, EventArgs e)
        {
            // The watershed result is only set by a finished analysis, so this check keeps the
            // handler from painting or measuring an empty result.
            if (waterShedResultGlobal.waterShedResult != null) // For safety..
            {
                // Paints the watershed boundary over the gray image at size xydim. The bitmap is
                // stored globally so that the save handler writes exactly this image.
                bmpResultGlobal.bmpReResult = byteToBitmap(waterShedBoundaryGlobal.waterShedBoundary, grayImageGlobal.grayImage, xydim); // Prepare the painted image for focusplane -- pure result image without additional info
                string LastPressedButton = btnAnalyze.Text;

                // Saving is enabled on this form only after a fresh analysis. A window reused as a
                // result window later sets its own save button back to disabled.
                if (LastPressedButton.Equals("Analyze Data")){
                    btnSave.Enabled = true; // Only valid when new results are shown
                }

                frmCellQA4MIViewer resultWindow;
                // The analyze button reads "Analyze Data" only on a form that has not yet become a
                // result window. That case opens a new viewer. A form already relabelled
                // "Re-Analyze Data" is reused in place.
                if (LastPressedButton.Equals("Analyze Data"))
                {
                    resultWindow = new frmCellQA4MIViewer();
                }
                else {
                    resultWindow = this;
                }

                resultWindow.btnSelectData.Enabled = false;
                resultWindow.btnShowResults.Enabled = false;
                resultWindow.btnAnalyze.Enabled = false;
                // Copies the parameters that produced this result into the window, then locks
                // them, so the window shows what the result was made with and cannot be changed
                // there.
                resultWindow.textBoxSensitivity.Text = sensitivityGlobal.sensitivity.ToString();
                resultWindow.txtSmallest.Text = smallestGlobal.smallest.ToString();
                resultWindow.numericUpDown1.Value = thresholdGlobal.threshold;
                resultWindow.redChannelEnabled.Checked = enabledChannels.Red;
                resultWindow.greenChannelEnabled.Checked = enabledChannels.Green;
                resultWindow.blueChannelEnabled.Checked = enabledChannels.Blue;

                resultWindow.textBoxSensitivity.Enabled = false;
                resultWindow.txtSmallest.Enabled = false;
                resultWindow.numericUpDown1.Enabled = false;
                resultWindow.redChannelEnabled.Enabled = false;
                resultWindow.greenChannelEnabled.Enabled = false;
                resultWindow.blueChannelEnabled.Enabled = false;
                // The menu is enabled while its check marks are set from menuChecks, and disabled
                // again further down once they are in place.
                resultWindow.mainMenu.Enabled = true; // Enable the clikking of the main menu!

                resultWindow.medianToolStripMenuItem.Checked = menuChecks.Median;
                resultWindow.meanToolStripMenuItem.Checked = menuChecks.Mean;
                resultWindow.phaseContrastConversionToolStripMenuItem.Checked = menuChecks.PhaseContrast;
                resultWindow.backgroundCompensationToolStripMenuItem.Checked = menuChecks.Background;
                resultWindow.onlySegmentationToolStripMenuItem.Checked = menuChecks.OnlySegmentation;
                resultWindow.edgeEnhancementToolStripMenuItem.Checked = menuChecks.Edge;

                // Measure is compared as an exact upper-case string. Any value other than LOW,
                // MEDIUM or HIGH leaves all three items unchecked.
                if (menuChecks.Measure.Equals("LOW"))
                {
                    resultWindow.lowToolStripMenuItem.Checked = true;
                }
                if (menuChecks.Measure.Equals("MEDIUM"))
                {
                    resultWindow.mediumToolStripMenuItem.Checked = true;
                }
                if (menuChecks.Measure.Equals("HIGH"))
                {
                    resultWindow.highToolStripMenuItem.Checked = true;
                }

                resultWindow.mainMenu.Enabled = false; // performance causes lags

                // Only a window not yet marked as a result window gets the new button text and
                // title. The "Re-Analyze Data" text is what later calls test in the branch above
                // to reuse the window.
                if (!LastPressedButton.Equals("Re-Analyze Data"))
                {
                    resultWindow.btnAnalyze.Text = "Re-Analyze Data";
                    resultWindow.Text = "GARRILIN Acca - Result of " + ofdOpenData.FileName + " - Drawing enabled using mouse buttons";
                }
                resultWindow.btnQuit.Text = "Close Window";
                resultWindow.btnBack.Enabled = false;
                resultWindow.btnBatch.Enabled = false;
                resultWindow.btnForward.Enabled = false;
                resultWindow.btnShowResults.Enabled = false;
                resultWindow.progressBar1.Enabled = false;
                // In the result window, saving stays off until a new analysis there turns it back
                // on.
                resultWindow.btnSave.Enabled = false; // Until new analysis

                // The picture box holds the same bitmap object that createImage4Screen draws on
                // below, so the drawn geometry appears without assigning the image again.
                resultWindow.picShowData.Image = bmpResultGlobal.bmpReResult;

                resultWindow.mainMenu.Enabled = false; // The only way to work is to use analyze button
                // Distances are recomputed from the current measures before drawing, so the
                // overlay matches the measures list as it is now.
                getDistances(globalDataMeasures.arrayDataMeasures); // Get the distances again
                createImage4Screen(bmpResultGlobal.bmpReResult, globalDataMeasures.arrayDataMeasures); // Draw geometry to the image if it exists
                // Update repaints the picture box before Show, and Refresh repaints the whole
                // window once it is visible.
                resultWindow.picShowData.Update();
                resultWindow.Show();
                resultWindow.Refresh();

            }
            else
            {
                // Reached when no analysis has run yet, so there is nothing to paint.
                MessageBox.Show("No results available!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }


        /// <summary>
        /// Saves in a fixed order: result TIFF, boundary .dat, Excel sheet, then (for stacks from a
        /// batch) the batch's combined Excel file. Input controls are locked for the whole run.
        /// Cancelling either dialog restores them and returns; files already written stay on disk.
        /// The Save button ends disabled only when the Excel sheet was written (saveResult 2), so a
        /// cancelled or failed Excel step can be retried.
        /// </summary>
        public void btnSave_Click(object sender, EventArgs e)
        {

            progressBar1.Enabled = true;
            // Progress moves through fixed steps: 10 at the start, 40 when batch files are
            // updated, 100 at the end.
            progressBar1.Value = 10;
            progressBar1.Refresh();

            btnBatch.Enabled = false;
            btnSave.Enabled = false;
            btnSelectData.Enabled = false;
            btnBack.Enabled = false;
            btnForward.Enabled = false;
            btnShowResults.Enabled = false;
            btnSave.Enabled = false; // Save button are disabled (enabled by analyze button)
            numericUpDown1.Enabled = false;
            textBoxSensitivity.Enabled = false;
            txtSmallest.Enabled = false;

            redChannelEnabled.Enabled = false;
            greenChannelEnabled.Enabled = false;
            blueChannelEnabled.Enabled = false;


            // Measures are refreshed before any file is written, so the Excel output uses current
            // distances.
            getDistances(globalDataMeasures.arrayDataMeasures); // Get distances
            /******* save bitmap ********/
            SaveFileDialog saveFileDialog1 = new SaveFileDialog();
            // The open file's full path is used as the starting location of the dialog.
            saveFileDialog1.InitialDirectory = ofdOpenData.FileName;
            // 0 means nothing saved, 1 means the TIFF was written, and 2 means the Excel sheet was
            // written too. Only 2 leaves the Save button disabled at the end.
            int saveResult = 0; // used to progressbar too (if something is saved)

            saveFileDialog1.Filter = "TIFF|*.tif";
            saveFileDialog1.FilterIndex = 1;
            saveFileDialog1.RestoreDirectory = true;

            // The file name is lowercased first so that ".TIF" also matches the ".tif" replacement
            // below.
            saveFileDialog1.FileName = lowerCaseFileName(ofdOpenData.FileName);
            // Every ".tif" in the lowercased path becomes "_anal.tif". For example,
            // "C:\Data\Stack.TIF" becomes "C:\Data\stack.tif" and then "C:\Data\stack_anal.tif".
            saveFileDialog1.FileName = saveFileDialog1.FileName.Replace(".tif", "_anal.tif");

            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                // FileMode.Create overwrites an existing file of the same name.
                System.IO.FileStream fs = new System.IO.FileStream(saveFileDialog1.FileName, System.IO.FileMode.Create, System.IO.FileAccess.Write);

                bmpResultGlobal.bmpReResult.Save(fs, System.Drawing.Imaging.ImageFormat.Tiff);
                fs.Close();
                saveResult = 1;
            }
            else
            {
                // Cancelling the TIFF dialog writes nothing, puts back the normal title and
                // unlocks the controls, leaving Save enabled.
                MessageBox.Show("No filename or dialog warning!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.Text = "GARRILIN Acca - File: " + ofdOpenData.FileName + " (" + (frameIndex + 1) + "/" + frameCount + ")";

                btnBatch.Enabled = true;
                btnSave.Enabled = true;
                btnSelectData.Enabled = true;
                btnBack.Enabled = true;
                btnForward.Enabled = true;
                btnShowResults.Enabled = true;
                btnSave.Enabled = true;
                numericUpDown1.Enabled = true;
                textBoxSensitivity.Enabled = true;
                txtSmallest.Enabled = true;

                redChannelEnabled.Enabled = true;
                greenChannelEnabled.Enabled = true;
                blueChannelEnabled.Enabled = true;
                return; // Cancel everything
            }

            // Save .dat file: "x_anal.tif" gives "x_analWS.dat", and any other chosen name "nameWS.dat"
            if (writeIntArrayToFile(Path.ChangeExtension(saveFileDialog1.FileName, null) + "WS.dat", waterShedResultGlobal.waterShedResult, xydim) == false)
            {
                // A failed .dat write is only reported. The Excel step still runs.
                MessageBox.Show("Cannot save .dat file!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

            }

            /******* save to excel ********/
            string sFileName;
            // A fresh dialog is used for Excel with its own filter and default name
            // "<name>_anal.xls", built the same way as the TIFF name.
            saveFileDialog1 = new SaveFileDialog();
            saveFileDialog1.Filter = "Excel files|*.xls";
            saveFileDialog1.FilterIndex = 1;
            saveFileDialog1.RestoreDirectory = true;

            saveFileDialog1.FileName = lowerCaseFileName(ofdOpenData.FileName);
            saveFileDialog1.FileName = saveFileDialog1.FileName.Replace(".tif", "_anal.xls");

            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                sFileName = saveFileDialog1.FileName;

                // saveResult reaches 2 only when saveExcel reports success. A false return leaves
                // it at 1, so Save stays enabled.
                if (saveExcel(sFileName, 1) == true) { // Save the Excel file (collected results)
                    saveResult = 2;
                }
            }
            else
            {
                // Cancelling here happens after the TIFF and .dat files have already been written.
                // The controls are unlocked and Save stays enabled.
                MessageBox.Show("No filename or dialog warning!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.Text = "GARRILIN Acca - File: " + ofdOpenData.FileName + " (" + (frameIndex + 1) + "/" + frameCount + ")";

                btnBatch.Enabled = true;
                btnSave.Enabled = true;
                btnSelectData.Enabled = true;
                btnBack.Enabled = true;
                btnForward.Enabled = true;
                btnShowResults.Enabled = true;
                btnSave.Enabled = true;
                numericUpDown1.Enabled = true;
                textBoxSensitivity.Enabled = true;
                txtSmallest.Enabled = true;

                redChannelEnabled.Enabled = true;
                greenChannelEnabled.Enabled = true;
                blueChannelEnabled.Enabled = true;
                return; // Cancel everything
            }

            /******* modify batch files *******/
            this.Text = "GARRILIN Acca - File: " + ofdOpenData.FileName + " (" + (frameIndex + 1) + "/" + frameCount + ") - Updating batch files...";

            // A non-null list means this stack belongs to an earlier batch. Entry 0 is read as the
            // batch Excel file and the rest as the batch's source files, the same layout the batch
            // handler writes into each "_anal.dat".
            if (fileNames.filenames != null)
            {
                // The message texts below turn the chosen "_anal.xls" name back into the ".tif"
                // name when naming the stack.
                progressBar1.Value = 40;
                progressBar1.Refresh();

                /** Open the batch files **/
                string[] filenames = new string[fileNames.filenames.Count - 1];

                // The batch Excel file is checked first. If it is missing, nothing is updated and
                // the handler unlocks the controls and returns.
                if (System.IO.File.Exists(fileNames.filenames[0].ToString()) == false)
                {
                    MessageBox.Show(saveFileDialog1.FileName.Replace("_anal.xls", ".tif") + " has previously been processed using the batch mode." + "\n" + "The batch Excel file " + fileNames.filenames[0].ToString() + " does not exist anymore!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    progressBar1.Value = 100;
                    this.Text = "GARRILIN Acca - File: " + ofdOpenData.FileName + " (" + (frameIndex + 1) + "/" + frameCount + ")";

                    btnBatch.Enabled = true;
                    btnSave.Enabled = true;
                    btnSelectData.Enabled = true;
                    btnBack.Enabled = true;
                    btnForward.Enabled = true;
                    btnShowResults.Enabled = true;
                    btnSave.Enabled = true;
                    numericUpDown1.Enabled = true;
                    textBoxSensitivity.Enabled = true;
                    txtSmallest.Enabled = true;

                    redChannelEnabled.Enabled = true;
                    greenChannelEnabled.Enabled = true;
                    blueChannelEnabled.Enabled = true;
                    return; // Cancel everything
                }

                // Copies entries 1..Count-1 into filenames[i-1] while checking that each exists.
                // With Count 4 the array holds 3 source names.
                for (int i = 1; i < fileNames.filenames.Count; i++)
                {
                    if (System.IO.File.Exists(fileNames.filenames[i].ToString()) == false)
                    {
                        MessageBox.Show(saveFileDialog1.FileName.Replace("_anal.xls", ".tif") + " has previously been processed using the batch mode." + "\n" + "Some of the batch files associated with " + fileNames.filenames[0].ToString() + " do not exist anymore!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        progressBar1.Value = 100;
                        this.Text = "GARRILIN Acca - File: " + ofdOpenData.FileName + " (" + (frameIndex + 1) + "/" + frameCount + ")";

                        btnBatch.Enabled = true;
                        btnSave.Enabled = true;
                        btnSelectData.Enabled = true;
                        btnBack.Enabled = true;
                        btnForward.Enabled = true;
                        btnShowResults.Enabled = true;
                        btnSave.Enabled = true;
                        numericUpDown1.Enabled = true;
                        textBoxSensitivity.Enabled = true;
                        txtSmallest.Enabled = true;

                        redChannelEnabled.Enabled = true;
                        greenChannelEnabled.Enabled = true;
                        blueChannelEnabled.Enabled = true;

                        // Even when a source file is missing, writeExcelAll is still called once
                        // with the batch Excel name and a null list before returning.
                        if (writeExcelAll(fileNames.filenames[0].ToString(), null) == false) // Cancel
                        {
                            MessageBox.Show("Could not save Excel file!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }

                        return; // Cancel everything
                    }
                    filenames[i - 1] = fileNames.filenames[i].ToString();
                }

                // Save some variables (start) to not overwrite them in writeExcelAll
                int tmpThresholdGlobal, tmpSensitivityGlobal, tmpSmallestGlobal;
                bool tmpUserReDrawGlobal;
                bool tmpRed, tmpGreen, tmpBlue;
                List<dataMeasures> tmpArrayDataMeasures;
                int[] tmpFocusPlane;
                double tmpCellRatioGlobal;

                // Snapshot of the globals that writeExcelAll may replace while reprocessing the
                // batch files. These are copied back afterwards so the shown stack keeps its own
                // settings.
                tmpThresholdGlobal = thresholdGlobal.threshold;
                tmpSensitivityGlobal = sensitivityGlobal.sensitivity;
                tmpSmallestGlobal = smallestGlobal.smallest;
                tmpUserReDrawGlobal = userReDrawGlobal.userReDraw;
                tmpRed = enabledChannels.Red;
                tmpGreen = enabledChannels.Green;
                tmpBlue = enabledChannels.Blue;

                // Only the list and array references are saved. Restoring them puts back the same
                // objects, not a copy of their contents.
                tmpArrayDataMeasures = globalDataMeasures.arrayDataMeasures;
                tmpFocusPlane = waterShedResultGlobal.focusPlane;
                tmpCellRatioGlobal = cellRatioGlobal.cellRatio;
                // Save some variables (end) to not overwrite them in writeExcelAll

                if (writeExcelAll(fileNames.filenames[0].ToString(), filenames) == false)
                {
                    MessageBox.Show("Could not save Excel file!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {

                    MessageBox.Show(saveFileDialog1.FileName.Replace("_anal.xls", ".tif") + " has previously been processed using the batch mode." + "\n" + "The batch files associated with " + fileNames.filenames[0].ToString() + " were updated succesfully.", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);

                }
                // Restore back to palce (start) because they might be overwritten in writeExcelAll
                thresholdGlobal.threshold = tmpThresholdGlobal;
                // Restores every value saved above, whether or not writeExcelAll succeeded.
                sensitivityGlobal.sensitivity = tmpSensitivityGlobal;
                smallestGlobal.smallest = tmpSmallestGlobal;
                userReDrawGlobal.userReDraw = tmpUserReDrawGlobal;
                globalDataMeasures.arrayDataMeasures = tmpArrayDataMeasures;
                enabledChannels.Red = tmpRed;
                enabledChannels.Green = tmpGreen;
                enabledChannels.Blue = tmpBlue;
                waterShedResultGlobal.focusPlane = tmpFocusPlane;
                cellRatioGlobal.cellRatio = tmpCellRatioGlobal;

                // Show the proper threshold, sensitivity and smallest limit of the shown image
                txtSmallest.Text = tmpSmallestGlobal.ToString();
                // The input controls are set from the restored values, so they match the stack on
                // screen and not the last batch file processed.
                textBoxSensitivity.Text = tmpSensitivityGlobal.ToString();
                numericUpDown1.Value = tmpThresholdGlobal;
                redChannelEnabled.Checked = tmpRed;
                greenChannelEnabled.Checked = tmpGreen;
                blueChannelEnabled.Checked = tmpBlue;

                progressBar1.Value = 100;
                progressBar1.Refresh();
                this.Refresh();

            }

            // The title loses any "Updating batch files..." suffix and shows the frame position
            // again.
            this.Text = "GARRILIN Acca - File: " + ofdOpenData.FileName + " (" + (frameIndex + 1) + "/" + frameCount + ")";
            // The Save button is cleared here and then assigned from saveResult again below, with
            // the same outcome: disabled only after a successful Excel save.
            if (saveResult == 2)
            {
                btnSave.Enabled = false;
            }

            btnBatch.Enabled = true;
            btnSave.Enabled = saveResult != 2;
            btnSelectData.Enabled = true;
            btnBack.Enabled = true;
            btnForward.Enabled = true;
            btnShowResults.Enabled = true;
            btnSave.Enabled = saveResult != 2;
            numericUpDown1.Enabled = true;
            textBoxSensitivity.Enabled = true;
            txtSmallest.Enabled = true;

            redChannelEnabled.Enabled = true;
            greenChannelEnabled.Enabled = true;
            blueChannelEnabled.Enabled = true;

            progressBar1.Value = 100;
            progressBar1.Refresh();
            this.Refresh();
        }


        /// <summary>
        /// Asks whether to save pending results, then takes a multi-file TIFF selection and a path
        /// for the combined Excel file. For each TIFF it loads the bitmap, runs the analysis by
        /// clicking the analyze button in code, and writes four files next to the source. After the
        /// loop, one combined workbook is written from all selected names. The handler then
        /// disposes the form and exits the application; every write failure in the loop also exits
        /// it.
        /// </summary>
        private void btnBatch_Click(object sender, EventArgs e)
        {
            DateTime methodstart = printBeginMethodInfo("Batch mode", true);
            // batchMode stays true for the whole run so other code can tell it is inside a batch.
            batchMode = true; // To know if in batch mode
            string[] filesToModify;
            int count = 1;
            DialogResult result;

            OpenFileDialog openfiledialog = new OpenFileDialog();
            openfiledialog.Multiselect = true;
            openfiledialog.Filter = "TIFF|*.tif";
            openfiledialog.FilterIndex = 1;
            openfiledialog.RestoreDirectory = true;

            // An enabled Save button here means unsaved results from an interactive analysis.
            if (btnSave.Enabled)
            {
                result = MessageBox.Show("Do you want to save the results?", "Information", MessageBoxButtons.YesNo, MessageBoxIcon.Information);

                if (result == DialogResult.Yes)
                {
                    // Runs the save handler, with its own dialogs, before the batch selection
                    // opens.
                    btnSave.PerformClick();
                }
                else
                {
                    MessageBox.Show("The results were not saved.", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }

            // Cancelling the file selection returns before anything is processed.
            if (openfiledialog.ShowDialog() != DialogResult.OK)
            {
                return; // Cancel
            }

            filesToModify = openfiledialog.FileNames;

            SaveFileDialog saveFileDialog1 = new SaveFileDialog();
            saveFileDialog1.Filter = "Excel files|*.xls";
            saveFileDialog1.FilterIndex = 1;
            saveFileDialog1.RestoreDirectory = true;
            saveFileDialog1.InitialDirectory = openfiledialog.InitialDirectory;

            string filenameExcel = "";
            // The combined workbook path must be chosen before processing starts. It is also
            // written as the first line of every "_anal.dat" below.
            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                filenameExcel = saveFileDialog1.FileName;
            }
            else {
                MessageBox.Show("No filename or dialog warning!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return; // Cancel the analysis
            }

            progressBar1.Value = 0;
            progressBar1.Refresh();

            this.Text = "GARRILIN Acca - Batch mode (processing) - Please wait";
            this.Refresh();

            foreach (string fileName in filesToModify)
            {
                printToFile("\n *** BATCH MODE FILE: " + fileName + " ***");

                // Controls are locked again for every file, because running the analysis may
                // enable some of them.
                btnShowResults.Enabled = false;
                btnAnalyze.Enabled = false;
                btnBack.Enabled = false;
                btnBatch.Enabled = false;
                btnForward.Enabled = false;
                btnSave.Enabled = false;
                btnBatch.Enabled = false;
                btnQuit.Enabled = false;
                btnSelectData.Enabled = false;
                textBoxSensitivity.Enabled = false;
                txtSmallest.Enabled = false;
                numericUpDown1.Enabled = false;

                redChannelEnabled.Enabled = false;
                greenChannelEnabled.Enabled = false;
                blueChannelEnabled.Enabled = false;

                mainMenu.Enabled = false;

                this.Text = "GARRILIN Acca - Batch mode (file " + count + " of " + filesToModify.Length + ") - Processing, please wait";
                this.Refresh();
                // Each file replaces objBitmap, which the analysis reads through the global set
                // below.
                objBitmap = new System.Drawing.Bitmap(fileName);

                // Only 24-bit RGB and 8-bit indexed TIFFs are accepted. break leaves the whole
                // loop, so the remaining files are not processed and execution goes on to the
                // combined write with the full name list.
                if ((objBitmap.PixelFormat != PixelFormat.Format24bppRgb) && (objBitmap.PixelFormat != PixelFormat.Format8bppIndexed))
                {
                    MessageBox.Show("Invalid pixelformat " + objBitmap.PixelFormat.ToString() + "!" + "\n" + "Only supported TIF formats are " + PixelFormat.Format24bppRgb.ToString() + " and " + PixelFormat.Format8bppIndexed, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                }
                // Both sides must be even. For example, 512x511 is rejected and also ends the
                // loop.
                if ((objBitmap.Height % 2 != 0) || (objBitmap.Width % 2 != 0)) // Must be even
                {
                    MessageBox.Show("Supported size of TIF image must be even!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                }

                xydim = objBitmap.Size;
                // The frame count comes from the first frame dimension the TIFF lists, as for
                // interactive loading.
                dimension = new System.Drawing.Imaging.FrameDimension(objBitmap.FrameDimensionsList[0]);
                frameCount = objBitmap.GetFrameCount(dimension);

                // Set before analysing, because the analysis methods read the bitmap from this
                // global.
                objectBitmapGlobal.objectBitmap = objBitmap; // Set this always because this is needed by some methods
                btnAnalyze.Enabled = true;
                // PerformClick only raises Click on a button that can be selected, so the analyze
                // button is enabled around the call and then locked again.
                btnAnalyze.PerformClick();
                btnAnalyze.Enabled = false;

                // Painted the same way as in the show-results handler, so batch TIFFs match
                // interactive saves.
                bmpResultGlobal.bmpReResult = byteToBitmap(waterShedBoundaryGlobal.waterShedBoundary, grayImageGlobal.grayImage, xydim);
                createImage4Screen(bmpResultGlobal.bmpReResult, globalDataMeasures.arrayDataMeasures);

                /******* save bitmap *******/
                string tmpFileName = lowerCaseFileName(fileName);
                // Outputs sit next to the source under lowercased names. "a.tif" gives
                // "a_anal.tif".
                tmpFileName = tmpFileName.Replace(".tif", "_anal.tif"); // In batch all file are saved
                try
                {
                    FileStream fs = new System.IO.FileStream(tmpFileName, System.IO.FileMode.Create, System.IO.FileAccess.Write);
                    bmpResultGlobal.bmpReResult.Save(fs, System.Drawing.Imaging.ImageFormat.Tiff);
                    fs.Close();
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Cannot save .tif file!\n" + ex, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // Any write failure in batch mode shows the error and exits the application;
                    // there is no skip-and-continue path.
                    Application.Exit();
                    return;
                }

                // Save .dat file
                tmpFileName = lowerCaseFileName(fileName);
                // "a.tif" gives "a_analWS.dat", the same name an interactive save of "a_anal.tif"
                // produces.
                tmpFileName = tmpFileName.Replace(".tif", "_analWS.dat");
                if (writeIntArrayToFile(tmpFileName, waterShedResultGlobal.waterShedResult, xydim) == false)
                {
                    MessageBox.Show("Cannot save .dat file!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Application.Exit();
                    return;
                }

                /******* save to excel ********/
                tmpFileName = lowerCaseFileName(fileName); // All file are saved
                tmpFileName = tmpFileName.Replace(".tif", "_anal.xls");

                // saveExcel is given the same second argument as in the interactive save.
                if (saveExcel(tmpFileName, 1) == false)
                {
                    MessageBox.Show("Excel could not be started!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Application.Exit();
                    return;
                }

                /* write .dat file */
                tmpFileName = lowerCaseFileName(fileName);
                // The "_anal.dat" listing has the combined workbook path first, then every
                // selected file. The same content is written next to each file, and the save
                // handler reads that layout back through fileNames.
                tmpFileName = tmpFileName.Replace(".tif", "_anal.dat");
                try
                {
                    System.IO.StreamWriter writer = System.IO.File.CreateText(tmpFileName);
                    writer.WriteLine(saveFileDialog1.FileName);
                    foreach (string file in filesToModify)
                    {
                        writer.WriteLine(file);
                    }
                    writer.Close();
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Cannot save .dat file!\n" + ex, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Application.Exit();
                    return;
                }
                count++;
            }

            // 85 marks the start of the combined write. Progress is not advanced per file inside
            // the loop.
            progressBar1.Value = 85;
            progressBar1.Refresh();
            this.Text = "GARRILIN Acca - Batch mode - Writing...";

            string[] fnames = new string[filesToModify.Length];
            count = 0;
            foreach (string fileName in filesToModify)
            {
                // The file names are lowercased to match the output names derived above.
                fnames[count] = lowerCaseFileName(fileName);
                // fnames holds all selected names in order, including any not reached if the loop
                // ended early.
                count++;
            }

            // One combined workbook covers every selected file. A failure exits the application.
            if (writeExcelAll(filenameExcel, fnames) == false)
            {
                MessageBox.Show("Could not save Excel file!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Application.Exit();
                return;
            }
            else
            {
                progressBar1.Value = 100;
                progressBar1.Refresh();
                this.Text = "GARRILIN Acca - Batch mode - Ready - Closing...";
                this.Refresh();
            }
            // The flag is reset and the form disposed before exit, because batch mode always ends
            // the application.
            batchMode = false;
            Dispose();

            printEndMethodInfo("Batch mode", methodstart);

            Application.Exit();
        }

        /// <summary>
        /// The header is always written. The per-method call counts from tests are added only when
        /// testing is set.
        /// </summary>
        private void printStatsToFile()
        {
            printToFile("*********** RESULTS FROM CALLS *****************\n");

            if (testing)
            {
                foreach (KeyValuePair<string, int> oneTest in tests)
                {
                    printToFile("\n " + oneTest.Value + " " + oneTest.Key + "\n");
                }
            }

        }

        /// <summary>
        /// Counts calls by method name: the first call adds the key with 1, and each later call
        /// adds one, so three calls with "X" leave tests["X"] at 3.
        /// </summary>
        private void addMethod(string method)
        {
            if (tests.ContainsKey(method))
            {
                tests[method]++;
            }
            else
            {
                tests.Add(method, 1);
            }

        }


        /// <summary>
        /// Offers to save only while Save is enabled, meaning results exist that were not saved
        /// yet. The save runs through the normal handler before the form is disposed and closed.
        /// </summary>
        private void btnQuit_Click(object sender, EventArgs e)
        {
            DialogResult result;
            if (btnSave.Enabled)
            {
                result = MessageBox.Show("Do you want to save the results?", "Information", MessageBoxButtons.YesNo, MessageBoxIcon.Information);

                if (result == DialogResult.Yes)
                {
                    btnSave.PerformClick();
                }
                else
                {
                    MessageBox.Show("The results were not saved.", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            Dispose();
            Close();
        }

        /* Read byte[] from file */
        public int[,] readByteArrayFromFile(string fileName, Size dim)
        {
            // Decodes a boundary map written by writeIntArrayToFile: byte 11 or 41 sets the red
            // array to 100, byte 31 or 41 sets the green array to 150, and any non-zero byte
            // becomes 255 in the result. The red and green arrays must already exist with at least
            // dim's size.
            byte[] inBytes = null;
            int[,] res = new int[dim.Height, dim.Width];

            long count = 0;

            FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            BinaryReader binreader = new BinaryReader(stream);

            System.IO.FileInfo objFSinfo = new System.IO.FileInfo(fileName);
            long numBytes = objFSinfo.Length;

            // The whole file is read into memory. Its length must be at least Width*Height bytes
            // for the loop below.
            inBytes = binreader.ReadBytes((int)numBytes);
            binreader.Close(); // Closes the stream too

            // Convert
            for (int y = 0; y < dim.Height; y++)
            {
                for (int x = 0; x < dim.Width; x++)
                {
                    // Bytes are in row-major order, so pixel (y, x) is at index y*Width + x. With
                    // width 4, pixel (1, 2) is byte 6.
                    res[y, x] = inBytes[count];

                    if ((res[y, x] == 11) || (res[y, x] == 41))
                    {
                        waterShedResultGlobal.waterShedResultRed[y, x] = 100; // Red is active boundary (= can be separated further with toolbar separation slider)
                    }
                    else
                    {
                        waterShedResultGlobal.waterShedResultRed[y, x] = 0; // Red is active boundary (= cannot be separated further with toolbar separation slider)
                    }

                    if ((res[y, x] == 31) || (res[y, x] == 41))
                    {
                        waterShedResultGlobal.waterShedResultGreen[y, x] = 150; // Green is upgraded boundary (= can separate cell when toolbar separation slider moved)
                    }
                    else
                    {
                        waterShedResultGlobal.waterShedResultGreen[y, x] = 0; // Green is upgraded boundary (= cannot separate cell when toolbar separation slider moved)
                    }

                    // After the colour flags are taken out, only "boundary or not" is kept, as
                    // 255.
                    if (res[y, x] > 0) // Boundary saves space this way
                    {
                        res[y, x] = 255;
                    }
                    count++;
                }
            }
            return res;
        }

        /// <summary>
        /// Packs one byte per pixel: 0 for a zero pixel, otherwise 1, plus 10 if red is set and 30
        /// if green is set, giving 1, 11, 31 or 41, the codes readByteArrayFromFile decodes. The
        /// array and both colour arrays must cover dim. Returns true when the file was written and
        /// false when writing threw.
        /// </summary>
        public bool writeIntArrayToFile(string _FileName, int[,] intArray, Size dim)
        {
            // One byte per pixel, so 512x512 gives 262144 bytes.
            byte[] outBytes = new byte[dim.Width * dim.Height];
            long count = 0;
            int tmp = 0;

            for (int y = 0; y < dim.Height; y++)
            {
                for (int x = 0; x < dim.Width; x++)
                {
                    if (intArray[y, x] > 0)
                    {
                        tmp = 1;
                        // A pixel with both flags gets 1+10+30 = 41, the code the reader treats as
                        // red and green together.
                        if (waterShedResultGlobal.waterShedResultRed[y, x] > 0)
                        {
                            tmp = tmp + 10;
                        }
                        if (waterShedResultGlobal.waterShedResultGreen[y, x] > 0)
                        {
                            tmp = tmp + 30;
                        }

                        outBytes[count] = (byte)tmp;
                    }
                    else
                    {
                        outBytes[count] = 0; //Outside
                    }
                    count++;
                }
            }

            // Encoding finishes before the file is opened, so a write failure is the only case
            // that returns false.
            try
            {
                FileStream stream = new FileStream(_FileName, FileMode.Create, FileAccess.Write);
                stream.Write(outBytes, 0, outBytes.Length);
                stream.Close();
                return true; // OK
            }
            catch (Exception ex)
            {
                // The error is only written to the console. Callers learn of it from the false
                // return.
                Console.WriteLine("Exception caught in process: {0}", ex.ToString()); // Something went wrong!
            }

            return false; // The operation failed to execute
        }

        public static byte[] BitmapDataFromBitmap(Bitmap objBitmap)
        {

            // GetBuffer returns the stream's internal array, which can be longer than the BMP data
            // written. imageToByte below uses ToArray for an exact-length copy.
            MemoryStream objStream = new MemoryStream();
            objBitmap.Save(objStream, ImageFormat.Bmp);
            return objStream.GetBuffer();
        }

        public byte[] imageToByte(System.Drawing.Image imageIn)
        {
            // BMP-encodes the image and returns exactly the written bytes.
            MemoryStream ms = new MemoryStream();
            imageIn.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
            return ms.ToArray();
        }

        public Image bytesToImage(byte[] bytesIn)
        {
            // The stream stays open, as GDI+ needs its source stream for as long as the returned
            // image is used.
            MemoryStream ms = new MemoryStream(bytesIn);
            Image returnImage = Image.FromStream(ms);
            return returnImage;
        }

        // Result files take the stack's file name lowercased; the folder keeps its case.
        private string lowerCaseFileName(string path)
        {
            // Only the file-name part is lowercased. "C:\Data\Stack.TIF" becomes
            // "C:\Data\stack.tif", which lets the ".tif" replacements match upper-case extensions.
            return Path.Combine(Path.GetDirectoryName(path), Path.GetFileName(path).ToLower());
        }

    }
}
