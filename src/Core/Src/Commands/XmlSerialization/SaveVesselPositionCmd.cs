/*
 * Command that captures a position and ground vector at construction. When executed, it writes
 * them to a file as one line of comma-separated text and returns null.
 */
using System;
using Torrimex.Navsuite.CommandQueue;
using Torrimex.Navsuite.Geo;
using Torrimex.Navsuite.Logging;
using System.IO;
using System.Globalization;

namespace Torrimex.Navsuite.Core
{
    public class SaveVesselPositionCmd : ICommand
    {
        private string _Path;
        private GlobePoint _Pos;
        private Vector _GroundVector;

        public SaveVesselPositionCmd(string path, GlobePoint pos, Vector groundVector)
        {
            _Path = path;
            _Pos = pos;
            _GroundVector = groundVector;
        }

        public object Execute()
        {
            // A zero position writes nothing and leaves any existing file as it was.
            if (!_Pos.IsZero)
            {
                // Invariant culture keeps the decimal point fixed so the commas stay unambiguous,
                // e.g. latitude 51.5, longitude -0.12, course 90, speed 5 gives
                // 51.500000,-0.120000,90.0,5.0.
                string text = String.Format(CultureInfo.InvariantCulture, "{0:F6},{1:F6},{2:F1},{3:F1}", 
                    _Pos.LatDeg, _Pos.LonDeg, _GroundVector.Course.InDeg, _GroundVector.Speed.InKnots);
                try
                {
                    // WriteAllText replaces the whole file, and any failure here is swallowed so
                    // Execute still returns null.
                    File.WriteAllText(_Path, text);
                }
                catch
                {
                    // ignore
                }
            }
            return null;
        }
    }
}
