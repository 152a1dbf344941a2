using System;
using Torrimex.Navsuite.Geo;
using Torrimex.Navsuite.VoyageControl;

namespace Torrimex.Navsuite.Core
{
    /// <summary>
    /// A user waypoint: held by the user object manager, referenced by route points, used as the anchor.
    /// AutoDelete waypoints go with the last route that uses them.
    /// </summary>
    public class WayPoint : NavObject, IWayPoint
    {
        private bool _Display = true;
        private bool _AutoDelete;

        public WayPoint(Guid guid, string name, GlobePoint pos, bool autoDelete)
            : base(guid)
        {
            Name = name;
            Position = pos;
            _AutoDelete = autoDelete;
            _Created = DateTime.UtcNow;
        }

        public override bool Display
        {
            get { return _Display; }
            set { _Display = value; }
        }

        public bool AutoDelete
        {
            get { return _AutoDelete; }
            set { _AutoDelete = value; }
        }
    }
}
