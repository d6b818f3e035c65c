/*
 * Stands in for the vendor's ddfplus client library: the cached market data objects, each built
 * or updated from one feed line of this stand-in's own format (see stubs/data/feed.csv). A quote
 * keeps the current (Combined) and the previous session; trades update the Combined session and
 * the symbol's cumulative volume.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ddfplus
{
    /// <summary>
    /// Builds and updates cached market data objects from comma-split feed lines, with prices
    /// parsed as float and sizes as uint in the invariant culture. A Quote reads the first field as
    /// a four-character code and branches on its first character: a P line settles the previous
    /// session and seeds the combined session's previous close and open interest, a T line passes
    /// one trade to the combined session, and a Q line sets the best bid and ask. After any line
    /// the Quote copies the combined session's change. A session treats zero volume as no trade
    /// yet, so the first trade sets open, high and low. BookQuote and OHLCQuote take all their
    /// values from one line in their constructors. CumulativeVolume adds up a session's last trade
    /// size at that trade's price.
    /// </summary>
    public enum PERMISSIONS
    {
        Unknown,
        RealTime,
        RealTimeSnapshot,
        Delayed
    }

    public enum SESSIONS
    {
        Combined,
        Previous
    }

    public enum SESSIONFLAGS
    {
        None,
        Session,
        Open,
        High,
        Low,
        Last
    }

    internal static class Field
    {
        internal static float Price(string text)
        {
            return float.Parse(text, CultureInfo.InvariantCulture);
        }

        internal static uint Size(string text)
        {
            return uint.Parse(text, CultureInfo.InvariantCulture);
        }
    }

    public class Quote
    {
        private readonly SessionCollection sessions = new SessionCollection();

        internal Quote(string symbol)
        {
            Symbol = symbol;
        }

        public string Symbol { get; private set; }
        public float Ask { get; private set; }
        public uint AskSize { get; private set; }
        public float Bid { get; private set; }
        public uint BidSize { get; private set; }
        public float Change { get; private set; }
        public char Exchange { get; private set; }
        public string ExchangeCode { get; private set; }
        public string ExchangeName { get; private set; }
        public PERMISSIONS Permission { get; private set; }
        public char Unitcode { get; private set; }
        public DateTime Timestamp { get; private set; }
        /// <summary>The last line applied: its bytes, and the four characters of its code.</summary>
        public byte[] Source { get; private set; }
        public char Record { get; private set; }
        public char Subrecord { get; private set; }
        public char Element { get; private set; }
        public char Modifier { get; private set; }
        public ISessionCollection Sessions
        {
            get { return sessions; }
        }

        /// <summary>
        /// P: the previous session and the symbol's details; T: a trade; Q: best bid and ask.
        /// </summary>
        internal void Update(string[] f, DateTime time, byte[] source)
        {
            string code = f[0].PadRight(4);
            Record = code[0];
            Subrecord = code[1];
            Element = code[2];
            Modifier = code[3];
            Exchange = f[2][0];
            Timestamp = time;
            Source = source;
            Session combined = sessions[SESSIONS.Combined];
            if (Record == 'P')
            {
                ExchangeCode = f[4];
                ExchangeName = f[5];
                Unitcode = f[6][0];
                Permission = Enum.Parse<PERMISSIONS>(f[7]);
                sessions[SESSIONS.Previous].Settle(time, Field.Price(f[8]), Field.Price(f[9]), Field.Price(f[10]), Field.Price(f[11]), Field.Size(f[12]), Field.Size(f[13]));
                combined.Previous = Field.Price(f[11]);
                combined.OpenInterest = Field.Size(f[13]);
            }
            else if (Record == 'T')
                combined.Trade(f[4][0], Field.Price(f[5]), Field.Size(f[6]), time);
            else if (Record == 'Q')
            {
                Bid = Field.Price(f[4]);
                BidSize = Field.Size(f[5]);
                Ask = Field.Price(f[6]);
                AskSize = Field.Size(f[7]);
            }
            Change = combined.Change;
        }
    }

    public interface ISessionCollection
    {
        string[] Names { get; }
        Session this[SESSIONS session] { get; }
        Session this[string name] { get; }
    }

    internal class SessionCollection : ISessionCollection
    {
        private readonly Session[] sessions = { new Session(), new Session() };

        public string[] Names
        {
            get { return Enum.GetNames<SESSIONS>(); }
        }

        public Session this[SESSIONS session]
        {
            get { return sessions[(int)session]; }
        }

        /// <summary>An unknown name throws ArgumentException.</summary>
        public Session this[string name]
        {
            get { return this[Enum.Parse<SESSIONS>(name, true)]; }
        }
    }

    public class Session
    {
        private DateTime opened;

        internal Session()
        {
            Flags = Enum.GetValues<SESSIONFLAGS>().ToDictionary(f => f, f => ' ');
            TickTrend = "";
            TradeSession = "";
        }

        public float Change { get; private set; }
        public float Close1 { get; private set; }
        public float Close2 { get; private set; }
        public ushort Day { get; private set; }
        public float High { get; private set; }
        public float Last { get; private set; }
        public uint LastSize { get; private set; }
        public float Low { get; private set; }
        /// <summary>Open1 and Open2 are the lowest and highest trade of the first minute.</summary>
        public float Open1 { get; private set; }
        public float Open2 { get; private set; }
        public uint OpenInterest { get; internal set; }
        /// <summary>The close of the session before.</summary>
        public float Previous { get; internal set; }
        /// <summary>"+", "-" or "=": the last trade against the one before, or the previous close.</summary>
        public string TickTrend { get; private set; }
        public DateTime Timestamp { get; private set; }
        public string TradeSession { get; private set; }
        public uint Volume { get; private set; }
        /// <summary>For Session, the last trade's session character; for Open, High, Low and Last,
        /// the session character of the trade that set it; ' ' where nothing set it.</summary>
        public Dictionary<SESSIONFLAGS, char> Flags { get; private set; }

        internal void Settle(DateTime time, float open, float high, float low, float close, uint volume, uint openInterest)
        {
            Timestamp = time;
            Day = (ushort)time.Day;
            Open1 = Open2 = open;
            High = high;
            Low = low;
            Last = Close1 = Close2 = close;
            Volume = volume;
            OpenInterest = openInterest;
        }

        internal void Trade(char session, float price, uint size, DateTime time)
        {
            float before = Volume == 0 ? Previous : Last;
            TickTrend = price > before ? "+" : price < before ? "-" : "=";
            if (Volume == 0)
            {
                opened = time;
                Open1 = Open2 = High = Low = price;
                Flags[SESSIONFLAGS.Open] = Flags[SESSIONFLAGS.High] = Flags[SESSIONFLAGS.Low] = session;
            }
            else if (time < opened.AddMinutes(1))
            {
                Open1 = Math.Min(Open1, price);
                Open2 = Math.Max(Open2, price);
            }
            if (price > High)
            {
                High = price;
                Flags[SESSIONFLAGS.High] = session;
            }
            if (price < Low)
            {
                Low = price;
                Flags[SESSIONFLAGS.Low] = session;
            }
            Last = price;
            LastSize = size;
            Volume += size;
            Change = Last - Previous;
            Flags[SESSIONFLAGS.Last] = Flags[SESSIONFLAGS.Session] = session;
            TradeSession = session.ToString();
            Timestamp = time;
            Day = (ushort)time.Day;
        }
    }

    public class BookQuote
    {
        /// <summary>f[4] holds the bids and f[5] the asks, each as "price:size" pairs apart by
        /// spaces, best first.</summary>
        internal BookQuote(string[] f, DateTime time, byte[] source, char unitcode)
        {
            Symbol = f[1];
            Timestamp = time;
            Source = source;
            Unitcode = unitcode;
            string[][] bids = f[4].Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(l => l.Split(':')).ToArray();
            string[][] asks = f[5].Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(l => l.Split(':')).ToArray();
            BidPrices = bids.Select(l => Field.Price(l[0])).ToArray();
            BidSizes = bids.Select(l => Field.Size(l[1])).ToArray();
            AskPrices = asks.Select(l => Field.Price(l[0])).ToArray();
            AskSizes = asks.Select(l => Field.Size(l[1])).ToArray();
        }

        public float[] AskPrices { get; private set; }
        public uint[] AskSizes { get; private set; }
        public float[] BidPrices { get; private set; }
        public uint[] BidSizes { get; private set; }
        public byte[] Source { get; private set; }
        public string Symbol { get; private set; }
        public DateTime Timestamp { get; private set; }
        public char Unitcode { get; private set; }
    }

    public class OHLCQuote
    {
        /// <summary>f[4] is the interval in minutes, then open, high, low, close, volume and open
        /// interest.</summary>
        internal OHLCQuote(string[] f, DateTime time, char unitcode)
        {
            Symbol = f[1];
            Timestamp = time;
            Day = (ushort)time.Day;
            Unitcode = unitcode;
            Interval = Field.Size(f[4]);
            Open = Field.Price(f[5]);
            High = Field.Price(f[6]);
            Low = Field.Price(f[7]);
            Close = Field.Price(f[8]);
            Volume = Field.Size(f[9]);
            OpenInterest = Field.Size(f[10]);
        }

        public float Close { get; private set; }
        public ushort Day { get; private set; }
        public float High { get; private set; }
        public uint Interval { get; private set; }
        public float Low { get; private set; }
        public float Open { get; private set; }
        public uint OpenInterest { get; private set; }
        public string Symbol { get; private set; }
        public DateTime Timestamp { get; private set; }
        public char Unitcode { get; private set; }
        public uint Volume { get; private set; }
    }

    public class CumulativeVolume
    {
        internal CumulativeVolume(string symbol, char unitcode)
        {
            Symbol = symbol;
            Unitcode = unitcode;
            Values = new SortedDictionary<float, uint>();
        }

        public DateTime Date { get; private set; }
        /// <summary>How many trades have been added.</summary>
        public ushort Increment { get; private set; }
        public float Last { get; private set; }
        public uint LastSize { get; private set; }
        public uint LastVolume { get; private set; }
        public byte[] Source { get; private set; }
        public string Symbol { get; private set; }
        public char Unitcode { get; private set; }
        /// <summary>Volume traded at each price.</summary>
        public SortedDictionary<float, uint> Values { get; private set; }

        internal void Add(Session trade, byte[] source)
        {
            Values[trade.Last] = Values.GetValueOrDefault(trade.Last) + trade.LastSize;
            Last = trade.Last;
            LastSize = trade.LastSize;
            LastVolume += trade.LastSize;
            Increment++;
            Date = trade.Timestamp.Date;
            Source = source;
        }
    }
}
