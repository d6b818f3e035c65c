/*
 * Error kinds reported to the Error callback of connection events.
 */
using System.Runtime.InteropServices;

namespace DDFPBridge
{
    [ComVisible(true)]
    public enum DDFPERROR
    {
        ServerLockout,
        ConnectionFailure,
        UnexpectedDisconnection
    }
}
