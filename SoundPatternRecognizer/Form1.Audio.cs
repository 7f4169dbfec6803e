/*
 * Loads or records a WAV file, finds two amplitude peaks in its first channel, plots the samples
 * and peaks with ZedGraph, and scores the time between the peaks against a reference distance.
 * Each score becomes a row in a results table, and the mean of all rows is shown. Opening a file
 * runs ClearResults and then AnalyzeWave, so the table is emptied first; OnRecordingFinished calls
 * AnalyzeWave directly, so recordings add rows to the existing table. OnDataAvailable writes
 * recorded bytes to waveWriter and stops once 30 seconds are written; OnRecordingFinished disposes
 * the recorder, closes the writer and reads the file back from outputPath. The form also sets the
 * serial port DTR and RTS lines, clears a log box, and rebuilds a port list only when the set of
 * port names changes.
 */
using System;
using System.IO;
using System.Windows.Forms;
using ZedGraph;
using NAudio.Wave;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Media;
using System.IO.Ports;
using System.Linq;

namespace SoundPatternRecognizer
{
    /// <summary>
    /// Form1 contains all logic for playing, recording and anylizing Wave files (audio)
    /// </summary>
    public partial class Form1 : Form
    {
        void OnEnterKeyDown(object sender, KeyEventArgs e)
        {

            // The assignment stores whether this key is Return, so any other key resets
            // enterPressed to false; OnKeyPressFilter reads it to swallow the KeyPress that
            // follows an Enter KeyDown.
            if (enterPressed = e.KeyCode == Keys.Return)
            {
                e.Handled = true;
                ProcessEnterKey();
            }
        }

        void OnKeyPressFilter(object sender, KeyPressEventArgs e)
        {
            e.Handled = enterPressed;
        }

        void OnDtrCheckedChanged(object sender, EventArgs e)
        {
            // DTR follows the check box both ways, but the log is cleared only when DTR is
            // switched on and clearOnConnectCheckBox is checked.
            serialPort.DtrEnable = dtrCheckBox.Checked;

            if (dtrCheckBox.Checked)
            {
                if (clearOnConnectCheckBox.Checked)
                {
                    ClearLog();
                }
            }
        }

        void OnRtsCheckedChanged(object sender, EventArgs e)
        {
            serialPort.RtsEnable = rtsCheckBox.Checked;
        }


        private void OnClearLogClick(object sender, EventArgs e)
        {
            ClearLog();
        }

        private void ClearLog()
        {
            logTextBox.Clear();
        }

        private void OnPortComboDropDown(object sender, EventArgs e)
        {
            RefreshPortList();
        }



        void RefreshPortList()
        {

            // SelectPort returns null when the set of port names is unchanged, and also when no
            // port is left to select, so in those cases the combo box keeps its items.
            string selected = SelectPort(portComboBox.Items.Cast<string>(),
                                                    portComboBox.SelectedItem as string,
                                                    serialPort.IsOpen);

            // If they are not equal, reupdate the ports
            if (!string.IsNullOrEmpty(selected))
            {

                portComboBox.Items.Clear();
                portComboBox.Items.AddRange(GetSortedPortNames());

                // Re-selects the port chosen by SelectPort, since clearing the items drops the
                // selection.
                portComboBox.SelectedItem = selected;
            }
        }

        /// <summary>
        /// LINQ OrderBy is stable, so ports that share a sort key keep the order in which
        /// SerialPort.GetPortNames returned them.
        /// </summary>
        string[] GetSortedPortNames()
        {
            // Sorts by the number after the first three characters, so COM10 comes after COM2
            // rather than before it. Names of three characters or fewer sort last with key 999, as
            // do numbers of zero or less and names such as /dev/ttyUSB0 whose rest is no number.
            return (SerialPort.GetPortNames().OrderBy(a => a.Length > 3 && int.TryParse(a.Substring(3), out int n) ? (n == -1 ? 0 : n > 0 ? n : 999) : 999)).ToArray();
        }

        /// <summary>
        /// Returns null when the queried names match PreviousPortNames as sets. Otherwise it picks
        /// the name to select in the rebuilt list: the current selection is preferred while the
        /// port is open, a newly appeared port while it is closed, and the last sorted name is the
        /// fallback.
        /// </summary>
        string SelectPort(IEnumerable<string> PreviousPortNames, string CurrentSelection, bool PortOpen)
        {
            string newSelection = null;

            string[] curComPortName = SerialPort.GetPortNames();


            // Determine if the current items and the newly queried items differ
            bool itemsDiffer = ((PreviousPortNames.Except(curComPortName).Count() > 0 ||
                                curComPortName.Except(PreviousPortNames).Count() > 0));

            // Except compares as sets, so duplicates or a change of order alone do not count as a
            // difference.
            if (itemsDiffer)
            {

                curComPortName = GetSortedPortNames();

                // Takes the alphabetically last new name, not the numerically highest: with COM4
                // and COM10 new, string order is COM10 then COM4, so COM4 is chosen. It is null
                // when ports only disappeared.
                string recentlyAdded = SerialPort.GetPortNames().Except(PreviousPortNames).OrderBy(a => a).LastOrDefault();


                // If the port is open, Keep the given port name if it exists else add the recently added port or keep the last port
                if (PortOpen)
                {
                    // If the list contains the old selection, save it
                    if (curComPortName.Contains(CurrentSelection))
                        newSelection = CurrentSelection;

                    // Otherwise add the new selection, then the last in the list
                    else if (!string.IsNullOrEmpty(recentlyAdded))
                        newSelection = recentlyAdded;

                    else
                        newSelection = curComPortName.LastOrDefault();
                }

                // If the port isn't open, then add the new selection then keep the selection or take the last in the list
                else
                {
                    // If the new selection exists
                    if (!string.IsNullOrEmpty(recentlyAdded))
                        newSelection = recentlyAdded;


                    // Otherwise keep the current selection
                    else if (curComPortName.Contains(CurrentSelection))
                        newSelection = CurrentSelection;

                    // Otherwise take the last in the list
                    else
                        newSelection = curComPortName.LastOrDefault();
                }
            }

            // Return the new selection
            return newSelection;
        }

        /// <summary>
        /// Shows the form-level dialog and ignores its result; OnOpenWaveClick uses its own local
        /// dialog instead.
        /// </summary>
        private void OnBrowseClick(object sender, EventArgs e)
        {
            openFileDialog.ShowDialog();
        }

        private void OnOpenWaveClick(object sender, EventArgs e)
        {
            // Resets the graph, the results table and the file details before loading, so
            // afterwards the table holds only this file's row.
            ClearResults(sender, e);

            // This local dialog hides the form-level openFileDialog field within this method.
            OpenFileDialog openFileDialog = new OpenFileDialog();

            openFileDialog.Filter = "wav files (*.wav)|*.wav|All files (*.*)|*.*";
            openFileDialog.FilterIndex = 1;
            openFileDialog.RestoreDirectory = true;

            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                FileStream fileStream = null;
                try
                {
                    fileStream = File.OpenRead(openFileDialog.FileName);
                    // The reader is built over the open stream; AnalyzeWave uses only its first
                    // channel, Data[0].
                    WaveReaderDLL.WaveReader waveReader = new WaveReaderDLL.WaveReader(fileStream);
                    sampleRateTextBox.Text = waveReader.SampleRate.ToString();
                    byteRateTextBox.Text = waveReader.AverageBytesPerSecond.ToString();
                    selectedFile = new FileInfo(openFileDialog.FileName);
                    fileNameTextBox.Text = selectedFile.Name;

                    channelsTextBox.Text = waveReader.NumberOfChannels.ToString();
                    durationTextBox.Text = waveReader.TimeLength.ToString();

                    /// Save the file name of the sound.wav picked
                    outputPath = openFileDialog.FileName;


                    // AnalyzeWave fills both peak time boxes with values rounded to six decimals,
                    // and the next line reads them back, so the difference is taken between the
                    // rounded times.
                    AnalyzeWave(waveReader, fileStream);
                    peakDifferenceBox.Text = Math.Abs(Convert.ToDouble(secondPeakTimeBox.Text) - Convert.ToDouble(firstPeakTimeBox.Text)).ToString();

                    // Play is enabled only when reading and analysis finished without throwing.
                    playButton.Enabled = true;

                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show("Cant open wav file" + ex.Message);
                }
                // AnalyzeWave closes the stream; this closes it when reading or analysing failed.
                finally { if (fileStream != null) fileStream.Close(); }
            }
        }

        /// <summary>
        /// Exit
        /// </summary>
        private void OnExitClick(object sender, EventArgs e)
        {
            // Nothing happens unless the user answers Yes; the wave file is finalized and the
            // serial port closed before the application exits.
            if (System.Windows.Forms.MessageBox.Show("Are you sure you want to EXIT?", "Sound Recognizer", System.Windows.Forms.MessageBoxButtons.YesNo,
                    System.Windows.Forms.MessageBoxIcon.Question) == DialogResult.Yes)
            {
                FinalizeWaveFile();
                if (serialPort.IsOpen) serialPort.Close();
                System.Windows.Forms.Application.Exit();
            }

        }



        /// <summary>
        /// Find Max in Wav file
        /// </summary>
        public int[] getMax(int[] thearray, int start, int jump)
        {
            // The search is seeded with element 0 whatever start is, and it scans only from start
            // + 1 + jump onward. If nothing there is strictly larger than element 0, the result is
            // {0, element 0}; an empty array throws here.
            int maxValue = thearray[0];
            int maxPos = 0;

            for (int i = start + 1 + jump; i < thearray.Length; i++)
            {
                if (thearray[i] > maxValue)
                {
                    maxValue = thearray[i];
                    // The stored i - 1 gets 1 added back on return, so the returned position is i,
                    // and ties keep the earliest index. For example, [5, 2, 9, 9, 3] with start 0
                    // and jump 0 scans indexes 1 to 4 and returns {2, 9}.
                    maxPos = i - 1;
                }
            }

            return new int[] { maxPos + 1, maxValue };
        }

        public int[] getMaxReverse(int[] thearray, int start, int maxPos)
        {
            // Scanning runs forward from start up to maxPos - 1301 inclusive, again seeded with
            // element 0. When maxPos is 1300 or less the loop does not run, and {0, element 0} is
            // returned.
            int maxValue = thearray[0];
            int maxPos1 = 0;

            for (int i = start; i < maxPos - 1300; i++)
            {
                if (thearray[i] > maxValue)
                {
                    maxValue = thearray[i];
                    // Same pairing as in getMax: the returned index is i, and the earliest of
                    // equal maxima wins.
                    maxPos1 = i - 1;
                }
            }

            return new int[] { maxPos1 + 1, maxValue };
        }


        /// <summary>
        /// Finds the global maximum of the first channel. It then finds the largest sample at least
        /// 1301 samples after that maximum and the largest at least 1301 samples before it, and
        /// keeps the larger of the two as the second peak. It then scores the separation, plots
        /// everything, appends a results row and closes fs itself.
        /// </summary>
        private void AnalyzeWave(WaveReaderDLL.WaveReader waveReader, FileStream fs)
        {
            /// First time drow all data

            GraphPane myPane = graphControl.GraphPane;

            // Refresh repaints the label at once, since the UI thread stays busy until plotting
            // ends.
            statusLabel.Text = TextResources.lbl_drawing;
            statusLabel.Refresh();


            // Set the titles and axis labels
            myPane.Title.Text = TextResources.graph_title;
            myPane.XAxis.Title.Text = TextResources.x_title;
            myPane.YAxis.Title.Text = TextResources.y_title;

            // Make up some data points
            PointPairList wavePoints = new PointPairList();
            PointPairList firstPeakPoints = new PointPairList();
            PointPairList secondPeakPoints = new PointPairList();

            int numSamples = waveReader.Data[0].Length;

            // Index 0 is the seed and the scan starts at 1, so this call covers the whole channel.
            int[] firstPeak = getMax(waveReader.Data[0], 0, 0);
            // A sample index times step gives seconds; at 44,100 samples per second, the
            // 1301-sample gap around the first peak is about 0.0295 s.
            double step = 1.0 / waveReader.SampleRate;
            double firstPeakTime = firstPeak[0] * step;
            int[] peakAfter = getMax(waveReader.Data[0], firstPeak[0], 1300);
            double peakAfterTime = peakAfter[0] * step;

            int[] peakBefore = getMaxReverse(waveReader.Data[0], 0, firstPeak[0]);
            double peakBeforeTime = peakBefore[0] * step;

            // When both candidates are equal, the later peak is used.
            if (peakBefore[1] > peakAfter[1])
            {
                peakSeparation = Math.Abs(peakBeforeTime - firstPeakTime);

                firstPeakPoints.Add(firstPeakTime, Convert.ToDouble(firstPeak[1]));
                secondPeakPoints.Add(peakBeforeTime, Convert.ToDouble(peakBefore[1]));
                firstPeakTimeBox.Text = Math.Round(firstPeakTime, 6).ToString();
                secondPeakTimeBox.Text = Math.Round(peakBeforeTime, 6).ToString();
            }
            else
            {
                peakSeparation = Math.Abs(peakAfterTime - firstPeakTime);

                firstPeakPoints.Add(firstPeakTime, Convert.ToDouble(firstPeak[1]));
                secondPeakPoints.Add(peakAfterTime, Convert.ToDouble(peakAfter[1]));
                firstPeakTimeBox.Text = Math.Round(firstPeakTime, 6).ToString();
                secondPeakTimeBox.Text = Math.Round(peakAfterTime, 6).ToString();
            }

            // The reference box is read again here, so its text overrides any targetDistance set
            // by OnPresetChanged: preset index 1 sets 0, but its box text 0.025 is what gets used.
            // Non-numeric text throws a FormatException, which the caller catches after the peak
            // boxes are already filled.
            targetDistance = Convert.ToDouble(referenceTextBox.Text);
            // The score is 1.23 times the squared gap between the measured separation and the
            // target, rounded to three decimals. A separation of 0.125 s against 0.025 gives 1.23
            // × 0.01 = 0.0123, shown as 0.012.
            scoreMaskedBox.Text = Math.Round(1.23*Math.Pow((peakSeparation - targetDistance),2), 3).ToString();

            // Progress runs from 0 to the last sample index, one step per plotted point.
            progressBar.Maximum = numSamples - 1;

            //Add the data to list
            for (int i = 0; i < numSamples; i++)
            {
                double x = i * step;
                // ElementAt on an array indexes directly, so this is one lookup per sample.
                double y = Convert.ToDouble(waveReader.Data[0].ElementAt(i));
                wavePoints.Add(x, y);
                ///this is a time consuming operation so let's show the progress
                progressBar.Value = i;

            }



            // Each call adds new curves to the pane, and the fields point at the newest ones;
            // ClearResults and ClearGraph later empty those.
            waveCurve =
                myPane.AddCurve("", wavePoints, Color.Blue, SymbolType.None);
            firstPeakCurve = myPane.AddCurve("", firstPeakPoints, Color.Red, SymbolType.Circle);
            secondPeakCurve = myPane.AddCurve("", secondPeakPoints, Color.Green, SymbolType.Circle);
            // AxisChange rescales the axes to the new points and has to run before Refresh for the
            // plot to fit the data.
            graphControl.AxisChange();
            fs.Close();
            graphControl.Refresh();
            statusLabel.Text = TextResources.lbl_drawn;



            // Row values are parsed back from the rounded text boxes, so the table stores the
            // displayed precision. The row number is one more than the count of rows already
            // present.
            DataRow fileData = dtSound.NewRow();

            fileData[TextResources.num_column] = dtSound.Rows.Count + 1;
            fileData[TextResources.maxBall_column] = Convert.ToDouble(firstPeakTimeBox.Text);
            fileData[TextResources.maxRebound_column] = Convert.ToDouble(secondPeakTimeBox.Text);
            fileData[TextResources.intensity_column] = Convert.ToDouble(scoreMaskedBox.Text);

            dtSound.Rows.Add(fileData);
            dataGrid.DataSource = Results.Tables[TextResources.table];

            recordCount = dtSound.Rows.Count;

            // The mean covers the score of every row in dtSound, including rows kept from earlier
            // recordings.
            List<double> dataList = new List<double>();
            foreach (DataRow rw in dtSound.Rows)
            {
                dataList.Add(Convert.ToDouble(rw[TextResources.intensity_column]));
            }
            meanTextBox.Text = (Math.Round(GetMean(dataList), 3)).ToString();
          
        }

        private void OnEmptyHandler(object sender, EventArgs e)
        {

        }
        

        /// <summary>
        /// Each preset writes the reference, detail and note boxes together. Indexes outside 0 to
        /// 3, including -1 when nothing is selected, change nothing.
        /// </summary>
        private void OnPresetChanged(object sender, EventArgs e)
        {
            switch (presetComboBox.SelectedIndex)
            {
                case 0:
                    referenceTextBox.Text = "0.025";
                    targetDistance = 0.025;
                    detailTextBox.Text = "0.009";
                    noteTextBox.Text = "249";
                    break;
                case 1:
                    referenceTextBox.Text = "0.025";
                    targetDistance = 0;
                    detailTextBox.Text = "0.009";
                    noteTextBox.Text = "243";
                    break;
                case 2:
                    referenceTextBox.Text = "0.005";
                    targetDistance = 0.005;
                    detailTextBox.Text = "0.009";
                    noteTextBox.Text = "242";
                    break;
                case 3:
                    referenceTextBox.Text = "0.038";
                    targetDistance = 0.038;
                    detailTextBox.Text = "0.009";
                    noteTextBox.Text = "248";
                    break;
                default:
                    break;

            }
        }

        private void OnShowAboutClick(object sender, EventArgs e)
        {
            App.AboutForm aboutForm = new App.AboutForm();
            aboutForm.Show();
        }
            
        /// <summary>
        /// PlaySync blocks the UI thread until playback ends. outputPath names the last opened file
        /// or the file OnRecordingFinished read.
        /// </summary>
        private void OnPlayClick(object sender, EventArgs e)
        {
            player = new System.Media.SoundPlayer(outputPath);
            player.PlaySync();
        }

        private void OnIdleClick(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// An empty list gives 0 divided by 0, which is NaN; AnalyzeWave calls this only after
        /// adding a row.
        /// </summary>
        public static double GetMean(List<double> doubleValues)
        {
            double sum = 0;
            foreach (double value in doubleValues)
            {
                sum += value;
            }
            sum /= doubleValues.Count();
            return sum;
        }

        /// <summary>
        /// Reset graph, results table and file details.
        /// </summary>
        void ClearResults(object sender, EventArgs e)
        {
            // waveCurve stays null until AnalyzeWave has run once, so before the first analysis
            // nothing is reset.
            if (waveCurve != null)
            {
                dataGrid.DataSource = null;
                dtSound.Clear();
                waveCurve.Clear();
                firstPeakCurve.Clear();
                secondPeakCurve.Clear();
                graphControl.AxisChange();
                graphControl.Refresh();
                firstPeakTimeBox.Text = secondPeakTimeBox.Text = "---";
                fileNameTextBox.Text = "";
                sampleRateTextBox.Text = "";
                byteRateTextBox.Text = "";
                channelsTextBox.Text = "";
                durationTextBox.Text = "";
            }
        }

        /// <summary>
        /// Performs the same reset as ClearResults but keeps the results table and the grid
        /// binding.
        /// </summary>
        void ClearGraph()
        {
            if (waveCurve != null)
            {
                waveCurve.Clear();
                firstPeakCurve.Clear();
                secondPeakCurve.Clear();
                graphControl.AxisChange();
                graphControl.Refresh();
                firstPeakTimeBox.Text = secondPeakTimeBox.Text = "---";
                fileNameTextBox.Text = "";
                sampleRateTextBox.Text = "";
                byteRateTextBox.Text = "";
                channelsTextBox.Text = "";
                durationTextBox.Text = "";
            }
        }
        /// <summary>
        /// This only asks the recorder to stop; disposing the recorder and closing the writer are
        /// left to OnRecordingFinished.
        /// </summary>
        void StopRecording()
        {
           recorder.StopRecording();

        }


        private void OnRecordingFinished(object sender, EventArgs e)
        {
            // Re-posts itself to the UI thread and returns, so the disposal and analysis below
            // always run on the UI thread.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new EventHandler(OnRecordingFinished), sender, e);
                return;
            }
            else
            {
                // The writer is closed before outputPath is reopened for reading below.
                recorder.Dispose();
                recorder = null;
                waveWriter.Close();
                waveWriter = null;
                progressBar.Value = 0;
            }

            FileStream fileStream = null;
            try
            {
                fileStream = File.OpenRead(outputPath);
                WaveReaderDLL.WaveReader waveReader = new WaveReaderDLL.WaveReader(fileStream);
                sampleRateTextBox.Text = waveReader.SampleRate.ToString();
                byteRateTextBox.Text = waveReader.AverageBytesPerSecond.ToString();
                // The displayed name comes from recordFileNameTextBox, not from outputPath.
                fileNameTextBox.Text = recordFileNameTextBox.Text;
                channelsTextBox.Text = waveReader.NumberOfChannels.ToString();
                durationTextBox.Text = waveReader.TimeLength.ToString();
                statusLabel.Text = TextResources.lbl_drawing;

                // Unlike OnOpenWaveClick, nothing is cleared first, so each analysed recording
                // adds a row to the existing table and changes the mean.
                AnalyzeWave(waveReader, fileStream);
                peakDifferenceBox.Text = Math.Abs(Convert.ToDouble(secondPeakTimeBox.Text) - Convert.ToDouble(firstPeakTimeBox.Text)).ToString();
                statusLabel.Text = "Recording analyzed";
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Cant open wav file" + ex.Message);
            }
            finally { if (fileStream != null) fileStream.Close(); }
        }


        void OnDataAvailable(object sender, WaveInEventArgs e)
        {
            // Marshals the event to the UI thread with BeginInvoke, so writing and progress
            // updates happen there.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new EventHandler<WaveInEventArgs>(OnDataAvailable), sender, e);
            }
            else
            {


                waveWriter.WriteData(e.Buffer, 0, e.BytesRecorded);
                // Whole seconds come from integer division. For 16-bit mono at 44,100 Hz,
                // averaging 88,200 bytes per second, 2,600,000 bytes written gives 29 and
                // recording continues, while 2,646,000 bytes gives 30 and stops it.
                int secondsRecorded = (int)(waveWriter.Length / waveWriter.WaveFormat.AverageBytesPerSecond);
                if (secondsRecorded >= 30)
                {
                    StopRecording();
                }
                else
                {
                    // The bar shows elapsed whole seconds while recording.
                    progressBar.Value = secondsRecorded;
                }
            }
        }
    }
}
