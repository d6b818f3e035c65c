/*
 * Historical result: the request settings plus GetRecords, which enumerates the returned records
 * through IEnumUnknown.
 */
using System;
using System.Runtime.InteropServices;

namespace DDFPBridge
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("F60C173C-9BFB-4689-B7FF-3BDE916FCA15")]
    public interface IHistoricalResponse : IHistoricalRequestDetails
    {
        IEnumUnknown GetRecords();
    }
}
