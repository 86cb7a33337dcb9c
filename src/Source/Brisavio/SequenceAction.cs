namespace MainNamespace
{
    /// <summary>
        /// Commands that are performed one after another in order to achieve
        /// a more complex action when talking to a ELLADOR device.
        /// </summary>
    public class SequenceAction
    {
        /// <summary>
        /// Increase the communication speed up to 115.2kb/sec.
        /// </summary>
        public const ushort ACCELERATE_RS232 = (SequenceClass.COMPORT | 1);
        /// <summary>
        /// Run the program in the device (Boot Loader or Application)
        /// </summary>
        public const ushort RUN_APP = (SequenceClass.COMPORT | 2);
        /// <summary>
        /// Attempt to enter Boot Loader and run it
        /// </summary>
        public const ushort ENTER_BOOTLOADER = (SequenceClass.COMPORT | 3);
        /// <summary>
        /// Attempt to enter the Application
        /// </summary>
        public const ushort ENTER_APPLICATION = (SequenceClass.COMPORT | 4);
        /// <summary>
        /// Identify which type of device we are connected to
        /// </summary>
        public const ushort CONTACT_DEVICE = (SequenceClass.COMPORT | 5);
        /// <summary>
        /// Establish communication with a Boot Loader
        /// </summary>
        public const ushort CONTACT_BOOTLOADER = (SequenceClass.COMPORT | 6);

        public const ushort DEFAULT_FILEPATH = (SequenceClass.LOG | 1);

        public const ushort UPLOAD_PARAMETERS = (SequenceClass.LOG | 2);
        public const ushort PERFORM_UPLOAD_PARAMETERS = (SequenceClass.LOG | 3);
        public const ushort PERFORM_DOWNLOAD_PARAMETERS = (SequenceClass.LOG | 4);
        public const ushort EMPTY_LOGS = (SequenceClass.LOG | 5);
        public const ushort LOAD_LOG_HEADERS = (SequenceClass.LOG | 6);
        public const ushort DOWNLOAD_A_LOG = (SequenceClass.LOG | 7);
        public const ushort START_DOWNLOADING_LOGS = (SequenceClass.LOG | 8);
        public const ushort READ_LOG_FILE = (SequenceClass.LOG | 9);
        public const ushort ALL_READ = (SequenceClass.LOG | 10);

        public const ushort SAVE = 2;
        public const ushort SAVE_COMPLETE = 3;
        public const ushort RESTORE = 9;

        public const ushort PRINT = 101;
        public const ushort SHOW_LOGS = 102;
    }

    /// <summary>
    /// Possible states of SequenceActions that have been completed with a result
    /// </summary>
    public class SequenceState
    {
        /// <summary>
        /// Sequence is satisfactorily progressing - applies comport comands and log actions
        /// </summary>
        public const ushort RUNNING = 0;
        /// <summary>
        /// Sequence has run to completion - applies comport commands and log actions - the action has succeeded.
        /// </summary>
        public const ushort COMPLETED = 1;
        /// <summary>
        /// Sequence has encountered a communications fault for the whole command (not a single packet) - applies comport commands and log actions
        /// </summary>
        public const ushort FAILED = 2;
        /// <summary>
        /// The user has cancelled the action midway - applies comport commands and log actions.
        /// </summary>
        public const ushort CANCELLED = 3;
        /// <summary>
        /// The log header data is invalid - applies log actions
        /// </summary>
        public const ushort FAULT = 4;
    }

    /// <summary>
    /// Possible action status of comport SequenceActions
    /// </summary>
    public class SequenceActionStatus
    {
        /// <summary>
        /// (Default) This sequenceaction has not yet been processed.
        /// </summary>
        public const byte UNPROCESSED = 0;
        /// <summary>
        /// The protocol is processing the request, so wait.
        /// </summary>
        public const byte IN_PROGRESS = 1;
        /// <summary>
        /// The protocol performed the request, so your response has been set.
        /// </summary>
        public const byte COMPLETED = 2;
    }

    /// <summary>
    /// First 12 bits of a 16-bit number tell what class of action is to be performed
    /// Final 4 bits tell what action is to be performed
    /// </summary>
    public class SequenceClass
    {
        /// <summary>
        /// The behind-the-scenes user of the sequence action class.
        /// </summary>
        public const ushort CLASS_BASE = (0x0100);
        /// <summary>
        /// Start communicating with a ELLADOR device
        /// </summary>
        public const ushort COMPORT = (0x0100);
        /// <summary>
        /// Hardware-reset a ELLADOR device
        /// </summary>
        public const ushort PFLASH = (0x0200);
        /// <summary>
        /// Perform a log action
        /// </summary>
        public const ushort LOG = (0x0300);
    }
}
