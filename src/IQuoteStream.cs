/*
 * Controls a live quote feed for COM clients. A client sets server, credentials, port, mode and
 * timeout, calls Open to get a connection, subscribes for status changes, and reads or seeds
 * cached quotes and cumulative volume by symbol.
 */
using System;
using System.Runtime.InteropServices;

namespace DDFPBridge
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("1A8CAB96-162D-4148-AA3F-762E0A9E7769")]
    public interface IQuoteStream
    {
        string UserName
        {
            [return: MarshalAs(UnmanagedType.LPStr)] get;
            [param: MarshalAs(UnmanagedType.LPStr)] set;
        }
        string Password
        {
            [return: MarshalAs(UnmanagedType.LPStr)] get;
            [param: MarshalAs(UnmanagedType.LPStr)] set;
        }
        string Server
        {
            [return: MarshalAs(UnmanagedType.LPStr)] get;
            [param: MarshalAs(UnmanagedType.LPStr)] set;
        }

        bool AutoClose { get; set; }
        bool Changed { get; set; }
        uint DataTimeout { get; set; }
        CONNECTIONMODE Mode { get; set; }
        ushort Port { get; set; }

        [return: MarshalAs(UnmanagedType.Interface)]
        IBookQuote GetBookQuote(string symbol);
        [return: MarshalAs(UnmanagedType.Interface)]
        ICumulativeVolume GetCumulativeVolume(string symbol);
        [return: MarshalAs(UnmanagedType.Interface)]
        IQuote GetQuote(string symbol);

        /// <summary>
        /// Open returns a connection object whose own event sink carries quotes, book quotes,
        /// messages and errors; Subscribe here delivers only status changes.
        /// </summary>
        IQuoteStreamConnection Open();
        void Subscribe(IQuoteStreamEvents events);
        void Unsubscribe(IQuoteStreamEvents events);
        void RefreshUserInfo();

        void SetCumulativeVolume(ICumulativeVolume cumulativeVolume);
        void SetQuote(IBookQuote bookQuote);
        /// <summary>
        /// COM interop exports overloads with a numbered suffix, so native clients see this second
        /// SetQuote under a different name.
        /// </summary>
        void SetQuote(IQuote quote);
        void ClearCache();
        void Close();
    }
}
