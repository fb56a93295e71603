// Stand-in for Twitch chat's IRC server (irc.chat.twitch.tv:6667): a small IRC server on 127.0.0.1 that takes PASS, NICK and JOIN and relays PRIVMSG to a channel's members.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace TwitchIrc
{
    public sealed class IrcServer : IDisposable
    {
        sealed class Client
        {
            internal TcpClient Tcp;
            internal StreamWriter Writer;
            internal string Nick = "*";
            internal readonly HashSet<string> Channels = new();
        }

        readonly TcpListener m_Listener;
        readonly List<Client> m_Clients = new();
        readonly List<string> m_Received = new();
        readonly List<Thread> m_Threads = new();
        volatile bool m_Stopped;

        /// <summary>Listens on 127.0.0.1 only; port 0 takes a free port (see Port).</summary>
        public IrcServer(int port = 0)
        {
            m_Listener = new TcpListener(IPAddress.Loopback, port);
            m_Listener.Start();
            Start(AcceptLoop);
        }

        public int Port => ((IPEndPoint)m_Listener.LocalEndpoint).Port;

        /// <summary>Every line received so far, as "nick: line".</summary>
        public string[] Received() { lock (m_Clients) return m_Received.ToArray(); }

        /// <summary>The nicks of the connected clients that joined the channel (e.g. "#chan").</summary>
        public string[] Members(string channel) { lock (m_Clients) return m_Clients.Where(c => c.Channels.Contains(channel)).Select(c => c.Nick).ToArray(); }

        void Start(ThreadStart body)
        {
            var t = new Thread(body) { IsBackground = true };
            lock (m_Clients) m_Threads.Add(t);
            t.Start();
        }

        void AcceptLoop()
        {
            while (!m_Stopped)
            {
                TcpClient tcp;
                try { tcp = m_Listener.AcceptTcpClient(); } catch (Exception) { return; }
                var c = new Client { Tcp = tcp, Writer = new StreamWriter(tcp.GetStream()) { NewLine = "\r\n", AutoFlush = true } };
                lock (m_Clients) m_Clients.Add(c);
                Start(() => Serve(c));
            }
        }

        void Serve(Client c)
        {
            try
            {
                var reader = new StreamReader(c.Tcp.GetStream());
                string line;
                while (!m_Stopped && (line = reader.ReadLine()) != null) Handle(c, line.TrimEnd('\r'));
            }
            catch (Exception) { }
            finally
            {
                lock (m_Clients) m_Clients.Remove(c);
                c.Tcp.Close();
            }
        }

        void Handle(Client c, string line)
        {
            int space = line.IndexOf(' ');
            string command = (space < 0 ? line : line.Substring(0, space)).ToUpperInvariant();
            string args = space < 0 ? "" : line.Substring(space + 1);
            lock (m_Clients)
            {
                m_Received.Add(c.Nick + ": " + line);
                string prefix = ":" + c.Nick + "!" + c.Nick + "@" + c.Nick + ".tmi.twitch.tv ";
                // Other commands, PING and CAP among them, get no reply; Twitch answers PING with
                // PONG and CAP REQ with CAP ACK or NAK.
                switch (command)
                {
                    case "NICK":
                        c.Nick = args.Trim();
                        // Only 001 is sent and PASS is never checked; Twitch also sends 002 to 004
                        // and 375, 372 and 376, or a failed-login NOTICE.
                        Send(c, ":tmi.twitch.tv 001 " + c.Nick + " :Welcome, GLHF!");
                        break;
                    case "JOIN":
                        foreach (var channel in args.Split(' ')[0].Split(',').Where(s => s.StartsWith("#")))
                        {
                            c.Channels.Add(channel.ToLowerInvariant());
                            // Twitch also sends the 353 and 366 names replies after the JOIN echo.
                            Send(c, prefix + "JOIN " + channel.ToLowerInvariant());
                        }
                        break;
                    case "PRIVMSG":
                        string target = args.Split(' ')[0].ToLowerInvariant();
                        foreach (var member in m_Clients.Where(m => m != c && m.Channels.Contains(target)).ToList())
                            Send(member, prefix + "PRIVMSG " + target + " " + args.Substring(args.IndexOf(' ') + 1));
                        break;
                }
            }
        }

        static void Send(Client c, string line)
        {
            try { c.Writer.WriteLine(line); } catch (Exception) { }
        }

        /// <summary>Stops listening, closes every connection and waits for the server's threads.</summary>
        public void Dispose()
        {
            m_Stopped = true;
            m_Listener.Stop();
            Thread[] threads;
            lock (m_Clients)
            {
                foreach (var c in m_Clients) c.Tcp.Close();
                threads = m_Threads.ToArray();
            }
            foreach (var t in threads) t.Join(2000);
        }
    }
}
