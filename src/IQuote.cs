/*
 * Live quote for one symbol: best bid and ask with their sizes, change, exchange details,
 * permission level, and a session collection for per-session prices, all read-only over COM.
 */
using System;
using System.Runtime.InteropServices;

namespace DDFPBridge
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("E3865EB0-1E3B-4c9f-976F-91C1C5D5A5FD")]
    public interface IQuote
    {
        float Ask { get; }
        uint AskSize { get; }
        float Bid { get; }
        uint BidSize { get; }
        float Change { get; }
        char Element { get; }
        char Exchange { get; }
        string ExchangeCode { [return: MarshalAs(UnmanagedType.LPStr)] get; }
        string ExchangeName { [return: MarshalAs(UnmanagedType.LPStr)] get; }
        char Modifier { get; }
        PERMISSIONS Permission { get; }
        char Record { get; }
        /// <summary>
        /// Returned as a COM interface pointer; each GetSession call on it builds a new Session
        /// wrapper.
        /// </summary>
        ISessionCollection Sessions { [return: MarshalAs(UnmanagedType.Interface)] get; }

        byte[] Source { get; }
        char Subrecord { get; }
        string Symbol { [return: MarshalAs(UnmanagedType.LPStr)] get; }
        SYSTEMTIME Timestamp { get; }
        char Unitcode { get; }
    }
}
