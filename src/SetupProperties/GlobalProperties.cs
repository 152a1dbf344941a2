/*
 * Keeps user settings as key=value lines in a text file and exposes them as typed properties on
 * one shared instance. Every getter re-reads and parses the whole file, falling back to a default
 * when the key or a parsable value is missing. Every setter reloads the file, replaces one key and
 * rewrites all lines, so nothing is cached in memory. Both paths take the same lock.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Torrimex.Navsuite.Common;
using Torrimex.Navsuite.DataCommon;
using Torrimex.Navsuite.Geo;

namespace Torrimex.Navsuite.SetupProperties
{
    /// <summary>
    /// User settings kept in GlobalProperties.txt (key=value) in the Internal data folder;
    /// defaults where absent; each set is written back.
    /// </summary>
    public class GlobalProperties
    {
        private static readonly GlobalProperties _Instance = new GlobalProperties();
        private readonly object _Lock = new object();

        private GlobalProperties()
        {
        }

        public static GlobalProperties Instance
        {
            get { return _Instance; }
        }

        #region Properties
        public Distance TracksCrossTrack
        {
            get { return Distance.Meters(ReadDouble("TracksCrossTrack", 20.0)); }
            // The "R" format writes a double that parses back to the same value, so a set followed
            // by a get does not drift.
            set { Write("TracksCrossTrack", value.InMeters.ToString("R", CultureInfo.InvariantCulture)); }
        }

        public bool TracksRecordVesselTracks
        {
            // Only the exact text "True" reads as true, so "true" or "1" read as false; the setter
            // writes bool.ToString(), which round-trips.
            get { return Read("TracksRecordVesselTracks", "False") == bool.TrueString; }
            set { Write("TracksRecordVesselTracks", value.ToString()); }
        }

        public Distance NavigationWaypointArrivalDistance
        {
            get { return Distance.Meters(ReadDouble("NavigationWaypointArrivalDistance", 185.2)); }
            set { Write("NavigationWaypointArrivalDistance", value.InMeters.ToString("R", CultureInfo.InvariantCulture)); }
        }

        public BearingMode HeadingPriority
        {
            // This Enum.Parse call is case-sensitive and throws on text that is neither a member
            // name nor a number.
            get { return (BearingMode)Enum.Parse(typeof(BearingMode), Read("HeadingPriority", "True")); }
            set { Write("HeadingPriority", value.ToString()); }
        }

        public string NavigationTDs
        {
            get { return Read("NavigationTDs", ""); }
            set { Write("NavigationTDs", value); }
        }

        public int NavigationGRIIndex
        {
            // The cast truncates toward zero, so a stored "3.9" reads as 3.
            get { return (int)ReadDouble("NavigationGRIIndex", 0); }
            set { Write("NavigationGRIIndex", value.ToString(CultureInfo.InvariantCulture)); }
        }
        #endregion

        #region File access
        private static string FileName
        {
            get { return Path.Combine(DataDirectoryHelper.CurrentSchemaCurrentPath(DataType.Internal), "GlobalProperties.txt"); }
        }

        private Dictionary<string, string> Load()
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            if (File.Exists(FileName))
            {
                foreach (string line in File.ReadAllLines(FileName))
                {
                    int eq = line.IndexOf('=');
                    // Lines with no '=' or starting with it are skipped, and a later duplicate key
                    // overwrites an earlier one; since Write rewrites from this dictionary,
                    // skipped lines vanish on the next set.
                    if (eq > 0)
                    {
                        values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                    }
                }
            }
            return values;
        }

        private string Read(string key, string defaultValue)
        {
            lock (_Lock)
            {
                string value;
                return Load().TryGetValue(key, out value) ? value : defaultValue;
            }
        }

        private double ReadDouble(string key, double defaultValue)
        {
            double value;
            // A missing key yields null, which fails TryParse and falls to defaultValue, as does
            // text not in invariant format such as "185,2".
            return double.TryParse(Read(key, null), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        private void Write(string key, string value)
        {
            lock (_Lock)
            {
                Dictionary<string, string> values = Load();
                values[key] = value;
                File.WriteAllLines(FileName, values.Select(kv => kv.Key + "=" + kv.Value));
            }
        }
        #endregion
    }
}
