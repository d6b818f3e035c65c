/*
 * Stands in for the vendor's ddfplus client library: the one shared link to the quote feed. It
 * keeps the settings, the quote, book and cumulative volume cache and the registered clients, and
 * speaks this stand-in's own line protocol over TCP to Server:Port (see stubs/server): it sends
 * "LOGIN user password", "SYMBOLS a,b" and "EXCHANGES c,d"; the server answers OK or LOCKOUT and
 * then sends feed lines. Mode, AutoClose, Changed and DataTimeout are kept and read back only:
 * there is one transport.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ddfplus.Net;

namespace ddfplus
{
    public enum CONNECTIONMODE
    {
        Default,
        UDPClient,
        UDPListener,
        TCPClient,
        TCPListener,
        HTTPRefresh,
        HTTPStream,
        Local
    }

    public enum FILTER
    {
        Filtered,
        Unfiltered,
        Raw
    }

    public enum DDFPERROR
    {
        ServerLockout,
        ConnectionFailure,
        UnexpectedDisconnection
    }

    public static class Connection
    {
        public delegate void StatusChangeEventHandler(object sender, StatusChangeEventArgs e);

        public static event StatusChangeEventHandler StatusChange;

        public static string Username { get; set; }
        public static string Password { get; set; }
        public static string Server { get; set; }
        public static ushort Port { get; set; }
        public static CONNECTIONMODE Mode { get; set; }
        public static bool AutoClose { get; set; }
        public static bool Changed { get; set; }
        public static uint DataTimeout { get; set; }

        private static readonly object sync = new object();
        private static readonly List<Client> clients = new List<Client>();
        private static readonly Dictionary<string, Quote> quotes = new Dictionary<string, Quote>();
        private static readonly Dictionary<string, BookQuote> books = new Dictionary<string, BookQuote>();
        private static readonly Dictionary<string, CumulativeVolume> volumes = new Dictionary<string, CumulativeVolume>();
        private static STATUS status = STATUS.Disconnected;
        private static TcpClient link;
        private static StreamWriter writer;

        /// <summary>
        /// The Get methods give null for a symbol not in the cache.
        /// </summary>
        public static Quote GetQuote(string symbol)
        {
            lock (sync)
                return quotes.GetValueOrDefault(symbol);
        }

        public static BookQuote GetBookQuote(string symbol)
        {
            lock (sync)
                return books.GetValueOrDefault(symbol);
        }

        public static CumulativeVolume GetCumulativeVolume(string symbol)
        {
            lock (sync)
                return volumes.GetValueOrDefault(symbol);
        }

        public static void ClearCache()
        {
            lock (sync)
            {
                quotes.Clear();
                books.Clear();
                volumes.Clear();
            }
        }

        /// <summary>
        /// Sends the login again with the current user name and password.
        /// </summary>
        public static void RefreshUserInfo()
        {
            lock (sync)
                if (link != null)
                    Send("LOGIN " + Username + " " + Password);
        }

        public static void Close()
        {
            lock (sync)
            {
                if (link == null)
                    return;
                SetStatus(STATUS.Disconnecting);
                Drop();
                SetStatus(STATUS.Disconnected);
            }
        }

        internal static void Register(Client client)
        {
            lock (sync)
                clients.Add(client);
        }

        internal static IEnumerable<string> Split(string list)
        {
            return (list ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        }

        /// <summary>
        /// Connects if there is no link yet, then sends what all clients together ask for.
        /// </summary>
        internal static void Subscribe()
        {
            lock (sync)
            {
                if (link == null && !Connect())
                    return;
                Send("SYMBOLS " + string.Join(",", clients.SelectMany(c => Split(c.Symbols)).Distinct()));
                Send("EXCHANGES " + string.Join(",", clients.SelectMany(c => Split(c.Exchanges)).Distinct()));
            }
        }

        private static bool Connect()
        {
            SetStatus(STATUS.Connecting);
            TcpClient tcp = new TcpClient();
            try
            {
                tcp.Connect(Server, Port);
            }
            catch (Exception e)
            {
                tcp.Dispose();
                SetStatus(STATUS.Error);
                RaiseError(DDFPERROR.ConnectionFailure, e.Message);
                return false;
            }
            link = tcp;
            writer = new StreamWriter(tcp.GetStream(), Encoding.ASCII) { AutoFlush = true, NewLine = "\n" };
            StreamReader reader = new StreamReader(tcp.GetStream(), Encoding.ASCII);
            new Thread(() => Read(tcp, reader)) { IsBackground = true }.Start();
            Send("LOGIN " + Username + " " + Password);
            return true;
        }

        private static void Send(string line)
        {
            try
            {
                writer.WriteLine(line);
            }
            catch (IOException)
            {
                // the reader sees the broken link and reports it
            }
        }

        private static void Drop()
        {
            link.Dispose();
            link = null;
        }

        private static void SetStatus(STATUS newStatus)
        {
            STATUS previous = status;
            status = newStatus;
            if (StatusChange != null)
                StatusChange(null, new StatusChangeEventArgs(newStatus, previous));
        }

        private static void RaiseError(DDFPERROR error, string description)
        {
            foreach (Client client in clients.ToList())
                client.RaiseError(error, description);
        }

        /// <summary>
        /// Runs on its own thread for each link. When the link ends while it is still the current
        /// one, that is, not through Close or a refused login, the server dropped it.
        /// </summary>
        private static void Read(TcpClient tcp, StreamReader reader)
        {
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                    lock (sync)
                        if (link == tcp)
                            Receive(line);
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
            }
            lock (sync)
            {
                if (link != tcp)
                    return;
                Drop();
                SetStatus(STATUS.Disconnected);
                RaiseError(DDFPERROR.UnexpectedDisconnection, "The server closed the connection");
            }
        }

        private static void Receive(string line)
        {
            if (line == "OK")
            {
                if (status == STATUS.Connecting)
                    SetStatus(STATUS.Connected);
                return;
            }
            if (line == "LOCKOUT")
            {
                Drop();
                SetStatus(STATUS.Error);
                RaiseError(DDFPERROR.ServerLockout, "The server refused the login of " + Username);
                return;
            }

            // code,symbol,exchange,time,values...: see stubs/data/feed.csv
            DateTime received = DateTime.Now;
            string[] fields = line.Split(',');
            string symbol = fields[1];
            DateTime time = DateTime.Parse(fields[3], System.Globalization.CultureInfo.InvariantCulture);
            byte[] source = Encoding.ASCII.GetBytes(line);
            List<Client> receivers = clients.Where(c => c.Wants(symbol, fields[2])).ToList();
            foreach (Client client in receivers)
                client.RaiseNewMessage(source, received);

            Quote quote = quotes.GetValueOrDefault(symbol);
            char unitcode = quote == null ? ' ' : quote.Unitcode;
            switch (fields[0][0])
            {
                case 'S':
                    foreach (Client client in receivers)
                        client.RaiseNewTimestamp(time);
                    break;
                case 'B':
                    BookQuote book = new BookQuote(fields, time, source, unitcode);
                    books[symbol] = book;
                    foreach (Client client in receivers)
                        client.RaiseNewBookQuote(book);
                    break;
                case 'O':
                    OHLCQuote bar = new OHLCQuote(fields, time, unitcode);
                    foreach (Client client in receivers)
                        client.RaiseNewOHLCQuote(bar);
                    break;
                default:
                    if (quote == null)
                        quotes[symbol] = quote = new Quote(symbol);
                    quote.Update(fields, time, source);
                    if (quote.Record == 'T')
                    {
                        if (!volumes.ContainsKey(symbol))
                            volumes[symbol] = new CumulativeVolume(symbol, quote.Unitcode);
                        volumes[symbol].Add(quote.Sessions[SESSIONS.Combined], source);
                    }
                    foreach (Client client in receivers)
                        client.RaiseNewQuote(quote);
                    break;
            }
        }
    }
}

namespace ddfplus.Net
{
    public enum STATUS
    {
        Disconnected,
        Connected,
        Connecting,
        Disconnecting,
        Retrying,
        Error
    }

    public class StatusChangeEventArgs : EventArgs
    {
        public StatusChangeEventArgs(STATUS newStatus, STATUS previousStatus)
        {
            NewStatus = newStatus;
            PreviousStatus = previousStatus;
        }

        public STATUS NewStatus { get; private set; }
        public STATUS PreviousStatus { get; private set; }
    }
}
