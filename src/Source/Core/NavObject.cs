using System;
using Torrimex.Navsuite.Core.Commands;
using Torrimex.Navsuite.Core.Zones;
using Torrimex.Navsuite.EventMediator;
using Torrimex.Navsuite.EventMediatorInterface;
using Torrimex.Navsuite.EventMediatorPublishableEvents;
using Torrimex.Navsuite.Geo;
using Torrimex.Navsuite.SetupProperties;
using Torrimex.Navsuite.VoyageControl;
using Torrimex.Navsuite.DeviceHandlers;
using Torrimex.Navsuite.Common;

namespace Torrimex.Navsuite.Core
{
	
	#region NavObject
	/// <summary>
	/// A navigation object (track, route, nav object)
	/// </summary>
	public abstract class NavObject : INavObject, IPosition
	{
        /// <summary>Unique identifier.</summary>
		protected Guid _Guid;

		private string _Name;

		/// <summary>Stores Torrimex extensions.
        /// This string also holds the features ie settings and overrides.</summary>
        private string _Features = string.Empty;

		/// <summary>TimeDate the last user-initiated change</summary>
		private DateTime _Modified;
		
		/// <summary>Position at start of track/route/navobject</summary>
		private GlobePoint _Position;
		
		/// <summary>Heading and Speed over the ground at creation of track/route/navobject.</summary>
		private Vector _GroundVector;

		/// <summary>Time of creation (UTC).</summary>
		protected DateTime _Created;

		/// <summary>Various warning zones.</summary>
		protected WarningZone[] _WarningZones;

        public abstract bool Display { get; set; }

        public NavObject(Guid guid)
		{
			_Guid = guid;
		}

		/// <summary>Unique identifier.</summary>
		public Guid Guid
		{
			get { return _Guid; }
		}

		/// <summary>UniCode name maximum 40 characters.</summary>
		public string Name
		{
			get
			{
				return _Name;
			}
			set 
			{ 
				_Name = value; 
			}
		}

        /// <summary>Features string, ie settings and overrides.</summary>
        public string Features
        {
            get { return _Features; }
            set { _Features = value; }
        }


		/// <summary>TimeDate</summary>
		/// <value>The time the nav object was created</value>
		public DateTime TimeCreated
		{
			get { return _Created; }
			set{ _Created = value.ToUniversalTime(); } 
		}
		// Required by NavDataFactory.LoadObjects() 
		public void InitUTC(DateTime utc)
		{
			_Created = utc;			// UTC
		}

		/// <summary>TimeDate</summary>
		/// <value>The time the nav object was modified.</value>
		public DateTime TimeModified
		{
			get { return _Modified; }
		}

		#region Bearing & Range
		/// <summary>Bearing when projected from current GPS position.</summary>
		public Angle Bearing()
		{
			IGlobeCalc calc = GlobeCalc.Instance(NavSpace.Curve);
			return calc.Course (NavDevices.GPS.Position, Position);
		}

		/// <summary>Distance when projected from current GPS position.</summary>
		public Distance Range()
		{
			IGlobeCalc calc = GlobeCalc.Instance(NavSpace.Curve);
			return calc.Length (NavDevices.GPS.Position, Position);
		}
		#endregion Bearing & Range

		#region IPosition Members

		/// <summary>GlobePoint at creation of track/route/navobject</summary>
		public virtual GlobePoint Position
		{
            set
            {
                _Position = value;

                if (_WarningZones != null)
                {
                    foreach (WarningZone zone in _WarningZones)
                        zone.Sync();
                }
            }

			get
			{
                return _Position;
			}
		}

		#endregion IPosition

		#region Courses
		/// <summary>Heading and Speed over the ground at creation of track/route/navobject.</summary>
		public virtual Vector GroundVector
		{
            set
            {
                _GroundVector = value;
            }
            get 
			{
				return _GroundVector;
			}
		}

		/// <summary>Calculates and returns the position.</summary>
		public virtual GlobePoint PredictedPosition(Duration dur)
		{
			return NavObjectCommon.PredictedPosition(this, dur);
		}

		/// <summary>Calculates and returns the position.</summary>
		public virtual GlobePoint ClosestPointOfApproach (INavObject obj)
		{
			return NavObjectCommon.ClosestPointOfApproach(this, obj);
		}

        #endregion Courses

        public IZone[] WarningZones { get { return _WarningZones; } set { _WarningZones = (WarningZone[])value; } }

        public int WarningZoneCount
        {
            get
            {
                if (_WarningZones != null)
                    return _WarningZones.Length;
                return 0;
            }
        }

        public void Modify()
		{
			_Modified = DateTime.UtcNow;
		}
	}
	#endregion NavObject


	public static class NavObjectCommon
	{

		/// <summary>Bearing when projected from current GPS position.</summary>
		public static Angle Bearing(INavObject obj)
		{
			IGlobeCalc calc = GlobeCalc.Instance(NavSpace.Curve);
			return calc.Course (NavDevices.GPS.Position, obj.Position);
		}

		/// <summary>Distance when projected from current GPS position.</summary>
		public static Distance Range(INavObject obj)
		{
			IGlobeCalc calc = GlobeCalc.Instance(NavSpace.Curve);
			return calc.Length (NavDevices.GPS.Position, obj.Position);
		}

		/// <summary>Calculates and returns the position.</summary>
		public static GlobePoint PredictedPosition(INavObject obj, Duration dur)
		{
			// We always use the straight line calculation forprojected position
			// otherwise the waypoint jumps when position is initialised
			return GlobeCalc.Instance(Curve.Straight).Travel(obj.Position, obj.GroundVector, dur);
		}

		/// <summary>Calculates and returns the position.</summary>
		public static GlobePoint ClosestPointOfApproach (INavObject ourObj, INavObject theirObj)
		{
			IGlobeCalc calc = GlobeCalc.Instance(Curve.Straight);

			GlobePoint pa;
			GlobePoint pb;
			Duration dt;
			Distance range;

			calc.ClosestApproach(ourObj.Position, ourObj.GroundVector, theirObj.Position, theirObj.GroundVector, out pa, out pb, out dt, out range);

			return pb;
		}

	}
}
