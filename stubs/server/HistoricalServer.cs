/*
 * Stands in for the vendor's historical data server. It answers the GET that the stand-in ddfplus
 * Request sends from ticks.csv, minutes.csv and daily.csv: the rows of the symbol within start and
 * end, ticks of the sessions in sessionfilter, minute bars merged to interval minutes (Form-T bars
 * only with formt or formtminutes), latest minutes as the bars of the symbol's newest day, daily
 * bars merged to weeks or months for those data kinds, sorted by order and cut to maxrecords, as
 * CSV or XML. normalizetimestamps gives ticks that share a second one millisecond apiece. An empty
 * user name or password gets 403.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace StandInServer
{
    /// <summary>
    /// Loads the three CSV files once, at construction, into in-memory Tick and Bar records,
    /// skipping blank lines, lines that start with '#', and the header row. Start runs a single
    /// background thread that takes one HTTP request at a time. For each request, Answer filters
    /// and shapes the rows as (time, values) pairs, Merge groups bars under a period key, and Reply
    /// writes the body. Any exception thrown while answering is turned into a 400 that carries its
    /// message. Stop closes the listener, and the next GetContext call then ends the serving loop.
    /// </summary>
    public class HistoricalServer
    {
        private record Tick(string Symbol, DateTime Time, char Session, decimal Price, int Size);

        private record Bar(string Symbol, DateTime Time, decimal Open, decimal High, decimal Low, decimal Close, long Volume, int OpenInterest, bool FormT);

        private readonly HttpListener listener = new HttpListener();
        private readonly List<Tick> ticks;
        private readonly List<Bar> minutes;
        private readonly List<Bar> daily;

        public HistoricalServer(string dataFolder, int port)
        {
            ticks = Rows(dataFolder, "ticks.csv").Select(f => new Tick(f[0], Time(f[1]), f[2][0], Number(f[3]), int.Parse(f[4]))).ToList();
            minutes = Rows(dataFolder, "minutes.csv").Select(f => new Bar(f[0], Time(f[1]), Number(f[2]), Number(f[3]), Number(f[4]), Number(f[5]), long.Parse(f[6]), 0, f[7] == "1")).ToList();
            daily = Rows(dataFolder, "daily.csv").Select(f => new Bar(f[0], Time(f[1]), Number(f[2]), Number(f[3]), Number(f[4]), Number(f[5]), long.Parse(f[6]), int.Parse(f[7]), false)).ToList();
            listener.Prefixes.Add(string.Format("http://localhost:{0}/", port));
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
        }

        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private static IEnumerable<string[]> Rows(string dataFolder, string file)
        {
            return File.ReadAllLines(Path.Combine(dataFolder, file)).Where(l => l.Length > 0 && l[0] != '#').Skip(1).Select(l => l.Split(','));
        }

        private static DateTime Time(string text)
        {
            return DateTime.Parse(text, CultureInfo.InvariantCulture);
        }

        private static decimal Number(string text)
        {
            return decimal.Parse(text, CultureInfo.InvariantCulture);
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    return;
                }
                try
                {
                    Answer(context);
                }
                catch (Exception e)
                {
                    Reply(context, 400, e.Message);
                }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            NameValueCollection q = context.Request.QueryString;
            if (string.IsNullOrEmpty(q["username"]) || string.IsNullOrEmpty(q["password"]))
            {
                Reply(context, 403, "A user name and a password are required");
                return;
            }
            string kind = q["kind"];
            string symbol = q["symbol"];
            DateTime start = q["start"] == null ? DateTime.MinValue : DateTime.ParseExact(q["start"], "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            DateTime end = q["end"] == null ? DateTime.MaxValue : DateTime.ParseExact(q["end"], "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            int interval = q["interval"] == null ? 1 : int.Parse(q["interval"]);

            string[] columns;
            List<(DateTime Time, string[] Values)> rows;
            if (kind == "ticks")
            {
                string sessions = q["sessionfilter"] ?? "";
                List<Tick> found = ticks.Where(t => t.Symbol == symbol && t.Time >= start && t.Time <= end && (sessions.Length == 0 || sessions.Contains(t.Session))).ToList();
                if (q["normalizetimestamps"] == "true")
                    for (int i = 1; i < found.Count; i++)
                        if (found[i].Time == found[i - 1].Time.AddMilliseconds(-found[i - 1].Time.Millisecond))
                            found[i] = found[i] with { Time = found[i - 1].Time.AddMilliseconds(1) };
                columns = new[] { "timestamp", "day", "session", "price", "size" };
                rows = found.Select(t => (t.Time, new[] { Stamp(t.Time), t.Time.Day.ToString(), t.Session.ToString(), Text(t.Price), t.Size.ToString() })).ToList();
            }
            else if (kind == "minutes" || kind == "nearbyminutes" || kind == "formtminutes" || kind == "latestminutes")
            {
                bool formT = q["formt"] == "true" || kind == "formtminutes";
                IEnumerable<Bar> found = minutes.Where(b => b.Symbol == symbol);
                if (kind == "latestminutes")
                {
                    DateTime newest = found.Select(b => b.Time.Date).DefaultIfEmpty().Max();
                    found = found.Where(b => b.Time.Date == newest);
                }
                else
                    found = found.Where(b => b.Time >= start && b.Time <= end && (formT || !b.FormT));
                columns = new[] { "symbol", "timestamp", "day", "open", "high", "low", "close", "volume" };
                rows = Merge(found, t => interval <= 1 ? t : t.Date.AddMinutes((int)t.TimeOfDay.TotalMinutes / interval * interval)).Select(b => (b.Time, BarValues(b, false))).ToList();
            }
            else if (kind == "eod")
            {
                string data = q["data"] ?? "daily";
                Func<DateTime, DateTime> period = data.StartsWith("weekly") ? t => t.AddDays(-(((int)t.DayOfWeek + 6) % 7))
                    : data.StartsWith("monthly") ? t => new DateTime(t.Year, t.Month, 1) : t => t;
                columns = new[] { "symbol", "timestamp", "day", "open", "high", "low", "close", "volume", "openinterest" };
                rows = Merge(daily.Where(b => b.Symbol == symbol && b.Time >= start && b.Time <= end), period).Select(b => (b.Time, BarValues(b, true))).ToList();
            }
            else
                throw new ArgumentException("Unknown kind: " + kind);

            if (q["order"] == "asc")
                rows = rows.OrderBy(r => r.Time).ToList();
            else if (q["order"] == "desc")
                rows = rows.OrderByDescending(r => r.Time).ToList();
            int maxRecords = q["maxrecords"] == null ? 0 : int.Parse(q["maxrecords"]);
            if (maxRecords > 0)
                rows = rows.Take(maxRecords).ToList();

            string body;
            if (q["format"] == "xml")
                body = new XElement("records", rows.Select(r => new XElement("record", columns.Select((c, i) => new XAttribute(c, r.Values[i]))))).ToString();
            else
                body = string.Join("\n", new[] { string.Join(",", columns) }.Concat(rows.Select(r => string.Join(",", r.Values)))) + "\n";
            Reply(context, 200, body);
        }

        /// <summary>
        /// One bar for each period, in the order the periods first appear: the first open, the
        /// highest high, the lowest low, the last close and open interest, the volumes added up.
        /// </summary>
        private static IEnumerable<Bar> Merge(IEnumerable<Bar> bars, Func<DateTime, DateTime> period)
        {
            return bars.GroupBy(b => period(b.Time)).Select(g => new Bar(g.First().Symbol, g.Key, g.First().Open, g.Max(b => b.High),
                g.Min(b => b.Low), g.Last().Close, g.Sum(b => b.Volume), g.Last().OpenInterest, g.Any(b => b.FormT)));
        }

        private static string[] BarValues(Bar b, bool openInterest)
        {
            string[] values = { b.Symbol, Stamp(b.Time), b.Time.Day.ToString(), Text(b.Open), Text(b.High), Text(b.Low), Text(b.Close), b.Volume.ToString() };
            return openInterest ? values.Append(b.OpenInterest.ToString()).ToArray() : values;
        }

        private static string Stamp(DateTime time)
        {
            return time.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture);
        }

        private static string Text(decimal number)
        {
            return number.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Compresses with gzip or deflate where the client accepts it.
        /// </summary>
        private static void Reply(HttpListenerContext context, int status, string body)
        {
            HttpListenerResponse response = context.Response;
            response.StatusCode = status;
            response.ContentType = "text/plain; charset=utf-8";
            string accepted = context.Request.Headers["Accept-Encoding"] ?? "";
            Stream output = response.OutputStream;
            if (accepted.Contains("gzip"))
            {
                response.AddHeader("Content-Encoding", "gzip");
                output = new GZipStream(output, CompressionLevel.Fastest);
            }
            else if (accepted.Contains("deflate"))
            {
                response.AddHeader("Content-Encoding", "deflate");
                output = new ZLibStream(output, CompressionLevel.Fastest);
            }
            using (output)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                output.Write(bytes, 0, bytes.Length);
            }
            response.Close();
        }
    }
}
