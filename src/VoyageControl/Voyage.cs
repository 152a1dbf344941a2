using System;
using Torrimex.Navsuite.EventMediator;
using Torrimex.Navsuite.EventMediatorPublishableEvents;
using Torrimex.Navsuite.Geo;
using Torrimex.Navsuite.VoyageControl.ArrivalConditions;

namespace Torrimex.Navsuite.VoyageControl
{
    #region Voyage
    /// <summary>
    /// Following a route: the active leg (W1 to W2), arrival and leg switching, the leg channels
    /// and the underway rules. Track recording lives in Voyage.Tracks.cs.
    /// </summary>
    public partial class Voyage
    {
        #region data
        private ICalculatedChannels _Channels;
        private INavSpace _NavSpace;
        private IRoute _Route;
        private int _Next = -1;             // index of W2 in the route
        private bool _Beyond;
        private VoyageCalc _Calc;
        private Distance _WptArrivalDist;
        private IArrival _DefaultArrival;
        private IArrival _EndArrival;
        private UnderwayRules _UnderwayVoyage;
        private UnderwayRules _UnderwayChart;
        #endregion

        #region ctor
        /// <summary>Does not touch the navigation space, which is still being built.</summary>
        public Voyage(ICalculatedChannels channels, INavSpace navSpace)
        {
            _Channels = channels;
            _NavSpace = navSpace;
            _Calc = new VoyageCalc(GlobeCalc.Instance(Curve.Rhumb));
            _UnderwayVoyage = new UnderwayRules(Speed.Knots(2d), Speed.Knots(1d), channels);
            _UnderwayChart = new UnderwayRules(Speed.Knots(1d), Speed.Knots(0.5d), null);
        }
        #endregion

        #region Properties
        public IRoute Route
        {
            get { return _Route; }
        }

        public VoyageCalc Calc
        {
            get { return _Calc; }
        }

        public Distance WptArrivalDist
        {
            get { return _WptArrivalDist; }
            set { _WptArrivalDist = value; }
        }

        public IArrival DefaultArrival
        {
            get { return _DefaultArrival; }
            set { _DefaultArrival = value; }
        }

        public IArrival EndArrival
        {
            get { return _EndArrival; }
            set { _EndArrival = value; }
        }

        public UnderwayRules UnderwayRulesForVoyage
        {
            get { return _UnderwayVoyage; }
        }

        public UnderwayRules UnderwayRulesForChart
        {
            get { return _UnderwayChart; }
        }
        #endregion

        #region Following
        /// <summary>Goes to a point of the active route from origin.</summary>
        public void Follow(IPosition origin, IRoutePoint rp)
        {
            Follow(_Route, origin, rp);
        }

        /// <summary>Makes route active and goes to its point rp from origin.</summary>
        public void Follow(IRoute route, IPosition origin, IRoutePoint rp)
        {
            int index = -1;
            for (int i = 0; rp != null && i < route.Count; i++)
            {
                if (route.Point(i).ID == rp.ID)
                {
                    index = i;
                }
            }
            if (index < 0)
            {
                throw new ArgumentException("Route point not in the route", "rp");
            }
            _Route = route;
            ResetArrival();
            SetLeg(index, origin.Position);
        }

        /// <summary>Restarts the active leg from pos.</summary>
        public void GoFrom(GlobePoint pos)
        {
            if (_Route != null)
            {
                ResetArrival();
                SetLeg(_Next, pos);
            }
        }

        /// <summary>Moves on to the next point (from pos); past the last point navigates beyond.</summary>
        public void FollowNext(GlobePoint pos)
        {
            if (_Route == null)
            {
                return;
            }
            ResetArrival();
            if (_Next + 1 < _Route.Count)
            {
                SetLeg(_Next + 1, pos);
            }
            else
            {
                _Beyond = true;
            }
        }

        /// <summary>Goes back to the previous point (from pos).</summary>
        public void FollowPrevious(GlobePoint pos)
        {
            if (_Route != null)
            {
                ResetArrival();
                SetLeg(Math.Max(_Next - 1, 0), pos);
            }
        }

        /// <summary>Stops following; the navigation channels are cleared.</summary>
        public void Abort()
        {
            _Route = null;
            _Next = -1;
            _Calc.W1 = null;
            _Calc.W2 = null;
            ResetArrival();
            _NavSpace.ClearNavigationChannels();
            _Channels.WptToOrigBearing(null);
            UpdateWaypointNameChannels();
            PublishLegChanged();
        }

        private void SetLeg(int index, IPosition from)
        {
            _Next = index;
            _Calc.W1 = from;
            _Calc.W2 = _Route.Point(index);
            _Beyond = false;
            UpdateWaypointNameChannels();
            PublishLegChanged();
        }

        public void ResetArrival()
        {
            _Beyond = false;
            _Channels.Arrived(false);
            _Channels.Passed(false);
        }

        public bool NavigatingBeyond()
        {
            return _Beyond;
        }
        #endregion

        #region Update
        /// <summary>
        /// On every position: arrived/passed channels, arrival by the current condition
        /// (EndArrival at the last point), then the next leg or navigating beyond; leg bearings.
        /// </summary>
        public void Update(GlobePoint pos, Vector groundVector)
        {
            if (_Route != null && _Calc.W2 != null)
            {
                _Channels.Arrived(_Calc.DistanceToW2(pos).InMeters <= _WptArrivalDist.InMeters);
                _Channels.Passed(_Calc.RemainingATD(pos).InMeters < 0);

                bool last = _Next == _Route.Count - 1;
                IArrival arrival = last ? _EndArrival : _DefaultArrival;
                if (!_Beyond && arrival != null && arrival.HasArrived(this, pos))
                {
                    if (last)
                    {
                        _Beyond = true;
                    }
                    else
                    {
                        SetLeg(_Next + 1, _Calc.W2);
                    }
                }

                Angle bearing = _Calc.LegCourse;
                bearing.To360();
                _Channels.OrigToWptBearing(bearing);
                bearing = bearing + Angle.Deg(180d);
                bearing.To360();
                _Channels.WptToOrigBearing(bearing);
            }
            UpdateTrack(pos);
        }

        /// <summary>Track recording on each position (Voyage.Tracks.cs).</summary>
        partial void UpdateTrack(GlobePoint pos);

        public void UpdateWaypointNameChannels()
        {
            IRoutePoint w1 = _Calc.W1 as IRoutePoint;
            IRoutePoint w2 = _Calc.W2 as IRoutePoint;
            _Channels.PrevWptName(w1 == null ? null : w1.Name);
            _Channels.WptName(w2 == null ? null : w2.Name);
            if (w2 != null)
            {
                _Channels.WptPosition(w2.Position);
            }
        }

        public void PublishLegChanged()
        {
            IRoutePoint w2 = _Calc.W2 as IRoutePoint;
            EventMediatorFacade.Publish(new LegChangedEventArgs(
                _Route == null ? Guid.Empty : _Route.ID, w2 == null ? Guid.Empty : w2.ID));
        }
        #endregion

        #region Queries
        /// <summary>Bearing to W2 less the course, -180 to 180; false without an active leg.</summary>
        public bool DirectionToSteer(IGlobeCalc gc, GlobePoint pos, Angle course, out Angle dts)
        {
            dts = Angle.Zero;
            if (_Route == null || _Calc.W2 == null)
            {
                return false;
            }
            dts = gc.Course(pos, _Calc.W2.Position) - course;
            dts.To180();
            return true;
        }

        /// <summary>Distance from W2 to the last point along the route.</summary>
        public Distance DistanceCurrentToDestWpt()
        {
            Distance dist = Distance.Zero;
            for (int i = _Next; _Route != null && i >= 0 && i + 1 < _Route.Count; i++)
            {
                dist = dist + _Calc.GC.Length(_Route.Point(i).Position, _Route.Point(i + 1).Position);
            }
            return dist;
        }

        public VoyageStatus GetStatus()
        {
            VoyageStatus stat = new VoyageStatus();
            IRoutePoint w2 = _Calc.W2 as IRoutePoint;
            stat.RouteID = _Route == null ? Guid.Empty : _Route.ID;
            stat.RoutePointID = w2 == null ? Guid.Empty : w2.ID;
            stat.NavigatingBeyond = _Beyond;
            stat.Underway = _UnderwayVoyage.IsUnderway;
            return stat;
        }

        public void CleanUp()
        {
            _Route = null;
            _Calc.W1 = null;
            _Calc.W2 = null;
        }
        #endregion
    }
    #endregion

    #region VoyageCalc
    /// <summary>
    /// Geometry of the active leg W1 to W2. The leg course and length are cached until a
    /// waypoint is set or SetDirty() is called after a point moved.
    /// </summary>
    public class VoyageCalc
    {
        private IGlobeCalc _GC;
        private IPosition _W1;
        private IPosition _W2;
        private bool _Dirty = true;
        private Angle _Course;
        private Distance _Length;

        public VoyageCalc(IGlobeCalc gc)
        {
            _GC = gc;
        }

        public IGlobeCalc GC
        {
            get { return _GC; }
        }

        public IPosition W1
        {
            get { return _W1; }
            set { _W1 = value; _Dirty = true; }
        }

        public IPosition W2
        {
            get { return _W2; }
            set { _W2 = value; _Dirty = true; }
        }

        public void SetDirty()
        {
            _Dirty = true;
        }

        public Angle LegCourse
        {
            get { Refresh(); return _Course; }
        }

        private void Refresh()
        {
            if (_Dirty)
            {
                _Course = _GC.Course(_W1.Position, _W2.Position);
                _Length = _GC.Length(_W1.Position, _W2.Position);
                _Dirty = false;
            }
        }

        /// <summary>Offset of pos from W1 along the leg and across it (positive to starboard), in metres.</summary>
        private void Offset(GlobePoint pos, out double along, out double across)
        {
            Refresh();
            double d = _GC.Length(_W1.Position, pos).InMeters;
            double a = (_GC.Course(_W1.Position, pos).InDeg - _Course.InDeg) * Math.PI / 180d;
            along = d * Math.Cos(a);
            across = d * Math.Sin(a);
        }

        /// <summary>Signed cross-track distance: positive when pos lies to starboard of the leg.</summary>
        public Distance CrossTrackDistance(GlobePoint pos)
        {
            double along, across;
            Offset(pos, out along, out across);
            return Distance.Meters(across);
        }

        /// <summary>Along-track distance left to W2; negative once W2 is passed.</summary>
        public Distance RemainingATD(GlobePoint pos)
        {
            double along, across;
            Offset(pos, out along, out across);
            return Distance.Meters(_Length.InMeters - along);
        }

        public Distance DistanceToW2(GlobePoint pos)
        {
            return _GC.Length(pos, _W2.Position);
        }
    }
    #endregion

    #region UnderwayRules
    /// <summary>
    /// Underway from the on speed, until the speed drops below the (lower) off speed.
    /// </summary>
    public class UnderwayRules
    {
        private Speed _On;
        private Speed _Off;
        private bool _IsUnderway;
        private ICalculatedChannels _Channels;

        public UnderwayRules(Speed on, Speed off, ICalculatedChannels channels)
        {
            _On = on;
            _Off = off;
            _Channels = channels;
        }

        public bool IsUnderway
        {
            get { return _IsUnderway; }
        }

        public void NewSpeed(Speed speed)
        {
            double knots = speed.InKnots;
            if (_IsUnderway ? knots < _Off.InKnots : knots >= _On.InKnots)
            {
                _IsUnderway = !_IsUnderway;
            }
            if (_Channels != null)
            {
                _Channels.Underway(_IsUnderway);
            }
        }
    }
    #endregion
}
