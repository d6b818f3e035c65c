/*
 * Access levels a quote reports through Permission, numbered from 0.
 */
using System.Runtime.InteropServices;

namespace DDFPBridge
{
    [ComVisible(true)]
    public enum PERMISSIONS
    {
        Unknown,
        RealTime,
        RealTimeSnapshot,
        Delayed
    }
}
