/*
 * Gives a COM client its own ddfplus Client and relays that client's events to the
 * IQuoteStreamConnectionEvents listeners subscribed here. The constructor wires seven Client
 * events to private handlers. Each handler walks the listener list in subscription order, passes
 * this connection as the sender, wraps library objects in bridge wrappers and turns DateTime
 * values into SYSTEMTIME. Exchanges, Filter and Symbols set on this object go straight to its
 * Client. The Get methods wrap that Client's current quote, book or volume for a symbol.
 */
using System;
using System.Collections.Generic;
using ddfplus;

namespace DDFPBridge
{
    public class QuoteStreamConnection : IQuoteStreamConnection
    {
        private Client client;
        /// <summary>
        /// Behaves like QuoteStream's list: duplicates are allowed and are called once per entry,
        /// and Remove drops only the first match.
        /// </summary>
        private List<IQuoteStreamConnectionEvents> listeners = new List<IQuoteStreamConnectionEvents>();
                
        public QuoteStreamConnection()
        {
            // The Client is created and all its handlers are attached once, in the constructor.
            // Every event this Client raises therefore goes to this object's listeners.
            client  = new Client();
            client.Error += new Client.ErrorEventHandler(OnError);
            client.NewBookQuote += new Client.NewBookQuoteEventHandler(OnNewBookQuote);
            client.NewMessage += new Client.NewMessageEventHandler(OnNewMessage);
            client.NewOHLCQuote += new Client.NewOHLCQuoteEventHandler(OnNewOHLCQuote);
            client.NewQuote += new Client.NewQuoteEventHandler(OnNewQuote);
            client.NewTimestamp += new Client.NewTimestampEventHandler(OnNewTimestamp);
            client.SymbolsChanged += new EventHandler(OnSymbolChanged);
        }

        private void OnError(object sender, Client.ErrorEventArgs e)
        {
            foreach (IQuoteStreamConnectionEvents listener in listeners)
                listener.Error(this, (DDFPERROR)e.Error, e.Description);
        }

        private void OnNewBookQuote(object sender, Client.NewBookQuoteEventArgs e)
        {
            // A new BookQuote wrapper is made for each listener, so listeners never share a
            // wrapper object, though all of them read the same library book.
            foreach (IQuoteStreamConnectionEvents listener in listeners)
                listener.NewBookQuote(this, new BookQuote(e.BookQuote));
        }

        private void OnNewMessage(object sender, Client.NewMessageEventArgs e)
        {
            foreach (IQuoteStreamConnectionEvents listener in listeners)
            {
                // The SYSTEMTIME is built inside the loop, so each listener gets its own value for
                // the same message time.
                SYSTEMTIME ts = new SYSTEMTIME();
                ts.FromDateTime(e.Timestamp);
                listener.NewMessage(this, ts, e.Message);
            }
        }

        private void OnNewOHLCQuote(object sender, Client.NewOHLCQuoteEventArgs e)
        {
            foreach (IQuoteStreamConnectionEvents listener in listeners)
                listener.NewOHLCQuote(this, new OHLCQuote(e.OHLCQuote));
        }

        private void OnNewQuote(object sender, Client.NewQuoteEventArgs e)
        {
            foreach (IQuoteStreamConnectionEvents listener in listeners)
                listener.NewQuote(this, new Quote(e.Quote));
        }

        private void OnNewTimestamp(object sender, Client.NewTimestampEventArgs e)
        {
            foreach (IQuoteStreamConnectionEvents listener in listeners)
            {
                SYSTEMTIME ts = new SYSTEMTIME();
                ts.FromDateTime(e.Timestamp);
                listener.NewTimestamp(this, ts);
            }
        }

        private void OnSymbolChanged(object sender, EventArgs e)
        {
            foreach (IQuoteStreamConnectionEvents listener in listeners)
                listener.SymbolsChanged(this);
        }
        #region IQuoteStreamConnection Members

        public string Exchanges
        {
            get
            {
                return client.Exchanges;
            }
            set
            {
                client.Exchanges = value;
            }
        }

        /// <summary>
        /// Casts by underlying number in both directions. The bridge FILTER and ddfplus.FILTER
        /// enums must keep matching values.
        /// </summary>
        public FILTER Filter
        {
            get
            {
                return (FILTER)client.Filter;
            }
            set
            {
                client.Filter = (ddfplus.FILTER)value;
            }
        }

        public string Symbols
        {
            get
            {
                return client.Symbols;
            }
            set
            {
                client.Symbols = value;
            }
        }

        public IBookQuote GetBookQuote(string symbol)
        {
            return new BookQuote(client.GetBookQuote(symbol));
        }

        public ICumulativeVolume GetCumulativeVolume(string symbol)
        {
            return new CumulativeVolume(client.GetCumulativeVolume(symbol));
        }

        public IQuote GetQuote(string symbol)
        {
            return new Quote(client.GetQuote(symbol));
        }

        /// <summary>
        /// Subscribing or unsubscribing from inside one of the callbacks above changes the list
        /// during its foreach, and List's enumerator then throws InvalidOperationException.
        /// </summary>
        public void Subscribe(IQuoteStreamConnectionEvents events)
        {
            listeners.Add(events);
        }

        public void Unsubscribe(IQuoteStreamConnectionEvents events)
        {
            listeners.Remove(events);
        }

        #endregion
    }
}
