/*
 * Converts navigation results into plain values and pushes each one to a named calculated channel
 * through the ChannelManager singleton. Each public method publishes one result under one channel
 * key, except WptPosition, which uses two. Units are converted first: distances to meters,
 * durations to seconds, angles to degrees and speeds to meters per second. A missing nullable
 * value is published as null rather than skipped, so the channel is updated to hold no value. The
 * class keeps no state, so its methods may be called in any order.
 */
using System;
using Torrimex.Navsuite.EventMediator;
using Torrimex.Navsuite.EventMediatorPublishableEvents;
using Torrimex.Navsuite.DeviceHandlers;
using Torrimex.Navsuite.ChannelManager;
using Torrimex.Navsuite.Common;
using Torrimex.Navsuite.Geo;
using Torrimex.Navsuite.VoyageControl;

namespace Torrimex.Navsuite.Core
{
    public class CalculatedChannels : ICalculatedChannels
    {
        /// <summary>
        /// Single path for every update; the id is one of the string channel keys below, and val is
        /// boxed, so a double, bool, string, DateTime or null reaches the manager.
        /// </summary>
        private void Update(string id, object val)
        {
            ChannelManager.ChannelManager.Instance.HandleCalculatedChannelUpdate(id, val);
        }
        /// <summary>
        /// Each converter reads one unit property, so channel values are plain doubles in meters,
        /// seconds, degrees or meters per second.
        /// </summary>
        private double GetDistance(Distance dist) { return dist.InMeters; }
        private double GetDepth(Depth depth) { return depth.InMeters; }
        private double GetDuration(Duration dur) { return dur.InSeconds; }
        private double GetBearing(Angle bearing) { return bearing.InDeg; }
        private double GetSpeed(Speed speed) { return speed.InMetersPerSecond; }
        /// <summary>
        /// Pattern shared by the nullable methods: no value publishes null, otherwise the converted
        /// double, e.g. a 45 degree bearing publishes 45.0.
        /// </summary>
        public void OrigToWptBearing(Angle? bearing)
        {
            object val = null;
            if (bearing.HasValue)
                val = GetBearing((Angle)bearing);
            this.Update("Nav.Dest.Bearing+True", val); 
        }
        public void WptToOrigBearing(Angle? bearing)
        {
            object val = null;
            if (bearing.HasValue)
                val = GetBearing((Angle)bearing);
            this.Update("Nav.Dest+True", val);
        }
        public void VesselToWptBearing(Angle? bearing)
        {
            object val = null;
            if (bearing.HasValue)
                val = GetBearing((Angle)bearing);
            this.Update("Nav.Dest.WP.Bearing+True", val);
        }
        /// <summary>
        /// Names are passed through unchanged, including null.
        /// </summary>
        public void WptName(string name) { this.Update("Nav.Waypoint.Next.Name", name); }
        public void PrevWptName(string name) { this.Update("Nav.Waypoint.Prev.Name", name); }
        /// <summary>
        /// Publishes latitude and then longitude in degrees as two separate channel updates.
        /// </summary>
        public void WptPosition(GlobePoint pos)
        {
            this.Update("Nav.Waypoint.Lat", pos.LatDeg);
            this.Update("Nav.Waypoint.Lon", pos.LonDeg);
        }
        public void Arrived(bool arrived) { this.Update("Nav.Dest.Arrived", arrived); }
        public void Passed(bool passed) { this.Update("Nav.Dest.Passed", passed); }
        public void WptDTG(Distance? dist)
        {
            object val = null;
            if (dist.HasValue)
                val = GetDistance((Distance)dist);
            this.Update("Nav.Waypoint.Next.Distance", val);
        }
        /// <summary>
        /// ETA values are not converted, so either null or the boxed DateTime reaches the channel.
        /// </summary>
        public void WptETA(DateTime? dateTime)
        {
            this.Update("Nav.Waypoint.Next.ETA", dateTime);
        }
        public void WptTTG(Duration? dur)
        {
            object val = null;
            if (dur.HasValue)
                val = GetDuration((Duration)dur);
            this.Update("Nav.Waypoint.Next.TTG", val);
        }
        public void DTS(Angle? bearing)
        {
            object val = null;
            if (bearing.HasValue)
                val = GetBearing((Angle)bearing);
            this.Update("Nav.Dest.DirectionToSteer+True", val);
        }
        public void WptVMG(Speed? speed)
        {
            object val = null;
            if (speed.HasValue)
                val = GetSpeed((Speed)speed);
            this.Update("Nav.Waypoint.Next.VMG.Calc", val);
        }
        public void XTE(Distance? dist)
        {
            object val = null;
            if (dist.HasValue)
                val = GetDistance((Distance)dist);
            this.Update("Nav.Waypoint.Next.XTE", val);
        }
        public void DestDTG(Distance? dist)
        {
            object val = null;
            if (dist.HasValue)
                val = GetDistance((Distance)dist);
            this.Update("Nav.Dest.DTG", val);
        }
        public void DestETA(DateTime? dateTime)
        {
            this.Update("Nav.Dest.ETA", dateTime);
        }
        public void DestTTG(Duration? dur)
        {
            object val = null;
            if (dur.HasValue)
                val = GetDuration((Duration)dur);
            this.Update("Nav.Dest.TTG", val);
        }
        /// <summary>
        /// A turn angle uses the same degree conversion as the bearings.
        /// </summary>
        public void Turn(Angle? angle)
        {
            object val = null;
            if (angle.HasValue)
                val = GetBearing((Angle)angle);
            this.Update("Nav.Waypoint.Next.Turn", val);
        }
        public void WindVMG(Speed? speed)
        {
            object val = null;
            if (speed.HasValue)
                val = GetSpeed((Speed)speed);
            this.Update("Wind.VMG", val);
        }
        /// <summary>
        /// Underway, like Arrived and Passed, is published as a boxed bool with no conversion.
        /// </summary>
        public void Underway(bool isUnderway)
        {
            this.Update("Vessel.Underway", isUnderway);
        }
    }
}
