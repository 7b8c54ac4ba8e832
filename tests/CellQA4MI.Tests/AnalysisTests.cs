/*
 * Drives the main window as a user would, through FormDriver: MainWindow loads one of the stacks
 * as Select Data leaves it, Analyze clicks the analyze button and returns the result window that
 * opened, and Measures reads the cells of the last analysis from the form's static result holders
 * by reflection. Because those results are shared and static, each test reads them right after its
 * own analysis, and Dispose closes every form so later tests see no earlier windows in
 * Application.OpenForms. Some tests call private methods such as the labelling, the appendage
 * count and the mouse handlers directly with built input. MessageBoxes answers the message boxes a
 * step shows and keeps their texts for checking.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using static CellQA4MI.Tests.FormDriver;

namespace CellQA4MI.Tests
{
    /// <summary>
    /// The analysis jobs of the main window and its result window, on the small stacks in
    /// stacks/: three.tif holds three separate cells over two frames (the one at 46,18 is
    /// brightest in frame 2, the others in frame 1), touching.tif two touching cells, one.tif a
    /// single cell and grad.tif three cells on a background that rises from right to left.
    /// </summary>
    public class AnalysisTests : IDisposable
    {
        /// <summary>
        /// xUnit disposes the class after each test; closing every form here keeps the Last and
        /// Count lookups on Application.OpenForms in the next test from finding windows left by
        /// this one.
        /// </summary>
        public void Dispose()
        {
            CloseAllForms();
        }

        private static object CellAt(int x, int y)
        {
            // Single throws unless exactly one cell has this centre, so the coordinates must be
            // the exact centres of mass the analysis gives for three.tif.
            return Measures().Single(m => Measure<Point>(m, "CenterOfMass") == new Point(x, y));
        }

        [Fact]
        public void SelectedStackStepsThroughItsFrames()
        {
            frmCellQA4MIViewer form = MainWindow("three.tif");
            form.Button("btnForward").PerformClick();
            Assert.EndsWith("three.tif (2/2)", form.Text);
            // Forward on the last frame stays at 2/2 and does not wrap round to the first.
            form.Button("btnForward").PerformClick();
            Assert.EndsWith("(2/2)", form.Text);
            form.Button("btnBack").PerformClick();
            Assert.EndsWith("three.tif (1/2)", form.Text);
        }

        [Fact]
        public void AnalyzeFromTheMenuMeasuresTheCellsAndOpensTheResultWindow()
        {
            frmCellQA4MIViewer form = MainWindow("three.tif");
            form.Menu("analyze").PerformClick();
            // The result window is the viewer opened last, so it comes last in OpenForms.
            frmCellQA4MIViewer result = Application.OpenForms.OfType<frmCellQA4MIViewer>().Last();
            Assert.NotSame(form, result);
            Assert.StartsWith("GARRILIN Acca - Result of ", result.Text);
            Assert.Equal("Re-Analyze Data", result.Button("btnAnalyze").Text);
            Assert.Equal(3, Measures().Count);
            // After the run, saving and showing results are enabled and Analyze itself is disabled
            // on the main window.
            Assert.True(form.Button("btnSave").Enabled);
            Assert.True(form.Button("btnShowResults").Enabled);
            Assert.False(form.Button("btnAnalyze").Enabled);
        }

        [Theory]
        [InlineData("three.tif", 3, 0)]
        [InlineData("touching.tif", 2, 1)]
        [InlineData("one.tif", 1, 0)]
        public void EachCellIsFoundOnceWithItsNeighbours(string stack, int cells, int neighbours)
        {
            MainWindow(stack).Analyze();
            Assert.Equal(cells, Measures().Count);
            Assert.All(Measures(), m => Assert.Equal(neighbours, Measure<int>(m, "Neighbors")));
            // Areas are in pixels; the bounds only check that no cell was split or merged into
            // something far off its size.
            Assert.All(Measures(), m => Assert.InRange(Measure<int>(m, "Area"), 100, 700));
        }

        [Fact]
        public void EachCellTakesTheFrameItIsBrightestInAsFocusPlane()
        {
            MainWindow("three.tif").Analyze();
            // FocusPlane counts frames from 0, so the cells brightest in frame 1 give 0 and the
            // one at 46,18 gives 1.
            Assert.Equal(0, Measure<int>(CellAt(16, 16), "FocusPlane"));
            Assert.Equal(0, Measure<int>(CellAt(30, 46), "FocusPlane"));
            Assert.Equal(1, Measure<int>(CellAt(46, 18), "FocusPlane"));
        }

        /// <summary>
        /// Each row breaks one setting. A value that is not an integer gets the "integer range"
        /// message and an integer outside the range gets the "range" one. The last row has valid
        /// numbers but all channels off.
        /// </summary>
        [Theory]
        [InlineData("", "50", true, "Invalid sensitivity! Use integer range of 2...50.")]
        [InlineData("1", "50", true, "Invalid sensitivity! Use range of 2...50.")]
        [InlineData("6", "x", true, "Invalid smallest value! Use integer range of 2...9999.")]
        [InlineData("6", "10000", true, "Invalid smallest value! Use range of 2...9999.")]
        [InlineData("6", "50", false, "At least one of the channels must be selected for analysis!")]
        public void InvalidSettingsAreRefusedWithTheirMessage(string sensitivity, string smallest, bool channels, string message)
        {
            frmCellQA4MIViewer form = MainWindow("three.tif");
            form.Get<TextBox>("textBoxSensitivity").Text = sensitivity;
            form.Get<TextBox>("txtSmallest").Text = smallest;
            foreach (string channel in new[] { "red", "green", "blue" })
            {
                form.Get<CheckBox>(channel + "ChannelEnabled").Checked = channels;
            }
            using (MessageBoxes boxes = new MessageBoxes())
            {
                // No result window opens, so Analyze returns null; Assert.Single then proves
                // exactly one message was shown.
                Assert.Null(form.Analyze());
                Assert.StartsWith(message, Assert.Single(boxes.Texts));
            }
            Assert.False(form.Button("btnShowResults").Enabled);
            // The menu is enabled again after the refusal.
            Assert.True(form.Get<MenuStrip>("mainMenu").Enabled);
        }

        [Fact]
        public void ASecondAnalyzeClickDuringTheRunIsIgnored()
        {
            frmCellQA4MIViewer form = MainWindow("three.tif");
            bool clickedDuringRun = false;
            // A Windows Forms timer ticks only while messages are pumped, so a tick fires during
            // the run only when the analysis lets events through; a progress bar value under 100
            // marks the run as still going.
            using (Timer timer = new Timer { Interval = 1 })
            {
                timer.Tick += (sender, e) =>
                {
                    if (!clickedDuringRun && form.Get<ProgressBar>("progressBar1").Value < 100)
                    {
                        clickedDuringRun = true;
                        form.Button("btnAnalyze").PerformClick();
                    }
                };
                timer.Start();
                form.Analyze();
            }
            // Proves the second click really landed during the run.
            Assert.True(clickedDuringRun);
            // Only the main window and one result window exist, so the second click opened no
            // second analysis.
            Assert.Equal(2, Application.OpenForms.OfType<frmCellQA4MIViewer>().Count());
            Assert.Equal(3, Measures().Count);
        }

        [Fact]
        public void AStackWhoseRowsArePaddedIsAnalyzedAndDrawnLikeItsUnpaddedTwin()
        {
            // narrow.tif is three.tif without its two rightmost, empty columns: 62 pixels of 3
            // bytes fill no whole number of 4-byte words, so each bitmap row is padded.
            MainWindow("three.tif").Analyze();
            // Centres and areas are kept before narrow.tif replaces the shared results.
            Point[] centres = Measures().Select(m => Measure<Point>(m, "CenterOfMass")).ToArray();
            int[] areas = Measures().Select(m => Measure<int>(m, "Area")).ToArray();
            // new Bitmap copies the pixels, so the wide result survives the second analysis
            // replacing the shared bitmap.
            Bitmap wide = new Bitmap(Global<Bitmap>("bmpResultGlobal", "bmpReResult"));

            MainWindow("narrow.tif").Analyze();
            Assert.Equal(centres, Measures().Select(m => Measure<Point>(m, "CenterOfMass")));
            Assert.Equal(areas, Measures().Select(m => Measure<int>(m, "Area")));
            Bitmap narrow = Global<Bitmap>("bmpResultGlobal", "bmpReResult");
            // A row of 62 pixels is 186 bytes, which pads to a 188-byte stride; the comparison
            // covers only the 62 columns both images have.
            Assert.Equal(62, narrow.Width);
            for (int y = 0; y < 64; y++)
            {
                for (int x = 0; x < 62; x++)
                {
                    Assert.Equal(wide.GetPixel(x, y), narrow.GetPixel(x, y));
                }
            }
        }

        [Fact]
        public void LabellingKeepsAnObjectWholeWhenItsLabelsMergeMoreThanOnce()
        {
            // Read row by row, the larger object first shows up as three separate runs: top right,
            // row 1 left and row 1 middle. They meet only in rows 2 and 3, so its labels merge
            // more than once. The top-row pair touches it only diagonally and stays a separate
            // object.
            string[] rows = { "011011", "100101", "101111", "111100" };
            int[,] image = new int[4, 6];
            for (int y = 0; y < 4; y++)
            {
                for (int x = 0; x < 6; x++)
                {
                    image[y, x] = rows[y][x] - '0';
                }
            }
            int[,] expected =
            {
                { 0, 1, 1, 0, 2, 2 },
                { 2, 0, 0, 2, 0, 2 },
                { 2, 0, 2, 2, 2, 2 },
                { 2, 2, 2, 2, 0, 0 },
            };
            // A window without a stack is enough to call the private labelling method; labels are
            // numbered in order of first appearance.
            Assert.Equal(expected, (int[,])MainWindow(null).Call("conlab2d", image, 6, 4, 4));
        }

        [Fact]
        public void AppendagesAreRunsOfThreeToSixRadiiWellAboveTheCore()
        {
            double[] radii = Enumerable.Repeat(10.0, 40).ToArray();
            double[] core = Enumerable.Repeat(10.0, 40).ToArray();
            // Four raised radii in a row fall inside the three-to-six run length, so they count.
            radii[5] = radii[6] = radii[7] = radii[8] = 20; // an appendage
            radii[20] = radii[21] = 20; // too short to be one
            // The two-radius run is too short, so the count is 1.
            Assert.Equal(1, (int)MainWindow(null).Call("getAppendageNumber", radii, core));
        }

        [Fact]
        public void AnalyzeWithoutDataSaysSo()
        {
            frmCellQA4MIViewer form = MainWindow(null);
            // Clearing the shared bitmap removes the data the handler looks for; the button is
            // enabled by hand because LoadStack is what normally enables it.
            SetGlobal("bmpResultGlobal", "bmpReResult", null);
            form.Button("btnAnalyze").Enabled = true;
            using (MessageBoxes boxes = new MessageBoxes())
            {
                form.Button("btnAnalyze").PerformClick();
                Assert.Equal("No data selected!", Assert.Single(boxes.Texts));
            }
        }

        [Theory]
        [InlineData("median")]
        [InlineData("mean")]
        [InlineData("edgeEnhancement")]
        [InlineData("phaseContrastConversion")]
        public void EachPreprocessingOptionStillFindsTheCells(string option)
        {
            frmCellQA4MIViewer form = MainWindow("three.tif");
            // Choosing some options shows a message; answering it lets the menu click return.
            using (new MessageBoxes())
            {
                form.Menu(option).PerformClick();
                Assert.True(form.Menu(option).Checked);
                form.Analyze();
            }
            Assert.Equal(3, Measures().Count);
        }

        [Fact]
        public void BackgroundCompensationSeparatesTheCellsOnAnUnevenBackground()
        {
            frmCellQA4MIViewer form = MainWindow("grad.tif");
            form.Analyze();
            // Without compensation the rising background joins the three cells into one object,
            // and the display item stays disabled because that step did not run.
            Assert.Single(Measures());
            Assert.False(form.Menu("displayBackgroundCompensation").Enabled);

            // A fresh window starts from default menu settings before compensation is switched on.
            form = MainWindow("grad.tif");
            form.Menu("backgroundCompensation").PerformClick();
            form.Analyze();
            Assert.Equal(3, Measures().Count);
            form.Menu("displayBackgroundCompensation").PerformClick();
            Assert.Contains(Application.OpenForms.Cast<Form>(), f => f.Text.StartsWith("GARRILIN Acca - Background compensation of "));
        }

        [Fact]
        public void OnlySegmentationGivesEachCellItsOwnPositionAndNoMeasures()
        {
            frmCellQA4MIViewer form = MainWindow("three.tif");
            form.Menu("onlySegmentation").PerformClick();
            form.Analyze();
            Assert.Equal(3, Measures().Count);
            // Only segmentation still gives each cell its own area and focus plane; Roundness -1
            // marks measures that were not taken.
            Assert.Equal(185, Measure<int>(CellAt(16, 16), "Area"));
            Assert.Equal(1, Measure<int>(CellAt(46, 18), "FocusPlane"));
            Assert.All(Measures(), m => Assert.Equal(-1, Measure<double>(m, "Roundness")));
        }

        [Fact]
        public void LevelItemsActAsRadioItemsAndSetTheLevel()
        {
            frmCellQA4MIViewer form = MainWindow("one.tif");
            // Checking high clears low and medium, as radio items do.
            form.Menu("high").PerformClick();
            Assert.False(form.Menu("low").Checked);
            Assert.False(form.Menu("medium").Checked);
            frmCellQA4MIViewer result = form.Analyze();
            // The chosen level reaches the shared menuChecks holder as "HIGH", and the result
            // window opens with the same item checked.
            Assert.Equal("HIGH", Global<string>("menuChecks", "Measure"));
            Assert.True(result.Menu("high").Checked);
        }

        [Fact]
        public void ClickNearACellCentreShowsItsMeasuresInTheTooltip()
        {
            frmCellQA4MIViewer form = MainWindow("three.tif");
            // The result window from Analyze is closed, so the window found next is the one
            // displayResult opens.
            form.Analyze().Dispose();
            form.Menu("displayResult").PerformClick();
            frmCellQA4MIViewer result = Application.OpenForms.OfType<frmCellQA4MIViewer>().Last();
            Assert.NotSame(form, result);

            // The click at 48,20 is two pixels off the centre 46,18 in each axis and still selects
            // that cell.
            result.Call("picShowData_MouseClick", result.Get<PictureBox>("picShowData"), Mouse(48, 20));
            ToolTip tip = result.Get<ToolTip>("toolTip1");
            Assert.Equal("Analysis", tip.ToolTipTitle);
            // Mono keeps the text shown in its tooltip window.
            string text = ((Control)typeof(ToolTip).GetField("tooltip_window", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tip)).Text;
            // The tooltip shows the focus plane from 1, so FocusPlane 1 appears as 2.
            Assert.Contains("X:  46\nY:  18\nFocus Plane:  2", text);
        }

        [Fact]
        public void ViewMenuOpensTheWindowsOfTheStepsThatRan()
        {
            frmCellQA4MIViewer form = MainWindow("three.tif");
            using (new MessageBoxes())
            {
                // Phase-contrast conversion is switched on first so that its display window can
                // open after the run.
                form.Menu("phaseContrastConversion").PerformClick();
            }
            form.Analyze();
            // Background compensation did not run, so its display item stays disabled.
            Assert.False(form.Menu("displayBackgroundCompensation").Enabled);
            foreach (string item in new[] { "threshold", "core", "displayPhaseContrastConversion", "zoom" })
            {
                form.Menu(item).PerformClick();
            }
            string[] titles = Application.OpenForms.Cast<Form>().Select(f => f.Text).ToArray();
            Assert.Contains("GARRILIN Acca - Zoom", titles);
            foreach (string title in new[] { "Segmentation result of ", "Segmentation core result of ", "Phase-contrast conversion of " })
            {
                // Each step's window title ends with the full path of the stack.
                Assert.Contains("GARRILIN Acca - " + title + StackPath("three.tif"), titles);
            }
            Bitmap segmentation = (Bitmap)Application.OpenForms.OfType<frmCellQA4MIViewer>()
                .Single(f => f.Text.Contains("Segmentation result")).Get<PictureBox>("picShowData").Image;
            // The segmentation image is grey inside a cell and black on the background.
            Assert.Equal(Color.FromArgb(128, 128, 128), segmentation.GetPixel(16, 16));
            Assert.Equal(Color.FromArgb(0, 0, 0), segmentation.GetPixel(5, 60));
        }

        [Fact]
        public void DoubleClickDrawsTheBoundariesOfTheCurrentFrameAndSteppingRedrawsThem()
        {
            // dim is the colour expected at a cell centre left unmarked. A cell's centre differs
            // from it only in the frame that is its focus plane: 16,16 in frame 1 and 46,18 in
            // frame 2.
            Color dim = Color.FromArgb(110, 100, 90);
            frmCellQA4MIViewer form = MainWindow("three.tif");
            form.Analyze();
            PictureBox picture = form.Get<PictureBox>("picShowData");
            form.Call("picShowData_MouseDoubleClick", picture, Mouse(0, 0, MouseButtons.Left, 2));
            Bitmap overlay = (Bitmap)picture.Image;
            Assert.Equal(Color.DeepPink.ToArgb(), overlay.GetPixel(0, 0).ToArgb());
            Assert.NotEqual(dim, overlay.GetPixel(16, 16));
            Assert.Equal(dim, overlay.GetPixel(46, 18));

            // Stepping to frame 2 redraws the overlay for that frame, so the marked and unmarked
            // cells swap.
            form.Button("btnForward").PerformClick();
            Assert.EndsWith("(2/2)", form.Text);
            overlay = (Bitmap)picture.Image;
            Assert.Equal(dim, overlay.GetPixel(16, 16));
            Assert.NotEqual(dim, overlay.GetPixel(46, 18));

            // Drawing the overlay logs to one file a run, in a results folder beside the program.
            string log = form.Get<string>("path");
            Assert.Equal(Path.Combine(Application.StartupPath, "results"), Path.GetDirectoryName(log));
            Assert.True(File.Exists(log));
        }

        [Fact]
        public void DrawingOnTheResultAndReAnalyzingMeasuresTheCorrectedCells()
        {
            frmCellQA4MIViewer result = MainWindow("touching.tif").Analyze();
            PictureBox picture = result.Get<PictureBox>("picShowData");
            // The left button draws background: a line across the left cell cuts it in two.
            result.Call("picShowData_MouseDown", picture, Mouse(22, 14));
            // Moves in two-pixel steps down x = 22 from y = 14 to 50, drawing a background line
            // through the left cell.
            for (int y = 16; y <= 50; y += 2)
            {
                result.Call("picShowData_MouseMove", picture, Mouse(22, y));
            }
            result.Call("picShowData_MouseUp", picture, Mouse(22, 50));
            // Drawing on the result enables Re-Analyze.
            Assert.True(result.Button("btnAnalyze").Enabled);

            result.Button("btnAnalyze").PerformClick();
            // The cut splits the left cell in two, so the two touching cells become three.
            Assert.Equal(3, Measures().Count);
            Assert.True(Global<bool>("userReDrawGlobal", "userReDraw"));

            // The third measure, in label order, is double-clicked at its centre. The first
            // double-click marks it small and the second unmarks it.
            Point centre = Measure<Point>(Measures()[2], "CenterOfMass");
            result.Call("picShowData_MouseDoubleClick", picture, Mouse(centre.X, centre.Y, MouseButtons.Left, 2));
            Assert.True(Measure<bool>(Measures()[2], "IsSmall"));
            result.Call("picShowData_MouseDoubleClick", picture, Mouse(centre.X, centre.Y, MouseButtons.Left, 2));
            Assert.False(Measure<bool>(Measures()[2], "IsSmall"));
        }
    }
}
