/*
 * Client callback for stream status, giving the stream plus the new and previous STATUS values.
 */
using System;
using System.Runtime.InteropServices;

namespace DDFPBridge
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("C091A1CD-DA08-4749-952D-92B865CFBFC9")]
    public interface IQuoteStreamEvents
    {
        void StatusChange(IQuoteStream quotestream, STATUS newstatus, STATUS previousstatus);
    }
}
