/*
 * Numbers the kinds of device the client can work with, using -1 for the application and 0 for no
 * device.
 */
namespace MeltaNor
{
    public enum ElladorDeviceType
    {
        DEVICE_APP            = (-1),
        DEVICE_NONE           = (0),
        DEVICE_MP1            = (1),
        DEVICE_GENBD          = (2),          // modern name
        DEVICE_TP1            = (3),
        DEVICE_OLD_HSA        = (4),
        DEVICE_PFC            = (5),
        DEVICE_HSA            = (6),
        DEVICE_GENBD_STARFIRE = (7),
        DEVICE_MP1_STARFIRE   = (8),
        /// <summary>
        /// Comes after both Starfire variants at 9.
        /// </summary>
        DEVICE_BOOTLOADER     = (9),          // not stored in devices
    }
}
