using System;
using System.Collections.Generic;
using System.Globalization;
using Torrimex.Navsuite.Geo;
using Torrimex.Navsuite.VoyageControl;

namespace Torrimex.Navsuite.Core
{
	#region Track
	/// <summary>
	/// A vessel track: the header kept in its file and the points loaded or recorded so far.
	/// </summary>
	public class Track : ITrack
	{
		private Guid _ID;
		private string _Name = string.Empty;
		private DateTime _TimeCreated;
		private int _Count;                         // Header count until the points are loaded
		private Distance _TotalDistance = Distance.Zero;
		private byte _Color;
		private bool _Display;
		private bool _ShowDirection;
		private long _DataOffset;
		private bool _IsDataLoaded;
		private ITrackFilter _Filter;
		private List<ITrackPoint> _Points = new List<ITrackPoint>();

		public Track(Guid id, ITrackFilter filter)
		{
			_ID = id;
			_Filter = filter;
		}

		#region ITrack
		public Guid ID { get { return _ID; } set { _ID = value; } }
		public string Name { get { return _Name; } set { _Name = value; } }
		public DateTime TimeCreated { get { return _TimeCreated; } set { _TimeCreated = value; } }
		public int Count { get { return _Count; } set { _Count = value; } }
		public Distance TotalDistance { get { return _TotalDistance; } set { _TotalDistance = value; } }
		public byte Color { get { return _Color; } set { _Color = value; } }
		public bool Display { get { return _Display; } set { _Display = value; } }
		public bool ShowDirection { get { return _ShowDirection; } set { _ShowDirection = value; } }
		public long DataOffset { get { return _DataOffset; } set { _DataOffset = value; } }
		public bool IsDataLoaded { get { return _IsDataLoaded; } set { _IsDataLoaded = value; } }
		public ITrackFilter Filter { get { return _Filter; } }

		/// <summary>
		/// The points in memory, oldest first.
		/// </summary>
		public IList<ITrackPoint> Points { get { return _Points.AsReadOnly(); } }

		public void Clear()
		{
			_Points.Clear();
			_Count = 0;
			_TotalDistance = Distance.Zero;
		}

		/// <summary>
		/// Appends a point; the distance from the previous point adds to the total.
		/// </summary>
		public void Add(ITrackPoint tp)
		{
			if (_Points.Count > 0)
				_TotalDistance = _TotalDistance + GlobeCalc.Instance(NavSpace.Curve).Length(_Points[_Points.Count - 1].Position, tp.Position);
			_Points.Add(tp);
			_Count++;
		}

		/// <summary>
		/// One pair per requested aspect: the aspect and an array of its value for every point in order.
		/// </summary>
		public KeyValuePair<TrackPointAspects, object>[] Extract(TrackPointAspects aspects)
		{
			List<KeyValuePair<TrackPointAspects, object>> result = new List<KeyValuePair<TrackPointAspects, object>>();
			foreach (TrackPointAspects a in Enum.GetValues(typeof(TrackPointAspects)))
			{
				if ((aspects & a) != 0)
					result.Add(new KeyValuePair<TrackPointAspects, object>(a, Values(a)));
			}
			return result.ToArray();
		}
		#endregion

		private object Values(TrackPointAspects aspect)
		{
			switch (aspect)
			{
				case TrackPointAspects.Position: return _Points.ConvertAll(p => p.Position).ToArray();
				case TrackPointAspects.Time: return _Points.ConvertAll(p => p.TimeCreated).ToArray();
				case TrackPointAspects.Cause: return _Points.ConvertAll(p => p.Cause).ToArray();
				case TrackPointAspects.Depth: return _Points.ConvertAll(p => p.Depth).ToArray();
				case TrackPointAspects.WaterTemperature: return _Points.ConvertAll(p => p.WaterTemperature).ToArray();
				default: return _Points.ConvertAll(p => p.Speed).ToArray();
			}
		}
	}
	#endregion

	#region TrackPoint
	/// <summary>
	/// One recorded fix of a track.
	/// </summary>
	[Serializable]
	public class TrackPoint : ITrackPoint
	{
		private TrackPointCause _Cause;
		private GlobePoint _Position;
		private Depth _Depth;
		private Temperature _WaterTemperature;
		private Speed _Speed;
		private DateTime _TimeCreated;

		public TrackPoint(TrackPointCause cause, GlobePoint pos, Depth depth, Temperature temperature, Speed speed, DateTime utc)
		{
			_Cause = cause;
			_Position = pos;
			_Depth = depth;
			_WaterTemperature = temperature;
			_Speed = speed;
			_TimeCreated = utc;
		}

		public GlobePoint Position { get { return _Position; } }
		public DateTime TimeCreated { get { return _TimeCreated; } }
		public TrackPointCause Cause { get { return _Cause; } }
		public Depth Depth { get { return _Depth; } }
		public Temperature WaterTemperature { get { return _WaterTemperature; } }
		public Speed Speed { get { return _Speed; } }

		/// <summary>
		/// As the trace log shows it: cause, position, UTC time, depth, temperature, speed.
		/// </summary>
		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "{0} {1:0.00000},{2:0.00000} {3:yyyy-MM-dd HH:mm:ss}Z depth {4} temp {5} {6:0.0}kn",
				_Cause, _Position.LatDeg, _Position.LonDeg, _TimeCreated,
				_Depth.IsUnknown() ? "-" : _Depth.InMeters.ToString("0.0m", CultureInfo.InvariantCulture),
				_WaterTemperature.IsUnknown() ? "-" : _WaterTemperature.InCelsius.ToString("0.0C", CultureInfo.InvariantCulture),
				_Speed.InKnots);
		}
	}
	#endregion

	#region TrackFactory
	/// <summary>
	/// Makes the tracks and track points of the track library.
	/// </summary>
	public class TrackFactory : ITrackFactory
	{
		public ITrack CreateTrack(GlobePoint pos, ITrackFilter filter)
		{
			return new Track(Guid.NewGuid(), filter);
		}

		public ITrackPoint CreateTrackPoint(TrackPointCause cause, GlobePoint pos, Depth depth, Temperature temperature, Speed speed, DateTime utc)
		{
			return new TrackPoint(cause, pos, depth, temperature, speed, utc);
		}
	}
	#endregion
}
