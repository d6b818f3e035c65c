/*
 * COM surface of a historical query: it adds credentials, server and GetResponse to the settings
 * of IHistoricalRequestDetails.
 */
using System;
using System.Runtime.InteropServices;

namespace DDFPBridge
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("05CAFB1F-7CC9-435d-9C55-CC763473C490")]
    public interface IHistoricalRequest : IHistoricalRequestDetails
    {
        /// <summary>
        /// UserName, Password and Server cross COM as ANSI strings; HistoricalRequest throws during
        /// GetResponse if any of them is null or empty.
        /// </summary>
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

        /// <summary>
        /// Runs the download synchronously and hands the records back through the out parameter.
        /// </summary>
        void GetResponse(out IHistoricalResponse response);
    }
}
