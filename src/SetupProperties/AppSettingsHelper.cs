using System;
using System.Configuration;
using System.Globalization;

namespace Torrimex.Navsuite.SetupProperties
{
    /// <summary>
    /// Position acceptance: Term accepts most, Level2 least.
    /// </summary>
    public enum PosAccept
    {
        Term,
        Level1,
        Level2
    }

    /// <summary>
    /// Where the GPS fix quality comes from.
    /// </summary>
    public enum FixQualitySource
    {
        GPSQ,
        GPSTimeout,
        Term
    }

    /// <summary>
    /// The appSettings of App.config, with defaults where absent.
    /// </summary>
    public static class AppSettingsHelper
    {
        public static PosAccept PositionAcceptanceLevel
        {
            get { return (PosAccept)Enum.Parse(typeof(PosAccept), Get("PosAccept", "Term"), true); }
        }

        public static FixQualitySource FixQualitySource
        {
            get { return (FixQualitySource)Enum.Parse(typeof(FixQualitySource), Get("FixQualitySource", "GPSQ"), true); }
        }

        /// <summary>
        /// Jump (arc-seconds) beyond which a new position is doubted.
        /// </summary>
        public static double PositionLeap
        {
            get { return double.Parse(Get("PositionLeap", "3600"), CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// Doubted positions in a row after which the new position is accepted.
        /// </summary>
        public static int AcceptPositionLeap
        {
            get { return int.Parse(Get("AcceptPositionLeap", "2"), CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// Bits: 1 position, 2 ground vector, 4 water vector queued on the model server.
        /// </summary>
        public static int AsyncModelUpdate
        {
            get { return int.Parse(Get("AsyncModelUpdate", "0"), CultureInfo.InvariantCulture); }
        }

        public static int UdpListenPort
        {
            get { return int.Parse(Get("UdpListenPort", "47001"), CultureInfo.InvariantCulture); }
        }

        public static string UdpServerAddress
        {
            get { return Get("UdpServerAddress", "localhost"); }
        }

        public static int UdpServerPort
        {
            get { return int.Parse(Get("UdpServerPort", "47000"), CultureInfo.InvariantCulture); }
        }

        private static string Get(string key, string defaultValue)
        {
            string value = ConfigurationManager.AppSettings[key];
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }
    }
}
