/*
 * Starts the stand-in server in-process on free loopback ports, with the data files that the
 * server project copies to the output folder.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using StandInServer;

namespace DDFPBridge.Tests
{
    public class ServerFixture : IDisposable
    {
        public static readonly string Data = Path.Combine(AppContext.BaseDirectory, "data");

        private readonly HistoricalServer historical;

        public ServerFixture()
        {
            int port = FreePort();
            HistoricalUrl = string.Format("http://localhost:{0}/historical/", port);
            historical = new HistoricalServer(Data, port);
            historical.Start();
            Feed = new FeedServer(Data, 0);
            Feed.Start();
        }

        public string HistoricalUrl { get; private set; }
        public FeedServer Feed { get; private set; }

        /// <summary>A loopback port that nothing listens on.</summary>
        public static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose()
        {
            historical.Stop();
            Feed.Stop();
        }
    }
}
