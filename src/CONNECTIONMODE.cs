/*
 * Transport choices for a quote stream's Mode; members take values from 0 upward by position.
 */
using System.Runtime.InteropServices;

namespace DDFPBridge
{
    [ComVisible(true)]
    public enum CONNECTIONMODE
    {
        Default,
        UDPClient,
        UDPListener,
        TCPClient,
        TCPListener,
        HTTPRefresh,
        HTTPStream,
        Local
    }
}
