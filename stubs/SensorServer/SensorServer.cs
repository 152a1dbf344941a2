// STAND-IN for the vessel's sensor network (the device side, not part of this product).
// It plays a scenario file to the Navsuite core on this machine over UDP: one line a second, its
// `ChannelID=value` entries (separated by ';') sent as the lines of one datagram ('#' starts a
// comment line); on a `GET` datagram it sends every channel's latest value again to the asker.
// Usage: SensorServer <scenario> [corePort=47001] [ownPort=47000]

using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Torrimex.Navsuite.Stubs
{
    public static class SensorServer
    {
        private static readonly object _Locker = new object();
        private static readonly Dictionary<string, string> _Latest = new Dictionary<string, string>();

        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("Usage: SensorServer <scenario> [corePort] [ownPort]");
                return 2;
            }
            int corePort = args.Length > 1 ? int.Parse(args[1]) : 47001;
            int ownPort = args.Length > 2 ? int.Parse(args[2]) : 47000;
            string coreHost = "localhost";
            List<string> blocks = ReadBlocks(args[0]);

            using (UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, ownPort)))
            {
                new Thread(() => AnswerRequests(udp)) { IsBackground = true }.Start();
                for (int i = 0; i < blocks.Count; i++)
                {
                    lock (_Locker)
                    {
                        foreach (string line in blocks[i].Split('\n'))
                        {
                            int equals = line.IndexOf('=');
                            if (equals > 0) _Latest[line.Substring(0, equals).Trim()] = line;
                        }
                    }
                    Send(udp, blocks[i], coreHost, corePort);
                    Console.WriteLine("Sent line {0}/{1} to {2}:{3}", i + 1, blocks.Count, coreHost, corePort);
                    Thread.Sleep(1000);
                }
                Console.WriteLine("Scenario finished.");
            }
            return 0;
        }

        // One second a line: "id=value" entries separated by ';' ('#' starts a comment line).
        private static List<string> ReadBlocks(string path)
        {
            List<string> blocks = new List<string>();
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.Contains("=") && !line.StartsWith("#"))
                {
                    blocks.Add(line.Replace(';', '\n'));
                }
            }
            return blocks;
        }

        private static void AnswerRequests(UdpClient udp)
        {
            IPEndPoint asker = new IPEndPoint(IPAddress.Any, 0);
            while (true)
            {
                string request;
                try
                {
                    request = Encoding.ASCII.GetString(udp.Receive(ref asker)).Trim();
                }
                catch (Exception)
                {
                    return;     // closed
                }
                if (request == "GET")
                {
                    string all;
                    lock (_Locker)
                    {
                        all = string.Join("\n", _Latest.Values);
                    }
                    Send(udp, all, asker.Address.ToString(), asker.Port);
                    Console.WriteLine("GET from {0}: sent every channel", asker);
                }
            }
        }

        private static void Send(UdpClient udp, string text, string host, int port)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            udp.Send(data, data.Length, host, port);
        }
    }
}
