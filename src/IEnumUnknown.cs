/*
 * COM enumerator declared with ComImport, so the runtime treats it as an existing interface
 * instead of exporting it; historical responses return it from GetRecords.
 */
using System;
using System.Runtime.InteropServices;

namespace DDFPBridge
{
    [ComImport, Guid("00000100-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEnumUnknown
    {
        /// <summary>
        /// fetchedNumber reports how many items Next produced out of requestedNumber.
        /// </summary>
        void Next(uint requestedNumber, [MarshalAs(UnmanagedType.IUnknown)] out object buffer, out uint fetchedNumber);
        void Skip(uint number);
        void Reset();
        void Clone(out IEnumUnknown result);
    }
}
