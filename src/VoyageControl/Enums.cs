using System;

namespace Torrimex.Navsuite.VoyageControl
{
    /// <summary>
    /// Result of a zone test; several names stand for one flag.
    /// </summary>
    [Flags]
    public enum ZoneFlags
    {
        None = 0,
        Enter = 1,
        Leave = 2,
        Inside = 4,
        Outside = 8,

        In = Enter,
        Out = Leave,
        CurrentlyInside = Inside,
        CurrentlyOutside = Outside
    }

    public enum AnchorEventEnum
    {
        Set,
        Cleared,
        Dragging,
        Holding
    }

    public enum NavObjectEventType
    {
        Deleted,
        DisplayWaypoint
    }

    /// <summary>
    /// Why a track point was recorded (stored as a byte in track files: only append).
    /// </summary>
    public enum TrackPointCause
    {
        Shutdown,
        TrackEndManual,
        TrackStart,
        CrossTrack,
        Manual
    }

    [Flags]
    public enum TrackPointAspects
    {
        Position = 1,
        Time = 2,
        Cause = 4,
        Depth = 8,
        WaterTemperature = 16,
        Speed = 32
    }
}
