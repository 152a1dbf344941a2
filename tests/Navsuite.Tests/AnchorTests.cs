/*
 * Tests the anchor watch, the waypoint avoidance zone and the vessel's guard zones by driving the
 * real core. Each test feeds positions into the GPS channels of the channel manager and polls
 * until the vessel reaches them. Model changes go through the model server as commands. Events
 * from the event mediator are logged as "event,id" strings, and the tests count those strings.
 * Dispose unsubscribes, then clears the anchor, both guard zones, the added waypoints, the fed
 * channels and the avoidance alarm, so the next test in the "Core" collection starts without them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Xunit;
using Torrimex.Navsuite.AlarmManagement;
using Torrimex.Navsuite.CommandQueue;
using Torrimex.Navsuite.Core;
using Torrimex.Navsuite.Core.Commands;
using Torrimex.Navsuite.Core.Zones;
using Torrimex.Navsuite.Data.GlobalData;
using Torrimex.Navsuite.DataCaching;
using Torrimex.Navsuite.DeviceHandlers;
using Torrimex.Navsuite.EventMediator;
using Torrimex.Navsuite.EventMediatorInterface;
using Torrimex.Navsuite.EventMediatorPublishableEvents;
using Torrimex.Navsuite.Geo;
using Torrimex.Navsuite.ModelServer;
using Torrimex.Navsuite.VoyageControl;
using CM = Torrimex.Navsuite.ChannelManager.ChannelManager;

namespace Navsuite.Tests
{
    /// <summary>Anchor watch, warning and guard zones (jobs 23 to 25); positions come through the GPS channels.</summary>
    [Collection("Core")]
    public class AnchorTests : IDisposable
    {
        /// <summary>
        /// Used where a zone should report every kind of zone result.
        /// </summary>
        private const ZoneFlags All = ZoneFlags.Enter | ZoneFlags.Leave | ZoneFlags.Inside | ZoneFlags.Outside;
        /// <summary>
        /// Handlers append to the log and tests read it, so every access takes the lock on the
        /// list.
        /// </summary>
        private readonly List<string> _Log = new List<string>();
        /// <summary>
        /// Waypoints made by Add; Dispose removes each of them.
        /// </summary>
        private readonly List<Guid> _Wps = new List<Guid>();

        public AnchorTests(CoreFixture fixture)
        {
            EventMediatorFacade.Subscribe(this);
        }

        public void Dispose()
        {
            EventMediatorFacade.Unsubscribe(this);
            Run(new SetAnchorPointCmd(Guid.Empty));
            Run(() => { NavSpace.Vessel.SetGuardZone(0, null); NavSpace.Vessel.SetGuardZone(1, null); _Wps.ForEach(id => NavSpace.UserObjectManager.Remove(id)); });
            foreach (string id in new[] { "Nav.GPS.Quality", "Vessel.Pos.Lat", "Vessel.Pos.Long", "Vessel.Heading.Ground+True", "Vessel.Speed.Ground" })
                CM.Instance.HandleConstantChannelUpdate(id, null);
            AlarmManager.Instance.ClearAlarm("Vessel.InWayPointAvoidanceArea");
        }

        #region Recorder and helpers
        /// <summary>
        /// Matches whole entries only: ZoneFlags.Enter logs as "Enter,&lt;id&gt;", and zone 0 of
        /// the vessel logs as "0Enter,&lt;id&gt;".
        /// </summary>
        private int Count(object e, Guid id) { lock (_Log) return _Log.FindAll(x => x == e + "," + id).Count; }
        [EventHandler(typeof(AnchorEventArgs)), EventHandler(typeof(WarningZoneBorderCrossedEventArgs)), EventHandler(typeof(WarningZoneStatusQuoEventArgs))]
        private void On(Guid id, object e) { lock (_Log) _Log.Add(e + "," + id); }
        /// <summary>
        /// Logs the event type (for example "DisplayWaypoint") and drops the data array.
        /// </summary>
        [EventHandler(typeof(UserObjectEventArgs))] private void On(Guid id, NavObjectEventType e, object[] d) { On(id, e); }
        /// <summary>
        /// Puts the guard zone index before the flags: index 1 with Leave gives "1Leave". The type
        /// string is not logged.
        /// </summary>
        [EventHandler(typeof(VesselZoneEventArgs))] private void On(Guid id, string type, int i, ZoneFlags f) { On(id, i + "" + f); }

        /// <summary>
        /// Lets any lambda run through the model server in the same way as a real command.
        /// </summary>
        private class Cmd : ICommand
        {
            public Action Do;
            public object Execute() { Do(); return null; }
        }

        /// <summary>
        /// Fails the test if the command threw, and hands back the command's result.
        /// </summary>
        private static object Run(ICommand cmd)
        {
            Exception ex;
            object result = ModelServerSingleton.Instance.TryExecuteCommand(cmd, out ex);
            Assert.Null(ex);
            return result;
        }

        private static void Run(Action a) { Run(new Cmd { Do = a }); }

        /// <summary>
        /// Checks the condition first, then sleeps 100 ms between tries, and fails after 8 seconds.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            for (DateTime end = DateTime.UtcNow.AddSeconds(8); !condition(); Thread.Sleep(100))
                Assert.True(DateTime.UtcNow < end, "timed out");
        }

        /// <summary>
        /// Adds metres / 6371000 m to the latitude, which is an angle in radians on a sphere of
        /// that radius. For example, 200 m adds about 3.14e-5.
        /// </summary>
        private static GlobePoint N(double metres) { return new GlobePoint(-0.6493 + metres / 6371000, 3.0561); }

        // A fix on the GPS channels, metres north; the GPS timer moves the vessel there (a leap takes 2 ticks).
        private static void MoveTo(double m)
        {
            CM.Instance.HandleConstantChannelUpdate("Nav.GPS.Quality", 4);
            CM.Instance.HandleConstantChannelUpdate("Vessel.Pos.Lat", N(m).Lat);
            CM.Instance.HandleConstantChannelUpdate("Vessel.Pos.Long", N(m).Lon);
            // Waits until the vessel position equals the target within a tolerance of 1.
            WaitFor(() => NavSpace.Vessel.Position.Equals(N(m), 1));
        }

        // A user waypoint with a round warning zone.
        private Guid Add(double m, double radius, ZoneFlags flags, string features = "")
        {
            // Starts hidden so that Job24 can see the zone entry turn the display on.
            WayPoint wp = new WayPoint(Guid.NewGuid(), "Rock", N(m), true) { Features = features, Display = false };
            // A full slice from zero to the radius, so the zone is a disc around the waypoint.
            wp.WarningZones = new[] { new WarningZone(wp, new DonutSlice(N(m), Distance.Zero, Distance.Meters(radius), true), flags, null) };
            Run(() => NavSpace.UserObjectManager.Add(wp));
            _Wps.Add(wp.Guid);
            return wp.Guid;
        }
        #endregion

        [Fact]
        public void Job23_AnchorWatch()
        {
            MoveTo(0);
            Guid id = Add(0, 50, All, "[anchor]");
            WaitFor(() => Count(ZoneFlags.Enter, id) > 0);
            // This id is kept as the anchor for the rest of the test.
            Assert.Equal(id, Run(new SetAnchorPointCmd(id)));             // none before: its own id
            // Clearing returns the waypoint that was the anchor.
            Assert.Equal(id, Run(new SetAnchorPointCmd(Guid.Empty)));
            Assert.True(Count(AnchorEventEnum.Set, id) == 1 && Count(AnchorEventEnum.Cleared, id) == 1);
            // Moves the anchor to a second waypoint, so setting id again gives a second Set event.
            Run(new SetAnchorPointCmd(Add(0, 50, All, "[anchor]")));
            Run(new SetAnchorPointCmd(id));                              // moved: Set of the new one
            Assert.Equal(2, Count(AnchorEventEnum.Set, id));
            Exception ex;
            // An unknown id fails with ArgumentException and leaves the anchor where it was.
            ModelServerSingleton.Instance.TryExecuteCommand(new SetAnchorPointCmd(Guid.NewGuid()), out ex);
            Assert.True(ex is ArgumentException && NavSpace.Vessel.Anchor.GetAnchorObject().Guid == id);
            // 200 m north lies outside the 50 m anchor zone.
            MoveTo(200);
            WaitFor(() => Count(AnchorEventEnum.Dragging, id) > 0 && AlarmManager.Instance.IsRaised("Anchor"));
            MoveTo(0);
            WaitFor(() => Count(AnchorEventEnum.Holding, id) > 0);
            // Sets Delay 1 on the "Anchor" alarm row; the file check at the end reads this value
            // back.
            DataCache.Instance.AccessDataCache(new UpdateRowAccessor(typeof(AlarmConfiguration).FullName, "Alarm", new object[] { "Anchor" }, new Hashtable { { "Delay", 1 } }));
            Run(new SetAnchorPointCmd(id));                              // a new watch takes the delay
            int dragging = Count(AnchorEventEnum.Dragging, id);
            MoveTo(200);
            WaitFor(() => Count(AnchorEventEnum.Dragging, id) >= dragging + 2);    // left, then again after the delay

            // Deleted as the program deletes it: an auto-delete waypoint of a deleted route
            IRoute route = NavSpace.RouteFactory.CreateRoute("AnchorRoute", true);
            // The route point reuses the anchor waypoint's id, so deleting the route with true
            // also removes the waypoint and clears the anchor.
            route.Add(NavSpace.RouteFactory.CreateRoutePoint(N(0), "A1", id));
            Run(() => { NavSpace.RouteLib.Add(route); NavSpace.RouteLib.Delete(route.ID, true); });
            Assert.True(NavSpace.UserObjectManager.Find(id) == null && NavSpace.Vessel.Anchor.GetAnchorObject() == null);
            Assert.True(Count(AnchorEventEnum.Cleared, id) == 2 && !AlarmManager.Instance.IsRaised("Anchor"));
            AlarmConfiguration saved = new AlarmConfiguration();
            saved.ReadXml(CoreFixture.DataFolder + "/Internal/AlarmConfiguration.xml");
            Assert.Equal(new object[] { "Anchor", "N", 1 }, saved.Tables["Alarm"].Rows.Find("Anchor").ItemArray);
        }

        [Fact]
        public void Job24_AvoidanceZone()
        {
            MoveTo(0);
            // The zone has no Outside flag, so only entering and being inside are reported.
            Guid id = Add(300, 100, ZoneFlags.Enter | ZoneFlags.Leave | ZoneFlags.Inside);
            // 320 m is 20 m from the centre, well inside the 100 m radius.
            MoveTo(320);
            WaitFor(() => Count(ZoneFlags.Inside, id) > 0);
            // Entering logs Enter once and shows the waypoint. The alarm's arguments carry the
            // waypoint name.
            Assert.True(Count(ZoneFlags.Enter, id) == 1 && Count(NavObjectEventType.DisplayWaypoint, id) == 1 && NavSpace.UserObjectManager.Find(id).Display);
            Assert.Equal(new[] { "Rock" }, AlarmManager.Instance.GetAlarmArgs("Vessel.InWayPointAvoidanceArea"));
        }

        [Fact]
        public void Job25_GuardZonesReportWaypoints()
        {
            CM.Instance.HandleConstantChannelUpdate("Vessel.Heading.Ground+True", 0.0);
            CM.Instance.HandleConstantChannelUpdate("Vessel.Speed.Ground", 5.0);
            MoveTo(-6000);
            // The 5.0 fed into the speed channel is read back as 5 m/s.
            WaitFor(() => NavDevices.GPS.GroundVector.Speed.InMetersPerSecond == 5);
            // A half width of 180 degrees makes the zone a full ring from 0 to 1000 m.
            DistanceBasedGuardZone ring = new DistanceBasedGuardZone { HalfWidth = Angle.Deg(180), ZoneFlags = ZoneFlags.In | ZoneFlags.Out };
            ring.SetDistance(Distance.Zero, Distance.Meters(1000));
            // Look-ahead 0.1 h is 360 s; at 5 m/s that gives 1800 m.
            VariableGuardZone kite = new VariableGuardZone { ZoneFlags = ZoneFlags.In | ZoneFlags.Out, LookAheadTime = Duration.Hours(0.1) };
            Run(() => { NavSpace.Vessel.SetGuardZone(0, ring); NavSpace.Vessel.SetGuardZone(1, kite); });
            Guid id = Add(700, 10, ZoneFlags.None);                         // in both: 1 km ring, kite 1.8 km ahead
            foreach (ZoneFlags f in new[] { ZoneFlags.Enter, ZoneFlags.Leave })
            {
                // At 0 the waypoint is 700 m away and inside both zones. At -6000 it is 6.7 km
                // away and outside both.
                MoveTo(f == ZoneFlags.Enter ? 0 : -6000);
                // Exactly one event per zone and direction; a second event would fail the count.
                WaitFor(() => Count("0" + f, id) == 1 && Count("1" + f, id) == 1);
            }
        }

        [Fact]
        public void ZoneFlagRules()
        {
            // The far point is 0.001 north of the vessel, outside both 100 m zones.
            GlobePoint v = NavSpace.Vessel.Position, far = new GlobePoint(v.Lat + 0.001, v.Lon);
            WayPoint wp = new WayPoint(Guid.NewGuid(), "G", NavDevices.GPS.Position, false);
            DistanceBasedGuardZone guard = new DistanceBasedGuardZone { HalfWidth = Angle.Deg(180), ZoneFlags = All };
            guard.SetDistance(Distance.Zero, Distance.Meters(100));         // around the GPS position
            WarningZone warn = new WarningZone(wp, new DonutSlice(v, Distance.Zero, Distance.Meters(100), true), All, null);
            // The guard zone tests the waypoint, and the warning zone tests the vessel.
            Func<ZoneFlags>[] test = { () => guard.Test(wp), () => warn.Test(NavSpace.Vessel) };
            Action[] leave = { () => wp.Position = far, () => warn.Area.Position = far };
            for (int i = 0; i < 2; i++)
            {
                // The first test reports the crossing (Enter), and a repeat reports the state
                // (Inside).
                Assert.Equal(new[] { ZoneFlags.Enter, ZoneFlags.Inside }, new[] { test[i](), test[i]() });
                leave[i]();
                Assert.Equal(new[] { ZoneFlags.Leave, ZoneFlags.Outside }, new[] { test[i](), test[i]() });
            }
            // A warning zone gives None for any object other than the vessel.
            Assert.Equal(ZoneFlags.None, warn.Test(wp));                     // only the vessel
            // With v as the last constructor argument, the first test already returns Inside
            // instead of Enter.
            Assert.Equal(ZoneFlags.Inside, new WarningZone(wp, new DonutSlice(v, Distance.Zero, Distance.Meters(100), true), All, v).Test(NavSpace.Vessel));
            guard.ZoneFlags = ZoneFlags.Enter;
            wp.Position = NavDevices.GPS.Position;
            // With only Enter enabled, the repeat test inside the zone returns None.
            Assert.Equal(new[] { ZoneFlags.Enter, ZoneFlags.None }, new[] { guard.Test(wp), guard.Test(wp) });
            // An inner distance larger than the outer one is rejected.
            Assert.Throws<ArgumentException>(() => guard.SetDistance(Distance.Meters(100), Distance.Meters(50)));
        }
    }
}
