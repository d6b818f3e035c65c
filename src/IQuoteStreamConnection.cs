/*
 * An active feed connection: setting Symbols and Exchanges chooses what is streamed, Filter picks
 * the data form, and clients read cached quotes or subscribe for quote, message and error
 * callbacks.
 */
using System;
using System.Runtime.InteropServices;

namespace DDFPBridge
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("8DCBFF09-F757-43e8-902F-8F2DBDA5B094")]
    public interface IQuoteStreamConnection
    {
        string Exchanges
        {
            [return: MarshalAs(UnmanagedType.LPStr)] get;
            [param: MarshalAs(UnmanagedType.LPStr)] set;
        }
        FILTER Filter { get; set; }
        string Symbols
        {
            [return: MarshalAs(UnmanagedType.LPStr)] get;
            [param: MarshalAs(UnmanagedType.LPStr)] set;
        }

        /// <summary>
        /// Symbol parameters here cross as ANSI strings, while the same getters on IQuoteStream use
        /// the default string marshalling.
        /// </summary>
        IBookQuote GetBookQuote([MarshalAs(UnmanagedType.LPStr)] string symbol);
        ICumulativeVolume GetCumulativeVolume([MarshalAs(UnmanagedType.LPStr)] string symbol);
        IQuote GetQuote([MarshalAs(UnmanagedType.LPStr)] string symbol);

        void Subscribe(IQuoteStreamConnectionEvents events);
        void Unsubscribe(IQuoteStreamConnectionEvents events);
    }
}
