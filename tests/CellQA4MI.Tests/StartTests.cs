/*
 * Checks the main window's state right after Show: only data selection and batch are enabled, and
 * the analyze button shows its starting caption.
 */
using Xunit;

namespace CellQA4MI.Tests
{
    public class StartTests
    {
        [Fact]
        public void MainWindowStartsWithOnlySelectDataAndBatchEnabled()
        {
            // Disposed at the end of the block, so no window outlives the test.
            using (var form = new frmCellQA4MIViewer())
            {
                form.Show();
                Assert.True(form.Button("btnSelectData").Enabled);
                Assert.True(form.Button("btnBatch").Enabled);
                Assert.False(form.Button("btnAnalyze").Enabled);
                Assert.False(form.Button("btnSave").Enabled);
                Assert.False(form.Button("btnShowResults").Enabled);
                Assert.Equal("Analyze Data", form.Button("btnAnalyze").Text);
            }
        }
    }
}
