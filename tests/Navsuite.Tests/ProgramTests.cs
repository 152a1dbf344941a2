/*
 * Runs the built program as a separate dotnet process on its own temporary data folder, with the
 * test playing the sensor server over UDP on loopback. It seeds a global-property file and a
 * routes file holding one kept route and one temporary route. It then waits for the program's GET
 * request, answers with a GPS fix and checks the saved last position. Finally it sends Enter on
 * standard input and checks the shutdown output, the rewritten routes file and the track file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;
using Torrimex.Navsuite.UDPChannelDataListener;

namespace Navsuite.Tests
{
    /// <summary>
    /// Job 1: the program starts, asks the sensor server for values, takes them, and on Enter stops.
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
            // Track recording is switched on, so a track file exists to check after shutdown.
            File.WriteAllText(Path.Combine(data, "Internal", "GlobalProperties.txt"), "TracksRecordVesselTracks=True\n");
            string routes = Path.Combine(data, "Voyage", "Routes.txt");
            // The third field of each Route line is 0 for the route expected to stay and 1 for the
            // one expected to be dropped.
            File.WriteAllLines(routes, new string[] {
                "Route;" + Guid.NewGuid() + ";0;Kept", "\tPoint;" + Guid.NewGuid() + ";" + Guid.Empty + ";-36.8;174.8;A",
                "Route;" + Guid.NewGuid() + ";1;Temporary", "\tPoint;" + Guid.NewGuid() + ";" + Guid.Empty + ";-36.7;174.8;B" });
            string lastPosition = Path.Combine(data, "NavPages", "LastVesselPosition.txt");

            ProcessStartInfo psi = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Navsuite.dll") + "\"");
            psi.Environment["NAVSUITE_DATA"] = data;
            psi.RedirectStandardInput = true;
            psi.RedirectStandardOutput = true;
            psi.UseShellExecute = false;

            // Restarted in finally, so the other tests in the collection get their listener back.
            UDPChannelDataListenerFacade.Stop();        // the program's own link takes the port
            Process p = null;
            try
            {
                using (UdpClient server = new UdpClient(new IPEndPoint(IPAddress.Loopback, 47000)))
                {
                    p = Process.Start(psi);
                    server.Client.ReceiveTimeout = 20000;
                    IPEndPoint core = null;
                    // Receive blocks for up to the 20 s timeout, and ref core captures the
                    // program's endpoint for the reply.
                    Assert.Equal("GET", Encoding.ASCII.GetString(server.Receive(ref core)).Trim());

                    // Answer as the sensor server does: a valid fix reaches the vessel, which saves it
                    byte[] values = Encoding.ASCII.GetBytes("Nav.GPS.Quality=4\nVessel.Pos.Lat=-0.6425\nVessel.Pos.Long=3.05");
                    // Position values are sent in radians: −0.6425 × 180/π ≈ −36.81°, which is
                    // what the saved position must start with.
                    server.Send(values, values.Length, core);
                    // Polls for up to about 10 s until the file exists and holds the new latitude.
                    for (int i = 0; i < 100 && !(File.Exists(lastPosition) && File.ReadAllText(lastPosition).StartsWith("-36.81")); i++)
                    {
                        Thread.Sleep(100);
                    }
                    Assert.StartsWith("-36.81", File.ReadAllText(lastPosition));
                }
                // An empty line on standard input acts as the Enter key that stops the program.
                p.StandardInput.WriteLine();
                Assert.True(p.WaitForExit(20000));
                Assert.Contains("running", p.StandardOutput.ReadToEnd());
            }
            finally
            {
                if (p != null && !p.HasExited)
                {
                    p.Kill();
                }
                UDPChannelDataListenerFacade.Start();
            }

            // Routes flushed without the temporary one; the shutdown point closes the track
            string text = File.ReadAllText(routes);
            Assert.Contains("Kept", text);
            Assert.DoesNotContain("Temporary", text);
            // Exactly one track file is expected.
            byte[] trk = File.ReadAllBytes(Assert.Single(Directory.GetFiles(Path.Combine(data, "Internal", "Tracks"), "*.trk")));
            // The last record is taken as the final 21 bytes, and its byte at offset 12 holds the
            // point's cause.
            Assert.Equal(0, trk[trk.Length - 21 + 12]);    // TrackPointCause.Shutdown
            // Deleted only when every assertion above passed, since a failure throws before this
            // line.
            Directory.Delete(data, true);
        }
    }
}
