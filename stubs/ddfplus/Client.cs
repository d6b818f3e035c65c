/*
 * Stands in for the vendor's ddfplus client library: one subscriber of the shared Connection. It
 * keeps its own Symbols, Exchanges and Filter; setting Symbols or Exchanges raises SymbolsChanged
 * and has the Connection connect, if it has not yet, and send the new subscription. The Connection
 * raises this client's events for the feed lines of its symbols or exchanges.
 */
using System;
using System.Linq;

namespace ddfplus
{
    public class Client
    {
        public delegate void ErrorEventHandler(object sender, ErrorEventArgs e);
        public delegate void NewBookQuoteEventHandler(object sender, NewBookQuoteEventArgs e);
        public delegate void NewMessageEventHandler(object sender, NewMessageEventArgs e);
        public delegate void NewOHLCQuoteEventHandler(object sender, NewOHLCQuoteEventArgs e);
        public delegate void NewQuoteEventHandler(object sender, NewQuoteEventArgs e);
        public delegate void NewTimestampEventHandler(object sender, NewTimestampEventArgs e);

        public event ErrorEventHandler Error;
        public event NewBookQuoteEventHandler NewBookQuote;
        public event NewMessageEventHandler NewMessage;
        public event NewOHLCQuoteEventHandler NewOHLCQuote;
        public event NewQuoteEventHandler NewQuote;
        public event NewTimestampEventHandler NewTimestamp;
        public event EventHandler SymbolsChanged;

        private string symbols;
        private string exchanges;

        public Client()
        {
            Connection.Register(this);
        }

        /// <summary>
        /// Comma-separated symbols, such as "ESZ6,AAPL".
        /// </summary>
        public string Symbols
        {
            get { return symbols; }
            set
            {
                symbols = value;
                Subscribe();
            }
        }

        /// <summary>
        /// Comma-separated exchange codes, such as "C,Q": every symbol of those exchanges.
        /// </summary>
        public string Exchanges
        {
            get { return exchanges; }
            set
            {
                exchanges = value;
                Subscribe();
            }
        }

        public FILTER Filter { get; set; }

        public Quote GetQuote(string symbol)
        {
            return Connection.GetQuote(symbol);
        }

        public BookQuote GetBookQuote(string symbol)
        {
            return Connection.GetBookQuote(symbol);
        }

        public CumulativeVolume GetCumulativeVolume(string symbol)
        {
            return Connection.GetCumulativeVolume(symbol);
        }

        private void Subscribe()
        {
            if (SymbolsChanged != null)
                SymbolsChanged(this, EventArgs.Empty);
            Connection.Subscribe();
        }

        /// <summary>
        /// A line with no symbol, such as a timestamp, is for every client.
        /// </summary>
        internal bool Wants(string symbol, string exchange)
        {
            return symbol.Length == 0 || Connection.Split(symbols).Contains(symbol) || Connection.Split(exchanges).Contains(exchange);
        }

        internal void RaiseError(DDFPERROR error, string description)
        {
            if (Error != null)
                Error(this, new ErrorEventArgs { Error = error, Description = description });
        }

        internal void RaiseNewMessage(byte[] message, DateTime timestamp)
        {
            if (NewMessage != null)
                NewMessage(this, new NewMessageEventArgs { Message = message, Timestamp = timestamp });
        }

        internal void RaiseNewQuote(Quote quote)
        {
            if (NewQuote != null)
                NewQuote(this, new NewQuoteEventArgs { Quote = quote });
        }

        internal void RaiseNewBookQuote(BookQuote bookQuote)
        {
            if (NewBookQuote != null)
                NewBookQuote(this, new NewBookQuoteEventArgs { BookQuote = bookQuote });
        }

        internal void RaiseNewOHLCQuote(OHLCQuote ohlcQuote)
        {
            if (NewOHLCQuote != null)
                NewOHLCQuote(this, new NewOHLCQuoteEventArgs { OHLCQuote = ohlcQuote });
        }

        internal void RaiseNewTimestamp(DateTime timestamp)
        {
            if (NewTimestamp != null)
                NewTimestamp(this, new NewTimestampEventArgs { Timestamp = timestamp });
        }

        public class ErrorEventArgs : EventArgs
        {
            public DDFPERROR Error { get; internal set; }
            public string Description { get; internal set; }
        }

        public class NewBookQuoteEventArgs : EventArgs
        {
            public BookQuote BookQuote { get; internal set; }
        }

        public class NewMessageEventArgs : EventArgs
        {
            public byte[] Message { get; internal set; }
            /// <summary>When the line arrived.</summary>
            public DateTime Timestamp { get; internal set; }
        }

        public class NewOHLCQuoteEventArgs : EventArgs
        {
            public OHLCQuote OHLCQuote { get; internal set; }
        }

        public class NewQuoteEventArgs : EventArgs
        {
            public Quote Quote { get; internal set; }
        }

        public class NewTimestampEventArgs : EventArgs
        {
            public DateTime Timestamp { get; internal set; }
        }
    }
}
