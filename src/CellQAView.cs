/*
 * Holds the shared state and helper types of the cell viewer form: a result file path for each run
 * built from its start time, a native watershed entry point, and many static holder classes whose
 * values parts of the form share instead of passing them as arguments. A zoom window pairs a
 * selector box, which shows a whole image, with a magnifier box. On each mouse move the selector
 * raises an event carrying its square, and the magnifier redraws that part of the image stretched
 * to its own size. A measurement record gathers shape, intensity, neighbour and channel values for
 * one segmented object, and a static list holds these records. Two small classes at the end work
 * with timestamps.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Collections;
using Excel = Microsoft.Office.Interop.Excel;

namespace CellQA4MI
{
    public partial class frmCellQA4MIViewer : Form
    {
        
        // Set the test (to get correct result files)
        private static string testId = Convert.ToString(DateTime.Now);
        /// <summary>
        /// The timestamp text is turned into a file name by replacing spaces and colons with
        /// underscores and dots and slashes with dashes, so each run writes to its own result file,
        /// in the results folder beside the program, named after its start time.
        /// </summary>
        static string path = System.IO.Path.Combine(System.IO.Path.Combine(Application.StartupPath, "results"), testId.Replace(' ', '_').Replace(':', '_').Replace('.', '-').Replace('/', '-') + ".txt");
        // FrameIndex is representing the plane with sharpest image, and it is set as a start value = 0
        private static int frameIndex = 0;
        
        /// <summary>
        /// Groups the native watershed call; xdim and ydim are passed with the flat int arrays so
        /// the native side knows the image layout.
        /// </summary>
        class Port
        {
            /// <summary>
            /// The DLL is loaded on the first call, so a missing DLL surfaces as
            /// DllNotFoundException there, not at startup; [In, Out] makes values written by the
            /// native routine into returnData and dmap visible in the managed arrays afterwards.
            /// </summary>
            [DllImport("WaterShedDll.dll", EntryPoint = "WaterShedAlgo")]
            public static extern void DllWaterShed([In, Out] int[] returnData, [In, Out] int[] dmap, int xdim, int ydim, int mindist);
        }

        // Class used for storing the names of the file used for later
        static class fileNames
        {
            /// <summary>
            /// Null until something assigns a list; the getter hands it back as is, so callers must
            /// check for null before enumerating.
            /// </summary>
            private static ArrayList m_filenames;

            public static ArrayList filenames
            {
                get { return m_filenames; }
                set { m_filenames = value; }
            }
        }

        // Class for storing the global images that has max value among images
        static class bmpResultGlobal
        {
            /// <summary>
            /// Like every holder here, this static field is shared by all instances of the form and
            /// keeps its value for the life of the process unless overwritten.
            /// </summary>
            private static Bitmap m_bmpReResult;

            public static Bitmap bmpReResult
            {
                get { return m_bmpReResult; }
                set { m_bmpReResult = value; }
            }
        }

        // Class for storing the watershed result in an global image
        static class objectBitmapGlobal
        {
            private static Bitmap m_objectBitmap;

            public static Bitmap objectBitmap
            {
                get { return m_objectBitmap; }
                set { m_objectBitmap = value; }
            }

            /// <summary>
            /// Kept separate from objectBitmap so the plain result and the boundary drawing can be
            /// swapped in and out independently.
            /// </summary>
            private static Bitmap m_objectBitmapBoundaries;

            public static Bitmap objectBitmapBoundaries
            {
                get { return m_objectBitmapBoundaries; }
                set { m_objectBitmapBoundaries = value; }
            }
        }

        // Class for storing the watershed result in an global integer array
        static class waterShedResultGlobal
        {
            /// <summary>
            /// Two-dimensional labels from the watershed step; null until the first segmentation
            /// stores them.
            /// </summary>
            private static int[,] m_waterShedResult;

            public static int[,] waterShedResult
            {
                get { return m_waterShedResult; }
                set { m_waterShedResult = value; }
            }

            private static int[,] m_waterShedResultGreen;

            public static int[,] waterShedResultGreen
            {
                get { return m_waterShedResultGreen; }
                set { m_waterShedResultGreen = value; }
            }

            private static int[,] m_waterShedResultRed;

            public static int[,] waterShedResultRed
            {
                get { return m_waterShedResultRed; }
                set { m_waterShedResultRed = value; }
            }

            private static int[,] m_waterShedResultCore;

            public static int[,] waterShedResultCore
            {
                get { return m_waterShedResultCore; }
                set { m_waterShedResultCore = value; }
            }

            /// <summary>
            /// One-dimensional, unlike the label arrays beside it.
            /// </summary>
            private static int[] m_focusPlane;

            public static int[] focusPlane
            {
                get { return m_focusPlane; }
                set { m_focusPlane = value; }
            }
        }

        // Class variable used for storing watershed boundaries in an global
        // integer array
        static class waterShedBoundaryGlobal
        {
            private static int[,] m_waterShedBoundary;

            public static int[,] waterShedBoundary
            {
                get { return m_waterShedBoundary; }
                set { m_waterShedBoundary = value; }
            }   
        }

        // Class for storing graysacle images in an global integer array
        static class grayImageGlobal
        {
            private static int[,] m_grayImage;

            public static int[,] grayImage
            {
                get { return m_grayImage; }
                set { m_grayImage = value; }
            }

            private static int[,] m_phaseContrastGrayImage;

            public static int[,] phaseContrastGrayImage
            {
                get { return m_phaseContrastGrayImage; }
                set { m_phaseContrastGrayImage = value; }
            }

            private static int[,] m_backgroundConversion;

            public static int[,] backgroundConversion
            {
                get { return m_backgroundConversion; }
                set { m_backgroundConversion = value; }
            }
        }

        // Class for storing the chosen option LOW/MEDIUM/HIGH regarding stain
        // sensitivity for the red channel
        static class sensitivityGlobal
        {
            /// <summary>
            /// Starts at 0 until a sensitivity choice is stored.
            /// </summary>
            private static int m_sensitivity;

            public static int sensitivity
            {
                get { return m_sensitivity; }
                set { m_sensitivity = value; }
            }
        }

        // Class for storing the global threshold value
        static class thresholdGlobal
        {
            private static int m_threshold;

            public static int threshold
            {
                get { return m_threshold; }
                set { m_threshold = value; }
            }
        }

        // Class for storing the global smallest value
        static class smallestGlobal
        {
            private static int m_smallest;

            public static int smallest
            {
                get { return m_smallest; }
                set { m_smallest = value; }
            }
        }

        // Class for storing the state (true/false) if the image is going to
        // be resegmented due to user changes of parameters or not
        static class userReDrawGlobal
        {
            /// <summary>
            /// Defaults to false, so nothing counts as a user-requested redraw until a caller sets
            /// it.
            /// </summary>
            private static bool m_userReDraw;

            public static bool userReDraw
            {
                get { return m_userReDraw; }
                set { m_userReDraw = value; }
            }
        }

        // Class for storing the scale ratio (originalImage width/downscaled image width)
        static class cellRatioGlobal
        {
            /// <summary>
            /// Starts at 0.0; for example an original width of 1024 over a downscaled width of 512
            /// gives 2.0.
            /// </summary>
            private static double m_cellRatio;

            public static double cellRatio
            {
                get { return m_cellRatio; }
                set { m_cellRatio = value; }
            }
        }

        // Class for storing which of the three channels Red, Green and Blue
        // to use in the analysis
        static class enabledChannels
        {
            /// <summary>
            /// All three channels start enabled, so analysis uses red, green and blue unless one is
            /// turned off.
            /// </summary>
            private static bool m_red = true;

            public static bool Red
            {
                get { return m_red; }
                set { m_red = value; }
            }

            private static bool m_green = true;

            public static bool Green
            {
                get { return m_green; }
                set { m_green = value; }
            }

            private static bool m_blue = true;

            public static bool Blue
            {
                get { return m_blue; }
                set { m_blue = value; }
            }
        }

        // Classe for storing the menues of the toolStrip Preprocessing,
        // Segmentation and Classification, as well as the Cell Analysis
        // method Level
        static class menuChecks
        {
            private static bool m_median = false;

            public static bool Median
            {
                get { return m_median; }
                set { m_median = value; }
            }

            private static bool m_mean = false;

            public static bool Mean
            {
                get { return m_mean; }
                set { m_mean = value; }
            }

            private static bool m_background = false;

            public static bool Background
            {
                get { return m_background; }
                set { m_background = value; }
            }

            private static bool m_phasecontrast = false;

            public static bool PhaseContrast
            {
                get { return m_phasecontrast; }
                set { m_phasecontrast = value; }
            }

            /// <summary>
            /// Kept as text starting at "LOW", so any comparison against it depends on the exact
            /// spelling and case.
            /// </summary>
            private static string m_measure = "LOW";

            public static string Measure
            {
                get { return m_measure; }
                set { m_measure = value; }
            }

            private static bool m_onlysegmentation = false;

            public static bool OnlySegmentation
            {
                get { return m_onlysegmentation; }
                set { m_onlysegmentation = value; }
            }

            private static bool m_edge = false;

            public static bool Edge
            {
                get { return m_edge; }
                set { m_edge = value; }
            }
        }

        /// <summary>
        /// Because dataMeasures is a struct, changing one entry means copying it out of the list,
        /// editing the copy and assigning it back; writing to a field of list[i] directly does not
        /// compile.
        /// </summary>
        private static class globalDataMeasures
        {
            private static List<dataMeasures> m_globalDataMeasures;

            public static List<dataMeasures> arrayDataMeasures
            {
                get { return m_globalDataMeasures; }
                set { m_globalDataMeasures = value; }
            }
        }

        public class ZoomForm : Form
        {
            private System.ComponentModel.Container components = null;

            /// <summary>
            /// objectBitmapGlobal.objectBitmap must be set before constructing this form, because
            /// InitializeComponent reads its size and would throw NullReferenceException on null.
            /// </summary>
            public ZoomForm()
            {
                //
                // Required for Windows Form Designer support
                //
                InitializeComponent();
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing && (components != null))
                {
                    components.Dispose();
                }
                base.Dispose(disposing);
            }

            /// <summary>
            /// Client width is the bitmap width plus 400: a 3 px margin, the selector, a 13 px gap
            /// to the 384 px magnifier and 3 px on the right; height is at least 390, which is 384
            /// plus 3 px above and below.
            /// </summary>
            private void InitializeComponent()
            {
                //
                // ZoomForm
                //
                this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
                this.ClientSize = new System.Drawing.Size(objectBitmapGlobal.objectBitmap.Size.Width + 394 + 6, Math.Max(objectBitmapGlobal.objectBitmap.Height + 6, 390));
                this.Text = "GARRILIN Acca - Zoom";
                this.Load += new System.EventHandler(this.ZoomForm_Load);
            }

            /// <summary>
            /// When no current image exists the form opens empty, with no selector or magnifier.
            /// </summary>
            private void ZoomForm_Load(System.Object sender, System.EventArgs e)
            {
                if (frmCellQA4MIViewer.currentImage != null)
                {
                    ZoomSelectorBox zoomSelectorBox = new ZoomSelectorBox();
                    // The image must be set before building the magnifier, because the
                    // ZoomPictureBox constructor copies the selector's Image reference at that
                    // moment.
                    zoomSelectorBox.Image = frmCellQA4MIViewer.currentImage;
                    ZoomPictureBox zoomPictureBox = new ZoomPictureBox(zoomSelectorBox);

                    this.Controls.Add(zoomSelectorBox);
                    zoomSelectorBox.Left = 3;
                    zoomSelectorBox.Top = 3;
                    // Sizing the selector exactly to the image makes mouse coordinates equal image
                    // pixel coordinates, which the magnifier uses as its source rectangle.
                    zoomSelectorBox.Width = zoomSelectorBox.Image.Width;
                    zoomSelectorBox.Height = zoomSelectorBox.Image.Height;
                    this.Controls.Add(zoomPictureBox);
                    // With the fixed 50 px selection drawn into 384 px, the magnifier enlarges
                    // about 7.68 times.
                    zoomPictureBox.Left = zoomSelectorBox.Image.Width + 13;
                    zoomPictureBox.Top = 3;
                    zoomPictureBox.Width = 384;
                    zoomPictureBox.Height = 384;
                }
            }
        }

        /// <summary>
        /// One record per segmented object, stored in the globalDataMeasures list; as a value type
        /// it is copied on every assignment or list read.
        /// </summary>
        private struct dataMeasures 
        {
            public Point CenterOfMass;
            public int Area;
            public double Roundness;
            public double FiltRound;
            public double FiltDiff;
            public double Appendage;
            public double Roughness;
            public double MedianApp;
            public double MaxApp;
            public int AppNumb;
            public double DensityRed;
            public double DensityGreen;
            public double DensityBlue;
            public double VarianceRed;
            public double VarianceGreen;
            public double VarianceBlue;
            public double Closest;
            public int Neighbors;
            public int SharedBound;
            public double GreenAreaRatio;
            public double GreenDiamRatio;
            public int GreenCellNumber;
            public double GreenAverageArea;
            public double RedAreaRatio;
            public double RedDiamRatio;
            public int RedCellNumber;
            public double RedAverageArea;
            public int FocusPlane;
            /// <summary>
            /// IsOut and IsSmall default to false in a new record, so an object is only flagged
            /// once code sets them.
            /// </summary>
            public bool IsOut;
            public bool IsSmall;
        }
    }

/*
==========================================================================================
  ZoomPictureBox 
==========================================================================================
 */

public class ZoomPictureBox : PictureBox
{
    /// <summary>
    /// Empty until the first ZoomRectangleChanged arrives, so nothing is magnified before the mouse
    /// moves over the selector.
    /// </summary>
    private Rectangle _zoomRectangle;
    private Image _originalImg;

    /// <summary>
    /// The selector's event keeps a reference to this box, so the magnifier stays reachable as long
    /// as the selector does.
    /// </summary>
    public ZoomPictureBox(ZoomSelectorBox zoomSelector)
    {
        _originalImg = zoomSelector.Image;
        zoomSelector.ZoomRectangleChanged += new ZoomSelectorBox.RectangleLocationChangedEventHandler(zoomSelector_ZoomRectangleChanged);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        // Stretches the selected source pixels over the whole control; a 50 by 50 source at
        // (75,55) fills the 384 by 384 box.
        e.Graphics.DrawImage(
            _originalImg,
            new Rectangle(0,0, this.Width, this.Height),
            _zoomRectangle.X,
            _zoomRectangle.Y,
            _zoomRectangle.Width,
            _zoomRectangle.Height,
            GraphicsUnit.Pixel);
    }

    private void zoomSelector_ZoomRectangleChanged(Rectangle zoomRectangle)
    {
        _zoomRectangle = zoomRectangle;
        // Refresh invalidates and repaints at once, so the magnified view follows the mouse
        // without waiting for the message queue.
        this.Refresh();
    }

    /// <summary>
    /// Background erasing is skipped because OnPaint covers the whole client area with the image,
    /// which avoids flicker between erase and draw.
    /// </summary>
    protected override void OnPaintBackground(PaintEventArgs pevent)
    {
    }
}

/*
==========================================================================================
  __ZoomSelectorBox__ 
==========================================================================================
 */
public class ZoomSelectorBox : PictureBox
{
    private bool _mouseOver;
    private Rectangle _zoomRectangle;

    public event RectangleLocationChangedEventHandler ZoomRectangleChanged;
    /// <summary>
    /// Receives the selection rectangle in the selector's own client coordinates.
    /// </summary>
    public delegate void RectangleLocationChangedEventHandler(Rectangle zoomRectangle);

    public ZoomSelectorBox()
    {
        // The selection stays a fixed 50 by 50 square; no shown code resizes it.
        _zoomRectangle = new Rectangle(0, 0, 50, 50);
        this.MouseMove += new MouseEventHandler(ZoomSelectorPictureBox_MouseMove);
        this.MouseLeave += new EventHandler(ZoomSelectorPictureBox_MouseLeave);
        this.MouseEnter += new EventHandler(ZoomSelectorPictureBox_MouseEnter);
    }

    protected override void OnPaintBackground(PaintEventArgs pevent)
    {
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);

        // The outline is drawn only while the cursor is over the box, on top of the image the base
        // PictureBox painting has already drawn.
        if (_mouseOver)
        {
            using (Pen opaquePen = new Pen(Color.LightGray, 3))
            {
                e.Graphics.DrawRectangle(opaquePen, _zoomRectangle);
            }
        }
    }

    private void ZoomSelectorPictureBox_MouseLeave(Object sender, EventArgs e)
    {
        _mouseOver = false;
        // Repainting after leaving clears the outline, since OnPaint now skips it.
        this.Refresh();
    }

    private void ZoomSelectorPictureBox_MouseEnter(Object sender, EventArgs e)
    {
        // No repaint here; the outline appears on the next mouse move, whose handler calls
        // Refresh.
        _mouseOver = true;
    }

    private void ZoomSelectorPictureBox_MouseMove(Object sender, MouseEventArgs e)
    {
        // Centers the square on the cursor: a cursor at (100,80) gives X = 100 − 25 = 75 and Y =
        // 80 − 25 = 55; near the left or top edge these become negative.
        _zoomRectangle.X = e.X - (_zoomRectangle.Width / 2);
        _zoomRectangle.Y = e.Y - (_zoomRectangle.Width / 2);

        // Without subscribers the event field is null, so the check avoids NullReferenceException
        // when no magnifier is attached.
        if (ZoomRectangleChanged != null)
        {
            ZoomRectangleChanged(_zoomRectangle);
        }

        this.Refresh();
    }
}

/// <summary>
/// Records one method's run: start is taken from the clock when the object is created, end is
/// supplied by the caller, and end minus start gives the elapsed time.
/// </summary>
class TestObject 
{
    public string methodname;
    /// <summary>
    /// The field initializer runs before the constructor body, so start is always the creation time
    /// and cannot be passed in.
    /// </summary>
    public DateTime start = DateTime.Now;
    public DateTime end;

    public TestObject(string methodname, DateTime end) 
    {
        this.methodname = methodname;
        this.end = end;
    
    }
}

/// <summary>
/// Holds a static method that writes the current time to the console.
/// </summary>
class Test {
    static void main(){

        Console.WriteLine("Test start at: " + DateTime.Now);

    }

}
}
