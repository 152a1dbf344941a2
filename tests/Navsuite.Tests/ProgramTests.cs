using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace Navsuite.Tests
{
    /// <summary>
    /// Job 1: the program starts, asks the sensor server for values, and on Enter stops.
    /// </summary>
    [Collection("Core")]
    public class ProgramTests
    {
        [Fact]
        public void Job01_ProgramStartsRunsAndStops()
        {
            string data = Path.Combine(Path.GetTempPath(), "navsuite-program-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(data, "Voyage"));
            Directory.CreateDirectory(Path.Combine(data, "Internal"));
            File.WriteAllText(Path.Combine(data, "Internal", "GlobalProperties.txt"), "TracksRecordVesselTracks=True\n");
            string routes = Path.Combine(data, "Voyage", "Routes.txt");
            File.WriteAllLines(routes, new string[] {
                "Route;" + Guid.NewGuid() + ";0;Kept", "\tPoint;" + Guid.NewGuid() + ";" + Guid.Empty + ";-36.8;174.8;A",
                "Route;" + Guid.NewGuid() + ";1;Temporary", "\tPoint;" + Guid.NewGuid() + ";" + Guid.Empty + ";-36.7;174.8;B" });

            ProcessStartInfo psi = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Navsuite.dll") + "\"");
            psi.Environment["NAVSUITE_DATA"] = data;
            psi.RedirectStandardInput = true;
            psi.RedirectStandardOutput = true;
            psi.UseShellExecute = false;

            using (UdpClient server = new UdpClient(new IPEndPoint(IPAddress.Loopback, 47000)))
            using (Process p = Process.Start(psi))
            {
                server.Client.ReceiveTimeout = 20000;
                IPEndPoint from = null;
                Assert.Equal("GET", Encoding.ASCII.GetString(server.Receive(ref from)).Trim());

                p.StandardInput.WriteLine();
                string output = p.StandardOutput.ReadToEnd();
                Assert.True(p.WaitForExit(20000));
                Assert.Contains("running", output);
            }

            // Routes flushed without the temporary one; the shutdown point closes the track
            string text = File.ReadAllText(routes);
            Assert.Contains("Kept", text);
            Assert.DoesNotContain("Temporary", text);
            string[] tracks = Directory.GetFiles(Path.Combine(data, "Internal", "Tracks"), "*.trk");
            byte[] trk = File.ReadAllBytes(Assert.Single(tracks));
            Assert.Equal(0, trk[trk.Length - 21 + 12]);    // TrackPointCause.Shutdown
            Directory.Delete(data, true);
        }
    }
}
