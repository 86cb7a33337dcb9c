/*
 * Turns raw activity log records into readable text lines, and defines three more log lists that
 * only set a title. ActList.RecordString takes the header text from the base class and reads an
 * activity code from lr.data at the ldata member. It then picks a wording by code and, for some
 * codes, by Owner.DeviceType. TableIdShort, TableId, CalIDName and LogName format parts of that
 * text, and TableId also varies its suffix by device type. After the base call, ldata acts as a
 * read cursor: some branches advance it with ++ and others index past it without moving it.
 */
using LogListInterfaces;
using System;

namespace LogListCommon
{
    /// <summary>
    /// Activity log list, tagged 'A'. Each record holds an activity code word followed by argument
    /// words whose layout depends on the code.
    /// </summary>
    public class ActList : LogListCommon
    {
        /// <summary>
        /// Passes the raw log data to the base constructor, then sets the tag and title for this
        /// list.
        /// </summary>
        public ActList(LogData l)
        : base(l)
        {
            // Id is the one-character tag for the list kind. TableChangeList uses 'c', while
            // UnknownLogList and NotALogList do not set it.
            Id = 'A';
            InitActListDisplay();
        }

        private void InitActListDisplay()
        {
            ListTitle = "Activity Log";                             // Title of this log list
        }

        /// <summary>
        /// Appends the Activity column name to the header text the base class builds.
        /// </summary>
        public override string RecordHeaderString()
        {
            string s = base.RecordHeaderString();
            s += "Activity";
            return s;
        }

        /// <summary>
        /// Fallback text for codes that no branch decodes; for example, id 42 gives "Unknown Action
        /// 42". RecordString returns this in place of the base record text, not after it.
        /// </summary>
        protected string UnknownAction(Int32 id)
        {
            string s = "Unknown Action ";
            s += String.Format("{0}", id);
            return s;
        }

        // These 2-3 character strings are used to identify calibration values entered manually, or used during the
        // calibration process, but they are not the only way to specify which value is being calibrated...
        protected string CalIDName(LogDefs.ActivityCodes id)
        {
            // Each listed code maps to a three-character tag. Any other code, including ones
            // RecordString words by name elsewhere, gives "BAD".
            switch (id)
            {
                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_CALIBRATE_CURRENT_LOW:
                    return "ILO";

                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_CALIBRATE_CURRENT_HIGH:
                    return "IHI";

                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_CALIBRATE_VOLTAGE_LOW:
                    return "VLO";

                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_CALIBRATE_VOLTAGE_HIGH:
                    return "VHI";

                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_CURRENT_DROOP:
                    return "IDR";

                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_VOLTAGE_DROOP:
                    return "VDR";

                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_CALIBRATE_POSITIVE_LOW:
                    return "+LO";

                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_CALIBRATE_POSITIVE_HIGH:
                    return "+HI";

                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_CALIBRATE_NEGATIVE_LOW:
                    return "-LO";

                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_CALIBRATE_NEGATIVE_HIGH:
                    return "-HI";

                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_TABLE_SELECT:
                    return "TBL";

                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_WARMUP_POWER_PERCENTAGE:
                    return "WPC";

                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_SOFT_KV_LIMIT:
                    return "SKV";

                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_CLEAR_ALL_LOGS:
                    return "CLG";

                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_REPAIR_LOG:
                    return "RLG";

                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_RESET_BREAKDOWN_COUNT:
                    return "KVC";

                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_CONFIGURATION:
                    return "CFG";

                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_MAINS_CALIBRATION:
                    return "MCA";

                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_SERIAL_NUMBER:
                    return "SNO";

                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_REALTIME_CLOCK:
                    return "RTC";

                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_REVERSION_MODE:
                    return "RVT";

                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_CALIBRATE_DACV_LOW:
                    return "ALO";

                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_CALIBRATE_DACV_HIGH:
                    return "AHI";

                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_CALIBRATE_DACI_LOW:
                    return "BLO";

                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_CALIBRATE_DACI_HIGH:
                    return "BHI";


                default:
                    return "BAD";
            }
        }

        /// <summary>
        /// Names the log that a REPAIR_LOG record refers to. RecordString casts the raw argument
        /// word to LogListIndex, so a value with no case here yields "BAD".
        /// </summary>
        protected string LogName(LogDefs.LogListIndex id)
        {
            switch (id)
            {
                case LogDefs.LogListIndex.ELLADOR_LOG_NUMBER_WARMUP:
                    return "Warmup Log";

                case LogDefs.LogListIndex.ELLADOR_LOG_NUMBER_ERROR:
                    return "Error Log";

                case LogDefs.LogListIndex.ELLADOR_LOG_NUMBER_EHIST:
                    return "Error Histogram";

                case LogDefs.LogListIndex.ELLADOR_LOG_NUMBER_ACTIVITY:
                    return "Activity Log";

                case LogDefs.LogListIndex.ELLADOR_LOG_NUMBER_VOLTAGE:
                    return "kV Buffers";

                case LogDefs.LogListIndex.ELLADOR_LOG_NUMBER_CURRENT:
                    return "mA Buffers";

                case LogDefs.LogListIndex.ELLADOR_LOG_NUMBER_MAINS:
                    return "Mains Buffers";

                case LogDefs.LogListIndex.ELLADOR_LOG_NUMBER_DOSE:
                    return "Dose Calculation Log";


                default:
                    return "BAD";
            }
        }

        // In previous software versions, converts 7+6=13 bit kV/HT to 3 digits plus 3 digits for HT internal numbering
        protected string TableIdShort(UInt16 x)
        {
            // Example: x = 0x1234 gives kv_id = 0x048D. The high byte 4 prints as "  4" and the
            // low byte 0x8D as "141", giving "  4141". The shift drops the two low bits, so kv_id
            // has at most 14 bits and its high byte is at most 63.
            UInt16 kv_id = (UInt16)(x >> 2);     // mask off potrange and breakdowncode

            string s = string.Format("{0,3:##0}", ((kv_id >> 8) & 0xFF));
            s += string.Format("{0,3:000}", kv_id & 0xFF);

            return s;
        }

        // In 3.0 software, converts KV and HT internal numbering to 3 digits KV and 1 (UNDERS) or 3 digits HT
        // Clear out the over/under flags first
        protected string TableId(UInt16 vlo, UInt16 vhi)
        {
            // The first number takes kv_id bits 8 to 13 plus vhi bits 0 to 3 moved up to bit 6.
            // The second takes kv_id's low byte plus vhi bits 4 to 6 moved to bits 7 to 9.
            // Example: vlo = 0x0405 and vhi = 0x0011 give kv_id = 257, a first number of 1 + 64 =
            // 65 and a second of 1 + 128 = 129, so the digits read " 65129".
            UInt16 kv_id = (UInt16)(vlo >> 2);      // clear potrange and over/under

            string s = string.Format("{0,3:##0}", (kv_id >> 8) + ((vhi & 0xF) << 6));
            s += string.Format("{0,3:000}", (kv_id & 0xFF) + ((vhi << 3) & 0x380));

            // The two low bits of vlo, which the shift above discarded, choose the suffix. With
            // vlo = 0x0405 they are 1, giving "B" on MP1 devices and "U F" on all others.
            switch (Owner.DeviceType)
            {
                // These know about OVERS/UNDERS flag
                case MeltaNor.ElladorDeviceType.DEVICE_MP1:
                case MeltaNor.ElladorDeviceType.DEVICE_MP1_STARFIRE:
                    // MP1 form: bit 0 picks U or B, and bit 1 adds S, so 3 gives "BS".
                    switch (vlo & 0x03)
                    {
                        case 0: s += "U"; break;
                        case 1: s += "B"; break;
                        case 2: s += "US"; break;
                        case 3: s += "BS"; break;
                    }
                    return s;

                // All other instances use this form of the suffix string
                default:
                    // Two letters separated by a space: bit 1 picks U or B for the first, and bit
                    // 0 picks B or F for the second, so 2 gives "B B".
                    switch (vlo & 0x03)
                    {
                        case 0: s += "U B"; break;
                        case 1: s += "U F"; break;
                        case 2: s += "B B"; break;
                        case 3: s += "B F"; break;
                    }
                    return s;
            }
        }

        // Contents are different for different device types
        public override string RecordString(LogRecord lr)
        {
            // The base text comes first, and the branches below append to it. The only exception
            // is the unknown-code path, which returns UnknownAction alone.
            string s = base.RecordString(lr);
            // The first data word after the header is the activity code. The post-increment leaves
            // ldata on the first argument word, which the branches read as lr.data[ldata],
            // lr.data[ldata + 1] and so on.
            LogDefs.ActivityCodes id = (LogDefs.ActivityCodes)lr.data[ldata++];

            switch (id)
            {
                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_SOFTWARE_REVISION:   // With point, without build
                    UInt16 rev = ((UInt16)lr.data[ldata++]);
                    s += "New software revision ";
                    // Revisions below 100 print with one decimal place and larger ones with two,
                    // e.g. 23 gives "2.3" and 312 gives "3.12".
                    if (rev < 100)
                    {
                        s += String.Format("{0,1:0}.{1,1:0}", rev / 10, rev % 10);
                    }
                    else
                    {
                        s += String.Format("{0,1:0}.{1,2:00}", rev / 100, rev % 100);
                    }
                    return s;

                // The build number is the single word after the code, printed as a raw number.
                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_BUILD:               // Just the build
                    return s + String.Format("New software build {0}", lr.data[ldata]);

                // Old single-word table form. TableIdShort strips the two low bits before
                // formatting.
                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_TABLE_SELECT:
                    return s + "Select table " +
                        TableIdShort(lr.data[ldata]);

                // C# evaluates operands left to right, so the first ldata++ feeds TableIdShort and
                // the second feeds Percentage. Swapping the two expressions would swap the words
                // each one reads.
                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_WARMUP_POWER_PERCENTAGE_OLD:
                    return s + "Run warmups for table " +
                        TableIdShort(lr.data[ldata++]) + " at " +
                        Percentage(lr.data[ldata++]);

                // The newer layout leaves ldata in place and indexes instead. Word 0 is the low
                // table word, word 1 the percentage, and word 2 the high word that TableId merges
                // into the table number.
                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_WARMUP_POWER_PERCENTAGE:
                    return s + "Run warmups for table " +
                        TableId(lr.data[ldata], lr.data[ldata + 2]) +
                        " at " + Percentage(lr.data[ldata + 1]);

                // Old two-word form: table word, then kV value, both read by index without
                // advancing ldata.
                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_SOFT_KV_LIMIT_OLD:
                    return s + "Set soft kV limit for table " +
                        TableIdShort(lr.data[ldata]) +
                        " to " + kV(lr.data[ldata + 1]);

                // Same layout as the newer warmup record: low table word, kV value, then high
                // table word at ldata + 2.
                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_SOFT_KV_LIMIT:
                    return s + "Set soft kV limit for table " +
                        TableId(lr.data[ldata], lr.data[ldata + 2]) +
                        " to " + kV(lr.data[ldata + 1]);

                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_VOLTAGE_DROOP:
                    return s + "Set kV droop voltage to " +
                        mV(lr.data[ldata]);

                // Unlike the kV droop, this value goes out as raw digits with an mV suffix instead
                // of through mV().
                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_CURRENT_DROOP:
                    return s + "Set mA droop voltage to " +
                        $"{lr.data[ldata]}mV";

                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_MEDICAL_STARTUP:
                    return s + "Turn Medical startup " +
                        OnOff(lr.data[ldata]);

                // Argument values 0 to 4 have names. Any other value prints as a number, so the
                // text after "to " always has something in it.
                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_WARMUP_TYPE_OVERRIDE:
                    s += "Set warmup type override mode to ";
                    switch (lr.data[ldata])
                    {
                        case 0:
                            s += "No override";
                            break;
                        case 1:
                            s += "Linear";
                            break;
                        case 2:
                            s += "Exponential";
                            break;
                        case 3:
                            s += "Linear + Ceramic";
                            break;
                        case 4:
                            s += "Exponential + Ceramic";
                            break;
                        default:
                            s += $"Unknown value {lr.data[ldata]}";
                            break;
                    }
                    return s;

                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_REVERSION_MODE:
                    return s + "Set reversion mode to " + String.Format($"{lr.data[ldata]}");

                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_SERIAL_NUMBER:
                    return s + "Set serial number to " + String.Format($"{lr.data[ldata]}");

                // Here the high table word sits directly after the low one at ldata + 1, not at
                // ldata + 2 as in the warmup and soft kV records. The two breakdown-clear records
                // below use the same layout.
                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_RESET_BREAKDOWN_COUNT:
                    return s + "User clear kV lockout for table " +
                        TableId(lr.data[ldata], lr.data[ldata + 1]);

                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_CLEAR_ALL_LOGS:
                    return s + "Clear all logs";

                // The argument word is a LogListIndex, which LogName turns into a log title.
                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_REPAIR_LOG:
                    return s + "Repair " +
                        LogName((LogDefs.LogListIndex)lr.data[ldata]);

                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_REALTIME_CLOCK:
                    s += "Change realtime clock from ";
                    return s;

                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_DDS:
                    return s + $"Set dual door switch enable to {lr.data[ldata]}";

                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_UNDERS_FLAG:
                    return s + $"Set allow under kV and mA flag to {lr.data[ldata]}";

                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_AUTOMATIC_BREAKDOWN_COUNT_RESET:
                    return s + $"Automatic clear of kV breakdown error {TableId(lr.data[ldata], lr.data[ldata + 1])}";

                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_BY_VOLTAGE_BREAKDOWN_COUNT_RESET:
                    return s + $"Higher voltage clear of kV breakdown error {TableId(lr.data[ldata], lr.data[ldata + 1])}";

                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_KEY_POSITION_3:
                    return s + $"Set pot action in key position 3 to {lr.data[ldata]}";

                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_SERIAL_PROTOCOL:
                    return s + $"Set SIS flag to {lr.data[ldata]}";

                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_RESTART_PARAMETERS:
                    return s + $"Set auto restart to {lr.data[ldata]} retries expiry {lr.data[ldata + 1]} minutes";

                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_DEFAULT_SERIAL_INTERLOCK_TIME:
                    // The value is in tenths of a second, so 25 prints as "2.5s". The two
                    // slew-time records below use the same split.
                    return s + $"Set software interlock timeout to {(lr.data[ldata] / 10)}.{(lr.data[ldata] % 10)}s";

                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_TUBE_TYPE:
                    return s + $"Set Xray tube to {lr.data[ldata]}";

                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_GENERATOR_TYPE:
                    return s + $"Set generator to {lr.data[ldata]}";

                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_KVB:
                    return s + "Set kV breakdown auto clear to " + OnOff(lr.data[ldata]);

                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_MAINTENANCE_DATE:
                    return s + "Set maintenance date to ";

                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_FLASHING_XRAYS_ON:
                    return s + "Set flash Xrays on light to " + OnOff(lr.data[ldata]);

                // On MP1 devices, goto default sends the record to the default branch, which
                // decodes the configuration word into letters. Other devices print the raw number
                // here.
                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_CONFIGURATION:
                    if (Owner.DeviceType == MeltaNor.ElladorDeviceType.DEVICE_MP1 || Owner.DeviceType == MeltaNor.ElladorDeviceType.DEVICE_MP1_STARFIRE)
                        goto default;   // decoded below
                    return s + $"Change configuration to {lr.data[ldata]}";

                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_MIN_KV_SLEW_TIME:
                    return s + $"Set minimum kV slew time to {(lr.data[ldata] / 10)}.{(lr.data[ldata] % 10)}s";

                // Four words: low table word, kV precision, mA precision, then the high table word
                // at ldata + 3.
                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_PRECISION:
                    return s + "Set precision for table " +
                        TableId(lr.data[ldata], lr.data[ldata + 3]) +
                        " kV " + lr.data[ldata + 1].ToString("0") +
                        " mA " + lr.data[ldata + 2].ToString("0");

                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_MIN_MA_SLEW_TIME:
                    return s + $"Set minimum mA slew time to {(lr.data[ldata] / 10)}.{(lr.data[ldata] % 10)}s";

                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_SET_CONDITIONING:
                    return s + "Turn Conditioning " + OnOff(lr.data[ldata]);

                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_SYSTEM_KV_LIMIT:
                    return s + "System Limit " +
                        TablekV(lr.data[ldata]);

                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_SYSTEM_MA_LIMIT:
                    return s + "System Limit " +
                        TablemA(lr.data[ldata]);

                // The words after the code are an error number, a write offset in hex, a word
                // count, then two data words in hex.
                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_EEP_ERROR:
                    return s + $"EEPROM error {lr.data[ldata]} write offset {lr.data[ldata+1]:X4} {lr.data[ldata+2]} words starting {lr.data[ldata+3]:X4}, {lr.data[ldata+4]:X4}";

                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_EEP_ERASE_ERROR:
                    return s + $"EEPROM erase: action {lr.data[ldata]} words starting {lr.data[ldata + 1]:X4}, {lr.data[ldata + 2]:X4}";

                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_EEP_ERASE_CHECK_ERROR:
                    return s + $"EEPROM erase check: action {lr.data[ldata]} words starting {lr.data[ldata + 1]:X4}, {lr.data[ldata + 2]:X4}, {lr.data[ldata + 3]:X4}";

                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_EEP_WRITE_ERROR:
                    return s + $"EEPROM write: action {lr.data[ldata]} words starting {lr.data[ldata + 1]:X4}, {lr.data[ldata + 2]:X4}, {lr.data[ldata + 3]:X4}, {lr.data[ldata + 4]:X4}";

                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_EEP_BLANK_ERROR:
                    // The address is "G" plus the low byte of word 0 as two hex digits and word 1
                    // as four, so 0x0012 and 0xABCD print "G12ABCD".
                    return s + $"EEPROM blank error at address G{(lr.data[ldata] & 0xFF):X2}{lr.data[ldata + 1]:X4}";

                // Word 0 is itself an activity code naming the EEPROM operation whose retries ran
                // out. The address then comes from words 1 and 2 in the same format as the blank
                // error.
                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_EEP_COUNT_EXCEEDED_ERROR:
                    string ss;
                    switch ((LogDefs.ActivityCodes)lr.data[ldata])
                    {
                        case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_EEP_ERASE_ERROR:
                            ss = "erase";
                            break;
                        case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_EEP_ERASE_CHECK_ERROR:
                            ss = "erase check";
                            break;
                        case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_EEP_WRITE_ERROR:
                            ss = "write";
                            break;
                        case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_EEP_BLANK_ERROR:
                            ss = "blank";
                            break;
                        default:
                            ss = $"UNKNOWN {lr.data[ldata]}";
                            break;
                    }
                    return s + $"EEPROM retry ({ss}) error at address G{(lr.data[ldata+1] & 0xFF):X2}{lr.data[ldata + 2]:X4}";

                // Codes with no case above land here, along with MP1 configuration records. The
                // wording now depends on the device type, and a device type not listed returns
                // only the base text.
                default:
                    switch (Owner.DeviceType)
                    {
                        case MeltaNor.ElladorDeviceType.DEVICE_MP1:
                        case MeltaNor.ElladorDeviceType.DEVICE_MP1_STARFIRE:
                            // This test relies on the numeric order of ActivityCodes. Every code
                            // whose value lies between CALIBRATE_CURRENT_LOW and
                            // CALIBRATE_VOLTAGE_HIGH prints as its tag followed by mV of the first
                            // argument.
                            if ((id >= LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_CALIBRATE_CURRENT_LOW) && id <= LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_CALIBRATE_VOLTAGE_HIGH)
                            {
                                s += CalIDName(id) + mV(lr.data[ldata++]);
                            }
                            else
                            {
                                switch (id)
                                {
                                    case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_CONFIGURATION:
                                        s += "Set configuration to ";
                                        string t = "??";
                                        // The values combine as 1 = F, 2 = U and 4 = T, e.g. 5
                                        // gives "TF". Values with no case, such as 3 or 7, leave
                                        // "??".
                                        switch (lr.data[ldata++])
                                        {
                                            case 0: t = ""; break;
                                            case 1: t = "F"; break;
                                            case 2: t = "U"; break;
                                            case 4: t = "T"; break;
                                            case 5: t = "TF"; break;
                                            case 6: t = "TU"; break;
                                        }
                                        s += t;
                                        break;

                                    case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_MAINS_CALIBRATION:
                                        s += "Calibrate mains monitor ";
                                        break;

                                    default:
                                        // Returns without the base text held in s, so the line for
                                        // an unrecognised MP1 code has no header fields.
                                        return UnknownAction((int)id);    // Unknown...
                                }
                            }
                            break;

                        case MeltaNor.ElladorDeviceType.DEVICE_GENBD:
                        case MeltaNor.ElladorDeviceType.DEVICE_GENBD_STARFIRE:
                            // The tag is appended before the code is checked. A code with no
                            // CalIDName case therefore ends in "BAD", and since it has no case
                            // below either, it returns with nothing more.
                            s += CalIDName(id);
                            switch (id)
                            {
                                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_CALIBRATE_CURRENT_LOW:
                                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_CALIBRATE_CURRENT_HIGH:
                                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_CALIBRATE_VOLTAGE_LOW:
                                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_CALIBRATE_VOLTAGE_HIGH:
                                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_CALIBRATE_DACV_LOW:
                                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_CALIBRATE_DACV_HIGH:
                                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_CALIBRATE_DACI_LOW:
                                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_CALIBRATE_DACI_HIGH:
                                    // Single-ended and DAC calibrations return at once with the
                                    // value in mV.
                                    return s + mV(lr.data[ldata]);

                                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_CALIBRATE_POSITIVE_LOW:
                                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_CALIBRATE_POSITIVE_HIGH:
                                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_CALIBRATE_NEGATIVE_LOW:
                                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_CALIBRATE_NEGATIVE_HIGH:
                                    // Positive and negative calibrations also print mV, but they
                                    // advance ldata and leave through the final return; the text
                                    // matches the branch above.
                                    s += (mV(lr.data[ldata++]));
                                    break;
                            }
                            break;

                        // TP1 adds five settings. Any other code breaks out and returns only the
                        // base text.
                        case MeltaNor.ElladorDeviceType.DEVICE_TP1:
                            switch (id)
                            {
                                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_NUMBER_OF_FILTERS:
                                    return s + $"Set number of filters to {lr.data[ldata]}";

                                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_NUMBER_OF_APPLICATORS:
                                    return s + $"Set number of applicators to {lr.data[ldata]}";

                                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_DOSIMETER_TYPE:
                                    return s + $"Set dosimeter type to {lr.data[ldata]}";

                                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_SHUTDOWN_DELAY:
                                    return s + "Set shutdown delay to " +
                                        Deciseconds(lr.data[ldata]);

                                case LogDefs.ActivityCodes.ELLADOR_LOG_ACTIVITY_MAX_EXPOSURE_DOSE:
                                    return s + $"Set maximum dose to {lr.data[ldata]}MU";
                            }
                            break;
                    }
                    // Reached by every default path that breaks instead of returning, including
                    // MP1 calibration, configuration and mains records, and GENBD positive and
                    // negative calibrations.
                    return s;
                }
        }
    }

    /// <summary>
    /// Table change list, tagged 'c'. It adds only a title and relies on the base class for header
    /// and record text.
    /// </summary>
    public class TableChangeList : LogListCommon
    {
        public TableChangeList(LogData l)
        : base(l)
        {
            Id = 'c';
            InitTableChangeListDisplay();
        }

        private void InitTableChangeListDisplay()
        {
            ListTitle = "Table Changes";                             // Title of this log list
        }
    }

    // No instance of this class is installed in the holding area...
    public class UnknownLogList : LogListCommon
    {
        // Constructor from raw data... calls read base
        public UnknownLogList(LogData l)
        : base(l)
        {
            // No Id is set here, unlike ActList and TableChangeList.
            InitUnknownLogListDisplay();
        }

        private void InitUnknownLogListDisplay()
        {
            ListTitle = "UNKNOWN";                             // Title of this log list
        }
    }

    /// <summary>
    /// Like UnknownLogList, this sets only a title and no Id.
    /// </summary>
    public class NotALogList : LogListCommon
    {
        // Constructor from raw data... calls read base
        public NotALogList(LogData l)
        : base(l)
        {
            InitNotALogListDisplay();
        }

        private void InitNotALogListDisplay()
        {
            ListTitle = "NONE";                             // Title of this log list
        }
    }
}
