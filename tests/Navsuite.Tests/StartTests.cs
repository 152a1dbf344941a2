/*
 * Exercises the core's sensor link end to end. The test sends UDP datagrams of id=value lines to
 * the listening port, as the sensor server would. It then watches the results in three ways:
 * mediator event handlers that collect positions, variations and GPS qualities into locked lists;
 * NavSpace.Vessel; and channel and alarm state. WaitFor polls for those results, since the
 * datagrams are handled asynchronously. Each test gets a fresh instance that subscribes in its
 * constructor, and Dispose unsubscribes and blanks the sensor channels in SensorIDs so later tests
 * start without a fix.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;
using Torrimex.Navsuite.AlarmManagement;
using Torrimex.Navsuite.CommandQueue;
using Torrimex.Navsuite.Common;
using Torrimex.Navsuite.Core;
using Torrimex.Navsuite.Core.Commands;
using Torrimex.Navsuite.EventMediator;
using Torrimex.Navsuite.EventMediatorInterface;
using Torrimex.Navsuite.EventMediatorPublishableEvents;
using Torrimex.Navsuite.Geo;
using Torrimex.Navsuite.ModelServer;
using Torrimex.Navsuite.Nmea2000;
using Torrimex.Navsuite.SetupProperties;
using CM = Torrimex.Navsuite.ChannelManager.ChannelManager;

namespace Navsuite.Tests
{
    /// <summary>
    /// The sensor link (jobs 20 to 22): this test plays the sensor server over UDP; then the GPS rules.
    /// </summary>
    [Collection("Core")]
    public class StartTests : IDisposable
    {
        /// <summary>
        /// Every sensor id written by datagrams in these tests; Dispose sets each to null, so an id
        /// sent by a test but left out of this list keeps its value into the next test.
        /// </summary>
        private static readonly string[] SensorIDs = { "Nav.GPS.Quality", "Vessel.Pos", "Vessel.Pos.Lat", "Vessel.Pos.Long",
            "Vessel.Heading.Ground+True", "Vessel.Speed.Ground", "Vessel.Speed.Water", "Mag.Variation+Automatic", "Nav.UTC" };
        /// <summary>
        /// Each entry pairs the reported GlobePoint with its PositionStatus; the locks around every
        /// list keep a handler from adding while a test reads.
        /// </summary>
        private readonly List<object[]> _Positions = new List<object[]>();
        private readonly List<double> _Variations = new List<double>();
        private readonly List<GPSQuality> _Qualities = new List<GPSQuality>();

        public StartTests(CoreFixture fixture)
        {
            EventMediatorFacade.Subscribe(this);
        }

        public void Dispose()
        {
            EventMediatorFacade.Unsubscribe(this);
            foreach (string id in SensorIDs)
            {
                CM.Instance.HandleSensorChannelUpdate(id, null);
            }
        }

        #region Handlers and helpers
        [EventHandler(typeof(PositionChangedEventArgs))]
        private void OnPosition(GlobePoint pos, PositionStatus status, int numSats)
        {
            lock (_Positions)
            {
                _Positions.Add(new object[] { pos, status });
            }
        }

        [EventHandler(typeof(MagneticVariationEventArgs))]
        private void OnVariation(Angle variation)
        {
            lock (_Variations)
            {
                // Rounded to six decimals so exact comparisons such as Contains(20.25) are not
                // defeated by tiny floating-point differences.
                _Variations.Add(Math.Round(variation.InDeg, 6));
            }
        }

        [EventHandler(typeof(GPSQualityChangedEventArgs))]
        private void OnQuality(GPSQuality quality)
        {
            lock (_Qualities)
            {
                _Qualities.Add(quality);
            }
        }

        // Sends one datagram to the core's listening port, as the sensor server does.
        private static void Send(string lines)
        {
            using (UdpClient udp = new UdpClient())
            {
                byte[] data = Encoding.UTF8.GetBytes(lines);
                udp.Send(data, data.Length, "localhost", AppSettingsHelper.UdpListenPort);
            }
        }

        private static string Fix(double latDeg, double lonDeg, int quality)
        {
            // Builds the four lines of one fix: quality, Vessel.Pos=1, then latitude and longitude
            // converted to radians and written with the invariant culture and round-trip format;
            // for example -36.84° becomes about -0.642979 and 174.77° about 3.0503.
            return string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "Nav.GPS.Quality={0}\nVessel.Pos=1\nVessel.Pos.Lat={1:R}\nVessel.Pos.Long={2:R}",
                quality, latDeg * Math.PI / 180.0, lonDeg * Math.PI / 180.0);
        }

        private static void WaitFor(Func<bool> condition, int seconds = 8)
        {
            // Polls every 100 ms; the condition is checked before the deadline, so a result
            // arriving just in time still passes, and after 8 s by default the test fails with
            // "timed out".
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < end, "timed out");
                Thread.Sleep(100);
            }
        }

        private bool Reported(GlobePoint pos, PositionStatus status)
        {
            lock (_Positions)
            {
                // The 10 is the tolerance passed to GlobePoint.Equals; a match needs the exact
                // status too, so the same point reported Valid and Unreliable counts as two
                // different reports.
                return _Positions.Any(p => (PositionStatus)p[1] == status && ((GlobePoint)p[0]).Equals(pos, 10));
            }
        }

        private static GlobePoint Deg(double lat, double lon)
        {
            return new GlobePoint(Angle.Deg(lat), Angle.Deg(lon));
        }
        #endregion

        [Fact]
        public void Job20_GPSFromSensorLink()
        {
            GlobePoint auckland = Deg(-36.84, 174.77);
            // Ground speed 3.087 m/s is about 6.0 knots (3.087 / 0.5144), as asserted below; the
            // blank Mag.Variation line before 20.25 sends an empty value first, and 20.25 is still
            // expected to be reported.
            Send(Fix(-36.84, 174.77, 4) + "\nVessel.Heading.Ground+True=70\nVessel.Speed.Ground=3.087" +
                "\nVessel.Speed.Water=2.95\nMag.Variation+Automatic=\nMag.Variation+Automatic=20.25");
            WaitFor(() => Reported(auckland, PositionStatus.Valid));
            // Water speed is checked in its own wait, since it can reach the vessel after the
            // position does.
            WaitFor(() => Math.Abs(NavSpace.Vessel.WaterVector.Speed.InMetersPerSecond - 2.95) < 0.01);

            Assert.True(NavSpace.Vessel.Position.Equals(auckland, 10));
            Assert.Equal(70.0, NavSpace.Vessel.GroundVector.Course.InDeg, 3);
            Assert.Equal(6.0, NavSpace.Vessel.GroundVector.Speed.InKnots, 2);
            Assert.True(CM.Instance.GetUserChannelByID("Position.TDs").CurrentValue is TDPair);
            lock (_Variations)
            {
                Assert.Contains(20.25, _Variations);
            }

            // Fix lost: alarm; fix back: alarm cleared
            Send("Vessel.Pos.Lat=\nVessel.Pos.Long=");
            WaitFor(() => AlarmManager.Instance.IsRaised("GPS"));
            Assert.False(CM.Instance.GetUserChannelByID("Position.TDs").IsAvailable);
            Send(Fix(-36.84, 174.77, 4));
            WaitFor(() => !AlarmManager.Instance.IsRaised("GPS"));
        }

        [Fact]
        public void Job21_RefreshRequestAnsweredByServer()
        {
            // Binds the server port on loopback so the core's refresh request lands here; the 5 s
            // receive timeout makes Receive throw instead of hanging if no GET arrives.
            using (UdpClient server = new UdpClient(new IPEndPoint(IPAddress.Loopback, AppSettingsHelper.UdpServerPort)))
            {
                server.Client.ReceiveTimeout = 5000;
                // Test.Empty is given a value first, so its being unavailable afterwards proves
                // the empty answer line cleared it.
                CM.Instance.HandleSensorChannelUpdate("Test.Empty", 1.0);
                Exception ex;
                ModelServerSingleton.Instance.TryExecuteCommand(new RequestUDPChannelRefreshCmd(), out ex);
                Assert.Null(ex);

                IPEndPoint core = new IPEndPoint(IPAddress.Any, 0);
                Assert.Equal("GET", Encoding.ASCII.GetString(server.Receive(ref core)));
                // CRLF-separated lines covering a number, an empty value, an unparseable value and
                // a quoted string; the asserts expect 1.5, unavailable, unavailable and the text
                // without its quotes.
                byte[] answer = Encoding.UTF8.GetBytes("Test.Number=1.5\r\nTest.Empty=\r\nTest.Bad=x1\r\nTest.Text=\"abc\"");
                server.Send(answer, answer.Length, core);
            }
            // Waits on the last line of the answer; the other channels are then read directly.
            WaitFor(() => "abc".Equals(CM.Instance.GetUserChannelByID("Test.Text").CurrentValue));
            Assert.Equal(1.5, CM.Instance.GetUserChannelByID("Test.Number").CurrentValue);
            Assert.False(CM.Instance.GetUserChannelByID("Test.Empty").IsAvailable);
            Assert.False(CM.Instance.GetUserChannelByID("Test.Bad").IsAvailable);
        }

        [Fact]
        public void Job22_TimeFromGPS()
        {
            Send("Nav.UTC=\"1768510800\"");
            WaitFor(() => NavSpace.UniversalTimeFromGPS() != null);
            Assert.Equal(new DateTime(2026, 1, 15, 21, 0, 0, DateTimeKind.Utc), NavSpace.UniversalTimeFromGPS());
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");          // a fraction of a second, in any culture
            // German culture uses a comma as decimal separator, so the fractional value is only
            // read correctly if parsing ignores the current culture; the expected result equals
            // the whole-second one, the fraction dropped.
            CM.Instance.HandleSensorChannelUpdate("Nav.UTC", "1768510800.4");
            DateTime? utc = NavSpace.UniversalTimeFromGPS();
            // Restored before asserting, so a failing assert cannot leave the culture changed for
            // other tests.
            CultureInfo.CurrentCulture = culture;
            Assert.Equal(new DateTime(2026, 1, 15, 21, 0, 0, DateTimeKind.Utc), utc);
            Send("Nav.UTC=");
            WaitFor(() => NavSpace.UniversalTimeFromGPS() == null);
        }

        [Fact]
        public void GPS_UnreliableLeapAcceptedAfterAcceptPositionLeapFixes()
        {
            GlobePoint auckland = Deg(-36.85, 174.76), wellington = Deg(-41.29, 174.78);
            Send(Fix(-36.85, 174.76, 4));
            WaitFor(() => Reported(auckland, PositionStatus.Valid));

            // A leap over PositionLeap: doubted (the old position, Unreliable) until accepted
            Nmea2000ChannelDataListener.Instance.CalculatedMagVar = 19.0;
            // Auckland to Wellington is about 4.4° of latitude, roughly 490 km; the preset
            // variation of 19 lets the asserts below show the leap cleared it and a new one was
            // calculated.
            Send(Fix(-41.29, 174.78, 4));
            WaitFor(() => Reported(auckland, PositionStatus.Unreliable));
            Assert.True(NavSpace.Vessel.Position.Equals(auckland, 10));
            WaitFor(() => Reported(wellington, PositionStatus.Valid));
            Assert.True(NavSpace.Vessel.Position.Equals(wellington, 10));

            // The leap cleared the calculated variation; the valid fix calculates it for Wellington, with no sensor value
            Assert.InRange(Nmea2000ChannelDataListener.Instance.CalculatedMagVar.Value, 21.5, 24.0);
            // The recalculated variation must also be published as a MagneticVariation event, not
            // just stored.
            WaitFor(() => { lock (_Variations) { return _Variations.Any(v => v > 21.5 && v < 24.0); } });

            // Crossing 180° is no leap
            GlobePoint east = Deg(-16.0, 179.9995), west = Deg(-16.0, -179.9995);
            // The two fixes are 0.001° of longitude apart across the antimeridian, about 107 m at
            // 16° S, so the second is expected Valid at once.
            Send(Fix(-16.0, 179.9995, 4));
            WaitFor(() => Reported(east, PositionStatus.Valid));
            Send(Fix(-16.0, -179.9995, 4));
            WaitFor(() => Reported(west, PositionStatus.Valid));
            Assert.False(Reported(east, PositionStatus.Unreliable));
        }

        [Fact]
        public void GPS_TermAcceptsAnInvalidFixButRaisesTheAlarm()
        {
            GlobePoint a = Deg(-36.80, 174.80), b = Deg(-36.81, 174.81);
            Send(Fix(-36.80, 174.80, 4));
            WaitFor(() => Reported(a, PositionStatus.Valid));

            // Quality Valid (no precise fix): InvalidFix, still moved at acceptance level Term
            Send(Fix(-36.81, 174.81, 1));
            // Quality 1 is expected to arrive as GPSQuality.Valid and the position as InvalidFix;
            // it is still accepted, as the position assert shows.
            WaitFor(() => Reported(b, PositionStatus.InvalidFix));
            lock (_Qualities)
            {
                Assert.Equal(GPSQuality.Valid, _Qualities.Last());
            }
            Assert.True(NavSpace.Vessel.Position.Equals(b, 10));
            WaitFor(() => AlarmManager.Instance.IsRaised("GPS"));
            // A quality 4 fix at the same point clears the alarm before the quality line is
            // blanked.
            Send(Fix(-36.81, 174.81, 4));
            WaitFor(() => !AlarmManager.Instance.IsRaised("GPS"));
            Send("Nav.GPS.Quality=");                                       // quality lost: the alarm again
            WaitFor(() => AlarmManager.Instance.IsRaised("GPS"));
        }
    }
}
