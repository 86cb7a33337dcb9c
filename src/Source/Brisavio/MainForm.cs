/*
 * A Windows Forms window that runs every device or file job on one Background worker as a chain of
 * steps. A menu handler records the step in Step, hands the matching action to the worker and
 * starts it. When a run ends, Worker_RunWorkerCompleted reads Step to pick the next step. A device
 * download goes contact, headers, parameters, each log in turn, then release comms. The public
 * static fields keep the shown log, its info lines, the time link target and the overlay trace.
 * Selecting a log, record or linked log refreshes the records list, the time-linked list and the
 * graph panel.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using BackgroundTask;
using LogListCommon;
using LogListInterfaces;
using PreSelectedComPorts;

namespace MainNamespace
{
    /// <summary>
    /// The main window. Every job runs through one Background, a step at a time: each step is named by a
    /// SequenceAction and carried out by a BackgroundCode action, and the next step starts when the last completes.
    /// The window lists the logs of the current LogData and shows the records, graphs and time links of the one chosen.
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// Used as the starting folder of both the open and the save dialog.
        /// </summary>
        public static string HomeDirectory;
        /// <summary>
        /// InfoString1 to InfoString3 are rebuilt by ShowLogs and stay empty unless the parameter
        /// list holds both the date and the time codes.
        /// </summary>
        public static string InfoString1 = "";
        public static string InfoString2 = "";
        public static string InfoString3 = "";
        public static string DataStatus = "";
        public static string HeadingString = "";
        /// <summary>
        /// Set from the LogList selection and reset to null by ShowLogs, so handlers that touch the
        /// graph return early until a log is picked.
        /// </summary>
        public static LogListInterface DisplayedLog;
        /// <summary>
        /// This form only reads TargetDate and TargetTime, passing them to HasBufferAtTime when it
        /// lists time-linked logs.
        /// </summary>
        public static ushort TargetDate;
        public static ushort TargetTime;
        /// <summary>
        /// Set by the overlay button, cleared by the clear button and by ShowLogs; the graph panel
        /// is invalidated after each change.
        /// </summary>
        public static LogListInterface ExtraTraceLog;
        public static int ExtraTraceRecordIndex;

        /// <summary>
        /// StartStep does not check IsBusy, so it is called only after an IsBusy check or from the
        /// completion handler, once the previous run has ended.
        /// </summary>
        public Background Worker;
        protected ushort Step;              // the SequenceAction that Worker is carrying out
        protected int LogToDownload;        // index in CurrentLogData.loglist of the log being downloaded

        private MenuStrip MainMenu;
        private ToolStripMenuItem FileMenu;
        private ToolStripMenuItem OpenMenuItem;
        private ToolStripMenuItem SaveMenuItem;
        private ToolStripMenuItem PrintMenuItem;
        private ToolStripMenuItem ExitMenuItem;
        private ToolStripMenuItem DeviceMenu;
        private ToolStripMenuItem CommsSettingsMenuItem;
        private ToolStripMenuItem DownloadLogsMenuItem;
        private ToolStripMenuItem CancelMenuItem;
        private ToolStripMenuItem ContactDeviceMenuItem;
        private ToolStripMenuItem EnterBootloaderMenuItem;
        private ToolStripMenuItem EnterApplicationMenuItem;
        private ToolStripMenuItem RunApplicationMenuItem;
        private ToolStripMenuItem ReleaseCommsMenuItem;
        private Label DeviceStatus;
        private ProgressBar Progress;
        private Label InfoLabel1;
        private Label InfoLabel2;
        private Label InfoLabel3;
        private Label DataStatusLabel;
        private ListBox LogList;
        private Label LinkedLabel;
        private ListBox LinkedLogs;
        private Label HeadingLabel;
        private ListBox RecordList;
        private Panel GraphSettings;
        private ComboBox DisplayTypeBox;
        private ComboBox UnitsBox;
        private ComboBox RangeBox;
        private NumericUpDown BaseUpDown;
        private NumericUpDown RangeUpDown;
        private CheckBox SmoothingBox;
        private Button OverlayButton;
        private Button ClearOverlayButton;
        private Panel GraphPanel;
        private OpenFileDialog OpenLogDialog;
        private SaveFileDialog SaveLogDialog;
        private IContainer components = null;

        public MainForm()
        {
            // Setting the three combo boxes to index 0 raises GraphSettings_Changed, which returns
            // at once because DisplayedLog is still null.
            InitializeComponent();
            Text = Program.appName;
            Worker = new Background();
            Worker.WorkerReportsProgress = true;
            Worker.WorkerSupportsCancellation = true;
            Worker.NotifyNewEntries = true;
            Worker.ProgressChanged += Worker_ProgressChanged;
            Worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
            DisplayTypeBox.SelectedIndex = 0;
            UnitsBox.SelectedIndex = 0;
            RangeBox.SelectedIndex = 0;
            ShowDevice();
        }

        protected bool PortOpen
        {
            // Menu handlers use this to choose between switching mode on an open port and
            // contacting the device from scratch.
            get { return Worker.Serial != null && Worker.Serial.PortOpen; }
        }

        protected void StartStep(ushort step, ushort action)
        {
            // Step is set before the run starts, so the completion handler sees the step that
            // actually ran.
            Step = step;
            Worker.BackgroundAction = action;
            Worker.RunWorkerAsync();
        }

        protected void StartJob(ushort step, ushort action)
        {
            // A request made while a job runs is dropped without any message.
            if (!Worker.IsBusy)
                StartStep(step, action);
        }

        protected void NewLogData()
        {
            // Worker.ParameterList is repointed at the new data's parameter list so that both
            // refer to the one being filled.
            Worker.CurrentLogData = new LogData();
            Worker.ParameterList = Worker.CurrentLogData.ParameterList;
        }

        private void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // ProgressPercentage doubles as a message code. NEW_CONNECTION refreshes the device
            // line, and -2 carries a log in UserState whose records have grown. Any other value is
            // a percentage clamped to 0..100, so 130 shows as 100 and -5 as 0.
            switch (e.ProgressPercentage)
            {
                case Background.NEW_CONNECTION:
                    ShowDevice();
                    break;
                case -2:
                    if (e.UserState == DisplayedLog)
                        ShowRecords(Math.Max(RecordList.SelectedIndex, 0));
                    break;
                default:
                    Progress.Value = Math.Min(Math.Max(e.ProgressPercentage, 0), 100);
                    break;
            }
        }

        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Progress.Value = 0;
            ShowDevice();
            // An error ends the chain with a message and starts no release step.
            if (e.Error != null)
            {
                MessageBox.Show(this, e.Error.Message, Program.appName);
                return;
            }
            if (e.Cancelled || Worker.CancellationPending)
            {
                // Comms are released after a cancel unless the step that ended was already the
                // release, which keeps cancel from looping. With no serial port there is nothing
                // to release.
                if (Step != SequenceAction.ALL_READ && Worker.Serial != null)
                    StartStep(SequenceAction.ALL_READ, BackgroundCode.ACT_RELEASE_COMMS);
                return;
            }
            // Steps without a case here, such as contact, save, print and release, end the chain.
            switch (Step)
            {
                case SequenceAction.START_DOWNLOADING_LOGS:
                    StartStep(SequenceAction.LOAD_LOG_HEADERS, BackgroundCode.ACT_DOWNLOAD_LOG_HEADERS);
                    break;
                case SequenceAction.LOAD_LOG_HEADERS:
                    // The port name becomes the data source shown in the status line.
                    ShowLogs(Worker.Serial.Name);
                    StartStep(SequenceAction.PERFORM_DOWNLOAD_PARAMETERS, BackgroundCode.ACT_DOWNLOAD_PARAMETERS);
                    break;
                case SequenceAction.PERFORM_DOWNLOAD_PARAMETERS:
                case SequenceAction.DOWNLOAD_A_LOG:
                    if (DisplayedLog == Worker.ParameterList)
                        ShowRecords(Math.Max(RecordList.SelectedIndex, 0));
                    // LogToDownload is raised before use, starting from the 0 set by the download
                    // menu. With three logs the chain downloads indexes 1 and 2, then releases
                    // comms.
                    if (++LogToDownload < Worker.CurrentLogData.loglist.Count)
                    {
                        Worker.Log = Worker.CurrentLogData.loglist[LogToDownload];
                        StartStep(SequenceAction.DOWNLOAD_A_LOG, BackgroundCode.ACT_DOWNLOAD_LOG);
                    }
                    else
                        StartStep(SequenceAction.ALL_READ, BackgroundCode.ACT_RELEASE_COMMS);
                    break;
                case SequenceAction.READ_LOG_FILE:
                    ShowLogs(Worker.CurrentLogData.LogFilename);
                    break;
            }
        }

        private void ShowDevice()
        {
            ComPorts.ComPort serial = Worker.Serial;
            // With a serial port, the line reads as port name, then the found device and its build
            // number.
            DeviceStatus.Text = serial == null ? "No device"
                : string.Format("{0}: {1} build {2}", serial.Name, serial.DeviceFound, serial.DeviceBuild);
        }

        /// <summary>
        /// Lists the logs of the current LogData and describes where and when its data was taken
        /// </summary>
        private void ShowLogs(string source)
        {
            LogData data = Worker.CurrentLogData;
            ParamList parameters = data.ParameterList;
            // DisplayedLog is cleared first because the control resets below raise selection and
            // settings events. Those handlers then return early instead of acting on the old log.
            DisplayedLog = null;
            ExtraTraceLog = null;
            HeadingString = "";
            HeadingLabel.Text = "";
            RecordList.Items.Clear();
            LinkedLogs.Items.Clear();
            GraphSettings.Enabled = false;
            GraphPanel.Visible = false;
            // RangeBox is not reset here, so the chosen range type stays in the box.
            DisplayTypeBox.SelectedIndex = UnitsBox.SelectedIndex = 0;
            SmoothingBox.Checked = false;
            // Clearing the list can raise LogList_SelectedIndexChanged with no item, and that
            // handler then returns.
            LogList.Items.Clear();
            foreach (LogListInterface log in data.loglist)
                LogList.Items.Add(log);

            InfoString1 = InfoString2 = InfoString3 = "";
            // Device details are only shown when the parameter list has both the date and the time
            // codes; otherwise the three info lines stay blank.
            if (parameters.FindLineForCode(MessageKey.FromProgram(progcodes.ElladorProgram.PROG_DAT)) != null
                && parameters.FindLineForCode(MessageKey.FromProgram(progcodes.ElladorProgram.PROG_TIM)) != null)
            {
                ushort[] date = data.DumpedDate;
                ushort[] time = data.DumpedTime;
                InfoString1 = string.Format("{0} build {1}", data.DeviceType, data.BuildId);
                InfoString2 = string.Format("Software {0}  Serial number {1}  Card number {2}",
                    parameters.VersionString, data.SerialNumber, data.CardNumber);
                // Each part is zero-padded: the year to four digits, the rest to two, so a year of
                // 7 prints as 0007.
                InfoString3 = string.Format("Data taken {0:0000}/{1:00}/{2:00} {3:00}:{4:00}:{5:00}",
                    date[0], date[1], date[2], time[0], time[1], time[2]);
            }
            DataStatus = "Data from " + source;
            InfoLabel1.Text = InfoString1;
            InfoLabel2.Text = InfoString2;
            InfoLabel3.Text = InfoString3;
            DataStatusLabel.Text = DataStatus;
        }

        private void ShowRecords(int selected)
        {
            // Only the first CountRead records are listed, so during a download the list shows
            // just the records read so far. BeginUpdate stops the list redrawing on each add.
            RecordList.BeginUpdate();
            RecordList.Items.Clear();
            for (int i = 0; i < DisplayedLog.CountRead; i++)
                RecordList.Items.Add(DisplayedLog.Records[i]);
            RecordList.EndUpdate();
            // The old selection is restored only if that index still exists. Setting it raises
            // RecordList_SelectedIndexChanged, which redoes the time link.
            if (selected < RecordList.Items.Count)
                RecordList.SelectedIndex = selected;
            GraphPanel.Invalidate();
        }

        private void ShowRange()
        {
            // Base and range can be edited only in the expanded range type.
            bool expanded = DisplayedLog.RangeType == DisplayRangeType.DISPLAY_RANGE_EXPANDED;
            BaseUpDown.Enabled = expanded;
            RangeUpDown.Enabled = expanded;
            if (expanded)
            {
                // Both values are read before any control changes, because each assignment below
                // raises a ValueChanged handler that writes back into DisplayedLog.
                int displayBase = DisplayedLog.DisplayBase;
                int displayRange = DisplayedLog.DisplayRange;
                // Maximum is set before Value because NumericUpDown throws if Value lies outside
                // Minimum..Maximum. RangeUpDown's minimum is 1, so DisplayRange must be between 1
                // and the limit.
                BaseUpDown.Maximum = DisplayedLog.DisplayRangeLimit;
                RangeUpDown.Maximum = DisplayedLog.DisplayRangeLimit;
                BaseUpDown.Value = displayBase;
                RangeUpDown.Value = displayRange;
            }
        }

        private void LogList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedItem is null while the list is being cleared.
            if (LogList.SelectedItem == null)
                return;
            DisplayedLog = (LogListInterface)LogList.SelectedItem;
            HeadingString = DisplayedLog.RecordHeaderString();
            HeadingLabel.Text = HeadingString;
            LinkedLogs.Items.Clear();
            // The graph controls and panel are only available for logs that have a buffer. The
            // overlay trace is kept across log changes.
            GraphSettings.Enabled = DisplayedLog.HasBuffer;
            GraphPanel.Visible = DisplayedLog.HasBuffer;
            ShowRecords(0);
        }

        private void RecordList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedIndex is -1 when the list is cleared or empty.
            if (RecordList.SelectedIndex < 0)
                return;
            DisplayedLog.RecordIndex = RecordList.SelectedIndex;
            // The record index must be set before LinkByTime, which works from the selected
            // record.
            DisplayedLog.LinkByTime();
            LinkedLogs.Items.Clear();
            if (DisplayedLog.TimeLinked)
            {
                foreach (LogListInterface log in Worker.CurrentLogData.loglist)
                {
                    // Every log in the list is cast to LogListCommon.LogListCommon, so a log of
                    // another class would throw InvalidCastException here.
                    if (log != DisplayedLog && ((LogListCommon.LogListCommon)log).HasBufferAtTime(TargetDate, TargetTime))
                        LinkedLogs.Items.Add(log);
                }
            }
            if (DisplayedLog.HasBuffer)
                ShowRange();
            GraphPanel.Invalidate();
        }

        private void LinkedLogs_SelectedIndexChanged(object sender, EventArgs e)
        {
            LogListInterface log = (LogListInterface)LinkedLogs.SelectedItem;
            if (log == null)
                return;
            // The record is read first because selecting the log runs
            // LogList_SelectedIndexChanged. That calls ShowRecords(0) and moves the log to record
            // 0 and clears LinkedLogs, so the saved index is then reapplied.
            int record = log.RecordIndex;   // set by HasBufferAtTime
            LogList.SelectedItem = log;
            RecordList.SelectedIndex = record;
        }

        private void GraphSettings_Changed(object sender, EventArgs e)
        {
            // Display type, units and smoothing boxes share this handler with RangeBox; all of
            // them are ignored for logs without a buffer.
            if (DisplayedLog == null || !DisplayedLog.HasBuffer)
                return;
            // Index 1 ("Histogram") selects the histogram; any other index, including -1, selects
            // the graph.
            DisplayedLog.DisplayType = DisplayTypeBox.SelectedIndex == 1 ? DisplayAs.DISPLAY_AS_HISTOGRAM : DisplayAs.DISPLAY_AS_GRAPH;
            DisplayedLog.DisplayUnits = (DisplayUnitsType)Math.Max(UnitsBox.SelectedIndex, 0);
            DisplayedLog.Smoothing = SmoothingBox.Checked;
            // The range type is only rewritten when RangeBox itself changed, so editing the other
            // settings does not reset a chosen base and range. Box indexes 0..2 are cast straight
            // to DisplayRangeType, so the item order must match the enum values.
            if (sender == RangeBox)
            {
                DisplayedLog.RangeType = (DisplayRangeType)Math.Max(RangeBox.SelectedIndex, 0);
                ShowRange();
            }
            GraphPanel.Invalidate();
        }

        private void BaseUpDown_ValueChanged(object sender, EventArgs e)
        {
            // ShowRange also triggers this handler when it loads the log's own values into the
            // control.
            if (DisplayedLog == null)
                return;
            DisplayedLog.DisplayBase = (int)BaseUpDown.Value;
            GraphPanel.Invalidate();
        }

        private void RangeUpDown_ValueChanged(object sender, EventArgs e)
        {
            if (DisplayedLog == null)
                return;
            DisplayedLog.DisplayRange = (int)RangeUpDown.Value;
            GraphPanel.Invalidate();
        }

        private void OverlayButton_Click(object sender, EventArgs e)
        {
            // The overlay keeps the log and the record selected now; later selections do not move
            // it.
            ExtraTraceLog = DisplayedLog;
            ExtraTraceRecordIndex = DisplayedLog.RecordIndex;
            GraphPanel.Invalidate();
        }

        private void ClearOverlayButton_Click(object sender, EventArgs e)
        {
            ExtraTraceLog = null;
            GraphPanel.Invalidate();
        }

        private void GraphPanel_Paint(object sender, PaintEventArgs e)
        {
            // The graph fills the whole client area of the panel.
            if (DisplayedLog != null && DisplayedLog.HasBuffer)
                DisplayedLog.DrawLogGraph(e.Graphics, GraphPanel.ClientRectangle);
        }

        private void OpenMenuItem_Click(object sender, EventArgs e)
        {
            // The dialog is not offered while a job runs, because a fresh LogData would replace
            // the one the worker is using.
            if (Worker.IsBusy)
                return;
            OpenLogDialog.InitialDirectory = HomeDirectory;
            if (OpenLogDialog.ShowDialog(this) != DialogResult.OK)
                return;
            NewLogData();
            // The file name is stored before the read step, and the completion handler shows it as
            // the data source.
            Worker.CurrentLogData.LogFilename = OpenLogDialog.FileName;
            StartStep(SequenceAction.READ_LOG_FILE, BackgroundCode.ACT_READ_LOG_FILE);
        }

        private void SaveMenuItem_Click(object sender, EventArgs e)
        {
            if (Worker.IsBusy || Worker.CurrentLogData == null)
                return;
            SaveLogDialog.InitialDirectory = HomeDirectory;
            if (SaveLogDialog.ShowDialog(this) != DialogResult.OK)
                return;
            // The chosen name replaces LogFilename before saving, so later code sees the saved
            // file's name.
            Worker.CurrentLogData.LogFilename = SaveLogDialog.FileName;
            StartStep(SequenceAction.SAVE, BackgroundCode.ACT_SAVE);
        }

        private void PrintMenuItem_Click(object sender, EventArgs e)
        {
            if (Worker.IsBusy || DisplayedLog == null)
                return;
            // The print step works on Worker.Log, so the displayed log is handed over first.
            Worker.Log = DisplayedLog;
            StartStep(SequenceAction.PRINT, BackgroundCode.ACT_PRINT);
        }

        private void ExitMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void CommsSettingsMenuItem_Click(object sender, EventArgs e)
        {
            // The settings dialog is modal and can be opened while a job runs.
            new ComPortForm().ShowDialog(this);
        }

        private void DownloadLogsMenuItem_Click(object sender, EventArgs e)
        {
            if (Worker.IsBusy)
                return;
            NewLogData();
            // LogToDownload restarts at 0 for the chain in Worker_RunWorkerCompleted.
            Worker.ParameterList.InitForLoading();
            LogToDownload = 0;
            // The first action only contacts the device; the START_DOWNLOADING_LOGS step makes the
            // completion handler move on to the headers.
            StartStep(SequenceAction.START_DOWNLOADING_LOGS, BackgroundCode.ACT_CONTACT_DEVICE);
        }

        private void CancelMenuItem_Click(object sender, EventArgs e)
        {
            // Cancellation is only requested; Worker_RunWorkerCompleted then releases comms.
            if (Worker.IsBusy)
                Worker.CancelAsync();
        }

        private void ContactDeviceMenuItem_Click(object sender, EventArgs e)
        {
            StartJob(SequenceAction.CONTACT_DEVICE, BackgroundCode.ACT_CONTACT_DEVICE);
        }

        private void EnterBootloaderMenuItem_Click(object sender, EventArgs e)
        {
            // An open port is asked to switch to its bootloader; otherwise the bootloader is
            // contacted directly.
            if (PortOpen)
                StartJob(SequenceAction.ENTER_BOOTLOADER, BackgroundCode.ACT_ENTER_BOOTLOADER);
            else
                StartJob(SequenceAction.CONTACT_BOOTLOADER, BackgroundCode.ACT_CONTACT_BOOTLOADER);
        }

        private void EnterApplicationMenuItem_Click(object sender, EventArgs e)
        {
            // Without an open port this falls back to an ordinary device contact.
            if (PortOpen)
                StartJob(SequenceAction.ENTER_APPLICATION, BackgroundCode.ACT_ENTER_APPLICATION);
            else
                StartJob(SequenceAction.CONTACT_DEVICE, BackgroundCode.ACT_CONTACT_DEVICE);
        }

        private void RunApplicationMenuItem_Click(object sender, EventArgs e)
        {
            StartJob(SequenceAction.RUN_APP, BackgroundCode.ACT_RUN_APP);
        }

        private void ReleaseCommsMenuItem_Click(object sender, EventArgs e)
        {
            // Running the release under ALL_READ means completion starts nothing more, even after
            // a cancel.
            StartJob(SequenceAction.ALL_READ, BackgroundCode.ACT_RELEASE_COMMS);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // InitializeComponent never assigns components, so only the base disposal does any
            // work here.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            MainMenu = new System.Windows.Forms.MenuStrip();
            FileMenu = new System.Windows.Forms.ToolStripMenuItem();
            OpenMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            SaveMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            PrintMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            ExitMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            DeviceMenu = new System.Windows.Forms.ToolStripMenuItem();
            CommsSettingsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            DownloadLogsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            CancelMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            ContactDeviceMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            EnterBootloaderMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            EnterApplicationMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            RunApplicationMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            ReleaseCommsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            DeviceStatus = new System.Windows.Forms.Label();
            Progress = new System.Windows.Forms.ProgressBar();
            InfoLabel1 = new System.Windows.Forms.Label();
            InfoLabel2 = new System.Windows.Forms.Label();
            InfoLabel3 = new System.Windows.Forms.Label();
            DataStatusLabel = new System.Windows.Forms.Label();
            LogList = new System.Windows.Forms.ListBox();
            LinkedLabel = new System.Windows.Forms.Label();
            LinkedLogs = new System.Windows.Forms.ListBox();
            HeadingLabel = new System.Windows.Forms.Label();
            RecordList = new System.Windows.Forms.ListBox();
            GraphSettings = new System.Windows.Forms.Panel();
            DisplayTypeBox = new System.Windows.Forms.ComboBox();
            UnitsBox = new System.Windows.Forms.ComboBox();
            RangeBox = new System.Windows.Forms.ComboBox();
            BaseUpDown = new System.Windows.Forms.NumericUpDown();
            RangeUpDown = new System.Windows.Forms.NumericUpDown();
            SmoothingBox = new System.Windows.Forms.CheckBox();
            OverlayButton = new System.Windows.Forms.Button();
            ClearOverlayButton = new System.Windows.Forms.Button();
            GraphPanel = new System.Windows.Forms.Panel();
            OpenLogDialog = new System.Windows.Forms.OpenFileDialog();
            SaveLogDialog = new System.Windows.Forms.SaveFileDialog();
            MainMenu.SuspendLayout();
            GraphSettings.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(BaseUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(RangeUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // MainMenu
            // 
            MainMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { FileMenu, DeviceMenu });
            MainMenu.Location = new System.Drawing.Point(0, 0);
            MainMenu.Name = "MainMenu";
            MainMenu.Size = new System.Drawing.Size(1000, 24);
            MainMenu.TabIndex = 0;
            // 
            // FileMenu
            // 
            FileMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { OpenMenuItem, SaveMenuItem, PrintMenuItem, ExitMenuItem });
            FileMenu.Name = "FileMenu";
            FileMenu.Text = "&File";
            // 
            // OpenMenuItem
            // 
            OpenMenuItem.Name = "OpenMenuItem";
            OpenMenuItem.Text = "&Open...";
            OpenMenuItem.Click += new System.EventHandler(OpenMenuItem_Click);
            // 
            // SaveMenuItem
            // 
            SaveMenuItem.Name = "SaveMenuItem";
            SaveMenuItem.Text = "&Save...";
            SaveMenuItem.Click += new System.EventHandler(SaveMenuItem_Click);
            // 
            // PrintMenuItem
            // 
            PrintMenuItem.Name = "PrintMenuItem";
            PrintMenuItem.Text = "&Print";
            PrintMenuItem.Click += new System.EventHandler(PrintMenuItem_Click);
            // 
            // ExitMenuItem
            // 
            ExitMenuItem.Name = "ExitMenuItem";
            ExitMenuItem.Text = "E&xit";
            ExitMenuItem.Click += new System.EventHandler(ExitMenuItem_Click);
            // 
            // DeviceMenu
            // 
            DeviceMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { CommsSettingsMenuItem, DownloadLogsMenuItem, CancelMenuItem, ContactDeviceMenuItem, EnterBootloaderMenuItem, EnterApplicationMenuItem, RunApplicationMenuItem, ReleaseCommsMenuItem });
            DeviceMenu.Name = "DeviceMenu";
            DeviceMenu.Text = "&Device";
            // 
            // CommsSettingsMenuItem
            // 
            CommsSettingsMenuItem.Name = "CommsSettingsMenuItem";
            CommsSettingsMenuItem.Text = "Comms &settings...";
            CommsSettingsMenuItem.Click += new System.EventHandler(CommsSettingsMenuItem_Click);
            // 
            // DownloadLogsMenuItem
            // 
            DownloadLogsMenuItem.Name = "DownloadLogsMenuItem";
            DownloadLogsMenuItem.Text = "&Download logs";
            DownloadLogsMenuItem.Click += new System.EventHandler(DownloadLogsMenuItem_Click);
            // 
            // CancelMenuItem
            // 
            CancelMenuItem.Name = "CancelMenuItem";
            CancelMenuItem.Text = "&Cancel";
            CancelMenuItem.Click += new System.EventHandler(CancelMenuItem_Click);
            // 
            // ContactDeviceMenuItem
            // 
            ContactDeviceMenuItem.Name = "ContactDeviceMenuItem";
            ContactDeviceMenuItem.Text = "C&ontact device";
            ContactDeviceMenuItem.Click += new System.EventHandler(ContactDeviceMenuItem_Click);
            // 
            // EnterBootloaderMenuItem
            // 
            EnterBootloaderMenuItem.Name = "EnterBootloaderMenuItem";
            EnterBootloaderMenuItem.Text = "Enter &bootloader";
            EnterBootloaderMenuItem.Click += new System.EventHandler(EnterBootloaderMenuItem_Click);
            // 
            // EnterApplicationMenuItem
            // 
            EnterApplicationMenuItem.Name = "EnterApplicationMenuItem";
            EnterApplicationMenuItem.Text = "Enter &application";
            EnterApplicationMenuItem.Click += new System.EventHandler(EnterApplicationMenuItem_Click);
            // 
            // RunApplicationMenuItem
            // 
            RunApplicationMenuItem.Name = "RunApplicationMenuItem";
            RunApplicationMenuItem.Text = "&Run application";
            RunApplicationMenuItem.Click += new System.EventHandler(RunApplicationMenuItem_Click);
            // 
            // ReleaseCommsMenuItem
            // 
            ReleaseCommsMenuItem.Name = "ReleaseCommsMenuItem";
            ReleaseCommsMenuItem.Text = "R&elease comms";
            ReleaseCommsMenuItem.Click += new System.EventHandler(ReleaseCommsMenuItem_Click);
            // 
            // DeviceStatus
            // 
            DeviceStatus.Location = new System.Drawing.Point(12, 30);
            DeviceStatus.Name = "DeviceStatus";
            DeviceStatus.Size = new System.Drawing.Size(620, 20);
            DeviceStatus.TabIndex = 1;
            // 
            // Progress
            // 
            Progress.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            Progress.Location = new System.Drawing.Point(640, 30);
            Progress.Name = "Progress";
            Progress.Size = new System.Drawing.Size(348, 20);
            Progress.TabIndex = 2;
            // 
            // InfoLabel1
            // 
            InfoLabel1.Location = new System.Drawing.Point(12, 56);
            InfoLabel1.Name = "InfoLabel1";
            InfoLabel1.Size = new System.Drawing.Size(976, 18);
            InfoLabel1.TabIndex = 3;
            // 
            // InfoLabel2
            // 
            InfoLabel2.Location = new System.Drawing.Point(12, 74);
            InfoLabel2.Name = "InfoLabel2";
            InfoLabel2.Size = new System.Drawing.Size(976, 18);
            InfoLabel2.TabIndex = 4;
            // 
            // InfoLabel3
            // 
            InfoLabel3.Location = new System.Drawing.Point(12, 92);
            InfoLabel3.Name = "InfoLabel3";
            InfoLabel3.Size = new System.Drawing.Size(976, 18);
            InfoLabel3.TabIndex = 5;
            // 
            // DataStatusLabel
            // 
            DataStatusLabel.Location = new System.Drawing.Point(12, 110);
            DataStatusLabel.Name = "DataStatusLabel";
            DataStatusLabel.Size = new System.Drawing.Size(976, 18);
            DataStatusLabel.TabIndex = 6;
            // 
            // LogList
            // 
            LogList.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            LogList.Location = new System.Drawing.Point(12, 134);
            LogList.Name = "LogList";
            LogList.Size = new System.Drawing.Size(180, 400);
            LogList.TabIndex = 7;
            LogList.SelectedIndexChanged += new System.EventHandler(LogList_SelectedIndexChanged);
            // 
            // LinkedLabel
            // 
            LinkedLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            LinkedLabel.Location = new System.Drawing.Point(12, 542);
            LinkedLabel.Name = "LinkedLabel";
            LinkedLabel.Size = new System.Drawing.Size(180, 18);
            LinkedLabel.TabIndex = 8;
            LinkedLabel.Text = "Recorded at the same time:";
            // 
            // LinkedLogs
            // 
            LinkedLogs.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            LinkedLogs.Location = new System.Drawing.Point(12, 562);
            LinkedLogs.Name = "LinkedLogs";
            LinkedLogs.Size = new System.Drawing.Size(180, 146);
            LinkedLogs.TabIndex = 9;
            LinkedLogs.SelectedIndexChanged += new System.EventHandler(LinkedLogs_SelectedIndexChanged);
            // 
            // HeadingLabel
            // 
            HeadingLabel.Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 9F);
            HeadingLabel.Location = new System.Drawing.Point(200, 134);
            HeadingLabel.Name = "HeadingLabel";
            HeadingLabel.Size = new System.Drawing.Size(788, 18);
            HeadingLabel.TabIndex = 10;
            // 
            // RecordList
            // 
            RecordList.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            RecordList.Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 9F);
            RecordList.HorizontalScrollbar = true;
            RecordList.Location = new System.Drawing.Point(200, 154);
            RecordList.Name = "RecordList";
            RecordList.Size = new System.Drawing.Size(788, 250);
            RecordList.TabIndex = 11;
            RecordList.SelectedIndexChanged += new System.EventHandler(RecordList_SelectedIndexChanged);
            // 
            // GraphSettings
            // 
            GraphSettings.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            GraphSettings.Controls.Add(DisplayTypeBox);
            GraphSettings.Controls.Add(UnitsBox);
            GraphSettings.Controls.Add(RangeBox);
            GraphSettings.Controls.Add(BaseUpDown);
            GraphSettings.Controls.Add(RangeUpDown);
            GraphSettings.Controls.Add(SmoothingBox);
            GraphSettings.Controls.Add(OverlayButton);
            GraphSettings.Controls.Add(ClearOverlayButton);
            GraphSettings.Enabled = false;
            GraphSettings.Location = new System.Drawing.Point(200, 410);
            GraphSettings.Name = "GraphSettings";
            GraphSettings.Size = new System.Drawing.Size(788, 28);
            GraphSettings.TabIndex = 12;
            // 
            // DisplayTypeBox
            // 
            DisplayTypeBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            DisplayTypeBox.Items.AddRange(new object[] { "Graph", "Histogram" });
            DisplayTypeBox.Location = new System.Drawing.Point(0, 2);
            DisplayTypeBox.Name = "DisplayTypeBox";
            DisplayTypeBox.Size = new System.Drawing.Size(100, 24);
            DisplayTypeBox.TabIndex = 0;
            DisplayTypeBox.SelectedIndexChanged += new System.EventHandler(GraphSettings_Changed);
            // 
            // UnitsBox
            // 
            UnitsBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            UnitsBox.Items.AddRange(new object[] { "Units", "Counts" });
            UnitsBox.Location = new System.Drawing.Point(105, 2);
            UnitsBox.Name = "UnitsBox";
            UnitsBox.Size = new System.Drawing.Size(90, 24);
            UnitsBox.TabIndex = 1;
            UnitsBox.SelectedIndexChanged += new System.EventHandler(GraphSettings_Changed);
            // 
            // RangeBox
            // 
            RangeBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            RangeBox.Items.AddRange(new object[] { "Normal", "Expanded", "Blow up" });
            RangeBox.Location = new System.Drawing.Point(200, 2);
            RangeBox.Name = "RangeBox";
            RangeBox.Size = new System.Drawing.Size(100, 24);
            RangeBox.TabIndex = 2;
            RangeBox.SelectedIndexChanged += new System.EventHandler(GraphSettings_Changed);
            // 
            // BaseUpDown
            // 
            BaseUpDown.Enabled = false;
            BaseUpDown.Location = new System.Drawing.Point(305, 3);
            BaseUpDown.Name = "BaseUpDown";
            BaseUpDown.Size = new System.Drawing.Size(80, 22);
            BaseUpDown.TabIndex = 3;
            BaseUpDown.ValueChanged += new System.EventHandler(BaseUpDown_ValueChanged);
            // 
            // RangeUpDown
            // 
            RangeUpDown.Enabled = false;
            RangeUpDown.Location = new System.Drawing.Point(390, 3);
            RangeUpDown.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            RangeUpDown.Name = "RangeUpDown";
            RangeUpDown.Size = new System.Drawing.Size(80, 22);
            RangeUpDown.TabIndex = 4;
            RangeUpDown.Value = new decimal(new int[] { 1, 0, 0, 0 });
            RangeUpDown.ValueChanged += new System.EventHandler(RangeUpDown_ValueChanged);
            // 
            // SmoothingBox
            // 
            SmoothingBox.Location = new System.Drawing.Point(477, 3);
            SmoothingBox.Name = "SmoothingBox";
            SmoothingBox.Size = new System.Drawing.Size(95, 22);
            SmoothingBox.TabIndex = 5;
            SmoothingBox.Text = "Smoothing";
            SmoothingBox.CheckedChanged += new System.EventHandler(GraphSettings_Changed);
            // 
            // OverlayButton
            // 
            OverlayButton.Location = new System.Drawing.Point(578, 2);
            OverlayButton.Name = "OverlayButton";
            OverlayButton.Size = new System.Drawing.Size(100, 24);
            OverlayButton.TabIndex = 6;
            OverlayButton.Text = "Overlay trace";
            OverlayButton.Click += new System.EventHandler(OverlayButton_Click);
            // 
            // ClearOverlayButton
            // 
            ClearOverlayButton.Location = new System.Drawing.Point(683, 2);
            ClearOverlayButton.Name = "ClearOverlayButton";
            ClearOverlayButton.Size = new System.Drawing.Size(105, 24);
            ClearOverlayButton.TabIndex = 7;
            ClearOverlayButton.Text = "Clear overlay";
            ClearOverlayButton.Click += new System.EventHandler(ClearOverlayButton_Click);
            // 
            // GraphPanel
            // 
            GraphPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            GraphPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            GraphPanel.Location = new System.Drawing.Point(200, 442);
            GraphPanel.Name = "GraphPanel";
            GraphPanel.Size = new System.Drawing.Size(788, 266);
            GraphPanel.TabIndex = 13;
            GraphPanel.Visible = false;
            GraphPanel.Paint += new System.Windows.Forms.PaintEventHandler(GraphPanel_Paint);
            // 
            // OpenLogDialog
            // 
            OpenLogDialog.Title = "Open log file";
            // 
            // SaveLogDialog
            // 
            SaveLogDialog.Title = "Save log file";
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1000, 720);
            this.Controls.Add(GraphPanel);
            this.Controls.Add(GraphSettings);
            this.Controls.Add(RecordList);
            this.Controls.Add(HeadingLabel);
            this.Controls.Add(LinkedLogs);
            this.Controls.Add(LinkedLabel);
            this.Controls.Add(LogList);
            this.Controls.Add(DataStatusLabel);
            this.Controls.Add(InfoLabel3);
            this.Controls.Add(InfoLabel2);
            this.Controls.Add(InfoLabel1);
            this.Controls.Add(Progress);
            this.Controls.Add(DeviceStatus);
            this.Controls.Add(MainMenu);
            this.MainMenuStrip = MainMenu;
            this.Name = "MainForm";
            MainMenu.ResumeLayout(false);
            MainMenu.PerformLayout();
            GraphSettings.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(BaseUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(RangeUpDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
