/*
 * Checks geodesy, areas and navigation objects against points built from a fixed base point P,
 * with offsets given in nautical miles. At turns a north offset into a latitude change of 1/60
 * degree per mile. It turns an east offset into one hour of straight-line travel east at that many
 * knots, so expected positions can be written in miles. Most tests are pure calculations. One
 * writes and clears the vessel position channels, and one adds objects and a route to the shared
 * spaces, removing them afterwards.
 */
using System;
using System.Threading;
using Xunit;
using Torrimex.Navsuite.Common.UnitConversion;
using Torrimex.Navsuite.Core;
using Torrimex.Navsuite.Core.DeviceHandlers;
using Torrimex.Navsuite.Core.Zones;
using Torrimex.Navsuite.DeviceHandlers;
using Torrimex.Navsuite.EventMediator;
using Torrimex.Navsuite.EventMediatorPublishableEvents;
using Torrimex.Navsuite.Geo;
using Torrimex.Navsuite.VoyageControl;
using CM = Torrimex.Navsuite.ChannelManager.ChannelManager;

namespace Navsuite.Tests
{
    /// <summary>Geo jobs (job 6) through the first commit's code, then the geo rules.</summary>
    [Collection("Core")]
    public class GeoTests
    {
        /// <summary>
        /// Lat and Lon are used below as radian values, since At adds an Angle's Rad to P.Lat.
        /// </summary>
        private static readonly GlobePoint P = new GlobePoint(Angle.Deg(-45.0), Angle.Deg(-178.0));
        private static readonly IGlobeCalc Straight = GlobeCalc.Instance(Curve.Straight);

        public GeoTests(CoreFixture fixture)
        {
        }

        /// <summary>The point north, east nautical miles from P.</summary>
        private static GlobePoint At(double north, double east)
        {
            // At(60, 0) is therefore one degree of latitude north of P.
            GlobePoint p = new GlobePoint(P.Lat + Angle.Deg(north / 60.0).Rad, P.Lon);
            return Straight.Travel(p, new Vector(Angle.Deg(90), Speed.Knots(east)), Duration.Hours(1));
        }

        private static WayPoint Wp(GlobePoint pos, double course, double knots)
        {
            WayPoint wp = new WayPoint(Guid.NewGuid(), "Geo", pos, false);
            wp.GroundVector = new Vector(Angle.Deg(course), Speed.Knots(knots));
            return wp;
        }

        [Fact]
        public void SOGFromPositionsAveragesAndRestartsOnJump()
        {
            // Averages over two samples. A step of 0.04 NM in 10 s is 0.04 × 360 = 14.4 kn;
            // averaged with the first sample's 0 this gives 7.2, and the next step gives 14.4. A
            // 0.92 NM step in 10 s counts as a jump: the last speed is returned and averaging
            // restarts, so the next point, as a first sample, gives 0.
            SOGFromPositions sog = new SOGFromPositions(2);
            DateTime t = DateTime.UtcNow;
            Assert.Equal(0.0, sog.Calc(At(0, 0), t).InKnots, 6);
            Assert.Equal(7.2, sog.Calc(At(0.04, 0), t.AddSeconds(10)).InKnots, 6);   // (0 + 14.4) / 2
            Assert.Equal(14.4, sog.Calc(At(0.08, 0), t.AddSeconds(20)).InKnots, 6);
            Assert.Equal(14.4, sog.Calc(At(1.0, 0), t.AddSeconds(30)).InKnots, 6);   // jump: last speed, restart
            Assert.Equal(0.0, sog.Calc(At(1.04, 0), t.AddSeconds(40)).InKnots, 6);
            Assert.Equal(0.0, sog.Calc(At(2.0, 0), t.AddSeconds(50)).InKnots, 6);    // jump from the only point
        }

        [Fact]
        public void NavObjectBearingRangePredictionAndCpa()
        {
            // Raising is switched on so the position updates reach the GPS device. The loop then
            // waits up to about ten seconds for NavDevices.GPS to report P.
            EventMediatorFacade.Publish(new StopRaisingEventArgs(false));
            try
            {
                CM.Instance.HandleConstantChannelUpdate("Vessel.Pos.Lat", P.Lat);
                CM.Instance.HandleConstantChannelUpdate("Vessel.Pos.Long", P.Lon);
                for (int i = 0; i < 100 && !NavDevices.GPS.Position.Equals(P, 1); ++i)
                    Thread.Sleep(100);
                // ours is 1 NM east of the vessel and theirs 11 NM east, which gives the expected
                // bearing of 90 and range of 1.
                WayPoint ours = Wp(At(0, 1), 0, 6), theirs = Wp(At(0, 11), 270, 6);
                Assert.Equal(90.0, ours.Bearing().InDeg, 3);
                Assert.Equal(1.0, NavObjectCommon.Range(ours).InNM, 3);
                // One hour at 6 kn north puts ours 6 NM north of where it started.
                Assert.True(ours.PredictedPosition(Duration.Hours(1)).Equals(At(6, 1), 5));
                // With ours going east at 4 kn and theirs west at 6 kn, the 10 NM gap closes in
                // one hour. Both end 5 NM east of P, since 1 + 4 = 11 − 6 = 5.
                ours.GroundVector = new Vector(Angle.Deg(90), Speed.Knots(4));
                Assert.True(ours.ClosestPointOfApproach(theirs).Equals(At(0, 5), 10));   // they meet in 1 h
            }
            finally
            {
                CM.Instance.HandleConstantChannelUpdate("Vessel.Pos.Lat", null);
                CM.Instance.HandleConstantChannelUpdate("Vessel.Pos.Long", null);
            }
        }

        [Fact]
        public void FindObjectsAndRoutesInArea()
        {
            // The area reaches out to 1852 m, that is 1 NM, from P. inside is 0.5 NM north and
            // outside 3 NM north.
            DonutSlice area = new DonutSlice(P, Distance.Zero, Distance.Meters(1852), true);
            WayPoint inside = Wp(At(0.5, 0), 0, 0), outside = Wp(At(3, 0), 0, 0);
            Assert.Equal(new INavObject[] { inside }, NavSpaceHelper.Find(new INavObject[] { inside, outside }, area, false));

            NavSpace.UserObjectManager.Add(inside);
            NavSpace.UserObjectManager.Add(outside);
            IRoute route = NavSpace.RouteFactory.CreateRoute("GeoRoute", true);
            route.Add(NavSpace.RouteFactory.CreateRoutePoint(At(-5, 0), "R1", Guid.Empty));
            route.Add(NavSpace.RouteFactory.CreateRoutePoint(At(0.2, 0), "R2", Guid.Empty));
            NavSpace.RouteLib.Add(route);
            try
            {
                INavObject[] found = NavSpace.UserObjectManager.Find(area, false);
                Assert.True(Array.IndexOf(found, inside) >= 0 && Array.IndexOf(found, outside) < 0);
                // Passing true makes Find also return outside, which lies beyond the area.
                Assert.True(Array.IndexOf(NavSpace.UserObjectManager.Find(area, true), outside) >= 0);
                // R2 lies inside the area. After the area is moved 20 NM south, the nearest route
                // point, R1, is 15 NM away, so no route is found.
                Assert.Equal(new IRoute[] { route }, NavSpace.RouteLib.Find(area));
                area.Position = At(-20, 0);
                Assert.Empty(NavSpace.RouteLib.Find(area));
            }
            finally
            {
                // Removing everything in finally keeps the shared libraries free of these objects
                // for other tests.
                NavSpace.RouteLib.Delete(route.ID, false);
                NavSpace.UserObjectManager.Remove(inside.Guid);
                NavSpace.UserObjectManager.Remove(outside.Guid);
            }
        }

        [Fact]
        public void WarningZoneAreaDescriptorFromText()
        {
            WarningZone zone = new WarningZone(Wp(P, 0, 0), new KiteDart(P, Angle.Zero, Distance.Meters(100)), ZoneFlags.Enter, null);
            // The descriptor text replaces the kite area. The test expects it to read back
            // unchanged, to put a point 0.5 NM east inside and one 0.5 NM north outside, and to
            // reject a Circle descriptor with FormatException.
            zone.AreaDescriptor = "DonutSlice;-45;-178;90;0;1852;45;0";
            Assert.Equal("DonutSlice;-45;-178;90;0;1852;45;0", zone.AreaDescriptor);
            Assert.True(zone.Area.Contains(At(0, 0.5)));
            Assert.False(zone.Area.Contains(At(0.5, 0)));
            Assert.Throws<FormatException>(() => zone.AreaDescriptor = "Circle;1;2");
        }

        [Fact]
        public void DistancesCoursesAndVmg()
        {
            foreach (IGlobeCalc calc in new IGlobeCalc[] { GlobeCalc.Instance(Curve.Rhumb), Straight })
            {
                // Both curve types give 60 NM for one degree of latitude and exact cardinal
                // courses along north-south and east-west lines.
                Assert.Equal(60.0, calc.Length(At(0, 0), At(60, 0)).InNM, 9);   // 1 degree of latitude
                Assert.Equal(180.0, calc.Course(At(60, 0), At(0, 0)).InDeg, 9);
                Assert.Equal(90.0, calc.Course(At(0, 0), At(0, 3)).InDeg, 9);
                Assert.Equal(270.0, calc.Course(At(0, 3), At(0, 0)).InDeg, 9);
            }
            // These points lie 0.1 degree either side of the 180 meridian on the equator. 0.2
            // degree is 12 NM, so the length is measured across the date line, not around the
            // globe.
            GlobePoint w = new GlobePoint(0, Angle.Deg(179.9).Rad), e = new GlobePoint(0, Angle.Deg(-179.9).Rad);
            Assert.Equal(12.0, Straight.Length(w, e).InNM, 6);                  // across the date line
            Vector v = new Vector(Angle.Deg(30), Speed.Knots(10));
            // VMG is speed times the cosine of the angle between course and target: 10 × cos 30° =
            // 8.660254. Toward 180 the angle is 150°, which gives the negative value.
            Assert.Equal(8.660254, Straight.VelocityMadeGood(v, Angle.Zero).InKnots, 6);
            Assert.Equal(-8.660254, Straight.VelocityMadeGood(v, Angle.Deg(180)).InKnots, 6);
        }

        [Fact]
        public void ClosestApproachCrossingAndDiverging()
        {
            GlobePoint pa, pb;
            Duration t;
            Distance r;
            // Relative to ours, theirs starts 10 NM east and moves at (−10, −10) kn in east and
            // north components. The closest time is 100 / 200 = 0.5 h, when the gap is (5, −5),
            // which is 10/√2 NM.
            Straight.ClosestApproach(At(0, 0), new Vector(Angle.Zero, Speed.Knots(10)),
                At(0, 10), new Vector(Angle.Deg(270), Speed.Knots(10)), out pa, out pb, out t, out r);
            Assert.Equal(0.5, t.InSeconds / 3600, 3);
            Assert.Equal(10 / Math.Sqrt(2), r.InNM, 2);
            // These two are moving apart, so the closest time would be negative. It is held at
            // now, and the range is the current 2 NM.
            Straight.ClosestApproach(At(0, 0), new Vector(Angle.Deg(270), Speed.Knots(5)),
                At(0, 2), new Vector(Angle.Deg(90), Speed.Knots(5)), out pa, out pb, out t, out r);
            Assert.Equal(0.0, t.InSeconds);                                     // moving apart: closest now
            Assert.Equal(2.0, r.InNM, 3);
        }

        [Fact]
        public void DonutSliceAndKiteDartEdges()
        {
            // A ring from 1 to 2 NM with a 30° half-width. Before Bearing is set, the sector
            // covers north: 1.5 NM north is inside, 0.9 and 2.1 NM fall outside the ring, and 1.5
            // NM east is outside until the bearing becomes 90.
            DonutSlice slice = new DonutSlice(P, Distance.Meters(1852), Distance.Meters(3704), false);
            slice.HalfWidth = Angle.Deg(30);
            Assert.True(slice.Contains(At(1.5, 0)));
            Assert.False(slice.Contains(At(0.9, 0)) || slice.Contains(At(2.1, 0)) || slice.Contains(At(0, 1.5)));
            slice.Bearing = Angle.Deg(90);
            Assert.True(slice.Contains(At(0, 1.5)));

            // 4 NM east: side corners 1 NM either side, 1 NM along.
            KiteDart kite = new KiteDart(P, Angle.Deg(90), Distance.Meters(4 * 1852));
            // The shape narrows from the side corners to the tip. At 2.5 NM along, the half-width
            // is 1 × (4 − 2.5) / 3 = 0.5 NM, so 0.45 NM off the axis is inside and 0.55 is
            // outside. At 1 NM along, the half-width is 1, so 0.95 is inside and 1.05 is outside.
            Assert.True(kite.Contains(At(0.95, 1)) && kite.Contains(At(0, 3.99)) && kite.Contains(At(-0.45, 2.5)));
            Assert.False(kite.Contains(At(1.05, 1)) || kite.Contains(At(0, 4.01)) || kite.Contains(At(0, -0.01)) || kite.Contains(At(0.55, 2.5)));
            // Rebuilding the shape from its descriptor must give the same descriptor back.
            Assert.Equal(kite.Descriptor, new GeometryDescriptor(kite.Descriptor).Create().Descriptor);
            // Moving the position moves the whole shape, here 10 NM north.
            kite.Position = At(10, 0);
            Assert.True(kite.Contains(At(10, 2)) && !kite.Contains(At(0, 2)));
        }

        [Fact]
        public void DeclinationNearPublishedValues()
        {
            // NOAA (WMM2020) for 2020.0: Auckland about 19.8 E, Boulder 8.1 E, New York 12.9 W.
            Assert.InRange(MagneticVarianceCalculation.Calculate(-36.85, 174.76, 2020.0), 18.8, 20.8);
            Assert.InRange(MagneticVarianceCalculation.Calculate(40.015, -105.27, 2020.0), 7.1, 9.1);
            Assert.InRange(MagneticVarianceCalculation.Calculate(40.71, -74.0, 2020.0), -13.9, -11.9);
        }
    }
}
