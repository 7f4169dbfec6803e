/*
 * Drives the sound-analysis window through its private fields and handlers using the Window
 * helper. It covers preset defaults, peak analysis and the results grid, the recording guard, tab
 * toggling, the About box and saved port settings. Wave files come from Window.MakeWave, so a
 * sample index divided by 44100 gives its time in seconds. The peak-search rules are checked
 * directly on Form1's getMax and getMaxReverse, on a form that is never shown.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SoundPatternRecognizer;
using WaveReaderDLL;
using Xunit;

namespace Tests
{
    public class SoundTests
    {
        // Analyses a file as a finished recording does, keeping earlier rows (File > Open clears them first).
        private static void Analyze(Window window, string path)
        {
            // The same open stream is passed both wrapped in a WaveReader and on its own, matching
            // the handler's two parameters.
            FileStream stream = File.OpenRead(path);
            window.Call("AnalyzeWave", new WaveReader(stream), stream);
        }

        [Fact]
        public void OpensWithPreset1AndTheSerialTab()
        {
            using (var window = new Window())
            {
                // Index 1 is the preset that the next test expects to fill in 0.025, 0.009 and
                // 243.
                Assert.Equal(1, window.Get<ComboBox>("presetComboBox").SelectedIndex);
                Assert.Equal("0.025", window.Get<TextBox>("referenceTextBox").Text);
                Assert.Equal("243", window.Get<TextBox>("noteTextBox").Text);
                Assert.Same(window.Get<TabPage>("serialTab"), window.Get<TabControl>("tabs").SelectedTab);
            }
        }

        [Fact]
        public void EachPresetFillsReferenceDetailAndNote()
        {
            using (var window = new Window())
            {
                var expected = new[] { "0.025 0.009 249", "0.025 0.009 243", "0.005 0.009 242", "0.038 0.009 248" };
                for (int preset = 0; preset < expected.Length; preset++)
                {
                    // Setting SelectedIndex runs the combo box's change handling, which fills the
                    // three boxes read back below.
                    window.Get<ComboBox>("presetComboBox").SelectedIndex = preset;
                    string boxes = string.Join(" ", new[] { "referenceTextBox", "detailTextBox", "noteTextBox" }.Select(name => window.Get<TextBox>(name).Text));
                    Assert.Equal(expected[preset], boxes);
                }
            }
        }

        [Fact]
        public void AnalysisFindsBothPeaksAndAddsARowWithTheMean()
        {
            using (var window = new Window())
            {
                // Preset 1: reference 0.025 s. Peaks 0.1 s apart score 1.23 * 0.075^2 = 0.007.
                Analyze(window, Window.MakeWave(Tuple.Create(4410, (short)20000), Tuple.Create(8820, (short)15000)));
                // Sample 4410 is 0.1 s and sample 8820 is 0.2 s. The score uses the gap minus the
                // reference, 0.1 - 0.025 = 0.075, and 1.23 * 0.005625 = 0.0069 rounds to 0.007.
                Assert.Equal("0.1", window.Get<MaskedTextBox>("firstPeakTimeBox").Text);
                Assert.Equal("0.2", window.Get<MaskedTextBox>("secondPeakTimeBox").Text);
                Assert.Equal("0.007", window.Get<MaskedTextBox>("scoreMaskedBox").Text);

                // A louder peak before the first one is taken as the second: 0.05 s apart scores 0.001.
                Analyze(window, Window.MakeWave(Tuple.Create(2205, (short)12000), Tuple.Create(4410, (short)20000), Tuple.Create(8820, (short)9000)));
                // The 12000 at sample 2205 beats the 9000 at sample 8820, so the second peak is at
                // 0.05 s. Then 0.05 - 0.025 = 0.025, and 1.23 * 0.000625 = 0.00077 rounds to
                // 0.001.
                Assert.Equal("0.05", window.Get<MaskedTextBox>("secondPeakTimeBox").Text);
                var grid = window.Get<DataGridView>("dataGrid");
                Assert.Equal(2, grid.Rows.Count);
                // In cell order, the row holds its number, the first peak time, the second peak
                // time and the score.
                Assert.Equal(new object[] { 2, 0.1, 0.05, 0.001 }, grid.Rows[1].Cells.Cast<DataGridViewCell>().Select(cell => cell.Value));
                // The mean covers both rows: (0.007 + 0.001) / 2 = 0.004.
                Assert.Equal("0.004", window.Get<TextBox>("meanTextBox").Text);

                // Removing the first row, picked with the mouse, leaves the second row's score as the mean.
                var cell0 = grid.GetCellDisplayRectangle(0, 0, false);
                // Coordinates two pixels inside cell (0,0) make the click select the first row,
                // which the remove handler then deletes.
                window.Call("SelectGridRow", grid, new MouseEventArgs(MouseButtons.Left, 1, cell0.X + 2, cell0.Y + 2, 0));
                window.Call("RemoveRowAndRecalculate", null, EventArgs.Empty);
                Assert.Equal(1, grid.Rows.Count);
                Assert.Equal("0.001", window.Get<TextBox>("meanTextBox").Text);

                // A click below the rows removes nothing; removing the last row leaves no mean.
                window.Call("SelectGridRow", grid, new MouseEventArgs(MouseButtons.Left, 1, 5, grid.Height - 5, 0));
                // The click five pixels above the grid's bottom edge falls below the single
                // remaining row, so nothing is selected and the count stays at 1.
                window.Call("RemoveRowAndRecalculate", null, EventArgs.Empty);
                Assert.Equal(1, grid.Rows.Count);
                window.Call("SelectGridRow", grid, new MouseEventArgs(MouseButtons.Left, 1, cell0.X + 2, cell0.Y + 2, 0));
                window.Call("RemoveRowAndRecalculate", null, EventArgs.Empty);
                Assert.Equal(0, grid.Rows.Count);
                // With no rows left, the mean box is emptied rather than showing zero.
                Assert.Equal("", window.Get<TextBox>("meanTextBox").Text);
            }
        }

        [Fact]
        public void RecordingDoesNotStartWithoutADelay()
        {
            using (var window = new Window())
            {
                var record = window.Get<CheckBox>("recordCheckBox");
                // With an empty delay box, ticking the record check box is undone at once, and the
                // play button stays disabled.
                window.Get<MaskedTextBox>("delayTextBox").Text = "";
                record.Checked = true;
                Assert.False(record.Checked);
                Assert.False(window.Get<Button>("playButton").Enabled);
            }
        }

        [Fact]
        public void AFileThatIsNotAWaveIsRefused()
        {
            // The temporary file holds plain text, so constructing a WaveReader on it must throw,
            // and ThrowsAny accepts any exception type.
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "not a wave file");
            using (var stream = File.OpenRead(path))
                Assert.ThrowsAny<Exception>(() => new WaveReader(stream));
        }

        [Fact]
        public void PeakSearchRules()
        {
            var form = new Form1();
            int[] samples = { 5, 1, 9, 2, 7, 3, 0 };
            // Forward: the largest after start + jump; nothing beats element 0 gives index 1 with its value.
            Assert.Equal(new[] { 2, 9 }, form.getMax(samples, 0, 0));
            // Start 2 with jump 1 searches after index 3, where the 7 at index 4 beats 3 and 0.
            Assert.Equal(new[] { 4, 7 }, form.getMax(samples, 2, 1));
            // Start 4 leaves only 3 and 0 to search, and neither beats the 5 at element 0.
            Assert.Equal(new[] { 1, 5 }, form.getMax(samples, 4, 0));
            // Backward: only before the first peak less 1300 samples.
            var longer = new int[3000];
            longer[100] = 8;
            longer[1800] = 9;
            // A limit of 1500 leaves only indices below 1500 - 1300 = 200, where the 8 at index
            // 100 is the largest, so the 9 at index 1800 is never seen.
            Assert.Equal(new[] { 100, 8 }, form.getMaxReverse(longer, 0, 1500));
            // A limit of 1300 leaves nothing to search, so the no-peak result comes back.
            Assert.Equal(new[] { 1, 0 }, form.getMaxReverse(longer, 0, 1300));
            form.Dispose();
        }

        [Fact]
        public void PagesAndSerialTabsShowAndHide()
        {
            using (var window = new Window())
            {
                var tabs = window.Get<TabControl>("tabs");
                var pagesTab = window.Get<TabPage>("pagesTab");
                var serialTab = window.Get<TabPage>("serialTab");
                // TogglePagesTab adds the pages tab and selects it, and HidePagesTab then removes
                // it from the tab control.
                window.Call("TogglePagesTab", null, EventArgs.Empty);
                Assert.Same(pagesTab, tabs.SelectedTab);
                window.Call("HidePagesTab", null, EventArgs.Empty);
                Assert.DoesNotContain(pagesTab, tabs.TabPages.Cast<TabPage>());

                // PerformClick runs the button's Click handler, which removes the serial tab and
                // writes the "Log cleared" text checked below.
                window.Get<Button>("closeLogButton").PerformClick();
                Assert.DoesNotContain(serialTab, tabs.TabPages.Cast<TabPage>());
                Assert.StartsWith("Log cleared", window.Get<RichTextBox>("logTextBox").Text);
                window.Call("ToggleSerialTab", null, EventArgs.Empty);
                Assert.Same(serialTab, tabs.SelectedTab);
                // A second toggle removes the tab again, so ToggleSerialTab flips between shown
                // and hidden.
                window.Call("ToggleSerialTab", null, EventArgs.Empty);
                Assert.DoesNotContain(serialTab, tabs.TabPages.Cast<TabPage>());
            }
        }

        [Fact]
        public void AboutOpens()
        {
            using (var window = new Window())
            {
                window.Call("OnShowAboutClick", null, EventArgs.Empty);
                // Single fails unless exactly one About form is open, so an About form left open
                // by another test would break this check.
                Form about = Application.OpenForms.Cast<Form>().Single(form => form is SoundPatternRecognizer.App.AboutForm);
                Assert.Contains("SoundPatternRecognizer", about.Controls[0].Text);
                // Closing the About form removes it from Application.OpenForms before later tests
                // look there.
                about.Close();
            }
        }

        [Fact]
        public void ClosingSavesPortSettingsForTheNextStart()
        {
            using (var window = new Window())
            {
                window.Get<ComboBox>("baudRateCombo").Text = "19200";
                window.Get<RadioButton>("hexModeRadio").Checked = true;
                // Closing the form stores the baud rate and mode, and the second Window reads them
                // back when it starts.
                window.Form.Close();
            }
            using (var window = new Window())
            {
                Assert.Equal("19200", window.Get<ComboBox>("baudRateCombo").Text);
                Assert.True(window.Get<RadioButton>("hexModeRadio").Checked);
                // The settings are set back and the form closed again, so the stored values end at
                // 9600 and text mode for later runs.
                window.Get<ComboBox>("baudRateCombo").Text = "9600";
                window.Get<RadioButton>("textModeRadio").Checked = true;
                window.Form.Close();
            }
        }
    }
}
