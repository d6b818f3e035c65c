/*
 * Settings shared by a historical request and its response: symbol, period, date range, format,
 * sort order and transfer options.
 */
using System;
using System.Runtime.InteropServices;

namespace DDFPBridge
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("CA37B7C2-0A27-498e-ACFD-B212450782B5")]
    public interface IHistoricalRequestDetails
    {
        string Symbol
        {
            [return: MarshalAs(UnmanagedType.LPStr)] get;
            [param: MarshalAs(UnmanagedType.LPStr)] set;
        }

        /// <summary>
        /// Interval is used only for minute and latest-minutes periods, and SessionFilter only for
        /// tick periods.
        /// </summary>
        PERIOD Period { get; set; }
        short Interval { get; set; }
        /// <summary>
        /// RecordCount becomes the request's MaxRecords.
        /// </summary>
        int RecordCount { get; set; }

        string SessionFilter
        {
            [return: MarshalAs(UnmanagedType.LPStr)] get;
            [param: MarshalAs(UnmanagedType.LPStr)] set;
        }

        SYSTEMTIME StartDate { get; set; }
        /// <summary>
        /// StartDate and EndDate are applied only when their Use flag is true, and never for
        /// LATESTMINUTES.
        /// </summary>
        bool UseStartDate { get; set; }
        SYSTEMTIME EndDate { get; set; }
        bool UseEndDate { get; set; }

        FORMAT Format { get; set; }

        SORTORDER SortOrder { get; set; }
        ushort Timeout { get; set; }
        uint ServerBuffer { get; set; }
        bool GZip { get; set; }
        bool Deflate { get; set; }
        bool FormT { get; set; }
        /// <summary>
        /// When true, CheckTimestamp adds the normalizetimestamps property to the request.
        /// </summary>
        bool CheckTimestamp { get; set; }
    }
}
