/*
 * Defines the single-character identifiers that tag each log list, and the 16-bit codes and masks
 * that make up event words. In an event word, the high bits 0xF000 carry an action code such as
 * CHAR_WRITTEN, SIGNAL_IN or ASSERT_FAILURE. The low byte carries a character or a signal number,
 * and bit 0 of that byte is the SIGNAL_ON flag. The other masks and shifts pick out modes,
 * submodes, serial ports and assert codes.
 */
namespace LogDefs
{
    /// <summary>
    /// Each constant is a distinct single character, and case matters: 'V' and 'v', 'I' and 'i',
    /// 'U' and 'u', 'L' and 'l', 'S' and 's', 'X' and 'x' are separate identifiers.
    /// </summary>
    public class LogListId
    {
        public const char ELLADOR_LOG_ID_WARMUP = 'W';
        public const char ELLADOR_LOG_ID_ERROR = 'E';
        public const char ELLADOR_LOG_ID_EHIST = 'F';
        public const char ELLADOR_LOG_ID_ACTIVITY = 'A';
        public const char ELLADOR_LOG_ID_VOLTAGE = 'V';
        public const char ELLADOR_LOG_ID_CURRENT = 'I';
        public const char ELLADOR_LOG_ID_MAINS = 'M';
        public const char ELLADOR_LOG_ID_DOSE = 'D';
        public const char ELLADOR_LOG_ID_FILAMENT_CURRENT = 'H';
        public const char ELLADOR_LOG_ID_ANODE_VOLTAGE = 'v';
        public const char ELLADOR_LOG_ID_ANODE_CURRENT = 'i';
        public const char ELLADOR_LOG_ID_VOLTAGE_DEMAND = 'k';
        public const char ELLADOR_LOG_ID_CURRENT_DEMAND = 'm';
        public const char ELLADOR_LOG_ID_PARAMETERS = 'P';
        public const char ELLADOR_LOG_ID_POT_V = 'p';
        public const char ELLADOR_LOG_ID_POT_I = 'q';
        public const char ELLADOR_LOG_ID_POT_T = 'r';
        public const char ELLADOR_LOG_ID_TABLE_EDITS = 'c';
        public const char ELLADOR_LOG_ID_FILAMENT_VOLTAGE = 'h';
        public const char ELLADOR_LOG_ID_GRID_VOLTAGE = 'g';
        public const char ELLADOR_LOG_ID_FILAMENT_DEMAND = 'f';
        public const char ELLADOR_LOG_ID_VOLTAGE_HIGH_BOUND = 'U';
        public const char ELLADOR_LOG_ID_VOLTAGE_LOW_BOUND = 'L';
        public const char ELLADOR_LOG_ID_CURRENT_HIGH_BOUND = 'u';
        public const char ELLADOR_LOG_ID_CURRENT_LOW_BOUND = 'l';
        public const char ELLADOR_LOG_ID_CHARACTER_BUFFERS = 's';
        public const char ELLADOR_LOG_ID_EVENT_BUFFERS = 'S';
        public const char ELLADOR_LOG_ID_CPU_ADC_REF = 'a';
        public const char ELLADOR_LOG_ID_KV_DAC = 'X';
        public const char ELLADOR_LOG_ID_MA_DAC = 'x';
    }

    public class Ellador_IO_Control
    {
        /// <summary>
        /// Zero leaves every action bit clear, so a word whose top four bits are 0 matches
        /// TIME_CODE when masked with IO_ACTION_MASK.
        /// </summary>
        public const ushort TIME_CODE = 0;
        /// <summary>
        /// The action codes are built from three single bits, 0x8000, 0x4000 and 0x2000. Their
        /// combinations give CHAR_READ_ERROR = 0xC000, SIGNAL_IN = 0x6000 and SIGNAL_OUT = 0xA000.
        /// </summary>
        public const ushort CHAR_WRITTEN = 0x8000;
        public const ushort CHAR_READ = 0x4000;
        public const ushort CHAR_READ_ERROR = CHAR_WRITTEN | CHAR_READ;
        public const ushort KEY_PRESS = 0x2000;
        public const ushort SIGNAL_IN = CHAR_READ | KEY_PRESS;
        public const ushort SIGNAL_OUT = CHAR_WRITTEN | KEY_PRESS;
        /// <summary>
        /// All three bits set gives 0xE000.
        /// </summary>
        public const ushort ERROR = CHAR_WRITTEN | CHAR_READ | KEY_PRESS;
        public const ushort MODE = 0x1000;
        /// <summary>
        /// KEY_PRESS | MODE gives 0x3000; ASSERT_MASK (0xFFF) covers the remaining low twelve bits
        /// of such a word.
        /// </summary>
        public const ushort ASSERT_FAILURE = KEY_PRESS | MODE;

        /// <summary>
        /// Bit 0 is reserved for this flag, so every INPUT_ and OUTPUT_ number below is shifted
        /// left by one. The largest, 21 &lt;&lt; 1 = 42, still fits in the low byte that
        /// IO_CHAR_MASK selects.
        /// </summary>
        public const ushort SIGNAL_ON = 0x01;
        public const ushort INPUT_KEYSWITCH = 1 << 1;
        public const ushort INPUT_XRAY_OFF_SWITCH = 2 << 1;
        public const ushort INPUT_XRAY_ON_STATUS = 3 << 1;
        public const ushort INPUT_NOT_XRAY_ON_SWITCH = 4 << 1;
        public const ushort INPUT_NO_COOLER_FLOW = 5 << 1;
        public const ushort INPUT_INTERLOCK_1_NOT_OK = 6 << 1;
        public const ushort INPUT_INTERLOCK_2_NOT_OK = 7 << 1;
        public const ushort INPUT_COOLER_OVER_TEMPERATURE = 8 << 1;
        public const ushort INPUT_GENERATOR_NOT_PRESENT = 9 << 1;
        public const ushort INPUT_FILAMENT_IS_FINE = 10 << 1;
        public const ushort INPUT_HAS_ANODE_TANK = 11 << 1;
        public const ushort INPUT_HT_NOT_ON = 12 << 1;
        public const ushort INPUT_CONVERTER_OVER_VOLTAGE = 13 << 1;
        public const ushort INPUT_CONVERTER_OVER_CURRENT = 14 << 1;
        public const ushort INPUT_OVER_KV = 15 << 1;
        public const ushort INPUT_OVER_MA = 16 << 1;
        public const ushort INPUT_ANODE_OVER_MA = 17 << 1;
        public const ushort INPUT_FEEDBACK_NOT_OPEN_CIRCUIT = 18 << 1;
        public const ushort INPUT_HT_NOT_PRESENT = 19 << 1;
        public const ushort INPUT_HEATSINK_OVER_TEMPERATURE = 20 << 1;
        public const ushort INPUT_EVENT_TIMER_WRAP = 21 << 1;

        /// <summary>
        /// Output numbers reuse the same values as inputs (OUTPUT_NO_XRAYS_ON_LIGHT and
        /// INPUT_KEYSWITCH are both 2). Only the action bits, SIGNAL_IN or SIGNAL_OUT, tell the two
        /// sets apart.
        /// </summary>
        public const ushort OUTPUT_NO_XRAYS_ON_LIGHT = 1 << 1;
        public const ushort OUTPUT_NO_PREWARN_LIGHT = 2 << 1;
        public const ushort OUTPUT_BROAD_SPOT_REQUEST = 3 << 1;
        public const ushort OUTPUT_NO_XRAYS_ON_CONTROL = 4 << 1;
        public const ushort OUTPUT_NO_AUDIBLE_WARNING = 5 << 1;
        public const ushort OUTPUT_NOT_INTERLOCK = 6 << 1;
        public const ushort OUTPUT_NOT_PREWARN_STATUS = 7 << 1;
        public const ushort OUTPUT_NOT_XRAY_ON_STATUS_1 = 8 << 1;
        public const ushort OUTPUT_NOT_XRAY_ON_STATUS_2 = 9 << 1;
        public const ushort OUTPUT_NOT_WARMUP_STATUS = 10 << 1;
        public const ushort OUTPUT_ENABLE_KV = 11 << 1;
        public const ushort OUTPUT_ENABLE_MA = 12 << 1;
        public const ushort OUTPUT_KV_DEMAND_ON = 13 << 1;
        public const ushort OUTPUT_MA_DEMAND_ON = 14 << 1;
        public const ushort OUTPUT_CHECK_LOW_MA_ON = 15 << 1;
        public const ushort OUTPUT_NOT_DC_LINE_LATCH_CLEAR = 16 << 1;
        public const ushort OUTPUT_CATHODE_MA_LATCH_CLEAR = 17 << 1;
        public const ushort OUTPUT_ANODE_MA_LATCH_CLEAR = 18 << 1;

        public const int IO_ACTION_SHIFT = 8;
        public const int IO_CHAR_MASK = 255;
        /// <summary>
        /// 255 &amp; ~1 = 254 keeps the signal number and drops the on flag. For example, 0x6003
        /// masked with IO_ACTION_MASK gives 0x6000 (SIGNAL_IN), masked with this gives 2
        /// (INPUT_KEYSWITCH), and masked with SIGNAL_ON gives 1.
        /// </summary>
        public const int IO_SIGNAL_MASK = IO_CHAR_MASK & ~SIGNAL_ON;
        public const int ERROR_MASK = 255;
        /// <summary>
        /// 0x0800 is bit 11, which lies outside both IO_ACTION_MASK and the low byte that
        /// ERROR_MASK selects.
        /// </summary>
        public const int ERROR_OFF = 0x0800;

        public const int SERIAL_PORT_MASK = 15;
        /// <summary>
        /// Shifting right by 8 and then masking with 15 selects bits 8 to 11. For 0x1305, that
        /// gives 3.
        /// </summary>
        public const int MODE_SHIFT = 8;
        public const int MODE_MASK = 15;
        public const int SUBMODE_MASK = 255;
        public const int ASSERT_MASK = 0xFFF;
        /// <summary>
        /// IO_ACTION_MASK keeps only the top four action bits, while IO_CHAR_ACTION_MASK keeps the
        /// whole upper byte.
        /// </summary>
        public const int IO_ACTION_MASK = 0xF000;
        public const int IO_CHAR_ACTION_MASK = 0xFF00;

        /// <summary>
        /// 15 equals SERIAL_PORT_MASK, so this is the largest port number that mask can yield.
        /// </summary>
        public const int FRONT_PANEL_PORT = 15;
    }
}
