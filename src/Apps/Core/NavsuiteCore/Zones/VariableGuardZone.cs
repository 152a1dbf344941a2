/*
 * A guard zone whose area is rebuilt from the GPS each time LookAheadTime is set. The area is a
 * KiteDart at the current position along the ground course, as long as speed times look-ahead
 * time.
 */
using Torrimex.Navsuite.DeviceHandlers;
using Torrimex.Navsuite.Geo;

namespace Torrimex.Navsuite.Core.Zones
{
    public class VariableGuardZone : GuardZone
    {
        Duration _LookAheadTime;

        public VariableGuardZone() : base() {}

        public Duration LookAheadTime
        {
            get
            {
                return _LookAheadTime;
            }

            set
            {
                _LookAheadTime = value;
                Vector gcs = NavDevices.GPS.GroundVector;

                Distance dist = gcs.Speed * _LookAheadTime;
                // The area changes only when this setter runs again, not as the GPS position
                // changes.
                _Area = new KiteDart(NavDevices.GPS.Position, gcs.Course, dist);
            }
        }


    }
}
