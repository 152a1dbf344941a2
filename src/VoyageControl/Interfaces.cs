/*
 * Declares the contracts the voyage code works against: navigation objects and zones, the
 * navigation space that hands out the vessel and factories, the output channels for calculated
 * values, routes and tracks. Voyage reads the vessel and factories through INavSpace, walks routes
 * by index and point ID, and writes its results through ICalculatedChannels.
 */
using System;
using System.Collections.Generic;
using Torrimex.Navsuite.Geo;
using Torrimex.Toolkit.PersistentCollections;

namespace Torrimex.Navsuite.VoyageControl
{
    #region Navigation objects
    public interface INavObject
    {
        Guid Guid { get; }
        string Name { get; set; }
        GlobePoint Position { get; }
        Vector GroundVector { get; }
        bool Display { get; set; }
        string Features { get; }
        IZone[] WarningZones { get; }
        int WarningZoneCount { get; }
    }

    public interface IZone
    {
        /// <summary>
        /// ZoneFlags is a [Flags] enum whose In, Out, CurrentlyInside and CurrentlyOutside equal
        /// Enter, Leave, Inside and Outside, so results match under either name.
        /// </summary>
        ZoneFlags Test(INavObject obj);
        ZoneFlags ZoneFlags { get; set; }
        void Clear();
        bool TracksObjects { get; }
        void Sync();
    }

    public interface IWayPoint : INavObject
    {
        bool AutoDelete { get; }
    }

    public interface IAnchor
    {
        Guid Set(Guid newID);
        void Init(INavObject obj);
        INavObject GetAnchorObject();
    }

    public interface IVessel : INavObject
    {
        Depth DepthBelowWater { get; }
        Temperature WaterTemperature { get; }
    }

    public interface INavObjectManager
    {
        INavObject Find(Guid key);
    }
    #endregion

    #region Navigation space
    public interface INavSpace
    {
        IRouteLib RouteLib { get; }
        IRouteFactory RouteFactory { get; }
        ITrackFactory TrackFactory { get; }
        ITrackFilterFactory TrackFilterFactory { get; }
        INavObjectManager UserObjectManager { get; }
        IVessel Vessel { get; }
        /// <summary>
        /// Voyage.Abort calls this first and then writes its own null bearing and waypoint names,
        /// so those land after the clear.
        /// </summary>
        void ClearNavigationChannels();
    }

    /// <summary>
    /// The calculated navigation channels the voyage writes.
    /// </summary>
    public interface ICalculatedChannels
    {
        /// <summary>
        /// Nullable parameters let a caller blank a channel; Abort passes null for
        /// WptToOrigBearing, while Voyage.Update writes both bearings normalised to 0 to 360, the
        /// reverse 180 degrees from the forward one.
        /// </summary>
        void OrigToWptBearing(Angle? bearing);
        void WptToOrigBearing(Angle? bearing);
        void VesselToWptBearing(Angle? bearing);
        /// <summary>
        /// Voyage passes null here and to PrevWptName when that leg end is not an IRoutePoint, as
        /// after Abort clears the leg.
        /// </summary>
        void WptName(string name);
        void PrevWptName(string name);
        void WptPosition(GlobePoint pos);
        void Arrived(bool arrived);
        void Passed(bool passed);
        void WptDTG(Distance? dist);
        void WptETA(DateTime? dateTime);
        void WptTTG(Duration? dur);
        void DTS(Angle? bearing);
        void WptVMG(Speed? speed);
        void XTE(Distance? dist);
        void DestDTG(Distance? dist);
        void DestETA(DateTime? dateTime);
        void DestTTG(Duration? dur);
        void Turn(Angle? angle);
        void WindVMG(Speed? speed);
        void Underway(bool isUnderway);
    }
    #endregion

    #region Routes
    public interface IRouteLib
    {
        IRoute Find(Guid id);
    }

    public interface IRouteFactory
    {
        IRoute CreateRoute(string name, bool temporary);
        IRoutePoint CreateRoutePoint(GlobePoint pos, string name, Guid wayPointID);
    }

    public interface IRoute : IPersistentItem
    {
        Guid ID { get; }
        string Name { get; set; }
        int Count { get; }
        bool IsTemporary { get; }
        /// <summary>
        /// Voyage reads points by index from 0 to Count-1, and Follow locates a point by comparing
        /// its ID with each entry.
        /// </summary>
        IRoutePoint Point(int index);
        IRoutePoint Point(Guid id);
        void Add(IRoutePoint rp);
    }

    public interface IRoutePoint : IPersistentItem, IPosition
    {
        Guid ID { get; }
        Guid WayPointID { get; set; }
        /// <summary>
        /// Redeclares Position with a setter; through an IPosition reference only the getter is
        /// reachable.
        /// </summary>
        new GlobePoint Position { get; set; }
        string Name { get; }
    }
    #endregion

    #region Tracks
    public interface ITrack
    {
        Guid ID { get; set; }
        string Name { get; set; }
        DateTime TimeCreated { get; set; }
        int Count { get; set; }
        Distance TotalDistance { get; set; }
        byte Color { get; set; }
        bool Display { get; set; }
        bool ShowDirection { get; set; }
        long DataOffset { get; set; }
        bool IsDataLoaded { get; set; }
        /// <summary>
        /// Voyage records nothing when the filter is null and uses Count of zero to mark the first
        /// point as TrackStart.
        /// </summary>
        ITrackFilter Filter { get; }
        IList<ITrackPoint> Points { get; }
        void Clear();
        void Add(ITrackPoint tp);
        KeyValuePair<TrackPointAspects, object>[] Extract(TrackPointAspects aspects);
    }

    public interface ITrackPoint
    {
        GlobePoint Position { get; }
        DateTime TimeCreated { get; }
        TrackPointCause Cause { get; }
        Depth Depth { get; }
        Temperature WaterTemperature { get; }
        Speed Speed { get; }
    }

    public interface ITrackFactory
    {
        ITrack CreateTrack(GlobePoint pos, ITrackFilter filter);
        ITrackPoint CreateTrackPoint(TrackPointCause cause, GlobePoint pos, Depth depth, Temperature temperature, Speed speed, DateTime utc);
    }

    /// <summary>
    /// Voyage calls Accept before adding the point, so the track's Count and Points do not yet
    /// include pos.
    /// </summary>
    public interface ITrackFilter
    {
        /// <summary>
        /// Whether the fix at pos is to be recorded as the track's next point.
        /// </summary>
        bool Accept(ITrack track, GlobePoint pos);
    }

    public interface ITrackFilterFactory
    {
        ITrackFilter CreateTrackFilter(string type, Distance distance);
    }
    #endregion
}
