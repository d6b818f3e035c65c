/*
 * One tick record: price, size and a one-character Session code, read-only over COM.
 */
using System;
using System.Runtime.InteropServices;

namespace DDFPBridge
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("A6B5B883-BDF0-490a-8005-610BC2A9F7EF")]
    public interface IHistoricalTickRecord
    {
        float Price { get; }
        char Session { get; }
        int Size { get; }
    }
}
