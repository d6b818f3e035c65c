/*
 * QuoteStream and the connections it opens, as a COM client uses them, against the stand-in feed
 * of stubs/data/feed.csv. The link and the cache are shared static state, so these tests run one
 * after another in this one class; each closes the link when done. The listener lists are not
 * guarded against the feed's thread, so listeners are added before a link opens.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;
using static System.FormattableString;

namespace DDFPBridge.Tests
{
    public class QuoteStreamTests : IClassFixture<ServerFixture>, IDisposable
    {
        private readonly ServerFixture server;
        /// <summary>
        /// Each test gets its own instance, which reads the connection settings that the
        /// constructor writes through a different instance, because those settings are shared.
        /// </summary>
        private readonly QuoteStream stream = new QuoteStream();

        public QuoteStreamTests(ServerFixture server)
        {
            this.server = server;
            // A throwaway instance writes the settings, and `stream` and any later instance then
            // read the same server, port, user and password. ClearCache empties quotes kept from
            // an earlier test, so the cache checks start from nothing.
            QuoteStream settings = new QuoteStream();
            settings.Server = "localhost";
            // The fixture starts the feed on port 0, so this is the port the OS picked for it. It
            // is cast because Port takes a ushort.
            settings.Port = (ushort)server.Feed.Port;
            settings.UserName = "demo";
            settings.Password = "secret";
            settings.ClearCache();
        }

        public void Dispose()
        {
            // xUnit calls this after every test, whether it passed or failed, so a timed-out or
            // failed assertion still shuts the link before the next test.
            stream.Close();
        }

        /// <summary>Writes down every callback with the values it carried at that moment.</summary>
        private class Recorder : IQuoteStreamEvents, IQuoteStreamConnectionEvents
        {
            /// <summary>
            /// Callbacks arrive on the feed's thread while the test reads on its own thread, so Add
            /// and Events both lock this list.
            /// </summary>
            private readonly List<string> events = new List<string>();

            private void Add(string e)
            {
                lock (events)
                    events.Add(e);
            }

            /// <summary>
            /// Returns a copy taken under the lock, holding only events whose text starts with
            /// kind, so the caller can enumerate it while callbacks keep adding. With no kind
            /// given, every event is returned.
            /// </summary>
            public string[] Events(string kind = "")
            {
                lock (events)
                    return events.Where(e => e.StartsWith(kind)).ToArray();
            }

            /// <summary>
            /// Recorded as previous&gt;new, for example "Status Connecting&gt;Connected".
            /// </summary>
            public void StatusChange(IQuoteStream quotestream, STATUS newstatus, STATUS previousstatus) { Add("Status " + previousstatus + ">" + newstatus); }
            public void Error(IQuoteStreamConnection connection, DDFPERROR error, string description) { Add("Error " + error); }
            /// <summary>
            /// Only the first bid and ask levels are written. Invariant formatting keeps '.' as the
            /// decimal mark, so "6021.5" compares equal in any culture.
            /// </summary>
            public void NewBookQuote(IQuoteStreamConnection connection, IBookQuote b) { Add(Invariant($"Book {b.Symbol} {b.BidPrices[0]} {b.AskPrices[0]}")); }
            /// <summary>
            /// The raw bytes are decoded as ASCII so tests can match a whole feed line by its
            /// prefix.
            /// </summary>
            public void NewMessage(IQuoteStreamConnection connection, SYSTEMTIME timestamp, byte[] message) { Add("Message " + Encoding.ASCII.GetString(message)); }
            public void NewOHLCQuote(IQuoteStreamConnection connection, OHLCQuote q) { Add(Invariant($"Bar {q.Symbol} {q.Open} {q.Close} {q.Volume}")); }
            /// <summary>
            /// Holds the record type, the bid and the last price of the Combined session.
            /// </summary>
            public void NewQuote(IQuoteStreamConnection connection, IQuote q) { Add(Invariant($"Quote {q.Symbol} {q.Record} {q.Bid} {q.Sessions.GetSession(SESSIONS.Combined).Last}")); }
            public void NewTimestamp(IQuoteStreamConnection connection, SYSTEMTIME t) { Add(Invariant($"Timestamp {t.wHour}:{t.wMinute}")); }
            /// <summary>
            /// Writes down the connection's symbol list as it stands when the callback fires.
            /// </summary>
            public void SymbolsChanged(IQuoteStreamConnection connection) { Add("SymbolsChanged " + connection.Symbols); }
        }

        /// <summary>
        /// Polls the condition on the test thread every 20 ms. After 15 seconds it fails through
        /// Assert instead of hanging the run.
        /// </summary>
        private static void WaitFor(Func<bool> done)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(watch.ElapsedMilliseconds < 15000, "timed out");
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// The recorder is subscribed before any caller sets Symbols, so it is in place before the
        /// feed sends anything for this connection.
        /// </summary>
        private IQuoteStreamConnection Open(Recorder recorder)
        {
            IQuoteStreamConnection connection = stream.Open();
            connection.Subscribe(recorder);
            return connection;
        }

        [Fact]
        public void SettingsAreSharedAndStatusChangesReachListeners()
        {
            QuoteStream other = new QuoteStream();
            stream.Mode = CONNECTIONMODE.TCPClient;
            stream.AutoClose = true;
            stream.Changed = true;
            stream.DataTimeout = 45;
            // Values written through `stream` are read back through `other`, which shows that the
            // settings are shared.
            Assert.Equal(("localhost", (ushort)server.Feed.Port, "demo", "secret"), (other.Server, other.Port, other.UserName, other.Password));
            Assert.Equal((CONNECTIONMODE.TCPClient, true, true, 45u), (other.Mode, other.AutoClose, other.Changed, other.DataTimeout));

            Recorder recorder = new Recorder();
            other.Subscribe(recorder);
            Recorder disposed = new Recorder();
            QuoteStream gone = new QuoteStream();
            gone.Subscribe(disposed);
            // `gone` is disposed before the link opens. The check on `disposed` at the end shows
            // that its listener hears none of the statuses that follow.
            gone.Dispose();
            // The connection is opened through `stream`, yet the status listener on `other` hears
            // its changes, and `other.Close()` ends it.
            IQuoteStreamConnection connection = Open(recorder);
            connection.Symbols = "ESZ6";
            WaitFor(() => recorder.Events("Message").Length == 12);
            other.Close();
            int messages = recorder.Events("Message").Length;
            // The count is taken after Close and checked again 300 ms later, which shows that no
            // message arrives once the link is closed.
            Thread.Sleep(300);

            Assert.Equal(messages, recorder.Events("Message").Length);
            string[] statuses = recorder.Events("Status");
            // Only the new value of the first change is pinned. The three changes after it must
            // match exactly and in order, ending in Disconnected after Close.
            Assert.EndsWith(">Connecting", statuses[0]);
            Assert.Equal(new[] { "Status Connecting>Connected", "Status Connected>Disconnecting", "Status Disconnecting>Disconnected" }, statuses.Skip(1));
            Assert.Empty(disposed.Events());
        }

        [Fact]
        public void FeedLinesArriveAsCallbacksWithTheirValues()
        {
            Recorder recorder = new Recorder();
            IQuoteStreamConnection connection = Open(recorder);
            connection.Filter = FILTER.Unfiltered;
            connection.Symbols = "ESZ6";
            // Eight quotes are the last callbacks to finish; the 12 messages are checked right
            // after.
            WaitFor(() => recorder.Events("Quote").Length == 8);

            Assert.Equal(FILTER.Unfiltered, connection.Filter);
            Assert.Equal(12, recorder.Events("Message").Length);
            Assert.StartsWith("Message P0S0,ESZ6,C,2026-12-17T08:00:00", recorder.Events("Message")[0]);
            // The 12 messages account for 8 Quote, 2 Timestamp, 1 Book and 1 Bar callbacks, in
            // feed order. SymbolsChanged comes first, from setting Symbols, and needs no feed
            // line.
            Assert.Equal(new[]
            {
                "SymbolsChanged ESZ6",
                "Quote ESZ6 P 0 0",
                "Timestamp 8:30",
                "Quote ESZ6 T 0 6022",
                "Quote ESZ6 Q 6021.75 6022",
                "Quote ESZ6 T 6021.75 6022.5",
                "Quote ESZ6 T 6021.75 6021.75",
                "Book ESZ6 6021.5 6021.75",
                "Timestamp 8:31",
                "Bar ESZ6 6022 6021.75 12",
                "Quote ESZ6 T 6021.75 6023.25",
                "Quote ESZ6 T 6021.75 6022.5",
                "Quote ESZ6 T 6021.75 6022.5"
            }, recorder.Events().Where(e => !e.StartsWith("Message") && !e.StartsWith("Status")));
        }

        [Fact]
        public void OnlyTheAskedForSymbolsAndExchangesArrive()
        {
            Recorder apple = new Recorder();
            Recorder cme = new Recorder();
            IQuoteStreamConnection forApple = Open(apple);
            IQuoteStreamConnection forCme = Open(cme);
            forApple.Symbols = "AAPL";
            // One connection filters by symbol and the other by exchange, both on the same shared
            // link.
            forCme.Exchanges = "C";
            // the link opened for AAPL, so cme may miss the first lines: wait for the last ones
            WaitFor(() => apple.Events("Book AAPL").Length == 1 && cme.Events("Message T0L0,ESZ6,C,2026-12-17T08:31:41").Length == 1);
            // Gives late callbacks time to land before the exact counts below are taken.
            Thread.Sleep(300);

            // Every quote heard by the AAPL connection is for AAPL.
            Assert.Equal(new[] { "AAPL" }, apple.Events("Quote").Select(e => e.Split(' ')[1]).Distinct());
            Assert.Equal(7, apple.Events("Message").Length);
            Assert.Contains("Quote ESZ6 T 6021.75 6022.5", cme.Events("Quote"));
            // The exchange filter lets through only ESZ6 and NQZ6 quotes.
            Assert.All(cme.Events("Quote"), e => Assert.Matches("^Quote (ESZ6|NQZ6) ", e));
        }

        [Fact]
        public void CachedQuoteBookAndVolumeOnTheStreamAndTheConnection()
        {
            Recorder recorder = new Recorder();
            IQuoteStreamConnection connection = Open(recorder);
            connection.Symbols = "ESZ6";
            // Once all 12 lines have arrived, the cache holds the final state for ESZ6.
            WaitFor(() => recorder.Events("Message").Length == 12);

            IQuote quote = stream.GetQuote("ESZ6");
            // The expected Change of 0.75 matches Last 6022.5 less Previous 6021.75, both asserted
            // below.
            Assert.Equal(("CME", 'C', PERMISSIONS.RealTime, 0.75f), (quote.ExchangeCode, quote.Exchange, quote.Permission, quote.Change));
            Assert.Equal((6021.75f, 12u, 6022f, 9u), (quote.Bid, quote.BidSize, quote.Ask, quote.AskSize));
            Assert.Equal(new[] { "Combined", "Previous" }, quote.Sessions.Names);
            // The stream and the connection read the same cached quote, so either one can be
            // asked.
            ISession combined = connection.GetQuote("ESZ6").Sessions.GetSession(SESSIONS.Combined);
            Assert.Equal((6021.75f, 6022.5f, 6023.25f, 6021.75f, 6022.5f, 2u, 25u), (combined.Open1, combined.Open2, combined.High, combined.Low, combined.Last, combined.LastSize, combined.Volume));
            Assert.Equal((6021.75f, "=", "R", 'R'), (combined.Previous, combined.TickTrend, combined.TradeSession, combined.GetSessionFlag(SESSIONFLAGS.High)));
            ISession previous = quote.Sessions.GetSession("Previous");
            Assert.Equal((6010.25f, 6032.5f, 5998f, 6021.75f, 1523400u), (previous.Open1, previous.High, previous.Low, previous.Close1, previous.Volume));
            Assert.Equal(6032.5f, quote.Sessions.GetSession(SESSIONS.Previous).High);

            IBookQuote book = connection.GetBookQuote("ESZ6");
            Assert.Equal(new[] { 6021.5f, 6021.25f, 6021f }, book.BidPrices);
            Assert.Equal(new[] { 9u, 17u, 25u }, book.AskSizes);

            // The stream and the connection must give the same cumulative volume.
            foreach (ICumulativeVolume volume in new[] { stream.GetCumulativeVolume("ESZ6"), connection.GetCumulativeVolume("ESZ6") })
            {
                Assert.Equal(new[] { 6021.75f, 6022f, 6022.5f, 6023.25f }, volume.Keys);
                // The sizes at each price sum to 4+5+10+6 = 25, which matches LastVolume here and
                // the Combined Volume asserted above.
                Assert.Equal(new[] { 4u, 5u, 10u, 6u }, volume.Values);
                Assert.Equal((25u, 6022.5f, (ushort)6), (volume.LastVolume, volume.Last, volume.Increment));
            }
        }

        /// <summary>
        /// An error reaches every connection, so each case listens with a new recorder.
        /// </summary>
        private string[] Connect(Action before, Action<Recorder> after, int events)
        {
            // Each case gets a new recorder, because an earlier recorder already holds its own
            // error.
            Recorder recorder = new Recorder();
            // The stream-level subscription hears status changes, while the Open call below
            // subscribes the same recorder to the connection's errors.
            stream.Subscribe(recorder);
            // Runs before Open, so the changed setting applies to the link that this call opens.
            before();
            Open(recorder).Symbols = "ESZ6";
            after(recorder);
            // Waits for exactly one error before the entries are read.
            WaitFor(() => recorder.Events("Error").Length == 1);
            // Unsubscribes so the status changes of later cases do not reach this recorder.
            stream.Unsubscribe(recorder);
            // Keeps only the last `events` status and error entries, which drops earlier ones such
            // as a change into Connecting.
            return recorder.Events().Where(e => e.StartsWith("Status") || e.StartsWith("Error")).TakeLast(events).ToArray();
        }

        [Fact]
        public void EachErrorKindComesWithItsStatusChange()
        {
            Assert.Equal(new[] { "Status Connecting>Error", "Error ConnectionFailure" },
                Connect(() => stream.Port = (ushort)ServerFixture.FreePort(), r => { }, 2));

            // Puts the real port back so the next case reaches the feed and fails at login
            // instead.
            stream.Port = (ushort)server.Feed.Port;
            Assert.Equal(new[] { "Status Connecting>Error", "Error ServerLockout" },
                Connect(() => stream.Password = "", r => { }, 2));

            // A second feed server on its own OS-chosen port, so stopping it leaves the fixture's
            // feed running.
            StandInServer.FeedServer leaving = new StandInServer.FeedServer(ServerFixture.Data, 0);
            leaving.Start();
            // Restores the password so the login to `leaving` succeeds.
            stream.Password = "secret";
            Assert.Equal(new[] { "Status Connecting>Connected", "Status Connected>Disconnected", "Error UnexpectedDisconnection" },
                Connect(() => stream.Port = (ushort)leaving.Port, r =>
                {
                    // The server is stopped only after Connected, so the drop is reported as
                    // Connected>Disconnected with UnexpectedDisconnection, not through
                    // Disconnecting.
                    WaitFor(() => r.Events("Status Connecting>Connected").Length == 1);
                    leaving.Stop();
                }, 3));
        }

        [Fact]
        public void ClearCacheEmptiesItAndRefreshUserInfoLogsInAgain()
        {
            Recorder recorder = new Recorder();
            Open(recorder).Symbols = "ESZ6";
            WaitFor(() => recorder.Events("Message").Length == 12);
            Assert.Equal("ESZ6", stream.GetQuote("ESZ6").Symbol);

            stream.ClearCache();
            // After ClearCache, reading a member of the lookup result throws, so cleared quotes
            // and volumes come back null.
            Assert.Throws<NullReferenceException>(() => stream.GetQuote("ESZ6").Symbol);
            Assert.Throws<NullReferenceException>(() => stream.GetCumulativeVolume("ESZ6").Last);

            stream.Password = "";
            // Logs in again with the empty password. The resulting error reaches the recorder on
            // the connection that is still open.
            stream.RefreshUserInfo();
            WaitFor(() => recorder.Events("Error").Length == 1);
            Assert.Equal("Error ServerLockout", recorder.Events("Error")[0]);
        }

        [Fact]
        public void ListenersAddedTwiceHearTwiceAndUnsubscribedOnesNoMore()
        {
            Recorder twice = new Recorder();
            Recorder gone = new Recorder();
            stream.Subscribe(twice);
            // A second Subscribe of the same listener adds it again instead of being ignored.
            stream.Subscribe(twice);
            stream.Subscribe(gone);
            stream.Unsubscribe(gone);
            IQuoteStreamConnection connection = Open(twice);
            // The recorder is now on the connection twice: once from Open and once here.
            connection.Subscribe(twice);
            connection.Subscribe(gone);
            connection.Unsubscribe(gone);
            connection.Symbols = "AAPL";
            // AAPL gives 7 messages, and two subscriptions make that 14.
            WaitFor(() => twice.Events("Message").Length == 14);

            Assert.Empty(gone.Events());
            Assert.Equal(2, twice.Events("SymbolsChanged").Length);
            // Status changes come through the stream-level subscriptions, of which there are two.
            Assert.Equal(2, twice.Events("Status Connecting>Connected").Length);
        }
    }
}
