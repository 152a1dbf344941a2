/*
 * Small value types for navigation quantities. Each keeps one double in a fixed unit (radians,
 * metres, metres per second or seconds) and converts only through factory methods and In…
 * properties. Operators mix them across types: distance divided by speed gives a duration, speed
 * times a duration gives a distance. Depth and Temperature use NaN as Unknown and override Equals
 * so that two unknowns compare equal.
 */
using System;
using System.Globalization;

namespace Torrimex.Navsuite.Geo
{
    #region Angle
    /// <summary>An angle, held in radians.</summary>
    [Serializable]
    public struct Angle
    {
        private double _Rad;

        public static readonly Angle Zero = new Angle(0.0);

        public Angle(double rad)
        {
            _Rad = rad;
        }

        public static Angle Deg(double deg)
        {
            return new Angle(deg * Math.PI / 180.0);
        }

        public double Rad
        {
            get { return _Rad; }
        }

        public double InDeg
        {
            get { return _Rad * 180.0 / Math.PI; }
        }

        /// <summary>Brings the angle into [0,360).</summary>
        public void To360()
        {
            // To360 and To180 change the struct in place, so called on a copy, such as a
            // property's returned value, they leave the original unchanged. % keeps the dividend's
            // sign: -90° gives -π/2, which is shifted to 3π/2 (270°).
            _Rad = _Rad % (2 * Math.PI);
            if (_Rad < 0)
                _Rad += 2 * Math.PI;
            // Adding 2π to a tiny negative remainder can round to exactly 2π; this folds that case
            // to 0, keeping the result in [0, 2π).
            if (_Rad >= 2 * Math.PI)
                _Rad = 0.0;
        }

        /// <summary>Brings the angle into (-180,180].</summary>
        public void To180()
        {
            To360();
            // E.g. 270° becomes 3π/2 and then -π/2 (-90°); exactly 180° stays π because the test
            // is strict.
            if (_Rad > Math.PI)
                _Rad -= 2 * Math.PI;
        }

        public static Angle operator +(Angle a, Angle b)
        {
            // No normalising is done: 350° + 20° gives 370° until To360 is called.
            return new Angle(a._Rad + b._Rad);
        }

        public static Angle operator -(Angle a, Angle b)
        {
            return new Angle(a._Rad - b._Rad);
        }
    }
    #endregion Angle

    #region Distance
    /// <summary>A distance, held in metres.</summary>
    [Serializable]
    public struct Distance
    {
        /// <summary>
        /// One nautical mile in metres; Speed derives its knot factor from it.
        /// </summary>
        internal const double MetersPerNM = 1852.0;
        private double _Meters;

        public static readonly Distance Zero = new Distance(0.0);

        /// <summary>
        /// Private, so values are made only through Meters, which keeps the unit explicit.
        /// </summary>
        private Distance(double meters)
        {
            _Meters = meters;
        }

        public static Distance Meters(double meters)
        {
            return new Distance(meters);
        }

        public double InMeters
        {
            get { return _Meters; }
        }

        public double InNM
        {
            get { return _Meters / MetersPerNM; }
        }

        public static Distance operator +(Distance a, Distance b)
        {
            return new Distance(a._Meters + b._Meters);
        }

        public static Duration operator /(Distance d, Speed s)
        {
            // Metres ÷ m/s gives seconds, ÷ 3600 gives hours for Hours, e.g. 1852 m at 1 knot
            // gives 3600 s. A zero speed gives infinity (NaN for a zero distance) under double
            // rules.
            return Duration.Hours(d._Meters / s.InMetersPerSecond / 3600.0);
        }

        public static Speed operator /(Distance d, Duration t)
        {
            // A zero duration likewise gives infinity or NaN.
            return Speed.MetersPerSecond(d._Meters / t.InSeconds);
        }

        /// <summary>Metres, invariant culture, e.g. "1234.5 m".</summary>
        public override string ToString()
        {
            // Rounds to at most two decimals and drops trailing zeros: 10 prints as "10 m" and
            // 3.456 as "3.46 m".
            return _Meters.ToString("0.##", CultureInfo.InvariantCulture) + " m";
        }
    }
    #endregion Distance

    #region Speed
    /// <summary>A speed, held in metres per second.</summary>
    [Serializable]
    public struct Speed
    {
        /// <summary>
        /// 1852 / 3600, about 0.5144 m/s per knot.
        /// </summary>
        private const double MetersPerSecondPerKnot = Distance.MetersPerNM / 3600.0;
        private double _Mps;

        public static Speed Knots(double knots)
        {
            Speed s;
            s._Mps = knots * MetersPerSecondPerKnot;
            return s;
        }

        public static Speed MetersPerSecond(double mps)
        {
            Speed s;
            s._Mps = mps;
            return s;
        }

        public double InKnots
        {
            get { return _Mps / MetersPerSecondPerKnot; }
        }

        public double InMetersPerSecond
        {
            get { return _Mps; }
        }

        public static Distance operator *(Speed s, Duration t)
        {
            // E.g. 5 knots for one hour: about 2.572 m/s × 3600 s = 9260 m, which is 5 NM.
            return Distance.Meters(s._Mps * t.InSeconds);
        }
    }
    #endregion Speed

    #region Duration
    /// <summary>A length of time, held in seconds.</summary>
    [Serializable]
    public struct Duration
    {
        private double _Seconds;

        public Duration(TimeSpan span)
        {
            // TotalSeconds keeps fractions of a second.
            _Seconds = span.TotalSeconds;
        }

        public static Duration Hours(double hours)
        {
            Duration d;
            d._Seconds = hours * 3600.0;
            return d;
        }

        public double InSeconds
        {
            get { return _Seconds; }
        }

        public TimeSpan TimeSpan
        {
            get { return TimeSpan.FromSeconds(_Seconds); }
        }

        public static Duration operator +(Duration a, Duration b)
        {
            // The sum goes through hours and back, so it equals the plain sum up to rounding.
            return Hours((a._Seconds + b._Seconds) / 3600.0);
        }
    }
    #endregion Duration

    #region Vector
    /// <summary>A course (true) and a speed.</summary>
    [Serializable]
    public struct Vector
    {
        private Angle _Course;
        private Speed _Speed;

        /// <summary>
        /// new Speed() is zero m/s, so Null is course 0 at rest.
        /// </summary>
        public static readonly Vector Null = new Vector(Angle.Zero, new Speed());

        public Vector(Angle course, Speed speed)
        {
            _Course = course;
            _Speed = speed;
        }

        public Angle Course
        {
            get { return _Course; }
        }

        public Speed Speed
        {
            get { return _Speed; }
        }
    }
    #endregion Vector

    #region Depth & Temperature
    /// <summary>A depth in metres; Unknown when no sounding.</summary>
    [Serializable]
    public struct Depth
    {
        private double _Meters;

        public static readonly Depth Unknown = Meters(double.NaN);

        public static Depth Meters(double meters)
        {
            Depth d;
            d._Meters = meters;
            return d;
        }

        public double InMeters
        {
            get { return _Meters; }
        }

        public bool IsUnknown()
        {
            // NaN never equals itself under ==, so IsNaN is the test for Unknown.
            return double.IsNaN(_Meters);
        }

        public override bool Equals(object obj)
        {
            // double.Equals counts NaN as equal to NaN, so Unknown.Equals(Unknown) is true.
            return obj is Depth && _Meters.Equals(((Depth)obj)._Meters);
        }

        public override int GetHashCode()
        {
            // Built from the same double as Equals, so equal depths hash alike and can serve as
            // dictionary keys.
            return _Meters.GetHashCode();
        }
    }

    /// <summary>A temperature in degrees Celsius; Unknown when no reading.</summary>
    [Serializable]
    public struct Temperature
    {
        private double _Celsius;

        public static readonly Temperature Unknown = Celsius(double.NaN);

        public static Temperature Celsius(double celsius)
        {
            Temperature t;
            t._Celsius = celsius;
            return t;
        }

        public double InCelsius
        {
            get { return _Celsius; }
        }

        public bool IsUnknown()
        {
            return double.IsNaN(_Celsius);
        }

        public override bool Equals(object obj)
        {
            // Same NaN rule as Depth: two Unknown temperatures are equal.
            return obj is Temperature && _Celsius.Equals(((Temperature)obj)._Celsius);
        }

        public override int GetHashCode()
        {
            return _Celsius.GetHashCode();
        }
    }
    #endregion Depth & Temperature
}
