/*
 * Stands in for the vendor's quote feed server, with this stand-in's own line protocol over TCP.
 * The client sends "LOGIN user password"; an empty user name or password gets LOCKOUT and the link
 * is closed, otherwise OK. "SYMBOLS a,b" and "EXCHANGES c,d" set what the link asks for; each
 * change sends the lines of feed.csv for those symbols or exchanges (timestamp lines, which have no
 * symbol, once anything is asked for) that the link has not had yet, a short pause apart. The link
 * stays open until the client leaves or the server stops.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace StandInServer
{
    public class FeedServer
    {
        private const int Pause = 100;

        private readonly TcpListener listener;
        private readonly string[] feed;
        private readonly List<TcpClient> links = new List<TcpClient>();

        public FeedServer(string dataFolder, int port)
        {
            feed = File.ReadAllLines(Path.Combine(dataFolder, "feed.csv")).Where(l => l.Length > 0 && l[0] != '#').ToArray();
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        /// <summary>The port listened on, also when 0 was asked for.</summary>
        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        public void Start()
        {
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        /// <summary>Stops listening and drops every open link.</summary>
        public void Stop()
        {
            listener.Stop();
            lock (links)
                foreach (TcpClient link in links)
                    link.Dispose();
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient link = listener.AcceptTcpClient();
                    lock (links)
                        links.Add(link);
                    new Thread(() => Serve(link)) { IsBackground = true }.Start();
                }
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
            {
                // stopped
            }
        }

        private void Serve(TcpClient link)
        {
            StreamReader reader = new StreamReader(link.GetStream(), Encoding.ASCII);
            StreamWriter writer = new StreamWriter(link.GetStream(), Encoding.ASCII) { AutoFlush = true, NewLine = "\n" };
            HashSet<string> symbols = new HashSet<string>();
            HashSet<string> exchanges = new HashSet<string>();
            AutoResetEvent changed = new AutoResetEvent(false);
            bool open = true;
            new Thread(() => Send(writer, symbols, exchanges, changed, () => open)) { IsBackground = true }.Start();
            try
            {
                bool loggedIn = false;
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string[] words = line.Split(' ', 3);
                    if (words[0] == "LOGIN")
                    {
                        loggedIn = words.Length == 3 && words[1].Length > 0 && words[2].Length > 0;
                        lock (writer)
                            writer.WriteLine(loggedIn ? "OK" : "LOCKOUT");
                        if (!loggedIn)
                            break;
                    }
                    else if (loggedIn && (words[0] == "SYMBOLS" || words[0] == "EXCHANGES"))
                    {
                        lock (symbols)
                        {
                            HashSet<string> set = words[0] == "SYMBOLS" ? symbols : exchanges;
                            set.Clear();
                            set.UnionWith(words.Length > 1 ? words[1].Split(',', StringSplitOptions.RemoveEmptyEntries) : new string[0]);
                        }
                        changed.Set();
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
            }
            open = false;
            changed.Set();
            lock (links)
                links.Remove(link);
            link.Dispose();
        }

        private void Send(StreamWriter writer, HashSet<string> symbols, HashSet<string> exchanges, AutoResetEvent changed, Func<bool> open)
        {
            bool[] sent = new bool[feed.Length];
            while (true)
            {
                changed.WaitOne();
                for (int i = 0; i < feed.Length; i++)
                {
                    if (!open())
                        return;
                    // what is asked for changed: start over, so that each symbol's lines keep their order
                    if (changed.WaitOne(0))
                        i = 0;
                    string[] fields = feed[i].Split(',');
                    lock (symbols)
                        if (sent[i] || !(fields[1].Length == 0 ? symbols.Count + exchanges.Count > 0 : symbols.Contains(fields[1]) || exchanges.Contains(fields[2])))
                            continue;
                    sent[i] = true;
                    try
                    {
                        lock (writer)
                            writer.WriteLine(feed[i]);
                    }
                    catch (Exception e) when (e is IOException || e is ObjectDisposedException)
                    {
                        return;
                    }
                    Thread.Sleep(Pause);
                }
                if (!open())
                    return;
            }
        }
    }
}
