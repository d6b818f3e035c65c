/*
 * Read-only order book snapshot for COM clients, with ask and bid prices and sizes as separate
 * SAFEARRAYs and the symbol as an ANSI string.
 */
using System;
using System.Runtime.InteropServices;

namespace DDFPBridge
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("7971172D-8217-4683-B3A2-577CFE347C3D")]
    public interface IBookQuote
    {
        /// <summary>
        /// Member order fixes the vtable slots of this IUnknown-based interface, so reordering or
        /// inserting members breaks compiled native clients.
        /// </summary>
        float[] AskPrices { [return:MarshalAs(UnmanagedType.SafeArray)]get; }
        uint[] AskSizes { [return:MarshalAs(UnmanagedType.SafeArray)]get; }
        float[] BidPrices { [return: MarshalAs(UnmanagedType.SafeArray)]get; }
        uint[] BidSizes { [return: MarshalAs(UnmanagedType.SafeArray)]get; }
        byte[] Source { [return: MarshalAs(UnmanagedType.SafeArray)]get; }
        string Symbol { [return: MarshalAs(UnmanagedType.LPStr)]get; }
        SYSTEMTIME Timestamp { get; }
        char Unitcode { get; }
    }
}
