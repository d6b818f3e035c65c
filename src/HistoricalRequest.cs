/*
 * Builds and runs a historical market data query for COM clients. GetResponse has AssembleRequest
 * choose a ddfplus request class from Period, reject an empty server, user name, password or
 * symbol, and copy the inherited settings onto the request. It then builds
 * HistoricalRequestDetails from this object, runs the download, and wraps the details and the
 * returned records in a HistoricalResponse. Server starts with a default address, but UserName,
 * Password and Symbol must be set before GetResponse is called.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ddfplus;
using ddfplus.Historical.Client;

namespace DDFPBridge
{
    /// <summary>
    /// ClassInterface None gives COM no generated class interface, so clients reach this class only
    /// through the interfaces it implements.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(IHistoricalRequest))]
    [Guid("391B9C48-D8D5-4951-96D2-B83381FF0455")]
    public class HistoricalRequest : HistoricalRequestDetails, IHistoricalRequest
    {
        public string UserName { get; set; }
        public string Password { get; set; }

        public string Server
        {
            get { return _Server; }
            set { _Server = value; }
        }

        string _Server = "http://ds01.ddfplus.com/historical/";

        /// <summary>
        /// Runs synchronously. An exception from AssembleRequest or from the download reaches a COM
        /// caller as a failing HRESULT, and no response is built.
        /// </summary>
        public void GetResponse(out IHistoricalResponse response)
        {
            Request request = AssembleRequest();

            HistoricalRequestDetails historicalRequestDetails = new HistoricalRequestDetails(this);
            List<IRecord> records = request.GetResponse();

            response = new HistoricalResponse(historicalRequestDetails, records);
        }

        private Request AssembleRequest()
        {
            Request request = null;

            // request type
            if (Period == PERIOD.MINUTE)
                request = new MinuteRequest();
            else if (Period == PERIOD.MINUTENEARBY)
                request = new NearbyMinuteRequest();
            else if (Period == PERIOD.MINUTEFORMT)
                request = new FormTMinuteRequest();
            else if (Period == PERIOD.TICK)
                request = new TickRequest();
            else if (Period == PERIOD.LATESTMINUTES)
                request = new LatestMinutesRequest();
            else
            {
                // Every Period not matched above, such as WEEKLY with value 3, is cast to EODData
                // here, so the PERIOD numbers 0 to 8 decide which end-of-day request is made.
                request = new EODRequest((EODData)Period);
            }

            // initialize specific fields
            if (string.IsNullOrEmpty(Server))
                throw new ServerIsNullOrEmptyException();
            request.Server = Server;

            // The checks run in the order server, user name, password, symbol, so only the first
            // empty field is reported: with UserName and Symbol both empty, the user name
            // exception is thrown.
            if (string.IsNullOrEmpty(UserName))
                throw new UserNameIsNullOrEmptyException();
            request.Username = UserName;

            if (string.IsNullOrEmpty(Password))
                throw new PasswordIsNullOrEmptyException();
            request.Password = Password;

            if (string.IsNullOrEmpty(Symbol))
                throw new SymbolIsNullOrEmptyException();
            request.Symbol = Symbol;

            if (request is MinuteRequest)
            {
                ((MinuteRequest)request).Interval = Interval;

                // Form-T is already included in any minute requests that extend beyond today
                if (!(request is FormTMinuteRequest))
                    ((MinuteRequest)request).FormT = FormT;
            }
            else if (request is LatestMinutesRequest)
            {
                ((LatestMinutesRequest)request).Interval = Interval;
            }
            else if (request is TickRequest)
            {
                ((TickRequest)request).SessionFilter = SessionFilter;
            }

            request.Timeout = Timeout;

            // Latest-minutes requests never get Start or End, even when UseStartDate or UseEndDate
            // is true.
            if (!(request is LatestMinutesRequest))
            {
                if (UseStartDate)
                    request.Start = SYSTEMTIME.ToDateTime(StartDate);

                if (UseEndDate)
                    request.End = SYSTEMTIME.ToDateTime(EndDate);
            }

            // Only CSV selects CSV; XML or any other number, such as 0, selects XML.
            request.DownloadFormat = Format == FORMAT.CSV ? DownloadFormat.CSV : DownloadFormat.XML;

            request.ServerBufferSize = ServerBuffer;
            request.GZip = GZip;
            request.Deflate = Deflate;
            request.MaxRecords = RecordCount;

            // Anything other than NONE or ASC, including out-of-range numbers, sorts descending.
            if (SortOrder == SORTORDER.NONE)
                request.SortOrder = ddfplus.Historical.Client.SortOrder.NONE;
            else if (SortOrder == SORTORDER.ASC)
                request.SortOrder = ddfplus.Historical.Client.SortOrder.ASC;
            else
                request.SortOrder = ddfplus.Historical.Client.SortOrder.DESC;

            // When CheckTimestamp is false, the property is not added at all.
            if (CheckTimestamp)
                request.Properties["normalizetimestamps"] = true;

            return request;
        }
    }
}
