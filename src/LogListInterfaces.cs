/*
 * Holds one loaded log dump: a list of log lists whose first entry is the parameter list, plus
 * error data. Most properties read straight through to the parameter list. The *Defined properties
 * report whether a particular program-code record exists, and DumpedTime and DumpedDate copy words
 * out of such records. LogRecord wraps a raw word array and formats itself through the log
 * currently displayed by the main form.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace LogListInterfaces
{
    /// <summary>
    /// Every getter other than DumpedTime and DumpedDate returns ParameterList's own value with no
    /// caching.
    /// </summary>
    public class LogData
    {
        /// <summary>
        /// The constructor adds ParameterList here first, so LogWithIndex can find it like any
        /// other log list.
        /// </summary>
        public List<LogListInterface> loglist;
        public LogListCommon.ParamList ParameterList;
        public string LogFilename;
        /// <summary>
        /// Allocated once with three elements and refilled on each read of DumpedTime or
        /// DumpedDate.
        /// </summary>
        protected ushort[] dumpedTime;  // to hold dump time
        protected ushort[] dumpedDate;  // to hold dump date
        public ErrorData.Data ErrorInfo;

        public ushort BuildId
        {
            get
            {
                return ParameterList.BuildId;
            }
        }

        public MeltaNor.ElladorDeviceType DeviceType
        {
            get
            {
                return ParameterList.DeviceType;
            }
        }

        /// <summary>
        /// The setter writes through to ParameterList, so a change is seen by everything that holds
        /// that parameter list.
        /// </summary>
        public uint LogsSupportedBitmap
        {
            get
            {
                return ParameterList.LogsSupportedBitmap;
            }
            set
            {
                ParameterList.LogsSupportedBitmap = value;
            }
        }

        public ushort SerialNumber
        {
            get
            {
                return ParameterList.SerialNumber;
            }
        }

        public ushort CardNumber
        {
            get
            {
                return ParameterList.CardNumber;
            }
        }

        /// <summary>
        /// True only when the parameter list holds a record for PROG_CSNO. Use this before trusting
        /// CardNumber.
        /// </summary>
        public bool CardNumberDefined
        {
            get
            {
                return (ParameterList.FindLineForCode
                  (LogListCommon.MessageKey.FromProgram
                   (progcodes.ElladorProgram.PROG_CSNO)) != null);
            }
        }
        public bool ArchitectureDefined
        {
            get
            {
                return (ParameterList.FindLineForCode
                  (LogListCommon.MessageKey.FromProgram
                   (progcodes.ElladorProgram.PROG_ARCH)) != null);
            }
        }

        public ushort SoftwareRevision
        {
            get
            {
                return ParameterList.SoftwareRevision;
            }
        }

        public int LineFormat
        {
            get
            {
                return ParameterList.LineFormat;
            }
        }

        public int PrecisionCodekVGranted
        {
            get
            {
                return ParameterList.PrecisionCodekVGranted;
            }
        }

        public int PrecisionCodemAGranted
        {
            get
            {
                return ParameterList.PrecisionCodemAGranted;
            }
        }

        public int FixedkVDigits
        {
            get
            {
                return ParameterList.FixedkVDigits;
            }
        }

        public int FixedmADigits
        {
            get
            {
                return ParameterList.FixedmADigits;
            }
        }

        public int AltPrecisionCodekVGranted
        {
            get
            {
                return ParameterList.AltPrecisionCodekVGranted;
            }
        }

        public int AltPrecisionCodemAGranted
        {
            get
            {
                return ParameterList.AltPrecisionCodemAGranted;
            }
        }

        public int AltFixedkVDigits
        {
            get
            {
                return ParameterList.AltFixedkVDigits;
            }
        }

        public int AltFixedmADigits
        {
            get
            {
                return ParameterList.AltFixedmADigits;
            }
        }

        public ushort[] DumpedTime
        {
            get
            {
                // FindLineForCode can return null, as the *Defined checks show, but here the
                // result is indexed directly, so the PROG_TIM record must be present. Every read
                // returns the same array instance, so an earlier caller's copy changes too.
                LogRecord Temp = ParameterList.FindLineForCode
                  (LogListCommon.MessageKey.FromProgram
                   (progcodes.ElladorProgram.PROG_TIM));
                // Words 1 to 3 of the record are copied; word 0 is not.
                dumpedTime[0] = Temp.data[1];
                dumpedTime[1] = Temp.data[2];
                dumpedTime[2] = Temp.data[3];
                return dumpedTime;
            }
        }

        public ushort[] DumpedDate
        {
            get
            {
                // Has the same precondition and shared-buffer behaviour as DumpedTime, using the
                // PROG_DAT record.
                LogRecord Temp = ParameterList.FindLineForCode
                  (LogListCommon.MessageKey.FromProgram
                   (progcodes.ElladorProgram.PROG_DAT));
                dumpedDate[0] = Temp.data[1];
                dumpedDate[1] = Temp.data[2];
                dumpedDate[2] = Temp.data[3];
                return dumpedDate;
            }
        }

        public string Getstring(ushort key)
        {
            return ParameterList.GetString(key);
        }

        /// <summary>
        /// Linear search in list order. It returns the first log list whose Index matches, or null
        /// if none does.
        /// </summary>
        public LogListInterface LogWithIndex(LogDefs.LogListIndex i)
        {
            foreach (LogListInterface logindex in loglist)
            {
                if (logindex.Index == i)
                    return logindex;
            }
            return null;
        }

        public LogData()
        {
            loglist = new List<LogListInterface>();
            // The parameter list gets a reference back to this LogData before the dump buffers and
            // ErrorInfo are created.
            ParameterList = new LogListCommon.ParamList(this);
            loglist.Add(ParameterList);
            dumpedTime = new ushort[3];
            dumpedDate = new ushort[3];
            // Initialise structures
            InitLogDataDisplay();
        }

        // To do display of log
        private void InitLogDataDisplay()
        {
            ErrorInfo = new ErrorData.Data();
        }
    }

    public class LogRecord
    {
        public ushort[] data;

        /// <summary>
        /// Returns an empty string when the main form has no displayed log. Otherwise that log's
        /// RecordString decides the text, so the same record can format differently depending on
        /// which log is shown.
        /// </summary>
        public override string ToString()
        {
            return (MainNamespace.MainForm.DisplayedLog == null)
                     ? ""
                     : MainNamespace.MainForm.DisplayedLog.RecordString(this);
        }
    }
}
