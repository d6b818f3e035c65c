/*
 * Stands in for the vendor's ddfplus client library: the historical download classes. A Request
 * does an HTTP GET of Server with its settings as query parameters and parses the CSV or XML
 * answer into records of its own kind. The query and answer formats are this stand-in's own,
 * shared with stubs/server.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Xml.Linq;

namespace ddfplus.Historical.Client
{
    /// <summary>
    /// In the bridge's PERIOD order, which casts its numbers 0 to 8 to this enum.
    /// </summary>
    public enum EODData
    {
        Daily,
        DailyNearest,
        DailyContinue,
        Weekly,
        WeeklyNearest,
        WeeklyContinue,
        Monthly,
        MonthlyNearest,
        MonthlyContinue
    }

    public enum DownloadFormat
    {
        CSV,
        XML
    }

    public enum SortOrder
    {
        NONE,
        ASC,
        DESC
    }

    public abstract class Request
    {
        public string Server { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Symbol { get; set; }
        /// <summary>Seconds; 0 waits without end.</summary>
        public ushort Timeout { get; set; }
        public DateTime? Start { get; set; }
        public DateTime? End { get; set; }
        public DownloadFormat DownloadFormat { get; set; }
        public uint ServerBufferSize { get; set; }
        public bool GZip { get; set; }
        public bool Deflate { get; set; }
        public int MaxRecords { get; set; }
        public SortOrder SortOrder { get; set; }
        /// <summary>Extra settings, each sent as one more query parameter.</summary>
        public Dictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        /// <summary>
        /// Downloads and parses the records. A failing HTTP answer throws HttpRequestException with
        /// the server's status and text.
        /// </summary>
        public List<IRecord> GetResponse()
        {
            Dictionary<string, string> query = new Dictionary<string, string>
            {
                ["kind"] = Kind,
                ["symbol"] = Symbol,
                ["username"] = Username,
                ["password"] = Password,
                ["maxrecords"] = MaxRecords.ToString(CultureInfo.InvariantCulture),
                ["order"] = SortOrder.ToString().ToLowerInvariant(),
                ["format"] = DownloadFormat.ToString().ToLowerInvariant(),
                ["buffer"] = ServerBufferSize.ToString(CultureInfo.InvariantCulture)
            };
            if (Start.HasValue)
                query["start"] = Start.Value.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            if (End.HasValue)
                query["end"] = End.Value.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            AddParameters(query);
            foreach (KeyValuePair<string, object> property in Properties)
                query[property.Key] = Convert.ToString(property.Value, CultureInfo.InvariantCulture).ToLowerInvariant();

            string uri = Server + (Server.Contains('?') ? "&" : "?")
                + string.Join("&", query.Select(p => p.Key + "=" + Uri.EscapeDataString(p.Value ?? "")));

            HttpClientHandler handler = new HttpClientHandler();
            handler.AutomaticDecompression = (GZip ? DecompressionMethods.GZip : DecompressionMethods.None)
                | (Deflate ? DecompressionMethods.Deflate : DecompressionMethods.None);
            using (HttpClient http = new HttpClient(handler))
            {
                http.Timeout = Timeout == 0 ? System.Threading.Timeout.InfiniteTimeSpan : TimeSpan.FromSeconds(Timeout);
                using (HttpResponseMessage answer = http.GetAsync(uri).GetAwaiter().GetResult())
                {
                    string body = answer.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    if (!answer.IsSuccessStatusCode)
                        throw new HttpRequestException(string.Format("{0} {1}: {2}", (int)answer.StatusCode, answer.ReasonPhrase, body.Trim()), null, answer.StatusCode);
                    return Parse(body).Select(CreateRecord).ToList();
                }
            }
        }

        /// <summary>
        /// CSV: a header line of field names, then one line a record. XML: one element a record
        /// under the root, its fields as attributes.
        /// </summary>
        private IEnumerable<Dictionary<string, string>> Parse(string body)
        {
            if (DownloadFormat == DownloadFormat.XML)
                return XDocument.Parse(body).Root.Elements()
                    .Select(e => e.Attributes().ToDictionary(a => a.Name.LocalName, a => a.Value));

            string[] lines = body.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();
            if (lines.Length == 0)
                return Enumerable.Empty<Dictionary<string, string>>();
            string[] names = lines[0].Split(',');
            return lines.Skip(1).Select(l => l.Split(','))
                .Select(values => names.Zip(values, (n, v) => new { n, v }).ToDictionary(x => x.n, x => x.v));
        }

        internal abstract string Kind { get; }

        internal virtual void AddParameters(Dictionary<string, string> query)
        {
        }

        internal abstract IRecord CreateRecord(Dictionary<string, string> fields);
    }

    public class MinuteRequest : Request
    {
        public short Interval { get; set; }
        /// <summary>Includes the Form-T (extended hours) bars.</summary>
        public bool FormT { get; set; }

        internal override string Kind { get { return "minutes"; } }

        internal override void AddParameters(Dictionary<string, string> query)
        {
            query["interval"] = Interval.ToString(CultureInfo.InvariantCulture);
            query["formt"] = FormT ? "true" : "false";
        }

        internal override IRecord CreateRecord(Dictionary<string, string> fields)
        {
            return new MinuteRecord(fields);
        }
    }

    public class NearbyMinuteRequest : MinuteRequest
    {
        internal override string Kind { get { return "nearbyminutes"; } }
    }

    public class FormTMinuteRequest : MinuteRequest
    {
        internal override string Kind { get { return "formtminutes"; } }
    }

    public class TickRequest : Request
    {
        /// <summary>Session characters to keep, such as "GR"; empty keeps every session.</summary>
        public string SessionFilter { get; set; }

        internal override string Kind { get { return "ticks"; } }

        internal override void AddParameters(Dictionary<string, string> query)
        {
            query["sessionfilter"] = SessionFilter ?? "";
        }

        internal override IRecord CreateRecord(Dictionary<string, string> fields)
        {
            return new TickRecord(fields);
        }
    }

    public class LatestMinutesRequest : Request
    {
        public short Interval { get; set; }

        internal override string Kind { get { return "latestminutes"; } }

        internal override void AddParameters(Dictionary<string, string> query)
        {
            query["interval"] = Interval.ToString(CultureInfo.InvariantCulture);
        }

        internal override IRecord CreateRecord(Dictionary<string, string> fields)
        {
            return new IntradayRecord(fields);
        }
    }

    public class EODRequest : Request
    {
        private EODData data;

        public EODRequest(EODData data)
        {
            this.data = data;
        }

        internal override string Kind { get { return "eod"; } }

        internal override void AddParameters(Dictionary<string, string> query)
        {
            query["data"] = data.ToString().ToLowerInvariant();
        }

        internal override IRecord CreateRecord(Dictionary<string, string> fields)
        {
            return new EODRecord(fields);
        }
    }

    public interface IRecord
    {
        byte Day { get; }
        DateTime Timestamp { get; }
    }

    public interface ITick : IRecord
    {
        float Price { get; }
        char Session { get; }
        int Size { get; }
    }

    public interface IMinute : IRecord
    {
        float Open { get; }
        float High { get; }
        float Low { get; }
        float Close { get; }
        int Volume { get; }
    }

    public interface IIntradayRecord : IMinute
    {
        string Symbol { get; }
    }

    /// <summary>
    /// Not an IMinute, so that HistoricalRecord.Create does not take a daily bar for a minute bar.
    /// </summary>
    public interface IEODRecord : IRecord
    {
        float Open { get; }
        float High { get; }
        float Low { get; }
        float Close { get; }
        int Volume { get; }
        string Symbol { get; }
        int OpenInterest { get; }
    }

    internal abstract class Record : IRecord
    {
        protected Record(Dictionary<string, string> fields)
        {
            Day = byte.Parse(fields["day"], CultureInfo.InvariantCulture);
            Timestamp = DateTime.Parse(fields["timestamp"], CultureInfo.InvariantCulture);
        }

        public byte Day { get; private set; }
        public DateTime Timestamp { get; private set; }

        protected static float ReadFloat(Dictionary<string, string> fields, string name)
        {
            return float.Parse(fields[name], CultureInfo.InvariantCulture);
        }

        protected static int ReadInt(Dictionary<string, string> fields, string name)
        {
            return int.Parse(fields[name], CultureInfo.InvariantCulture);
        }
    }

    internal class TickRecord : Record, ITick
    {
        public TickRecord(Dictionary<string, string> fields) : base(fields)
        {
            Price = ReadFloat(fields, "price");
            Session = fields["session"][0];
            Size = ReadInt(fields, "size");
        }

        public float Price { get; private set; }
        public char Session { get; private set; }
        public int Size { get; private set; }
    }

    /// <summary>
    /// The prices and volume of a minute or end-of-day bar.
    /// </summary>
    internal abstract class BarRecord : Record
    {
        protected BarRecord(Dictionary<string, string> fields) : base(fields)
        {
            Open = ReadFloat(fields, "open");
            High = ReadFloat(fields, "high");
            Low = ReadFloat(fields, "low");
            Close = ReadFloat(fields, "close");
            Volume = ReadInt(fields, "volume");
        }

        public float Open { get; private set; }
        public float High { get; private set; }
        public float Low { get; private set; }
        public float Close { get; private set; }
        public int Volume { get; private set; }
    }

    internal class MinuteRecord : BarRecord, IMinute
    {
        public MinuteRecord(Dictionary<string, string> fields) : base(fields)
        {
        }
    }

    internal class IntradayRecord : MinuteRecord, IIntradayRecord
    {
        public IntradayRecord(Dictionary<string, string> fields) : base(fields)
        {
            Symbol = fields["symbol"];
        }

        public string Symbol { get; private set; }
    }

    internal class EODRecord : BarRecord, IEODRecord
    {
        public EODRecord(Dictionary<string, string> fields) : base(fields)
        {
            Symbol = fields["symbol"];
            OpenInterest = ReadInt(fields, "openinterest");
        }

        public string Symbol { get; private set; }
        public int OpenInterest { get; private set; }
    }
}
