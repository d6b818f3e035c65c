/*
 * HistoricalRequest as a COM client uses it, against the stand-in server and stubs/data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using Xunit;

namespace DDFPBridge.Tests
{
    public class HistoricalRequestTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture server;

        /// <summary>
        /// xUnit passes in the same fixture instance for every test in this class, so the server is
        /// started only once.
        /// </summary>
        public HistoricalRequestTests(ServerFixture server)
        {
            this.server = server;
        }

        private HistoricalRequest Request(string symbol, PERIOD period)
        {
            HistoricalRequest request = new HistoricalRequest();
            request.Server = server.HistoricalUrl;
            request.UserName = "demo";
            request.Password = "secret";
            request.Symbol = symbol;
            request.Period = period;
            return request;
        }

        /// <summary>
        /// Seconds are always zero, so the times the tests ask for have minute precision.
        /// </summary>
        private static SYSTEMTIME Time(int year, int month, int day, int hour = 0, int minute = 0)
        {
            SYSTEMTIME st = new SYSTEMTIME();
            st.FromDateTime(new DateTime(year, month, day, hour, minute, 0));
            return st;
        }

        /// <summary>
        /// Converts back to DateTime, so results can be compared with plain DateTime values.
        /// </summary>
        private static DateTime Date(SYSTEMTIME st)
        {
            return SYSTEMTIME.ToDateTime(st);
        }

        /// <summary>
        /// Downloads the data and casts each record to T; if T is the wrong record type for the
        /// period, the cast throws InvalidCastException.
        /// </summary>
        private static List<T> Fetch<T>(HistoricalRequest request)
        {
            IHistoricalResponse response;
            request.GetResponse(out response);
            return Records<T>(response);
        }

        /// <summary>Walks GetRecords with Next the way a COM client does.</summary>
        private static List<T> Records<T>(IHistoricalResponse response)
        {
            IEnumUnknown records = response.GetRecords();
            List<T> list = new List<T>();
            object record;
            uint fetched;
            // Each call asks for exactly one record, and the loop ends at the first call that
            // reports a fetched count other than 1. Past the end, fetched is 0, as
            // EnumeratorFetchesOneAtATimeSkipsAndResets shows; batches of two throw, so they are
            // not used.
            for (records.Next(1, out record, out fetched); fetched == 1; records.Next(1, out record, out fetched))
                list.Add((T)record);
            return list;
        }

        [Fact]
        public void TicksOfTheFilteredSessions()
        {
            HistoricalRequest request = Request("ESZ6", PERIOD.TICK);
            // Only ticks whose session character appears in the filter are returned, because the
            // server checks each tick's session with Contains on the filter text.
            request.SessionFilter = "R";

            List<HistoricalTickRecord> ticks = Fetch<HistoricalTickRecord>(request);

            // No sort order is set, so the prices come back in the server's row order.
            Assert.Equal(new[] { 6021.75f, 6022f, 6022.25f, 6022f, 6022.5f }, ticks.Select(t => t.Price));
            Assert.All(ticks, t => Assert.Equal('R', t.Session));
            Assert.Equal(12, ticks[0].Size);
            Assert.Equal(17, ticks[0].Day);
            // The milliseconds stay zero because CheckTimestamp is left unset here.
            Assert.Equal(new DateTime(2026, 12, 17, 8, 30, 0), Date(ticks[0].Timestamp));
        }

        [Fact]
        public void MinuteBarsMergedToTheInterval()
        {
            HistoricalRequest request = Request("AAPL", PERIOD.MINUTE);
            // The server maps each minute of the day to minutes / interval * interval. For
            // example, 08:30 is minute 510 and gives 510; 08:31 is 511 and gives 510 as well, so
            // both join the 08:30 bar; 08:32 is 512 and starts a new bar.
            request.Interval = 2;
            request.StartDate = Time(2026, 12, 16);
            request.UseStartDate = true;
            // The server's end is inclusive and compares full timestamps, so 23:59 keeps all of
            // that day's minutes, where midnight would keep almost none.
            request.EndDate = Time(2026, 12, 16, 23, 59);
            request.UseEndDate = true;

            List<HistoricalMinuteRecord> bars = Fetch<HistoricalMinuteRecord>(request);

            // 08:30 and 08:31 make one bar; the Form-T bars of 07:00 are left out
            Assert.Equal(new[] { new DateTime(2026, 12, 16, 8, 30, 0), new DateTime(2026, 12, 16, 8, 32, 0) }, bars.Select(b => Date(b.Timestamp)));
            Assert.Equal(235.96f, bars[0].Open);
            Assert.Equal(236.01f, bars[0].High);
            Assert.Equal(235.88f, bars[0].Low);
            Assert.Equal(235.91f, bars[0].Close);
            // The merged bar's volume is the sum of the two minute volumes.
            Assert.Equal(410200 + 288100, bars[0].Volume);
        }

        [Fact]
        public void LatestMinutesAreIntradayRecordsOfTheNewestDayWhateverTheDates()
        {
            HistoricalRequest request = Request("AAPL", PERIOD.LATESTMINUTES);
            // On the server, latestminutes ignores the start and end dates and keeps only the bars
            // of the symbol's newest date. A start date past every row therefore still returns the
            // four bars of the 17th.
            request.StartDate = Time(2030, 1, 1);
            request.UseStartDate = true;

            // The record type follows the period: LATESTMINUTES gives intraday records, whereas
            // MINUTE gives minute records.
            List<HistoricalIntradayRecord> bars = Fetch<HistoricalIntradayRecord>(request);

            Assert.Equal(4, bars.Count);
            Assert.All(bars, b => Assert.Equal("AAPL", b.Symbol));
            Assert.All(bars, b => Assert.Equal(17, b.Day));
            Assert.Equal(236.14f, bars[3].Close);
        }

        [Fact]
        public void EndOfDayBarsAndTheirMonthlyMerge()
        {
            List<HistoricalEODRecord> days = Fetch<HistoricalEODRecord>(Request("ESZ6", PERIOD.DAILY));
            // With no dates set, both requests cover every row the symbol has in the daily file.
            List<HistoricalEODRecord> months = Fetch<HistoricalEODRecord>(Request("ESZ6", PERIOD.MONTHLY));

            Assert.Equal(24, days.Count);
            Assert.Equal("ESZ6", days[0].Symbol);
            Assert.Equal(5940.5f, days[0].Open);
            Assert.Equal(2184000, days[0].OpenInterest);
            // Rebuilds the first monthly bar by hand from the daily bars of November, for
            // comparison.
            List<HistoricalEODRecord> november = days.Where(d => d.Timestamp.wMonth == 11).ToList();
            Assert.Equal(2, months.Count);
            // A monthly bar is dated the first of its month, because that date is the server's
            // grouping key.
            Assert.Equal(new DateTime(2026, 11, 1), Date(months[0].Timestamp));
            Assert.Equal(november.First().Open, months[0].Open);
            Assert.Equal(november.Max(d => d.High), months[0].High);
            Assert.Equal(november.Min(d => d.Low), months[0].Low);
            Assert.Equal(november.Last().Close, months[0].Close);
            Assert.Equal(november.Sum(d => d.Volume), months[0].Volume);
            Assert.Equal(november.Last().OpenInterest, months[0].OpenInterest);
        }

        [Fact]
        public void OptionsShapeTheDownloadAndTheResponseEchoesThem()
        {
            HistoricalRequest request = Request("ESZ6", PERIOD.DAILY);
            request.StartDate = Time(2026, 12, 1);
            request.UseStartDate = true;
            request.EndDate = Time(2026, 12, 10);
            request.UseEndDate = true;
            // The server sorts in descending order before it takes maxrecords. Of the days from 1
            // to 10 December, only the newest three, 10, 9 and 8, remain.
            request.RecordCount = 3;
            request.SortOrder = SORTORDER.DESC;
            // XML is parsed into the same record type as CSV.
            request.Format = FORMAT.XML;

            IHistoricalResponse response;
            request.GetResponse(out response);
            List<HistoricalEODRecord> days = Records<HistoricalEODRecord>(response);

            Assert.Equal(new[] { 10, 9, 8 }, days.Select(d => (int)d.Day));
            // The response carries back the settings of the request that produced it.
            Assert.Equal("ESZ6", response.Symbol);
            Assert.Equal(PERIOD.DAILY, response.Period);
            Assert.Equal(3, response.RecordCount);
            Assert.Equal(SORTORDER.DESC, response.SortOrder);
            Assert.Equal(FORMAT.XML, response.Format);
            Assert.True(response.UseStartDate);
            Assert.Equal(new DateTime(2026, 12, 10), Date(response.EndDate));

            request.UseStartDate = false;
            request.UseEndDate = false;
            request.SortOrder = SORTORDER.NONE;
            // RecordCount is still 3. With no sort order and no dates, the server keeps its row
            // order, so the first three rows are returned, the 16th, 17th and 18th.
            Assert.Equal(new[] { 16, 17, 18 }, Fetch<HistoricalEODRecord>(request).Select(d => (int)d.Day));
        }

        [Fact]
        public void PeriodPicksTheRequestKind()
        {
            HistoricalRequest request = Request("AAPL", PERIOD.MINUTE);
            request.StartDate = Time(2026, 12, 17);
            request.UseStartDate = true;
            // Without FormT, the Form-T bar of the 17th is left out; setting FormT adds it, which
            // gives four bars.
            Assert.Equal(3, Fetch<HistoricalMinuteRecord>(request).Count);
            request.FormT = true;
            Assert.Equal(4, Fetch<HistoricalMinuteRecord>(request).Count);
            request.FormT = false;
            // MINUTEFORMT returns the Form-T bar even though FormT is false.
            request.Period = PERIOD.MINUTEFORMT;
            Assert.Equal(4, Fetch<HistoricalMinuteRecord>(request).Count);
            request.Period = PERIOD.MINUTENEARBY;
            Assert.Equal(3, Fetch<HistoricalMinuteRecord>(request).Count);
            // The start date applies to ticks too, and with no session filter every session is
            // kept.
            request.Period = PERIOD.TICK;
            Assert.Equal(5, Fetch<HistoricalTickRecord>(request).Count);

            // WEEKLY is 3, cast to the weekly end-of-day data: one bar a week, dated its Monday
            request.UseStartDate = false;
            request.Period = PERIOD.WEEKLY;
            List<HistoricalEODRecord> weeks = Fetch<HistoricalEODRecord>(request);
            Assert.Equal(5, weeks.Count);
            // The weekly key steps back ((DayOfWeek + 6) % 7) days. For example, a Wednesday (3)
            // steps back (3 + 6) % 7 = 2 days to Monday, a Monday steps back 0 days, and a Sunday
            // (0) steps back 6 days.
            Assert.All(weeks, w => Assert.Equal(DayOfWeek.Monday, Date(w.Timestamp).DayOfWeek));
        }

        [Fact]
        public void SortOrderNoneKeepsTheServersOrderAndAnyOtherNumberSortsDescending()
        {
            HistoricalRequest request = Request("ESZ6", PERIOD.TICK);
            // The G session has three ticks, so the order of their sizes shows how the rows were
            // sorted.
            request.SessionFilter = "G";
            request.SortOrder = SORTORDER.ASC;
            Assert.Equal(new[] { 3, 1, 2 }, Fetch<HistoricalTickRecord>(request).Select(t => t.Size));
            request.SortOrder = (SORTORDER)7;
            Assert.Equal(new[] { 2, 3, 1 }, Fetch<HistoricalTickRecord>(request).Select(t => t.Size));
        }

        [Fact]
        public void CheckTimestampSpreadsTicksOfOneSecond()
        {
            HistoricalRequest request = Request("ESZ6", PERIOD.TICK);
            request.SessionFilter = "R";
            Assert.Equal(new[] { 0, 0, 0, 0, 0 }, Fetch<HistoricalTickRecord>(request).Select(t => (int)t.Timestamp.wMilliseconds));
            // The server gives a tick the previous tick's time plus one millisecond when its time
            // equals the previous tick's time cut to the whole second. It compares against the
            // already-adjusted previous tick, so three ticks at 08:30:00.000 become .000, .001 and
            // .002. The two later ticks fall in other seconds and keep 0.
            request.CheckTimestamp = true;
            Assert.Equal(new[] { 0, 1, 2, 0, 0 }, Fetch<HistoricalTickRecord>(request).Select(t => (int)t.Timestamp.wMilliseconds));
        }

        [Fact]
        public void EnumeratorFetchesOneAtATimeSkipsAndResets()
        {
            HistoricalRequest request = Request("ESZ6", PERIOD.TICK);
            request.SessionFilter = "G";
            IHistoricalResponse response;
            request.GetResponse(out response);
            IEnumUnknown records = response.GetRecords();
            object record;
            uint fetched;

            // Only one record can be asked for per call.
            Assert.Throws<NotImplementedException>(() => records.Next(2, out record, out fetched));
            // Skipping one record passes over the first tick, of size 3, so Next gives the tick of
            // size 1.
            records.Skip(1);
            records.Next(1, out record, out fetched);
            Assert.Equal(1u, fetched);
            Assert.Equal(1, ((HistoricalTickRecord)record).Size);
            // Skipping past the three ticks leaves nothing to fetch. Next then reports 0 fetched
            // and sets record to a boxed 0, not null.
            records.Skip(5);
            records.Next(1, out record, out fetched);
            Assert.Equal(0u, fetched);
            Assert.Equal(0, record);
            records.Reset();
            records.Next(1, out record, out fetched);
            Assert.Equal(3, ((HistoricalTickRecord)record).Size);
            // A fresh GetRecords call starts at the first record, wherever the other enumerator
            // stands.
            response.GetRecords().Next(1, out record, out fetched);
            Assert.Equal(3, ((HistoricalTickRecord)record).Size);
        }

        [Fact]
        public void EmptyRequiredFieldsThrowTheirHresultInOrder()
        {
            // Each step empties one more field, and the exception expected is always that of the
            // field just emptied. This shows the fields are checked in the order server, user
            // name, password, symbol.
            HistoricalRequest request = Request("", PERIOD.DAILY);
            IHistoricalResponse response;
            Assert.Equal((int)HRESULTS.E_SYMBOLISNULLOREMPTY, Assert.Throws<SymbolIsNullOrEmptyException>(() => request.GetResponse(out response)).ErrorCode);
            // A null password fails in the same way as an empty one.
            request.Password = null;
            Assert.Equal((int)HRESULTS.E_PASSWORDISNULLOREMPTY, Assert.Throws<PasswordIsNullOrEmptyException>(() => request.GetResponse(out response)).ErrorCode);
            request.UserName = "";
            Assert.Equal((int)HRESULTS.E_USERNAMEISNULLOREMPTY, Assert.Throws<UserNameIsNullOrEmptyException>(() => request.GetResponse(out response)).ErrorCode);
            request.Server = "";
            COMException e = Assert.Throws<ServerIsNullOrEmptyException>(() => request.GetResponse(out response));
            Assert.Equal(unchecked((int)0x8000FFFE), e.ErrorCode);
        }

        [Fact]
        public void AFailingDownloadThrows()
        {
            HistoricalRequest request = Request("ESZ6", PERIOD.DAILY);
            // Nothing listens on a free port, so the connection fails. Assert.Throws requires that
            // exact type, so the HttpRequestException reaches the caller as it is.
            request.Server = string.Format("http://localhost:{0}/historical/", ServerFixture.FreePort());
            IHistoricalResponse response;
            Assert.Throws<HttpRequestException>(() => request.GetResponse(out response));
        }

        /// <summary>
        /// Implements the library's record interface while being none of the record types that
        /// HistoricalRecord.Create handles.
        /// </summary>
        private class OtherRecord : global::ddfplus.Historical.Client.IRecord
        {
            public byte Day { get { return 1; } }
            public DateTime Timestamp { get { return DateTime.Today; } }
        }

        [Fact]
        public void AnUnknownRecordTypeThrowsWithItsName()
        {
            NotImplementedException e = Assert.Throws<NotImplementedException>(() => HistoricalRecord.Create(new OtherRecord()));
            // The exception message names the record's full type name.
            Assert.Contains(typeof(OtherRecord).FullName, e.Message);
        }
    }
}
