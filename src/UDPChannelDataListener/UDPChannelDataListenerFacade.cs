/*
 * Receives sensor values as UDP datagrams on a background thread and passes each parsed line to
 * ChannelManager. Start binds a UdpClient under _Locker and hands that client to Listen; Stop
 * clears _Client under the same lock before closing it, which is how the receive loop tells a stop
 * from an error. SendUDPRequestGet sends "GET" from the listening socket when there is one, so the
 * server's answer arrives where Listen is reading. Start does nothing while already listening, and
 * Stop does nothing while not.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Torrimex.Navsuite.Logging;
using Torrimex.Navsuite.SetupProperties;
using Torrimex.Toolkit.ExceptionManagement;

namespace Torrimex.Navsuite.UDPChannelDataListener
{
    /// <summary>
    /// The sensor link: receives datagrams of `ChannelID=value` lines from the sensor server
    /// and puts the values on the ChannelManager's channels.
    /// </summary>
    public static class UDPChannelDataListenerFacade
    {
        #region Members
        private static readonly object _Locker = new object();
        /// <summary>
        /// Volatile because Listen reads it on the receiving thread without the lock; null means
        /// not listening.
        /// </summary>
        private static volatile UdpClient _Client;
        private static Thread _Thread;
        #endregion

        #region Public methods
        /// <summary>
        /// Listens on the UdpListenPort of this machine (loopback only when the server is local).
        /// </summary>
        public static void Start()
        {
            lock (_Locker)
            {
                // A second Start keeps the existing socket and thread.
                if (_Client != null)
                {
                    return;
                }
                try
                {
                    // Binds to loopback only when every address the server name resolves to is
                    // loopback; "localhost" is an example.
                    IPAddress local = IsLocal(AppSettingsHelper.UdpServerAddress) ? IPAddress.Loopback : IPAddress.Any;
                    _Client = new UdpClient(new IPEndPoint(local, AppSettingsHelper.UdpListenPort));
                }
                catch (SocketException exc)
                {
                    // The core runs on without the sensor link
                    ExceptionManager.Publish(exc);
                    return;
                }
                _Thread = new Thread(Listen) { IsBackground = true, Name = "UDPChannelDataListener" };
                // The client goes in as thread state, so the loop holds its own reference and can
                // compare it with _Client later.
                _Thread.Start(_Client);
            }
        }

        public static void Stop()
        {
            UdpClient client;
            Thread thread;
            lock (_Locker)
            {
                if ((client = _Client) == null)
                {
                    return;
                }
                // Cleared before Close, so the Receive that fails because of the close finds
                // _Client changed and the loop returns quietly.
                _Client = null;
                client.Close();
                thread = _Thread;
            }
            // Waits outside the lock for at most 2000 ms; a background thread still running after
            // that does not keep the process alive.
            thread.Join(2000);
        }

        /// <summary>
        /// Asks the sensor server to send every channel's latest value again.
        /// </summary>
        public static void SendUDPRequestGet()
        {
            byte[] request = Encoding.ASCII.GetBytes("GET");
            string host = AppSettingsHelper.UdpServerAddress;
            int port = AppSettingsHelper.UdpServerPort;
            lock (_Locker)
            {
                // From the listening socket, so that the answer comes back to it
                if (_Client != null)
                {
                    _Client.Send(request, request.Length, host, port);
                    return;
                }
            }
            // With no listener, a temporary socket sends the request, and it is closed straight
            // after, so any answer to it is not read.
            using (UdpClient client = new UdpClient())
            {
                client.Send(request, request.Length, host, port);
            }
        }
        #endregion

        #region Private methods
        private static bool IsLocal(string host)
        {
            foreach (IPAddress address in Dns.GetHostAddresses(host))
            {
                if (!IPAddress.IsLoopback(address))
                {
                    return false;
                }
            }
            // Also true when the name resolves to no addresses.
            return true;
        }

        private static void Listen(object state)
        {
            UdpClient client = (UdpClient)state;
            IPEndPoint remote = new IPEndPoint(IPAddress.Any, 0);
            while (true)
            {
                string datagram;
                try
                {
                    datagram = Encoding.UTF8.GetString(client.Receive(ref remote));
                }
                catch (Exception exc)
                {
                    // A receive error while this client is still current is reported, and the loop
                    // keeps receiving.
                    if (_Client != client)
                    {
                        return;         // stopped
                    }
                    ExceptionManager.Publish(exc);
                    continue;
                }
                HandleDatagram(datagram);
            }
        }

        /// <summary>
        /// Lines `ChannelID=value`: a number, a quoted string, or nothing (unavailable).
        /// </summary>
        private static void HandleDatagram(string datagram)
        {
            foreach (string rawLine in datagram.Split('\n'))
            {
                string line = rawLine.Trim();
                int equals = line.IndexOf('=');
                // Lines without '=' or starting with it, such as blank lines or "=5", are skipped.
                if (equals <= 0)
                {
                    continue;
                }
                string id = line.Substring(0, equals).Trim();
                string text = line.Substring(equals + 1).Trim();
                object value = null;
                double number;
                // For example `Name="abc"` gives the string abc, `Speed=4.5` gives 4.5, `Speed=`
                // gives null (unavailable), and `Speed=abc` is logged and skipped.
                if (text.Length >= 2 && text[0] == '"' && text[text.Length - 1] == '"')
                {
                    value = text.Substring(1, text.Length - 2);
                }
                else if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                {
                    value = number;
                }
                else if (text.Length > 0)
                {
                    TraceLogFilter.Default.WriteLine(TraceLevel.Warning, "Sensor link: bad value in '{0}'", line);
                    continue;
                }
                // A failing channel update is reported, and the remaining lines of the datagram
                // are still handled.
                try
                {
                    ChannelManager.ChannelManager.Instance.HandleSensorChannelUpdate(id, value);
                }
                catch (Exception exc)
                {
                    ExceptionManager.Publish(exc);
                }
            }
        }
        #endregion
    }
}
