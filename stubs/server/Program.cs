/*
 * Starts the stand-in for the vendor's servers: the historical data server over HTTP and the quote
 * feed over TCP, both on loopback, serving the files of the data folder.
 * Arguments: [data folder] [historical port] [feed port].
 */
using System;
using System.IO;
using System.Threading;

namespace StandInServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string data = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "data");
            int historicalPort = args.Length > 1 ? int.Parse(args[1]) : 8110;
            int feedPort = args.Length > 2 ? int.Parse(args[2]) : 7110;

            new HistoricalServer(data, historicalPort).Start();
            new FeedServer(data, feedPort).Start();
            Console.WriteLine("historical data: http://localhost:{0}/historical/", historicalPort);
            Console.WriteLine("quote feed: localhost port {0}", feedPort);
            Console.WriteLine("data: {0}; Ctrl+C stops", Path.GetFullPath(data));
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
