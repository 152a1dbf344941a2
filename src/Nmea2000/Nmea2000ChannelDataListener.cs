using System;
using Torrimex.Navsuite.Common;
using Torrimex.Navsuite.Common.UnitConversion;
using Torrimex.Navsuite.EventMediatorInterface;
using Torrimex.Navsuite.EventMediatorPublishableEvents;
using Torrimex.Navsuite.Geo;

namespace Torrimex.Navsuite.Nmea2000
{
    /// <summary>
    /// Holds the magnetic variation calculated from the vessel's position (degrees, east positive),
    /// used while no variation channel is available.
    /// </summary>
    public class Nmea2000ChannelDataListener
    {
        #region Members
        private static readonly Nmea2000ChannelDataListener _Instance = new Nmea2000ChannelDataListener();
        private readonly object _Locker = new object();
        private double? _CalculatedMagVar;
        #endregion

        private Nmea2000ChannelDataListener()
        {
        }

        public static Nmea2000ChannelDataListener Instance
        {
            get { return _Instance; }
        }

        /// <summary>
        /// Null when unknown (cleared after an accepted position leap).
        /// </summary>
        public double? CalculatedMagVar
        {
            get { lock (_Locker) { return _CalculatedMagVar; } }
            set { lock (_Locker) { _CalculatedMagVar = value; } }
        }

        #region Event handlers
        /// <summary>
        /// Calculates the variation again at the first valid position while it is unknown.
        /// </summary>
        [EventHandler(typeof(PositionChangedEventArgs))]
        private void PositionChanged(GlobePoint position, PositionStatus status, int numSats)
        {
            // Worked out once and kept until cleared, so it is not done again for every fix.
            if (status != PositionStatus.Valid || CalculatedMagVar.HasValue)
            {
                return;
            }
            DateTime now = DateTime.Now;
            // Year as a fraction: day 73 adds 73 / 365.25, about 0.2. DayOfYear is divided by a
            // double, so it does not truncate.
            CalculatedMagVar = MagneticVarianceCalculation.Calculate(position.LatDeg, position.LonDeg,
                now.Year + now.DayOfYear / 365.25);
            // Lets formatted bearings use the variation now that one is known.
            NauticalFormatProvider.Instance.UpdateMagVarAvailability(true);
        }
        #endregion
    }
}
