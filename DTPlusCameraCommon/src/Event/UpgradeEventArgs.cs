/*
 * Read-only event arguments for firmware upgrade notifications: a status kind, a progress value
 * and an error-code string, set once by the assembly-internal constructor.
 */
namespace DTPlusCameraCommon.Event
{
    public class UpgradeEventArgs
    {
        public enum UpgradeEventStatus
        {
            UpgradeProgress = 0x0,
            ErrorCode = 0x1,
            SocketDisconnected = 0x2,
            SocketExceptionCode = 0x3
        }

        public UpgradeEventStatus eventStatus { get; private set; }

        public int progress { get; private set; }

        public string errorCode { get; private set; }


        internal UpgradeEventArgs(UpgradeEventStatus status_, int progress_, string errorCode_)
        {
            this.eventStatus = status_;
            this.progress = progress_;
            this.errorCode = errorCode_;
        }
    }
}
