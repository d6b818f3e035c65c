/*
 * The Day byte and SYSTEMTIME timestamp of a historical record, exposed read-only over COM.
 */
using System;
using System.Runtime.InteropServices;

namespace DDFPBridge
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("011D8A13-8A55-4194-B2B9-2F52D4E45CCF")]
    public interface IHistoricalRecord
    {
        byte Day { get; }
        SYSTEMTIME Timestamp { get; }
    }
}
