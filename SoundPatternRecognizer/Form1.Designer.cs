using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZedGraph;
using Label = System.Windows.Forms.Label;

namespace SoundPatternRecognizer
{
    public partial class Form1
    {
        /// <summary>
        /// Creates the window's controls, lays them out and wires their events.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            toolTip = new ToolTip(components);
            openFileDialog = new OpenFileDialog();
            saveDialog = new SaveFileDialog();
            folderDialog = new FolderBrowserDialog();

            // Menu
            mainMenu = new MenuStrip();
            openMenuItem = new ToolStripMenuItem("Open...", null, OnOpenWaveClick);
            saveMenuItem = new ToolStripMenuItem("Save", null, OnEmptyHandler);
            importMenuItem = new ToolStripMenuItem("Import...", null, OnBrowseClick);
            exportMenuItem = new ToolStripMenuItem("Export", null, OnIdleClick);
            exitMenuItem = new ToolStripMenuItem("Exit", null, OnExitClick);
            fileMenuItem = new ToolStripMenuItem("File", null, openMenuItem, saveMenuItem, importMenuItem, exportMenuItem, exitMenuItem);
            editMenuItem = new ToolStripMenuItem("Edit", null,
                new ToolStripMenuItem("Clear results", null, ClearResults),
                new ToolStripMenuItem("Remove selected row", null, RemoveRowAndRecalculate));
            var viewMenuItem = new ToolStripMenuItem("View", null,
                new ToolStripMenuItem("Pages tab", null, TogglePagesTab),
                new ToolStripMenuItem("Hide pages tab", null, HidePagesTab),
                new ToolStripMenuItem("Serial tab", null, ToggleSerialTab));
            helpMenuItem = new ToolStripMenuItem("About", null, OnShowAboutClick);
            mainMenu.Items.AddRange(new ToolStripItem[] { fileMenuItem, editMenuItem, viewMenuItem, helpMenuItem });

            tabs = new TabControl { Dock = DockStyle.Fill };
            soundTab = new TabPage("Sound");
            serialTab = new TabPage("Serial");
            pagesTab = new TabPage("Pages");
            tabs.TabPages.AddRange(new[] { soundTab, serialTab });
            soundTab.Enter += OnDataPanelLoad;
            serialTab.Enter += OnSettingsPanelLoad;
            serialTab.Leave += OnSerialTabLeave;
            pagesTab.Paint += OnPagesPanelPaint;

            // Sound tab: file details
            inputGroup = Place(soundTab, new GroupBox(), "Wave file", 8, 8, 300, 160);
            sampleLabel = Place(inputGroup, new Label(), "Sample rate", 8, 22, 90);
            sampleRateTextBox = Place(inputGroup, new TextBox { ReadOnly = true }, null, 100, 20, 190);
            Place(inputGroup, new Label(), "Byte rate", 8, 49, 90);
            byteRateTextBox = Place(inputGroup, new TextBox { ReadOnly = true }, null, 100, 47, 190);
            Place(inputGroup, new Label(), "Channels", 8, 76, 90);
            channelsTextBox = Place(inputGroup, new TextBox { ReadOnly = true }, null, 100, 74, 190);
            durationLabel = Place(inputGroup, new Label(), "Duration", 8, 103, 90);
            durationTextBox = Place(inputGroup, new TextBox { ReadOnly = true }, null, 100, 101, 160);
            durationUnitLabel = Place(inputGroup, new Label(), "s", 266, 103, 24);
            Place(inputGroup, new Label(), "Name", 8, 130, 90);
            fileNameTextBox = Place(inputGroup, new TextBox { ReadOnly = true }, null, 100, 128, 190);

            // Sound tab: preset and its reference values
            GroupBox presetGroup = Place(soundTab, new GroupBox(), "Preset", 8, 172, 300, 134);
            presetComboBox = Place(presetGroup, new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, null, 8, 20, 282);
            presetComboBox.Items.AddRange(new object[] { "Preset 0", "Preset 1", "Preset 2", "Preset 3" });
            presetComboBox.SelectedIndexChanged += OnPresetChanged;
            Place(presetGroup, new Label(), "Reference", 8, 51, 90);
            referenceTextBox = Place(presetGroup, new TextBox(), null, 100, 49, 190);
            Place(presetGroup, new Label(), "Detail", 8, 78, 90);
            detailTextBox = Place(presetGroup, new TextBox(), null, 100, 76, 190);
            noteLabel = Place(presetGroup, new Label(), "Note", 8, 105, 90);
            noteTextBox = Place(presetGroup, new TextBox(), null, 100, 103, 190);

            // Sound tab: peaks, score and mean
            GroupBox peakGroup = Place(soundTab, new GroupBox(), "Peaks", 8, 310, 300, 160);
            Place(peakGroup, new Label(), "First peak (s)", 8, 22, 100);
            firstPeakTimeBox = Place(peakGroup, new MaskedTextBox { ReadOnly = true }, "---", 110, 20, 180);
            Place(peakGroup, new Label(), "Second peak (s)", 8, 49, 100);
            secondPeakTimeBox = Place(peakGroup, new MaskedTextBox { ReadOnly = true }, "---", 110, 47, 180);
            Place(peakGroup, new Label(), "Difference (s)", 8, 76, 100);
            peakDifferenceBox = Place(peakGroup, new MaskedTextBox { ReadOnly = true }, null, 110, 74, 180);
            Place(peakGroup, new Label(), "Score", 8, 103, 100);
            scoreMaskedBox = Place(peakGroup, new MaskedTextBox { ReadOnly = true }, null, 110, 101, 180);
            Place(peakGroup, new Label(), "Mean score", 8, 130, 100);
            meanTextBox = Place(peakGroup, new TextBox { ReadOnly = true }, null, 110, 128, 180);

            // Sound tab: recording, playing and the companion program
            GroupBox recordGroup = Place(soundTab, new GroupBox(), "Record", 8, 474, 300, 190);
            folderLabel = Place(recordGroup, new Label(), "Folder", 8, 22, 70);
            pathTextBox = Place(recordGroup, new TextBox(), null, 80, 20, 170);
            browseButton = Place(recordGroup, new Button(), "...", 254, 19, 36);
            browseButton.Click += BrowseFolder;
            toolTip.SetToolTip(browseButton, "Folder for recordings");
            fileNameLabel = Place(recordGroup, new Label(), "File name", 8, 49, 70);
            recordFileNameTextBox = Place(recordGroup, new TextBox(), "sound.wav", 80, 47, 210);
            delayLabel = Place(recordGroup, new Label(), "Delay (ms)", 8, 76, 70);
            delayTextBox = Place(recordGroup, new MaskedTextBox(), "1000", 80, 74, 210);
            recordCheckBox = Place(recordGroup, new CheckBox { Appearance = Appearance.Button, TextAlign = ContentAlignment.MiddleCenter, BackColor = Color.Lime }, "Start Record", 8, 102, 92, 28);
            recordCheckBox.CheckedChanged += ToggleRecording;
            playButton = Place(recordGroup, new Button { Enabled = false }, "Play", 104, 102, 90, 28);
            playButton.Click += OnPlayClick;
            companionButton = Place(recordGroup, new Button(), "Companion", 198, 102, 92, 28);
            companionButton.Click += LaunchStartupFile;
            progressBar = Place(recordGroup, new ProgressBar(), null, 8, 136, 282, 18);
            statusLabel = Place(recordGroup, new Label(), "", 8, 160, 282);

            // Sound tab: graph and results
            graphPanel = Place(soundTab, new Panel(), null, 316, 8, 660, 420);
            graphPanel.Paint += OnRecordPanelPaint;
            graphControl = new ZedGraphControl { Dock = DockStyle.Fill };
            graphPanel.Controls.Add(graphControl);
            dataGrid = Place(soundTab, new DataGridView
            {
                ReadOnly = true,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect
            }, null, 316, 434, 660, 230);
            dataGrid.MouseDown += SelectGridRow;
            dataGrid.CellContentClick += OnGridCellContentClick;

            // Serial tab: port settings; the open button stays outside the group, which locks while open
            portGroup = Place(serialTab, new GroupBox(), "Port", 8, 8, 300, 164);
            portLabel = Place(portGroup, new Label(), "Port", 8, 22, 80);
            portComboBox = Place(portGroup, new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, null, 90, 20, 200);
            portComboBox.DropDown += OnPortComboDropDown;
            baudLabel = Place(portGroup, new Label(), "Baud rate", 8, 49, 80);
            baudRateCombo = Place(portGroup, new ComboBox(), null, 90, 47, 200);
            baudRateCombo.Items.AddRange(new object[] { "300", "1200", "2400", "4800", "9600", "14400", "19200", "38400", "57600", "115200" });
            baudRateCombo.Validating += ValidateBaudRate;
            dataBitsLabel = Place(portGroup, new Label(), "Data bits", 8, 76, 80);
            dataBitsCombo = Place(portGroup, new ComboBox(), null, 90, 74, 200);
            dataBitsCombo.Items.AddRange(new object[] { "5", "6", "7", "8" });
            dataBitsCombo.Validating += ValidateDataBits;
            parityLabel = Place(portGroup, new Label(), "Parity", 8, 103, 80);
            parityCombo = Place(portGroup, new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, null, 90, 101, 200);
            stopBitsLabel = Place(portGroup, new Label(), "Stop bits", 8, 130, 80);
            stopBitsCombo = Place(portGroup, new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, null, 90, 128, 200);
            connectButton = Place(serialTab, new Button(), "Open Port", 8, 178, 300, 28);
            connectButton.Click += OnConnectClicked;

            // Serial tab: modem lines, data mode and log options
            signalGroup = Place(serialTab, new GroupBox(), "Lines", 8, 212, 300, 76);
            dtrCheckBox = Place(signalGroup, new CheckBox(), "DTR", 8, 20, 60);
            dtrCheckBox.CheckedChanged += OnDtrCheckedChanged;
            rtsCheckBox = Place(signalGroup, new CheckBox(), "RTS", 70, 20, 60);
            rtsCheckBox.CheckedChanged += OnRtsCheckedChanged;
            checkBoxCd = Place(signalGroup, new CheckBox { AutoCheck = false }, "CD", 8, 46, 60);
            checkBoxDsr = Place(signalGroup, new CheckBox { AutoCheck = false }, "DSR", 70, 46, 60);
            checkBoxCts = Place(signalGroup, new CheckBox { AutoCheck = false }, "CTS", 132, 46, 60);
            dataModeGroup = Place(serialTab, new GroupBox(), "Data mode", 8, 294, 300, 50);
            textModeRadio = Place(dataModeGroup, new RadioButton(), "Text", 8, 20, 80);
            textModeRadio.CheckedChanged += OnTextModeChecked;
            hexModeRadio = Place(dataModeGroup, new RadioButton(), "Hex", 100, 20, 80);
            hexModeRadio.CheckedChanged += OnHexModeChecked;
            clearOnOpenCheck = Place(serialTab, new CheckBox(), "Clear log on open", 8, 350, 300);
            clearOnConnectCheckBox = Place(serialTab, new CheckBox(), "Clear log when DTR is set", 8, 376, 300);

            // Serial tab: log and send line
            logPanel = Place(serialTab, new Panel(), null, 316, 8, 660, 620);
            clearLogMenuItem = new ToolStripMenuItem("Clear log", null, OnClearLogClick);
            logContextMenu = new ContextMenuStrip(components);
            logContextMenu.Items.Add(clearLogMenuItem);
            logTextBox = new RichTextBox { Dock = DockStyle.Fill, ReadOnly = true, ContextMenuStrip = logContextMenu };
            logPanel.Controls.Add(logTextBox);
            sendLabel = Place(serialTab, new Label(), "Send", 316, 638, 40);
            sendBox = Place(serialTab, new TextBox(), null, 358, 636, 420);
            sendBox.KeyDown += OnEnterKeyDown;
            sendBox.KeyPress += OnKeyPressFilter;
            sendButton = Place(serialTab, new Button(), "Send", 784, 634, 90, 26);
            sendButton.Click += OnSendClicked;
            closeLogButton = Place(serialTab, new Button(), "Close log", 880, 634, 96, 26);
            closeLogButton.Click += OnLogTabClosed;

            // Pages tab
            gainGroup = Place(pagesTab, new GroupBox(), "Gain", 8, 8, 300, 80);
            gainLabel = Place(gainGroup, new Label(), "Gain", 8, 22, 80);
            gainMaskBox = Place(gainGroup, new MaskedTextBox(), null, 90, 20, 200);
            offsetLabel = Place(gainGroup, new Label(), "", 8, 50, 282);
            previewPicture = Place(pagesTab, new PictureBox { BorderStyle = BorderStyle.FixedSingle }, null, 316, 8, 660, 420);

            ClientSize = new Size(1000, 720);
            Controls.Add(tabs);
            Controls.Add(mainMenu);
            MainMenuStrip = mainMenu;
            Text = "Sound Pattern Recognizer";
            Load += OnLoad;
            FormClosing += OnFormClosing;
        }

        private static T Place<T>(Control parent, T control, string text, int x, int y, int width, int height = 23) where T : Control
        {
            if (text != null) control.Text = text;
            control.SetBounds(x, y, width, height);
            parent.Controls.Add(control);
            return control;
        }
    }
}
