/*
 * Guard zone whose area is a donut slice centred on the GPS position, lying between a minimum and
 * a maximum distance and pointed along the GPS ground course.
 */
using System;
using Torrimex.Navsuite.Geo;
using Torrimex.Navsuite.VoyageControl;
using Torrimex.Navsuite.Core.Zones;
using Torrimex.Navsuite.DeviceHandlers;


namespace Torrimex.Navsuite.Core.Zones
{
    public class DistanceBasedGuardZone : GuardZone
    {
        private Distance _MinDistance;
        private Distance _MaxDistance;

        public DistanceBasedGuardZone() : base() { }

        public void SetDistance(Distance min, Distance max)
        {
            // Equal min and max are accepted; max below min throws before any field changes, so
            // the previous area stays.
            if (max.InNM < min.InNM)
            {
                throw new ArgumentException();
            }

            _MinDistance = min;
            _MaxDistance = max;

            DefineArea();
        }

        public Distance MaxDistance
        {
            get { return _MaxDistance; }
        }

        public Distance MinDistance
        {
            get { return _MinDistance; }
        }
		
        private void DefineArea()
        {
			// GPS position and course are read only when SetDistance calls this.
			DonutSlice slice = new DonutSlice(NavDevices.GPS.Position, _MinDistance, _MaxDistance, false);
            slice.HalfWidth = _HalfWidth;

			slice.Bearing = NavDevices.GPS.GroundVector.Course;
            _Area = slice;
        }
    }
}
