/*
 * Declares the argument classes handed to the mediator's Publish. Each is a serializable
 * PublishableEventArgs whose constructor forwards its parameters, in the same order, to the base
 * Arguments array. That array becomes the parameter list of every handler method, so a handler's
 * parameters must match the constructor's in number, order and type. The two enums give the kind
 * of track or route change and travel as the first argument of their events. The heading event
 * lives in a nested namespace of its own.
 */
using System;
using Torrimex.Navsuite.Common;
using Torrimex.Navsuite.EventMediatorInterface;
using Torrimex.Navsuite.Geo;
using Torrimex.Navsuite.VoyageControl;

namespace Torrimex.Navsuite.EventMediatorPublishableEvents
{
    // Every event hands its constructor arguments, in order, to its handlers.

    #region Enums
    public enum TrackEventType
    {
        /// <summary>
        /// Handlers receive this enum as the first argument of TrackEventArgs.
        /// </summary>
        Created,
        Renamed,
        Displayed,
        Hidden,
        ArrowsEnabled,
        ArrowsDisabled,
        StartedTracking,
        StoppedTracking,
        Deleted
    }

    public enum RouteEventType
    {
        /// <summary>
        /// Handlers receive this enum as the first argument of RouteEventArgs.
        /// </summary>
        Edit
    }
    #endregion

    #region Voyage events
    [Serializable]
    public class AnchorEventArgs : PublishableEventArgs
    {
        /// <summary>
        /// A handler takes (Guid, AnchorEventEnum).
        /// </summary>
        public AnchorEventArgs(Guid id, AnchorEventEnum anchorEvent) : base(id, anchorEvent) { }
    }

    [Serializable]
    public class WarningZoneBorderCrossedEventArgs : PublishableEventArgs
    {
        /// <summary>
        /// The border-crossed and status-quo events both carry (Guid, ZoneFlags), so their handlers
        /// share a signature and are told apart only by the attribute's event type.
        /// </summary>
        public WarningZoneBorderCrossedEventArgs(Guid id, ZoneFlags flags) : base(id, flags) { }
    }

    [Serializable]
    public class WarningZoneStatusQuoEventArgs : PublishableEventArgs
    {
        public WarningZoneStatusQuoEventArgs(Guid id, ZoneFlags flags) : base(id, flags) { }
    }

    /// <summary>
    /// Handlers get (Guid, NavObjectEventType, object[] details).
    /// </summary>
    [Serializable]
    public class UserObjectEventArgs : PublishableEventArgs
    {
        /// <summary>
        /// A null details becomes an empty array. Because the base gets three arguments, details
        /// stays a single element and is not spread: new UserObjectEventArgs(id, t, a, b) gives
        /// Arguments {id, t, {a, b}}.
        /// </summary>
        public UserObjectEventArgs(Guid id, NavObjectEventType eventType, params object[] details)
            : base(id, eventType, details ?? new object[0]) { }
    }

    [Serializable]
    public class VesselZoneEventArgs : PublishableEventArgs
    {
        /// <summary>
        /// A handler takes (Guid, string, int, ZoneFlags) in this order.
        /// </summary>
        public VesselZoneEventArgs(Guid id, string typeName, int zone, ZoneFlags flags) : base(id, typeName, zone, flags) { }
    }

    [Serializable]
    public class TrackEventArgs : PublishableEventArgs
    {
        /// <summary>
        /// The name is passed even when left at its null default, so Arguments always has three
        /// entries and every handler needs a third string parameter.
        /// </summary>
        public TrackEventArgs(TrackEventType eventType, Guid id, string name = null) : base(eventType, id, name) { }
    }

    [Serializable]
    public class RouteEventArgs : PublishableEventArgs
    {
        /// <summary>
        /// Unlike UserObjectEventArgs, a null details is passed on as null, still as the third of
        /// three arguments.
        /// </summary>
        public RouteEventArgs(RouteEventType eventType, Guid id, object[] details) : base(eventType, id, details) { }
    }

    [Serializable]
    public class LegChangedEventArgs : PublishableEventArgs
    {
        /// <summary>
        /// Both ids are Guids, so a handler that swaps them still binds, but it gets the values in
        /// the wrong order.
        /// </summary>
        public LegChangedEventArgs(Guid routeID, Guid routePointID) : base(routeID, routePointID) { }
    }

    [Serializable]
    public class ChartSettingChangedEventArgs : PublishableEventArgs
    {
        /// <summary>
        /// A handler takes (string, string, object).
        /// </summary>
        public ChartSettingChangedEventArgs(string id, string property, object value) : base(id, property, value) { }
    }

    [Serializable]
    public class ShutdownStartedEventArgs : PublishableEventArgs
    {
        /// <summary>
        /// base() with no arguments gives an empty Arguments array, so handlers must have no
        /// parameters and are invoked with null.
        /// </summary>
        public ShutdownStartedEventArgs() : base() { }
    }

    [Serializable]
    public class StopRaisingEventArgs : PublishableEventArgs
    {
        /// <summary>
        /// The bool is boxed into Arguments, and the handler takes one bool.
        /// </summary>
        public StopRaisingEventArgs(bool stop) : base(stop) { }
    }
    #endregion

    #region Sensor events
    [Serializable]
    public class DepthChangedEventArgs : PublishableEventArgs
    {
        /// <summary>
        /// The Depth may be Depth.Unknown; handlers can test it with IsUnknown.
        /// </summary>
        public DepthChangedEventArgs(Depth depth) : base(depth) { }
    }

    [Serializable]
    public class WaterTemperatureChangedEventArgs : PublishableEventArgs
    {
        public WaterTemperatureChangedEventArgs(Temperature temperature) : base(temperature) { }
    }

    [Serializable]
    public class TrueWindSpeedChangedEventArgs : PublishableEventArgs
    {
        public TrueWindSpeedChangedEventArgs(Speed speed) : base(speed) { }
    }

    [Serializable]
    public class TrueWindDirectionChangedEventArgs : PublishableEventArgs
    {
        public TrueWindDirectionChangedEventArgs(Angle direction) : base(direction) { }
    }

    [Serializable]
    public class PositionChangedEventArgs : PublishableEventArgs
    {
        /// <summary>
        /// A handler takes (GlobePoint, PositionStatus, int), the last being the satellite count.
        /// </summary>
        public PositionChangedEventArgs(GlobePoint position, PositionStatus status, int numSats) : base(position, status, numSats) { }
    }

    [Serializable]
    public class GroundVectorChangedEventArgs : PublishableEventArgs
    {
        public GroundVectorChangedEventArgs(Vector vector) : base(vector) { }
    }

    [Serializable]
    public class WaterVectorChangedEventArgs : PublishableEventArgs
    {
        /// <summary>
        /// The vector comes first and the isHeading flag second in the handler's parameters.
        /// </summary>
        public WaterVectorChangedEventArgs(Vector vector, bool isHeading) : base(vector, isHeading) { }
    }

    [Serializable]
    public class MagneticVariationEventArgs : PublishableEventArgs
    {
        public MagneticVariationEventArgs(Angle variation) : base(variation) { }
    }

    [Serializable]
    public class MagneticHeadingChangedEventArgs : PublishableEventArgs
    {
        public MagneticHeadingChangedEventArgs(Angle heading) : base(heading) { }
    }

    [Serializable]
    public class PositionAvailableEventArgs : PublishableEventArgs
    {
        /// <summary>
        /// Each availability event carries a single bool.
        /// </summary>
        public PositionAvailableEventArgs(bool available) : base(available) { }
    }

    [Serializable]
    public class COGAvailableEventArgs : PublishableEventArgs
    {
        public COGAvailableEventArgs(bool available) : base(available) { }
    }

    [Serializable]
    public class HeadingAvailableEventArgs : PublishableEventArgs
    {
        public HeadingAvailableEventArgs(bool available) : base(available) { }
    }

    [Serializable]
    public class QualityHeadingAvailableEventArgs : PublishableEventArgs
    {
        public QualityHeadingAvailableEventArgs(bool available) : base(available) { }
    }

    [Serializable]
    public class GPSQualityChangedEventArgs : PublishableEventArgs
    {
        public GPSQualityChangedEventArgs(GPSQuality quality) : base(quality) { }
    }
    #endregion
}

namespace Torrimex.Navsuite.EventMediatorPublishableEvents.DevicePublishableEvents
{
    [Serializable]
    public class HeadingChangedEventArgs : PublishableEventArgs
    {
        /// <summary>
        /// A handler takes (Angle, BearingMode, bool).
        /// </summary>
        public HeadingChangedEventArgs(Angle heading, BearingMode mode, bool hasMagVar) : base(heading, mode, hasMagVar) { }
    }
}
