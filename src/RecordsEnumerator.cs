/*
 * Gives historical records to COM one at a time through IEnumUnknown. Each raw record is converted
 * with HistoricalRecord.Create only when it is fetched. Next, Skip and Reset all share one cursor,
 * index, which always points at the next record to return.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ddfplus.Historical.Client;

namespace DDFPBridge
{
    public class RecordsEnumerator : IEnumUnknown
    {
        List<global::ddfplus.Historical.Client.IRecord> records;
        int index = 0;

        public RecordsEnumerator(List<global::ddfplus.Historical.Client.IRecord> records)
        {
            this.records = records;
        }   

        #region IEnumUnknown Members
        /// <summary>
        /// Only requestedNumber 1 is accepted; any other count throws. Once the cursor reaches the
        /// end, fetchedNumber is 0. With three records, three calls each fetch one, and the fourth
        /// reports 0.
        /// </summary>
        public void Next(uint requestedNumber, [MarshalAs(UnmanagedType.IUnknown)] out Object buffer, out uint fetchedNumber)
        {
            if(requestedNumber != 1)
                throw new NotImplementedException("requestedNumber has to be 1");

            if(index >= records.Count)
            {
                buffer = 0;
                fetchedNumber = 0;
            }
            else
            {
                buffer = HistoricalRecord.Create(records[index]);
                fetchedNumber = 1;
                index++;
            }
        }

        /// <summary>
        /// Moves the cursor without checking bounds. With three records, Skip(5) sets index to 5,
        /// and the next Next call reports 0 fetched.
        /// </summary>
        public void Skip(uint number)
        {
            index += (int)number;
        }

        public void Reset()
        {
            index = 0;
        }

        public void Clone(out IEnumUnknown result)
        {
            throw new NotImplementedException("Clone operation not implemented");
        }

        #endregion
    }
}
