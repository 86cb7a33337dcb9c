using System;
using System.Linq;
using System.Drawing;

namespace LogListInterfaces
{
    /// <summary>
    /// What type this log list needs to be displayed as
    /// </summary>
    public enum DisplayAs : ushort
    {
        DISPLAY_AS_GRAPH,
        DISPLAY_AS_HISTOGRAM,
        DISPLAY_AS_COUNTS,
        DISPLAY_AS_CHARS,
        DISPLAY_AS_EVENTS,
    }

    /// <summary>
    /// Display units - counts or actual units. Actual units can't be Gray or kV
    /// because these mean 0-255 and kv since xG/MAX didn't fit in 255.
    /// </summary>
    public enum DisplayUnitsType : ushort
    {
        DISPLAY_IN_UNITS,
        DISPLAY_IN_COUNTS,
    }

    public enum DisplayRangeType : ushort
    {
        DISPLAY_RANGE_NORMAL,
        DISPLAY_RANGE_EXPANDED,
        DISPLAY_RANGE_BLOW_UP,
    }

    /// <summary>
    /// For backward compatibility with older tools (which can't
    /// display 0-ffff restoration data anyway.)
    /// </summary>
    public enum RestoreType : ushort
    {
        RESTORE_ALL,
        RESTORE_CALIBRATION,
        RESTORE_NO_CALIBRATION,
    }
    
    /// <summary>
    /// Represents a list of logging events, all of the same type, inside a log.
    /// e.g. in XG_MAX, the warmup log list always has 128 entries.
    /// </summary>
    public interface LogListInterface
    {
        LogDefs.LogListIndex Index { get; set; }
        /// <summary>
        /// Actual number of log entries
        /// </summary>
        ushort Count { get; set; }
        /// <summary>
        /// How many entries the PC has read from this list
        /// </summary>
        ushort CountRead { get; set; }
        /// <summary>
        /// Number of words in the log list
        /// </summary>
        ushort Entries { get; set; }
        /// <summary>
        /// Every log list knows how big it is in its head.
        /// It knows Times are 32-bit, everything else 16 
        /// bit.
        /// </summary>
        uint Fields { get; set; }
        ushort WordsToRead { get; }
        ushort ExtraWords { get;  }
        /// <summary>
        /// Returns a letter representing the record type
        /// </summary>
        char Id { get; }
        /// <summary>
        /// Returns true if any records in the list have been read so far from the device
        /// </summary>
        bool HasBuffer { get; }
        /// <summary>
        /// Returns the number of records stored in the record buffer
        /// </summary>
        int WordsInBuffer { get; }
        /// <summary>
        ///  Always equal to Count, but capped at some number to stop us from needing more space to view them than we expected to.
        /// </summary>
        ushort WordsPerHeader { get; set; }
        LogData Owner { get; set; }
        /// <summary>
        /// Returns all records in this list having been read from the device
        /// </summary>
        LogRecord[] Records { get; }
        int GetRecordOffset(int bitmask);

        /// <summary>
        /// Reads the log header of a device
        /// </summary>
        void LoadLogHeader(ComPorts.ComPort serial);
        /// <summary>
        /// Reads a batch of records with some header from a device (doesn't actually read the record contents yet.)
        /// </summary>
        void LoadRecordHeader(ComPorts.ComPort serial);
        /// <summary>
        /// Reads the record contents (from a device)
        /// </summary>
        void LoadDataChunk(ComPorts.ComPort serial);
        /// <summary>
        /// Reads a log header already loaded from a QUERY-protocol device.
        /// </summary>
        bool ReadQueryFromLine(ComPorts.ComPort serial, ushort n);
        /// <summary>
        /// Reads a log header already loaded from a log file.
        /// </summary>
        bool ReadFile(PendingLineReader.LineReader reader, string s);
        /// <summary>
        /// Dumps the contents into the given text stream
        /// </summary>
        void Dump(System.IO.StreamWriter file);
        void RestoreAll(ComPorts.ComPort serial);
        void DrawTrace(Graphics g, Pen pen, int recordIndex, int range, int floor);

        /// <summary>
        /// (Not saved - only returns a valid value after reading)
        /// </summary>
        ushort Hz { get; set; }
        ushort UnitsPer10V { get; set; }
        /// <summary>
        /// (Not saved to host Log file - only if applicable and after reading)
        /// </summary>
        int CountsPer10V { get; set; }
        /// <summary>
        /// (Not saved to host Log file - only if applicable and after reading)
        /// </summary>
        int CountsAt0V { get; set; }
        /// <summary>
        /// Returns a string folder name representing the Id
        /// </summary>
        string ListTitle { get; }
        string UnitsName { get; set; }
        bool TimeLinked { get; set; }
        /// <summary>
        /// Calculates the frequency of all chars, then sets those with too many
        /// frequency to unimportant, and those with too few for the rest of the chars
        /// (if smoothing is ON)
        /// </summary>
        bool Smoothing { set; }
        DisplayAs DisplayType { get; set; }
        DisplayUnitsType DisplayUnits { set; }
        DisplayRangeType RangeType { get; set; }
        /// <summary>
        /// A record from you (not from the buffer!) containing two sets
        /// of red/blue values to be compared to the complete set.
        /// </summary>
        LogRecord ExtraTraceRecord { get; set; }
        /// <summary>
        /// The record highlighted or selected
        /// </summary>
        int RecordIndex { get; set; }
        int DisplayBase { get; set; }
        int DisplayRange { get; set; }
        int DisplayRangeLimit { get; }
        ushort DisplayDate { get; }
        ushort DisplayTime { get; }
        string RecordString(LogRecord lr);
        string RecordHeaderString();
        /// <summary>
        /// If a log format doesn't implement this, put a MessageBox in it and return.
        /// </summary>
        void DrawLogGraph(Graphics g, Rectangle r);
        void SelectRecord(int index);
        void LinkByTime();
    }
}
