/*
 * Read-only cumulative volume for one symbol: the last trade's price, size and volume, plus a
 * table exposed as float Keys and uint Values SAFEARRAYs.
 */
using System;
using System.Runtime.InteropServices;

namespace DDFPBridge
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("4AED1BB3-00FA-4859-904E-C8AD217525EE")]
    public interface ICumulativeVolume
    {
        /// <summary>
        /// New members belong at the end, because native clients bind to these vtable slots by
        /// position.
        /// </summary>
        SYSTEMTIME Date { get; }
        ushort Increment { get; }
        float Last { get; }
        uint LastSize { get; }
        uint LastVolume { get; }
        byte[] Source { [return: MarshalAs(UnmanagedType.SafeArray)] get; }
        string Symbol { [return: MarshalAs(UnmanagedType.LPStr)] get; }
        char Unitcode { get; }

        float[] Keys { [return: MarshalAs(UnmanagedType.SafeArray)] get; }
        uint[] Values { [return: MarshalAs(UnmanagedType.SafeArray)] get; }
    }
}
