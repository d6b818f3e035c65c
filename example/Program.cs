/*
 * Does a COM client's part against the stand-in server (there is no COM here, so the classes are
 * created directly):
 *   history SYMBOL PERIOD [--server URL] [--user U] [--password P] [--start yyyy-MM-ddTHH:mm]
 *           [--end ...] [--count N] [--order ASC|DESC] [--format CSV|XML] [--interval N]
 *           [--sessions GR] [--formt] [--checktimestamp] [--skip N]
 *   stream SYMBOLS [--server HOST] [--port N] [--user U] [--password P] [--exchanges C,Q]
 *          [--filter Raw] [--seconds N]
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using DDFPBridge;

/// <summary>
/// Runs one of two command-line exercises against the bridge classes, chosen by the first argument.
/// The history path fills a HistoricalRequest from the options, calls GetResponse, then walks the
/// returned IEnumUnknown with Skip, Next and Reset. The stream path writes connection settings
/// through one QuoteStream, opens a connection from a second one, subscribes a Printer to both,
/// waits, and then reads quotes, books and volumes for each symbol. Both paths read the options
/// dictionary that Main fills, and both print objects through Describe, which reflects over their
/// properties.
/// </summary>
static class Program
{
    static Dictionary<string, string> options = new Dictionary<string, string>();

    static int Main(string[] args)
    {
        // An option followed by a value that does not start with "--" takes that value; otherwise
        // it becomes "true". For example, "--count 5 --formt" gives count=5 and formt=true. A
        // repeated option keeps its last value.
        for (int i = 2; i < args.Length; i++)
            options[args[i].TrimStart('-')] = i + 1 < args.Length && !args[i + 1].StartsWith("--") ? args[++i] : "true";
        if (args.Length >= 3 && args[0] == "history")
            return History(args[1], Enum.Parse<PERIOD>(args[2], true));
        if (args.Length >= 2 && args[0] == "stream")
            return Stream(args[1]);
        Console.WriteLine("usage: history SYMBOL PERIOD [--option value ...] | stream SYMBOLS [--option value ...]");
        return 2;
    }

    /// <summary>
    /// A bare flag is stored as "true", so passing one where a number is expected makes the
    /// caller's Parse throw FormatException.
    /// </summary>
    static string Option(string name, string otherwise)
    {
        return options.TryGetValue(name, out string value) ? value : otherwise;
    }

    static SYSTEMTIME Date(string text)
    {
        SYSTEMTIME st = new SYSTEMTIME();
        // The invariant culture makes parsing the same on every machine locale; text that does not
        // parse throws FormatException.
        st.FromDateTime(DateTime.Parse(text, CultureInfo.InvariantCulture));
        return st;
    }

    static int History(string symbol, PERIOD period)
    {
        HistoricalRequest request = new HistoricalRequest();
        request.Server = Option("server", "http://localhost:8110/historical/");
        request.UserName = Option("user", "demo");
        request.Password = Option("password", "demo");
        request.Symbol = symbol;
        request.Period = period;
        request.Interval = short.Parse(Option("interval", "1"));
        request.RecordCount = int.Parse(Option("count", "0"));
        request.SessionFilter = Option("sessions", "");
        request.Format = Enum.Parse<FORMAT>(Option("format", "CSV"), true);
        request.SortOrder = Enum.Parse<SORTORDER>(Option("order", "NONE"), true);
        // Only whether the option is present counts, so "--formt false" still turns FormT on.
        request.FormT = options.ContainsKey("formt");
        request.CheckTimestamp = options.ContainsKey("checktimestamp");
        // UseStartDate is set only together with StartDate, so without --start the request keeps
        // its default flag.
        if (options.ContainsKey("start"))
        {
            request.StartDate = Date(options["start"]);
            request.UseStartDate = true;
        }
        if (options.ContainsKey("end"))
        {
            request.EndDate = Date(options["end"]);
            request.UseEndDate = true;
        }

        IHistoricalResponse response;
        try
        {
            // Failures are reported with their HRESULT and exit code 1, and no records are read.
            request.GetResponse(out response);
        }
        catch (Exception e)
        {
            // a COM client gets the HRESULT; a COMException's is its ErrorCode
            Console.WriteLine("{0} (HRESULT 0x{1:X8})", e.Message, e.HResult);
            return 1;
        }
        Console.WriteLine("response: " + Describe(response));

        IEnumUnknown records = response.GetRecords();
        // uint.Parse throws on a negative count.
        records.Skip(uint.Parse(Option("skip", "0")));
        object record;
        uint fetched;
        int count = 0;
        for (records.Next(1, out record, out fetched); fetched == 1; records.Next(1, out record, out fetched))
        {
            Console.WriteLine("{0}: {1}", record.GetType().Name, Describe(record));
            count++;
        }
        Console.WriteLine("{0} records; the next Next fetched {1}", count, fetched);
        // By IEnumUnknown's contract, Reset goes back to the beginning, so this Next can return a
        // record that Skip passed over.
        records.Reset();
        records.Next(1, out record, out fetched);
        if (fetched == 1)
            Console.WriteLine("after Reset: {0}", Describe(record));
        return 0;
    }

    static int Stream(string symbols)
    {
        QuoteStream settings = new QuoteStream();
        settings.Server = Option("server", "localhost");
        settings.Port = ushort.Parse(Option("port", "7110"));
        settings.UserName = Option("user", "demo");
        settings.Password = Option("password", "demo");
        settings.Mode = CONNECTIONMODE.TCPClient;
        settings.DataTimeout = 30;

        QuoteStream stream = new QuoteStream();
        Console.WriteLine("settings read on another QuoteStream: " + Describe(stream));
        Printer printer = new Printer();
        stream.Subscribe(printer);
        IQuoteStreamConnection connection = stream.Open();
        connection.Subscribe(printer);
        connection.Filter = Enum.Parse<FILTER>(Option("filter", "Filtered"), true);
        if (options.ContainsKey("exchanges"))
            connection.Exchanges = options["exchanges"];
        connection.Symbols = symbols;
        // The seconds option is converted to milliseconds, for example 3 to 3000; events print
        // from whatever thread raises them during this wait.
        Thread.Sleep(int.Parse(Option("seconds", "3")) * 1000);

        foreach (string symbol in symbols.Split(','))
        {
            // GetQuote always returns a wrapper, even for a symbol with no data, so any failure
            // shows up only when a property is read, which is why the reads sit inside Print.
            IQuote quote = stream.GetQuote(symbol);
            Print("GetQuote(" + symbol + ")", () =>
            {
                Console.WriteLine(Describe(quote));
                ISession combined = quote.Sessions.GetSession(SESSIONS.Combined);
                Console.WriteLine("  session Combined by key: {0}; High flag '{1}'", Describe(combined), combined.GetSessionFlag(SESSIONFLAGS.High));
                foreach (string name in quote.Sessions.Names)
                    Console.WriteLine("  session {0} by name: {1}", name, Describe(quote.Sessions.GetSession(name)));
            });
            Print("GetBookQuote(" + symbol + ")", () => Console.WriteLine(Describe(connection.GetBookQuote(symbol))));
            ICumulativeVolume volume = stream.GetCumulativeVolume(symbol);
            Print("GetCumulativeVolume(" + symbol + ")", () =>
                Console.WriteLine("{0}\n  {1}", Describe(volume), string.Join(" ", volume.Keys.Zip(volume.Values, (k, v) => k + ":" + v))));
        }

        // Clearing the cache and reading again shows the "nothing cached" path of Print.
        stream.ClearCache();
        Print("after ClearCache, GetQuote", () => Console.WriteLine(stream.GetQuote(symbols.Split(',')[0]).Symbol));
        stream.Close();
        return 0;
    }

    /// <summary>
    /// The wrappers of a symbol that is not cached throw NullReferenceException when read.
    /// </summary>
    static void Print(string label, Action print)
    {
        Console.Write(label + ": ");
        try
        {
            print();
        }
        catch (NullReferenceException)
        {
            Console.WriteLine("nothing cached");
        }
    }

    /// <summary>
    /// Every readable property, with timestamps as dates, arrays as lists and message bytes as text.
    /// </summary>
    static string Describe(object value)
    {
        // Each field is zero-padded, for example an hour of 9 becomes "09" and 5 milliseconds
        // becomes "005".
        if (value is SYSTEMTIME)
        {
            SYSTEMTIME st = (SYSTEMTIME)value;
            return string.Format("{0:0000}-{1:00}-{2:00}T{3:00}:{4:00}:{5:00}.{6:000}", st.wYear, st.wMonth, st.wDay, st.wHour, st.wMinute, st.wSecond, st.wMilliseconds);
        }
        // byte[] is checked before the general Array case, so message bytes print as ASCII text
        // rather than as a list of numbers.
        if (value is byte[])
            return Encoding.ASCII.GetString((byte[])value);
        if (value is Array)
            return "[" + string.Join(" ", ((Array)value).Cast<object>()) + "]";
        // Convert.ToString turns null into an empty string.
        if (value == null || value is string || value is Enum || value.GetType().IsPrimitive)
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        // Indexed properties are skipped because GetValue would need index arguments.
        // DoNotWrapExceptions lets a getter's NullReferenceException reach Print unwrapped instead
        // of as TargetInvocationException. Nested objects such as Sessions are described
        // recursively.
        return string.Join(" ", value.GetType().GetProperties().Where(p => p.GetIndexParameters().Length == 0)
            .Select(p => p.Name + "=" + Describe(p.GetValue(value, BindingFlags.DoNotWrapExceptions, null, null, null))));
    }

    /// <summary>
    /// Implementing both event interfaces lets one instance be passed to the stream's Subscribe and
    /// to the connection's Subscribe.
    /// </summary>
    class Printer : IQuoteStreamEvents, IQuoteStreamConnectionEvents
    {
        public void StatusChange(IQuoteStream quotestream, STATUS newstatus, STATUS previousstatus)
        {
            Console.WriteLine("StatusChange: {0} -> {1}", previousstatus, newstatus);
        }

        public void Error(IQuoteStreamConnection connection, DDFPERROR error, string description)
        {
            Console.WriteLine("Error: {0}: {1}", error, description);
        }

        public void NewBookQuote(IQuoteStreamConnection connection, IBookQuote bookquote)
        {
            Console.WriteLine("NewBookQuote: " + Describe(bookquote));
        }

        public void NewMessage(IQuoteStreamConnection connection, SYSTEMTIME timestamp, byte[] message)
        {
            Console.WriteLine("NewMessage at {0}: {1}", Describe(timestamp), Describe(message));
        }

        public void NewOHLCQuote(IQuoteStreamConnection connection, OHLCQuote ohlcQuote)
        {
            Console.WriteLine("NewOHLCQuote: " + Describe(ohlcQuote));
        }

        public void NewQuote(IQuoteStreamConnection connection, IQuote quote)
        {
            Console.WriteLine("NewQuote: " + Describe(quote));
        }

        public void NewTimestamp(IQuoteStreamConnection connection, SYSTEMTIME timestamp)
        {
            Console.WriteLine("NewTimestamp: " + Describe(timestamp));
        }

        public void SymbolsChanged(IQuoteStreamConnection connection)
        {
            // Reads the connection's current settings at the moment the callback runs.
            Console.WriteLine("SymbolsChanged: Symbols={0} Exchanges={1} Filter={2}", connection.Symbols, connection.Exchanges, connection.Filter);
        }
    }
}
