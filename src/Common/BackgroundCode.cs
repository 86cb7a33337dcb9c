/*
 * Defines the numeric action codes used to name background tasks. The high byte groups them:
 * 0x01xx codes cover the link and the device mode, 0x03xx codes cover logs, parameters and saving,
 * and printing stands alone at 0x0006.
 */
namespace BackgroundTask
{
    public class BackgroundCode
    {
        /// <summary>
        /// Codes within a group are numbered in sequence from 1, so a new action in a group takes
        /// the next free low byte.
        /// </summary>
        public const ushort ACT_FAST_RS232                                      = 0x0101;
        public const ushort ACT_ENTER_BOOTLOADER                                = 0x0102;
        public const ushort ACT_ENTER_APPLICATION                               = 0x0103;
        public const ushort ACT_RUN_APP                                         = 0x0104;
        public const ushort ACT_STD_RS232                                       = 0x0105;
        public const ushort ACT_RELEASE_COMMS                                   = 0x0106;
        public const ushort ACT_CONTACT_DEVICE                                  = 0x0107;
        public const ushort ACT_CONTACT_BOOTLOADER                              = 0x0108;

        public const ushort ACT_DOWNLOAD_LOG_HEADERS                            = 0x0301;
        public const ushort ACT_DOWNLOAD_LOG                                    = 0x0302;
        public const ushort ACT_OPEN_HEADERS                                    = 0x0303;
        public const ushort ACT_OPEN_LOG                                        = 0x0304;
        public const ushort ACT_READ_LOG_FILE                                   = 0x0305;
        public const ushort ACT_DOWNLOAD_PARAMETERS                             = 0x0306;
        public const ushort ACT_SAVE                                            = 0x0307;

        /// <summary>
        /// Printing sits outside both groups, with a high byte of zero.
        /// </summary>
        public const ushort ACT_PRINT                                           = 0x0006;
    }
}
