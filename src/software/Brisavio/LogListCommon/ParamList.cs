/*
 * Holds a device's parameter log as an array of records, where word 0 of each record is a packed
 * message key and the later words are decoded values, and it builds, saves, reloads and displays
 * that log. A device load starts with InitForLoading, which seeds two records. After that, each
 * LoadRecordHeader call sends the next query from the active key list, and FillRecordFromString
 * parses the comma-separated reply. The Line* helpers it uses append words through the shared
 * ActiveRecord and ldata cursor. The '&' reply chooses the device-specific list, a sequence key of
 * 1 switches to the common list, and a sequence key of 0 ends the load, after which Repair and
 * then SortLines run. Dump writes a checksummed header line and one line per saved record,
 * ReadFileLogHeader and ReadRecordHeader read that form back, and RecordString and the typed
 * properties present the records.
 */
using System;
using System.Text;
using System.IO;
using System.Collections.Generic;
using MeltaNor;

namespace LogListCommon
{
using LogListInterfaces;
	/// <summary>
	/// Every record lookup is a linear scan on word 0, and several properties share one record. The
	/// '&amp;' record supplies device type, build and the log bitmap, program 907 supplies max kV
	/// and max mA, and program 897 supplies both scalings.
	/// </summary>
	public class ParamList : LogListCommon
	{
		/// <summary>
		/// Chooses how ReadRecordHeader reads the record id from a file. With 0, bit 0 of the id
		/// and its remaining bits are repacked through FromSpecifiedType; with 1, the id is used as
		/// written.
		/// </summary>
		public int Format;
		/// <summary>
		/// Number of reads a device load expects. The '&amp;' reply sets it to the common list
		/// length plus the device list length, and a program 867 reply adds its stored-program
		/// count.
		/// </summary>
		public int LoadReadsNeeded;
		/// <summary>
		/// Words per record in the file being read, derived from the header's field bits. When this
		/// is smaller than WordsPerEntry, ReadRecordHeader widens calibration records.
		/// </summary>
		protected ushort FileWordsPerEntry;

		/// <summary>
		/// Sets the header values that Dump writes and folds into its checksum, then calls InitList
		/// with those values already in place.
		/// </summary>
		public ParamList( LogData l )
			: base( l )
		{
			Id = 'P';
			StringStore = new Dictionary<ushort,string>();
			StringRequests = new RequestStrings();
			Count = 200;
			CountRead = 0;
			Entries = 200;
			First = 0;
			ExtraWords = 0;
			Fields = 130816;

			WordsToRead = 0;
			ItemOffset = 0;

			InitList();
			InitParamListDisplay();
		}

		private void InitParamListDisplay()
		{
			ListTitle = "Parameter Log";
		}

		/// <summary>
		/// Sequence keys of 1 and 0 appear only in the query lists: 1 switches LoadRecordHeader to
		/// CommonParamsToRead, and 0 ends the load.
		/// </summary>
		protected const ushort PARAM_LIST_END = 0;
		protected const ushort PARAM_COMMON_LIST = 1;
		protected const ushort PARAM_ALT_LIST = 2;

		/// <summary>
		/// LoadRecordHeader resets IterationType before each query, and a nonzero program 867 reply
		/// sets it to ITERATE_STORED_PROGRAMS so that each stored program is queried next.
		/// </summary>
		protected const ushort ITERATE_NOTHING = 0;
		protected const ushort ITERATE_STORED_PROGRAMS = 1;

		protected bool ExtendedCalibration;//Record number 1, data[1] indicates short or long calibration format.
		protected int IterationType;
		protected int StoredPrograms;
		/// <summary>
		/// ItemsToRead is the active query list, and ItemOffset is the index of the next key
		/// LoadRecordHeader will send.
		/// </summary>
		protected ushort[] ItemsToRead;
		protected int ItemOffset;

		/// <summary>
		/// LineWord writes into this record at the inherited ldata index, so the two together form
		/// the write cursor for every parser.
		/// </summary>
		protected LogRecord ActiveRecord;
		/// <summary>
		/// Keeps text for records whose value is not stored as words (programs 880, 910, 956, 957,
		/// 1056, 1057). Dictionary.Add throws if the same key is stored twice.
		/// </summary>
		protected Dictionary<ushort, string> StringStore;
		/// <summary>
		/// Maps string IDs to the text sent after '?' in a query. AddLogEntry registers IDs of 100
		/// and up, and NeedToSave and RecordString look those IDs up again.
		/// </summary>
		protected RequestStrings StringRequests;
		/* Stored strings stored here */

		ushort[] MP1ParamsToRead = { MessageKey.FromProgram(929), MessageKey.FromProgram(987), MessageKey.FromProgram(988),				// transmission, kV, mA
MessageKey.FromProgram(901), MessageKey.FromProgram(902), MessageKey.FromProgram(903), MessageKey.FromProgram(904), MessageKey.FromProgram(905),	// MP1 specific params
MessageKey.FromProgram(919), MessageKey.FromProgram(924), MessageKey.FromProgram(927), MessageKey.FromProgram(940), MessageKey.FromProgram(941), MessageKey.FromProgram(968), MessageKey.FromProgram(942), MessageKey.FromProgram(974), // misc. params
MessageKey.FromProgram(867), MessageKey.FromProgram(854), MessageKey.FromProgram(853), MessageKey.FromProgram(852), 
MessageKey.FromSequence(1) // common params
												};

		/// <summary>
		/// Each device-specific list ends with FromSequence(1), so LoadRecordHeader continues into
		/// CommonParamsToRead once the list is used up. Program 929 comes first in each list
		/// because LineFormat, which the kV, mA and duration parsers branch on, reads that record.
		/// </summary>
		ushort[] GbdParamsToRead = {MessageKey.FromProgram(929), MessageKey.FromProgram(987), MessageKey.FromProgram(988),
			MessageKey.FromProgram(876), MessageKey.FromProgram(877), MessageKey.FromProgram(882), MessageKey.FromProgram(883),	// DAC/ADC calibs
			MessageKey.FromStringID(1), MessageKey.FromStringID(2), MessageKey.FromStringID(3),	// card, module, option strings
			MessageKey.FromChar('D'),
			MessageKey.FromSequence(1) // common params
												};

		/// <summary>
		/// This list ends with FromSequence(0), which makes LoadRecordHeader finish the load.
		/// </summary>
		ushort[] CommonParamsToRead = {MessageKey.FromProgram(864), MessageKey.FromProgram(865),															// max values
MessageKey.FromProgram(880), MessageKey.FromProgram(874), MessageKey.FromProgram(875), MessageKey.FromProgram(878), MessageKey.FromProgram(879), MessageKey.FromProgram(872), MessageKey.FromProgram(873), MessageKey.FromProgram(870), MessageKey.FromProgram(871), // DAC/ADC calibs
MessageKey.FromProgram(886), MessageKey.FromProgram(887), MessageKey.FromProgram(888), MessageKey.FromProgram(889), MessageKey.FromProgram(890), MessageKey.FromProgram(891), MessageKey.FromProgram(893), MessageKey.FromProgram(892), MessageKey.FromProgram(894), MessageKey.FromProgram(895), MessageKey.FromProgram(896), MessageKey.FromProgram(897), MessageKey.FromProgram(898), MessageKey.FromProgram(899), // limits & misc.
MessageKey.FromProgram(907), MessageKey.FromProgram(911), MessageKey.FromProgram(912), MessageKey.FromProgram(913), // hours & usage counts
MessageKey.FromProgram(918), MessageKey.FromProgram(920), // flags & times
MessageKey.FromProgram(925), MessageKey.FromProgram(928), MessageKey.FromProgram(948), MessageKey.FromProgram(949), // more flags
MessageKey.FromProgram(954), MessageKey.FromProgram(956), MessageKey.FromProgram(957), MessageKey.FromProgram(959), MessageKey.FromProgram(991), MessageKey.FromProgram(964), MessageKey.FromProgram(965), MessageKey.FromProgram(966), MessageKey.FromProgram(970), MessageKey.FromProgram(973), MessageKey.FromProgram(975), // more flags
MessageKey.FromProgram(859), MessageKey.FromProgram(858), MessageKey.FromProgram(855), // capacitances, spots
MessageKey.FromProgram(100), MessageKey.FromProgram(101), MessageKey.FromProgram(102), MessageKey.FromProgram(103), MessageKey.FromProgram(978), MessageKey.FromProgram(979), MessageKey.FromProgram(985), MessageKey.FromProgram(986), MessageKey.FromProgram(992), MessageKey.FromProgram(998), // more flags
MessageKey.FromProgram(881), MessageKey.FromChar('b'), MessageKey.FromChar('P'), MessageKey.FromChar('F'), // static information
MessageKey.FromChar('U'), MessageKey.FromChar('X'), MessageKey.FromChar('V'), MessageKey.FromChar('I'), MessageKey.FromChar('T'), // static information
MessageKey.FromProgram(1027), MessageKey.FromProgram(1056), MessageKey.FromProgram(1057), // alternative generator, hours & usage counts
MessageKey.FromProgram(1087), MessageKey.FromProgram(1088), MessageKey.FromProgram(1049), // more flags
MessageKey.FromProgram(1028), MessageKey.FromProgram(1085), MessageKey.FromProgram(1086), // alternative generator
MessageKey.FromProgram(1048), MessageKey.FromProgram(1018), MessageKey.FromProgram(1013), // more flags
MessageKey.FromProgram(1011), MessageKey.FromProgram(1012),//Extra times and dates.
MessageKey.FromSequence(0) // end of list
												};

		/// <summary>
		/// LineVDp indexes this array by the number of digits after the decimal point, so at most
		/// four fractional digits can be scaled.
		/// </summary>
		private ushort[] PowersOfTen = { 1, 10, 100, 1000, 10000 };

		/// <summary>
		/// Word 2 of the '&amp;' record; Repair compares it against 400.
		/// </summary>
		public ushort BuildId
		{
			get
			{
				LogRecord linefor = FindLineForCode(MessageKey.FromChar('&'));
				return linefor.data[2];
			}
		}
		public ElladorDeviceType DeviceType
		{
			get
			{
				LogRecord linefor = FindLineForCode(MessageKey.FromChar('&'));
				return (ElladorDeviceType)linefor.data[1];
			}
		}
		/// <summary>
		/// The 32-bit bitmap is split into a high word in data[3] and a low word in data[4]. For
		/// example, 0x00030005 is stored as 3 and 5. The setter writes into the stored record in
		/// place.
		/// </summary>
		public uint LogsSupportedBitmap
		{
			get
			{
				LogRecord linefor = FindLineForCode(MessageKey.FromChar('&'));
				return ((uint)(linefor.data[3]) << 16) | linefor.data[4];
			}
			set
			{
				LogRecord linefor = FindLineForCode(MessageKey.FromChar('&'));
				linefor.data[3] = (ushort)(value >> 16);
				linefor.data[4] = (ushort)value;
			}
		}
		/// <summary>
		/// Prefers word 3 of program 927, which holds the type character taken from the end of the
		/// table number. If that record is missing, it uses word 2 of program 956, and it returns 0
		/// when neither record exists.
		/// </summary>
		public ushort GeneratorTypeChar
		{
			get
			{
				LogRecord linefor = FindLineForCode(MessageKey.FromProgram(927));
				if (linefor != null)
					return linefor.data[3];
				else
				{
					linefor = FindLineForCode(MessageKey.FromProgram(956));
					if (linefor == null) return 0;
					else return linefor.data[2];
				}
			}
		}
		/// <summary>
		/// Program 926 records are left out by NeedToSave, so after a log is reloaded from a file
		/// this property returns 0.
		/// </summary>
		public ushort SerialNumber
		{
			get
			{
				LogRecord linefor = FindLineForCode(MessageKey.FromProgram(926));
				if (linefor == null) return 0;
				return linefor.data[1];
			}
		}
		public ushort CardNumber
		{
			get
			{
				LogRecord linefor = FindLineForCode(MessageKey.FromProgram(881));
				if (linefor == null) return 0;
				return linefor.data[1];
			}
		}
		/// <summary>
		/// Two-digit words get one decimal place and larger words get two: 35 gives "3.5", 412
		/// gives "4.12" and 405 gives "4.05". An absent program 910 record gives an empty string.
		/// </summary>
		public string VersionString
		{
			get
			{
				LogRecord linefor = FindLineForCode(MessageKey.FromProgram(910));
				if (linefor == null) return "";
				ushort v = linefor.data[1];
				if (v < 100) return string.Format("{0}.{1}", v / 10, v % 10);
				else return string.Format("{0}.{1:d2}", v / 100, v % 100);
			}
		}
		public ushort MaxkV
		{
			get
			{
				LogRecord linefor = FindLineForCode(MessageKey.FromProgram(907));
				if (linefor == null) return 0;
				return linefor.data[1];
			}
		}
		public ushort kVScaling
		{
			get
			{
				LogRecord linefor = FindLineForCode(MessageKey.FromProgram(897));
				if (linefor == null) return 0;
				return linefor.data[1];
			}
		}
		/// <summary>
		/// Returns 599 only when word 1 of program 919 equals 1. Any other value, including 0,
		/// gives 999.
		/// </summary>
		public ushort MaxTimePot
		{
			get
			{
				LogRecord linefor = FindLineForCode(MessageKey.FromProgram(919));
				if (linefor == null) return 0;
				else
					return (ushort)(linefor.data[1] == 1 ? 599 : 999);
			}
		}
		public ushort MaxmA
		{
			get
			{
				LogRecord linefor = FindLineForCode(MessageKey.FromProgram(907));
				if (linefor == null) return 0;
				return linefor.data[2];
			}
		}
		public ushort mAScaling
		{
			get
			{
				LogRecord linefor = FindLineForCode(MessageKey.FromProgram(897));
				if (linefor == null) return 0;
				return linefor.data[2];
			}
		}
		public ushort SoftwareRevision
		{
			get
			{
				LogRecord linefor = FindLineForCode(MessageKey.FromProgram(910));
				return linefor.data[1];
			}
		}
		/// <summary>
		/// LinekV, LinemA, LineDuration and the table parsers all branch on this value, so the
		/// program 929 record must be read before any record that uses them. When the record is
		/// absent, format 0 is assumed.
		/// </summary>
		public int LineFormat
		{
			get
			{
				LogRecord linefor = FindLineForCode(MessageKey.FromProgram(929));
				if (linefor == null) return 0;
				return linefor.data[1];
			}
		}
		public int PrecisionCodekVGranted
		{
			get
			{
				LogRecord linefor = FindLineForCode(MessageKey.FromProgram(987));
				return linefor.data[2];
			}
		}
		public int PrecisionCodemAGranted
		{
			get
			{
				LogRecord linefor = FindLineForCode(MessageKey.FromProgram(988));
				return linefor.data[2];
			}
		}
		/// <summary>
		/// LinekV and LinemA read these fixed digit counts from word 3 of programs 987 and 988, and
		/// only when LineFormat is 0. An absent record gives 0.
		/// </summary>
		public int FixedkVDigits
		{
			get
			{
				LogRecord linefor = FindLineForCode(MessageKey.FromProgram(987));
				if (linefor == null) return 0;
				return linefor.data[3];
			}
		}
		public int FixedmADigits
		{
			get
			{
				LogRecord linefor = FindLineForCode(MessageKey.FromProgram(988));
				if (linefor == null) return 0;
				return linefor.data[3];
			}
		}
		/// <summary>
		/// Programs 1087 and 1088 are parsed with the same three-integer layout as 987 and 988, so
		/// words 2 and 3 hold the granted precision and the fixed length.
		/// </summary>
		public int AltPrecisionCodekVGranted
		{
			get
			{
				LogRecord linefor = FindLineForCode(MessageKey.FromProgram(1087));
				return linefor.data[2];
			}
		}
		public int AltPrecisionCodemAGranted
		{
			get
			{
				LogRecord linefor = FindLineForCode(MessageKey.FromProgram(1088));
				return linefor.data[2];
			}
		}
		public int AltFixedkVDigits
		{
			get
			{
				LogRecord linefor = FindLineForCode(MessageKey.FromProgram(1087));
				return linefor.data[3];
			}
		}
		public int AltFixedmADigits
		{
			get
			{
				LogRecord linefor = FindLineForCode(MessageKey.FromProgram(1088));
				return linefor.data[3];
			}
		}


		/// <summary>
		/// Returns an empty string when no text was stored for the key.
		/// </summary>
		public string GetString(ushort key)
		{
			string val;
			if(!StringStore.TryGetValue(key, out val))
				val = "";
			return val;
		}

		/// <summary>
		/// Scans only the first CountRead records and returns the first match, or null when the key
		/// is absent.
		/// </summary>
		public LogRecord FindLineForCode(ushort n)

		{
			for (ushort i = 0; i < CountRead; ++i)
				if (Records[i].data[0] == n)
					return Records[i];
			return null;
		}

		// The subsequent methods are used when the log is received from the device
		protected bool IsEarlier(ushort a, ushort b)
		{

			// Orders keys by type first and then by the number within that type, so any program
			// key sorts before any character key whatever their numbers.
			ushort at = MessageKey.Type(a);
			ushort bt = MessageKey.Type(b);
			if (at < bt) return true;
			if (at > bt) return false;
			switch (at)
			{
				case 0:
					at = MessageKey.Program(a);
					bt = MessageKey.Program(b);
					break;
				case 1:
					at = MessageKey.Char(a);
					bt = MessageKey.Char(b);
					break;
				case 2:
					at = MessageKey.StringID(a);
					bt = MessageKey.StringID(b);
					break;
				// Sequence keys (type 3) and any other type throw here, so only keys of types 0 to
				// 2 may be stored in Records.
				default:
					throw new Exception("Bad record type");
			}
			if (at < bt) return true;
			// SortLines tests for equal keys before calling this method, so it never passes two
			// equal keys.
			if (at > bt) return false;
			// We should never get here, but we might in the course of programming
			throw new Exception("Two records with same ID");
		}

		/// <summary>
		/// Joins two words into one 32-bit value, high word first: 0x0001 followed by 0x0002 gives
		/// 0x00010002.
		/// </summary>
		protected uint GetIU32(LogRecord lr, int n)
		{
			return (uint)(lr.data[n]) << 16 | lr.data[n + 1];
		}
		protected bool IsACalibration(ushort progNo)
		{
			switch (progNo)
			{
				case 870:
				case 871:
				case 872:
				case 873:
				case 874:
				case 875:
				case 876:
				case 877:
				case 878:
				case 879:
				case 881:
				case 882:
				case 883:
					return true;
			}
			return false;
		}

		/// <summary>
		/// Insertion sort in place over the first Count records that also drops duplicates. A later
		/// record with a key already seen is removed by shifting the rest left, so the first copy
		/// read is kept. For example, keys 5, 3, 5 become 3, 5.
		/// </summary>
		public void SortLines()
		{
			Count = CountRead;
			for (ushort i = 0; i < Count; ++i)
			{
				LogRecord lr = Records[i];
				ushort id = lr.data[0];
				for (ushort j = 0; j < i; ++j)
				{
					if (id == Records[j].data[0])
					{
						// Count and CountRead shrink together, which keeps FindLineForCode's range
						// equal to the sorted range.
						--Count;
						--CountRead;
						for (ushort k = i; k < Count; ++k)
							Records[k] = Records[k + 1];
						// The record shifted into slot i has not been examined yet, so i steps
						// back and the loop visits that slot again.
						--i;
						break;
					}
					if (IsEarlier(id, Records[j].data[0]))
					{
						// Moves records j to i-1 up by one slot and puts the current record at j,
						// its first position whose key is later than its own.
						for (ushort k = i; k > j; --k)
							Records[k] = Records[k - 1];
						Records[j] = lr;
						break;
					}
				}
			}
		}

		public void Repair()
		{
			// Looks for AS1076 earlier than version 4.00 which has a bug with some calibration parameters.
			LogRecord linefor = FindLineForCode(MessageKey.FromProgram(880));
			// Runs only when the program 880 text is one of the two listed names and the '&'
			// record's build is below 400.
			if (linefor != null &&
					(GetString(linefor.data[0]) == "AS1076" || GetString(linefor.data[0]) == "HRSI") &&
					BuildId < 400)
			{
				for (ushort i = 0; i < Count; ++i)
				{
					LogRecord lr = Records[i];
					ushort id = lr.data[0];
					switch (MessageKey.Program(lr.data[0]))
					{
						case 872:
						case 873:
						case 874:
						case 875:
						case 876:
						case 877:
						case 878:
						case 879:
						case 882:
						case 883:
							// Multiplies each 32-bit integer pair (words 3–4 and 7–8) by 4,
							// carrying the top two bits of the low word into the high word. For
							// example, 0x0000 and 0xC001 become 0x0003 and 0x0004.
							lr.data[3] = (ushort)((lr.data[3] << 2) | (lr.data[4] >> 14));
							lr.data[4] <<= 2;
							lr.data[7] = (ushort)((lr.data[7] << 2) | (lr.data[8] >> 14));
							lr.data[8] <<= 2;
							break;
					}
				}
			}
		}

		/// <summary>
		/// Must be called while CountRead is 0. LineVDp sets the extended-calibration flag directly
		/// in Records[1], so the program 1101 record has to sit at index 1, with program 1100 at
		/// index 0.
		/// </summary>
		public void InitForLoading()
		{
			ushort[] d = Records[CountRead++].data;
			d[0] = MessageKey.FromProgram(1100);
			d[1] = 6;
			d[2] = 132;
			d[3] = 3;
			ExtendedCalibration = false;
			d = Records[CountRead++].data;
			d[0] = MessageKey.FromProgram(1101);
			d[1] = 0;
			//Always set short cal init by default.
			//Let it get overwritten if a long cal value is
			//present.
			CountRead = 2;
		}

		/// <summary>
		/// Appends a string-type record that summarises another log: key FromStringID(100 + index),
		/// then entries, count, field bits and extra words. The query text registered for it is
		/// '&amp;' followed by the log's Id, which lets NeedToSave skip the record and RecordString
		/// map it back to the log. Convert.ToUInt16 throws if the field bits exceed 65535.
		/// </summary>
		public void AddLogEntry(LogListInterface l)
		{
			ActiveRecord = Records[CountRead];
			ldata = 0;
			ushort sid = Convert.ToUInt16((int)l.Index + 100);
			StringRequests.Add(sid, new string(new char[] { '&', (char)l.Id }));
			LineWord(MessageKey.FromStringID(sid));
			LineWord(l.Entries);
			LineWord(l.Count);
			LineWord(Convert.ToUInt16(l.Fields));
			LineWord(l.ExtraWords);
			++CountRead;
		}

		// The subsequent methods are used when parsing a log from a file
		public override void LoadLogHeader(ComPorts.ComPort serial)
		{
		}

		/// <summary>
		/// Expects a line of the form "&amp;P,entries,first,count,fields,[extra,]checksum". It
		/// returns false when the second character is not this log's Id, so another log can try the
		/// line, and it throws when the field count is wrong.
		/// </summary>
		public override bool ReadFileLogHeader(PendingLineReader.LineReader reader, string s)
		{
			if (s == null) return false;
			string[] ss = s.Split(',');
			if (ss[0][1] != Id)
			{
				return false;
			}
			if (ss.Length < 6 || ss.Length > 7)
			{
				throw new Exception("Bad Log specification line" + s);
			}
			ushort ent = Convert.ToUInt16(ss[1]),
					first = Convert.ToUInt16(ss[2]),
					count = Convert.ToUInt16(ss[3]);
			uint field = Convert.ToUInt32(ss[4]);
			// The checksum is entries + 2·first + 3·count + 4·fields + 5·ExtraWords, cut to 16
			// bits. For example, 200, 0, 50 and 130816 with ExtraWords 0 give 523614. Dump writes
			// that full number, but both sides compare as 64862 once truncated.
			ushort xtra = (ushort)Convert.ToUInt32(ss[(0 == ExtraWords) ? 5 : 6]),
					checksum = (ushort)(ent + 2 * first + 3 * count + 4 * field + 5 * ExtraWords);
			if (checksum != xtra)
			{
				throw new Exception("Bad Log specification checksum");
			}
			// Count grows by the file's record count on top of whatever records are already held.
			Count = Convert.ToUInt16(CountRead + count);
			FileWordsPerEntry = GetWordsPerEntry(field);
			return true;
		}

		/// <summary>
		/// Stores the word at the cursor, advances ldata and returns the value, so callers can
		/// chain on what was written.
		/// </summary>
		protected ushort LineWord(ushort n)
		{
			ActiveRecord.data[ldata++] = n;
			return n;
		}

		protected ushort LineInt(string s)
		{
			return LineWord(Convert.ToUInt16(s));
		}

		/// <summary>
		/// Parses the text in base 8, so "17" is stored as 15.
		/// </summary>
		protected ushort LineOctalInt(string s)
		{
			return LineWord(Convert.ToUInt16(s, 8));
		}

		protected uint LineInt32(string s)
		{
			uint u32 = Convert.ToUInt32(s);
			LineWord((ushort)(u32 >> 16));
			LineWord((ushort)(u32));
			return u32;
		}

		/// <summary>
		/// Integer text is stored as written, and text with a decimal point is stored in tenths, so
		/// "12" becomes 12 and "1.5" becomes 15.
		/// </summary>
		protected ushort Lineds(string s)
		{
			int n = s.IndexOf('.');
			if (n < 0)
				return LineInt(s);
			else
				return Line1Dp(s);
		}

		/// <summary>
		/// Stores the value in tenths and expects at most one digit after the point: "12" gives 120
		/// and "3.4" gives 34.
		/// </summary>
		protected ushort Line1Dp(string s)
		{
			int n = s.IndexOf('.');
			if (n < 0)
				return LineWord((ushort)(Convert.ToInt32(s) * 10));
			else
			{
				string[] ss = s.Split('.');
				return LineWord((ushort)(Convert.ToInt32(ss[0]) * 10 + Convert.ToInt32(ss[1])));
			}
		}

		/// <summary>
		/// Stores the value in hundredths and needs a decimal point: "1.5" gives 150 and "1.25"
		/// gives 125.
		/// </summary>
		protected ushort Line2Dp(string s)
		{
			int add = 0;
			string[] ss = s.Split('.');
			add = Convert.ToInt32(ss[1]);
			if (ss[1].Length == 1) add *= 10;
			return LineWord((ushort)(Convert.ToInt32(ss[0]) * 100 + add));
		}

		/// <summary>
		/// Packs the value and its count of decimal places into 32 bits, with the last decimal
		/// digit holding that count. Plain integers are tagged 3, so "12" gives 123, while "1.25"
		/// gives (1·100 + 25)·10 + 2 = 1252. Any decimal point also sets the extended-calibration
		/// flag, both in the field and in bit 0 of the program 1101 record at index 1.
		/// </summary>
		protected uint LineVDp(string s)
		{
			uint x = 0;
			int n = s.IndexOf('.');
			if (n < 0)
				x = (uint)(Convert.ToInt32(s) * 10 + 3);
			else
			{
				ExtendedCalibration = true;
				Records[1].data[1] |= 0x01;
				string[] ss = s.Split('.');
				x = (uint)Convert.ToInt32(ss[0]);
				int dps = ss[1].Length;
				x *= PowersOfTen[dps];
				x += (uint)Convert.ToInt32(ss[1]);
				x *= 10;
				x += (uint)dps;
			}
			LineWord((ushort)(x >> 16));
			LineWord((ushort)(x & 0x0000ffff));
			return x;
		}

		/// <summary>
		/// With line format 0 the integer is multiplied by 10 when the fixed kV digit count is 3,
		/// so "45" is stored as 450. Any other format goes through Line1Dp, so "45.0" is also
		/// stored as 450.
		/// </summary>
		protected void LinekV(string s)
		{
			if (LineFormat == 0)
			{
				int x = Convert.ToUInt16(s);
				if (FixedkVDigits == 3)
					x *= 10;
				LineWord((ushort)x);
			}
			else
				Line1Dp(s);
		}
		/// <summary>
		/// With line format 0 the integer is multiplied by 10 when the fixed mA digit count is 3.
		/// Any other format stores hundredths through Line2Dp, which needs a decimal point in the
		/// text.
		/// </summary>
		protected void LinemA(string s)
		{
			if (LineFormat == 0)
			{
				int x = Convert.ToUInt16(s);
				if (FixedmADigits == 3)
					x *= 10;
				LineWord((ushort)x);
			}
			else
				Line2Dp(s);
		}

		/// <summary>
		/// Accepts integer text only and multiplies it by 10 unless the line format is 0 and the
		/// fixed kV digit count is 4.
		/// </summary>
		protected void LineTablekV(string s)
		{
			int x = Convert.ToUInt16(s);
			// GenNBD sends floating point output
			// same on old system but with the fixed_kV_digits flag set.
			if(LineFormat != 0 || FixedkVDigits != 4)
			{
				x *= 10;
			}
			LineWord((ushort)x);
		}

		/// <summary>
		/// Outside line format 0 the value is stored in hundredths, assuming one fractional digit:
		/// "2" gives 200 and "2.5" gives 250.
		/// </summary>
		protected void LineTablemA(string s)
		{
			int x;
			if (LineFormat == 0)
			{
				x = Convert.ToUInt16(s);
				if (FixedmADigits == 3)
					x *= 10;
			}
			else
			{
				int n = s.IndexOf('.');
				if (n < 0)
					x = Convert.ToInt32(s) * 100;
				else
				{
					string[] ss = s.Split('.');
					x = Convert.ToInt32(ss[0]) * 100 + Convert.ToInt32(ss[1]) * 10;
				}
			}
			LineWord((ushort)x);
		}

		/// <summary>
		/// Format 0 multiplies a whole number by 60, so "5" gives 300. Format 1 reads "m:s" as
		/// m·600 + s·10, so "1:30" gives 900. Any other format stores tenths through Line1Dp.
		/// </summary>
		protected void LineDuration(string s)
		{
			int n = 0;
			switch (LineFormat)
			{
				case 0:
					LineWord((ushort)(Convert.ToInt32(s) * 60));
					break;
				case 1:
					string[] ss = s.Split(':');
					LineWord((ushort)(Convert.ToInt32(ss[0]) * 600 + Convert.ToInt32(ss[1]) * 10));
					break;
				default:
					n = Line1Dp(s);
					break;
			}
		}

		/// <summary>
		/// Resets the offset so the next LoadRecordHeader call starts at the new list's first key.
		/// </summary>
		public void SetSequenceList(ushort[] s)
		{
			ItemsToRead = s;
			ItemOffset = 0;
		}

		/// <summary>
		/// Sends one query per call, taking the next key from the active list. Parse errors are
		/// swallowed, so a malformed reply only loses that record.
		/// </summary>
		public override void LoadRecordHeader(ComPorts.ComPort serial)
		{
			ushort nextq = ItemsToRead[ItemOffset++];
			// Type 3 keys are sequence markers, not records to query.
			if (MessageKey.Type(nextq) == 3)
			{
				switch (MessageKey.SequenceID(nextq))
				{
					case PARAM_COMMON_LIST:
						SetSequenceList(CommonParamsToRead);
						// Takes the first common key at once, so this call still sends a query
						// after switching lists.
						nextq = ItemsToRead[ItemOffset++];
						break;
					case PARAM_LIST_END:
						// Repair runs before SortLines and both use the full read set; SortLines
						// then drops duplicate keys.
						Count = CountRead;
						Repair();
						SortLines();
						// terminate the query sequence
						return;
				}
			}
			// Reset before every query so that stored programs are iterated only after a fresh
			// program 867 reply.
			IterationType = ITERATE_NOTHING;
			try
			{
				if (ReadQueryFromLine(serial, nextq))
				{
					switch (IterationType)
					{
						case ITERATE_NOTHING:
							break;
						case ITERATE_STORED_PROGRAMS:
							for (ushort progno = 0; progno < StoredPrograms; ++progno)
							{
								// Each stored program is asked for by index, and the third field
								// of the reply gives the program number, which is then read as an
								// ordinary program record.
								string s = string.Format("?p867,{0}\r",progno);
								if (serial.WriteAndRead(s, 1000))
								{
									string[] ss = serial.FullReply.TrimEnd('\r').Split(',');
									ReadQueryFromLine(serial, MessageKey.FromProgram(Convert.ToUInt16(ss[2]))); // Decode line, increment CountRead
								}
								else
									// timed out, terminate the query sequence
									return;
							}
							break;
					}
				}
			}
			catch
			{
				// Give travellers the opportunity to correct the form of the line, but continue.
			}
		}

		/// <summary>
		/// Parses into the next free slot and advances CountRead only on success, so a failed reply
		/// leaves its slot to be overwritten.
		/// </summary>
		public override bool ReadQueryFromLine(ComPorts.ComPort serial, ushort recordID)
		{
			bool ok = ReadQueryFromLineToRecord(serial, recordID, Records[CountRead]);
			if (ok) ++CountRead;
			return ok;
		}

		/// <summary>
		/// Builds the query from the key type: "?P" plus the number for programs, "?" plus the
		/// character for character keys, and "?" plus the registered text for string keys. A
		/// timeout or a reply containing "(" counts as failure.
		/// </summary>
		protected bool ReadQueryFromLineToRecord(ComPorts.ComPort serial, ushort recordID, LogRecord d)
		{
			string query = null;
			switch (MessageKey.Type(recordID))
			{
				case 0:	// Program line
					query = string.Format("?P{0}\r", MessageKey.Program(recordID));
					break;
				case 1: // Character line
					query = "?" + new string(new char[] { (char)MessageKey.Char(recordID) }) + "\r";
					break;
				case 2:	// Command line
					query = "?" + StringRequests.GetString(MessageKey.StringID(recordID)) + "\r";
					break;
				default:
					throw new Exception(string.Format("Bad record ID {0:X4}", recordID));
			}
			if (!serial.WriteAndRead(query, 1000) || serial.FullReply.Contains("("))
				return false;
			return FillRecordFromString(serial.FullReply.TrimEnd('\r'), recordID, d);
		}

		/// <summary>
		/// Field 0 of the reply echoes the query, and values start at field 1. For character keys
		/// the first value follows the first two characters of field 0, which is why those cases
		/// read ss[0].Substring(2).
		/// </summary>
		public bool FillRecordFromString(string s, ushort recordID, LogRecord d)
		{
			string[] ss = s.Split(',');
			ActiveRecord = d;
			ActiveRecord.data[0] = recordID;
			ldata = 1;
			switch (MessageKey.Type(recordID))
			{
				case 0:
					ushort progno = MessageKey.Program(recordID);
					// Programs 200–799 are stored settings. kV comes first, then mA and duration
					// for 2xx and 3xx, duration only for 6xx, mA only for 4xx and 5xx, and nothing
					// more for 7xx. The focus field follows, and "B" is stored as 1 and "F" as 2;
					// any other value fails the record.
					if (progno >= 200 && progno < 800)
					{
						string absl = ss[2];
						LinekV(ss[1]);
						switch (progno / 100)
						{
							case 2:
							case 3:
								LinemA(ss[2]);
								LineDuration(ss[3]);
								absl = ss[4];
								break;
							case 6:
								LineDuration(ss[2]);
								absl = ss[3];
								break;
							case 4:
							case 5:
								LinemA(ss[2]);
								absl = ss[3];
								break;
						}
						if (absl == "B")
							LineWord(1);
						else if (absl == "F")
							LineWord(2);
						else
							return false;
					}
					else
						switch (progno)
						{
							case 100:
							case 101:
							case 102:
							case 103:
								LinekV(ss[1]);
								LinemA(ss[2]);
								LineDuration(ss[3]);
								break;
							case 887:
								LinekV(ss[1]);
								break;
							case 907:
								LinekV(ss[1]);
								LinemA(ss[2]);
								LineInt(ss[3]);
								break;

							case 889:
							case 890:
							case 891:
							case 897:
								LinekV(ss[1]);
								LinemA(ss[2]);
								break;

							case 928:
								LinekV(ss[1]);
								LineInt(ss[2]);
								break;

							case 1028:
								LinekV(ss[1]);
								LineInt(ss[2]);
								break;

							case 888:
							case 892:
							case 893:
							case 894:
							case 895:
							case 896:
							case 903:
							case 904:
							case 905:
							case 948:
							case 968:
							case 970:
							case 974:
							case 975:
							case 1048:
								LineInt(ss[1]);
								break;

							case 959:
							case 991:
								LineOctalInt(ss[1]);
								break;

							// Only text is kept for program 880; numeric text gets an "AS" prefix,
							// so "123" is stored as "AS123". Repair compares against this text.
							case 880:
								int dummyout;
								if (int.TryParse(ss[1], out dummyout))
									StringStore.Add(recordID, "AS" + ss[1]);
								else StringStore.Add(recordID, ss[1]);
								break;

							case 919:
							case 941:
								LineInt(ss[1]);
								break;

							case 927:
								// The last character is the type and the digits before it are
								// split at the thousands: "12345B" is stored as 12, 345 and 'B'.
								// Only B, D and U are accepted.
								char ctype = ss[1][ss[1].Length - 1];	// Card type
								int num = Convert.ToInt32(ss[1].TrimEnd(ctype));
								LineWord((ushort)(num / 1000));
								LineWord((ushort)(num % 1000));
								switch (ctype)
								{
									case 'B':
									case 'D':
									case 'U':
										LineWord(ctype);
										break;
									default:
										return false;
								}
								break;

							case 867:
								LineInt(ss[1]);
								// A nonzero stored-program count makes LoadRecordHeader query each
								// program after this reply, and it raises the expected read count
								// by the same number.
								StoredPrograms = ActiveRecord.data[1];
								if (StoredPrograms != 0)
								{
									IterationType = ITERATE_STORED_PROGRAMS;
									LoadReadsNeeded += StoredPrograms;
								}

								break;

							case 898:
							case 899:
								Lineds(ss[1]);
								Lineds(ss[2]);
								Lineds(ss[3]);
								break;

							case 886:
								Lineds(ss[1]);
								Lineds(ss[2]);
								break;

							case 979:
								Lineds(ss[1]);
								break;

							case 852:
							case 853:
							case 854:
							case 901:
							case 902:
							case 985:
							case 986:
							case 1085:
							case 1086:
								Lineds(ss[1]);
								break;

							case 870:
							case 871:
							case 872:
							case 873:
							case 874:
							case 875:
							case 876:
							case 877:
							case 878:
							case 879:
							case 882:
							case 883:
								// Produces nine words: a packed value pair at words 1–2, an
								// integer pair at 3–4, a packed value pair at 5–6 and an integer
								// pair at 7–8. Repair, Calibration and the file widening all rely
								// on this layout.
								LineVDp(ss[1]);
								LineInt32(ss[2]);
								LineVDp(ss[3]);
								LineInt32(ss[4]);
								break;

							case 987:
								LineInt(ss[1]);
								LineInt(ss[2]);
								LineInt(ss[3]);
								break;
							case 1087:
								LineInt(ss[1]);
								LineInt(ss[2]);
								LineInt(ss[3]);
								break;
							case 988:
								LineInt(ss[1]);
								LineInt(ss[2]);
								LineInt(ss[3]);
								break;
							case 1088:
								LineInt(ss[1]);
								LineInt(ss[2]);
								LineInt(ss[3]);
								break;

							case 858:
							case 859:
							case 978:
								LineInt(ss[1]);
								LineInt(ss[2]);
								break;

							case 913:
							case 1013:
								// Format 0 stores hours and then minutes·600. Other formats split
								// "h:m:s", so "12:05:30" gives 12 and 3300, which RecordString
								// shows again as 12:05:30.
								switch (LineFormat)
								{
									case 0:
										LineInt(ss[1]);
										LineWord((ushort)(Convert.ToInt32(ss[2]) * 600));
										break;
									default:
										string[] tt = ss[1].Split(':');
										LineInt(tt[0]);
										LineWord((ushort)(Convert.ToInt32(tt[1]) * 600 + Convert.ToInt32(tt[2]) * 10));
										break;
								}
								break;

							case 881:
							case 926:
							case 918:
							case 924:
							case 925:
							case 942:
							case 954:
							case 964:
							case 965:
							case 966:
							case 973:
							case 1018:
								LineInt(ss[1]);
								break;

							case 929:
								LineInt(ss[1]);
								break;

							case 910:
								// Integer text is stored as the word, and its text form with one
								// decimal place is kept too, so "35" gives 35 and "3.5".
								if (!ss[1].Contains("."))
								{
									LineInt(ss[1]);
									int apparentver = int.Parse(ss[1]);
									StringStore.Add(recordID, string.Format("{0}.{1}", apparentver / 10, apparentver % 10));
								}
								else // This should never happen.
								{
									Line2Dp(ss[1]);
									StringStore.Add(recordID, ss[1]);
								}
								break;

							case 855:
								LineInt(ss[1]);
								// The middle field "a.b" is split into two words, and the third
								// field is stored as a 32-bit pair.
								string[] fmt = ss[2].Split('.');
								LineInt(fmt[0]);
								LineInt(fmt[1]);
								LineInt32(ss[3]);
								break;

							case 908:
							case 909:
							case 911:
							case 912:
							case 920:
							case 1011:
							case 1012:
								LineInt(ss[1]);
								LineInt(ss[2]);
								LineInt(ss[3]);
								break;

							case 864:
							case 865:
							case 940:
								LineInt(ss[1]);
								LineInt(ss[2]);
								break;

							case 949:
							case 1049:
								LinekV(ss[1]);
								break;

							case 957:
								// Programs 956, 957, 1056 and 1057 keep field 1 as text, then
								// store the number in field 2 and its trailing character as two
								// words.
								StringStore.Add(recordID, ss[1]);
								char tf = ss[2][ss[2].Length - 1];
								LineInt(ss[2].TrimEnd(tf));
								LineWord(tf);
								break;
							case 1057:
								StringStore.Add(recordID, ss[1]);
								char tfalt = ss[2][ss[2].Length - 1];
								LineInt(ss[2].TrimEnd(tfalt));
								LineWord(tfalt);
								break;
							case 956:
								StringStore.Add(recordID, ss[1]);
								char gf = ss[2][ss[2].Length - 1];
								LineInt(ss[2].TrimEnd(gf));
								LineWord(gf);
								break;
							case 1056:
								StringStore.Add(recordID, ss[1]);
								char gfalt = ss[2][ss[2].Length - 1];
								LineInt(ss[2].TrimEnd(gfalt));
								LineWord(gfalt);
								break;

							case 992:
								LineTablekV(ss[1]);
								LineTablemA(ss[2]);
								break;

							case 998:
								LineInt(ss[1]);
								// Fields 2 and 3 are read only for one device type, which is taken
								// from the '&' record, so that record must already be present.
								if(DeviceType == ElladorDeviceType.DEVICE_MP1)
								{
									LineInt(ss[2]);
									LineInt(ss[3]);
								}
								break;

							default:
								return false;
						}
					break;
				case 1:
					switch (MessageKey.Char(recordID))
					{
						case '&':
							LineInt(ss[1]);
							LineInt(ss[2]);
							LineInt32(ss[3]);
							// The read count restarts here from the common list length; each
							// device-specific list then adds its own length.
							LoadReadsNeeded = CommonParamsToRead.Length;
							switch ((MeltaNor.ElladorDeviceType)LineInt(ss[1]))
							{
								case ElladorDeviceType.DEVICE_GENBD:
								case ElladorDeviceType.DEVICE_GENBD_STARFIRE:
									SetSequenceList(GbdParamsToRead);
									LoadReadsNeeded += GbdParamsToRead.Length;
									break;
								case ElladorDeviceType.DEVICE_MP1:
								case ElladorDeviceType.DEVICE_MP1_STARFIRE:
									SetSequenceList(MP1ParamsToRead);
									LoadReadsNeeded += MP1ParamsToRead.Length;
									break;
								default:
									SetSequenceList(CommonParamsToRead);
									break;
							}
							break;
						case 'b':
							LineInt32(ss[0].Substring(2));
							LineInt32(ss[1]);
							break;
						case 'F':
							// Writes through Records[CountRead] rather than ActiveRecord; when
							// reached from ReadQueryFromLine they are the same record. The word
							// holds the character right after the two-character prefix.
							Records[CountRead].data[1] = ss[0][2];
							break;
						case 'D':
							Lineds(ss[0].Substring(2));
							break;
						case 'P':
						case 'U':
							LineInt(ss[0].Substring(2));
							break;
						case 'T':
							LineDuration(ss[0].Substring(2));
							break;
						case 'V':
							LinekV(ss[0].Substring(2));
							break;
						case 'I':
							LinemA(ss[0].Substring(2));
							break;
						case 'X':
							LinekV(ss[0].Substring(2));
							LinemA(ss[1]);
							LineDuration(ss[2]);
							break;

						default:
							return false;
					}
					break;
				case 2:
					ushort sid = MessageKey.StringID(recordID);
					// String ID 1 stores one character and IDs 2 and 3 store two, all taken from
					// field 2. Any other ID keeps only its key word.
					switch (sid)
					{
						case 1:
							LineWord(ss[2][0]);
							break;
						case 2:
						case 3:
							LineWord(ss[2][0]);
							LineWord(ss[2][1]);
							break;
					}
					break;
			}
			return true;
		}

		/// <summary>
		/// After the base class reads the records, the extended-calibration flag is restored from
		/// bit 0 of the program 1101 record, and it becomes false when that record is absent.
		/// </summary>
		public override bool ReadFile(PendingLineReader.LineReader reader, string s)
		{
			if (!base.ReadFile(reader, s))
				return false;
			LogRecord linefor = FindLineForCode(MessageKey.FromProgram(1101));
			if (linefor != null)
				ExtendedCalibration = (linefor.data[1] & 0x01) != 0;
			else ExtendedCalibration = false;
			return true;
		}
		

		/// <summary>
		/// Writes the first WordsPerHeader words after the prefix and index. For programs whose
		/// value lives in StringStore, the text is added as the last field, which is where
		/// ReadRecordHeader reads it back.
		/// </summary>
		protected override void DumpRecordHeader(int i, string s, StreamWriter file)
		{
			for (int j = 0; j < WordsPerHeader; ++j)
			{
				s += ",";
				s += Records[i].data[j].ToString();
			}
			ushort id = Records[i].data[0];
			if (MessageKey.Type(id) == 0)
			{
				switch (MessageKey.Program(id))
				{
					case 880:
					case 956:
					case 957:
					case 1056:
					case 1057:
					s += ",";
					s += GetString(id);
						break;
				}
			}
			file.WriteLine(s);
		}

		/// <summary>
		/// Field 0 is the prefix and index and field 1 is the id. Words 1 to FileWordsPerEntry-1
		/// come from the fields after the id.
		/// </summary>
		protected override void ReadRecordHeader(string[] ss)
		{
			ushort id = Convert.ToUInt16(ss[1]);
			switch(Format)
			{
				case 0:	// Old serial read format
					// For example, an id of 1859 is split into bit 0 (1) and the remaining bits
					// (929).
					id = MessageKey.FromSpecifiedType(Convert.ToUInt16(id & 1), Convert.ToUInt16(id >> 1));
					break;
				case 1:	// New serial or file format
					break;
			}
			Records[CountRead].data[0] = id;
			for (int j = 1; j < FileWordsPerEntry; ++j)
			{
				Records[CountRead].data[j] = Convert.ToUInt16(ss[j + 1]);
			}
			if (MessageKey.Type(id) == 0)
			{
				switch (MessageKey.Program(id))
				{
					case 870:
					case 871:
					case 872:
					case 873:
					case 874:
					case 875:
					case 876:
					case 877:
					case 878:
					case 879:
					case 882:
					case 883:
							if (FileWordsPerEntry != WordsPerEntry)
							{
								// Expand older short calibration settings to new long for internal use.
								ushort[] ls = Records[CountRead].data;
								// Each short value is converted to the packed form LineVDp uses
								// for plain integers (·10 + 3) and spread over two words, while
								// the integer pairs move up to their long positions. Both values
								// are captured before any word moves.
								int dac = (ls[FileWordsPerEntry - 3] * 10) + 3;
								int adc = (ls[1] * 10) + 3;
								ls[WordsPerEntry-1] = ls[FileWordsPerEntry-1];
								ls[WordsPerEntry-2] = ls[FileWordsPerEntry-2];
								ls[WordsPerEntry-5] = ls[FileWordsPerEntry-4];
								ls[WordsPerEntry-6] = ls[FileWordsPerEntry-5];
								ls[WordsPerEntry-3] = (ushort)dac;
								ls[WordsPerEntry-4] = (ushort)(dac >> 16);
								ls[WordsPerEntry-7] = (ushort)adc;
								ls[WordsPerEntry-8] = (ushort)(adc >> 16);
							}
							break;
					case 880:
					case 956:
					case 957:
					case 1056:
					case 1057:
						// The text is the last field, as DumpRecordHeader writes it.
						StringStore.Add(id, ss[ss.Length - 1]);
						break;
					case 959:
					case 991:
						Records[CountRead].data[1] = Convert.ToUInt16(ss[2]);
						break;
						
				}
			}
		}

		/// <summary>
		/// Writes a header line whose count covers only the records NeedToSave accepts. Each saved
		/// record then gets a line "&amp;P&lt;n&gt;", with n counting saved records only, so file
		/// indices stay consecutive after skips. A SumCheck line ends the output.
		/// </summary>
		public override void Dump(StreamWriter file)
		{
			ushort count = 0;
			for(int i = 0; i < Count; i++)
			{
				if(NeedToSave(Records[i]))
					++count;
			}
			string prefix = new string(new char[] {'&', Id});
			string s = prefix;
			s += "," + Entries.ToString()
				+ "," + First.ToString() + "," + count.ToString() + ","
				+ Fields.ToString() + ",";
			if (0 != ExtraWords)
				s += ExtraWords.ToString() + ",";
			// Uses the same formula ReadFileLogHeader checks. It is written as a full int, and the
			// reader compares it after truncating to 16 bits.
			int checksum = Entries + 2 * First + 3 * count
				+ 4 * (int)Fields + 5 * ExtraWords;
			s += checksum.ToString();
			file.WriteLine(s);
			int n = 0;
			/* Each record is a header. */
			for (int i = 0; i < Count; ++i)
			{
				if (NeedToSave(Records[i]))
				{
					s = prefix + n.ToString();
					DumpRecordHeader(i, s, file);
					++n;
				}
				int j = 0;
				int rem = ExtraWords;
				while (rem != 0)
				{
					int count2 = rem > 10 ? 10 : rem;
					s = "&" + j.ToString() + "," + count2.ToString();
					for (int k = 0; k < count2; ++k)
					{
						s += ",";
						s += Records[i].data[WordsPerHeader + j++].ToString();
					}
					file.WriteLine(s);
					rem -= count2;
				}
			}
			file.WriteLine(SumCheck().ToString());
		}

		/// <summary>
		/// Leaves out programs 908, 909 and 926, the '&amp;' device record and the string records
		/// whose query text begins with '&amp;', which are the log summaries added by AddLogEntry.
		/// </summary>
		protected bool NeedToSave(LogRecord d)
		{
			ushort id = d.data[0];
			switch (MessageKey.Type(id))
			{
				case 0:
					switch (MessageKey.Program(id))
					{
						case 908:
						case 909:
						case 926:	// Don't save time, date, user ID.
							return false;
						default:
							return true;
					}
				case 1:
					switch (MessageKey.Char(id))
					{
						case '&':
							return false;
						default:
							return true;
					}
				case 2:
					return StringRequests.GetString(MessageKey.StringID(id))[0] != '&';
				default:
					return true;
			}
		}
		public override string RecordHeaderString()
		{
			return "Parameters";
		}

		/// <summary>
		/// Formats the calibration layout: the packed values at words 1–2 and 5–6 through VDp with
		/// a "V" suffix, and the integer pairs at words 3–4 and 7–8 as plain numbers.
		/// </summary>
		protected string Calibration(string s, LogRecord lr)
		{
			s += " ";
			s = s + VDp(GetIU32(lr, 1)) + "V";
			s += string.Format(" {0} ", GetIU32(lr, 3));
			s = s + VDp(GetIU32(lr, 5)) + "V";
			s += string.Format(" {0}", GetIU32(lr, 7));
			return s;
		}

		/// <summary>
		/// Codes 0 to 3 map to spot names, and any other code gives "BAD". Used for both words of
		/// program 858.
		/// </summary>
		public string SpotsString(ushort code)
		{
			switch (code)
			{
				case 0: return "NONE";
				case 1: return "BROAD";
				case 2: return "FINE";
				case 3: return "BROAD,FINE";
			}
			return "BAD";
		}


		// The subsequent methods are used to display a log in the text of the results

		public override string RecordString(LogRecord lr)
		{
			// Reuses the ldata cursor that the parsers share and resets it to 0 before reading the
			// key.
			ldata = 0;
			ushort id = lr.data[ldata++];
			string s = "";
			switch (MessageKey.Type(id))
			{
				case 0:
					ushort progno = MessageKey.Program(id);
					s = string.Format("{0,3:###} ", progno);
					switch (progno)
					{
						case 100:
						case 101:
						case 102:
						case 103:
							return s + "Warmup " + kV(lr.data[1]) + " " + mA(lr.data[2]) + " " + Duration(lr.data[3]);

						case 855:
							return s + string.Format("Table Set {0} Format {1}.{2} Check Value {3}",
														lr.data[1], lr.data[2], lr.data[3],
														(((uint)lr.data[4]) << 16) | lr.data[5]);

						case 864:
							return s + string.Format("Maximum generator codes: Unipolar {0}, Bipolar {1}", lr.data[1], lr.data[2]);
						case 865:
							return s + string.Format("Maximum Xray tube codes: Unipolar {0}, Bipolar {1}", lr.data[1], lr.data[2]);
						case 867:
							return s + string.Format("{0} stored programs", lr.data[1]);
						case 870:
							return s + Calibration("Voltage DAC calibration", lr);
						case 871:
							return s + Calibration("Current DAC calibration", lr);
						case 874:
							return s + Calibration("Cathode voltage ADC calibration", lr);
						case 875:
							return s + Calibration("Cathode current ADC calibration", lr);
						case 872:
							return s + Calibration("Demand voltage ADC calibration", lr);
						case 873:
							return s + Calibration("Demand current ADC calibration", lr);
						case 876:
							return s + Calibration("Anode voltage ADC calibration", lr);
						case 877:
							return s + Calibration("Anode current ADC calibration", lr);
						case 878:
							return s + Calibration("Voltage DAC error calibration", lr);
						case 883:
							return s + Calibration("Current DAC anode error calibration", lr);
						case 882:
							return s + Calibration("Voltage DAC anode error calibration", lr);
						case 879:
							return s + Calibration("Current DAC error calibration", lr);
						case 888:
							return s + "Engineering flag " + OnOff(lr.data[1]);
						case 897:
							return s + "Scaling " + kV(lr.data[1]) + " " + mA(lr.data[2]);
						case 891:
							return s + "Instantaneous trip levels " + kV(lr.data[1]) + " " + mA(lr.data[2]);
						case 890:
							return s + "Max in Xrays off " + kV(lr.data[1]) + " " + mA(lr.data[2]);
						case 889:
							return s + "Bipolar mismatch limits " + kV(lr.data[1]) + " " + mA(lr.data[2]);

						case 899:
							return s + "Current slew rates " + Deciseconds(lr.data[1])
									+ " " + Deciseconds(lr.data[2])
									+ " " + Deciseconds(lr.data[3]);
						case 898:
							return s + "Voltage slew rates " + Deciseconds(lr.data[1])
									+ " " + Deciseconds(lr.data[2])
									+ " " + Deciseconds(lr.data[3]);
						case 896:
							return s + string.Format("Impedance limit {0}k ohms", lr.data[1]);
						case 887:
							return s + "Min voltage for max mA " + kV(lr.data[1]);
						case 886:
							return s + "Tracking slew rates: Voltage " + Deciseconds(lr.data[1]) + ", Current " + Deciseconds(lr.data[2]);

						case 895:
							return s + string.Format("Bleed resistor {0}M ohms", lr.data[1]);
						case 894:
							return s + string.Format("Surge resistor {0}k ohms", lr.data[1]);
						case 893:
							return s + string.Format("Stack capacitance {0}pF", lr.data[1]);
						case 892:
							return s + string.Format("Cable capacitance {0}pF", lr.data[1]);
						case 880:
							return s + string.Format("Running code for {0}", GetString(id));
						case 904:
							return s + "Flashing Prewarn light " + OnOff(lr.data[1]);
						case 905:
							return s + "Flashing XRAYS ON light " + OnOff(lr.data[1]);
						case 907:
							return s + "Maximum values " + kV(lr.data[1]) + " " + mA(lr.data[2]) +
										string.Format(" {0}W", lr.data[3]);
						case 908:
							return s + "Time " + Time(lr.data[1], lr.data[2], lr.data[3]);
						case 909:
							return s + "Date " + SIDate(lr.data[1], lr.data[2], lr.data[3]);
						case 910:
							return s + string.Format("Software Revision {0}", VersionString);
						case 911:
							return s + "Last used time " + Time(lr.data[1], lr.data[2], lr.data[3]);
						case 1011:
							return s + "Alt last used time " + Time(lr.data[1], lr.data[2], lr.data[3]);
						case 912:
							return s + "Last used date " + SIDate(lr.data[1], lr.data[2], lr.data[3]);
						case 1012:
							return s + "Alt last used date " + SIDate(lr.data[1], lr.data[2], lr.data[3]);
						case 913:
							return s + "Hours on " + string.Format("{0}:{1,2:00}:{2,2:00}", lr.data[1], lr.data[2] / 600, (lr.data[2] % 600) / 10);
						case 1013:
							return s + "Alt hours on " + string.Format("{0}:{1,2:00}:{2,2:00}", lr.data[1], lr.data[2] / 600, (lr.data[2] % 600) / 10);
						case 918:
							return s + "Run warmups at " + Percentage(lr.data[1]);
						case 1018:
							return s + "Alt run warmups at " + Percentage(lr.data[1]);
						case 919:
							return s + "Panel display in " + (lr.data[1] != 0 ? "seconds" : "Deciminutes");
						case 924:
							return s + string.Format("Time pot resolution code {0}", lr.data[1]);
						case 925:
							return s + string.Format("Reversion Strategy {0}", lr.data[1]);
						case 926:
							return s + string.Format("User ID {0}", lr.data[1]);
						case 881:
							return s + string.Format("Card serial number {0}", lr.data[1]);
						case 927:
							return s + string.Format("Table number {0}{1,3:000}", lr.data[1], lr.data[2])
								+ (char)lr.data[3];
						case 1027:
							return s + string.Format("Alt table number {0}{1,3:000}", lr.data[1], lr.data[2])
								+ (char)lr.data[3];
						case 928:
							return s + "kV breakdown voltage " + kV(lr.data[1])
								+ string.Format(" count {0}", lr.data[2]);
						case 1028:
							return s + "Alt kV breakdown voltage " + kV(lr.data[1])
								+ string.Format(" count {0}", lr.data[2]);
						case 929:
							return s + string.Format("Serial line format {0}", lr.data[1]);
						case 920:
							return s + "Maintenance date " + SIDate(lr.data[1], lr.data[2], lr.data[3]);
						case 979:
							return s + "Default !L timeout " + Deciseconds(lr.data[1]);
						case 942:
							return s + "Buzzer on Xrays off " + OnOff(lr.data[1]);
						case 948:
							return s + string.Format("Filament restriction {0}", lr.data[1]);
						case 1048:
							return s + string.Format("Alt filament restriction {0}", lr.data[1]);
						case 949:
							return s + "Software limit " + kV(lr.data[1]);
						case 1049:
							return s + "Alt software limit " + kV(lr.data[1]);
						case 954:
							return s + "Dual door switch " + OnOff(lr.data[1]);
						case 957:
							return s + string.Format("Tube type {0}", lr.data[1])
									+ (char)lr.data[2] + " " + GetString(id);
						case 1057:
							return s + string.Format("Alt tube type {0}", lr.data[1])
									+ (char)lr.data[2] + " " + GetString(id);
						case 956:
							return s + string.Format("Generator type {0}", lr.data[1])
									+ (char)lr.data[2] + " " + GetString(id);
						case 1056:
							return s + string.Format("Alt generator type {0}", lr.data[1])
									+ (char)lr.data[2] + " " + GetString(id);
						case 959:
							return s + "Configuration bits " + Convert.ToString(lr.data[1], 8);
						case 991:
							return s + "Factory Configuration bits " + Convert.ToString(lr.data[1], 8);
						case 964:
							return s + "Conditioning " + OnOff(lr.data[1]);
						case 941:
							return s + string.Format("Date format {0}", lr.data[1]) + ' ' + DateFormatName(lr.data[1]);
						case 965:
							return s + string.Format("Warmup type override {0}", lr.data[1]);
						case 966:
							return s + "Medical Startup " + OnOff(lr.data[1]);
						case 968:
							return s + string.Format("Low value suppress flag {0}", lr.data[1]);
						case 973:
							return s + string.Format("Termination code {0} {1}", lr.data[1],EndcodeString(lr.data[1]));
						case 970:
							return s + "Automatically clear kV breakdown errors " + OnOff(lr.data[1]);
						case 975:
							return s + string.Format("{0} warmups available", lr.data[1]);
						case 978:
							return s + string.Format("Stop after {0} flashovers in {1} minutes", lr.data[1], lr.data[2]);
						case 985:
							return s + "Min voltage slew time " + Deciseconds(lr.data[1]);
						case 1085:
							return s + "Alt min voltage slew time " + Deciseconds(lr.data[1]);
						case 986:
							return s + "Min current slew time " + Deciseconds(lr.data[1]);
						case 1086:
							return s + "Alt min current slew time " + Deciseconds(lr.data[1]);
						case 987:
							return s + string.Format("kV precision requested {0} granted {1} Fixed length {2}", lr.data[1], lr.data[2], lr.data[3]);
						case 1087:
							return s + string.Format("Alt kV precision requested {0} granted {1} Fixed length {2}", lr.data[1], lr.data[2], lr.data[3]);
						case 988:
							return s + string.Format("mA precision requested {0} granted {1} Fixed length {2}", lr.data[1], lr.data[2], lr.data[3]);
						case 1088:
							return s + string.Format("Alt mA precision requested {0} granted {1} Fixed length {2}", lr.data[1], lr.data[2], lr.data[3]);
						case 992:
							return s + "System limits " + TablekV(lr.data[1]) + " " + TablemA(lr.data[2]);
						case 859:
							if (lr.data[1] != 0)
								s += string.Format("Cathode capacitance {0}pF ", lr.data[1]);
							if (lr.data[2] != 0)
								s += string.Format("Anode capacitance {0}pF", lr.data[2]);
							return s;
						case 858:
							return s + string.Format("Spots available {0} Warmup on {1}", SpotsString(lr.data[1]), SpotsString(lr.data[2]));
						case 1100:
							return s + string.Format("Read by BrisaVio V{0}.{1:d2}",lr.data[1],lr.data[2]);
						case 1101:
							return s + (ExtendedCalibration?"Extended":"Short")+" Calibration format";
						default:
							// Unlisted programs are decoded by the device type in the '&' record.
							// For MP1 types, programs 2xx to 7xx use the same field layouts
							// FillRecordFromString writes. A device type that matches no case
							// falls through, and the result is the number prefix alone.
							switch (DeviceType)
							{
								case ElladorDeviceType.DEVICE_MP1:
								case ElladorDeviceType.DEVICE_MP1_STARFIRE:
									switch (progno / 100)
									{
										case 2:
										case 3:
											// FocusString treats 1 as broad and every other value,
											// including 2 from an "F" reply, as fine.
											return s + kV(lr.data[1]) + " " + mA(lr.data[2]) + " " + Duration(lr.data[3]) + FocusString(lr.data[4]);
										case 4:
										case 5:
											return s + kV(lr.data[1]) + " " + mA(lr.data[2]) + FocusString(lr.data[3]);
										case 6:
											return s + kV(lr.data[1]) + " " + Duration(lr.data[2]) + FocusString(lr.data[3]);
										case 7:
											return s + kV(lr.data[1]) + FocusString(lr.data[2]);
										case 8:
										case 9:
											switch (progno)
											{
												case 852:
													return s + "Delay before logging E20 " + Deciseconds(lr.data[1]);
												case 854:
													return s + "Wait for generator seen " + Deciseconds(lr.data[1]);
												case 853:
													return s + "Wait for cooler flow " + Deciseconds(lr.data[1]);
												case 901:
													return s + "Prewarn time " + Deciseconds(lr.data[1]);
												case 902:
													return s + "Prewarn 2 time " + Deciseconds(lr.data[1]);
												case 903:
													return s + "Buzzer " + OnOff(lr.data[1]);
												case 940:
													return s + string.Format("Droop: kV {0}mv mA {1}mV", lr.data[1], lr.data[2]);
												case 974:
													return s + "Old behaviour in key position 3 " + OnOff(lr.data[1]);
												case 998:
													return s + string.Format("Card {0} panel {1} interface {2}", lr.data[1], lr.data[2], lr.data[3]);
												default:
													return s + string.Format("Unknown with parameters {0}, {1}, {2}", lr.data[1], lr.data[2], lr.data[3]);
											}
									}
									break;
								case ElladorDeviceType.DEVICE_GENBD:
								case ElladorDeviceType.DEVICE_GENBD_STARFIRE:
									switch (progno)
									{
										case 998:
											return s + string.Format("Card {0}", lr.data[1]);
										default:
											return s + string.Format("Unknown with parameters {0}, {1}, {2}", lr.data[1], lr.data[2], lr.data[3]);
									}
								case ElladorDeviceType.DEVICE_TP1:
									switch (progno)
									{
										default:
											return s + string.Format("Unknown with parameters {0}, {1}, {2}", lr.data[1], lr.data[2], lr.data[3]);
									}
							}
							break;
					}
					break;
				case 1:
					// Character records show the character itself as their prefix in place of a
					// number.
					char c = (char)MessageKey.Char(id);
					s = c.ToString();
					s += " ";
					switch (c)
					{
						case '&':
							return s + string.Format("Device {0} build {1} Logs {2}", lr.data[1], lr.data[2], lr.data[3]);
						case 'b':
							return s + string.Format("Baud rate {0} Max baud rate {1}", GetIU32(lr, 1), GetIU32(lr, 3));
						case 'F':
							return s + (lr.data[1] == 'F' ? "Fine" : "Broad") + " filament";
						case 'I':
							return s + "Current " + mA(lr.data[1]);
						case 'P':
							return s + string.Format("Program {0}", lr.data[1]);
						case 'T':
							return s + "Time " + Duration(lr.data[1]);
						case 'U':
							return s + "Run warmups at " + Percentage(lr.data[1]);
						case 'V':
							return s + "Voltage " + kV(lr.data[1]);
						case 'X':
							return s + "Settings " + kV(lr.data[1]) + " " + mA(lr.data[2]) + " " + Duration(lr.data[3]);
						default:
							switch (DeviceType)
							{
								case ElladorDeviceType.DEVICE_MP1:
								case ElladorDeviceType.DEVICE_MP1_STARFIRE:
									switch (c)
									{
										default:
											return s + string.Format("Unknown with parameters {0}, {1}, {2}", lr.data[1], lr.data[2], lr.data[3]);
									}
								case ElladorDeviceType.DEVICE_GENBD:
								case ElladorDeviceType.DEVICE_GENBD_STARFIRE:
									switch (c)
									{
										case 'D':
											return s + "Prewarn time " + Deciseconds(lr.data[1]);
										default:
											return s + string.Format("Unknown with parameters {0}, {1}, {2}", lr.data[1], lr.data[2], lr.data[3]);
									}
								case ElladorDeviceType.DEVICE_TP1:
									switch (c)
									{
										default:
											return s + string.Format("Unknown with parameters {0}, {1}, {2}", lr.data[1], lr.data[2], lr.data[3]);
									}
							}
							break;
					}
					break;
				case 2:
					ushort sid = MessageKey.StringID(id);
					s = StringRequests.GetString(sid);
					s += " ";
					// IDs of 100 and up are log summaries from AddLogEntry, and subtracting 100
					// gives the log index back. Words 1 to 4 are entries, count, field bits and
					// extra words.
					if (sid >= 100)
					{
						s += Owner.LogWithIndex((LogDefs.LogListIndex)(sid - 100)).ListTitle;
						s += string.Format(" {0} of {1} entries used: field bits {2}", lr.data[2], lr.data[1], lr.data[3]);
						if (lr.data[4] != 0)
							s += string.Format(" buffer length {0} words", lr.data[4]);
					}
					else
						switch (sid)
						{
							case 1:
								s += string.Format("Card ID {0}", Convert.ToChar(lr.data[1]));
								break;
							case 2:
								s += string.Format("Module {0}{1}", Convert.ToChar(lr.data[1]), Convert.ToChar(lr.data[2]));
								break;
							case 3:
								s += string.Format("Option {0}{1}", Convert.ToChar(lr.data[1]), Convert.ToChar(lr.data[2]));
								break;
						}
					break;
			}
			return s;
		}

		protected string FocusString(ushort focus)
		{
			switch (focus)
			{
				case 1:
					return " Broad";
				default:
					return " Fine";
			}
		}

		/// <summary>
		/// Used by program 941; indexes 0 to 2 have names and any other index shows "???".
		/// </summary>
		protected string DateFormatName(ushort index)
		{
			switch (index)
			{
				case 0:
					return "Std";
				case 1:
					return "ISO";
				case 2:
					return "USA";
				default:
					return "???";
			}
		}
		/// <summary>
		/// Used by program 973. Only the listed codes have text, and gaps such as 3 or 5 show
		/// "Unknown".
		/// </summary>
		protected string EndcodeString(ushort code)
		{
			switch (code)
			{
				case 0:
					return "No termination";
				case 1:
					return "Xrays off button";
				case 2:
					return "Xrays on edge";
				case 4:
					return "!O command";
				case 8:
					return "Error";
				case 9:
					return "Timer";
				case 10:
					return "Interlock broken";
				case 11:
					return "!L timeout";
				case 12:
					return "No Xray on signal seen";
				case 13:
					return "Hardware Xrays off";
				case 16:
					return "Faked key press";
				default:
					return "Unknown";
			}
		}
		protected const ushort SI_BOF = 0x0001;
		protected const ushort SI_OOF = 0x0002;
		protected const ushort SI_SOF = 0x0004;
		protected const ushort SI_XON = 0x0008;
		protected const ushort SI_EOF = 0x0008;
		protected const ushort SI_TOF = 0x0009;
		protected const ushort SI_IOF = 0x000a;
		protected const ushort SI_ROF = 0x000b;
		protected const ushort SI_NOX = 0x000c;
		protected const ushort SI_HOF = 0x000d;
		protected const ushort SI_FOF = 0x0010;
	}
}
