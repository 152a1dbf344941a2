using System;
using System.Globalization;
using Torrimex.Navsuite.Geo;

namespace Torrimex.Navsuite.Common
{
    /// <summary>
    /// Biases of the local time zone (UTC = local time + bias), in standard and daylight time.
    /// </summary>
    public class TimeZoneInformation
    {
        private readonly TimeSpan _StandardBias;
        private readonly TimeSpan _DaylightBias;

        private TimeZoneInformation(TimeZoneInfo zone)
        {
            TimeSpan daylightDelta = TimeSpan.Zero;
            foreach (TimeZoneInfo.AdjustmentRule rule in zone.GetAdjustmentRules())
            {
                if (rule.DateStart <= DateTime.Today && DateTime.Today <= rule.DateEnd)
                {
                    daylightDelta = rule.DaylightDelta;
                }
            }
            _StandardBias = -zone.BaseUtcOffset;
            _DaylightBias = _StandardBias - daylightDelta;
        }

        public static TimeZoneInformation CurrentTimeZone
        {
            get { return new TimeZoneInformation(TimeZoneInfo.Local); }
        }

        public TimeSpan StandardBias
        {
            get { return _StandardBias; }
        }

        public TimeSpan DaylightBias
        {
            get { return _DaylightBias; }
        }
    }

    /// <summary>
    /// Stand-in for the Loran-C time differences of a position: holds the GRI, the position and
    /// the TD selection; the TDs themselves are not computed.
    /// </summary>
    [Serializable]
    public class TDPair
    {
        private readonly int _GRI;
        private readonly GlobePoint _Position;
        private readonly string _TDs;

        public TDPair(int gri, GlobePoint pos, string tds)
        {
            _GRI = gri;
            _Position = pos;
            _TDs = tds;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "GRI {0} TDs {1} at {2:0.00000} {3:0.00000}", _GRI, _TDs, _Position.LatDeg, _Position.LonDeg);
        }
    }
}
