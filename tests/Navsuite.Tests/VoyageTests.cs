/*
 * Exercises waypoints, the route library and route following through the shared NavSpace objects
 * and ModelServerSingleton commands. It then checks VoyageCalc, the arrival conditions and the
 * underway rule. Positions come from PositionCmd, and results are read from Voyage.Calc, from user
 * channels via Ch and from events caught by Listener. The tests abort any route they follow and
 * delete the routes they add. Arrival settings and the GPS timer are put back in finally blocks,
 * since all tests share one core in the Core collection, and most rule tests build their own
 * Voyage and unlisted routes so they leave no library state behind.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Xunit;
using Torrimex.Navsuite.CommandQueue;
using Torrimex.Navsuite.Core;
using Torrimex.Navsuite.Core.Commands;
using Torrimex.Navsuite.DataCommon;
using Torrimex.Navsuite.EventMediator;
using Torrimex.Navsuite.EventMediatorInterface;
using Torrimex.Navsuite.EventMediatorPublishableEvents;
using Torrimex.Navsuite.Geo;
using Torrimex.Navsuite.ModelServer;
using Torrimex.Navsuite.Nmea2000;
using Torrimex.Navsuite.SetupProperties;
using Torrimex.Navsuite.VoyageControl;
using Torrimex.Navsuite.VoyageControl.ArrivalConditions;
using Torrimex.Toolkit.PersistentCollections;
using CM = Torrimex.Navsuite.ChannelManager.ChannelManager;

namespace Navsuite.Tests
{
    /// <summary>
    /// Waypoints, routes and following them, run as a client runs them (jobs 7 to 15), then the voyage rules.
    /// Route legs run north along 174.8E: A (-37.0) to B (-36.9) to C (-36.8), about 6 NM each.
    /// </summary>
    [Collection("Core")]
    public class VoyageTests
    {
        /// <summary>
        /// Spaced 0.1° of latitude, about 11 100 m; the channel and distance ranges below come from
        /// this spacing.
        /// </summary>
        private static readonly GlobePoint A = P(-37.0, 174.8), B = P(-36.9, 174.8), C = P(-36.8, 174.8);

        #region helpers
        private static GlobePoint P(double lat, double lon)
        {
            return new GlobePoint(Angle.Deg(lat), Angle.Deg(lon));
        }

        private static object Run(ICommand cmd)
        {
            Exception ex;
            object result = ModelServerSingleton.Instance.TryExecuteCommand(cmd, out ex);
            Assert.Null(ex);
            return result;
        }

        private static object Ch(string id)
        {
            return CM.Instance.GetUserChannelByID(id).CurrentValue;
        }

        /// <summary>
        /// Point names are the route name, a dash and the index, so R9-1 is the second point of R9;
        /// no point links a waypoint (Guid.Empty), and rule tests pass addToLib false to leave the
        /// library untouched.
        /// </summary>
        private static IRoute MakeRoute(string name, bool addToLib, params GlobePoint[] pts)
        {
            IRoute route = NavSpace.RouteFactory.CreateRoute(name, false);
            for (int i = 0; i < pts.Length; i++)
            {
                route.Add(NavSpace.RouteFactory.CreateRoutePoint(pts[i], name + "-" + i, Guid.Empty));
            }
            if (addToLib)
            {
                NavSpace.RouteLib.Add(route);
            }
            return route;
        }

        /// <summary>Stops (or restarts) the GPS timer that clears the navigation channels without a fix.</summary>
        private static void QuietGps(bool stop)
        {
            EventMediatorFacade.Publish(new StopRaisingEventArgs(stop));
            // Gives the published change 50 ms before the test continues.
            Thread.Sleep(50);
        }

        private static Voyage NewVoyage(IArrival defaultArrival, IArrival endArrival)
        {
            // A separate Voyage with its own CalculatedChannels, used instead of
            // NavSpace.Vessel.Voyage; the 100 m arrival distance is set here, while the arrival
            // objects decide when a waypoint counts as reached.
            Voyage v = new Voyage(new CalculatedChannels(), NavSpace.Proxy);
            v.DefaultArrival = defaultArrival;
            v.EndArrival = endArrival;
            v.WptArrivalDist = Distance.Meters(100);
            return v;
        }

        /// <summary>
        /// Keeps the last leg point, depth and temperature published through the mediator; tests
        /// subscribe an instance and unsubscribe it when done.
        /// </summary>
        private class Listener
        {
            public Guid LegPoint;
            public Depth Depth = Depth.Unknown;
            public Temperature Temp = Temperature.Unknown;

            [EventHandler(typeof(LegChangedEventArgs))]
            private void OnLeg(Guid routeID, Guid routePointID) { LegPoint = routePointID; }

            [EventHandler(typeof(DepthChangedEventArgs))]
            private void OnDepth(Depth d) { Depth = d; }

            [EventHandler(typeof(WaterTemperatureChangedEventArgs))]
            private void OnTemp(Temperature t) { Temp = t; }
        }
        #endregion

        #region jobs
        [Fact]
        public void Job07_Waypoints_AddFindRemoveUnlinksRoutePoints()
        {
            NavObjectManager objects = NavSpace.UserObjectManager;
            WayPoint wp = new WayPoint(Guid.NewGuid(), "WP7", P(-36.5, 174.5), false);
            objects.Add(wp);
            Assert.Same(wp, objects.Find(wp.Guid));
            Assert.Same(wp, objects.Find("WP7"));
            // 0.0001° of longitude at 36.5° S is about 9 m, inside the search radius of 20.
            Assert.Same(wp, objects.Find(P(-36.5, 174.5001), 20));
            Assert.Contains((INavObject)wp, objects.Find(new DonutSlice(wp.Position, Distance.Zero, Distance.Meters(100), true), false));

            IRoute route = MakeRoute("R7", true, wp.Position, C);
            // Links the first route point to the waypoint, so removing the waypoint must return
            // that one reference and reset the link to Guid.Empty.
            route.Point(0).WayPointID = wp.Guid;
            SWaypointRef[] refs = objects.Remove(wp.Guid);
            Assert.Equal(route.Point(0).ID, Assert.Single(refs).RoutePointID);
            Assert.Equal(Guid.Empty, route.Point(0).WayPointID);
            Assert.Null(objects.Find(wp.Guid));
            NavSpace.RouteLib.Delete(route.ID, false);
        }

        [Fact]
        public void Job08_RouteLibrary_LoadEditDeleteFlush()
        {
            RouteLib lib = NavSpace.RouteLib;
            string file = Path.Combine(DataDirectoryHelper.CurrentSchemaCurrentPath(DataType.Voyage), "Routes.txt");
            Guid wpid = Guid.NewGuid();
            // A route line is Route;ID;a flag;name, followed by tab-indented Point lines of
            // ID;waypoint ID;latitude;longitude;name; only the first point links a waypoint.
            File.WriteAllLines(file, new string[] {
                "Route;" + Guid.NewGuid() + ";0;Harbour",
                "\tPoint;" + Guid.NewGuid() + ";" + wpid + ";-36.8;174.8;Start",
                "\tPoint;" + Guid.NewGuid() + ";" + Guid.Empty + ";-36.7;174.8;End" });
            lib.Load(NavSpace.RouteFactory);
            // Lookup by name ignores case, as the later Find("inlet") also shows.
            IRoute r = lib.Find("HARBOUR");
            Assert.Equal(2, r.Count);
            Assert.Equal("End", r.Point(1).Name);
            Assert.Equal(-36.7, r.Point(1).Position.LatDeg, 6);
            // The route's first point is C itself, so a 500 m search around C finds it.
            Assert.Contains(r, lib.Find(new DonutSlice(C, Distance.Zero, Distance.Meters(500), true)));

            IRoute dup = MakeRoute("Harbour", true, A, B);
            // A second route named Harbour is given the suffix /0 rather than being refused.
            Assert.Equal("Harbour/0", dup.Name);
            lib.Rename(dup, "Inlet");
            Assert.Same(dup, lib.Find("inlet"));
            // Created with true; the flushed file must not contain it.
            lib.Add(NavSpace.RouteFactory.CreateRoute("Temp8", true));

            WayPoint wp = new WayPoint(wpid, "Start", C, true);
            NavSpace.UserObjectManager.Add(wp);
            Assert.Single(lib.WaypointReferences(wpid));
            Assert.Equal(new Guid[] { r.ID }, lib.GetRoutesSharingWaypoint(wpid));
            wp.Position = P(-36.81, 174.8);
            // NormalizeRoutes with MoveRoutePoint brings the linked route point to the waypoint's
            // new position, as the exact-equality assert checks.
            lib.NormalizeRoutes(lib.MoveRoutePoint);
            Assert.True(r.Point(0).Position.ExactlyEquals(wp.Position));
            // Deleting with true also removes the waypoint the route linked.
            lib.Delete(r.ID, true);
            Assert.Null(lib.Find(r.ID));
            Assert.Null(NavSpace.UserObjectManager.Find(wpid));

            // Writes the library and then stops flushing; the rename to Bay below must leave the
            // file unchanged.
            Run(new FlushAndDisableNavigationDataUpdates());
            string text = File.ReadAllText(file);
            Assert.Contains("Inlet", text);
            Assert.DoesNotContain(r.ID.ToString(), text);
            Assert.DoesNotContain("Temp8", text);
            List<IRoute> reread = new List<IRoute>();
            // Re-reads the file through FileStorage with an accept-all filter to check the Inlet
            // route was written with both points.
            new FileStorage(file, delegate(IPersistentItem item) { reread.Add((IRoute)item); },
                (IPersistentItemBuilder)NavSpace.RouteFactory, delegate(IPersistentItem item) { return true; });
            Assert.Equal(2, reread.Find(delegate(IRoute x) { return x.ID == dup.ID; }).Count);

            lib.Rename(dup, "Bay");
            lib.Flush();
            Assert.Equal(text, File.ReadAllText(file));
            // Flushing is switched back on for both libraries so later tests see it enabled.
            lib.FlushEnabled = true;
            NavSpace.UserObjectManager.FlushEnabled = true;
            lib.Delete(dup.ID, false);
        }

        [Fact]
        public void Job09_FollowRoute_GoToGoFromNextPrevious()
        {
            Voyage v = NavSpace.Vessel.Voyage;
            IRoute r = MakeRoute("R9", true, A, B, C);
            Run(new PositionCmd(A));
            // Follows from A toward the second point; W1 is the leg's origin and W2 the target
            // point.
            Run(new FollowRouteCommand(r.ID, A, r.Point(1).ID));
            Assert.Same(r, v.Route);
            Assert.Same(r.Point(1), v.Calc.W2);
            Assert.Equal("R9-1", Ch("Nav.Waypoint.Next.Name"));
            Run(new FollowRouteCommand(r.ID, C, r.Point(1).ID));   // from the given origin
            Assert.True(v.Calc.W1.Position.ExactlyEquals(C));
            // GoTo is given no target here, so the constructor is expected to reject it.
            Assert.Throws<ArgumentException>(() => new FollowCommand(FollowAction.GoTo, C));

            GlobePoint x = P(-36.95, 174.81);
            // Next moves the target on one point and makes the given position the new origin.
            Run(new FollowCommand(FollowAction.Next, x));
            Assert.Same(r.Point(2), v.Calc.W2);
            Assert.True(v.Calc.W1.Position.ExactlyEquals(x));
            Run(new FollowCommand(FollowAction.Previous, x));
            Assert.Same(r.Point(1), v.Calc.W2);
            Run(new FollowCommand(FollowAction.GoFrom, C));
            Assert.True(v.Calc.W1.Position.ExactlyEquals(C));
            // Following by route point ID alone: the first point becomes the target, with A
            // expected as the origin.
            Run(new FollowCommand(r.Point(0).ID));
            Assert.Same(r.Point(0), v.Calc.W2);
            Assert.True(v.Calc.W1.Position.ExactlyEquals(A));

            Run(new AbortCommand());
            Assert.Null(v.Route);
            Assert.Null(Ch("Nav.Waypoint.Next.Name"));
            NavSpace.RouteLib.Delete(r.ID, false);
        }

        [Fact]
        public void Job10_Arrival_ConditionsDistanceAndLegSwitching()
        {
            Voyage v = NavSpace.Vessel.Voyage;
            Listener l = new Listener();
            EventMediatorFacade.Subscribe(l);
            IRoute r = MakeRoute("R10", true, A, B, C);
            try
            {
                // The first flag picks the default condition (false) or the end-of-route one
                // (true): Range 200 m for intermediate points, Manual for the last.
                Run(new ArrivalConditionCommand(false, "Range", Distance.Meters(200)));
                Run(new ArrivalConditionCommand(true, "Manual"));
                Run(new ArrivalDistanceCommand(Distance.Meters(300)));
                Run(new PositionCmd(A));
                Run(new FollowRouteCommand(r.ID, A, r.Point(1).ID));
                Assert.Equal(r.Point(1).ID, l.LegPoint);

                Run(new PositionCmd(P(-36.9012, 174.8)));   // 133 m short of B
                // 0.0012° of latitude is about 133 m, inside both the 200 m range and the 300 m
                // arrival distance, so B is reached and the leg moves on to C.
                Assert.Equal(true, Ch("Nav.Dest.Arrived"));
                Assert.Same(r.Point(2), v.Calc.W2);
                Assert.Equal(r.Point(2).ID, l.LegPoint);

                Run(new PositionCmd(P(-36.79, 174.8)));     // past C: passed, but the end is manual
                Assert.Equal(true, Ch("Nav.Dest.Passed"));
                Assert.Equal(false, Ch("Nav.Dest.Arrived"));
                Assert.False(v.NavigatingBeyond());
                // Next past the last point switches to navigating beyond it.
                Run(new FollowCommand(FollowAction.Next, P(-36.79, 174.8)));
                Assert.True(v.NavigatingBeyond());
            }
            finally
            {
                // Puts back ATD with the configured arrival distance for both conditions, since
                // these settings are shared with later tests.
                Distance d = GlobalProperties.Instance.NavigationWaypointArrivalDistance;
                Run(new ArrivalConditionCommand(false, "ATD", d));
                Run(new ArrivalConditionCommand(true, "ATD", d));
                Run(new ArrivalDistanceCommand(d));
                Run(new AbortCommand());
                EventMediatorFacade.Unsubscribe(l);
                NavSpace.RouteLib.Delete(r.ID, false);
            }
        }

        [Fact]
        public void Job11_NavigationChannels_OnPositionClearedByNoDataAndAbort()
        {
            IRoute r = MakeRoute("R11", true, A, B);
            QuietGps(true);
            try
            {
                // Heading, speed and both vectors give 10° at 5 knots, which VMG, TTG and the
                // direction to steer depend on.
                CM.Instance.HandleConstantChannelUpdate("Vessel.Heading.Ground+True", 10.0);
                CM.Instance.HandleConstantChannelUpdate("Vessel.Speed.Ground", Speed.Knots(5).InMetersPerSecond);
                Run(new GroundVectorCmd(new Vector(Angle.Deg(10), Speed.Knots(5))));
                Run(new WaterVectorCmd(new Vector(Angle.Deg(10), Speed.Knots(5)), false));
                Run(new PositionCmd(A));
                Run(new FollowRouteCommand(r.ID, A, r.Point(1).ID));
                Run(new PositionCmd(P(-37.0, 174.81)));     // 890 m east (starboard) of the leg north

                // 0.01° east at 37° S is about 890 m to starboard and B lies about 11 150 m away,
                // so the bearing to B is about 360 − atan(890/11 100) ≈ 355.4°. From a 10° course,
                // the direction to steer is ≈ −14.6°. VMG is 5 kn × cos 14.6° ≈ 4.84 kn ≈ 2.49
                // m/s, and TTG ≈ 11 150 / 2.49 ≈ 4 480 s.
                Assert.InRange((double)Ch("Nav.Waypoint.Next.XTE"), 850, 930);
                Assert.InRange((double)Ch("Nav.Waypoint.Next.Distance"), 11000, 11300);
                Assert.InRange((double)Ch("Nav.Dest.WP.Bearing+True"), 354, 356);
                Assert.InRange((double)Ch("Nav.Dest.DirectionToSteer+True"), -16, -14);
                Assert.InRange((double)Ch("Nav.Waypoint.Next.Turn"), -16, -14);
                Assert.InRange((double)Ch("Nav.Waypoint.Next.VMG.Calc"), 2.45, 2.55);
                Assert.InRange((double)Ch("Nav.Waypoint.Next.TTG"), 4300, 4600);
                Assert.NotNull(Ch("Nav.Waypoint.Next.ETA"));
                Assert.Equal((double)Ch("Nav.Waypoint.Next.Distance"), (double)Ch("Nav.Dest.DTG"), 3);
                Assert.NotNull(Ch("Nav.Dest.TTG"));
                Assert.NotNull(Ch("Nav.Dest.ETA"));
                Assert.NotNull(Ch("Wind.VMG"));
                // 0 because the leg runs due north, unlike the bearing to B from the offset
                // position.
                Assert.Equal(0.0, (double)Ch("Nav.Dest.Bearing+True"), 3);

                // NoDataCmd clears the channels; the next position fills them again while the
                // route is still followed.
                Run(new NoDataCmd());
                Assert.Null(Ch("Nav.Waypoint.Next.XTE"));
                Run(new PositionCmd(P(-37.0, 174.81)));
                Assert.NotNull(Ch("Nav.Waypoint.Next.XTE"));
                Run(new AbortCommand());
                Assert.Null(Ch("Nav.Waypoint.Next.XTE"));
                Assert.Null(Ch("Nav.Waypoint.Next.Distance"));
            }
            finally
            {
                // Clears the constant channels and the ground vector set for the test, then
                // restarts the GPS timer.
                CM.Instance.HandleConstantChannelUpdate("Vessel.Heading.Ground+True", null);
                CM.Instance.HandleConstantChannelUpdate("Vessel.Speed.Ground", null);
                Run(new GroundVectorCmd(Vector.Null));
                Run(new AbortCommand());
                QuietGps(false);
                NavSpace.RouteLib.Delete(r.ID, false);
            }
        }

        [Fact]
        public void Job12_MoveActiveSingleWaypoint()
        {
            Voyage v = NavSpace.Vessel.Voyage;
            IRoute r = MakeRoute("R12", true, B);
            Run(new PositionCmd(A));
            Run(new FollowRouteCommand(r.ID, A, r.Point(0).ID));
            Run(new PositionCmd(P(-36.95, 174.8)));
            // The route point and the Nav.Waypoint.Lon channel must follow the move, and the
            // origin becomes the current position. From there, 0.02° × 111 320 × cos 36.9° ≈ 1 780
            // m east over 0.05° ≈ 5 560 m north gives a course of atan(1780/5560) ≈ 17.8°.
            Run(new MoveActiveSingleWaypointCmd(P(-36.9, 174.82), true));
            Assert.Equal(174.82, r.Point(0).Position.LonDeg, 6);
            Assert.Equal(174.82, (double)Ch("Nav.Waypoint.Lon"), 6);
            Assert.True(v.Calc.W1.Position.ExactlyEquals(P(-36.95, 174.8)));
            Assert.InRange(v.Calc.LegCourse.InDeg, 15, 20);
            Run(new AbortCommand());
            NavSpace.RouteLib.Delete(r.ID, false);
        }

        [Fact]
        public void Job13_VoyageStatus()
        {
            IRoute r = MakeRoute("R13", true, A, B);
            Run(new PositionCmd(A));
            Run(new FollowRouteCommand(r.ID, A, r.Point(1).ID));
            // The status carries the route, the target point, the position and the beyond flag;
            // after Abort its RouteID is Guid.Empty.
            VoyageStatus s = (VoyageStatus)Run(new GetVoyageStatusCmd());
            Assert.Equal(r.ID, s.RouteID);
            Assert.Equal(r.Point(1).ID, s.RoutePointID);
            Assert.True(s.Position.ExactlyEquals(A));
            Assert.False(s.NavigatingBeyond);
            Run(new AbortCommand());
            Assert.Equal(Guid.Empty, ((VoyageStatus)Run(new GetVoyageStatusCmd())).RouteID);
            NavSpace.RouteLib.Delete(r.ID, false);
        }

        [Fact]
        public void Job14_DepthAndWaterTemperatureReachTheVessel()
        {
            Listener l = new Listener();
            EventMediatorFacade.Subscribe(l);
            // Values in metres and degrees Celsius; the vessel and events update asynchronously,
            // so the loop polls for up to 100 × 20 ms = 2 s before asserting.
            CM.Instance.HandleConstantChannelUpdate("Depth+Transducer", 12.5);
            CM.Instance.HandleConstantChannelUpdate("Temperature.Water", 18.0);
            for (int i = 0; i < 100 && (NavSpace.Vessel.DepthBelowWater.InMeters != 12.5 || NavSpace.Vessel.WaterTemperature.InCelsius != 18.0); i++)
            {
                Thread.Sleep(20);
            }
            EventMediatorFacade.Unsubscribe(l);
            Assert.Equal(12.5, NavSpace.Vessel.DepthBelowWater.InMeters);
            Assert.Equal(18.0, NavSpace.Vessel.WaterTemperature.InCelsius);
            Assert.Equal(12.5, l.Depth.InMeters);
            Assert.Equal(18.0, l.Temp.InCelsius);
            CM.Instance.HandleConstantChannelUpdate("Depth+Transducer", null);
            CM.Instance.HandleConstantChannelUpdate("Temperature.Water", null);
        }

        [Fact]
        public void Job15_LastVesselPositionSavedAndReadAtStart()
        {
            string path = Path.Combine(DataDirectoryHelper.CurrentSchemaCurrentPath(DataType.NavPages), "LastVesselPosition.txt");
            Run(new SaveVesselPositionCmd(path, P(-36.85, 174.76), new Vector(Angle.Deg(90), Speed.Knots(6))));
            // Latitude and longitude to six decimals, then course in degrees and speed in knots to
            // one decimal, comma-separated.
            Assert.Equal("-36.850000,174.760000,90.0,6.0", File.ReadAllText(path));

            double? variation = Nmea2000ChannelDataListener.Instance.CalculatedMagVar;
            // Cleared so the assert below shows the new Vessel calculating variation from the
            // saved position; the old value is restored at the end.
            Nmea2000ChannelDataListener.Instance.CalculatedMagVar = null;
            Vessel vessel = new Vessel(new CalculatedChannels(), NavSpace.Proxy);
            // Unsubscribed at once so this second vessel does not take events meant for
            // NavSpace.Vessel.
            EventMediatorFacade.Unsubscribe(vessel);
            Assert.True(vessel.Position.Equals(P(-36.85, 174.76), 1));
            Assert.NotNull(Nmea2000ChannelDataListener.Instance.CalculatedMagVar);
            vessel.Dispose();
            Nmea2000ChannelDataListener.Instance.CalculatedMagVar = variation;
        }
        #endregion

        #region rules
        [Fact]
        public void Rules_CrossTrackSignAndRemainingDistance()
        {
            // A bare VoyageCalc with rhumb-line calculations and the leg A to B, due north.
            VoyageCalc calc = new VoyageCalc(GlobeCalc.Instance(Curve.Rhumb));
            calc.W1 = A;
            calc.W2 = B;
            Assert.True(calc.CrossTrackDistance(P(-36.95, 174.81)).InMeters > 800);     // starboard: positive
            Assert.True(calc.CrossTrackDistance(P(-36.95, 174.79)).InMeters < -800);    // port: negative
            // From 36.95° S, 0.05° of latitude remains to B, about 5 560 m.
            Assert.InRange(calc.RemainingATD(P(-36.95, 174.81)).InMeters, 5500, 5650);
            // Past B the remaining distance goes negative instead of stopping at zero.
            Assert.True(calc.RemainingATD(P(-36.89, 174.8)).InMeters < 0);
        }

        [Theory]
        [InlineData("ATD", 174.82, true)]       // 111 m short of B along the leg, 1.8 km off it
        [InlineData("Range", 174.82, false)]
        public void Rules_EachArrivalCondition(string type, double lon, bool arrived)
        {
            Distance d = Distance.Meters(200);
            // The same 200 m arrival object serves as both the default and the end arrival.
            IArrival arrival = type == "ATD" ? new ArrivalByRemainingATD(d)
                : type == "Range" ? (IArrival)new ArrivalInWaypointRange(d) : new ArriveManual();
            Voyage v = NewVoyage(arrival, arrival);
            IRoute r = MakeRoute("Rule", false, A, B, C);
            v.Follow(r, A, r.Point(1));
            // No motion vector; only the position decides whether the target moves from B to C.
            v.Update(P(-36.901, lon), Vector.Null);
            Assert.Same(arrived ? r.Point(2) : r.Point(1), v.Calc.W2);
        }

        [Fact]
        public void Rules_LastLegUsesEndArrivalThenNavigatesBeyond()
        {
            // Range 200 m for the intermediate point but Manual for the end, so C is not arrived
            // at until EndArrival is replaced.
            Voyage v = NewVoyage(new ArrivalInWaypointRange(Distance.Meters(200)), new ArriveManual());
            IRoute r = MakeRoute("Rule", false, A, B, C);
            v.Follow(r, A, r.Point(1));
            // From A to B: 0.1° of latitude, about 11 100 m.
            Assert.InRange(v.DistanceCurrentToDestWpt().InMeters, 11000, 11300);
            v.Update(B, Vector.Null);
            Assert.Same(r.Point(2), v.Calc.W2);
            Assert.Equal(0.0, v.DistanceCurrentToDestWpt().InMeters);
            v.Update(C, Vector.Null);
            Assert.False(v.NavigatingBeyond());

            // The replaced end arrival takes effect on the next Update, with the target still C.
            v.EndArrival = new ArrivalInWaypointRange(Distance.Meters(200));
            v.Update(C, Vector.Null);
            Assert.True(v.NavigatingBeyond());
            Assert.Same(r.Point(2), v.Calc.W2);
            Angle dts;
            // A heading of 90° against the northward bearing of 0° gives 0 − 90 = −90°; after
            // Abort, DirectionToSteer returns false.
            Assert.True(v.DirectionToSteer(GlobeCalc.Instance(Curve.Rhumb), A, Angle.Deg(90), out dts));
            Assert.Equal(-90, dts.InDeg, 3);
            v.Abort();
            Assert.False(v.DirectionToSteer(GlobeCalc.Instance(Curve.Rhumb), A, Angle.Zero, out dts));
        }

        [Fact]
        public void Rules_UnderwayHysteresisSetsTheChannel()
        {
            // A null vector first, so the sequence starts from not underway.
            Run(new GroundVectorCmd(Vector.Null));
            // Underway turns on only at 2.0 knots and stays on down to 1.0, turning off at 0.9: it
            // starts somewhere above 1.5 and stops somewhere below 1.0, and both the voyage rule
            // and the Vessel.Underway channel must show it.
            double[] knots = { 1.5, 2.0, 1.5, 1.0, 0.9 };
            bool[] underway = { false, true, true, true, false };
            for (int i = 0; i < knots.Length; i++)
            {
                Run(new GroundVectorCmd(new Vector(Angle.Zero, Speed.Knots(knots[i]))));
                Assert.Equal(underway[i], NavSpace.Vessel.Voyage.UnderwayRulesForVoyage.IsUnderway);
                Assert.Equal(underway[i], Ch("Vessel.Underway"));
            }
            Run(new GroundVectorCmd(Vector.Null));
        }
        #endregion
    }
}
