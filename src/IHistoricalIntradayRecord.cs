/*
 * Intraday bar for COM clients with open, high, low, close, volume and an ANSI symbol; unlike the
 * end-of-day record, it has no open interest.
 */
using System;
using System.Runtime.InteropServices;

namespace DDFPBridge
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("7A75E884-1866-4e05-81C4-D59C9F90D4EE")]
    public interface IHistoricalIntradayRecord
    {
        float Close { get; }
        float High { get; }
        float Low { get; }
        float Open { get; }
        string Symbol { [return: MarshalAs(UnmanagedType.LPStr)] get; }
        int Volume { get; }
    }
}
