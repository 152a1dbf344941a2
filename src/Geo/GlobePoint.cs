using System;

namespace Torrimex.Navsuite.Geo
{
    /// <summary>Anything with a position on the globe.</summary>
    public interface IPosition
    {
        GlobePoint Position { get; }
    }

    /// <summary>How positions are joined: rhumb line (loxodrome) or straight line on a flat local plane.</summary>
    public enum Curve
    {
        Rhumb,
        Straight
    }

    /// <summary>A position on the globe; latitude and longitude in radians.</summary>
    [Serializable]
    public struct GlobePoint : IPosition
    {
        private double _Lat;
        private double _Lon;

        public static readonly GlobePoint Zero = new GlobePoint(0.0, 0.0);

        /// <summary>Default position: Hauraki Gulf, off Auckland (NZ).</summary>
        public static readonly GlobePoint TorrimexNZ = new GlobePoint(Angle.Deg(-36.65), Angle.Deg(175.0));

        public GlobePoint(double lat, double lon)
        {
            _Lat = lat;
            _Lon = lon;
        }

        public GlobePoint(Angle lat, Angle lon)
            : this(lat.Rad, lon.Rad)
        {
        }

        public double Lat
        {
            get { return _Lat; }
        }

        public double Lon
        {
            get { return _Lon; }
        }

        public double LatDeg
        {
            get { return _Lat * 180.0 / Math.PI; }
        }

        public double LonDeg
        {
            get { return _Lon * 180.0 / Math.PI; }
        }

        public bool IsZero
        {
            get { return _Lat == 0.0 && _Lon == 0.0; }
        }

        /// <summary>True when pos lies within accuracy metres.</summary>
        public bool Equals(GlobePoint pos, int accuracy)
        {
            return GlobeCalc.Instance(Curve.Rhumb).Length(this, pos).InMeters <= accuracy;
        }

        public bool ExactlyEquals(GlobePoint pos)
        {
            return _Lat == pos._Lat && _Lon == pos._Lon;
        }

        public GlobePoint Position
        {
            get { return this; }
        }
    }
}
