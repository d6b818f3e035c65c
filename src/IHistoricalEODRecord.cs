/*
 * End-of-day bar read by COM clients: open, high, low and close prices, volume and open interest,
 * with the symbol marshalled as an ANSI string.
 */
using System;
using System.Runtime.InteropServices;

namespace DDFPBridge
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("5B642C83-DEED-40e9-ABE4-34280029B14D")]
    public interface IHistoricalEODRecord
    {
        float Close { get; }
        float High { get; }
        float Low { get; }
        float Open { get; }
        string Symbol { [return: MarshalAs(UnmanagedType.LPStr)] get; }
        int Volume { get; }
        int OpenInterest { get; }
    }
}
