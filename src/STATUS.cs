/*
 * Quote stream states, passed as the new and previous values to StatusChange.
 */
using System.Runtime.InteropServices;

namespace DDFPBridge
{
    [ComVisible(true)]
    public enum STATUS
    {
        Disconnected,
        Connected,
        Connecting,
        Disconnecting,
        Retrying,
        Error
    }
}
