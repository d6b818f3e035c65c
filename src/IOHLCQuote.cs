/*
 * Open, high, low and close bar with interval, day, volume and open interest for COM clients;
 * Symbol is marshalled as an ANSI string and Timestamp as a SYSTEMTIME struct.
 */
using System;
using System.Runtime.InteropServices;

namespace DDFPBridge
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("02256A87-813D-4088-B3EE-B819522072C3")]
    public interface IOHLCQuote
    {
        float Close { get; }
        ushort Day { get; }
        float High { get; }
        uint Interval { get; }
        float Low { get; }
        float Open { get; }
        uint OpenInterest { get; }
        string Symbol { [return: MarshalAs(UnmanagedType.LPStr)] get; }
        SYSTEMTIME Timestamp { get; }
        char Unitcode { get; }
        uint Volume { get; }
    }
}
