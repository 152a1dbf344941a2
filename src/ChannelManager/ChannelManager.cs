/*
 * Keeps one process-wide table of named channels and pushes each new value into it, raising the
 * channel's change events after the lock is released. Sensor, constant and calculated updates all
 * end in Update. The magnetic variation channel is fed by two sources, the sensor network and a
 * calculated value. The latest value of each source is kept, and only the source chosen by
 * SetChannelConfig reaches the channel. Client copies can show true bearings as magnetic by
 * subtracting the known variation.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Torrimex.Navsuite.ChannelManager.Channel;
using Torrimex.Navsuite.Common.UnitConversion;
using Torrimex.Navsuite.Nmea2000;

namespace Torrimex.Navsuite.ChannelManager
{
    /// <summary>
    /// Holds every channel of the core: sensor values, constants and calculated values.
    /// Thread-safe; change events are raised on the caller's thread, outside the lock.
    /// </summary>
    public class ChannelManager
    {
        #region Constants
        private const string MagneticVariationID = "Mag.Variation+Automatic";
        private const string GPSQualityID = "Nav.GPS.Quality";
        private const string TrueSuffix = "+True";
        private const string DirectionToSteerID = "Nav.Dest.DirectionToSteer+True";
        #endregion

        #region Members
        /// <summary>
        /// Built when the type is initialised; the private constructor keeps this the only
        /// instance.
        /// </summary>
        private static readonly ChannelManager _Instance = new ChannelManager();

        private readonly object _Locker = new object();
        /// <summary>
        /// Channels are never removed; an id stays here from its first request until the process
        /// ends.
        /// </summary>
        private readonly Dictionary<string, UserChannel> _Channels = new Dictionary<string, UserChannel>();
        /// <summary>
        /// Pairs of channel id text and observer; tuples compare by value, so adding the same pair
        /// twice keeps one entry.
        /// </summary>
        private readonly HashSet<Tuple<string, object>> _Observers = new HashSet<Tuple<string, object>>();

        private MagneticVariationSource _VariationSource = MagneticVariationSource.BuiltInSensor;
        /// <summary>
        /// Latest values from each variation source, kept even while the other source is active so
        /// a switch can publish them at once.
        /// </summary>
        private object _SensorVariation;
        private object _CalculatedVariation;
        private bool _ShowMagneticBearing;
        #endregion

        private ChannelManager()
        {
        }

        public static ChannelManager Instance
        {
            get { return _Instance; }
        }

        #region Channels
        /// <summary>
        /// The channel of this id, made (unavailable) on first request.
        /// </summary>
        public IChannel GetUserChannelByID(string id)
        {
            lock (_Locker)
            {
                return GetChannel(id);
            }
        }

        /// <summary>
        /// Callers must hold _Locker. An unknown id gets a channel with no value, so it reads as
        /// unavailable until its first update.
        /// </summary>
        private UserChannel GetChannel(string id)
        {
            UserChannel channel;
            if (!_Channels.TryGetValue(id, out channel))
            {
                channel = id == GPSQualityID ? new GPSQualityChannelFacade(id) : new UserChannel(id);
                _Channels.Add(id, channel);
            }
            return channel;
        }

        public void HandleCalculatedChannelUpdate(string id, object value)
        {
            Update(id, value);
        }

        public void HandleConstantChannelUpdate(string id, object value)
        {
            Update(id, value);
        }

        /// <summary>
        /// A value from the sensor network; the sensor's variation is used only while it is the source.
        /// </summary>
        public void HandleSensorChannelUpdate(string id, object value)
        {
            if (id == MagneticVariationID)
            {
                lock (_Locker)
                {
                    // The sensor value is stored before the source check, so switching to the
                    // sensor later publishes this value and not an older one.
                    _SensorVariation = value;
                    if (_VariationSource != MagneticVariationSource.BuiltInSensor)
                    {
                        return;
                    }
                }
            }
            Update(id, value);
        }

        /// <summary>
        /// The calculated variation (degrees, east positive); used only while it is the source.
        /// </summary>
        public void HandleMagneticVariationChannelUpdate(object value)
        {
            if (value != null)
            {
                // Stored as a double so the channel value passes the double test in
                // ClientVariation and compares by value in Update; a string is parsed with
                // invariant culture.
                value = Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
            lock (_Locker)
            {
                _CalculatedVariation = value;
                if (_VariationSource != MagneticVariationSource.Calculated)
                {
                    return;
                }
            }
            Update(MagneticVariationID, value);
        }

        private void Update(string id, object value)
        {
            UserChannel channel;
            bool changed, availabilityChanged;
            lock (_Locker)
            {
                // The variation holds only the latest value of the source chosen now
                if (id == MagneticVariationID && !Equals(value,
                    _VariationSource == MagneticVariationSource.Calculated ? _CalculatedVariation : _SensorVariation))
                {
                    return;
                }
                channel = GetChannel(id);
                changed = channel.SetValue(value, out availabilityChanged);
            }
            // Unchanged values raise no events; SetValue compares with Equals, so boxed doubles
            // compare by value.
            if (changed)
            {
                // A variation is available while the channel holds one or a calculated one is known
                if (availabilityChanged && id == MagneticVariationID)
                {
                    NauticalFormatProvider.Instance.UpdateMagVarAvailability(
                        value != null || Nmea2000ChannelDataListener.Instance.CalculatedMagVar.HasValue);
                }
                // Runs outside the lock, so handlers do not run while other threads are waiting to
                // update channels.
                channel.RaiseChanged(availabilityChanged);
            }
        }
        #endregion

        #region Configuration
        public void SetChannelConfig(Command command)
        {
            object variation;
            lock (_Locker)
            {
                switch (command)
                {
                    case Command.ShowMagneticBearing:
                    case Command.ShowTrueBearing:
                        // These commands only choose the display mode and push no channel update.
                        _ShowMagneticBearing = command == Command.ShowMagneticBearing;
                        return;
                    case Command.SENSORVARIATION:
                        _VariationSource = MagneticVariationSource.BuiltInSensor;
                        variation = _SensorVariation;
                        break;
                    // Any command not matched above, CALCULATEDVARIATION included, selects the
                    // calculated source.
                    default:
                        _VariationSource = MagneticVariationSource.Calculated;
                        variation = _CalculatedVariation;
                        break;
                }
            }
            // The new source's latest value replaces the old one
            Update(MagneticVariationID, variation);
        }
        #endregion

        #region Client channels
        /// <summary>
        /// Copies of every channel grouped by the part of the id before the first dot,
        /// true bearings shown as magnetic when that mode is set and a variation is known.
        /// </summary>
        public Dictionary<string, List<ClientChannel>> GetClonedClientChannels()
        {
            Dictionary<string, List<ClientChannel>> groups = new Dictionary<string, List<ClientChannel>>();
            lock (_Locker)
            {
                double? variation = ClientVariation();
                foreach (UserChannel channel in _Channels.Values)
                {
                    // Group key is the text before the first dot, e.g. "Nav.GPS.Quality" goes to
                    // "Nav"; an id without a dot is its own group.
                    string group = channel.ChannelID.Split('.')[0];
                    List<ClientChannel> list;
                    if (!groups.TryGetValue(group, out list))
                    {
                        groups.Add(group, list = new List<ClientChannel>());
                    }
                    list.Add(Clone(channel, variation));
                }
            }
            return groups;
        }

        public ClientChannel AttachChannelObserver(object channelId, object observerGuid)
        {
            lock (_Locker)
            {
                _Observers.Add(Tuple.Create(channelId.ToString(), observerGuid));
                // Creates the channel when it is unknown, so a client can observe an id before any
                // value arrives.
                return Clone(GetChannel(channelId.ToString()), ClientVariation());
            }
        }

        public bool DetachChannelObserver(object channelId, object observerGuid)
        {
            lock (_Locker)
            {
                return _Observers.Remove(Tuple.Create(channelId.ToString(), observerGuid));
            }
        }

        /// <summary>
        /// Callers must hold _Locker. Returns null outside magnetic mode. It prefers the channel's
        /// double value and otherwise takes the listener's CalculatedMagVar, which may also be
        /// null.
        /// </summary>
        private double? ClientVariation()
        {
            if (!_ShowMagneticBearing)
            {
                return null;
            }
            UserChannel magVar;
            if (_Channels.TryGetValue(MagneticVariationID, out magVar) && magVar.CurrentValue is double)
            {
                return (double)magVar.CurrentValue;
            }
            return Nmea2000ChannelDataListener.Instance.CalculatedMagVar;
        }

        private static ClientChannel Clone(UserChannel channel, double? variation)
        {
            object value = channel.CurrentValue;
            // The direction to steer is relative to the course: the same in either mode
            if (variation.HasValue && value is double && channel.ChannelID.EndsWith(TrueSuffix, StringComparison.Ordinal)
                && channel.ChannelID != DirectionToSteerID)
            {
                // Subtracts the east-positive variation and wraps the result to 0 to below 360.
                // For example, true 10 with variation 15 gives -5, which becomes 355.
                double magnetic = ((double)value - variation.Value) % 360.0;
                value = magnetic < 0.0 ? magnetic + 360.0 : magnetic;
            }
            return new ClientChannel(channel.ChannelID, value);
        }
        #endregion

        /// <summary>
        /// Drops the observers and makes every channel unavailable.
        /// </summary>
        public void Shutdown()
        {
            List<string> ids;
            lock (_Locker)
            {
                _Observers.Clear();
                // Cleared before the loop so that the variation check in Update accepts null for
                // the variation channel.
                _SensorVariation = _CalculatedVariation = null;
                ids = new List<string>(_Channels.Keys);
            }
            foreach (string id in ids)
            {
                // Each channel goes through Update, so those that held a value raise their
                // availability and value events.
                Update(id, null);
            }
        }
    }
}
