using System;
using System.Collections.Generic;
using Torrimex.Navsuite.Geo;
using Torrimex.Navsuite.VoyageControl;

namespace Torrimex.Navsuite.Core
{
	#region TrackFilterFactory
	/// <summary>
	/// Makes track filters by type name; "XTD" is the cross track distance filter.
	/// </summary>
	public class TrackFilterFactory : ITrackFilterFactory
	{
		public ITrackFilter CreateTrackFilter(string type, Distance distance)
		{
			if (type == "XTD")
				return new XTDTrackFilter(distance);
			throw new ArgumentException("Unknown track filter: " + type, "type");
		}
	}
	#endregion

	#region XTDTrackFilter
	/// <summary>
	/// Records the first fix of a track, then a fix lying more than the distance off the
	/// line from the last recorded point along the last recorded course (behind that point,
	/// or with one point so far: farther than the distance from it).
	/// </summary>
	public class XTDTrackFilter : ITrackFilter
	{
		private Distance _Distance;

		public XTDTrackFilter(Distance distance)
		{
			_Distance = distance;
		}

		public bool Accept(ITrack track, GlobePoint pos)
		{
			IList<ITrackPoint> points = track.Points;
			int n = points.Count;
			if (n == 0)
				return true;

			IGlobeCalc gc = GlobeCalc.Instance(NavSpace.Curve);
			GlobePoint last = points[n - 1].Position;
			double off = gc.Length(last, pos).InMeters;
			if (n > 1 && !points[n - 2].Position.Equals(last, 1))
			{
				double a = (gc.Course(last, pos) - gc.Course(points[n - 2].Position, last)).InDeg * Math.PI / 180;
				if (Math.Cos(a) >= 0)
					off *= Math.Abs(Math.Sin(a));
			}
			return off > _Distance.InMeters;
		}
	}
	#endregion
}
