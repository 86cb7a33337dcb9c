/*
 * Maps numeric generator error codes to readable descriptions. Each Error holds one fixed code,
 * category and text. Data copies three built-in tables into lists when it is constructed: one
 * shared by all device types, and one each for the GENBD and MP1 device types. GetErrorString
 * searches the shared list first, then the list for the given device type, and builds an "Unknown
 * error" text when neither holds the code. Data implements the dispose pattern so instances can be
 * used in a using block, but construction is the only setup the lookup needs.
 */
using System;
using System.Collections.Generic;

namespace ErrorData
{
    /// <summary>
    /// Holds one error code record whose three values are set once in the constructor and exposed
    /// only through read-only properties, so entries in the tables cannot be altered through an
    /// Error reference.
    /// </summary>
    public class Error
    {
        /// <summary>
        /// Numeric code matched against the value passed to GetErrorString; the tables skip many
        /// values, so codes are not contiguous.
        /// </summary>
        private int id;
        /// <summary>
        /// Category carried for callers; GetErrorString matches on ID alone and never reads it.
        /// </summary>
        private ErrorCodeClassifications classification;
        /// <summary>
        /// Text returned to callers when this code is found.
        /// </summary>
        private string description;

        /// <summary>
        /// Stores the arguments without checking them, so a null description would come back as
        /// null from GetErrorString.
        /// </summary>
        public Error(int id, ErrorCodeClassifications classification, string description)
        {
            this.id = id;
            this.classification = classification;
            this.description = description;
        }

        /// <summary>
        /// Compared with the unsigned 16-bit code in GetErrorString; the ushort widens to int, so
        /// only IDs from 0 to 65535 can ever match.
        /// </summary>
        public int ID
        {
            get
            {
                return id;
            }
        }


        /// <summary>
        /// Not read by the lookup in this class; callers can use it to group or filter errors by
        /// category.
        /// </summary>
        public ErrorCodeClassifications Classification
        {
            get
            {
                return classification;
            }
        }

        public string Description
        {
            get
            {
                return description;
            }
        }
    }

    /// <summary>
    /// Holds the common and device-specific tables; each instance builds its own lists, so
    /// instances share no mutable state, and creating one per lookup repeats the copying.
    /// </summary>
    public class Data : IDisposable
    {
        // Generator error codes and their detail are kept in this class to provide a central store
        protected System.Collections.Generic.List<Error> CommonErrors;
        
        /// <summary>
        /// Codes for DEVICE_GENBD devices, searched only after the common list has no match.
        /// </summary>
        protected System.Collections.Generic.List<Error> GbdErrors;
        
        /// <summary>
        /// Codes for DEVICE_MP1 devices, searched only after the common list has no match, so an ID
        /// that is also in the common list resolves to the common description.
        /// </summary>
        protected System.Collections.Generic.List<Error> MP1Errors;

        /// <summary>
        /// Source table for CommonErrors, consulted for every device type. Some descriptions repeat
        /// under different IDs (9 and 61, 20 and 105), so a description does not identify a single
        /// code.
        /// </summary>
        Error[] CommonErrorList =
            {
                new Error(1, ErrorCodeClassifications.GeneratorFault, "Illegal Program Code"),
                new Error(2, ErrorCodeClassifications.GeneratorFault, "Attempt to divide by zero"),
                new Error(3, ErrorCodeClassifications.GeneratorFault, "Divide Overflow"),
                new Error(4, ErrorCodeClassifications.GeneratorFault, "Over kV from generator"),
                new Error(5, ErrorCodeClassifications.GeneratorFault, "Over mA from generator"),
                new Error(9, ErrorCodeClassifications.GeneratorFault, "Focus selected not returned"),
                new Error(10, ErrorCodeClassifications.GeneratorFault, "Bipolar status mismatch"),
                new Error(11, ErrorCodeClassifications.GeneratorFault, "Generator over kV"),
                new Error(12, ErrorCodeClassifications.GeneratorFault, "Generator over mA"),
                new Error(13, ErrorCodeClassifications.GeneratorFault, "Converter over current"),
                new Error(14, ErrorCodeClassifications.GeneratorFault, "Converter over voltage"),
                new Error(18, ErrorCodeClassifications.GeneratorFault, "Under kV from generator"),
                new Error(19, ErrorCodeClassifications.GeneratorFault, "Under mA from generator"),
                new Error(20, ErrorCodeClassifications.GeneratorFault, "No Generator present signal seen"),
                new Error(22, ErrorCodeClassifications.GeneratorFault, "Xray decay takes too long"),
                new Error(24, ErrorCodeClassifications.GeneratorFault, "Residual kV feedback too high"),
                new Error(25, ErrorCodeClassifications.GeneratorFault, "Residual mA feedback too high"),
                new Error(34, ErrorCodeClassifications.GeneratorFault, "Bipolar kV matching failure"),
                new Error(35, ErrorCodeClassifications.GeneratorFault, "Bipolar mA matching failure"),
                new Error(36, ErrorCodeClassifications.GeneratorFault, "Feedback Open circuit"),
                new Error(37, ErrorCodeClassifications.GeneratorFault, "Heatsink thermostat trip"),
                new Error(38, ErrorCodeClassifications.GeneratorFault, "Calibration Voltage too High"),
                new Error(39, ErrorCodeClassifications.GeneratorFault, "Calibration Voltage Too Low"),
                new Error(40, ErrorCodeClassifications.GeneratorFault, "Over mA from anode generator"),
                new Error(41, ErrorCodeClassifications.GeneratorFault, "Under mA from Anode generator"),
                new Error(42, ErrorCodeClassifications.GeneratorFault, "Less than 5kV"),
                new Error(43, ErrorCodeClassifications.InterlockFault, "Xray off by interlock loss"),
                new Error(55, ErrorCodeClassifications.InterlockFault, "Xray off signal open on power on"),
                new Error(56, ErrorCodeClassifications.InterlockFault, "Shutdown by safety 1 interlock"),
                new Error(57, ErrorCodeClassifications.InterlockFault, "Shutdown by safety 2 interlock"),
                new Error(60, ErrorCodeClassifications.GeneratorFault, "Contacter in at power up"),
                new Error(61, ErrorCodeClassifications.GeneratorFault, "Focus selected not returned"),
                new Error(62, ErrorCodeClassifications.GeneratorFault, "Bipolar status mismatch (table to generator)"),
                new Error(63, ErrorCodeClassifications.GeneratorFault, "Generator table error"),
                new Error(64, ErrorCodeClassifications.GeneratorFault, "System has reset"),
                new Error(66, ErrorCodeClassifications.GeneratorFault, "Key at position 2 in exposure"),
                new Error(67, ErrorCodeClassifications.GeneratorFault, "kV demand DAC error"),
                new Error(68, ErrorCodeClassifications.GeneratorFault, "mA demand DAC error"),
                new Error(70, ErrorCodeClassifications.GeneratorFault, "no allowed focal spot"),
                new Error(76, ErrorCodeClassifications.GeneratorFault, "ADC Calibration Lost"),
                new Error(78, ErrorCodeClassifications.GeneratorFault, "kV breakdown lockout"),
                new Error(79, ErrorCodeClassifications.GeneratorFault, "Xray off asserted when Xrays switched on"),
                new Error(80, ErrorCodeClassifications.GeneratorFault, "Anode rundown takes too long"),
                new Error(81, ErrorCodeClassifications.InterlockFault, "External interlock dropout"),
                new Error(82, ErrorCodeClassifications.GeneratorFault, "Exposure ended by E.HSNK"),
                new Error(83, ErrorCodeClassifications.GeneratorFault, "Bipolar and unipolar tables differ"),
                new Error(84, ErrorCodeClassifications.GeneratorFault, "Dual door interlock failure"),
                new Error(85, ErrorCodeClassifications.GeneratorFault, "Attempt to override mandatory warmup"),
                new Error(86, ErrorCodeClassifications.GeneratorFault, "Exposure Parameters Error"),
                new Error(87, ErrorCodeClassifications.GeneratorFault, "Residual kV feedback too high (anode tank)"),
                new Error(88, ErrorCodeClassifications.GeneratorFault, "Residual mA feedback too high (anode tank)"),
                new Error(89, ErrorCodeClassifications.GeneratorFault, "No mA on switch on"),
                new Error(91, ErrorCodeClassifications.GeneratorFault, "Residual kV feedback error -cathode"),
                new Error(92, ErrorCodeClassifications.GeneratorFault, "Residual mA feedback error –cathode"),
                new Error(93, ErrorCodeClassifications.GeneratorFault, "Late timer interrupt"),
                new Error(94, ErrorCodeClassifications.GeneratorFault, "Generator unknown error"),
                new Error(95, ErrorCodeClassifications.GeneratorFault, "Generator error - not restartable"),
                new Error(96, ErrorCodeClassifications.GeneratorFault, "Generator error - restartable"),
                new Error(97, ErrorCodeClassifications.GeneratorFault, "Generator does not match table"),
                new Error(98, ErrorCodeClassifications.GeneratorFault, "Out of external memory"),
                new Error(100, ErrorCodeClassifications.GeneratorFault, "Current comparator setting error"),
                new Error(101, ErrorCodeClassifications.GeneratorFault, "Current comparator latching error"),
                new Error(102, ErrorCodeClassifications.GeneratorFault, "Anode kV too low"),
                new Error(103, ErrorCodeClassifications.GeneratorFault, "Anode kV too high"),
                new Error(104, ErrorCodeClassifications.GeneratorFault, "Feedback open circuit during exposure"),
                new Error(105, ErrorCodeClassifications.GeneratorFault, "No Generator present signal seen"),
                new Error(129, ErrorCodeClassifications.InterlockFault, "Advisory error: Maintenance due"),
                new Error(130, ErrorCodeClassifications.InterlockFault, "Advisory error: Generator not yet settled"),
                new Error(145, ErrorCodeClassifications.InterlockFault, " Off by Xrays Off hardware signal"),
                new Error(146, ErrorCodeClassifications.Unknown, "Off by falling edge of Xrays On hardware signal"),
                new Error(148, ErrorCodeClassifications.Unknown, "Off by software request"),
                new Error(152, ErrorCodeClassifications.Unknown, "Off due to error"),
                new Error(153, ErrorCodeClassifications.Unknown, "Off due to timer"),
                new Error(154, ErrorCodeClassifications.InterlockFault, "Off due to hardware interlock failure"),
                new Error(155, ErrorCodeClassifications.GeneratorFault, "Off due to RS232 interlock failure"),
                new Error(156, ErrorCodeClassifications.GeneratorFault, "XrayOn signal not returned"),
                new Error(157, ErrorCodeClassifications.Unknown, "Off by hardware Xrays Off"),
                new Error(158, ErrorCodeClassifications.Unknown, "Off by fake keystroke"),
                new Error(161, ErrorCodeClassifications.Hardware, "Reference voltage out of range"),
                new Error(162, ErrorCodeClassifications.Hardware, "Module does not support generator"),
                new Error(165, ErrorCodeClassifications.Hardware, "+5V power supply outside limits"),
                new Error(168, ErrorCodeClassifications.Hardware, "Unsupported module board"),
                new Error(169, ErrorCodeClassifications.Hardware, "Unsupported option board"),
                new Error(171, ErrorCodeClassifications.Hardware, "Option does not support generator"),
                new Error(172, ErrorCodeClassifications.Hardware, "+12V power supply outside limits"),
                new Error(173, ErrorCodeClassifications.Hardware, "-12V power supply outside limits"),
                new Error(174, ErrorCodeClassifications.Hardware, "Input buffer overflow"),
                new Error(175, ErrorCodeClassifications.Hardware, "Output buffer overflow"),
                new Error(193, ErrorCodeClassifications.InterlockFault, "Safety 1 broken"),
                new Error(194, ErrorCodeClassifications.InterlockFault, "Safety 2 broken"),
                new Error(209, ErrorCodeClassifications.Software, "Missing parameter query"),
                new Error(210, ErrorCodeClassifications.Software, "Unknown slave action"),
                new Error(211, ErrorCodeClassifications.Software, "Coroutine error"),
                new Error(225, ErrorCodeClassifications.GeneratorFault, "Fault 1 Checksum Fault"),
                new Error(226, ErrorCodeClassifications.GeneratorFault, "Fault 2 RAM Fault"),
                new Error(227, ErrorCodeClassifications.GeneratorFault, "Fault 3 Generator table checksum fault"),
                new Error(228, ErrorCodeClassifications.GeneratorFault, "Fault 4 Watchdog Failure"),
                new Error(229, ErrorCodeClassifications.GeneratorFault, "Fault 5 Background Lockup"),
                new Error(230, ErrorCodeClassifications.GeneratorFault, "Fault 6 Illegal Instruction Trap"),
                new Error(233, ErrorCodeClassifications.GeneratorFault, "Fault 9 Other Trap"),
                new Error(237, ErrorCodeClassifications.GeneratorFault, "Fault 13 no realtime clock"),
                new Error(238, ErrorCodeClassifications.GeneratorFault, "Fault 14 Generator table corrupted"),
                new Error(239, ErrorCodeClassifications.GeneratorFault, "Fault 15 Tube table corrupted"),
                new Error(240, ErrorCodeClassifications.GeneratorFault, "Fault 16 Trips corrupted"),
                new Error(241, ErrorCodeClassifications.GeneratorFault, "Fault 17 Unknown Fault"),
                new Error(242, ErrorCodeClassifications.GeneratorFault, "Fault 18 Processor clock fault"),
                new Error(243, ErrorCodeClassifications.GeneratorFault, "Fault 19 Heap corrupted"),
                new Error(244, ErrorCodeClassifications.GeneratorFault, "Fault 20 Illegal address access"),
                new Error(245, ErrorCodeClassifications.GeneratorFault, "Fault 21 External reset"),
                new Error(246, ErrorCodeClassifications.GeneratorFault, "Fault 22 Low voltage reset")
            };

        /// <summary>
        /// Source table for GbdErrors; it holds a single entry.
        /// </summary>
        Error[] GbdErrorList =
            {
                new Error(1, ErrorCodeClassifications.GeneratorFault, "Illegal Program Code")
            };

        /// <summary>
        /// Source table for MP1Errors.
        /// </summary>
        Error[] MP1ErrorList =
            {
                new Error(15, ErrorCodeClassifications.GeneratorFault, "No cooler flow"),
                new Error(16, ErrorCodeClassifications.GeneratorFault, "Cooler over Temperature"),
                new Error(21, ErrorCodeClassifications.GeneratorFault, "Xray on signal not seen"),
                new Error(23, ErrorCodeClassifications.GeneratorFault, "Contacter dropout in Xrays on"),
                new Error(27, ErrorCodeClassifications.GeneratorFault, "No data from slave"),
                new Error(54, ErrorCodeClassifications.GeneratorFault, "Less than 5kV"),
                new Error(55, ErrorCodeClassifications.GeneratorFault, "Xray off signal at power up"),
                 new Error(58, ErrorCodeClassifications.GeneratorFault, "Shutdown by no cooler flow"),
                new Error(59, ErrorCodeClassifications.GeneratorFault, "Shutdown by over temperature"),
                new Error(65, ErrorCodeClassifications.GeneratorFault, "Remote Xrays on but no contacter"),
                new Error(66, ErrorCodeClassifications.GeneratorFault, "Key not in position 3 during exposure"),
                new Error(71, ErrorCodeClassifications.GeneratorFault, "Droop offset too high"),
                new Error(77, ErrorCodeClassifications.GeneratorFault, "Bad table in list")
            };

        public System.Collections.Generic.List<Error> errors;

        /// <summary>
        /// Copies each array into a new List so the lists can be searched with Find; instance field
        /// initializers run before this body, so the arrays are already built here.
        /// </summary>
        public Data()
        {
            CommonErrors = new System.Collections.Generic.List<Error>(CommonErrorList);
            GbdErrors = new System.Collections.Generic.List<Error>(GbdErrorList);
            MP1Errors = new System.Collections.Generic.List<Error>(MP1ErrorList);
        }

        /// <summary>
        /// Resolves a code in two stages. Example: eno 4 with any device type matches the common
        /// entry and returns "Over kV from generator". Eno 15 with DEVICE_MP1 finds no common
        /// entry, hits the MP1 list and returns "No cooler flow". Eno 15 with DEVICE_GENBD returns
        /// "Unknown error 15".
        /// </summary>
        public string GetErrorString(ushort eno, MeltaNor.ElladorDeviceType t)
        {
            // Starts null so that a device type with no matching case keeps it null and reaches
            // the unknown-error branch.
            Error error = null;

            // The common list is searched first whatever t is, and a hit returns at once, so a
            // common entry always wins over a device entry with the same ID.
            error = CommonErrors.Find(o => o.ID == eno);
            if (error != null)
                return error.Description;

            // Any device type without a case here leaves error null and falls through to the
            // unknown-error text.
            switch(t)
            {
                case MeltaNor.ElladorDeviceType.DEVICE_GENBD:
                    // Find returns the first entry whose ID matches, or null when none does.
                    error = GbdErrors.Find(o => o.ID == eno);
                    break;
                case MeltaNor.ElladorDeviceType.DEVICE_MP1:
                    error = MP1Errors.Find(o => o.ID == eno);
                    break;
            }

            // A missing code never yields null; callers get a text containing the code instead,
            // e.g. 300 gives "Unknown error 300".
            if (error != null)
                return error.Description;
            else
                return "Unknown error " + eno.ToString();

        }

        /// <summary>
        /// Dispose pattern hook: disposing is true when called from Dispose(), where managed
        /// objects may be released. Derived classes can override it to release their own resources.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Both branches are empty because the fields are only arrays and lists, which the
            // garbage collector reclaims.
            if(disposing)
            {
                // free managed resources
            }
            // free native resources if there are any.
        }

        public void Dispose()
        {
            // Releases resources first, then tells the garbage collector it need not run a
            // finalizer for this object, the usual order in the dispose pattern.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
