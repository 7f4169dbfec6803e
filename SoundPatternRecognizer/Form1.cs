/*
 * Runs a serial terminal inside the main window and also prepares the sound data table. The
 * constructor restores saved port settings into the controls, attaches the port's DataReceived and
 * PinChanged handlers and builds the Results set holding dtSound. Opening the port copies the
 * controls' settings onto serialPort. Outgoing text or hex from the send box and incoming data are
 * both written to a colour-coded log through AppendLog, which hands worker-thread calls to the UI
 * thread. Closing the form closes the port and writes the controls back into the settings store.
 */
using System;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Management;
using System.Text;
using System.Windows.Forms;
using System.Media;
using NAudio.Wave;
using ZedGraph;
using MccDaq;
using SoundPatternRecognizer.Properties;
using System.IO.Ports;

namespace SoundPatternRecognizer
{
    public partial class Form1 : Form
    {
        FileInfo selectedFile;
        double peakSeparation;
        double targetDistance;
        double noiseFloor;
        SoundPlayer player;
        public DataSet Results;
        public DataTable dtSound;
        LineItem waveCurve;
        LineItem firstPeakCurve;
        LineItem secondPeakCurve;
        IWaveIn recorder;
        WaveFileWriter waveWriter;
        string outputPath;
        int sampleCount;
        int selectedRow;
        int recordCount;
        USBSerialNumber usbSerial;
        int deviceId;
        MccDaq.MccBoard daqBoard;
        MccDaq.ErrorInfo daqError;
        MccDaq.Range inputRange;
        MccDaq.ScanOptions scanOptions;
        MccDaq.DigitalPortType portType;
        MccDaq.DigitalPortDirection portDirection;
        MccDaq.DigitalLogicState logicState;
        DialogResult overwriteResult;
        DialogResult saveResult;
        int lineCounter;
        int bufferCounter;
        public DateTime currentLicenceDate;
        bool enterPressed;

        private IContainer components;
        private OpenFileDialog openFileDialog;
        private ZedGraphControl graphControl;
        private Panel graphPanel;
        private TextBox byteRateTextBox;
        private System.Windows.Forms.Label statusLabel2;
        private TextBox fileNameTextBox;
        private System.Windows.Forms.Label rxLogLabel;
        private TextBox durationTextBox;
        private System.Windows.Forms.Label txLogLabel;
        private TextBox channelsTextBox;
        private System.Windows.Forms.Label errorLabel;
        private TextBox sampleRateTextBox;
        private System.Windows.Forms.Label noteLabel;
        private MenuStrip mainMenu;
        private ToolStripMenuItem fileMenuItem;
        private ToolStripMenuItem editMenuItem;
        private ToolStripMenuItem helpMenuItem;
        private Panel logPanel;
        private System.Windows.Forms.Label baudLabel;
        private System.Windows.Forms.Label dataBitsLabel;
        private System.Windows.Forms.Label parityLabel;
        private System.Windows.Forms.Label stopBitsLabel;
        private ComboBox presetComboBox;
        private TextBox referenceTextBox;
        private System.Windows.Forms.Label sampleLabel;
        private System.Windows.Forms.Label delayLabel;
        private TextBox detailTextBox;
        private System.Windows.Forms.Label durationLabel;
        private GroupBox inputGroup;
        private TextBox noteTextBox;
        private System.Windows.Forms.Label durationUnitLabel;
        private ToolStripMenuItem exportMenuItem;
        private ToolStripMenuItem importMenuItem;
        private DataGridView dataGrid;
        private SaveFileDialog saveDialog;
        private PictureBox previewPicture;
        private ToolTip toolTip;
        private CheckBox recordCheckBox;
        private FolderBrowserDialog folderDialog;
        private ContextMenuStrip logContextMenu;
        private ToolStripMenuItem clearLogMenuItem;
        private TabControl tabs;
        private TabPage soundTab;
        private TabPage pagesTab;
        private SplitContainer mainSplit;
        private MaskedTextBox scoreMaskedBox;
        private Button browseButton;
        private TextBox pathTextBox;
        private System.Windows.Forms.Label folderLabel;
        private TextBox recordFileNameTextBox;
        private System.Windows.Forms.Label fileNameLabel;
        private System.Windows.Forms.Label statusLabel;
        private ProgressBar progressBar;
        private Button playButton;
        private MaskedTextBox firstPeakTimeBox;
        private MaskedTextBox secondPeakTimeBox;
        private TabPage serialTab;
        private Panel settingsPanel;
        private GroupBox portGroup;
        private Button closeLogButton;
        private Button sendButton;
        private System.Windows.Forms.Label sendLabel;
        private TextBox sendBox;
        private RichTextBox logTextBox;
        private CheckBox clearOnConnectCheckBox;
        private CheckBox clearOnOpenCheck;
        private GroupBox signalGroup;
        private CheckBox rtsCheckBox;
        private CheckBox checkBoxCd;
        private CheckBox checkBoxDsr;
        private CheckBox checkBoxCts;
        private CheckBox dtrCheckBox;
        private GroupBox dataModeGroup;
        private RadioButton textModeRadio;
        private RadioButton hexModeRadio;
        private ComboBox stopBitsCombo;
        private ComboBox baudRateCombo;
        private ComboBox dataBitsCombo;
        private ComboBox parityCombo;
        private ComboBox portComboBox;
        private System.Windows.Forms.Label portLabel;
        private MaskedTextBox delayTextBox;
        private Button connectButton;
        private SplitContainer leftSplit;
        private SplitContainer rightSplit;
        private SplitContainer bottomSplit;
        private SplitContainer innerSplit;
        private SplitContainer outerSplit;
        private ToolStripMenuItem openMenuItem;
        private ToolStripMenuItem saveMenuItem;
        private ToolStripMenuItem exitMenuItem;
        private MaskedTextBox gainMaskBox;
        private System.Windows.Forms.Label gainLabel;
        private GroupBox gainGroup;
        private System.Windows.Forms.Label offsetLabel;
        private TextBox meanTextBox;
        private SplitContainer contentSplit;
        private Button companionButton;
        private MaskedTextBox peakDifferenceBox;

        private static Func<string, string> portNameKeySelector;
        int pollIntervalMs = 250;
        private SerialPort serialPort = new SerialPort();       
        /// <summary>
        /// Indexed by the numeric value of LogMsgType, so Incoming (0) is blue and Error (4) is
        /// red; the array needs one colour per enum member, in the same order.
        /// </summary>
        Color[] traceColors = { Color.Blue, Color.Green, 
                           Color.Black, Color.Orange, Color.Red};
        /// <summary>
        /// Shared settings store: the constructor reloads it, and SavePortSettings writes it back
        /// when the form closes.
        /// </summary>
        Properties.Settings portSettings = Properties.Settings.Default;

       
        public Form1()
        {
            // Must run first, since every later step reads or sets controls it creates.
            InitializeComponent();
            pathTextBox.Text = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            
            // Rereads the stored values, so the controls are filled from what was last saved.
            portSettings.Reload();

            LoadPortSettingsIntoControls();
            UpdateControlStates();

            // Attached once here, the handlers stay attached across every open and close of the
            // port.
            serialPort.DataReceived += new SerialDataReceivedEventHandler(OnDataReceived);
            serialPort.PinChanged += new SerialPinChangedEventHandler(OnPinChanged);

            // Needs presetComboBox to hold at least two items by now, as an index past the end
            // throws ArgumentOutOfRangeException.
            presetComboBox.SelectedIndex = 1;
            Results = new DataSet("ds");
            dtSound = new DataTable("dtSound");
            // dtSound gets four columns, an integer Time and the doubles Orginal, Length and
            // Press, and is then added to Results, which holds it from then on.
            dtSound.Columns.Add("Time", Type.GetType("System.Int32"));
            dtSound.Columns.Add("Orginal", Type.GetType("System.Double"));
            dtSound.Columns.Add("Length", Type.GetType("System.Double"));
            dtSound.Columns.Add("Press", Type.GetType("System.Double"));

           
            Results.Tables.Add(dtSound);
            tabs.SelectedTab = serialTab;
        }

        /// <summary>
        /// Raised whenever an input line of the open port changes state; the event arguments are
        /// ignored and all three pin boxes are reread.
        /// </summary>
        private void OnPinChanged(object sender, SerialPinChangedEventArgs e)
        {
            
                RunOnUiThread();
            
        }

        private void RunOnUiThread()
        {
            // PinChanged is raised on a serial-port worker thread, so the update is posted to the
            // UI thread without waiting: closing the port on the UI thread waits for that worker.
            // When called from the UI thread, as OnConnectClicked does, it runs in place.
            if (this.InvokeRequired) this.BeginInvoke(new ThreadStart(UpdatePinStates));
            else UpdatePinStates();
        }

        private void SavePortSettings()
        {
            // int.Parse and Enum.Parse throw on text that is not a number or an enum member name;
            // the parity and stop-bit combos are filled with those names in
            // LoadPortSettingsIntoControls.
            portSettings.BaudRate = int.Parse(baudRateCombo.Text);
            portSettings.DataBits = int.Parse(dataBitsCombo.Text);
            portSettings.DataMode = CurrentDataMode;
            portSettings.Parity =(Parity) Enum.Parse(typeof(Parity), parityCombo.Text);
           
              
            portSettings.StopBits = (StopBits)Enum.Parse(typeof(StopBits), stopBitsCombo.Text);
            // Stores the combo's text, so a name typed by hand is saved even when it is not in the
            // list.
            portSettings.PortName =portComboBox.Text ;
             
            portSettings.ClearOnOpen =clearOnOpenCheck.Checked;
            portSettings.ClearWithDTR = clearOnConnectCheckBox.Checked;
            // Nothing is written to the store until this call.
            portSettings.Save();
        }   

        private void LoadPortSettingsIntoControls()
        {
            // Filling the lists with the enum names lets a saved value, turned back into text by
            // ToString, match an item, and gives Enum.Parse a name it accepts later.
            parityCombo.Items.Clear(); parityCombo.Items.AddRange(Enum.GetNames(typeof(Parity)));
            stopBitsCombo.Items.Clear(); stopBitsCombo.Items.AddRange(Enum.GetNames(typeof(StopBits)));

            parityCombo.Text = portSettings.Parity.ToString();
            stopBitsCombo.Text = portSettings.StopBits.ToString();
            dataBitsCombo.Text = portSettings.DataBits.ToString();
            parityCombo.Text = portSettings.Parity.ToString();
            baudRateCombo.Text = portSettings.BaudRate.ToString();
            // Setting the mode checks the matching radio button, which is where the mode is
            // actually held.
            CurrentDataMode = portSettings.DataMode;

            RefreshPortList();

            clearOnOpenCheck.Checked = portSettings.ClearOnOpen;
            clearOnConnectCheckBox.Checked = portSettings.ClearWithDTR;
            
            
            // Chooses the port: the saved name if the refreshed list still has it, else the last
            // port in the list, else none.
            if (portComboBox.Items.Contains(portSettings.PortName))
            {
                portComboBox.Text = portSettings.PortName;
               
            }
            else if (portComboBox.Items.Count > 0)
            {
                
                // With COM1 and COM3 listed and COM5 saved, COM3 is selected.
                portComboBox.SelectedIndex = portComboBox.Items.Count - 1;
                
            }
            else
            {
                // No port is listed, so none can be selected or opened.
                MessageBox.Show(this,"BM_NO_COM_PORTS_INSTALLED",
                                         "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Called from the constructor: the form closes once it is loaded, as closing it
                // before it is shown would dispose it under Application.Run.
                Load += (sender, e) => Close();
            } 
        }

        #region Serial Port Operations

        // Update Open/Close button based on whether or not the port is open
        private void UpdateControlStates()
        {
            // Settings are copied onto serialPort only when it opens, so they are locked while it
            // is open; sending is allowed only while it is open.
            portGroup.Enabled = !serialPort.IsOpen;
            sendBox.Enabled = sendButton.Enabled = serialPort.IsOpen;

            if (serialPort.IsOpen)
            {
                connectButton.Text = "Close Port";
            }
            else
            {
                connectButton.Text = "Open Port";
            }
        }


        // Send ASCII or HEX encoded string from input box according to the current data mode
        private void SendData()
        {
            // The mode is read from the radio buttons at send time, so switching it applies to the
            // next send.
            if (CurrentDataMode == DataMode.Text)
            {
                serialPort.Write(sendBox.Text);
                AppendLog(LogMsgType.Outgoing, sendBox.Text + "\n");
            }
            else
            {
                // Convert the user's string of hex digits (i.e. "7E 02 12 A3") to real hex (char), then send.
                try
                {
                    // For "7E 02 12 A3" this yields the four bytes 0x7E, 0x02, 0x12 and 0xA3, and
                    // the log shows them back as "7E 02 12 A3 ".
                    byte[] data = ParseHexString(sendBox.Text);
                    serialPort.Write(data, 0, data.Length);
                    AppendLog(LogMsgType.Outgoing, ToHexString(data) + "\n");
                }
                catch (FormatException)
                {
                    // Inform the user if the hex string was malformed
                    AppendLog(LogMsgType.Error, "ERROR: " + sendBox.Text + "\n");
                }
            }
            
            // Selecting the sent text lets the next keystrokes replace it.
            sendBox.SelectAll();
        }

        private void AppendLog(LogMsgType msgtype, string msg)
        {

            // The message travels in a LogAppender, so a posted call carries its own type and text
            // and a later AppendLog cannot change them.
            LogAppender outputText = new LogAppender();
            outputText.MsgType = msgtype;
            outputText.Message = msg;
            outputText.Owner = this;
            // AppendLog is called both from the UI thread and from the DataReceived worker thread.
            // The worker posts its append to the log box's thread without waiting, since closing
            // the port on the UI thread waits for that worker. On the UI thread it runs in place.
            if (logTextBox.InvokeRequired) logTextBox.BeginInvoke(new EventHandler(outputText.AppendMessage));
            else outputText.AppendMessage(logTextBox, EventArgs.Empty);
        }

        byte[] ParseHexString(string s)
        {
            // Spaces are removed wherever they are, so "7 E0 2" reads the same as "7E02"; other
            // separators stay and make Convert.ToByte throw FormatException.
            s = s.Replace(" ", "");
            // An odd digit count cannot form whole bytes and is reported as a FormatException, the
            // same type SendData catches for bad digits. An empty or all-space string passes and
            // gives an empty array.
            if (s.Length % 2 != 0)
                throw new FormatException();
            byte[] buffer = new byte[s.Length / 2];
            for (int i = 0; i < s.Length; i += 2)
            {
                // Each pair of characters is one byte read in base 16; the pair starting at index
                // i lands at i / 2.
                buffer[i / 2] = Convert.ToByte(s.Substring(i, 2), 16);
            }
            return buffer;
        }

        string ToHexString(byte[] bytes)
        {
            // Each byte takes exactly three characters, two digits and a space, so a capacity of
            // three per byte is exact.
            var builder = new StringBuilder(bytes.Length * 3);
            foreach (byte b in bytes)
                builder.Append(Convert.ToString(b, 16).PadLeft(2, '0').PadRight(3, ' '));
            return builder.ToString().ToUpper();
        }


        /// <summary>
        /// No field holds the mode; the two radio buttons are the state.
        /// </summary>
        DataMode CurrentDataMode
        {
            get
            {
                // Hex only when its radio is checked; any other state, including neither checked,
                // counts as Text.
                if (hexModeRadio.Checked)
                    return DataMode.Hex;
                else
                    return DataMode.Text;
            }
            set
            {
                if (value == DataMode.Text)
                    textModeRadio.Checked = true;
                else
                    hexModeRadio.Checked = true;
            }
        }

        #endregion

        private void OnLogTabClosed(object sender, EventArgs e)
        {

            // The cleared message goes to the log before the serial tab is removed.
            AppendLog(LogMsgType.Normal, string.Format(LOG_CLEARED_MESSAGE, DateTime.Now));
            tabs.TabPages.Remove(serialTab);
        }

        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            // The form is closing, save the user's preferences
            if (serialPort.IsOpen)
                serialPort.Close();
            // Runs after the port is closed; its int.Parse and Enum.Parse calls read the combos as
            // the user left them.
            SavePortSettings();
        }

        private void OnTextModeChecked(object sender, EventArgs e)
        {
            // When this radio is being unchecked, nothing is done.
            if (textModeRadio.Checked)
                CurrentDataMode = DataMode.Text;
        }

        private void OnHexModeChecked(object sender, EventArgs e)
        {
            if (hexModeRadio.Checked)
                CurrentDataMode = DataMode.Hex;
        }

        private void ValidateBaudRate(object sender, CancelEventArgs e)
        {
            int x;
            // Cancelling keeps the focus in the box until its text parses as an integer, the form
            // int.Parse expects when the port is opened or settings are saved.
            e.Cancel = !int.TryParse(baudRateCombo.Text, out x);
        }

        private void ValidateDataBits(object sender, CancelEventArgs e)
        {
            int x;
            e.Cancel = !int.TryParse(dataBitsCombo.Text, out x);
        }

        private void OnConnectClicked(object sender, EventArgs e)
        {
            bool error = false;

            // If the port is open, close it.
            if (serialPort.IsOpen)
            {
                // Closing needs no settings; the settings group is re-enabled by
                // UpdateControlStates below.
                serialPort.Close();
            }
            else
            {
                // Set the port's settings
                serialPort.BaudRate = int.Parse(baudRateCombo.Text);
                // Settings are applied only here, just before Open, which is why
                // UpdateControlStates locks the settings group while the port is open.
                serialPort.DataBits = int.Parse(dataBitsCombo.Text);
                serialPort.StopBits = (StopBits)Enum.Parse(typeof(StopBits), stopBitsCombo.Text);
                serialPort.Parity = (Parity)Enum.Parse(typeof(Parity), parityCombo.Text);
                serialPort.PortName = portComboBox.Text;
          
                // Open the port
                try { serialPort.Open(); }
                catch (UnauthorizedAccessException) { error = true; }
                catch (System.IO.IOException) { error = true; }
                catch (ArgumentException) { error = true; }

                // Each of the three failures, such as a port in use or a name that does not exist,
                // leads to the same message and leaves the port closed.
                if (error) {
                    MessageBox.Show(this, "BM_NO_COM_PORTS_INSTALLED",
                                                            "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error); }
                else {
                    // Called on the UI thread, so the pin boxes are filled at once; then the DTR
                    // and RTS boxes show the port's current output lines.
                    RunOnUiThread();
                    dtrCheckBox.Checked = serialPort.DtrEnable;
                    rtsCheckBox.Checked = serialPort.RtsEnable;

                }
               
            }

            // Update the form
            UpdateControlStates();

            // Checked after UpdateControlStates, so the send box is already enabled when it takes
            // focus.
            if (serialPort.IsOpen)
            {
                sendBox.Focus();
                if(clearOnOpenCheck.Checked)
                    ClearLog(); 
            }
        }

        private void OnSendClicked(object sender, EventArgs e)
        {
            SendData();
        }

        private void OnDataReceived(object sender, SerialDataReceivedEventArgs e)
        {

            // Reading a closed port throws InvalidOperationException, so a call arriving after
            // Close returns without reading.
            if (!serialPort.IsOpen) return;

            // If text mode is selected received data is ASCII, display as is.
            if (CurrentDataMode == DataMode.Text)
            {
                // ReadExisting returns whatever has arrived so far, so one message from the other
                // end can be split across several log entries.
                string strData = serialPort.ReadExisting();
                AppendLog(LogMsgType.Incoming, strData);
            }
            else
            {
                // Obtain the number of bytes waiting in the port's buffer
                int bytes = serialPort.BytesToRead;
                // Create a byte array buffer to hold the incoming data
                byte[] buffer = new byte[bytes];
                // Read the data from the port and store it in our buffer
                serialPort.Read(buffer, 0, bytes);
                // Show the user the incoming data in hex format
                AppendLog(LogMsgType.Incoming, ToHexString(buffer));
            }
        }

        /// <summary>
        /// Formatted with the current time in OnLogTabClosed.
        /// </summary>
        const string LOG_CLEARED_MESSAGE = "Log cleared {0}\n";

        // Shows the port's input lines in the pin boxes.
        private void UpdatePinStates()
        {
            // CD, DSR and CTS are inputs driven by the other end, so they are only shown; they are
            // read whenever a pin changes or the port opens.
            checkBoxCd.Checked = serialPort.CDHolding;
            checkBoxDsr.Checked = serialPort.DsrHolding;
            checkBoxCts.Checked = serialPort.CtsHolding;
        }

        private void ProcessEnterKey()
        {
            // Enter sends the same way the send button does.
            SendData();
        }

        // Appends one message to its owner's log in the colour of its type and scrolls to it.
        class LogAppender
        {
            public LogMsgType MsgType;
            public string Message;
            public Form1 Owner;

            public void AppendMessage(object sender, EventArgs e)
            {
                // Reaches the log box and colours through Owner rather than sender, so the same
                // call works when posted through BeginInvoke.
                RichTextBox log = Owner.logTextBox;
                // Moving the selection to the end first makes SelectionColor apply to the text
                // appended next, not to text already there.
                log.SelectionStart = log.TextLength;
                // The enum value indexes traceColors, so Warning (3) gives orange.
                log.SelectionColor = Owner.traceColors[(int)MsgType];
                log.AppendText(Message);
                log.ScrollToCaret();
            }
        }
    }

    // In the order of Form1.traceColors.
    public enum LogMsgType { Incoming, Outgoing, Normal, Warning, Error }

    /// <summary>
    /// Chooses whether the send box and received data are treated as plain text or as
    /// space-separated hex bytes.
    /// </summary>
    public enum DataMode { Text, Hex }
}
