/*
 * One trading session's prices for a quote: opens, high, low, last, closes, change, volume, open
 * interest and timestamp, read-only over COM.
 */
using System;
using System.Runtime.InteropServices;

namespace DDFPBridge
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("88121ADD-9DBF-4692-8189-4C12168C3841")]
    public interface ISession
    {
        float Change { get; }
        float Close1 { get; }
        float Close2 { get; }
        ushort Day { get; }
        float High { get; }
        float Last { get; }
        uint LastSize { get; }
        float Low { get; }
        float Open1 { get; }
        float Open2 { get; }
        uint OpenInterest { get; }
        float Previous { get; }
        string TickTrend { [return: MarshalAs(UnmanagedType.LPStr)] get; }
        SYSTEMTIME Timestamp { get; }
        string TradeSession { [return: MarshalAs(UnmanagedType.LPStr)] get; }
        uint Volume { get; }

        /// <summary>
        /// Returns one character for the chosen SESSIONFLAGS field.
        /// </summary>
        char GetSessionFlag(SESSIONFLAGS flag);
    }
}
