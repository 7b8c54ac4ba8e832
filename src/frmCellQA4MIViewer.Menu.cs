/*
 * Handles the viewer form's menu commands, working only through the form's own controls and the
 * shared static result holders. Command items forward to the matching button with PerformClick,
 * and only when that button is enabled, so each button's Enabled state is the single gate for its
 * action. Display items open a second instance of this same form as a read-only window showing one
 * stored intermediate image, with its current parameters copied in and locked. Option items change
 * no analysis state themselves; once results exist they re-enable Analyze so the user can rerun
 * with the new setting.
 */
namespace CellQA4MI {
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using Excel = Microsoft.Office.Interop.Excel;

    public partial class frmCellQA4MIViewer : System.Windows.Forms.Form {
        /// <summary>
        /// Static, so it is shared by every instance of the form, including the read-only viewer
        /// windows, and the phase-contrast note appears at most once per run of the program.
        /// </summary>
        private static bool phaseContrastInfo = true;

        /// <summary>
        /// Saving is left to btnSave's own handler; a disabled Save button is taken to mean there
        /// is no result yet, so the user gets a message instead.
        /// </summary>
        private void saveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!btnSave.Enabled)
            {
                MessageBox.Show("There is nothing to save!", "Information");
                return;
            }
            btnSave.PerformClick();
        }

        /// <summary>
        /// A disabled Batch button is read as the form being busy with other work, so the menu
        /// refuses rather than starting a second run.
        /// </summary>
        private void batchToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!btnBatch.Enabled)
            {
                MessageBox.Show("Busy!", "Information");
                return;
            }
            btnBatch.PerformClick();
        }

        /// <summary>
        /// Quitting is refused while Quit is disabled, so closing cannot happen in the middle of
        /// work that disabled it.
        /// </summary>
        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!btnQuit.Enabled)
            {
                MessageBox.Show("Busy!", "Information");
                return;
            }
            btnQuit.PerformClick();
        }

        /// <summary>
        /// Results are shown only through btnShowResults, whose Enabled state also marks that an
        /// analysis has finished.
        /// </summary>
        private void displayResultToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!btnShowResults.Enabled)
            {
                MessageBox.Show("There are no results available!", "Information");
                return;
            }
            btnShowResults.PerformClick();
        }

        private void abouToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The version field is formatted with ToString into the dialog text.
            MessageBox.Show("GARRILIN Automated Cancer Cell Analysis (Acca) Software\n \n Version " + version.ToString() + "\n Copyright (c) 2010 GARRILIN\n All rights reserved\n", "About GARRILIN Acca");
        }

        /// <summary>
        /// Opens a new, non-modal instance of this form to display the segmentation result. Both
        /// the result array and an enabled btnShowResults are needed, so stale arrays are not shown
        /// before a finished analysis. The copy gets the current parameters from the global holders
        /// with every input disabled, and its main menu is switched off so it cannot start
        /// analysis, save, or open further windows.
        /// </summary>
        private void thresholdToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (waterShedResultGlobal.waterShedResult != null && btnShowResults.Enabled)
            {
                // xydim gives byteToBitmap the image size used for the conversion.
                Bitmap imageBit = byteToBitmap(waterShedResultGlobal.waterShedResult, xydim);
                frmCellQA4MIViewer viewer = new frmCellQA4MIViewer();
                viewer.btnSelectData.Enabled = false;
                viewer.btnShowResults.Enabled = false;
                viewer.btnAnalyze.Enabled = false;
                viewer.textBoxSensitivity.Text = sensitivityGlobal.sensitivity.ToString();
                viewer.txtSmallest.Text = smallestGlobal.smallest.ToString();
                // NumericUpDown.Value throws ArgumentOutOfRangeException if the threshold lies
                // outside the control's Minimum to Maximum range.
                viewer.numericUpDown1.Value = thresholdGlobal.threshold;
                viewer.redChannelEnabled.Checked = enabledChannels.Red;
                viewer.greenChannelEnabled.Checked = enabledChannels.Green;
                viewer.blueChannelEnabled.Checked = enabledChannels.Blue;
                viewer.textBoxSensitivity.Enabled = false;
                viewer.txtSmallest.Enabled = false;
                viewer.numericUpDown1.Enabled = false;
                viewer.redChannelEnabled.Enabled = false;
                viewer.greenChannelEnabled.Enabled = false;
                viewer.blueChannelEnabled.Enabled = false;
                // The title names whatever file the open dialog last returned, which is the data
                // the stored result came from.
                viewer.Text = "GARRILIN Acca - Segmentation result of " + ofdOpenData.FileName;
                viewer.btnQuit.Text = "Close Window";
                // The text "Analyzed" also blocks the zoom command in the copy, since zoom
                // requires the text "Analyze Data".
                viewer.btnAnalyze.Text = "Analyzed";
                viewer.btnBack.Enabled = false;
                viewer.btnBatch.Enabled = false;
                viewer.btnForward.Enabled = false;
                viewer.btnShowResults.Enabled = false;
                viewer.progressBar1.Enabled = false;
                viewer.btnSave.Enabled = false;
                viewer.picShowData.Image = imageBit;
                viewer.mainMenu.Enabled = false;
                // Update paints the picture box at once, before Show makes the window visible;
                // Show is modeless, so several result windows can be open beside the main form.
                viewer.picShowData.Update();
                viewer.Show();
                viewer.Refresh();
            } else {
                MessageBox.Show("No results available!", "Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            
        }

        /// <summary>
        /// Same read-only viewer as the segmentation display, but for the core result array, with
        /// its own window title.
        /// </summary>
        private void coreToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (waterShedResultGlobal.waterShedResultCore != null && btnShowResults.Enabled)
            {
                // Uses byteToBitmap with xydim, as for the full segmentation result.
                Bitmap imageBit = byteToBitmap(waterShedResultGlobal.waterShedResultCore, xydim);
                frmCellQA4MIViewer viewer = new frmCellQA4MIViewer();
                viewer.btnSelectData.Enabled = false;
                viewer.btnShowResults.Enabled = false;
                viewer.btnAnalyze.Enabled = false;
                viewer.textBoxSensitivity.Text = sensitivityGlobal.sensitivity.ToString();
                viewer.txtSmallest.Text = smallestGlobal.smallest.ToString();
                viewer.numericUpDown1.Value = thresholdGlobal.threshold;
                viewer.redChannelEnabled.Checked = enabledChannels.Red;
                viewer.greenChannelEnabled.Checked = enabledChannels.Green;
                viewer.blueChannelEnabled.Checked = enabledChannels.Blue;
                viewer.textBoxSensitivity.Enabled = false;
                viewer.txtSmallest.Enabled = false;
                viewer.numericUpDown1.Enabled = false;
                viewer.redChannelEnabled.Enabled = false;
                viewer.greenChannelEnabled.Enabled = false;
                viewer.blueChannelEnabled.Enabled = false;
                viewer.Text = "GARRILIN Acca - Segmentation core result of " + ofdOpenData.FileName;
                viewer.btnQuit.Text = "Close Window";
                viewer.btnAnalyze.Text = "Analyzed";
                viewer.btnBack.Enabled = false;
                viewer.btnBatch.Enabled = false;
                viewer.btnForward.Enabled = false;
                viewer.btnShowResults.Enabled = false;
                viewer.progressBar1.Enabled = false;
                viewer.btnSave.Enabled = false;
                viewer.picShowData.Image = imageBit;
                viewer.mainMenu.Enabled = false;
                viewer.picShowData.Update();
                viewer.Show();
                viewer.Refresh();
            } else {
                MessageBox.Show("No results available!", "Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Shows the phase-contrast conversion image; it is stored in the gray-image holder and
        /// goes through byteToBitmapGray rather than byteToBitmap.
        /// </summary>
        private void displayPhaseContrastConversionToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (grayImageGlobal.phaseContrastGrayImage != null && btnShowResults.Enabled)
            {
                Bitmap imageBit = byteToBitmapGray(grayImageGlobal.phaseContrastGrayImage, xydim);
                frmCellQA4MIViewer viewer = new frmCellQA4MIViewer();
                viewer.btnSelectData.Enabled = false;
                viewer.btnShowResults.Enabled = false;
                viewer.btnAnalyze.Enabled = false;
                viewer.textBoxSensitivity.Text = sensitivityGlobal.sensitivity.ToString();
                viewer.txtSmallest.Text = smallestGlobal.smallest.ToString();
                viewer.numericUpDown1.Value = thresholdGlobal.threshold;
                viewer.redChannelEnabled.Checked = enabledChannels.Red;
                viewer.greenChannelEnabled.Checked = enabledChannels.Green;
                viewer.blueChannelEnabled.Checked = enabledChannels.Blue;
                viewer.textBoxSensitivity.Enabled = false;
                viewer.txtSmallest.Enabled = false;
                viewer.numericUpDown1.Enabled = false;
                viewer.redChannelEnabled.Enabled = false;
                viewer.greenChannelEnabled.Enabled = false;
                viewer.blueChannelEnabled.Enabled = false;
                viewer.Text = "GARRILIN Acca - Phase-contrast conversion of " + ofdOpenData.FileName;
                viewer.btnQuit.Text = "Close Window";
                viewer.btnAnalyze.Text = "Analyzed";
                viewer.btnBack.Enabled = false;
                viewer.btnBatch.Enabled = false;
                viewer.btnForward.Enabled = false;
                viewer.btnShowResults.Enabled = false;
                viewer.progressBar1.Enabled = false;
                viewer.btnSave.Enabled = false;
                viewer.picShowData.Image = imageBit;
                viewer.mainMenu.Enabled = false;
                viewer.picShowData.Update();
                viewer.Show();
                viewer.Refresh();
            }
            else
            {
                MessageBox.Show("No results available!", "Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Shows the background-compensation image from the gray-image holder, again through
        /// byteToBitmapGray, in a locked copy of the form.
        /// </summary>
        private void displayBackgroundCompensationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (grayImageGlobal.backgroundConversion != null && btnShowResults.Enabled)
            {
                Bitmap imageBit = byteToBitmapGray(grayImageGlobal.backgroundConversion, xydim);
                frmCellQA4MIViewer viewer = new frmCellQA4MIViewer();
                viewer.btnSelectData.Enabled = false;
                viewer.btnShowResults.Enabled = false;
                viewer.btnAnalyze.Enabled = false;
                viewer.textBoxSensitivity.Text = sensitivityGlobal.sensitivity.ToString();
                viewer.txtSmallest.Text = smallestGlobal.smallest.ToString();
                viewer.numericUpDown1.Value = thresholdGlobal.threshold;
                viewer.redChannelEnabled.Checked = enabledChannels.Red;
                viewer.greenChannelEnabled.Checked = enabledChannels.Green;
                viewer.blueChannelEnabled.Checked = enabledChannels.Blue;
                viewer.textBoxSensitivity.Enabled = false;
                viewer.txtSmallest.Enabled = false;
                viewer.numericUpDown1.Enabled = false;
                viewer.redChannelEnabled.Enabled = false;
                viewer.greenChannelEnabled.Enabled = false;
                viewer.blueChannelEnabled.Enabled = false;
                viewer.Text = "GARRILIN Acca - Background compensation of " + ofdOpenData.FileName;
                viewer.btnQuit.Text = "Close Window";
                viewer.btnAnalyze.Text = "Analyzed";
                viewer.btnBack.Enabled = false;
                viewer.btnBatch.Enabled = false;
                viewer.btnForward.Enabled = false;
                viewer.btnShowResults.Enabled = false;
                viewer.progressBar1.Enabled = false;
                viewer.btnSave.Enabled = false;
                viewer.picShowData.Image = imageBit;
                viewer.mainMenu.Enabled = false;
                viewer.picShowData.Update();
                viewer.Show();
                viewer.Refresh();
            }
            else
            {
                MessageBox.Show("No results available!", "Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Low, medium and high act as one exclusive choice: this item is checked and the other two
        /// get the negation of its check, which is false. After a finished analysis Analyze is
        /// re-enabled so the new level can be applied; before any analysis its state is left as it
        /// is. Refresh repaints so the check marks and button show the change at once.
        /// </summary>
        private void lowToolStripMenuItem_Click(object sender, EventArgs e)
        {
            lowToolStripMenuItem.Checked = true;
            mediumToolStripMenuItem.Checked = !lowToolStripMenuItem.Checked;
            highToolStripMenuItem.Checked = !lowToolStripMenuItem.Checked;
            if (btnShowResults.Enabled)
            {
                btnAnalyze.Enabled = true;
            } 
            this.Refresh();
        }

        /// <summary>
        /// Same exclusive choice as low, with medium as the checked item.
        /// </summary>
        private void mediumToolStripMenuItem_Click(object sender, EventArgs e)
        {
            mediumToolStripMenuItem.Checked = true;
            lowToolStripMenuItem.Checked = !mediumToolStripMenuItem.Checked;
            highToolStripMenuItem.Checked = !mediumToolStripMenuItem.Checked;
            if (btnShowResults.Enabled)
            {
                btnAnalyze.Enabled = true;
            } 
            this.Refresh();

        }

        /// <summary>
        /// Same exclusive choice as low, with high as the checked item.
        /// </summary>
        private void highToolStripMenuItem_Click(object sender, EventArgs e)
        {
            highToolStripMenuItem.Checked = true;
            lowToolStripMenuItem.Checked = !highToolStripMenuItem.Checked;
            mediumToolStripMenuItem.Checked = !highToolStripMenuItem.Checked;
            if (btnShowResults.Enabled)
            {
                btnAnalyze.Enabled = true;
            } 
            this.Refresh();
        }

        /// <summary>
        /// Changes no check state here; it only lets the user rerun the analysis once results
        /// exist.
        /// </summary>
        private void medianToolStripMenuItem_Click(object sender, EventArgs e)
        {

            if (btnShowResults.Enabled)
            {
                btnAnalyze.Enabled = true;
            } 

        }

        /// <summary>
        /// Besides re-enabling Analyze after a finished analysis, shows a one-time note on where
        /// phase-contrast data must be placed among the channels.
        /// </summary>
        private void phaseContrastConversionToolStripMenuItem_Click(object sender, EventArgs e)
        {

            if (btnShowResults.Enabled)
            {
                btnAnalyze.Enabled = true;
            } 
            
            if (phaseContrastInfo)
            {
                MessageBox.Show("For your information:\nPhase-contrast images need to be placed in the channel B.\nIf you wish to process solely phase-contrast data, please check only the channel B option from the parameter menu with this option.\nNote that some of the measures are not representative for phase-contrast images.\nYou can use confocal data in the channels R and G.\n", "Information",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                // Cleared after the first showing, so later clicks, in this or any other instance,
                // skip the note.
                phaseContrastInfo = false;
            }
        }

        /// <summary>
        /// Only re-enables Analyze, and only once results exist.
        /// </summary>
        private void meanToolStripMenuItem_Click(object sender, EventArgs e)
        {

            if (btnShowResults.Enabled)
            {
                btnAnalyze.Enabled = true;
            } 
        }

        /// <summary>
        /// Same rule as the other option items: Analyze is re-enabled only after a finished
        /// analysis.
        /// </summary>
        private void onlySegmentationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (btnShowResults.Enabled)
            {
                btnAnalyze.Enabled = true;
            } 
        }

        /// <summary>
        /// Only re-enables Analyze, and only when btnShowResults shows that results exist.
        /// </summary>
        private void backgroundCompensationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (btnShowResults.Enabled)
            {
                btnAnalyze.Enabled = true;
            } 
        }

        /// <summary>
        /// Same rule: after a finished analysis, Analyze is enabled again so the option can take
        /// effect on a rerun.
        /// </summary>
        private void edgeEnhancementToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (btnShowResults.Enabled)
            {
                btnAnalyze.Enabled = true;
            } 
        }

        private void zoomToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }
        
        /// <summary>
        /// Opens the zoom window only when an image is shown and Analyze still reads "Analyze
        /// Data"; the read-only copies set it to "Analyzed", so they never qualify. ZoomForm is
        /// created with no arguments, so nothing is passed to it from here.
        /// </summary>
        private void zoomToolStripMenuItem_Click_1(object sender, EventArgs e)
        {
            if (picShowData.Image != null && btnAnalyze.Text.Equals("Analyze Data"))
            {
                ZoomForm zoomForm = new ZoomForm();
                zoomForm.Show();
                zoomForm.Refresh();  
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            // The components container is released only on an explicit Dispose call, not during
            // finalization.
            if (disposing && (components != null)) {
                components.Dispose();
            }
            // The base Form is disposed last, after the components container.
            base.Dispose(disposing);
        }

    }
}
