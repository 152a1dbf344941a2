/*
 * Formats numbers for the custom "ns." specs and leaves other formats to the value's own
 * formatting. The text after the prefix is split into a kind, an optional ".+u" unit flag and a
 * bracketed number format that defaults to "0.0". A bearing is marked M or T from two flags set by
 * other code; ChannelManager sets the availability flag. The single instance is returned by
 * GetFormat only for ICustomFormatter requests.
 */
using System;
using System.Globalization;

using Torrimex.Navsuite.Geo;

namespace Torrimex.Navsuite.Common.UnitConversion
{
    /// <summary>
    /// Formats nautical values: "ns.Kind[.+u][number format]", Kind one of Latitude, Longitude
    /// (degrees, as 36°50.400'S), Speed (m/s shown in knots), Depth (metres), Temperature (°C),
    /// Bearing (degrees, marked T, or M in magnetic mode with a variation available).
    /// ".+u" adds the unit; "[0.0]" is the number format. Other formats format as usual.
    /// </summary>
    public class NauticalFormatProvider : IFormatProvider, ICustomFormatter
    {
        #region Private members
        private static readonly NauticalFormatProvider _Instance = new NauticalFormatProvider();
        private const string Prefix = "ns.";

        /// <summary>
        /// Volatile because these flags are written by update calls and read by Format on other
        /// threads without a lock.
        /// </summary>
        private volatile BearingMode _BearingMode = BearingMode.True;
        private volatile bool _MagVarAvailable;
        #endregion

        private NauticalFormatProvider()
        {
        }

        public static NauticalFormatProvider Instance
        {
            get { return _Instance; }
        }

        #region Public methods
        public void UpdateBearingMode(BearingMode mode)
        {
            _BearingMode = mode;
        }

        public void UpdateMagVarAvailability(bool available)
        {
            _MagVarAvailable = available;
        }

        public object GetFormat(Type formatType)
        {
            return formatType == typeof(ICustomFormatter) ? this : null;
        }

        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            // A null arg formats as an empty string even under an "ns." spec.
            if (format == null || !format.StartsWith(Prefix) || arg == null)
            {
                IFormattable formattable = arg as IFormattable;
                return formattable != null ? formattable.ToString(format, CultureInfo.CurrentCulture) : (arg ?? "").ToString();
            }

            string spec = format.Substring(Prefix.Length);
            string number = "0.0";
            // For example, "ns.Speed.+u[0.00]" gives number "0.00", spec "Speed.+u", withUnit true
            // and kind "Speed". Without a closing bracket the number format runs to the end of the
            // text.
            int open = spec.IndexOf('[');
            if (open >= 0)
            {
                int close = spec.IndexOf(']', open);
                number = spec.Substring(open + 1, (close < 0 ? spec.Length : close) - open - 1);
                spec = spec.Substring(0, open);
            }
            bool withUnit = spec.Contains(".+u");
            string kind = spec.Split('.')[0];
            double value = Convert.ToDouble(arg, CultureInfo.InvariantCulture);

            switch (kind)
            {
                case "Latitude":
                    return DegreesMinutes(value, value < 0 ? 'S' : 'N');
                case "Longitude":
                    return DegreesMinutes(value, value < 0 ? 'W' : 'E');
                case "Speed":
                    // Multiplying m/s by 3600 gives metres per hour, and dividing by metres per
                    // nautical mile turns that into knots.
                    return Number(value * 3600.0 / Distance.MetersPerNM, number, withUnit ? " kn" : "");
                case "Depth":
                    return Number(value, number, withUnit ? " m" : "");
                case "Temperature":
                    return Number(value, number, withUnit ? " °C" : "");
                case "Bearing":
                    // Wraps any angle into 0 to below 360, negatives included. For example, -10
                    // gives 350 and 370 gives 10.
                    double deg = ((value % 360.0) + 360.0) % 360.0;
                    string mark = (_BearingMode == BearingMode.Magnetic && _MagVarAvailable) ? "M" : "T";
                    return Number(deg, number, (withUnit ? "°" : "") + mark);
                default:
                    return Number(value, number, "");
            }
        }
        #endregion

        private static string Number(double value, string number, string unit)
        {
            return value.ToString(number, CultureInfo.InvariantCulture) + unit;
        }

        // 36°50.400'S: whole degrees, minutes to thousandths, hemisphere.
        private static string DegreesMinutes(double degrees, char hemisphere)
        {
            // Rounded to whole thousandths of a minute before the split, so the minutes can never
            // print as 60.000. For example, -36.84 gives 2210400, which prints as 36°50.400'S.
            long thousandths = (long)Math.Round(Math.Abs(degrees) * 60000.0);
            return string.Format(CultureInfo.InvariantCulture, "{0}°{1:00.000}'{2}",
                thousandths / 60000, (thousandths % 60000) / 1000.0, hemisphere);
        }
    }
}
