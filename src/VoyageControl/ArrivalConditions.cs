using System;
using Torrimex.Navsuite.Geo;

namespace Torrimex.Navsuite.VoyageControl.ArrivalConditions
{
    /// <summary>
    /// Decides when the vessel has arrived at the waypoint of the active leg.
    /// </summary>
    public interface IArrival
    {
        bool HasArrived(Voyage voyage, GlobePoint pos);
    }

    /// <summary>Arrived when the along-track distance left to W2 is at most the parameter.</summary>
    [Serializable]
    public class ArrivalByRemainingATD : IArrival
    {
        private Distance _Distance;

        public ArrivalByRemainingATD(Distance dist)
        {
            _Distance = dist;
        }

        public bool HasArrived(Voyage voyage, GlobePoint pos)
        {
            return voyage.Calc.RemainingATD(pos).InMeters <= _Distance.InMeters;
        }
    }

    /// <summary>Arrived when within the range of W2.</summary>
    [Serializable]
    public class ArrivalInWaypointRange : IArrival
    {
        private Distance _Range;

        public ArrivalInWaypointRange(Distance range)
        {
            _Range = range;
        }

        public bool HasArrived(Voyage voyage, GlobePoint pos)
        {
            return voyage.Calc.DistanceToW2(pos).InMeters <= _Range.InMeters;
        }
    }

    /// <summary>Never arrives by position: only FollowNext moves on.</summary>
    [Serializable]
    public class ArriveManual : IArrival
    {
        public bool HasArrived(Voyage voyage, GlobePoint pos)
        {
            return false;
        }
    }
}
