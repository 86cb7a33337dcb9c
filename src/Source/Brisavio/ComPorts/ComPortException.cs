/*
 * Names the kinds of failure a COM port operation can report, from lock-release timeouts to lost
 * communication.
 */
namespace ComPorts
{
    public enum ComPortExceptionErrorCodes
    {
        COMPortLockReleaseWaitTimeOut,
        QueryFailed,
        ReadFailed,
        WriteFailed,
        UnknownXRayStatusReturned,
        CommandRejected,
        WaitForNoReplyTimeout,
        CommunicationLost,
    }
}
