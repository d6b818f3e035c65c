/*
 * Callbacks a client implements to receive a connection's errors, quotes, book quotes, bars, raw
 * messages, timestamps and symbol-list changes.
 */
using System;
using System.Runtime.InteropServices;

namespace DDFPBridge
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("547EA3D0-AF84-40cc-B262-3583EBFE0950")]
    public interface IQuoteStreamConnectionEvents
    {
        /// <summary>
        /// Each callback names the connection it came from, letting one sink tell several
        /// connections apart.
        /// </summary>
        void Error(IQuoteStreamConnection connection, DDFPERROR error, [MarshalAs(UnmanagedType.LPStr)] string description);
        void NewBookQuote(IQuoteStreamConnection connection, IBookQuote bookquote);
        /// <summary>
        /// Hands over the message bytes as a SAFEARRAY along with their SYSTEMTIME timestamp.
        /// </summary>
        void NewMessage(IQuoteStreamConnection connection, SYSTEMTIME timestamp, [MarshalAs(UnmanagedType.SafeArray)] byte[] message);
        void NewOHLCQuote(IQuoteStreamConnection connection, OHLCQuote ohlcQuote);
        void NewQuote(IQuoteStreamConnection connection, IQuote quote);
        void NewTimestamp(IQuoteStreamConnection connection, SYSTEMTIME timestamp);
        void SymbolsChanged(IQuoteStreamConnection connection);
    }
}
