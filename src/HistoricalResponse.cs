/*
 * Bundles a finished historical request's settings with its raw ddfplus records and gives the
 * records to COM clients as an IEnumUnknown. The settings are copied through the
 * HistoricalRequestDetails copy constructor. Each GetRecords call builds a new enumerator over the
 * same shared list, starting at the first record.
 */
using System.Collections.Generic;
using ddfplus.Historical.Client;
using System.Runtime.InteropServices;

namespace DDFPBridge
{
    public class HistoricalResponse : HistoricalRequestDetails, IHistoricalResponse, IHistoricalRequestDetails
    {
        List<global::ddfplus.Historical.Client.IRecord> records;

        public HistoricalResponse(HistoricalRequestDetails details, List<IRecord> records)
            : base(details) 
        {
            this.records = records;
        }

        
        #region IHistoricalResponse Members

        [return: MarshalAs(UnmanagedType.Interface)]
        public IEnumUnknown GetRecords()
        {
            return new RecordsEnumerator(records);       
        }

        #endregion
    }
}
