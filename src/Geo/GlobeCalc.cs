using System;

namespace Torrimex.Navsuite.Geo
{
    /// <summary>Calculations between positions along one kind of curve.</summary>
    public interface IGlobeCalc
    {
        Distance Length(GlobePoint from, GlobePoint to);
        Angle Course(GlobePoint from, GlobePoint to);
        Speed VelocityMadeGood(Vector vector, Angle bearing);
        GlobePoint Travel(GlobePoint pos, Vector vector, Duration duration);
        void ClosestApproach(GlobePoint pa, Vector va, GlobePoint pb, Vector vb,
            out GlobePoint pa2, out GlobePoint pb2, out Duration time, out Distance range);
    }

    /// <summary>
    /// Globe calculations on a sphere whose arc minute is one nautical mile.
    /// Rhumb: loxodrome (constant course). Straight: flat local plane about the mid latitude.
    /// </summary>
    public class GlobeCalc : IGlobeCalc
    {
        /// <summary>Earth radius in metres: one minute of arc is 1852 m.</summary>
        private const double Radius = Distance.MetersPerNM * 10800.0 / Math.PI;

        /// <summary>
        /// Two shared instances; Instance only hands these out and never builds a new one.
        /// </summary>
        private static readonly GlobeCalc _Rhumb = new GlobeCalc(Curve.Rhumb);
        private static readonly GlobeCalc _Straight = new GlobeCalc(Curve.Straight);
        private Curve _Curve;

        private GlobeCalc(Curve curve)
        {
            _Curve = curve;
        }

        public static IGlobeCalc Instance(Curve curve)
        {
            // Any curve other than Straight gets the rhumb instance.
            return curve == Curve.Straight ? _Straight : _Rhumb;
        }

        #region Helpers
        /// <summary>Longitude difference into (-pi,pi].</summary>
        private static double Wrap(double lon)
        {
            Angle a = new Angle(lon);
            a.To180();
            return a.Rad;
        }

        /// <summary>East distance (radians of arc) per radian of longitude between two latitudes.</summary>
        private double Scale(double lat1, double lat2)
        {
            if (_Curve == Curve.Straight)
                return Math.Cos((lat1 + lat2) / 2);
            // Difference of Mercator latitudes; tan goes to infinity at a pole, so callers keep
            // latitudes short of +-pi/2.
            double dPsi = Math.Log(Math.Tan(Math.PI / 4 + lat2 / 2) / Math.Tan(Math.PI / 4 + lat1 / 2));
            // On an east-west course dPsi is zero and dLat/dPsi is 0/0, so the limit cos(lat1) is
            // used.
            return Math.Abs(dPsi) > 1e-12 ? (lat2 - lat1) / dPsi : Math.Cos(lat1);
        }

        /// <summary>North and east offsets in metres from a to b.</summary>
        private void Offsets(GlobePoint a, GlobePoint b, out double north, out double east)
        {
            north = (b.Lat - a.Lat) * Radius;
            // Wrapping makes 179E to 179W a 2 degree step east, not 358 degrees west.
            east = Wrap(b.Lon - a.Lon) * Scale(a.Lat, b.Lat) * Radius;
        }
        #endregion Helpers

        #region IGlobeCalc Members
        public Distance Length(GlobePoint from, GlobePoint to)
        {
            double n, e;
            Offsets(from, to, out n, out e);
            return Distance.Meters(Math.Sqrt(n * n + e * e));
        }

        /// <summary>True course from one position to the other, in [0,360).</summary>
        public Angle Course(GlobePoint from, GlobePoint to)
        {
            double n, e;
            Offsets(from, to, out n, out e);
            // Atan2(east, north) gives 0 at north and 90 at east, so courses run clockwise as on a
            // compass.
            Angle a = new Angle(Math.Atan2(e, n));
            a.To360();
            return a;
        }

        /// <summary>Speed made good along bearing: speed times cos(course - bearing).</summary>
        public Speed VelocityMadeGood(Vector vector, Angle bearing)
        {
            return Speed.MetersPerSecond(vector.Speed.InMetersPerSecond * Math.Cos(vector.Course.Rad - bearing.Rad));
        }

        public GlobePoint Travel(GlobePoint pos, Vector vector, Duration duration)
        {
            double d = (vector.Speed * duration).InMeters / Radius;
            double c = vector.Course.Rad;
            double limit = Math.PI / 2 - 1e-9;
            // Held just short of a pole, where Scale would give zero or infinity.
            double lat = Math.Max(-limit, Math.Min(limit, pos.Lat + d * Math.Cos(c)));
            double q = Scale(pos.Lat, lat);
            // A scale of zero leaves the longitude unchanged.
            double dLon = Math.Abs(q) > 1e-12 ? d * Math.Sin(c) / q : 0.0;
            return new GlobePoint(lat, Wrap(pos.Lon + dLon));
        }

        /// <summary>
        /// Where and when two moving objects come closest (time never negative:
        /// objects moving apart are closest now).
        /// </summary>
        public void ClosestApproach(GlobePoint pa, Vector va, GlobePoint pb, Vector vb,
            out GlobePoint pa2, out GlobePoint pb2, out Duration time, out Distance range)
        {
            double n, e;
            Offsets(pa, pb, out n, out e);
            double sa = va.Speed.InMetersPerSecond, sb = vb.Speed.InMetersPerSecond;
            double we = sb * Math.Sin(vb.Course.Rad) - sa * Math.Sin(va.Course.Rad);
            double wn = sb * Math.Cos(vb.Course.Rad) - sa * Math.Cos(va.Course.Rad);
            double w2 = we * we + wn * wn;
            // Minimises |p + w t| over t, with p the offset of b from a and w the velocity of b
            // relative to a. With b 1000 m north and closing at 10 m/s: t = -(1000 * -10) / 100 =
            // 100 s. With equal vectors the range never changes, so t is 0.
            double t = w2 > 1e-12 ? -(e * we + n * wn) / w2 : 0.0;

            // t is in seconds; a negative t means the closest point is past, so now is used.
            time = Duration.Hours(Math.Max(0.0, t) / 3600.0);
            // Both end points follow the curve, and the range is then measured again between them.
            pa2 = Travel(pa, va, time);
            pb2 = Travel(pb, vb, time);
            range = Length(pa2, pb2);
        }
        #endregion IGlobeCalc Members
    }
}
