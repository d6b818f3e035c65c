/*
 * Does a COM client's part against the stand-in server (there is no COM here, so the classes are
 * created directly):
 *   history SYMBOL PERIOD [--server URL] [--user U] [--password P] [--start yyyy-MM-ddTHH:mm]
 *           [--end ...] [--count N] [--order ASC|DESC] [--format CSV|XML] [--interval N]
 *           [--sessions GR] [--formt] [--checktimestamp] [--skip N]
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using DDFPBridge;

static class Program
{
    static Dictionary<string, string> options = new Dictionary<string, string>();

    static int Main(string[] args)
    {
        for (int i = 2; i < args.Length; i++)
            options[args[i].TrimStart('-')] = i + 1 < args.Length && !args[i + 1].StartsWith("--") ? args[++i] : "true";
        if (args.Length >= 3 && args[0] == "history")
            return History(args[1], Enum.Parse<PERIOD>(args[2], true));
        Console.WriteLine("usage: history SYMBOL PERIOD [--option value ...]");
        return 2;
    }

    static string Option(string name, string otherwise)
    {
        return options.TryGetValue(name, out string value) ? value : otherwise;
    }

    static SYSTEMTIME Date(string text)
    {
        SYSTEMTIME st = new SYSTEMTIME();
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
        request.FormT = options.ContainsKey("formt");
        request.CheckTimestamp = options.ContainsKey("checktimestamp");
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
        records.Reset();
        records.Next(1, out record, out fetched);
        if (fetched == 1)
            Console.WriteLine("after Reset: {0}", Describe(record));
        return 0;
    }

    /// <summary>
    /// Every readable property, with timestamps as dates, arrays as lists and message bytes as text.
    /// </summary>
    static string Describe(object value)
    {
        if (value is SYSTEMTIME)
        {
            SYSTEMTIME st = (SYSTEMTIME)value;
            return string.Format("{0:0000}-{1:00}-{2:00}T{3:00}:{4:00}:{5:00}.{6:000}", st.wYear, st.wMonth, st.wDay, st.wHour, st.wMinute, st.wSecond, st.wMilliseconds);
        }
        if (value is byte[])
            return Encoding.ASCII.GetString((byte[])value);
        if (value is Array)
            return "[" + string.Join(" ", ((Array)value).Cast<object>()) + "]";
        if (value == null || value is string || value is Enum || value.GetType().IsPrimitive)
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        return string.Join(" ", value.GetType().GetProperties().Where(p => p.GetIndexParameters().Length == 0)
            .Select(p => p.Name + "=" + Describe(p.GetValue(value, BindingFlags.DoNotWrapExceptions, null, null, null))));
    }
}
