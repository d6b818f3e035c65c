/*
 * Turns raw ddfplus historical records into COM-visible snapshot objects. HistoricalRecord.Create
 * chooses the subclass by testing which record interface the input implements. Each subclass
 * copies every field in its constructor, so the result no longer reads from the source record. The
 * base class keeps the two fields every kind shares, Day and Timestamp, and converts the timestamp
 * to SYSTEMTIME on each read. RecordsEnumerator calls Create once for each record it hands out.
 */
using System;

namespace DDFPBridge
{ 
    /// <summary>
    /// Abstract, so instances exist only as one of the four subclasses below, and only through
    /// their constructors or Create.
    /// </summary>
    public abstract class HistoricalRecord : IHistoricalRecord    
    {
        private byte _Day;
        private DateTime _Timestamp;
        

        public byte Day 
        {
            get { return _Day; }
        }

        /// <summary>
        /// Builds a new SYSTEMTIME from the stored DateTime on every read. The DateTime itself
        /// never changes after construction.
        /// </summary>
        public SYSTEMTIME Timestamp 
        { 
            get 
            {
                SYSTEMTIME st = new SYSTEMTIME();
                st.FromDateTime(_Timestamp);
                return st;
            } 
        }

        /// <summary>
        /// Copies Day and Timestamp before the subclass constructor copies its own fields.
        /// </summary>
        protected HistoricalRecord(global::ddfplus.Historical.Client.IRecord record)
        {
            _Day = record.Day;
            _Timestamp = record.Timestamp;
        }

        /// <summary>
        /// Returns object rather than HistoricalRecord so RecordsEnumerator.Next can place any
        /// record kind straight into its untyped COM buffer. The tests run in a fixed order and the
        /// first match wins. A record implementing both IIntradayRecord and IMinute becomes a
        /// HistoricalIntradayRecord, so reordering these checks changes what clients receive.
        /// </summary>
        public static object Create(global::ddfplus.Historical.Client.IRecord record) 
        {
            if(record is global::ddfplus.Historical.Client.IIntradayRecord)
                return new HistoricalIntradayRecord(record as global::ddfplus.Historical.Client.IIntradayRecord);
           
            if(record is global::ddfplus.Historical.Client.IMinute)
                return new HistoricalMinuteRecord(record as global::ddfplus.Historical.Client.IMinute);

            if(record is global::ddfplus.Historical.Client.ITick)
                return new HistoricalTickRecord(record as global::ddfplus.Historical.Client.ITick);

            if(record is global::ddfplus.Historical.Client.IEODRecord)
                return new HistoricalEODRecord(record as global::ddfplus.Historical.Client.IEODRecord);            

            // A record of any other type throws with its runtime type name. A null record fails
            // every is test and then throws NullReferenceException at record.GetType().
            throw new NotImplementedException(String.Format("Unexpected historical record type: {0}", record.GetType().FullName));            
        }
    } 

    /// <summary>
    /// Snapshot of an intraday bar: open, high, low, close, volume and the record's own symbol, all
    /// copied at construction.
    /// </summary>
    public class HistoricalIntradayRecord : HistoricalRecord, IHistoricalIntradayRecord 
    {        
        private Single _Close;
        private Single _High;
        private Single _Low;
        private Single _Open;
        private string _Symbol;
        private Int32 _Volume;    
                
        public HistoricalIntradayRecord(global::ddfplus.Historical.Client.IIntradayRecord record)
            : base(record)
        {
            _Close = record.Close;
            _High = record.High;
            _Low = record.Low;
            _Open = record.Open;
            _Symbol = record.Symbol;
            _Volume = record.Volume;
        }        

        #region IHistoricalIntradayRecord Members

        public Single Close
        {
            get { return _Close; }
        }

        public Single High
        {
            get { return _High; }
        }

        public Single Low
        {
            get { return _Low; }
        }

        public Single Open
        {
            get { return _Open; }
        }

        public string Symbol
        {
            get { return _Symbol; }
        }

        public Int32 Volume
        {
            get { return _Volume; }
        }

        #endregion
    }

    /// <summary>
    /// Snapshot of a minute bar. It carries the same price and volume fields as the intraday record
    /// but copies no symbol.
    /// </summary>
    public class HistoricalMinuteRecord : HistoricalRecord, IHistoricalMinuteRecord
    {
        private Single _Close;
        private Single _High;
        private Single _Low;
        private Single _Open;
        private Int32 _Volume;

        public HistoricalMinuteRecord(global::ddfplus.Historical.Client.IMinute record)
            : base(record)
        {
            _Close = record.Close;
            _High = record.High;
            _Low = record.Low;
            _Open = record.Open;
            _Volume = record.Volume;
        }

        #region IHistoricalMinuteRecord Members

        public Single Close
        {
            get { return _Close; }
        }

        public Single High
        {
            get { return _High; }
        }

        public Single Low
        {
            get { return _Low; }
        }

        public Single Open
        {
            get { return _Open; }
        }

        public Int32 Volume
        {
            get { return _Volume; }
        }

        #endregion
    }

    /// <summary>
    /// Snapshot of one trade tick: price, size and the session character, copied at construction.
    /// </summary>
    public class HistoricalTickRecord : HistoricalRecord, IHistoricalTickRecord
    {        
        private Single _Price;
        private Char _Session;
        private Int32 _Size;

        public HistoricalTickRecord(global::ddfplus.Historical.Client.ITick record)
            : base(record)
        {
            _Price = record.Price;
            _Session = record.Session;
            _Size = record.Size;

        }

        #region IHistoricalTickRecord Members

        public Single Price
        {
            get { return _Price; }
        }

        public char Session
        {
            get { return _Session; }
        }

        public Int32 Size
        {
            get { return _Size; }
        }        

        #endregion
    }

    /// <summary>
    /// Snapshot of a daily record. It carries the intraday fields plus OpenInterest, all copied at
    /// construction.
    /// </summary>
    public class HistoricalEODRecord : HistoricalRecord, IHistoricalEODRecord
    {       
        private Single _Close;
        private Single _High;
        private Single _Low;
        private Single _Open;
        private string _Symbol;
        private Int32 _Volume;
        private Int32 _OpenInterest;

        public HistoricalEODRecord(global::ddfplus.Historical.Client.IEODRecord record)
            : base(record)
        {
            _Close = record.Close;
            _High = record.High;
            _Low = record.Low;
            _Open = record.Open;
            _Symbol = record.Symbol;
            _Volume = record.Volume;
            _OpenInterest = record.OpenInterest;
        }

        #region IHistoricalEODRecord Members

        public Single Close
        {
            get { return _Close; }
        }

        public Single High
        {
            get { return _High; }
        }

        public Single Low
        {
            get { return _Low; }
        }

        public Single Open
        {
            get { return _Open; }
        }

        public string Symbol
        {
            get { return _Symbol; }
        }

        public Int32 Volume
        {
            get { return _Volume; }
        }

        public Int32 OpenInterest
        {
            get { return _OpenInterest; }
        }

        #endregion
    }
       
}
