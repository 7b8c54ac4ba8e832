/*
 * Exercises saving, reopening and the batch end to end. Each test copies a sample stack into its
 * own temporary folder, loads and analyzes it in a main window, then drives the form's save and
 * read methods either through its buttons or by name. It then checks the files written and what
 * reading them back restores. Dialogs and message boxes are answered by helper scopes, so tests
 * can assert on the texts shown. Dispose closes the forms before removing the folder.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;
using Xunit;
using static CellQA4MI.Tests.FormDriver;

namespace CellQA4MI.Tests
{
    /// <summary>
    /// Saving, reopening and the batch, through the form's own methods behind their dialogs,
    /// with Excel's stand-in. Stacks are copied to a temporary folder whose name has capitals.
    /// </summary>
    public class SaveTests : IDisposable
    {
        /// <summary>
        /// A new GUID formatted with "n" gives 32 hex digits without hyphens; xUnit builds a new
        /// instance for every test, so each test writes into a folder of its own.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "CellQA4MI-" + Guid.NewGuid().ToString("n"));

        public SaveTests()
        {
            // The folder must exist before Analyzed copies into it, or File.Copy throws
            // DirectoryNotFoundException.
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            CloseAllForms();
            // The recursive delete removes the copied stacks and every file the test saved.
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Copies the named stack into the test folder, so anything saved from it lands there,
        /// loads it into a fresh main window, runs the analysis and disposes what Analyze returns.
        /// </summary>
        private frmCellQA4MIViewer Analyzed(string stack)
        {
            string copy = Path.Combine(folder, stack);
            // File.Copy refuses to overwrite, so each stack name can be analyzed only once per
            // test.
            File.Copy(StackPath(stack), copy);
            frmCellQA4MIViewer form = MainWindow(null);
            form.LoadStack(copy);
            form.Analyze().Dispose();
            return form;
        }

        /// <summary>Sheet 1 of a saved workbook, opened as the program opens it.</summary>
        private static Worksheet Open(string file)
        {
            // Opened read-only with a tab delimiter, matching the tab-separated text the other
            // tests split; worksheet indexes start at 1.
            Workbook book = new ApplicationClass().Workbooks.Open(file, 0, true, 5, "", "", true, XlPlatform.xlWindows, "\t", false, false, 0, true, 1, 0);
            return (Worksheet)book.Worksheets[1];
        }

        [Fact]
        public void SaveUnderAnotherNameKeepsTheImageAndWritesTheLabelFileBesideIt()
        {
            frmCellQA4MIViewer form = Analyzed("one.tif");
            string image = Path.Combine(folder, "result.tif");
            // These two paths answer the form's save dialogs for the image and the sheet.
            using (new FileDialogs(image, Path.Combine(folder, "result.xls")))
            using (MessageBoxes boxes = new MessageBoxes())
            {
                form.Button("btnSave").PerformClick();
                // No message box means the save reported no error.
                Assert.Empty(boxes.Texts);
            }
            using (Image saved = Image.FromFile(image))
            {
                Assert.Equal(new Size(64, 64), saved.Size);
            }
            // The label file takes the image's base name plus "WS.dat" and sits beside it; a 64 by
            // 64 image gives 4096 bytes, one per pixel.
            Assert.Equal(64 * 64, new FileInfo(Path.Combine(folder, "resultWS.dat")).Length);
            Assert.True(File.Exists(Path.Combine(folder, "result.xls")));
        }

        [Fact]
        public void AFailedSheetSaveSaysSoAndRestoresTheCulture()
        {
            frmCellQA4MIViewer form = Analyzed("one.tif");
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // German culture writes decimals with a comma, so the save has to switch culture and
            // put it back even when it fails.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                using (MessageBoxes boxes = new MessageBoxes())
                {
                    // The "missing" subfolder is never created, so the write fails and saveExcel
                    // returns false.
                    Assert.False((bool)form.Call("saveExcel", Path.Combine(folder, "missing", "one_anal.xls"), 1));
                    Assert.StartsWith("Could not save Excel file!", Assert.Single(boxes.Texts));
                }
                // Still de-DE after the failure shows the method restored the culture it found.
                Assert.Equal("de-DE", Thread.CurrentThread.CurrentCulture.Name);
            }
            finally
            {
                // Restores the thread's own culture so later tests on this thread are not
                // affected.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void SavedLabelFileReadsBackWithItsRedAndGreenFlags()
        {
            frmCellQA4MIViewer form = Analyzed("three.tif");
            int[,] labels = Global<int[,]>("waterShedResultGlobal", "waterShedResult");
            // Cloned because reading the file back refills these same global arrays, which are
            // fetched again after the read.
            int[,] red = (int[,])Global<int[,]>("waterShedResultGlobal", "waterShedResultRed").Clone();
            int[,] green = (int[,])Global<int[,]>("waterShedResultGlobal", "waterShedResultGreen").Clone();
            string file = Path.Combine(folder, "three_analWS.dat");
            Assert.True((bool)form.Call("writeIntArrayToFile", file, labels, new Size(64, 64)));

            int[,] read = (int[,])form.Call("readByteArrayFromFile", file, new Size(64, 64));
            int[,] readRed = Global<int[,]>("waterShedResultGlobal", "waterShedResultRed");
            int[,] readGreen = Global<int[,]>("waterShedResultGlobal", "waterShedResultGreen");
            int flagged = 0;
            for (int y = 0; y < 64; y++)
            {
                for (int x = 0; x < 64; x++)
                {
                    // A cell pixel reads back as 255 and background as 0; red flags read as 100
                    // and green as 150, only inside cells. A cell pixel flagged red but not green
                    // reads 255, 100 and 0.
                    bool cell = labels[y, x] > 0;
                    Assert.Equal(cell ? 255 : 0, read[y, x]);
                    Assert.Equal(cell && red[y, x] > 0 ? 100 : 0, readRed[y, x]);
                    Assert.Equal(cell && green[y, x] > 0 ? 150 : 0, readGreen[y, x]);
                    flagged += cell && red[y, x] > 0 && green[y, x] > 0 ? 1 : 0;
                }
            }
            // Requiring over 100 pixels carrying both flags keeps the check from passing on an
            // image with no flags.
            Assert.True(flagged > 100);
        }

        [Fact]
        public void SavedSheetReadsBackIntoTheSameMeasuresAndSettings()
        {
            string copy = Path.Combine(folder, "touching.tif");
            File.Copy(StackPath("touching.tif"), copy);
            frmCellQA4MIViewer form = MainWindow(null);
            form.LoadStack(copy);
            // Every setting is moved off its default, so reopening has to restore each one from
            // the sheet.
            form.Get<TextBox>("textBoxSensitivity").Text = "8";
            form.Get<TextBox>("txtSmallest").Text = "30";
            form.Get<NumericUpDown>("numericUpDown1").Value = 2;
            form.Get<CheckBox>("blueChannelEnabled").Checked = false;
            form.Menu("median").PerformClick();
            form.Menu("medium").PerformClick();
            form.Analyze().Dispose();
            // Snapshot of the measures before saving, compared against what the reopened window
            // reads.
            object[] saved = Measures().ToArray();
            string sheet = Path.Combine(folder, "touching_anal.xls");
            Assert.True((bool)form.Call("saveExcel", sheet, 1));
            // The second line, column 42, holds the stack's base name without extension.
            Assert.Equal("touching", File.ReadAllLines(sheet)[1].Split('\t')[42]);

            frmCellQA4MIViewer reopened = MainWindow(null);
            Assert.True((bool)reopened.Call("readExcelCell", Open(sheet)));
            Assert.Equal(saved.Length, Measures().Count);
            for (int i = 0; i < saved.Length; i++)
            {
                foreach (string field in new[] { "CenterOfMass", "Area", "FocusPlane", "Neighbors", "SharedBound", "IsSmall", "IsOut", "RedCellNumber" })
                {
                    Assert.Equal(Measure<object>(saved[i], field), Measure<object>(Measures()[i], field));
                }
                // Doubles are compared to 9 decimal places because the text round trip may drop
                // trailing digits.
                Assert.Equal(Measure<double>(saved[i], "Roundness"), Measure<double>(Measures()[i], "Roundness"), 9);
                Assert.Equal(Measure<double>(saved[i], "DensityRed"), Measure<double>(Measures()[i], "DensityRed"), 9);
            }
            Assert.Equal("8", reopened.Get<TextBox>("textBoxSensitivity").Text);
            Assert.Equal("30", reopened.Get<TextBox>("txtSmallest").Text);
            Assert.Equal(2, reopened.Get<NumericUpDown>("numericUpDown1").Value);
            Assert.False(reopened.Get<CheckBox>("blueChannelEnabled").Checked);
            Assert.True(reopened.Menu("median").Checked);
            Assert.True(reopened.Menu("medium").Checked);
            // Only median and medium are checked after reopening; low is left unchecked.
            Assert.False(reopened.Menu("low").Checked);
        }

        [Theory]
        [InlineData(1, 1, "INVALID!", "The Excel batch mode worksheet has been corrupted!")]
        [InlineData(12, 79, "1.9", "This Acca version is not compatible with the Excel file!")]
        [InlineData(12, 79, null, "This Acca version is not compatible with the Excel file!")]
        public void MarkedOrOlderSheetIsRefusedWithItsMessage(int row, int column, string value, string message)
        {
            frmCellQA4MIViewer form = Analyzed("one.tif");
            string sheet = Path.Combine(folder, "one_anal.xls");
            form.Call("saveExcel", sheet, 1);
            Worksheet opened = Open(sheet);
            // Only the open, in-memory sheet is changed; the saved file stays as written.
            opened.Cells[row, column] = value;
            using (MessageBoxes boxes = new MessageBoxes())
            {
                Assert.False((bool)form.Call("readExcelCell", opened));
                // A refused sheet makes readExcelCell return false with exactly one message.
                Assert.Equal(message, Assert.Single(boxes.Texts));
            }
        }

        [Fact]
        public void CombinedSheetHoldsTheRowsOfEveryStackOfTheBatch()
        {
            frmCellQA4MIViewer form = null;
            foreach (string stack in new[] { "three.tif", "touching.tif" })
            {
                form = Analyzed(stack);
                // Each stack's own sheet is saved beside its copy before the batch combines them.
                form.Call("saveExcel", Path.Combine(folder, stack.Replace(".tif", "_anal.xls")), 1);
            }
            string combined = Path.Combine(folder, "all.xls");
            string[] stacks = { Path.Combine(folder, "three.tif"), Path.Combine(folder, "touching.tif") };
            using (MessageBoxes boxes = new MessageBoxes())
            {
                Assert.True((bool)form.Call("writeExcelAll", combined, stacks));
                Assert.Empty(boxes.Texts);
            }

            string[][] rows = File.ReadAllLines(combined).Select(line => line.Split('\t')).ToArray();
            Assert.Equal("Structure", rows[1][0]);
            // In the combined sheet, column 42 holds the full stack path; three.tif adds
            // structures 1 to 3 and touching.tif adds 1 and 2, in that order.
            Assert.Equal(new[] { "1", "2", "3" }, rows.Where(r => r[42] == stacks[0]).Select(r => r[0]));
            Assert.Equal(new[] { "1", "2" }, rows.Where(r => r[42] == stacks[1]).Select(r => r[0]));
        }

        [Fact]
        public void QuitAsksToSaveUnsavedResultsFirst()
        {
            frmCellQA4MIViewer form = Analyzed("one.tif");
            // An enabled Save button after analysis means there are unsaved results.
            Assert.True(form.Button("btnSave").Enabled);
            using (MessageBoxes boxes = new MessageBoxes(DialogResult.No))
            {
                form.Button("btnQuit").PerformClick();
                // After No to the save question, the form reports the results were not saved and
                // then closes.
                Assert.Equal(new[] { "Do you want to save the results?", "The results were not saved." }, boxes.Texts);
            }
            Assert.True(form.IsDisposed);
        }
    }
}
