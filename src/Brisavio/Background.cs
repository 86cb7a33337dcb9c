/*
 * A BackgroundWorker whose DoWork handler dispatches on the numeric BackgroundAction code. The
 * codes cover serial-port control, parameter and log downloads over Serial, reading and writing
 * log files, and printing. Callers set BackgroundAction and whichever shared fields that action
 * reads (Serial, ParameterList, CurrentLogData, Log) before starting the worker.
 * SelectBackgroundAction tries the port actions first, then the log actions, then printing.
 * ReportProgress carries -1 for a change in port state, -2 with a log whose records have grown,
 * and otherwise a percentage from ShowProgress. An exception escaping an action releases the port
 * and is rethrown, so it reaches the worker's completion handler.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using ComPorts;
using MeltaNor;
using LogDefs;
using LogListCommon;
using LogListInterfaces;
using MainNamespace;
using PendingLineReader;

namespace BackgroundTask
{
    public class Background : BackgroundWorker {
        /// <summary>
        /// Port currently held; ReleaseComms sets it to null and GetCommsForDevice replaces it, so
        /// members that use it assume a port was acquired first.
        /// </summary>
        public ComPort Serial;

        /// <summary>
        /// Reads through Serial, so it throws when no port is held.
        /// </summary>
        public int Baud
        {
            get {
                return Serial.Baud;
            }
        }
        public int MaxBaud;

        public const int NEW_CONNECTION = -1;

        // Optionally called for each log to download and analyse just after downloading it
        public bool NotifyNewEntries;

        public LogData CurrentLogData;
        public ParamList ParameterList;
        public LogListInterface Log;
        /// <summary>
        /// Action code read by SelectBackgroundAction: port actions use 257–264, log actions
        /// 769–775 and printing 6; any other code does nothing.
        /// </summary>
        public ushort BackgroundAction;
        /// <summary>
        /// Denominator for ShowProgress percentages; it must be non-zero whenever ShowProgress
        /// runs.
        /// </summary>
        protected int ProgressTarget;
        /// <summary>
        /// Last percentage reported, so ShowProgress reports only when the whole-number value
        /// changes.
        /// </summary>
        protected int PerCent;
        /// <summary>
        /// Index of the first log record for the next printed page, kept between PrintPage calls.
        /// </summary>
        protected int FirstPrintLine;

        /// <summary>
        /// Hooking the dispatcher to DoWork makes RunWorkerAsync run it on a worker thread.
        /// </summary>
        public Background() {
            DoWork += SelectBackgroundAction;
            ZenraZo.ElladorProfile.GetProfile();
        }

        /// <summary>
        /// Returns true when the code belongs to the port group and false so the caller tries the
        /// next group. Actions that change the port's mode or rate report -1; 261 and 262 only
        /// release the port.
        /// </summary>
        protected bool ComPortBackgroundAction(object sender, DoWorkEventArgs e) {
            switch (BackgroundAction) {
            case 257:
                Serial.Accelerate();
                ReportProgress(-1);
                break;
            case 261:
                ReleaseComms();
                break;
            case 259:
                Serial.EnterApplication();
                ReportProgress(-1);
                break;
            case 263:
                GetCommsForDevice();
                // The device is switched to its application only when it answered as the
                // bootloader, so no progress is reported when it is already running it.
                if (Serial.DeviceFound == ElladorDeviceType.DEVICE_BOOTLOADER) {
                    Serial.EnterApplication();
                    ReportProgress(-1);
                }
                break;
            case 264:
                GetCommsForDevice();
                Serial.EnterBootstrap();
                Serial.Accelerate();
                ReportProgress(-1);
                break;
            case 262:
                ReleaseComms();
                break;
            case 258:
                Serial.EnterBootstrap();
                Serial.Accelerate();
                ReportProgress(-1);
                break;
            case 260:
                GetCommsForDevice();
                Serial.EnterApplication();
                // The process ends here, so the break and the return below are never reached for
                // this code.
                Environment.Exit(0);
                break;
            default:
                return false;
            }

            return true;
        }

        /// <summary>
        /// Called before closing so an RS232 port is left at 9600 baud; other kinds of port keep
        /// their rate.
        /// </summary>
        protected void RevertSerial() {
            if (Serial.IsRS232 && Serial.Baud != 9600) {
                Serial.SetBaudRate(9600);
            }
        }

        /// <summary>
        /// Gets a comms port or throws an exception if it fails
        /// </summary>
        protected void GetCommsForDevice() {
            // The returned port can be closed when no device answered; that case becomes the
            // exception below, which SelectBackgroundAction turns into a release.
            Serial = PreSelectedComPorts.PreSelectedComPort.AnyElladorDeviceComPort();

            if (!Serial.PortOpen) {
                throw new Exception("No Ellador Device responding");
            }

            ReportProgress(-1);
        }

        /// <summary>
        /// Release comm port for use by other apps
        /// </summary>
        protected void ReleaseComms() {
            // After the first call Serial is null, so a second call has no further effect.
            if (Serial != null) {
                if (Serial.PortOpen) {
                    RevertSerial();
                    Serial.Close();
                }
                Serial = null;
            }
        }

        /// <summary>
        /// Reads parameter record headers until CountRead reaches Count, checking for cancellation
        /// after each one.
        /// </summary>
        void DownloadParameters(object sender, DoWorkEventArgs e) {
            NewProgressTarget(ParameterList.LoadReadsNeeded);
            var ShowProgressCounter = 0;

            Thread.Sleep(100);

            while (ParameterList.CountRead < ParameterList.Count) {
                ParameterList.LoadRecordHeader(Serial);
                // The target is re-read after every header, so the percentage follows the current
                // value of LoadReadsNeeded.
                ProgressTarget = ParameterList.LoadReadsNeeded;
                // For example, the 3rd header against a target of 12 reports 25.
                ShowProgress(++ShowProgressCounter);
                if (CancellationPending) {
                    e.Cancel = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Returns true when the code belongs to the log group; 775 writes to the file named in
        /// CurrentLogData.
        /// </summary>
        protected bool LogBackgroundAction(object sender, DoWorkEventArgs e) {
            switch (BackgroundAction) {
            case 769:
                DownloadLogHeaders(sender, e);
                break;
            case 770:
                DownloadOneLog(sender, e);
                break;
            case 773:
                ReadLogFileData(sender, e);
                break;
            case 775:
                DumpFile(sender, e, CurrentLogData.LogFilename);
                break;
            case 774:
                DownloadParameters(sender, e);
                break;
            default:
                return false;
            }
            return true;
        }

        protected void RunApp() {
            Serial.SendCommand("!*R\r", 1000);

            Thread.Sleep(3000);
        }

        /// <summary>
        /// Puts the device into its application, loads the parameter header, raises the rate, then
        /// reads a fixed series of query replies into ParameterList. After that, each log the
        /// device supports gets its own list, has its header loaded and is added to both
        /// CurrentLogData.loglist and ParameterList.
        /// </summary>
        protected void DownloadLogHeaders(object sender, DoWorkEventArgs e) {
            try {
                Serial.EnterApplication();

                ParameterList.LoadLogHeader(Serial);

                Serial.Accelerate();

                ParameterList.ReadQueryFromLine(Serial, MessageKey.FromChar('&'));
                ParameterList.ReadQueryFromLine(Serial, MessageKey.FromProgram(881));
                ParameterList.ReadQueryFromLine(Serial, MessageKey.FromProgram(880));
                ParameterList.ReadQueryFromLine(Serial, MessageKey.FromProgram(926));    // QuerySerialNo
                ParameterList.ReadQueryFromLine(Serial, MessageKey.FromProgram(909));    // test date
                ParameterList.ReadQueryFromLine(Serial, MessageKey.FromProgram(908)); // test time
                ParameterList.ReadQueryFromLine(Serial, MessageKey.FromProgram(910));

                for (LogListIndex l = LogListIndex.ELLADOR_LOG_NUMBER_WARMUP; (int)l < 30; l++) {
                    // Log index l tests bit l-1, so index 3 tests mask 4; the loop stops at index
                    // 29.
                    if ((CurrentLogData.LogsSupportedBitmap & (1 << (int)(l-1))) != 0) {

                        var ll = MakeLogs.MakeLogList.Make(CurrentLogData, l);

                        ll.LoadLogHeader(Serial);

                        CurrentLogData.loglist.Add(ll);
                        ParameterList.AddLogEntry(ll);
                    }
                }
            } catch (Exception ex) {
                // The port is not released here; SelectBackgroundAction does that when the
                // exception reaches it.
                throw ex;
            }

        }

        /// <summary>
        /// Reads each record's header, then data chunks until WordsToRead is zero, checking for
        /// cancellation between chunks and after each record. When NotifyNewEntries is set, the
        /// growing log is passed with -2 after records and once more at the end.
        /// </summary>
        protected void DownloadOneLog(object sender, DoWorkEventArgs e) {
            try {
                Thread.Sleep(100);
                var ShowProgressCounter = 0;
                while (Log.CountRead < Log.Count) {
                    Log.LoadRecordHeader(Serial);
                    while (Log.WordsToRead != 0) {
                        Log.LoadDataChunk(Serial);
                        if (CancellationPending) {
                            e.Cancel = true;
                            return;
                        }
                    }

                    // The three POT logs get their scale fields checked right after each record,
                    // while it is still the last one read.
                    switch (Log.Index) {
                    case LogListIndex.ELLADOR_LOG_NUMBER_POT_V:
                    case LogListIndex.ELLADOR_LOG_NUMBER_POT_I:
                    case LogListIndex.ELLADOR_LOG_NUMBER_POT_T:
                        CheckForBadScale(Log);
                        break;
                    default:
                        break;
                    }

                    // ShowProgressCounter holds the CountRead last reported, so the same count is
                    // never reported twice inside the loop.
                    if (NotifyNewEntries && ShowProgressCounter < Log.CountRead) {
                        ReportProgress(-2, Log);
                        ShowProgressCounter = Log.CountRead;
                    }
                    if (CancellationPending) {
                        e.Cancel = true;
                        return;
                    }
                }

                if (NotifyNewEntries) {
                    ReportProgress(-2, Log);
                }
            } catch (Exception ex) {
                // SelectBackgroundAction releases again after the rethrow; that second call finds
                // Serial null and does nothing.
                ReleaseComms();
                throw ex;
            }
        }

        /// <summary>
        /// The factory test log on a Ellador 160 has broken data associated with the scale factors due to a
        /// bug in the old return to service software.
        /// This function detects the anomoly and patches the data up to the maximum allowed values.
        /// </summary>
        protected void CheckForBadScale(LogListInterface l) {
            // Looks up where the field keyed 512 sits in a record; a negative offset means this
            // log has no such field and nothing is changed.
            var ffb_offset = l.GetRecordOffset(512);

            if (ffb_offset < 0)
                return;

            // Only the most recently read record is checked, so the method has to run straight
            // after each record is loaded.
            var parameters = l.Records[l.CountRead-1].data;


            // A zero in that field is treated as broken data. Four consecutive words are then
            // overwritten: the maximum from ParameterList for the matching POT log, followed by
            // three fixed values. The switch reads the Log field, which is the same object as l
            // when DownloadOneLog calls this. Any other index leaves maxFFB at 0.
            if (parameters[ffb_offset] == 0) {
                ushort maxFFB = 0;
                switch (Log.Index) {
                case LogListIndex.ELLADOR_LOG_NUMBER_POT_V:
                    maxFFB = l.Owner.ParameterList.MaxkV;
                    break;
                case LogListIndex.ELLADOR_LOG_NUMBER_POT_I:
                    maxFFB = l.Owner.ParameterList.MaxmA;
                    break;
                case LogListIndex.ELLADOR_LOG_NUMBER_POT_T:
                    maxFFB = l.Owner.ParameterList.MaxTimePot;
                    break;
                }
                parameters[ffb_offset] = maxFFB;
                parameters[ffb_offset + 1] = 60305;	// 0xEB91
                parameters[ffb_offset + 2] = 476;
                parameters[ffb_offset + 3] = 0;
            }
        }

        /// <summary>
        /// Restore a log file from disk
        /// </summary>
        void ReadLogFileData(object sender, DoWorkEventArgs e) {
            // Parses the layout that DumpFile writes: a format number (0 or 1), an '&' heading,
            // '&P' parameter lines, then one section per supported log and finally the parameter
            // section. Errors are shown in a message box instead of being rethrown, so the worker
            // completes normally.
            try {
                LineReader f = new LineReader(CurrentLogData.LogFilename);
                // When the name contains a backslash, its directory part becomes the home
                // directory; a bare file name leaves that directory as it was.
                int il = CurrentLogData.LogFilename.LastIndexOf('\\');

                if (il >= 0) // Ellador Log file
                    MainNamespace.MainForm.HomeDirectory = CurrentLogData.LogFilename.Substring(0, CurrentLogData.LogFilename.LastIndexOf('\\'));

                string s = f.ReadLine();

                if (!Int32.TryParse(s, out ParameterList.Format)) {
                    throw new Exception("Bad format specification " + s);
                }

                switch (ParameterList.Format) {
                case 1:
                case 0:
                    break;
                default:
                    throw new Exception("Unknown Log format: " + s);
                }

                s = f.ReadLine();
                if (s[0] != '&')
                    throw new Exception("Unknown Log heading: " + s);

                // For example, "&3,42,7" splits into three fields, and 7 becomes the bitmap of
                // supported logs (bits 0, 1 and 2).
                var lines = s.Split(new char[] { ',' });
                if (lines.Length != 3) {
                    throw new Exception("Bad top level description");
                }
                uint loglist = Convert.ToUInt32(lines[2]);

                // Inserting a comma after the '&' turns "&3,42,7" into "&,3,42,7" before it is
                // filled as the '&' record.
                if (ParameterList.FillRecordFromString(s.Insert(1, ","), MessageKey.FromChar('&'), ParameterList.Records[ParameterList.CountRead])) {
                    ++ParameterList.CountRead;
                }

                while (true) {
                    s = f.ReadLine();

                    if (s[0] != '&')
                        throw new Exception("Unknown Log heading: " + s);

                    if (s[1] == 'P') {
                        int i = 0;
                        int il2;
                        // Collects the decimal key up to the first comma, so "&P926,123" gives
                        // 926; any other character rejects the line.
                        for (il2 = 2; il2 < s.Length; ++il2) {
                            if (s[il2] == ',') break;
                            else if (s[il2] >= '0' && s[il2] <= '9')
                                i = i * 10 + s[il2] - '0';
                            else {
                                throw new Exception("Bad log header line: " + s);
                            }
                        }

                        var k = MessageKey.FromProgram((ushort)i);
                        if (ParameterList.FillRecordFromString(s, MessageKey.FromProgram((ushort)i), ParameterList.Records[ParameterList.CountRead])) {
                            ++ParameterList.CountRead;
                        }
                    } else {
                        // The first line that is not a parameter line is pushed back and read
                        // again below as the start of the log sections.
                        f.ReturnLine(s);
                        break;
                    }
                }

                s = f.ReadLine();

                /* 0 is the parameters section, which we read above */
                for (LogListIndex l = LogListIndex.ELLADOR_LOG_NUMBER_WARMUP; (int)l < 30; l++) {
                    if ((loglist & (1 << (int)(l-1))) != 0) {
                        var ll = MakeLogs.MakeLogList.Make(CurrentLogData, l);
                        // When ReadFile returns true it has used s, so the next line is fetched.
                        // When it returns false, s is handed unchanged to the next log.
                        if (ll.ReadFile(f, s))
                            s = f.ReadLine();

                        CurrentLogData.loglist.Add(ll);
                        ParameterList.AddLogEntry(ll);
                    }
                }

                // Whatever follows the log sections, starting at s, is read into ParameterList and
                // then sorted.
                ParameterList.ReadFile(f, s);

                ParameterList.SortLines();

            } catch (Exception ex) {

                MessageBox.Show("Error: Could not read file from disk. Original error: " + ex.Message);
            }
        }

        /// <summary>
        /// Dump a disk file in exactly the same style as would have been transferred from the Device
        /// </summary>
        /// <param name="sender">Background DoWork</param>
        /// <param name="e">Background DoWork</param>
        /// <param name="name">Base file name stored in the DownloadData structure.</param>
        protected void DumpFile(object sender, DoWorkEventArgs e, String name) {
            // Writes format 1 in the layout ReadLogFileData expects. If the job is cancelled, the
            // using block still closes the partly written file.
            using (StreamWriter Filebuf = new StreamWriter(name)) {

                // First the parameters

                Filebuf.WriteLine("1");         // Version of log file format
                Filebuf.WriteLine("&" + ((int)CurrentLogData.DeviceType).ToString() + "," + CurrentLogData.BuildId.ToString() + "," + CurrentLogData.LogsSupportedBitmap.ToString()); // Heading line
                Filebuf.WriteLine("&P926," + CurrentLogData.SerialNumber.ToString());   // Serial number line
                Filebuf.WriteLine("&P909," + CurrentLogData.DumpedDate[0].ToString() + "," + CurrentLogData.DumpedDate[1].ToString() + "," + CurrentLogData.DumpedDate[2].ToString());
                Filebuf.WriteLine("&P908," + CurrentLogData.DumpedTime[0].ToString() + "," + CurrentLogData.DumpedTime[1].ToString() + "," + CurrentLogData.DumpedTime[2].ToString());

                for (int i = 1; i < CurrentLogData.loglist.Count; ++i) {
                    if (CancellationPending) {
                        e.Cancel = true;
                        return;
                    }

                    // Lists from index 1 onward are written first; entry 0 follows the loop.
                    CurrentLogData.loglist[i].Dump(Filebuf);
                }
                CurrentLogData.loglist[0].Dump(Filebuf); // Leave this till last so CountRead knows how many real records there are in total
            }
        }

        /// <summary>
        /// Resets the last percentage so the first ShowProgress call after a new target always
        /// reports.
        /// </summary>
        protected void NewProgressTarget(int limit) {
            PerCent = 0;
            ProgressTarget = limit;
        }

        /// <summary>
        /// Integer percentage of n over ProgressTarget. With a target of 200, n = 1 gives 0 and is
        /// not reported, while n = 2 gives 1 and is, so at most 101 reports are made.
        /// </summary>
        public void ShowProgress(int n) {
            if ((n * 100 / ProgressTarget) != PerCent) {
                PerCent = n * 100 / ProgressTarget;
                ReportProgress(PerCent);
            }
        }

        /// <summary>
        /// Only exceptions that escape the actions arrive here; ReadLogFileData catches its own.
        /// </summary>
        protected void SelectBackgroundAction(object sender, DoWorkEventArgs e) {
            try {
                if (ComPortBackgroundAction(sender, e))
                    return;

                if (LogBackgroundAction(sender, e))
                    return;

                switch (BackgroundAction) {
                case 6:
                    DoPrinting(sender, e);
                    break;
                }
            } catch (Exception ex) {
                ReleaseComms();
                throw ex;
            }
        }

        /// <summary>
        /// Resetting FirstPrintLine starts printing at record 0; Print keeps raising PrintPage
        /// while a page sets HasMorePages.
        /// </summary>
        void DoPrinting(object sender, DoWorkEventArgs e) {
            var pd = new System.Drawing.Printing.PrintDocument();
            pd.PrintPage += PrintPageMethod;
            FirstPrintLine = 0;
            pd.Print();
        }

        /// <summary>
        /// Converts the margin bounds from hundredths of an inch to pixels, so 100 at 300 dpi
        /// becomes 300 px. Centres three info lines and the status on rows 0–3 and puts the heading
        /// on row 5, with content starting at row 6. Logs that have a buffer are drawn as a graph
        /// below the heading; otherwise records are printed as text, one page at a time.
        /// </summary>
        public void PrintPageMethod(Object sender, System.Drawing.Printing.PrintPageEventArgs ppev) {
            var gr = ppev.Graphics;
            var font = new Font("Consolas", 12.0f);
            var blackBrush = new System.Drawing.SolidBrush(System.Drawing.Color.Black);
            gr.PageUnit = GraphicsUnit.Pixel;

            Rectangle NewMarginBounds = new Rectangle();
            NewMarginBounds.X = (int)(ppev.MarginBounds.X * gr.DpiX / 100);
            NewMarginBounds.Y = (int)(ppev.MarginBounds.Y * gr.DpiY / 100);
            NewMarginBounds.Width = (int)(ppev.MarginBounds.Width * gr.DpiX / 100);
            NewMarginBounds.Height = (int)(ppev.MarginBounds.Height * gr.DpiY / 100);

            Rectangle R = new Rectangle();
            // The height of the first info string is used as the spacing for every row.
            R.Height = (int)gr.MeasureString(MainForm.InfoString1, font).Height;
            R.Width = (int)gr.MeasureString(MainForm.InfoString1, font).Width;
            R.X = (NewMarginBounds.Width - R.Width) / 2;
            gr.DrawString(MainForm.InfoString1, font, blackBrush, R.X, 0);
            R.Width = (int)gr.MeasureString(MainForm.InfoString2, font).Width;
            R.X = (NewMarginBounds.Width - R.Width) / 2;
            gr.DrawString(MainForm.InfoString2, font, blackBrush, R.X, R.Height);
            R.Width = (int)gr.MeasureString(MainForm.InfoString3, font).Width;
            R.X = (NewMarginBounds.Width - R.Width) / 2;
            gr.DrawString(MainForm.InfoString3, font, blackBrush, R.X, R.Height * 2);
            R.Width = (int)gr.MeasureString(MainForm.DataStatus, font).Width;
            R.X = (NewMarginBounds.Width - R.Width) / 2;
            gr.DrawString(MainForm.DataStatus, font, blackBrush, R.X, R.Height * 3);
            R.Width = (int)gr.MeasureString(MainForm.HeadingString, font).Width;
            R.X = 0;
            gr.DrawString(MainForm.HeadingString, font, blackBrush, 0, R.Height * 5);

            if (Log.HasBuffer) {
                NewMarginBounds.Y += 6 * R.Height;
                NewMarginBounds.Height -= 6 * R.Height;
                Log.DrawLogGraph(gr, NewMarginBounds);
            } else {
                // For example, a 3000 px area with 50 px rows gives 60 - 6 = 54 records per page.
                var linesPerPage = NewMarginBounds.Height / R.Height - 6;

                int iii = FirstPrintLine;
                for (iii = FirstPrintLine; iii < Log.Count; ++iii) {
                    if (CancellationPending) {
                        ppev.Cancel = true;
                        return;
                    }
                    if (iii - FirstPrintLine >= linesPerPage) {
                        break;
                    }
                    gr.DrawString(Log.RecordString(Log.Records[iii]), font, blackBrush, 0, R.Height * (iii - FirstPrintLine + 6));
                }
                // Saved so the next PrintPage call continues from the first record not yet
                // printed.
                FirstPrintLine = iii;

                // HasMorePages is set only while records remain, which ends the print job after
                // the last page.
                if (iii < Log.Count)
                    ppev.HasMorePages = iii < Log.Count;
            }
        }
    }
}
