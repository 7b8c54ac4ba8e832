    /*
     * Runs a cell analysis when Analyze is clicked. It validates the form's settings and copies
     * them into shared setting holders, then decodes the loaded image stack into three channel
     * cubes, filters them, and thresholds and segments the result into a labeled image. On the
     * "Re-Analyze Data" path it instead merges boundaries drawn on the result bitmap into the
     * previous labeling. Each label from 1 to maxClass then gets a measurement record in
     * globalDataMeasures, and outside batch mode the results are shown. The redraw path reads
     * waterShedResultGlobal.waterShedResult from an earlier run, so a normal analysis must come
     * first.
     */
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;

    namespace CellQA4MI
    {
    public partial class frmCellQA4MIViewer : Form
        {
            public void btnAnalyze_Click(object sender, EventArgs e)
            {
                // The start time returned here is handed to printEndMethodInfo at the bottom, so
                // the two calls bracket the whole segmentation run.
                DateTime dtBegin = printBeginMethodInfo("Segmentation", true);
                // Tester only receives the TryParse results; the parsed values are read again from
                // the text boxes after both texts are known to be integers.
                int Tester;

                // This step checks only that the text is an integer; the 2...50 range is checked
                // further down, once the value has been stored in sensitivityGlobal.
                if (!int.TryParse(textBoxSensitivity.Text, out Tester))
                {
                    MessageBox.Show("Invalid sensitivity! Use integer range of 2...50.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                // As with sensitivity, this rejects only text that is not an integer; the 2...9999
                // range check comes later.
                if (!int.TryParse(txtSmallest.Text, out Tester))
                {
                    MessageBox.Show("Invalid smallest value! Use integer range of 2...9999.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                mainMenu.Enabled = true;
                // These settings are written to the shared holders before the range checks, so a
                // value the checks then refuse is still left in the globals when the method
                // returns.
                sensitivityGlobal.sensitivity = int.Parse(textBoxSensitivity.Text);
                thresholdGlobal.threshold = (int)numericUpDown1.Value;
                smallestGlobal.smallest = int.Parse(txtSmallest.Text);
                enabledChannels.Red = redChannelEnabled.Checked;
                enabledChannels.Blue = blueChannelEnabled.Checked;
                enabledChannels.Green = greenChannelEnabled.Checked;

                menuChecks.Mean = meanToolStripMenuItem.Checked;
                menuChecks.Median = medianToolStripMenuItem.Checked;
                menuChecks.Background = backgroundCompensationToolStripMenuItem.Checked;
                menuChecks.PhaseContrast = phaseContrastConversionToolStripMenuItem.Checked;
                menuChecks.OnlySegmentation = onlySegmentationToolStripMenuItem.Checked;
                menuChecks.Edge = edgeEnhancementToolStripMenuItem.Checked;

                // The three checks run in order, so if more than one item is checked the last one
                // wins (HIGH over MEDIUM over LOW); if none is checked, Measure keeps its previous
                // value.
                if (lowToolStripMenuItem.Checked)
                {
                    menuChecks.Measure = "LOW";
                }

                if (mediumToolStripMenuItem.Checked)
                {
                    menuChecks.Measure = "MEDIUM";
                }

                if (highToolStripMenuItem.Checked)
                {
                    menuChecks.Measure = "HIGH";
                }

                // Example: a sensitivity of 1 or 51 passes the integer parse above but is refused
                // here, and the method returns before any image work starts.
                if (sensitivityGlobal.sensitivity < 2 || sensitivityGlobal.sensitivity > 50)
                {
                    MessageBox.Show("Invalid sensitivity! Use range of 2...50.\nNote that a large number of Sensitivity increases the execution time significantly.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                if (smallestGlobal.smallest < 2 || smallestGlobal.smallest > 9999)
                {
                    MessageBox.Show("Invalid smallest value! Use range of 2...9999.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                // Every later branch combines only the enabled channels, so at least one of the
                // three flags must be set before processing.
                if (!enabledChannels.Red && !enabledChannels.Green && !enabledChannels.Blue)
                {
                    MessageBox.Show("At least one of the channels must be selected for analysis!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                // The menu is disabled only once the settings are accepted, so a refusal leaves
                // it usable.
                mainMenu.Enabled = false;

                // Naming used below, traced from later calls: mRGB_I feeds the blue inputs,
                // mRGB_II the green and mRGB_III the red. The mngray images are their z-sums in
                // the same order.
                byte[] ARGBValues_I = null;
                int[,,] mRGB_I = null;
                int[,,] mRGB_II = null;
                int[,,] mRGB_III = null;
                int[,] mngray = null;
                int[,] mngray_I = null;
                int[,] mngray_II = null;
                int[,] mn = null;
                int[,] maskzero = null;
                int[,] maskneighbor = null;
                int[,] boundaryimg;
                int[,] maskcell = null;
                double[] Radii, RadiiII;

                // Per-run outputs are cleared here so that each run builds them again.
                // waterShedResult itself is not cleared, because the redraw path below starts from
                // the labeling of the previous run.
                globalDataMeasures.arrayDataMeasures = new List<dataMeasures>();
                waterShedBoundaryGlobal.waterShedBoundary = null;
                userReDrawGlobal.userReDraw = false;

                grayImageGlobal.phaseContrastGrayImage = null;
                grayImageGlobal.backgroundConversion = null;
                waterShedResultGlobal.waterShedResultCore = null;

                // The fresh path reads objectBitmapGlobal.objectBitmap and the redraw path reads
                // bmpResultGlobal.bmpReResult; the run continues if either objBitmap or the redraw
                // bitmap is set.
                if (objBitmap != null || bmpResultGlobal.bmpReResult != null)
                {
                    // Input controls stay disabled for the whole run, because Application.DoEvents
                    // in the measurement loop processes UI events and would otherwise let a second
                    // click start before this run finishes.
                    progressBar1.Enabled = true;
                    progressBar1.Value = 1;
                    progressBar1.Refresh();
                    btnAnalyze.Enabled = false;
                    btnBatch.Enabled = false;
                    btnSave.Enabled = false;
                    btnSelectData.Enabled = false;
                    btnBack.Enabled = false;
                    btnForward.Enabled = false;
                    btnShowResults.Enabled = false;
                    btnSave.Enabled = false;
                    numericUpDown1.Enabled = false;
                    textBoxSensitivity.Enabled = false;
                    txtSmallest.Enabled = false;
                    redChannelEnabled.Enabled = false;
                    greenChannelEnabled.Enabled = false;
                    blueChannelEnabled.Enabled = false;
                    mainMenu.Enabled = false;

                    // The button caption chooses the path: any caption other than "Re-Analyze
                    // Data" segments from scratch, and that caption takes the user-redraw path in
                    // the else branch.
                    if (!btnAnalyze.Text.Equals("Re-Analyze Data"))
                    {
                        // One decoded ARGB buffer is split into three cubes by channel index 0, 1
                        // and 2. The buffer is set to null afterwards so that it is not held
                        // alongside the cubes.
                        ARGBValues_I = ConvertBitmap(objectBitmapGlobal.objectBitmap, frameCount);
                        mRGB_I = ConvertChannels(ARGBValues_I, xydim.Height, xydim.Width, frameCount, 0);
                        mRGB_II = ConvertChannels(ARGBValues_I, xydim.Height, xydim.Width, frameCount, 1);
                        mRGB_III = ConvertChannels(ARGBValues_I, xydim.Height, xydim.Width, frameCount, 2);
                        ARGBValues_I = null;

                        // Phase-contrast conversion touches only the blue cube (mRGB_I). Its z-sum
                        // is kept in phaseContrastGrayImage, which the view menu's phase-contrast
                        // display is enabled from.
                        if (menuChecks.PhaseContrast)
                        {
                            mRGB_I = phaseContrastConversion(mRGB_I, xydim.Height, xydim.Width, frameCount);
                            grayImageGlobal.phaseContrastGrayImage = getImageZSum(mRGB_I, xydim, frameCount);
                        }

                        // Median filtering runs before Gaussian filtering, and both run before
                        // edge enhancement, so each stage works on the output of the previous one.
                        if (menuChecks.Median)
                        {
                            mRGB_I = MedFilt4Channels(mRGB_I, xydim.Height, xydim.Width, frameCount);
                            mRGB_II = MedFilt4Channels(mRGB_II, xydim.Height, xydim.Width, frameCount);
                            mRGB_III = MedFilt4Channels(mRGB_III, xydim.Height, xydim.Width, frameCount);
                        }

                        if (menuChecks.Mean)
                        {
                            mRGB_I = GaussianFilt4Channels(mRGB_I, xydim.Height, xydim.Width, frameCount);
                            mRGB_II = GaussianFilt4Channels(mRGB_II, xydim.Height, xydim.Width, frameCount);
                            mRGB_III = GaussianFilt4Channels(mRGB_III, xydim.Height, xydim.Width, frameCount);
                        }

                        if (menuChecks.Edge)
                        {
                            mRGB_III = getEnhancedEdges(mRGB_III, xydim.Height, xydim.Width, frameCount);
                            mRGB_II = getEnhancedEdges(mRGB_II, xydim.Height, xydim.Width, frameCount);
                            mRGB_I = getEnhancedEdges(mRGB_I, xydim.Height, xydim.Width, frameCount);
                        }

                        // Each cube is collapsed over its frames into one 2-D image. These images,
                        // not the cubes, go on to background compensation and to the gray image.
                        mngray = getImageZSum(mRGB_I, xydim, frameCount);
                        mngray_I = getImageZSum(mRGB_II, xydim, frameCount);
                        mngray_II = getImageZSum(mRGB_III, xydim, frameCount);

                        // NoBgSum counts the channels that pass through getBackground and is
                        // handed to normalizeImage. Example: red and green enabled gives 2. With
                        // only blue enabled and phase contrast on, blue is skipped and the count
                        // stays 0.
                        if (menuChecks.Background)
                        {
                            int NoBgSum = 0;
                            grayImageGlobal.backgroundConversion = imgMakeZero(xydim.Width, xydim.Height);

                            if (enabledChannels.Red)
                            {
                                mngray_II = getBackground(mngray_II, xydim.Width, xydim.Height, frameCount, batchMode);
                                NoBgSum++;
                            }

                            if (enabledChannels.Green)
                            {
                                mngray_I = getBackground(mngray_I, xydim.Width, xydim.Height, frameCount, batchMode);
                                NoBgSum++;
                            }

                            // Blue is left out of background compensation when phase contrast is
                            // on, so the phase-contrast blue image reaches rgb2Gray unchanged.
                            if (enabledChannels.Blue && !menuChecks.PhaseContrast)
                            {
                                mngray = getBackground(mngray, xydim.Width, xydim.Height, frameCount, batchMode);
                                NoBgSum++;
                            }

                            grayImageGlobal.backgroundConversion = normalizeImage(grayImageGlobal.backgroundConversion, xydim, NoBgSum);
                        }

                        // rgb2Gray takes the red-derived image first, then green, then blue, with
                        // matching enable flags. This argument order is what ties mRGB_III to red
                        // and mRGB_I to blue.
                        grayImageGlobal.grayImage = rgb2Gray(mngray_II, mngray_I, mngray, xydim, enabledChannels.Red, enabledChannels.Green, enabledChannels.Blue);
                        int nThreshold = getThreshold(grayImageGlobal.grayImage, xydim, thresholdGlobal.threshold);

                        // For a blue-only phase-contrast run, the threshold is cut to a third and
                        // truncated, with 1 as the floor. Example: 10 → 3.33 → 3, and 2 → 0.67 → 0
                        // → 1.
                        if (menuChecks.PhaseContrast && enabledChannels.Blue && !enabledChannels.Green && !enabledChannels.Red)
                        {
                            double dblThreshold = nThreshold * 0.33333333;
                            nThreshold = (int)dblThreshold;
                            if (nThreshold < 1)
                            {
                                nThreshold = 1;
                            }
                        }

                        mn = imageThreshold(grayImageGlobal.grayImage, xydim, nThreshold);

                        DateTime dtBegin1 = printBeginMethodInfo("Morphological operations", false);
                        // The binary mask is eroded and then dilated with the same 1,1 arguments,
                        // then passed through fillHoles with 1000. Each step consumes the previous
                        // result.
                        maskzero = erodeImage(mn, xydim.Width, xydim.Height, 1, 1);
                        maskzero = dilateImage(maskzero, xydim.Width, xydim.Height, 1, 1);
                        maskzero = fillHoles(maskzero, xydim.Width, xydim.Height, 1000);
                        printEndMethodInfo("Morpohological operations", dtBegin1);

                        mn = null;
                        // Segmentation runs twice. The first labeling and the channel cubes go
                        // through imageThresholdNew to build a new mask, and that mask is
                        // segmented again with the same sensitivity.
                        waterShedResultGlobal.waterShedResult = segmentateImage(maskzero, xydim, sensitivityGlobal.sensitivity);
                        maskzero = imageThresholdNew(waterShedResultGlobal.waterShedResult, mRGB_I, mRGB_II, mRGB_III, xydim, frameCount, enabledChannels.Red, enabledChannels.Green, enabledChannels.Blue);
                        waterShedResultGlobal.waterShedResult = segmentateImage(maskzero, xydim, sensitivityGlobal.sensitivity);
                        // The value returned by this call is not stored, so waterShedResult stays
                        // the second segmentation from the line above.
                        imageThresholdNew(waterShedResultGlobal.waterShedResult, mRGB_I, mRGB_II, mRGB_III, xydim, frameCount, enabledChannels.Red, enabledChannels.Green, enabledChannels.Blue);
                    }
                    else
                    {
                        // Setting userReDraw marks this run as one that started from boundaries
                        // the user drew on the result bitmap.
                        userReDrawGlobal.userReDraw = true;
                        // Size and frame count are read from the redraw bitmap so that its decoded
                        // channels line up with the stored labeling.
                        xydim = bmpResultGlobal.bmpReResult.Size;
                        dimension = new System.Drawing.Imaging.FrameDimension(bmpResultGlobal.bmpReResult.FrameDimensionsList[0]);
                        frameCount = bmpResultGlobal.bmpReResult.GetFrameCount(dimension);
                        ARGBValues_I = ConvertBitmap(bmpResultGlobal.bmpReResult, frameCount);
                        mRGB_I = ConvertChannels(ARGBValues_I, xydim.Height, xydim.Width, frameCount, 0);
                        mRGB_II = ConvertChannels(ARGBValues_I, xydim.Height, xydim.Width, frameCount, 1);
                        mRGB_III = ConvertChannels(ARGBValues_I, xydim.Height, xydim.Width, frameCount, 2);
                        ARGBValues_I = null;
                        // Drawn boundaries are taken from all three channels of the redraw bitmap
                        // and applied onto the previous labeling. conlab2d with 4 then relabels
                        // the outcome into the labeled image that the measurement loop reads.
                        boundaryimg = getDrawnBoundaries(mRGB_I, mRGB_II, mRGB_III, xydim.Width, xydim.Height);
                        maskzero = applyDrawnBoundaries(waterShedResultGlobal.waterShedResult, boundaryimg, xydim.Width, xydim.Height);
                        waterShedResultGlobal.waterShedResult = conlab2d(maskzero, xydim.Width, xydim.Height, 4);
                        maskzero = null;
                        boundaryimg = null;
                        // Frame data is read again from the original bitmap, but xydim is kept
                        // from the redraw bitmap. The original image must therefore have the same
                        // width and height as the redraw bitmap.
                        dimension = new System.Drawing.Imaging.FrameDimension(objectBitmapGlobal.objectBitmap.FrameDimensionsList[0]);
                        frameCount = objectBitmapGlobal.objectBitmap.GetFrameCount(dimension);
                        ARGBValues_I = ConvertBitmap(objectBitmapGlobal.objectBitmap, frameCount);

                        // From here the redraw path repeats the channel split, filtering and
                        // background steps of the fresh path. It does this so that measurements
                        // use filtered channel data, while the labeling comes from the redrawn
                        // result.
                        mRGB_I = ConvertChannels(ARGBValues_I, xydim.Height, xydim.Width, frameCount, 0);
                        mRGB_II = ConvertChannels(ARGBValues_I, xydim.Height, xydim.Width, frameCount, 1);
                        mRGB_III = ConvertChannels(ARGBValues_I, xydim.Height, xydim.Width, frameCount, 2);
                        ARGBValues_I = null;

                        if (menuChecks.PhaseContrast)
                        {
                            mRGB_I = phaseContrastConversion(mRGB_I, xydim.Height, xydim.Width, frameCount);
                            grayImageGlobal.phaseContrastGrayImage = getImageZSum(mRGB_I, xydim, frameCount);
                        }

                        if (menuChecks.Median)
                        {
                            mRGB_I = MedFilt4Channels(mRGB_I, xydim.Height, xydim.Width, frameCount);
                            mRGB_II = MedFilt4Channels(mRGB_II, xydim.Height, xydim.Width, frameCount);
                            mRGB_III = MedFilt4Channels(mRGB_III, xydim.Height, xydim.Width, frameCount);
                        }

                        if (menuChecks.Mean)
                        {
                            mRGB_I = GaussianFilt4Channels(mRGB_I, xydim.Height, xydim.Width, frameCount);
                            mRGB_II = GaussianFilt4Channels(mRGB_II, xydim.Height, xydim.Width, frameCount);
                            mRGB_III = GaussianFilt4Channels(mRGB_III, xydim.Height, xydim.Width, frameCount);
                        }

                        if (menuChecks.Edge)
                        {
                            mRGB_III = getEnhancedEdges(mRGB_III, xydim.Height, xydim.Width, frameCount);
                            mRGB_II = getEnhancedEdges(mRGB_II, xydim.Height, xydim.Width, frameCount);
                            mRGB_I = getEnhancedEdges(mRGB_I, xydim.Height, xydim.Width, frameCount);
                        }

                        mngray = getImageZSum(mRGB_I, xydim, frameCount);
                        mngray_I = getImageZSum(mRGB_II, xydim, frameCount);
                        mngray_II = getImageZSum(mRGB_III, xydim, frameCount);

                        if (menuChecks.Background)
                        {
                            int NoBgSum = 0;
                            grayImageGlobal.backgroundConversion = imgMakeZero(xydim.Width, xydim.Height);

                            if (enabledChannels.Red)
                            {
                                mngray_II = getBackground(mngray_II, xydim.Width, xydim.Height, frameCount, batchMode);
                                NoBgSum++;
                            }

                            if (enabledChannels.Green)
                            {
                                mngray_I = getBackground(mngray_I, xydim.Width, xydim.Height, frameCount, batchMode);
                                NoBgSum++;
                            }

                            if (enabledChannels.Blue && !menuChecks.PhaseContrast)
                            {
                                mngray = getBackground(mngray, xydim.Width, xydim.Height, frameCount, batchMode);
                                NoBgSum++;
                            }

                            grayImageGlobal.backgroundConversion = normalizeImage(grayImageGlobal.backgroundConversion, xydim, NoBgSum);
                        }

                        // The labeling was already fixed by conlab2d above, and the value returned
                        // here is not stored; waterShedResult is not reassigned on this path.
                        imageThresholdNew(waterShedResultGlobal.waterShedResult, mRGB_I, mRGB_II, mRGB_III, xydim, frameCount, enabledChannels.Red, enabledChannels.Green, enabledChannels.Blue);
                    }

                    // maxClass sets the label range: the loops below visit labels 1...maxClass,
                    // and it is also the starting capacity of the measurement list.
                    maxClass = getMaximum(waterShedResultGlobal.waterShedResult, xydim.Width, xydim.Height, IMAX);
                    // The boundary image starts at zero and collects the boundaries of every
                    // label, one label at a time, in both measurement branches.
                    waterShedBoundaryGlobal.waterShedBoundary = imgMakeZero(xydim.Width, xydim.Height);
                    globalDataMeasures.arrayDataMeasures = new List<dataMeasures>(maxClass);

                    // In segmentation-only mode every measure is first set to -1 and both flags to
                    // false; the loop then refreshes only IsOut, CenterOfMass, Area, FocusPlane
                    // and IsSmall for each label.
                    if (menuChecks.OnlySegmentation)
                    {
                        measuresOut.Appendage = -1;
                        measuresOut.AppNumb = -1;
                        measuresOut.Area = -1;
                        measuresOut.CenterOfMass.X = -1;
                        measuresOut.CenterOfMass.Y = -1;
                        measuresOut.Closest = -1;
                        measuresOut.DensityBlue = -1;
                        measuresOut.DensityGreen = -1;
                        measuresOut.DensityRed = -1;
                        measuresOut.FiltDiff = -1;
                        measuresOut.FiltRound = -1;
                        measuresOut.FocusPlane = -1;
                        measuresOut.GreenAreaRatio = -1;
                        measuresOut.GreenAverageArea = -1;
                        measuresOut.GreenCellNumber = -1;
                        measuresOut.GreenDiamRatio = -1;
                        measuresOut.IsOut = false;
                        measuresOut.IsSmall = false;
                        measuresOut.MaxApp = -1;
                        measuresOut.MedianApp = -1;
                        measuresOut.Neighbors = -1;
                        measuresOut.RedAreaRatio = -1;
                        measuresOut.RedAverageArea = -1;
                        measuresOut.RedCellNumber = -1;
                        measuresOut.RedDiamRatio = -1;
                        measuresOut.Roughness = -1;
                        measuresOut.Roundness = -1;
                        measuresOut.SharedBound = -1;
                        measuresOut.VarianceBlue = -1;
                        measuresOut.VarianceGreen = -1;
                        measuresOut.VarianceRed = -1;

                        // Labels run from 1, so focusPlane is read at i - 1 and must hold at least
                        // maxClass entries.
                        for (int i = 1; i <= maxClass; i++)
                        {
                            boundaryimg = getBoundary(waterShedResultGlobal.waterShedResult, xydim.Width, xydim.Height, i);
                            for (int j = 0; j < xydim.Height; j++)
                            {
                                for (int k = 0; k < xydim.Width; k++)
                                {
                                    // When adding the current label's boundary value would take a
                                    // pixel above 255, the pixel is overwritten with the label
                                    // number instead of the sum. Example: 200 + 100 stores i,
                                    // while 100 + 100 stores 200.
                                    if (waterShedBoundaryGlobal.waterShedBoundary[j, k] + boundaryimg[j, k] > 255)
                                    {
                                        waterShedBoundaryGlobal.waterShedBoundary[j, k] = i;
                                    }
                                    else
                                    {
                                        waterShedBoundaryGlobal.waterShedBoundary[j, k] = waterShedBoundaryGlobal.waterShedBoundary[j, k] + boundaryimg[j, k];
                                    }
                                }
                            }

                            measuresOut.IsOut = getIsOut(waterShedResultGlobal.waterShedResult, xydim.Width, xydim.Height, i);
                            List<Point> pointsPerimeter = getCoordinates(waterShedResultGlobal.waterShedResult, xydim, i);
                            measuresOut.CenterOfMass = getCenterOfMass(pointsPerimeter);
                            // Area is the number of points getCoordinates returns for label i in
                            // the labeled image. Example: with smallest set to 50, an area of 49
                            // sets IsSmall and an area of 50 clears it.
                            measuresOut.Area = pointsPerimeter.Count;
                            measuresOut.FocusPlane = waterShedResultGlobal.focusPlane[i - 1];

                            if (measuresOut.Area < smallestGlobal.smallest)
                            {
                                measuresOut.IsSmall = true;
                            }
                            else
                            {
                                measuresOut.IsSmall = false;
                            }

                            // In this branch the red and green result images are reset to empty on
                            // every label. waterShedResultCore stays null, which matches the Core
                            // view being disabled when segmentation-only is checked.
                            waterShedResultGlobal.waterShedResultGreen = imgMakeZero(xydim.Width, xydim.Height);
                            waterShedResultGlobal.waterShedResultRed = imgMakeZero(xydim.Width, xydim.Height);
                            globalDataMeasures.arrayDataMeasures.Add(measuresOut);
                        }
                    }
                    else
                    {
                        // The full branch needs the red, green and core images to exist before the
                        // loop. The neighbor image is built once from the whole labeling, and
                        // every label's neighbor count reads it.
                        waterShedResultGlobal.waterShedResultRed = imgMakeZero(xydim.Width, xydim.Height);
                        waterShedResultGlobal.waterShedResultGreen = imgMakeZero(xydim.Width, xydim.Height);
                        waterShedResultGlobal.waterShedResultCore = imgMakeZero(xydim.Width, xydim.Height);
                        maskneighbor = getWaterShedNeighborImg(waterShedResultGlobal.waterShedResult, xydim, maxClass);
                        boundaryimg = null;

                        for (int i = 1; i <= maxClass; i++)
                        {
                            boundaryimg = getBoundary(waterShedResultGlobal.waterShedResult, xydim.Width, xydim.Height, i);

                            for (int j = 0; j < xydim.Height; j++)
                            {
                                for (int k = 0; k < xydim.Width; k++)
                                {
                                    if (waterShedBoundaryGlobal.waterShedBoundary[j, k] + boundaryimg[j, k] > 255)
                                    {
                                        waterShedBoundaryGlobal.waterShedBoundary[j, k] = i;
                                    }
                                    else
                                    {
                                        waterShedBoundaryGlobal.waterShedBoundary[j, k] = waterShedBoundaryGlobal.waterShedBoundary[j, k] + boundaryimg[j, k];
                                    }
                                }
                            }

                            // pointsBoundary comes from the accumulated boundary image and
                            // pointsPerimeter from the labeled image. It must be taken after the
                            // accumulation above, once pixels where the sum would pass 255 hold
                            // this label's number.
                            List<Point> pointsBoundary = getCoordinates(waterShedBoundaryGlobal.waterShedBoundary, xydim, i);
                            List<Point> pointsPerimeter = getCoordinates(waterShedResultGlobal.waterShedResult, xydim, i);
                            measuresOut.IsOut = getIsOut(waterShedResultGlobal.waterShedResult, xydim.Width, xydim.Height, i);
                            measuresOut.CenterOfMass = getCenterOfMass(pointsPerimeter);
                            measuresOut.Area = pointsPerimeter.Count;

                            if (measuresOut.Area < smallestGlobal.smallest)
                            {
                                measuresOut.IsSmall = true;
                            }
                            else
                            {
                                measuresOut.IsSmall = false;
                            }

                            // Radii are the distances from the center of mass to this label's
                            // boundary points. They feed Roundness here, and later the appendage
                            // measures and the median radius.
                            Radii = getDistance(measuresOut.CenterOfMass, pointsBoundary);
                            measuresOut.Roundness = getRoundness(Radii, measuresOut.Area);
                            // getDensityAndVariance returns six values: indexes 0, 1 and 2 are the
                            // red, green and blue densities, and 3, 4 and 5 the red, green and
                            // blue variances, in that order.
                            double[] densityVar = getDensityAndVariance(waterShedResultGlobal.waterShedResult, mRGB_I, mRGB_II, mRGB_III, xydim, waterShedResultGlobal.focusPlane[i - 1], measuresOut.Area, i, enabledChannels.Red, enabledChannels.Green, enabledChannels.Blue, pointsPerimeter);
                            measuresOut.DensityGreen = densityVar[1];
                            measuresOut.DensityBlue = densityVar[2];
                            measuresOut.DensityRed = densityVar[0];
                            measuresOut.VarianceRed = densityVar[3];
                            measuresOut.VarianceGreen = densityVar[4];
                            measuresOut.VarianceBlue = densityVar[5];
                            // Two masks of the same label are made: one goes into the erode/dilate
                            // opening below, and maskcell stays untouched for the neighbor count.
                            boundaryimg = getMask(waterShedResultGlobal.waterShedResult, xydim, i);
                            maskcell = getMask(waterShedResultGlobal.waterShedResult, xydim, i);
                            // The opening radius comes from selectRadius on the boundary points
                            // and is truncated to int. Example: 4.7 gives an erode and dilate of
                            // 4.
                            double dblMedRadius = selectRadius(pointsBoundary);
                            maskzero = imgErode(boundaryimg, xydim.Width, xydim.Height, (int)dblMedRadius);
                            maskzero = imgDilate(maskzero, xydim.Width, xydim.Height, (int)dblMedRadius);
                            boundaryimg = null;
                            boundaryimg = getBoundary(maskzero, xydim.Width, xydim.Height, 1);
                            // The opened mask is read with label 1, and its own boundary gives
                            // RadiiII. These are measured from the original center of mass, so
                            // that Radii and RadiiII share the same reference point.
                            List<Point> pointsEdited = getCoordinates(maskzero, xydim, 1);
                            List<Point> pointsEdtBoundary = getCoordinates(boundaryimg, xydim, 1);
                            boundaryimg = null;
                            RadiiII = getDistance(measuresOut.CenterOfMass, pointsEdtBoundary);

                            // Each pixel that survives the opening is stamped with the label into
                            // the core image. Where cores of different labels overlap, the later
                            // label overwrites the earlier one.
                            for (int j = 0; j < pointsEdited.Count<Point>(); j++)
                            {
                                waterShedResultGlobal.waterShedResultCore[pointsEdited[j].Y, pointsEdited[j].X] = i;
                            }

                            measuresOut.FiltRound = getRoundness(RadiiII, pointsEdited.Count);

                            // FiltDiff compares the raw and the opened roundness. Example:
                            // Roundness 80 and FiltRound 100 give (1 - 0.8) * 100 = 20. A
                            // FiltRound of 0 or less gives 100 and avoids the division.
                            if (measuresOut.FiltRound > 0)
                            {
                                measuresOut.FiltDiff = (1 - measuresOut.Roundness / measuresOut.FiltRound) * 100;
                            }
                            else
                            {
                                measuresOut.FiltDiff = 100;
                            }

                            double[] appendage = getAppendageness(Radii, RadiiII);
                            measuresOut.MedianApp = appendage[0];
                            measuresOut.MaxApp = appendage[1];
                            measuresOut.AppNumb = getAppendageNumber(Radii, RadiiII);
                            measuresOut.Roughness = getRoughness(waterShedResultGlobal.waterShedResult, maskzero, measuresOut.Area, xydim, i);
                            // Roundness is treated on a 0...100 scale here. Example: Roundness 80
                            // with Roughness 0.5 gives (1 - 0.8) * (1 + 0.5) = 0.3.
                            measuresOut.Appendage = ((1 - (measuresOut.Roundness / 100)) * (1 + measuresOut.Roughness));
                            int[] neighbors = getNeighbors(maskcell, maskneighbor, xydim, i);
                            maskcell = null;
                            measuresOut.Neighbors = neighbors[0];
                            measuresOut.SharedBound = neighbors[1];
                            // The median of the raw radii is passed to both getChannelInfo calls.
                            // Each call returns the area ratio, diameter ratio, cell count
                            // (truncated to int) and average area, in that order.
                            double medRadius = getMedianRadius(Radii);
                            // The red-derived cube with true fills the Red fields, and the
                            // green-derived cube with false fills the Green fields.
                            double[] channel_II = getChannelInfo(waterShedResultGlobal.waterShedResult, mRGB_III, xydim, i, measuresOut.CenterOfMass, measuresOut.Area, medRadius, true, pointsPerimeter);
                            measuresOut.RedAreaRatio = channel_II[0];
                            measuresOut.RedDiamRatio = channel_II[1];
                            measuresOut.RedCellNumber = (int)channel_II[2];
                            measuresOut.RedAverageArea = channel_II[3];
                            double[] channel_I = getChannelInfo(waterShedResultGlobal.waterShedResult, mRGB_II, xydim, i, measuresOut.CenterOfMass, measuresOut.Area, medRadius, false, pointsPerimeter);
                            measuresOut.GreenAreaRatio = channel_I[0];
                            measuresOut.GreenDiamRatio = channel_I[1];
                            measuresOut.GreenCellNumber = (int)channel_I[2];
                            measuresOut.GreenAverageArea = channel_I[3];
                            measuresOut.FocusPlane = waterShedResultGlobal.focusPlane[i - 1];
                            globalDataMeasures.arrayDataMeasures.Add(measuresOut);
                            // Pending UI events are processed once per label so the window keeps
                            // updating during long runs. The controls disabled above stop these
                            // events from starting a second analysis.
                            Application.DoEvents();
                        }
                        // getDistances runs once, over the complete list, only after every label's
                        // record has been added.
                        getDistances(globalDataMeasures.arrayDataMeasures);
                    }

                    maskneighbor = null;
                    mRGB_I = null;
                    mRGB_II = null;
                    mRGB_III = null;
                    mngray = null;
                    mngray_I = null;
                    mngray = null;

                    // In batch mode the controls stay disabled and no results are shown. Restoring
                    // the form is left to the caller.
                    if (!batchMode)
                    {
                        btnShowResults.Enabled = true;
                        btnAnalyze.Enabled = false;
                        btnSave.Enabled = true;

                        // After a fresh analysis the inputs and menus come back, with display
                        // items enabled to match the options used. After a re-analysis only Show
                        // Results comes back, and Save stays off.
                        if (!btnAnalyze.Text.Equals("Re-Analyze Data"))
                        {
                            btnBack.Enabled = true;
                            btnBatch.Enabled = true;
                            btnForward.Enabled = true;
                            textBoxSensitivity.Enabled = true;
                            txtSmallest.Enabled = true;
                            numericUpDown1.Enabled = true;
                            btnSelectData.Enabled = true;
                            redChannelEnabled.Enabled = true;
                            greenChannelEnabled.Enabled = true;
                            blueChannelEnabled.Enabled = true;
                            mainMenu.Enabled = true;
                            viewToolStripMenuItem.Enabled = true;
                            displayPhaseContrastConversionToolStripMenuItem.Enabled = menuChecks.PhaseContrast;
                            displayBackgroundCompensationToolStripMenuItem.Enabled = menuChecks.Background;
                            coreToolStripMenuItem.Enabled = !menuChecks.OnlySegmentation;
                        }

                        if (btnAnalyze.Text.Equals("Re-Analyze Data"))
                        {
                            btnSave.Enabled = false;
                        }

                        this.Refresh();
                        // PerformClick raises the Show Results button's click, so the results view
                        // opens with the measurements just stored.
                        btnShowResults.PerformClick();
                        progressBar1.Value = 100;
                        progressBar1.Refresh();
                    }
                }
                else
                {
                    // This message appears when neither objBitmap nor the redraw bitmap is set; no
                    // shared result is computed in that case.
                    MessageBox.Show("No data selected!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                // The validation returns near the top leave this method before this closing timing
                // call.
                printEndMethodInfo("Segmentation", dtBegin);
            }
        }
    }
