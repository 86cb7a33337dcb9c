/*
 * Holds one log list read from a device over a serial port or from a dump file, decodes its
 * records into text, and shares display settings between all lists through static fields.
 * LoadLogHeader or ReadFileLogHeader fill in the list geometry and call InitList to allocate
 * Records. Each record is then filled by a header step, followed, when ExtraWords is nonzero, by
 * chunks of at most ten extra words, with WordsToRead and CountRead tracking progress. Dump writes
 * the line format that ReadFile parses, and RecordString turns one record into a column-aligned
 * text line.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace LogListCommon
{
	public class LogListCommon : LogListInterfaces.LogListInterface
	{
		// Common properties
		public char Id {get; set;}
		public LogDefs.LogListIndex Index {get; set;}
		/// <summary>
		/// Count is the number of records in the list. CountRead is how many are complete, and is
		/// also the index of the record currently being filled.
		/// </summary>
		public ushort Count {get; set;}
		public ushort CountRead {get; set;}
		/// <summary>
		/// Capacity of the device's circular log; LoadRecordHeader wraps slot numbers by it.
		/// </summary>
		public ushort Entries {get; set;}
		/// <summary>
		/// Extra words per record after the header words; nonzero only when bit 0 of Fields is set.
		/// </summary>
		public ushort ExtraWords {get; set;}
		public uint Fields {get; set;}
		/// <summary>
		/// Extra words still missing for Records[CountRead]; zero means the next read or line is a
		/// record header.
		/// </summary>
		public ushort WordsToRead {get; set;}
		public bool HasBuffer { get { return ExtraWords > 0; } }
		public LogListInterfaces.LogRecord[] Records {get; protected set;}
		/// <summary>
		/// Records[0] is loaded from slot First + Count - 1 and the last record from slot First,
		/// wrapped by Entries.
		/// </summary>
		protected ushort First;
		/// <summary>
		/// Set by InitList to WordsPerHeader + ExtraWords, which is the length of every record's
		/// data array.
		/// </summary>
		protected ushort WordsPerEntry;
		public LogListInterfaces.LogData Owner { get; set; }
		public ushort WordsPerHeader { get; set; }
		LogListInterfaces.LogRecord[] LogListInterfaces.LogListInterface.Records
		{
			get
			{
				return Records; 
			}
		}

		//Drawing properties
		protected ushort ldata;
		public int WordsInBuffer { get { return WordsPerEntry - WordsPerHeader; } }

		// Display properties
		public string ListTitle { get; set; }
		public string UnitsName { get; set; }
		public LogListInterfaces.LogRecord ExtraTraceRecord{get; set;}
		public bool TimeLinked { get; set; }
		public ushort Hz { get; set; }
		public ushort UnitsPer10V { get; set; }
		public int CountsPer10V { get; set; }
		public int CountsAt0V { get; set; }

		protected int CurrentRecordIndex;

		public virtual int RecordIndex
		{
			get { return CurrentRecordIndex; }
			set { CurrentRecordIndex = value; }
		}
		/// <summary>
		/// Date is the first word of a record when present. Both this and DisplayTime return 0 when
		/// there is no date field or the index is outside Records.
		/// </summary>
		public ushort DisplayDate
		{
			get
			{
				if ((Fields & LogDefs.RecordFields.RF_DATE) == 0)
					return 0;
				else if (CurrentRecordIndex >= 0 && CurrentRecordIndex < Records.Length)
					return Records[CurrentRecordIndex].data[0];
				else
					return 0;
			}
		}
		public ushort DisplayTime
		{
			get
			{
				if ((Fields & LogDefs.RecordFields.RF_DATE) == 0)
					return 0;
				else if (CurrentRecordIndex >= 0 && CurrentRecordIndex < Records.Length)
					return Records[CurrentRecordIndex].data[1];
				else
					return 0;
			}
		}

		/// <summary>
		/// The static fields below are shared by every instance. Because each constructor runs
		/// InitLogMainDisplay, creating any list resets smoothing, display type and units for all
		/// lists.
		/// </summary>
		protected bool CanSmooth;
		protected static bool SmoothDisplay;
		protected static LogListInterfaces.DisplayAs TypeOfDisplay;
		protected static LogListInterfaces.DisplayUnitsType UnitsForDisplay;
		protected static LogListInterfaces.DisplayRangeType RangeTypeForDisplay;
		protected static int BaseOfDisplay;
		protected static int RangeOfDisplay;
		protected static int MaxRangeOfDisplay;
		protected static int PixelsPer10V;
		protected static int PixelBase;
		protected static LogListInterfaces.LogListInterface LogDisplayed;

		public LogListCommon(LogListInterfaces.LogData l)
		{
			Owner = l;
			RecordIndex = 0;
			InitLogMainDisplay();
		}

		/// <summary>
		/// The base class has no trace, so this throws unless a derived list overrides it.
		/// </summary>
		public virtual void DrawTrace(Graphics g, Pen pen, int recordIndex, int range, int floor)
		{
			throw new Exception("No trace to draw");
		}

		public virtual void SelectRecord(int index)
		{
			throw new Exception("No buffer to select");
		}

		private void InitLogMainDisplay()
		{
			UnitsName = "UNITS";
			SmoothDisplay = false;
			TypeOfDisplay = LogListInterfaces.DisplayAs.DISPLAY_AS_GRAPH;
			UnitsForDisplay = LogListInterfaces.DisplayUnitsType.DISPLAY_IN_UNITS;
			CanSmooth = true;
			TimeLinked = false;
		}

		/// <summary>
		/// Needs Fields, ExtraWords and Count to be set first. A Count of zero yields an empty
		/// Records array.
		/// </summary>
		public void InitList()
		{
			WordsPerHeader = GetWordsPerEntry(Fields);
			WordsPerEntry = (ushort)(WordsPerHeader + ExtraWords);
			Records = new LogListInterfaces.LogRecord[Count];
			for (uint n = 0; n < Count; n++)
			{
				Records[n] = new LogListInterfaces.LogRecord();
				Records[n].data = new ushort[WordsPerEntry];
			}
			WordsToRead = 0;
		}

		/// <summary>
		/// ss[0] is the line's tag, so header word i comes from ss[i + 1].
		/// </summary>
		protected virtual void ReadRecordHeader(string[] ss)
		{
			for (int i = 0; i < WordsPerHeader; i++)
				Records[CountRead].data[i] = Convert.ToUInt16(ss[i + 1]);
		}

		/// <summary>
		/// Counts the set bits of fields by clearing the lowest one each pass. It then adds one
		/// more for date and one more for hours, because each takes two words, and subtracts one
		/// for bit 0, which only flags extra words. For example, date, hours, two other fields and
		/// bit 0 give 5 + 2 - 1 = 6 words.
		/// </summary>
		protected virtual ushort GetWordsPerEntry(uint fields)
		{
			uint n = fields;
			ushort c = 0;
			if ((fields & LogDefs.RecordFields.RF_DATE) != 0) c += 1;
			if ((fields & LogDefs.RecordFields.RF_HOURS) != 0) c += 1;
			while (n != 0)
			{
				n = n & (n - 1);
				c += 1;
			}
			if ((fields & 1) != 0)
				c--;
			return c;
		}

		public virtual bool ReadQueryFromLine(ComPorts.ComPort serial, ushort n)
		{
			return false;
		}

		/// <summary>
		/// Sends ?&amp;&lt;Id&gt;CR. The reply fields are [1] Entries, [2] First, [3] Count, [4]
		/// Fields and, only when bit 0 of Fields is set, [5] ExtraWords. If the exchange fails,
		/// InitList still runs with the previous values.
		/// </summary>
		public virtual void LoadLogHeader(ComPorts.ComPort serial)
		{
			char[] cc1 = { '?', '&', Id, '\r' };
			string s = new string(cc1);
			if (serial.WriteAndRead(s, 1000))
			{
				char[] cc2 = { '\r' };
				string[] ss = serial.FullReply.TrimEnd(cc2).Split(',');
				Entries = Convert.ToUInt16(ss[1]);
				First = Convert.ToUInt16(ss[2]);
				Count = Convert.ToUInt16(ss[3]);
				Fields = Convert.ToUInt32(ss[4]);
				ExtraWords = (Fields & 1) == 0 ? (ushort)0 : Convert.ToUInt16(ss[5]);
			}
			InitList();
		}

		/// <summary>
		/// Maps 0-9 to 0-9, A-Z to 10-35, a-z to 36-61, '@' to 62 and '#' to 63. Any other
		/// character gives -1.
		/// </summary>
		protected int Base64(char c)
		{
			int n;
			if ('0' <= c && c <= '9') n = c - '0';
			else if ('A' <= c && c <= 'Z') n = c - 'A' + 10;
			else if ('a' <= c && c <= 'z') n = c - 'a' + 36;
			else switch(c)
				{
				case '@': n = 62; break;
				case '#': n = 63; break;
				default: n = -1; break;
				}
			return n;
		}

		/// <summary>
		/// Reads six bits per character, most significant first, so "1A" is 1*64 + 10 = 74. An
		/// empty string gives 0, and an invalid character gives -1, which becomes 65535 when
		/// callers cast it to ushort.
		/// </summary>
		protected int FromBase64(string s)
		{
			int a = 0;
			for (int i = 0; i < s.Length; i++)
			{
				int n = Base64(s[i]);
				if (n < 0)
					return -1;
				a = (a << 6) | n;
			}
			return a;
		}

		/// <summary>
		/// Computes the device slot for the record at CountRead, e.g. Entries 100, First 90, Count
		/// 20, CountRead 0 gives 109, which wraps to 9. It subtracts Entries only once, so it
		/// relies on First + Count - 1 being below 2 * Entries.
		/// </summary>
		public virtual void LoadRecordHeader(ComPorts.ComPort serial)
		{
			char[] cc1 = { '?', '&', Id};
			int i = First + Count - CountRead - 1; // -1 because CountRead hasn't been incremented, yet.
			if (i >= Entries)
				i -= Entries;
			string s = new string(cc1) + i.ToString() + "\r";
			if (serial.WriteAndRead(s, 1000))
			{
				char[] cc2 = { '\r' };
				string[] ss = serial.FullReply.TrimEnd(cc2).Split(',');
				for (int j = 0; j < WordsPerHeader; j++)
				{
					Records[CountRead].data[j] = (ushort)FromBase64(ss[j + 1]);
				}
				// With extra words pending, CountRead stays put so that LoadDataChunk fills the
				// same record.
				WordsToRead = ExtraWords;
				if (WordsToRead == 0) CountRead++;
			}
		}

		/// <summary>
		/// Asks for up to ten words starting at the offset already read; the reply values begin at
		/// ss[2]. The target index is WordsPerHeader plus the words already read. With ExtraWords
		/// 25, three calls fetch 10, 10 and 5 words, and the last one advances CountRead.
		/// </summary>
		public virtual void LoadDataChunk(ComPorts.ComPort serial)
		{
			char[] cc1 = { '?', '&', Id };
			ushort n = (WordsToRead <= 10 ? WordsToRead : (ushort)10);
			string s = string.Format("?&{0},{1}\r", ExtraWords - WordsToRead, n);
			if (serial.WriteAndRead(s, 1000))
			{
				char[] cc2 = { '\r' };
				string[] ss = serial.FullReply.TrimEnd(cc2).Split(',');
				for (ushort i = 0; i < n; i++)
				{
					Records[CountRead].data[i + WordsPerEntry - WordsToRead] = (ushort)FromBase64(ss[i + 2]);
				}
				WordsToRead -= n;
				if (WordsToRead == 0) CountRead++;
			}
		}

		public virtual bool ReadFile(PendingLineReader.LineReader reader, string s)
		{
			if (!ReadFileLogHeader(reader, s))
				return false;
			return ReadFileRecords(reader);

		}

		/// <summary>
		/// Returns false for a null line or one whose second character is not Id, meaning the line
		/// belongs to another list. It throws on a wrong field count or a bad checksum. The
		/// checksum is Entries + 2*First + 3*Count + 4*Fields + 5*ExtraWords, truncated to 16 bits;
		/// for example 100, 2, 10, 6, 0 gives 158.
		/// </summary>
		public virtual bool ReadFileLogHeader(PendingLineReader.LineReader reader, string s)
		{
			if (s == null) return false;
			string[] ss;
			ss = s.Split(',');
			if (ss[0][1] != Id)
			{
				return false;
			}
			if (ss.Length < 6 || ss.Length > 7)
			{
				throw new Exception("Bad Log specification line" + s);
			}
			Entries = Convert.ToUInt16(ss[1]);
			First = Convert.ToUInt16(ss[2]);
			Count = Convert.ToUInt16(ss[3]);
			Fields = Convert.ToUInt32(ss[4]);
			ExtraWords = (Fields & 1) == 0 ? (ushort)0 : Convert.ToUInt16(ss[5]);
			// The checksum follows ExtraWords when that field is present, otherwise it takes that
			// field's place.
			ushort check = (ushort)Convert.ToUInt32(ss[ExtraWords == 0 ? 5 : 6]);
			if ((ushort)(Entries + (2 * First) + (3 * Count) + (4 * Fields) + (5 * ExtraWords)) != check)
			{
				throw new Exception("Bad Log specification checksum");
			}
			InitList();
			CountRead = 0;
			return true;
		}

		/// <summary>
		/// Reads header lines (&amp;&lt;Id&gt;&lt;index&gt;,words) and extra-word lines
		/// (&amp;&lt;offset&gt;,&lt;n&gt;,words) until Count records are complete. The offset must
		/// equal the number of extra words already read, and n must match the number of values on
		/// the line. The final ReadLine consumes the SumCheck line that Dump writes.
		/// </summary>
		public virtual bool ReadFileRecords(PendingLineReader.LineReader reader)
		{
			string s;
			string[] ss;
			uint iExtraWordsRead;
			while (CountRead < Count)
			{
				s = reader.ReadLine();
				if (s[0] != '&')
				{
					throw new Exception("Bad Log data line: " + s);
				}
				// A nonzero WordsToRead means this line must be an extra-word line for
				// Records[CountRead].
				if (WordsToRead != 0)
				{
					ss = s.Split(',');
					if (Convert.ToUInt16(ss[0].Remove(0,1)) != ExtraWords - WordsToRead)
					{
						throw new Exception("Bad Log data line: " + s);						
					}
					iExtraWordsRead = Convert.ToUInt32(ss[1]);
					if(ss.Length != iExtraWordsRead + 2)
					{
						throw new Exception("Bad Log data line: " + s);
					}

					for (int i = 0; i < iExtraWordsRead; i++)
					{
						Records[CountRead].data[WordsPerEntry - WordsToRead + i] = Convert.ToUInt16(ss[i + 2]);
					}

					WordsToRead = (ushort)(WordsToRead - iExtraWordsRead);

					if (WordsToRead == 0) CountRead++;

				}
				else
				{
					if (s[1] != Id)
					{
						throw new Exception("Bad Log data line: " + s);
					}
					ss = s.Split(',');
					ReadRecordHeader(ss);
					WordsToRead = ExtraWords;
					if (WordsToRead == 0) CountRead++;
				}
			}
			s = reader.ReadLine();
			uint cs = Convert.ToUInt32(s);
			return true;
		}

		/// <summary>
		/// Weights increase by one for each value: every record adds its index and then each data
		/// word, and the sum wraps at 16 bits. One record [5, 7] gives 1*0 + 2*5 + 3*7 = 31.
		/// </summary>
		protected ushort SumCheck()
		{
			ushort n = 0;
			ushort m = 0;
			for (int i = 0; i < Count; i++) {
				n += (ushort)((++m) * i);
				for (int j = 0; j < WordsPerEntry; j++)
					n += (ushort)((++m) * Records[i].data[j]);
			}
			return n;
		}

		protected virtual void DumpRecordHeader(int i, string s, System.IO.StreamWriter file)
		{
			for (int j = 0; j < WordsPerHeader; j++)
			{
				s = s + ",";
				s = s + Records[i].data[j].ToString();
			}
			file.WriteLine(s);
		}

		/// <summary>
		/// Writes the header line with its checksum, then for each record a header line and its
		/// extra words in lines of at most ten, and finally SumCheck. This is the order and format
		/// ReadFileLogHeader and ReadFileRecords expect.
		/// </summary>
		public virtual void Dump(System.IO.StreamWriter file)
		{
			char[] t = { '&', Id };
			string ss = new string(t);
			string s = ss + "," + Entries.ToString() + "," + First.ToString() + "," + Count.ToString() + "," + Fields.ToString() + ",";
			if (ExtraWords != 0)
				s += ExtraWords.ToString() + ",";
			// Computed as an int and written in full; the reader compares only the low 16 bits.
			int check = Entries + 2 * First + 3 * Count + 4 * (int)Fields + 5 * ExtraWords;
			s += check.ToString();
			file.WriteLine(s);
			int i = 0;
			while (i < Count)
			{
				s = ss + i.ToString();
				DumpRecordHeader(i, s, file);
				int n = 0;
				ushort k = ExtraWords;
				while (k != 0)
				{
					int p = k > 10 ? 10 : k;
					s = "&" + n.ToString() + "," + p.ToString();
					for (int j = 0; j < p; j++)
					{
						s += ",";
						s += Records[i].data[WordsPerHeader + n++].ToString();
					}
					file.WriteLine(s);
					k = (ushort)(k - p);
				}
				++i;
			}
			file.WriteLine(SumCheck().ToString());
		}

		public virtual void RestoreAll(ComPorts.ComPort serial)
		{
			// Sends !&<Id><Entries>,<Fields>, adding ,<ExtraWords> only when it is nonzero.
			string s = string.Format("!&{0}{1},{2}", Id, Entries, Fields);
			if (ExtraWords != 0)
				s += string.Format(",{0}", ExtraWords);
			s += "\r";
			serial.WriteAndRead(s, 1000);
		}

		/// <summary>
		/// Returns -1 when the bit is not in Fields. Bits 2 and 4 count as two words each, and bit
		/// 0 counts as none. For Fields 2|4|8|16 and bitmask 16, offset starts at 2 and the loop
		/// adds 1 for each of bits 1, 2 and 3, giving 5.
		/// </summary>
		public int GetRecordOffset(int bitmask)
		{
			uint fields = Fields & ~1u;	// the extra words bit has no word in the record

			if ((Fields & bitmask) == 0)
				return -1;

			switch (bitmask)
			{
				case 1:
					return 0;
				case 2:
					// bitmask is 2 here, so this always yields 0.
					return ((bitmask & 1) != 0) ? 1 : 0;
				case 4:
					return ((bitmask & 1) != 0 ? 1 : 0) 
						+ ((fields & 2) != 0 ? 2 : 0);
			}
			int offset = 0;
			if ((fields & 2) != 0) offset++;
			if ((fields & 4) != 0) offset++;

			while ((bitmask & 1) == 0)
			{
				if ((fields & 1) != 0)
					offset++;
				bitmask >>= 1;
				fields >>= 1;
			}
			return offset;
		}

		/// <summary>
		/// Returns the 1-based position of the lowest set bit, e.g. 8 gives 4; IDToMask(4) gives 8
		/// back. Zero, or only bit 31 set, returns -2.
		/// </summary>
		public static int BitmaskTOID(int mask)
		{
			for (int i = 1; i < 32; i++)
			{
				if ((mask & 0x00000001) != 0)
				{
					return i;
				}
				mask >>= 1;
			}
			return -2;
		}

		public static int IDToMask(int i)
		{
			return 1 << (i - 1);
		}

		public virtual bool Smoothing
		{
			set { SmoothDisplay = value; }
		}
		public virtual LogListInterfaces.DisplayAs DisplayType
		{
			get { return TypeOfDisplay; }
			set { TypeOfDisplay = value; }
		}
		public virtual LogListInterfaces.DisplayUnitsType DisplayUnits
		{
			set { UnitsForDisplay = value; }
		}
		public virtual LogListInterfaces.DisplayRangeType RangeType
		{
			get { return RangeTypeForDisplay; }
			set { RangeTypeForDisplay = value; }
		}
		public int DisplayBase
		{
			get { return BaseOfDisplay; }
			set { BaseOfDisplay = value; }
		}
		public int DisplayRange
		{
			get { return RangeOfDisplay; }
			set { RangeOfDisplay = value; }
		}
		public int DisplayRangeLimit
		{
			get { return MaxRangeOfDisplay; }
		}

		protected bool IsDisplayed
		{
			get { return this == MainNamespace.MainForm.DisplayedLog; }
		}

		public override String ToString()
		{
			return ListTitle;
		}

		public virtual void DrawLogGraph(Graphics g, Rectangle r)
		{

		}

		/// <summary>
		/// Publishes the current record's date and time words; HasBufferAtTime matches against the
		/// same data[0] and data[1].
		/// </summary>
		public void LinkByTime()
		{
			if (TimeLinked)
			{
				MainNamespace.MainForm.TargetDate=Records[RecordIndex].data[0];
				MainNamespace.MainForm.TargetTime=Records[RecordIndex].data[1];
			}
		}
		/// <summary>
		/// Column titles appear in the same field order that RecordString prints.
		/// </summary>
		public virtual string RecordHeaderString()
		{
			string s = "";
			if ((Fields & LogDefs.RecordFields.RF_DATE) != 0)
				s += "      Date     Time ";
			if ((Fields & LogDefs.RecordFields.RF_HOURS) != 0)
				s += " Xray hours ";
			if ((Fields & LogDefs.RecordFields.RF_TABLE) != 0)
				s += "  Table ";
			if ((Fields & LogDefs.RecordFields.RF_KVMA) != 0)
				s += "F M      kV ";
			if ((Fields & LogDefs.RecordFields.RF_MA) != 0)
				s += "      mA ";
			if ((Fields & LogDefs.RecordFields.RF_ERROR) != 0)
				s += "No.   # Description ";
			return s;
		}

		/// <summary>
		/// The word flagged by bit 128 sits after the standard fields; date and hours count as two
		/// words each when locating it. Bit 0 of that word becomes bit 14 of the table value.
		/// </summary>
		public virtual string RecordString(LogListInterfaces.LogRecord lr)
		{
			string s = "";
			ushort afpref = 0;
			if ((Fields & 128) != 0)
			{
				ushort offset = 0;
				if ((Fields & LogDefs.RecordFields.RF_DATE) != 0) offset += 2;
				if ((Fields & LogDefs.RecordFields.RF_HOURS) != 0) offset += 2;
				if ((Fields & LogDefs.RecordFields.RF_TABLE) != 0) offset++;
				if ((Fields & LogDefs.RecordFields.RF_KVMA) != 0) offset++;
				if ((Fields & LogDefs.RecordFields.RF_MA) != 0) offset++;
				if ((Fields & LogDefs.RecordFields.RF_ERROR) != 0) offset++;
				afpref = lr.data[offset];
			}
			ldata = 0;
			if ((Fields & LogDefs.RecordFields.RF_DATE) != 0)
			{
				// Date word layout: day in bits 0-4, month in bits 5-8, years after 2000 in bits
				// 9-15. The time word holds hours in bits 11-15, minutes in bits 5-10 and seconds
				// halved in bits 0-4.
				s += (string.Format("{0,2:#0}", lr.data[ldata] & 0x1F));
				s += "/";
				s += (((lr.data[ldata] >> 5) & 15).ToString("00"));
				s += "/20";
				s += ((lr.data[ldata++] >> 9).ToString("00"));
				s += " ";
				s += Time((ushort)((lr.data[ldata] >> 11) & 0x1F), (ushort)((lr.data[ldata] >> 5) & 0x3F), (ushort)((lr.data[ldata++] & 0x1F) * 2));
				s += " ";
			}
			if ((Fields & LogDefs.RecordFields.RF_HOURS) != 0)
			{
				// The first word is whole hours. The second counts tenths of a second within the
				// hour, so 12345 prints as 20:34.
				s += (string.Format("{0,5:####0}:", lr.data[ldata++]));
				s += ((lr.data[ldata] / 600).ToString("00"));
				s += ":";
				s += (((lr.data[ldata++] % 600) / 10).ToString("00"));
				s += " ";
			}
			if ((Fields & LogDefs.RecordFields.RF_TABLE) != 0)
			{
				// The table word is shifted right by 2 and printed as its high byte and its low
				// byte. Bit 1 chooses B/U and bit 0 chooses F/B.
				ushort tmp = (ushort)((lr.data[ldata] >> 2) + ((afpref & 0x1) << 14));
				s += string.Format("{0,3:##0}", tmp >> 8);
				s += (tmp & 0xFF).ToString("000");
				s += (lr.data[ldata] & 0x2) != 0 ? "B " : "U ";
				s += (lr.data[ldata++] & 1) != 0 ? "F " : "B ";
			}
			if ((Fields & LogDefs.RecordFields.RF_KVMA) != 0)
			{
				// The low three bits print as a single digit, and the rest is kV in tenths: 1203
				// prints "3  15.0kV".
				ushort tmp = lr.data[ldata++];
				ushort kv = (ushort)(tmp >> 3);
				tmp &= 0x07;
				s += tmp.ToString("0");
				s += string.Format(" {0,3:##0}", kv / 10);
				s += ".";
				s += (kv % 10).ToString("0");
				s += "kV ";
			}
			if ((Fields & LogDefs.RecordFields.RF_MA) != 0)
			{
				// Hundredths of a mA: 1234 prints " 12.34mA".
				ushort i = lr.data[ldata++];
				s += string.Format("{0,3:##0}", i / 100);
				s += ".";
				s += (i % 100).ToString("00");
				s += "mA ";
			}
			if ((Fields & LogDefs.RecordFields.RF_ERROR) != 0)
			{
				ushort n = lr.data[ldata++];
				// The low byte is the error number and is also used to look up the description;
				// the high byte is printed after it.
				s += string.Format("{0,3:##0} {1,3:##0} ", n & 0xFF, n >> 8);
				s += GetErrorString((ushort)(n & 0xFF));
				s += " ";
			}
			// Skips the bit 128 word so that ldata ends past every standard field.
			if ((Fields & 128) != 0)
				ldata++;
			return s;
		}

		/// <summary>
		/// Counts like GetWordsPerEntry, but only bits 1 to 7 of Fields are considered.
		/// </summary>
		public ushort StartOfCustomData(LogListInterfaces.LogRecord lr)
		{
			uint fields = Fields & 254;
			ushort n = 0;
			if ((Fields & LogDefs.RecordFields.RF_DATE) != 0) n += 1;
			if ((Fields & LogDefs.RecordFields.RF_HOURS) != 0) n += 1;
			while (fields != 0)
			{
				fields = fields & (fields - 1);
				n += 1;
			}
			return n;
		}

		/// <summary>
		/// Searches only the records read so far, and the first match wins. The match sets
		/// RecordIndex through the virtual setter, and the result is HasBuffer, which is the same
		/// for every record.
		/// </summary>
		public bool HasBufferAtTime(ushort date, ushort time)
		{
			if (TimeLinked)
			{
				for (ushort i = 0; i < CountRead; i++)
				{
					if (Records[i].data[0] == date && Records[i].data[1] == time)
					{
						RecordIndex = i;
						return HasBuffer;
					}
				}
			}
			return false;
		}

		protected string GetErrorString(ushort eno)
		{
			return Owner.ErrorInfo.GetErrorString(eno, Owner.DeviceType);
		}

		protected string SIDate(ushort year, ushort month, ushort day)
		{
			return year.ToString("0000") + "/" + month.ToString("00") + "/" + day.ToString("00");
		}

		protected string Time(ushort hrs, ushort min, ushort sec)
		{
			return String.Format("{0,2:00}:{1,2:00}:{2,2:00}", hrs, min, sec);
		}

		/// <summary>
		/// The last decimal digit is the number of decimal places: 12343 gives "1.234". Values of 5
		/// to 9 print the integer.
		/// </summary>
		protected string VDp(uint x)
		{
			uint p = (ushort)(x % 10);
			uint v = x / 10;
			switch (p)			
			{
				case 0: return v.ToString();
				case 1: return string.Format("{0}.{1,1:0}", v / 10, v % 10);
				case 2: return string.Format("{0}.{1,2:00}", v / 100, v % 100);
				case 3: return string.Format("{0}.{1,3:000}", v / 1000, v % 1000);
				case 4: return string.Format("{0}.{1,4:0000}", v / 10000, v % 10000);
				default: return v.ToString();
			}
		}

		/// <summary>
		/// 1500 gives "1.500V".
		/// </summary>
		protected string mV(ushort x)
		{
			return string.Format("{0}.{1,3:000}V", x / 1000, x % 1000);
		}

		protected string Percentage(ushort x)
		{
			return string.Format("{0,3}%", x);
		}

		protected string kV(ushort x)
		{
			return string.Format("{0}.{1}kV", x / 10, x % 10);
		}

		protected string mA(ushort x)
		{
			return string.Format("{0}.{1,2:00}mA", x / 100, x % 100);
		}

		protected string TablekV(ushort x)
		{
			return string.Format("{0}kV", x / 10);
		}

		protected string TablemA(ushort x)
		{
			// Drops the hundredths digit: 1234 gives "12.3mA".
			return string.Format("{0}.{1,1:0}mA", x / 100, (x / 10) % 10);
		}

		/// <summary>
		/// Input is in tenths of a second: 40000 gives "1:06:40.0", 700 gives "01:10.0" and 55
		/// gives "5.5s".
		/// </summary>
		protected string Duration(ushort x)			
		{
			if (x >= 36000)
			{
				ushort h = (ushort)(x / 36000);
				x -= (ushort)(h * 36000);
				ushort m = (ushort)(x / 600);
				x -= (ushort)(m * 600);
				return (h + ":" + string.Format("{0,2:00}:{1,2:00}.{2}", m, x / 10, x % 10));
			}
			else if (x >= 600)
			{
				ushort m = (ushort)(x / 600);
				x -= (ushort)(m * 600);
				return(string.Format("{0,2:00}:{1,2:00}.{2}", m, x / 10, x % 10));
			}
			else return (string.Format("{0}.{1}s", x / 10, x % 10));
			

		}
		protected string Deciseconds(ushort x)
		{
			return string.Format("{0}.{1}s", x / 10, x % 10);
		}

		protected string OnOff(ushort on)
		{
			return on != 0 ? "On" : "Off";
		}

	}
}
