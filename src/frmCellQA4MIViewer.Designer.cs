namespace CellQA4MI
{
    partial class frmCellQA4MIViewer
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.mainMenu = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.analyzeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.batchToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.displayResultToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.thresholdToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.coreToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.displayPhaseContrastConversionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.displayBackgroundCompensationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.zoomToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.preprocessingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.medianToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.meanToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.edgeEnhancementToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.backgroundCompensationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.phaseContrastConversionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.segmentationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.onlySegmentationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.levelToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.lowToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mediumToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.highToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.abouToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.picShowData = new System.Windows.Forms.PictureBox();
            this.btnSelectData = new System.Windows.Forms.Button();
            this.btnAnalyze = new System.Windows.Forms.Button();
            this.btnShowResults = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnBatch = new System.Windows.Forms.Button();
            this.btnBack = new System.Windows.Forms.Button();
            this.btnForward = new System.Windows.Forms.Button();
            this.btnQuit = new System.Windows.Forms.Button();
            this.lblThreshold = new System.Windows.Forms.Label();
            this.numericUpDown1 = new System.Windows.Forms.NumericUpDown();
            this.lblSensitivity = new System.Windows.Forms.Label();
            this.textBoxSensitivity = new System.Windows.Forms.TextBox();
            this.lblSmallest = new System.Windows.Forms.Label();
            this.txtSmallest = new System.Windows.Forms.TextBox();
            this.redChannelEnabled = new System.Windows.Forms.CheckBox();
            this.greenChannelEnabled = new System.Windows.Forms.CheckBox();
            this.blueChannelEnabled = new System.Windows.Forms.CheckBox();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.lblX = new System.Windows.Forms.Label();
            this.lblY = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.ofdOpenData = new System.Windows.Forms.OpenFileDialog();
            this.mainMenu.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picShowData)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).BeginInit();
            this.SuspendLayout();
            //
            // mainMenu
            //
            this.mainMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.viewToolStripMenuItem,
            this.preprocessingToolStripMenuItem,
            this.segmentationToolStripMenuItem,
            this.levelToolStripMenuItem,
            this.helpToolStripMenuItem});
            this.mainMenu.Location = new System.Drawing.Point(0, 0);
            this.mainMenu.Name = "mainMenu";
            this.mainMenu.Size = new System.Drawing.Size(760, 24);
            this.mainMenu.TabIndex = 0;
            //
            // fileToolStripMenuItem
            //
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.openToolStripMenuItem,
            this.analyzeToolStripMenuItem,
            this.saveToolStripMenuItem,
            this.batchToolStripMenuItem,
            this.exitToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Text = "&File";
            this.openToolStripMenuItem.Name = "openToolStripMenuItem";
            this.openToolStripMenuItem.Text = "&Open...";
            this.openToolStripMenuItem.Click += new System.EventHandler(this.openToolStripMenuItem_Click);
            this.analyzeToolStripMenuItem.Name = "analyzeToolStripMenuItem";
            this.analyzeToolStripMenuItem.Text = "&Analyze";
            this.analyzeToolStripMenuItem.Click += new System.EventHandler(this.analyzeToolStripMenuItem_Click);
            this.saveToolStripMenuItem.Name = "saveToolStripMenuItem";
            this.saveToolStripMenuItem.Text = "&Save...";
            this.saveToolStripMenuItem.Click += new System.EventHandler(this.saveToolStripMenuItem_Click);
            this.batchToolStripMenuItem.Name = "batchToolStripMenuItem";
            this.batchToolStripMenuItem.Text = "&Batch...";
            this.batchToolStripMenuItem.Click += new System.EventHandler(this.batchToolStripMenuItem_Click);
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Text = "E&xit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            //
            // viewToolStripMenuItem
            //
            this.viewToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.displayResultToolStripMenuItem,
            this.thresholdToolStripMenuItem,
            this.coreToolStripMenuItem,
            this.displayPhaseContrastConversionToolStripMenuItem,
            this.displayBackgroundCompensationToolStripMenuItem,
            this.zoomToolStripMenuItem});
            this.viewToolStripMenuItem.Name = "viewToolStripMenuItem";
            this.viewToolStripMenuItem.Text = "&View";
            this.displayResultToolStripMenuItem.Name = "displayResultToolStripMenuItem";
            this.displayResultToolStripMenuItem.Text = "Result";
            this.displayResultToolStripMenuItem.Click += new System.EventHandler(this.displayResultToolStripMenuItem_Click);
            this.thresholdToolStripMenuItem.Name = "thresholdToolStripMenuItem";
            this.thresholdToolStripMenuItem.Text = "Segmentation Result";
            this.thresholdToolStripMenuItem.Click += new System.EventHandler(this.thresholdToolStripMenuItem_Click);
            this.coreToolStripMenuItem.Name = "coreToolStripMenuItem";
            this.coreToolStripMenuItem.Text = "Core";
            this.coreToolStripMenuItem.Click += new System.EventHandler(this.coreToolStripMenuItem_Click);
            this.displayPhaseContrastConversionToolStripMenuItem.Name = "displayPhaseContrastConversionToolStripMenuItem";
            this.displayPhaseContrastConversionToolStripMenuItem.Text = "Phase-Contrast Conversion";
            this.displayPhaseContrastConversionToolStripMenuItem.Click += new System.EventHandler(this.displayPhaseContrastConversionToolStripMenuItem_Click);
            this.displayBackgroundCompensationToolStripMenuItem.Name = "displayBackgroundCompensationToolStripMenuItem";
            this.displayBackgroundCompensationToolStripMenuItem.Text = "Background Compensation";
            this.displayBackgroundCompensationToolStripMenuItem.Click += new System.EventHandler(this.displayBackgroundCompensationToolStripMenuItem_Click);
            this.zoomToolStripMenuItem.Name = "zoomToolStripMenuItem";
            this.zoomToolStripMenuItem.Text = "Zoom";
            this.zoomToolStripMenuItem.Click += new System.EventHandler(this.zoomToolStripMenuItem_Click_1);
            //
            // preprocessingToolStripMenuItem
            //
            this.preprocessingToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.medianToolStripMenuItem,
            this.meanToolStripMenuItem,
            this.edgeEnhancementToolStripMenuItem,
            this.backgroundCompensationToolStripMenuItem,
            this.phaseContrastConversionToolStripMenuItem});
            this.preprocessingToolStripMenuItem.Name = "preprocessingToolStripMenuItem";
            this.preprocessingToolStripMenuItem.Text = "&Preprocessing";
            this.medianToolStripMenuItem.CheckOnClick = true;
            this.medianToolStripMenuItem.Name = "medianToolStripMenuItem";
            this.medianToolStripMenuItem.Text = "Median Filtering";
            this.medianToolStripMenuItem.Click += new System.EventHandler(this.medianToolStripMenuItem_Click);
            this.meanToolStripMenuItem.CheckOnClick = true;
            this.meanToolStripMenuItem.Name = "meanToolStripMenuItem";
            this.meanToolStripMenuItem.Text = "Gaussian Filtering";
            this.meanToolStripMenuItem.Click += new System.EventHandler(this.meanToolStripMenuItem_Click);
            this.edgeEnhancementToolStripMenuItem.CheckOnClick = true;
            this.edgeEnhancementToolStripMenuItem.Name = "edgeEnhancementToolStripMenuItem";
            this.edgeEnhancementToolStripMenuItem.Text = "Edge Enhancement";
            this.edgeEnhancementToolStripMenuItem.Click += new System.EventHandler(this.edgeEnhancementToolStripMenuItem_Click);
            this.backgroundCompensationToolStripMenuItem.CheckOnClick = true;
            this.backgroundCompensationToolStripMenuItem.Name = "backgroundCompensationToolStripMenuItem";
            this.backgroundCompensationToolStripMenuItem.Text = "Background Compensation";
            this.backgroundCompensationToolStripMenuItem.Click += new System.EventHandler(this.backgroundCompensationToolStripMenuItem_Click);
            this.phaseContrastConversionToolStripMenuItem.CheckOnClick = true;
            this.phaseContrastConversionToolStripMenuItem.Name = "phaseContrastConversionToolStripMenuItem";
            this.phaseContrastConversionToolStripMenuItem.Text = "Phase-Contrast Conversion";
            this.phaseContrastConversionToolStripMenuItem.Click += new System.EventHandler(this.phaseContrastConversionToolStripMenuItem_Click);
            //
            // segmentationToolStripMenuItem
            //
            this.segmentationToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.onlySegmentationToolStripMenuItem});
            this.segmentationToolStripMenuItem.Name = "segmentationToolStripMenuItem";
            this.segmentationToolStripMenuItem.Text = "&Segmentation";
            this.onlySegmentationToolStripMenuItem.CheckOnClick = true;
            this.onlySegmentationToolStripMenuItem.Name = "onlySegmentationToolStripMenuItem";
            this.onlySegmentationToolStripMenuItem.Text = "Only Segmentation";
            this.onlySegmentationToolStripMenuItem.Click += new System.EventHandler(this.onlySegmentationToolStripMenuItem_Click);
            //
            // levelToolStripMenuItem
            //
            this.levelToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.lowToolStripMenuItem,
            this.mediumToolStripMenuItem,
            this.highToolStripMenuItem});
            this.levelToolStripMenuItem.Name = "levelToolStripMenuItem";
            this.levelToolStripMenuItem.Text = "&Level";
            this.lowToolStripMenuItem.Checked = true;
            this.lowToolStripMenuItem.Name = "lowToolStripMenuItem";
            this.lowToolStripMenuItem.Text = "LOW";
            this.lowToolStripMenuItem.Click += new System.EventHandler(this.lowToolStripMenuItem_Click);
            this.mediumToolStripMenuItem.Name = "mediumToolStripMenuItem";
            this.mediumToolStripMenuItem.Text = "MEDIUM";
            this.mediumToolStripMenuItem.Click += new System.EventHandler(this.mediumToolStripMenuItem_Click);
            this.highToolStripMenuItem.Name = "highToolStripMenuItem";
            this.highToolStripMenuItem.Text = "HIGH";
            this.highToolStripMenuItem.Click += new System.EventHandler(this.highToolStripMenuItem_Click);
            //
            // helpToolStripMenuItem
            //
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.abouToolStripMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Text = "&Help";
            this.abouToolStripMenuItem.Name = "abouToolStripMenuItem";
            this.abouToolStripMenuItem.Text = "&About";
            this.abouToolStripMenuItem.Click += new System.EventHandler(this.abouToolStripMenuItem_Click);
            //
            // picShowData
            //
            this.picShowData.Location = new System.Drawing.Point(12, 30);
            this.picShowData.Name = "picShowData";
            this.picShowData.Size = new System.Drawing.Size(512, 512);
            this.picShowData.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Normal;
            this.picShowData.TabIndex = 1;
            this.picShowData.TabStop = false;
            this.picShowData.MouseClick += new System.Windows.Forms.MouseEventHandler(this.picShowData_MouseClick);
            this.picShowData.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.picShowData_MouseDoubleClick);
            this.picShowData.MouseDown += new System.Windows.Forms.MouseEventHandler(this.picShowData_MouseDown);
            this.picShowData.MouseMove += new System.Windows.Forms.MouseEventHandler(this.picShowData_MouseMove);
            this.picShowData.MouseUp += new System.Windows.Forms.MouseEventHandler(this.picShowData_MouseUp);
            //
            // buttons
            //
            this.btnSelectData.Location = new System.Drawing.Point(540, 30);
            this.btnSelectData.Name = "btnSelectData";
            this.btnSelectData.Size = new System.Drawing.Size(200, 28);
            this.btnSelectData.TabIndex = 2;
            this.btnSelectData.Text = "Select Data";
            this.btnSelectData.Click += new System.EventHandler(this.btnSelectData_Click);
            this.btnAnalyze.Location = new System.Drawing.Point(540, 64);
            this.btnAnalyze.Name = "btnAnalyze";
            this.btnAnalyze.Size = new System.Drawing.Size(200, 28);
            this.btnAnalyze.TabIndex = 3;
            this.btnAnalyze.Text = "Analyze Data";
            this.btnAnalyze.Click += new System.EventHandler(this.btnAnalyze_Click);
            this.btnShowResults.Location = new System.Drawing.Point(540, 98);
            this.btnShowResults.Name = "btnShowResults";
            this.btnShowResults.Size = new System.Drawing.Size(200, 28);
            this.btnShowResults.TabIndex = 4;
            this.btnShowResults.Text = "Show Results";
            this.btnShowResults.Click += new System.EventHandler(this.btnShowResults_Click);
            this.btnSave.Location = new System.Drawing.Point(540, 132);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(200, 28);
            this.btnSave.TabIndex = 5;
            this.btnSave.Text = "Save";
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            this.btnBatch.Location = new System.Drawing.Point(540, 166);
            this.btnBatch.Name = "btnBatch";
            this.btnBatch.Size = new System.Drawing.Size(200, 28);
            this.btnBatch.TabIndex = 6;
            this.btnBatch.Text = "Batch";
            this.btnBatch.Click += new System.EventHandler(this.btnBatch_Click);
            this.btnBack.Location = new System.Drawing.Point(540, 200);
            this.btnBack.Name = "btnBack";
            this.btnBack.Size = new System.Drawing.Size(97, 28);
            this.btnBack.TabIndex = 7;
            this.btnBack.Text = "<";
            this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
            this.btnForward.Location = new System.Drawing.Point(643, 200);
            this.btnForward.Name = "btnForward";
            this.btnForward.Size = new System.Drawing.Size(97, 28);
            this.btnForward.TabIndex = 8;
            this.btnForward.Text = ">";
            this.btnForward.Click += new System.EventHandler(this.btnForward_Click);
            this.btnQuit.Location = new System.Drawing.Point(540, 514);
            this.btnQuit.Name = "btnQuit";
            this.btnQuit.Size = new System.Drawing.Size(200, 28);
            this.btnQuit.TabIndex = 16;
            this.btnQuit.Text = "Quit";
            this.btnQuit.Click += new System.EventHandler(this.btnQuit_Click);
            //
            // settings
            //
            this.lblThreshold.Location = new System.Drawing.Point(540, 246);
            this.lblThreshold.Name = "lblThreshold";
            this.lblThreshold.Size = new System.Drawing.Size(110, 20);
            this.lblThreshold.Text = "Threshold level";
            this.numericUpDown1.Location = new System.Drawing.Point(660, 244);
            this.numericUpDown1.Maximum = new decimal(new int[] { 5, 0, 0, 0 });
            this.numericUpDown1.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericUpDown1.Name = "numericUpDown1";
            this.numericUpDown1.Size = new System.Drawing.Size(80, 20);
            this.numericUpDown1.TabIndex = 9;
            this.numericUpDown1.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericUpDown1.ValueChanged += new System.EventHandler(this.numericUpDown1_ValueChanged);
            this.lblSensitivity.Location = new System.Drawing.Point(540, 276);
            this.lblSensitivity.Name = "lblSensitivity";
            this.lblSensitivity.Size = new System.Drawing.Size(110, 20);
            this.lblSensitivity.Text = "Sensitivity (2-50)";
            this.textBoxSensitivity.Location = new System.Drawing.Point(660, 274);
            this.textBoxSensitivity.Name = "textBoxSensitivity";
            this.textBoxSensitivity.Size = new System.Drawing.Size(80, 20);
            this.textBoxSensitivity.TabIndex = 10;
            this.textBoxSensitivity.Text = "6";
            this.textBoxSensitivity.TextChanged += new System.EventHandler(this.textBoxSensitivity_TextChanged);
            this.lblSmallest.Location = new System.Drawing.Point(540, 306);
            this.lblSmallest.Name = "lblSmallest";
            this.lblSmallest.Size = new System.Drawing.Size(110, 20);
            this.lblSmallest.Text = "Smallest (2-9999)";
            this.txtSmallest.Location = new System.Drawing.Point(660, 304);
            this.txtSmallest.Name = "txtSmallest";
            this.txtSmallest.Size = new System.Drawing.Size(80, 20);
            this.txtSmallest.TabIndex = 11;
            this.txtSmallest.Text = "50";
            this.txtSmallest.TextChanged += new System.EventHandler(this.txtSmallest_TextChanged);
            this.redChannelEnabled.Checked = true;
            this.redChannelEnabled.Location = new System.Drawing.Point(540, 336);
            this.redChannelEnabled.Name = "redChannelEnabled";
            this.redChannelEnabled.Size = new System.Drawing.Size(60, 20);
            this.redChannelEnabled.TabIndex = 12;
            this.redChannelEnabled.Text = "R";
            this.redChannelEnabled.CheckedChanged += new System.EventHandler(this.redChannelEnabled_CheckedChanged);
            this.greenChannelEnabled.Checked = true;
            this.greenChannelEnabled.Location = new System.Drawing.Point(610, 336);
            this.greenChannelEnabled.Name = "greenChannelEnabled";
            this.greenChannelEnabled.Size = new System.Drawing.Size(60, 20);
            this.greenChannelEnabled.TabIndex = 13;
            this.greenChannelEnabled.Text = "G";
            this.greenChannelEnabled.CheckedChanged += new System.EventHandler(this.greenChannelEnabled_CheckedChanged);
            this.blueChannelEnabled.Checked = true;
            this.blueChannelEnabled.Location = new System.Drawing.Point(680, 336);
            this.blueChannelEnabled.Name = "blueChannelEnabled";
            this.blueChannelEnabled.Size = new System.Drawing.Size(60, 20);
            this.blueChannelEnabled.TabIndex = 14;
            this.blueChannelEnabled.Text = "B";
            this.blueChannelEnabled.CheckedChanged += new System.EventHandler(this.blueChannelEnabled_CheckedChanged);
            this.progressBar1.Location = new System.Drawing.Point(540, 372);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(200, 20);
            this.progressBar1.TabIndex = 15;
            this.lblX.Location = new System.Drawing.Point(540, 404);
            this.lblX.Name = "lblX";
            this.lblX.Size = new System.Drawing.Size(95, 20);
            this.lblX.Text = "X:";
            this.lblY.Location = new System.Drawing.Point(645, 404);
            this.lblY.Name = "lblY";
            this.lblY.Size = new System.Drawing.Size(95, 20);
            this.lblY.Text = "Y:";
            //
            // ofdOpenData
            //
            this.ofdOpenData.Filter = "TIFF|*.tif";
            this.ofdOpenData.Title = "Select Data";
            //
            // frmCellQA4MIViewer
            //
            this.ClientSize = new System.Drawing.Size(760, 554);
            this.Controls.Add(this.picShowData);
            this.Controls.Add(this.btnSelectData);
            this.Controls.Add(this.btnAnalyze);
            this.Controls.Add(this.btnShowResults);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.btnBatch);
            this.Controls.Add(this.btnBack);
            this.Controls.Add(this.btnForward);
            this.Controls.Add(this.btnQuit);
            this.Controls.Add(this.lblThreshold);
            this.Controls.Add(this.numericUpDown1);
            this.Controls.Add(this.lblSensitivity);
            this.Controls.Add(this.textBoxSensitivity);
            this.Controls.Add(this.lblSmallest);
            this.Controls.Add(this.txtSmallest);
            this.Controls.Add(this.redChannelEnabled);
            this.Controls.Add(this.greenChannelEnabled);
            this.Controls.Add(this.blueChannelEnabled);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.lblX);
            this.Controls.Add(this.lblY);
            this.Controls.Add(this.mainMenu);
            this.MainMenuStrip = this.mainMenu;
            this.Name = "frmCellQA4MIViewer";
            this.Text = "GARRILIN Acca";
            this.mainMenu.ResumeLayout(false);
            this.mainMenu.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picShowData)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.MenuStrip mainMenu;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem openToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem analyzeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem saveToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem batchToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem viewToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem displayResultToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem thresholdToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem coreToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem displayPhaseContrastConversionToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem displayBackgroundCompensationToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem zoomToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem preprocessingToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem medianToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem meanToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem edgeEnhancementToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem backgroundCompensationToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem phaseContrastConversionToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem segmentationToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem onlySegmentationToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem levelToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem lowToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem mediumToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem highToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem abouToolStripMenuItem;
        private System.Windows.Forms.PictureBox picShowData;
        private System.Windows.Forms.Button btnSelectData;
        private System.Windows.Forms.Button btnAnalyze;
        private System.Windows.Forms.Button btnShowResults;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.Button btnBatch;
        private System.Windows.Forms.Button btnBack;
        private System.Windows.Forms.Button btnForward;
        private System.Windows.Forms.Button btnQuit;
        private System.Windows.Forms.Label lblThreshold;
        private System.Windows.Forms.NumericUpDown numericUpDown1;
        private System.Windows.Forms.Label lblSensitivity;
        private System.Windows.Forms.TextBox textBoxSensitivity;
        private System.Windows.Forms.Label lblSmallest;
        private System.Windows.Forms.TextBox txtSmallest;
        private System.Windows.Forms.CheckBox redChannelEnabled;
        private System.Windows.Forms.CheckBox greenChannelEnabled;
        private System.Windows.Forms.CheckBox blueChannelEnabled;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Label lblX;
        private System.Windows.Forms.Label lblY;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.OpenFileDialog ofdOpenData;
    }
}
