/*
 * Packs a two-bit parameter type and an index into one 16-bit message key and unpacks it again. A
 * small request-string table maps string IDs to fixed command texts and throws when an ID has no
 * entry.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace LogListCommon
{
	/// <summary>
	/// The four type codes fit in two bits, which is what MessageKey.PARAM_TYPE_MASK (3) extracts.
	/// </summary>
	class ElladorProgramList
	{
		public const ushort PARAM_TYPE_PROGRAM = 0;
		public const ushort PARAM_TYPE_CHAR = 1;
		public const ushort PARAM_TYPE_STRING = 2;
		public const ushort PARAM_TYPE_SEQUENCE = 3;
	}

	public class RequestStrings : Dictionary<ushort, string>
	{
		public const ushort STRING_ID_BOARD = 1;
		public const ushort STRING_ID_MODULE = 2;
		public const ushort STRING_ID_OPTION = 3;
		public const ushort STRING_FOR_LOG_0 = 100;

		/// <summary>
		/// Only the three ID strings are preloaded; STRING_FOR_LOG_0 has no entry here, so
		/// GetString(STRING_FOR_LOG_0) throws unless it is added later.
		/// </summary>
		public RequestStrings()
		{
			Add(STRING_ID_BOARD, "ID,B");
			Add(STRING_ID_MODULE, "ID,M");
			Add(STRING_ID_OPTION, "ID,O");
		}

		public string GetString(ushort key)
		{
			string strRetVal;
			if (!TryGetValue(key, out strRetVal))
			{
				throw new Exception(string.Format("No request string for code {0}", key));
			}
			return strRetVal;
		}
	}

	public class MessageKey
	{
		/// <summary>
		/// The index sits above the two type bits, so FromStringID(5) gives (5 &lt;&lt; 2) | 2 =
		/// 22, and Type(22) = 2, StringID(22) = 5.
		/// </summary>
		protected const ushort PARAM_INDEX_SHIFT = 2;
		protected const ushort PARAM_TYPE_MASK = 3;

		/// <summary>
		/// The ushort cast drops the top bits, so indexes above 16383 do not survive the round
		/// trip.
		/// </summary>
		public static ushort FromProgram(ushort p)
		{
			return (ushort)((p << PARAM_INDEX_SHIFT) | ElladorProgramList.PARAM_TYPE_PROGRAM);
			
		}
		public static ushort FromChar(char c)
		{
			return (ushort)((c << PARAM_INDEX_SHIFT) | ElladorProgramList.PARAM_TYPE_CHAR);
		}

		public static ushort FromStringID(ushort p)
		{
			return (ushort)((p << PARAM_INDEX_SHIFT) | ElladorProgramList.PARAM_TYPE_STRING);
		}

		public static ushort FromSequence(ushort p)
		{
			return (ushort)((p << PARAM_INDEX_SHIFT) | ElladorProgramList.PARAM_TYPE_SEQUENCE);
		}

		/// <summary>
		/// t is not masked, so a t above 3 spills into the index bits.
		/// </summary>
		public static ushort FromSpecifiedType(ushort t, ushort p)
		{
			return (ushort)((p << PARAM_INDEX_SHIFT) | t);
		}

		public static ushort Type(ushort key)
		{
			return (ushort)(key & PARAM_TYPE_MASK);
		}

		public static ushort Program(ushort key)
		{
			return (ushort)(key >> PARAM_INDEX_SHIFT);
		}

		public static char Char(ushort key)
		{
			return (char)(key >> PARAM_INDEX_SHIFT);
		}

		public static ushort StringID(ushort key)
		{
			return (ushort)(key >> PARAM_INDEX_SHIFT);
		}

		public static ushort SequenceID(ushort key)
		{
			return (ushort)(key >> PARAM_INDEX_SHIFT);
		}

	}
}
