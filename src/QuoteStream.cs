/*
 * Exposes the shared ddfplus connection to COM clients and wraps its quote, order book, bar,
 * cumulative volume and session objects in COM-visible classes. QuoteStream passes every setting
 * and query to the static ddfplus.Connection, so all QuoteStream instances share one set of
 * connection settings. It also relays that connection's status changes to each subscribed
 * IQuoteStreamEvents listener. The wrapper classes hold a reference to a ddfplus object and read
 * through to it on each property access. On the way out they turn DateTime values into SYSTEMTIME
 * and library enums into bridge enums by numeric cast. HistoricalRequestDetails is a plain
 * settings holder with preset defaults, copied field by field into each HistoricalResponse.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace DDFPBridge
{
    /// <summary>
    /// ClassInterfaceType.None means COM clients reach this object only through the interfaces it
    /// implements, not through a generated class interface. The fixed Guid is its class identity
    /// for COM, so changing it breaks clients bound to the old identity.
    /// </summary>
    [ComVisible(true)]
    [ComSourceInterfaces(typeof(IQuoteStream))]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("47F61E4A-780B-488f-B979-72EFC12A7B30")]    
    public class QuoteStream : IQuoteStream, IDisposable
    {
        /// <summary>
        /// Subscribers to connection status changes, called in the order they were added. The same
        /// listener can be added twice and is then called twice for each change.
        /// </summary>
        List<IQuoteStreamEvents> listeners = new List<IQuoteStreamEvents>();
        
        public QuoteStream()
        {
            // StatusChange is a static event on ddfplus.Connection, so every QuoteStream instance
            // adds its own handler to it, and Dispose removes it. A single status change therefore
            // reaches the listeners of every instance not yet disposed.
            ddfplus.Connection.StatusChange += new global::ddfplus.Connection.StatusChangeEventHandler(OnStatusChange);
        }

        public void Dispose()
        {
            ddfplus.Connection.StatusChange -= new global::ddfplus.Connection.StatusChangeEventHandler(OnStatusChange);
         }

        /// <summary>
        /// Passes this QuoteStream as the sender together with the new and previous status. A
        /// listener must not call Subscribe or Unsubscribe on this object from inside the callback,
        /// because changing the list during the foreach makes List's enumerator throw
        /// InvalidOperationException.
        /// </summary>
        private void OnStatusChange(object sender, ddfplus.Net.StatusChangeEventArgs e)
        {            
            foreach (IQuoteStreamEvents listener in listeners)
                listener.StatusChange(this, (STATUS)e.NewStatus, (STATUS)e.PreviousStatus);            
        }


        #region IQuoteStream Members

        /// <summary>
        /// This and the other connection properties below read and write static members of
        /// ddfplus.Connection, not per-instance state. Setting UserName on one QuoteStream is seen
        /// by every other QuoteStream in the process.
        /// </summary>
        public string UserName
        {
            get
            {
                return ddfplus.Connection.Username;
            }
            set
            {
                ddfplus.Connection.Username = value;
            }
        }

        public string Password
        {
            get
            {
                return ddfplus.Connection.Password;
            }
            set
            {
                ddfplus.Connection.Password = value;
            }
        }

        public string Server
        {
            get
            {
                return ddfplus.Connection.Server;
            }
            set
            {
                ddfplus.Connection.Server = value;
            }
        }

        public bool AutoClose
        {
            get
            {
                return ddfplus.Connection.AutoClose;
            }
            set
            {
                ddfplus.Connection.AutoClose = value;
            }
        }

        public bool Changed
        {
            get
            {
                return ddfplus.Connection.Changed;
            }
            set
            {
                ddfplus.Connection.Changed = value;
            }
        }

        public uint DataTimeout
        {
            get
            {
                return ddfplus.Connection.DataTimeout;
            }
            set
            {
                ddfplus.Connection.DataTimeout = value;
            }
        }

        /// <summary>
        /// Converts between the bridge CONNECTIONMODE and ddfplus.CONNECTIONMODE by underlying
        /// number, not by name. Both enums must keep the same numeric values for each mode, or a
        /// COM client gets a different mode from the one it set.
        /// </summary>
        public CONNECTIONMODE Mode
        {
            get
            {
                return (CONNECTIONMODE)ddfplus.Connection.Mode;
            }
            set
            {
                ddfplus.Connection.Mode = (ddfplus.CONNECTIONMODE)value;
            }
        }

        public ushort Port
        {
            get
            {
                return ddfplus.Connection.Port;
            }
            set
            {
                ddfplus.Connection.Port = value;
            }
        }

        public void ClearCache()
        {
            ddfplus.Connection.ClearCache();
        }

        public void Close()
        {
            ddfplus.Connection.Close();
        }

        /// <summary>
        /// Builds a new BookQuote wrapper on every call, so two calls for the same symbol give two
        /// distinct COM objects. Each wrapper reads through to whatever object the library returned
        /// at that moment.
        /// </summary>
        public IBookQuote GetBookQuote(string symbol)
        {
            return new BookQuote(ddfplus.Connection.GetBookQuote(symbol));
        }
       
        public ICumulativeVolume GetCumulativeVolume(string symbol)
        {
            return new CumulativeVolume(ddfplus.Connection.GetCumulativeVolume(symbol));
        }

        public IQuote GetQuote(string symbol)
        {
            return new Quote(ddfplus.Connection.GetQuote(symbol));
        }

        public void RefreshUserInfo()
        {
            ddfplus.Connection.RefreshUserInfo();
        }

        public void SetCumulativeVolume(ICumulativeVolume cumulativeVolume)
        {
            throw new NotImplementedException();
        }

        public void SetQuote(IBookQuote bookQuote)
        {
            throw new NotImplementedException();
        }

        public void SetQuote(IQuote quote)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Each call creates a separate QuoteStreamConnection with its own ddfplus Client.
        /// Listeners registered here through Subscribe do not receive that connection's quotes;
        /// they must subscribe on the returned object.
        /// </summary>
        public IQuoteStreamConnection Open()
        {
            return new QuoteStreamConnection();
        }        

        /// <summary>
        /// Adds without checking for duplicates. Subscribing the same listener twice means it is
        /// called twice per status change.
        /// </summary>
        public void Subscribe(IQuoteStreamEvents events)
        {
            listeners.Add(events);
        }

        /// <summary>
        /// List.Remove drops only the first matching entry, so a listener added twice needs two
        /// Unsubscribe calls. Removing a listener that was never added does nothing.
        /// </summary>
        public void Unsubscribe(IQuoteStreamEvents events)
        {
            listeners.Remove(events);
        }

        #endregion
    }

    /// <summary>
    /// Read-only view over a ddfplus OHLCQuote. No value is copied when the wrapper is built; each
    /// property reads the wrapped object when called.
    /// </summary>
    public class OHLCQuote : IOHLCQuote
    {
        ddfplus.OHLCQuote quote;

        public OHLCQuote(ddfplus.OHLCQuote quote)
        {
            this.quote = quote;
        }

        #region IOHLCQuote Members

        public float Close
        {
            get { return quote.Close; }
        }

        public ushort Day
        {
            get { return quote.Day; }
        }

        public float High
        {
            get { return quote.High; }
        }

        public uint Interval
        {
            get { return quote.Interval; }
        }

        public float Low
        {
            get { return quote.Low; }
        }

        public float Open
        {
            get { return quote.Open; }
        }

        public uint OpenInterest
        {
            get { return quote.OpenInterest; }
        }

        public string Symbol
        {
            get { return quote.Symbol; }
        }

        /// <summary>
        /// Builds a fresh SYSTEMTIME from the wrapped DateTime on every read. Callers who need the
        /// value several times should keep their own copy.
        /// </summary>
        public SYSTEMTIME Timestamp
        {
            get
            { 
                SYSTEMTIME ret = new SYSTEMTIME();
                ret.FromDateTime(quote.Timestamp);
                return ret;
            }
        }

        public char Unitcode
        {
            get { return quote.Unitcode; }
        }

        public uint Volume
        {
            get { return quote.Volume; }
        }

        #endregion
    }

    /// <summary>
    /// Read-only view over a ddfplus CumulativeVolume. Keys and Values flatten its Values
    /// collection into plain arrays that COM can marshal.
    /// </summary>
    public class CumulativeVolume : ICumulativeVolume
    {
        ddfplus.CumulativeVolume cumulativevolume;

        public CumulativeVolume(ddfplus.CumulativeVolume cumulativevolume)
        {
            this.cumulativevolume = cumulativevolume;
        }                

        #region ICumulativeVolume Members

        /// <summary>
        /// Converted to a new SYSTEMTIME on each read, the same way as the other timestamps here.
        /// </summary>
        public SYSTEMTIME Date
        {
            get 
            {
                SYSTEMTIME ret = new SYSTEMTIME();
                ret.FromDateTime(cumulativevolume.Date);
                return ret;
            }
        }

        public ushort Increment
        {
            get { return cumulativevolume.Increment; }
        }

        public float Last
        {
            get { return cumulativevolume.Last; }
        }

        public uint LastSize
        {
            get { return cumulativevolume.LastSize; }
        }

        public uint LastVolume
        {
            get { return cumulativevolume.LastVolume; }
        }

        public byte[] Source
        {
            get { return cumulativevolume.Source; }
        }

        public string Symbol
        {
            get { return cumulativevolume.Symbol; }
        }

        public char Unitcode
        {
            get { return cumulativevolume.Unitcode; }
        }

        /// <summary>
        /// Copies the collection's keys through an ArrayList into a new float array on every read,
        /// so changing the returned array never touches the wrapped data. An empty collection gives
        /// an empty array. ToArray(typeof(float)) throws if any key is not a float.
        /// </summary>
        public float[] Keys
        {
            get
            {
                System.Collections.ArrayList arrList = new System.Collections.ArrayList();
                arrList.AddRange(cumulativevolume.Values.Keys);        
                
                return (float[]) arrList.ToArray(typeof(float));        
            }
        }

        /// <summary>
        /// Builds a new uint array from the collection's values on every read, in the same way as
        /// Keys. ToArray(typeof(uint)) throws if any value is not a uint.
        /// </summary>
        public uint[] Values
        {
            get
            {
                System.Collections.ArrayList arrList = new System.Collections.ArrayList();
                arrList.AddRange(cumulativevolume.Values.Values);

                return (uint[])arrList.ToArray(typeof(uint));
            }
        }

        #endregion
    }

    /// <summary>
    /// Read-only view over a ddfplus Quote. Only Sessions and Timestamp build new objects; every
    /// other property returns the wrapped value directly.
    /// </summary>
    public class Quote : IQuote
    {
        ddfplus.Quote quote;
        
        public Quote(ddfplus.Quote quote)
        {
            this.quote = quote;
        }

        #region IQuote Members

        public float Ask
        {
            get { return quote.Ask; }
        }

        public uint AskSize
        {
            get { return quote.AskSize; }
        }

        public float Bid
        {
            get { return quote.Bid; }
        }

        public uint BidSize
        {
            get { return quote.BidSize; }
        }

        public float Change
        {
            get { return quote.Change; }
        }

        public char Element
        {
            get { return quote.Element; }
        }

        public char Exchange
        {
            get { return quote.Exchange; }
        }

        public string ExchangeCode
        {
            get { return quote.ExchangeCode; }
        }

        public string ExchangeName
        {
            get { return quote.ExchangeName; }
        }

        public char Modifier
        {
            get { return quote.Modifier; }
        }

        /// <summary>
        /// Numeric cast from the library's permission enum. The bridge PERMISSIONS enum must keep
        /// the same underlying values.
        /// </summary>
        public PERMISSIONS Permission
        {
            get 
            {
                return (PERMISSIONS)quote.Permission; 
            }
        }

        public char Record
        {
            get { return quote.Record; }
        }

        public byte[] Source
        {
            get { return quote.Source; }
        }

        public char Subrecord
        {
            get { return quote.Subrecord; }
        }

        public string Symbol
        {
            get { return quote.Symbol; }
        }

        public SYSTEMTIME Timestamp
        {
            get 
            { 
                SYSTEMTIME ret = new SYSTEMTIME(); 
                ret.FromDateTime(quote.Timestamp);
                return ret;
            }
        }

        public char Unitcode
        {
            get { return quote.Unitcode; }
        }

        /// <summary>
        /// Returns a new SessionCollection wrapper over the quote's sessions on every read.
        /// </summary>
        public ISessionCollection Sessions
        {
            get 
            {
                return new SessionCollection(quote.Sessions);
            }
        }

        #endregion
    }

    /// <summary>
    /// Read-only view over one ddfplus Session. Its properties read the wrapped session when
    /// called.
    /// </summary>
    public class Session : ISession
    {
        ddfplus.Session session;

        public Session(ddfplus.Session session)
        {
            this.session = session;
        }

        #region ISession Members

        public float Change
        {
            get { return session.Change; }
        }

        public float Close1
        {
            get { return session.Close1; }
        }

        public float Close2
        {
            get { return session.Close2; }
        }

        public ushort Day
        {
            get { return session.Day; }
        }

        public float High
        {
            get { return session.High; }
        }

        public float Last
        {
            get { return session.Last; }
        }

        public uint LastSize
        {
            get { return session.LastSize; }
        }

        public float Low
        {
            get { return session.Low; }
        }

        public float Open1
        {
            get { return session.Open1; }
        }

        public float Open2
        {
            get { return session.Open2; }
        }

        public uint OpenInterest
        {
            get { return session.OpenInterest; }
        }

        public float Previous
        {
            get { return session.Previous; }
        }

        public string TickTrend
        {
            get { return session.TickTrend; }
        }

        public SYSTEMTIME Timestamp
        {
            get 
            {
                SYSTEMTIME ret = new SYSTEMTIME();
                ret.FromDateTime(session.Timestamp);
                return ret;
            }
        }

        public string TradeSession
        {
            get { return session.TradeSession; }
        }

        public uint Volume
        {
            get { return session.Volume; }
        }

        /// <summary>
        /// Casts the bridge flag to ddfplus.SESSIONFLAGS by number and looks it up in the session's
        /// Flags indexer. The two enums must stay numerically aligned.
        /// </summary>
        public char GetSessionFlag(SESSIONFLAGS flag)
        {
            return session.Flags[(global::ddfplus.SESSIONFLAGS)flag];
        }

        #endregion               
    }

    /// <summary>
    /// Read-only view over a ddfplus BookQuote, with the price and size ladders for each side.
    /// </summary>
    public class BookQuote : IBookQuote
    {
        global::ddfplus.BookQuote bookquote;
        
        public BookQuote(ddfplus.BookQuote bookquote)
        {
            this.bookquote = bookquote;
        }

        #region IBookQuote Members

        /// <summary>
        /// The price and size arrays are returned exactly as the wrapped object hands them back.
        /// Unlike CumulativeVolume.Keys, no copy is made here.
        /// </summary>
        public float[] AskPrices
        {
            get { return bookquote.AskPrices; }
        }

        public uint[] AskSizes
        {
            get { return bookquote.AskSizes; }
        }

        public float[] BidPrices
        {
            get { return bookquote.BidPrices; }
        }

        public uint[] BidSizes
        {
            get { return bookquote.BidSizes; }
        }

        public byte[] Source
        {
            get { return bookquote.Source; }
        }

        public string Symbol
        {
            get { return bookquote.Symbol; }
        }

        /// <summary>
        /// A new SYSTEMTIME is built from the book's DateTime on each read.
        /// </summary>
        public SYSTEMTIME Timestamp
        {
            get 
            {
                SYSTEMTIME ret = new SYSTEMTIME();
                ret.FromDateTime(bookquote.Timestamp);
                return ret;
            }
        }

        public char Unitcode
        {
            get { return bookquote.Unitcode; }
        }

        #endregion
    }

    /// <summary>
    /// Holds the settings for one historical request as plain fields. HistoricalResponse inherits
    /// this class and copies a request's values through the copy constructor.
    /// </summary>
    public class HistoricalRequestDetails
    {
        /// <summary>
        /// A new request starts as a tick request with Interval 1, CSV format, sort order NONE,
        /// Timeout 30 and both GZip and Deflate on. Every other field starts as null, zero or
        /// false.
        /// </summary>
        private string _Symbol;
        private PERIOD _Period = PERIOD.TICK;
        private short _Interval = 1;
        private int _RecordCount;
        private string _SessionFilter;
        private SYSTEMTIME _StartDate;
        private bool _UseStartDate;
        private SYSTEMTIME _EndDate;
        private bool _UseEndDate;
        private FORMAT _Format = FORMAT.CSV;
        private SORTORDER _SortOrder = SORTORDER.NONE;
        private ushort _Timeout = 30;
        private uint _ServerBuffer;
        private bool _GZip = true;
        private bool _Deflate = true;
        private bool _FormT;
        private bool _CheckTimestamp;

        public HistoricalRequestDetails()
        {
        }

        /// <summary>
        /// Copies every property from src one by one. A property added to this class must also be
        /// added here, or HistoricalResponse objects built from a request silently lose it. Passing
        /// null for src throws NullReferenceException on the first read.
        /// </summary>
        public HistoricalRequestDetails(HistoricalRequestDetails src)
        {
            this.Symbol = src.Symbol;
            this.Period = src.Period;
            this.Interval = src.Interval;
            this.RecordCount = src.RecordCount;
            this.SessionFilter = src.SessionFilter;
            this.StartDate = src.StartDate;
            this.UseStartDate = src.UseStartDate;
            this.EndDate = src.EndDate;
            this.UseEndDate = src.UseEndDate;
            this.Format = src.Format;
            this.SortOrder = src.SortOrder;
            this.Timeout = src.Timeout;
            this.ServerBuffer = src.ServerBuffer;
            this.GZip = src.GZip;
            this.Deflate = src.Deflate;
            this.FormT = src.FormT;
            this.CheckTimestamp = src.CheckTimestamp;
        }

        #region IHistoricalRequestDetails Members

        public string Symbol
        {
            get
            {
                return _Symbol;
            }
            set
            {
                _Symbol = value;
            }
        }

        public PERIOD Period
        {
            get
            {
                return _Period;
            }
            set
            {
                _Period = value;
            }
        }

        public short Interval
        {
            get
            {
                return _Interval;
            }
            set
            {
                _Interval = value;
            }
        }

        public int RecordCount
        {
            get
            {
                return _RecordCount;
            }
            set
            {
                _RecordCount = value;
            }
        }

        public string SessionFilter
        {
            get
            {
                return _SessionFilter;
            }
            set
            {
                _SessionFilter = value;
            }
        }     

        public SYSTEMTIME StartDate
        {
            get
            {
                return _StartDate;
            }
            set
            {
                _StartDate = value;
            }
        }

        public bool UseStartDate
        {
            get
            {
                return _UseStartDate;
            }
            set
            {
                _UseStartDate = value;
            }
        }

        public SYSTEMTIME EndDate
        {
            get
            {
                return _EndDate;
            }
            set
            {
                _EndDate = value;
            }
        }

        public bool UseEndDate
        {
            get
            {
                return _UseEndDate;
            }
            set
            {
                _UseEndDate = value;
            }
        }

        public FORMAT Format
        {
            get
            {
                return _Format;
            }
            set
            {
                _Format = value;
            }
        }

        public SORTORDER SortOrder
        {
            get
            {
                return _SortOrder;
            }
            set
            {
                _SortOrder = value;
            }
        }

        public ushort Timeout
        {
            get
            {
                return _Timeout;
            }
            set
            {
                _Timeout = value;
            }
        }

        public uint ServerBuffer
        {
            get
            {
                return _ServerBuffer;
            }
            set
            {
                _ServerBuffer = value;
            }
        }

        public bool GZip
        {
            get
            {
                return _GZip;
            }
            set
            {
                _GZip = value;
            }
        }

        public bool Deflate
        {
            get
            {
                return _Deflate;
            }
            set
            {
                _Deflate = value;
            }
        }

        public bool FormT
        {
            get
            {
                return _FormT;
            }
            set
            {
                _FormT = value;
            }
        }

        public bool CheckTimestamp
        {
            get
            {
                return _CheckTimestamp;
            }
            set
            {
                _CheckTimestamp = value;
            }
        }
        #endregion
    }
}
