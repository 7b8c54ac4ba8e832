/*
 * Loads a TIFF stack into the viewer form, resets the shared analysis state and steps through the
 * stack's frames. Choosing a file clears the global result holders, accepts only 24-bit RGB or
 * 8-bit indexed images with even width and height, and records their size and frame count. When
 * earlier result files lie beside the stack, it rebuilds watershed labels, boundaries, a summed
 * gray image and a file list from them, then reads the Excel sheet before showing results. Back
 * and Forward move frameIndex within the stack, and changes to the analysis settings re-enable the
 * Analyze button.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;

namespace CellQA4MI
{
	public partial class frmCellQA4MIViewer : System.Windows.Forms.Form
	{
		private Dictionary<string, int> tests = new Dictionary<string, int>();
		
		private System.Globalization.CultureInfo oldCI;
		private bool testing;
		private int BORDER = 0;
		private int NONE;
		/// <summary>
		/// Set to false by a single-file load, as opposed to a batch run.
		/// </summary>
		private bool batchMode;
		/// <summary>
		/// The opened stack; it is also published through objectBitmapGlobal for drawing
		/// boundaries.
		/// </summary>
		private Bitmap objBitmap;
		/// <summary>
		/// The image's first frame dimension, which is needed to count its frames.
		/// </summary>
		private FrameDimension dimension;
		/// <summary>
		/// Pixel size of one frame; every result array rebuilt on load is sized from it.
		/// </summary>
		private Size xydim;
		private int frameCount;
		private int maxClass;
		
		// needed to show correct data
		// otherwise picShowData.Image returns different result
		// after picShowData.Image.Update() and this reference is not set
		private static Bitmap currentImage;
		
		// informations how and when to draw box around current focus plane
		private Graphics drawGraphics;
		private Pen pen;
		private bool wasMouseDown;
		private bool wasMouseMove;
		/// <summary>
		/// When true, Back and Forward redraw the boundary overlay for the new frame instead of
		/// selecting a page of the shown image.
		/// </summary>
		private bool wasMainDoubleClick;
		// starting corner for boxed area to be zoomed
		private System.Drawing.Point startingPoint;

		private int IMAX = Int32.MaxValue; //This is the maximum pixel intesity for defining SeedCore and LimitHeight.
		
		private dataMeasures measuresOut;
		
		double format = 1.95; //Document format: 1.95 - the canalization discribed in Table 1 (tif channels - red, SHG, TPF, TPF autofluorescence, Phasecontrast)
		double version = 1.95; //1.95 SHGBIT, tiff2Matlab, Watershed2Row/2Column, backgroundClass 127-->255 fixed.
		
		/// <summary>
		/// Controls that need a loaded stack start disabled, while the settings inputs stay
		/// editable; btnBatch is not touched here, so it keeps its designer state.
		/// </summary>
		public frmCellQA4MIViewer()
		{
		
			InitializeComponent();
			// enabled on loaded file
			btnShowResults.Enabled = false;
			btnAnalyze.Enabled = false;
			btnBack.Enabled = false;
			btnForward.Enabled = false;
			btnShowResults.Enabled = false;
			progressBar1.Enabled = false;
			btnSave.Enabled = false;
			numericUpDown1.Enabled = true;
			textBoxSensitivity.Enabled = true;
			txtSmallest.Enabled = true;
			redChannelEnabled.Enabled = true;
			greenChannelEnabled.Enabled = true;
			blueChannelEnabled.Enabled = true;
			
			viewToolStripMenuItem.Enabled = false;
		}
		
		/// <summary>
		/// Loads one stack: everything from a previous file is cleared first, so nothing stale
		/// mixes with the new frame count or size.
		/// </summary>
		public void btnSelectData_Click(object sender, System.EventArgs e)
		{
			batchMode = false;
			
			// global clear
			xydim = Size.Empty;
			frameCount = 0;
			frameIndex = 0;
			maxClass = 0;
			wasMouseDown = false;
			wasMouseMove = false;
			wasMainDoubleClick = false;
			startingPoint = System.Drawing.Point.Empty;
			currentImage = null;
			drawGraphics = null;
			
			objBitmap = null;
			fileNames.filenames = null;
			globalDataMeasures.arrayDataMeasures = null;
			waterShedBoundaryGlobal.waterShedBoundary = null;
			waterShedResultGlobal.focusPlane = null;
			waterShedResultGlobal.waterShedResult = null;
			waterShedResultGlobal.waterShedResultGreen = null;
			waterShedResultGlobal.waterShedResultRed = null;
			waterShedResultGlobal.waterShedResultCore = null;
			bmpResultGlobal.bmpReResult = null;
			objectBitmapGlobal.objectBitmap = null;
			objectBitmapGlobal.objectBitmapBoundaries = null;
			grayImageGlobal.grayImage = null;
			grayImageGlobal.phaseContrastGrayImage = null;
			grayImageGlobal.backgroundConversion = null;
			// Settings go back to defaults (sensitivity, smallest and threshold 1, ratio 0, all
			// three channels on), so the gray image built below uses all channels.
			sensitivityGlobal.sensitivity = 1;
			cellRatioGlobal.cellRatio = 0;
			smallestGlobal.smallest = 1;
			thresholdGlobal.threshold = 1;
			enabledChannels.Blue = true;
			enabledChannels.Red = true;
			enabledChannels.Green = true;
			userReDrawGlobal.userReDraw = false; //Supports case when user wants to re-draw bitmap without analyzing. For single stack.

			// Save is enabled only while unsaved results exist; PerformClick runs its handler
			// before the file dialog opens.
			if (btnSave.Enabled)
			{
				DialogResult result = MessageBox.Show("Do you want to save the results?", "Information", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);
				if (result == DialogResult.Yes)
				{
					btnSave.PerformClick();
				}
				else
				{
					MessageBox.Show("The results were not saved.", "Information", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				}
			}

				// Cancelling the dialog leaves the cleared state and the buttons unchanged.
				if (ofdOpenData.ShowDialog() == DialogResult.OK)
				{
					frameIndex = 0;
					progressBar1.Value = 0;
					progressBar1.Refresh();
					
					picShowData.Image = Image.FromFile(ofdOpenData.FileName);
					
						// A second Bitmap of the same file is kept for analysis, while
						// currentImage tracks what the picture box shows.
						objBitmap = new Bitmap(ofdOpenData.FileName);
						objectBitmapGlobal.objectBitmap = objBitmap;
							currentImage = (Bitmap)picShowData.Image;
					
					// Any other pixel format stops the load before size or frame count are set.
					if (objBitmap.PixelFormat != PixelFormat.Format24bppRgb &&
					    objBitmap.PixelFormat != PixelFormat.Format8bppIndexed)
					{
						MessageBox.Show("Invalid pixelformat " + objBitmap.PixelFormat.ToString() + 
						                "!\nOnly supported TIF formats are " + 
						                PixelFormat.Format24bppRgb.ToString() +
						                " and " + PixelFormat.Format8bppIndexed,
						                "Error", MessageBoxButtons.OK,
						                MessageBoxIcon.Error);
						ofdOpenData.Dispose();
						return;
					}
					else if (objBitmap.Height % 2 != 0 || objBitmap.Width % 2 != 0)
					{
						MessageBox.Show("Supported size of TIF image must be even!",
						                "Error",
						                MessageBoxButtons.OK,
						                MessageBoxIcon.Error);
						ofdOpenData.Dispose();
						return;
					}
					
					xydim = objBitmap.Size;
					dimension = new FrameDimension(objBitmap.FrameDimensionsList[0]);
					
					// Frame count along the first dimension, e.g. 30 for a 30-page stack; Back and
					// Forward stay within 0..frameCount-1.
					frameCount = objBitmap.GetFrameCount(dimension);

					// The title shows the 1-based frame, e.g. "(1/30)" for frameIndex 0.
					this.Text =
						"GARRILIN Acca - File: " + ofdOpenData.FileName + " (" +
						(frameIndex + 1) + "/" + frameCount + ")";
						this.Refresh();
					
					// Single file (even multi-stack is singe file)
					btnShowResults.Enabled = false;
					// A fresh stack can be analyzed or browsed, but not run as a batch or saved
					// yet.
					btnAnalyze.Enabled = true;
					btnBack.Enabled = true;
					btnBatch.Enabled = false;
					btnForward.Enabled = true;
					progressBar1.Enabled = false;
					btnSave.Enabled = false;
					numericUpDown1.Enabled = true;
					textBoxSensitivity.Enabled = true;
					txtSmallest.Enabled = true;
					redChannelEnabled.Enabled = true;
					greenChannelEnabled.Enabled = true;
					blueChannelEnabled.Enabled = true;
					viewToolStripMenuItem.Enabled = false;
					
					//Read Excell - *_Anal.xls
					string filenameOpenData = lowerCaseFileName(ofdOpenData.FileName);
					// Result files sit beside the stack and share its lower-cased file name, so
					// "Stack.TIF" maps to "stack_anal.tif" and "stack_anal.xls".
					String analYzedTiff = filenameOpenData.Replace(".tif", "") + "_anal.tif";
					
					string analYzedXLS = filenameOpenData.Replace(".tif", "") + "_anal.xls";
					
					// Both result files must exist; otherwise the stack stays in the plain
					// browsing state set above.
					if (File.Exists(analYzedTiff) &&
					    File.Exists(analYzedXLS))
					{
						Image bmp = null;
						try
						{
							// The file is read through an explicit read-only stream, and the decoded
							// image is copied into a new Bitmap before the stream is closed.
							using (FileStream fs = new FileStream(analYzedTiff, FileMode.Open, FileAccess.Read))
							{
								bmp = Image.FromStream(fs);
								bmpResultGlobal.bmpReResult = new Bitmap(bmp);
							}
						}
						catch (Exception e1)
						{
							// The message includes the exception text; returning here leaves the
							// buttons as enabled above and nothing read from the other result
							// files.
							MessageBox.Show(analYzedTiff + " is blocked by other application." +
							                "\n" + e1, "Error", MessageBoxButtons.OK,
							                MessageBoxIcon.Error);
							return;
						}

						// Red, green and core results are recreated at stack size rather than read
						// from disk; only the watershed labels come from a file.
						waterShedResultGlobal.waterShedResultGreen = imgMakeZero(xydim.Width, xydim.Height); //green = new int[xydim.Width, xydim.Height];
						waterShedResultGlobal.waterShedResultRed = imgMakeZero(xydim.Width, xydim.Height); //red = new int[xydim.Width, xydim.Height];
						
						// The labels come from "<name>_analWS.dat" beside the stack and are read
						// at stack size.
						waterShedResultGlobal.waterShedResult = readByteArrayFromFile(analYzedTiff.Replace("_anal.tif", "_analWS.dat"), xydim);
						
						waterShedResultGlobal.waterShedResultCore = imgMakeZero(xydim.Width, xydim.Height); //core = new int[xydim.Width, xydim.Height];
						// Boundaries are derived from the loaded labels, with 255 passed as the
						// value for boundary pixels.
						waterShedBoundaryGlobal.waterShedBoundary = getBoundary(waterShedResultGlobal.waterShedResult, xydim.Width, xydim.Height, 255); //wsBorder = getBoundary(waterShedResult, xydim.Width, xydim.Height, 255);
						
						// All frames are flattened into one byte array and then split into three
						// per-channel volumes; index 0 feeds the blue sum and index 2 the red sum.
						byte[] tiffBytes = ConvertBitmap(objBitmap, frameCount);
						int[,,] tiffChannel1 = ConvertChannels(tiffBytes, xydim.Height, xydim.Width, frameCount, 0);
						int[,,] tiffChannel2 = ConvertChannels(tiffBytes, xydim.Height, xydim.Width, frameCount, 1);
						int[,,] tiffChannel3 = ConvertChannels(tiffBytes, xydim.Height, xydim.Width, frameCount, 2);
						
						int[,] grayBlueTemp = getImageZSum(tiffChannel1, xydim, frameCount);
						// Each volume is dropped right after summing so it can be collected early;
						// as ints, a 512x512x30 volume takes 31,457,280 bytes.
						tiffChannel1 = null; //***
						int[,] grayGreenTemp = getImageZSum(tiffChannel2, xydim, frameCount);
						tiffChannel2 = null; //***
						int[,] grayRedTemp = getImageZSum(tiffChannel3, xydim, frameCount);
						tiffChannel3 = null; //***

							// If "<name>_anal.dat" exists, each line becomes one entry of the file
							// list; without it the list stays null.
							if (File.Exists(analYzedTiff.Replace("_anal.tif", "_anal.dat")))
							{
								fileNames.filenames = new ArrayList();
								System.IO.TextReader tr = new StreamReader(analYzedTiff.Replace("_anal.tif", "_anal.dat"));
								string input = null;
								while ( (input = tr.ReadLine()) != null)
								{
									fileNames.filenames.Add(input);
								}
								tr.Close();
							}
						
						//*********************
						//Read Excell *_Anal.xls
						SetNewCurrentCulture();

			            // Excel runs hidden while the sheet is read; the culture switched just
			            // above must be restored on both the failure and the success path.
			            Microsoft.Office.Interop.Excel.Application excelObj = null;
			            excelObj = new Microsoft.Office.Interop.Excel.ApplicationClass();
			            excelObj.Visible = false;
			            // The workbook is opened read-only.
			            Workbook excelWB = excelObj.Workbooks.Open(analYzedXLS, 0, true, 5, "", "", 
			                true, 
			                Microsoft.Office.Interop.Excel.XlPlatform.xlWindows, "\t", 
			                false, false, 0, true, 1, 0);
			            
			            // Worksheets are indexed from 1 in Excel, so this is the first sheet.
			            Worksheet excelSheet = (Worksheet)excelWB.Worksheets[1];

						// readExcelCell reports failure with false; the load then stops after
						// Excel is shut down.
						if (!readExcelCell(excelSheet))
						{
							MessageBox.Show("Could not read Excel file!", "Error",
							                MessageBoxButtons.OK, MessageBoxIcon.Error);
							
			        		// Collecting and waiting for finalizers first releases leftover
			        		// runtime wrappers, so the final releases below can free the COM
			        		// objects.
			        		GC.Collect();
			        		GC.WaitForPendingFinalizers();
							
							if (excelSheet != null)
							{
	        					if (Marshal.IsComObject(excelSheet)) Marshal.FinalReleaseComObject(excelSheet);
	        				}
				        	if (excelWB != null)
				        	{
				        		// Closing with false discards changes, and the sheet, workbook and
				        		// application are released in that order, inner objects before
				        		// Excel itself.
				        		excelWB.Close(false, Type.Missing, Type.Missing);
								if (Marshal.IsComObject(excelWB)) Marshal.FinalReleaseComObject(excelWB);
							}
				        	if (excelObj != null)
				        	{
				        		excelObj.Quit();
								if (Marshal.IsComObject(excelObj)) Marshal.FinalReleaseComObject(excelObj);
							}
							// Restored before returning so the rest of the program is back on the
							// previous culture.
							ResetCurrentCulture();

							return;
						}

			            // On success, the Excel instance stays running and is shown with the
			            // workbook open.
			            excelObj.Visible = true;

						//*********************
						ResetCurrentCulture();
						
						// The gray image combines the three z-sums, using the channel flags reset
						// above to all true.
						grayImageGlobal.grayImage = rgb2Gray(grayRedTemp, grayGreenTemp, grayBlueTemp, xydim, enabledChannels.Red, enabledChannels.Green, enabledChannels.Blue);
						grayBlueTemp = null; //***
						grayGreenTemp = null; //***
						grayRedTemp = null; //***
						
						// No focus plane is chosen yet for the loaded results.
						waterShedResultGlobal.focusPlane = null;
						
						// Enable buttons when data is loaded from storage
						btnShowResults.Enabled = true;
						// Results already exist, so Analyze stays off until a setting changes;
						// PerformClick then displays them at once.
						btnAnalyze.Enabled = false;
						btnBack.Enabled = true;
						btnBatch.Enabled = true;
						btnForward.Enabled = true;
						progressBar1.Enabled = false;
						btnSave.Enabled = false;
						btnShowResults.PerformClick();
					}
				}
		}
		
		/// <summary>
		/// Moves one frame back; at frame 0 nothing happens.
		/// </summary>
		private void btnBack_Click(object sender, System.EventArgs e)
		{
			if (frameIndex > 0)
			{
				frameIndex--;
				// The boundary overlay has one frame: it is drawn anew below instead.
				if (!wasMainDoubleClick)
					picShowData.Image.SelectActiveFrame(FrameDimension.Page, frameIndex);
				this.Text =
				"GARRILIN Acca - File: " + ofdOpenData.FileName + " (" +
				(frameIndex + 1) + "/" + frameCount + ")";
				
				// In overlay mode the picture box gets a newly drawn single-frame image for
				// frameIndex; both buttons are disabled and the form repainted while it is built.
				if (wasMainDoubleClick)
				{
					btnBack.Enabled = false;
					btnForward.Enabled = false;
					this.Refresh();
					picShowData.Image = createObjBitmapBoundaries(objectBitmapGlobal.objectBitmap,
					                                              waterShedResultGlobal.waterShedResult,
					                                              waterShedBoundaryGlobal.waterShedBoundary,
					                                              waterShedResultGlobal.waterShedResultRed,
					                                              waterShedResultGlobal.waterShedResultGreen,
					                                              xydim,
					                                              waterShedResultGlobal.focusPlane,
					                                              frameIndex);
					btnBack.Enabled = true;
					btnForward.Enabled = true;
					this.Refresh();
				}
				
				// currentImage must follow the displayed image, or later drawing would use the
				// previous frame's image.
				currentImage = (Bitmap)picShowData.Image;
				picShowData.Refresh();
			}
		}
		
		/// <summary>
		/// Moves one frame forward; with 30 frames it stops at index 29, titled "(30/30)".
		/// </summary>
		private void btnForward_Click(object sender, System.EventArgs e)
		{
			if (frameIndex < (frameCount - 1))
			{
				frameIndex++;
				this.Text =
				"GARRILIN Acca - File: " + ofdOpenData.FileName + " (" +
				(frameIndex + 1) + "/" + frameCount + ")";
				
				// The boundary overlay has one frame: it is drawn anew below instead.
				if (!wasMainDoubleClick)
					picShowData.Image.SelectActiveFrame(FrameDimension.Page, frameIndex);
				
				// Same overlay redraw as in Back, for the new frameIndex.
				if (wasMainDoubleClick)
				{
					btnBack.Enabled = false;
					btnForward.Enabled = false;
					this.Refresh();
					picShowData.Image = createObjBitmapBoundaries(objectBitmapGlobal.objectBitmap,
					                                              waterShedResultGlobal.waterShedResult,
					                                              waterShedBoundaryGlobal.waterShedBoundary,
					                                              waterShedResultGlobal.waterShedResultRed,
					                                              waterShedResultGlobal.waterShedResultGreen,
					                                              xydim,
					                                              waterShedResultGlobal.focusPlane,
					                                              frameIndex);
					btnBack.Enabled = true;
					btnForward.Enabled = true;
					this.Refresh();
				}
				
				// Keeps currentImage in step with the image now shown, as in Back.
				currentImage = (Bitmap)picShowData.Image;
				picShowData.Refresh();
			}
		}
		
		/// <summary>
		/// A sensitivity edit enables Analyze when results loaded from files are shown, or when the
		/// button already reads "Re-Analyze Data".
		/// </summary>
		private void textBoxSensitivity_TextChanged(object sender, EventArgs e)
		{
			// With "Analyze Data" and Show Results off, Analyze is already enabled by the load, so
			// only loaded results need this.
			if (btnAnalyze.Text.Equals("Analyze Data") && btnShowResults.Enabled)
			{
				btnAnalyze.Enabled = true;
			}
			if (btnAnalyze.Text.Equals("Re-Analyze Data"))
			{
				btnAnalyze.Enabled = true;
			}
			this.Refresh();
		}
		
		/// <summary>
		/// The numeric setting follows the same enabling rule as the sensitivity box.
		/// </summary>
		private void numericUpDown1_ValueChanged(object sender, EventArgs e)
		{
			if (btnAnalyze.Text.Equals("Analyze Data") && btnShowResults.Enabled)
			{
				btnAnalyze.Enabled = true;
			}
			if (btnAnalyze.Text.Equals("Re-Analyze Data"))
			{
				btnAnalyze.Enabled = true;
			}
			this.Refresh();
		}
		/// <summary>
		/// Editing the smallest-size field follows the same enabling rule.
		/// </summary>
		private void txtSmallest_TextChanged(object sender, EventArgs e)
		{
			if (btnAnalyze.Text.Equals("Analyze Data") && btnShowResults.Enabled)
			{
				btnAnalyze.Enabled = true;
			}
			if (btnAnalyze.Text.Equals("Re-Analyze Data"))
			{
				btnAnalyze.Enabled = true;
			}
			this.Refresh();
		}
		/// <summary>
		/// Toggling the blue channel follows the same enabling rule.
		/// </summary>
		private void blueChannelEnabled_CheckedChanged(object sender, EventArgs e)
		{
			if (btnAnalyze.Text.Equals("Analyze Data") && btnShowResults.Enabled)
			{
				btnAnalyze.Enabled = true;
			}
			if (btnAnalyze.Text.Equals("Re-Analyze Data"))
			{
				btnAnalyze.Enabled = true;
			}
			this.Refresh();
		}
		/// <summary>
		/// Toggling the green channel follows the same enabling rule.
		/// </summary>
		private void greenChannelEnabled_CheckedChanged(object sender, EventArgs e)
		{
			if (btnAnalyze.Text.Equals("Analyze Data") && btnShowResults.Enabled)
			{
				btnAnalyze.Enabled = true;
			}
			if (btnAnalyze.Text.Equals("Re-Analyze Data"))
			{
				btnAnalyze.Enabled = true;
			}
			this.Refresh();
		}
		/// <summary>
		/// Toggling the red channel follows the same enabling rule.
		/// </summary>
		private void redChannelEnabled_CheckedChanged(object sender, EventArgs e)
		{
			if (btnAnalyze.Text.Equals("Analyze Data") && btnShowResults.Enabled)
			{
				btnAnalyze.Enabled = true;
			}
			if (btnAnalyze.Text.Equals("Re-Analyze Data"))
			{
				btnAnalyze.Enabled = true;
			}
			this.Refresh();
		}
	}
}
