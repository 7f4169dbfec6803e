using System;
using System.Windows.Forms;

namespace SoundPatternRecognizer
{
    public partial class Form1 : Form
    {
        private void ToggleRecording(object sender, EventArgs e)
        {
            CheckBox checkBox = (CheckBox)sender;
            if (checkBox.Checked == true)
            {
                // An empty, non-numeric or negative delay unchecks the box and changes nothing else.
                int delay;
                if (!int.TryParse(delayTextBox.Text, out delay) || delay < 0)
                {
                    checkBox.Checked = false;
                    return;
                }
                outputPath = pathTextBox.Text + "\\" + recordFileNameTextBox.Text;
                ClearGraph();


                // The recorder and WAV writer are created only when none exists, so a second
                // toggle reuses the open file and the new path is not used.
                if (recorder == null)
                {
                    recorder = new NAudio.Wave.WaveIn();
                    // 8000 Hz, mono. The WAV header takes the same format.
                    recorder.WaveFormat = new NAudio.Wave.WaveFormat(8000, 1);

                    waveWriter = new NAudio.Wave.WaveFileWriter(outputPath, recorder.WaveFormat);
                    recorder.DataAvailable += OnDataAvailable;
                    recorder.RecordingStopped += OnRecordingFinished;
                    recorder.StartRecording();
                }

                checkBox.Text = "Recording...";
                checkBox.BackColor = System.Drawing.Color.Red;

                statusLabel.Text = "Remove All Balls";

                if (serialPort.IsOpen) //comport connected
                {
                    checkBox.Text = "Recording...";
                    checkBox.BackColor = System.Drawing.Color.Red;
                    statusLabel.Text = "Remove All Balls";
                    // Sleeping on the UI thread freezes the form for the delay before the device
                    // gets its start signal, while recording has already begun.
                    System.Threading.Thread.Sleep(delay);
                    serialPort.Write("H");
                }
                else
                {
                    tabs.SelectedTab = serialTab;
                    MessageBox.Show(this, "Device currently not connected"+"\r\n"+"Please Connect USB Cable Again", "Error System", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // Unchecking stops the recording that has already begun and resets the box.
                    checkBox.Checked = false;
                    return;
                }
                playButton.Enabled = false;
            }
            else    // not checked
            {
                checkBox.Text = "Start Record";
                checkBox.BackColor = System.Drawing.Color.Lime;

                // Play is enabled only when a recording was stopped.
                if (recorder != null)
                {
                    StopRecording();
                    playButton.Enabled = true;
                }
            }
        }

        // Closes a recording's open wave file, so that its header is written and the file is complete.
        private void FinalizeWaveFile()
        {
            if (waveWriter != null)
            {
                waveWriter.Close();
                waveWriter = null;
            }
        }

        private void BrowseFolder(object sender, EventArgs e)
        {
            DialogResult result = folderDialog.ShowDialog();

            if (result == DialogResult.OK)
            {
                pathTextBox.Text = folderDialog.SelectedPath;
                // Changes the process working directory, which affects every later relative path
                // in the program.
                System.IO.Directory.SetCurrentDirectory(pathTextBox.Text);
            }

        }

        private void OnGridCellContentClick(object sender, DataGridViewCellEventArgs e)
        {

        }

        private void SelectGridRow(object sender, MouseEventArgs e)
        {
            System.Windows.Forms.DataGridView.HitTestInfo hit = this.dataGrid.HitTest(e.X, e.Y);
            if (hit.ColumnIndex >= 0)
            {
                if (hit.RowIndex >= 0)
                {
                    this.dataGrid.CurrentCell = this.dataGrid.Rows[hit.RowIndex].Cells[hit.ColumnIndex];

                }
            }
            // Stored even when the hit is outside the cells, so a later removal can see a negative
            // index.
            selectedRow = hit.RowIndex;


        }

        private void RemoveRowAndRecalculate(object sender, EventArgs e)
        {
            // selectedRow comes from the last mouse-down hit test and is -1 when the click missed
            // a row; then, or when no such row is left, nothing is removed.
            if (selectedRow < 0 || selectedRow >= dataGrid.Rows.Count) return;
            // The count before the decrement is the divisor the current mean was built from, so it
            // must be read first.
            int previousCount = recordCount;
            recordCount--;
            double removedScore = Convert.ToDouble(dataGrid.Rows[selectedRow].Cells[TextResources.intensity_column].Value);
            double oldMean = Convert.ToDouble(meanTextBox.Text);
            // The mean is rebuilt from the old mean times the old count minus the removed intensity
            // value. Example: mean 10 over 4 rows with intensity 6 removed gives (40 - 6) / 3 =
            // 11.333. When the last counted row goes, there is no mean and the box is emptied.
            double newMean = System.Math.Round(((oldMean * previousCount) - removedScore) / recordCount, 3);
            meanTextBox.Text = recordCount > 0 ? newMean.ToString() : "";
            if (dataGrid.CurrentCell != null)
            {
                dataGrid.Rows.Remove(dataGrid.CurrentRow);
            }
        }

        private void OnDataPanelLoad(object sender, EventArgs e)
        {
        }

        private void LaunchStartupFile(object sender, EventArgs e)
        {
            System.Diagnostics.Process pro = new System.Diagnostics.Process();
            // Resolved against the executable's folder, not the working directory set by
            // BrowseFolder.
            System.Diagnostics.ProcessStartInfo startinfo = new System.Diagnostics.ProcessStartInfo(Application.StartupPath + "\\" + "SR-BALL-APP-000-v6.1.1-20211204.exe");
            pro.StartInfo = startinfo;
            pro.Start();
        }

        private void OnRecordPanelPaint(object sender, PaintEventArgs e)
        {

        }

        private void OnSettingsPanelLoad(object sender, EventArgs e)
        {

        }

        private void HidePagesTab(object sender, EventArgs e)
        {
            tabs.TabPages.Remove(pagesTab);
        }

        private void OnPagesPanelPaint(object sender, PaintEventArgs e)
        {

        }

        private void TogglePagesTab(object sender, EventArgs e)
        {
            // Whether a page is shown is read from the tab control, so a page removed elsewhere
            // counts as hidden.
            if (!tabs.TabPages.Contains(pagesTab))
            {
                // With only the first tab present the new page goes second. Otherwise it goes
                // third, after whatever page holds index 1.
                if (tabs.TabPages.Count == 1)
                {
                    tabs.TabPages.Insert(1, pagesTab);
                }
                else
                {
                    tabs.TabPages.Insert(2, pagesTab);
                }
                tabs.SelectedTab = pagesTab;
            }
            else
            {
                tabs.TabPages.Remove(pagesTab);
            }

        }

        private void ToggleSerialTab(object sender, EventArgs e)
        {
            if (!tabs.TabPages.Contains(serialTab))
            {
                if (tabs.TabPages.Count == 1)
                {
                    tabs.TabPages.Insert(1, serialTab);
                }
                else
                {
                    tabs.TabPages.Insert(2, serialTab);
                }
                tabs.SelectedTab = serialTab;
            }
            else
            {
                tabs.TabPages.Remove(serialTab);
            }
        }

        private void OnSerialTabLeave(object sender, EventArgs e)
        {
  
        }

        private void OnLoad(object sender, EventArgs e)
        {

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
    }
}
