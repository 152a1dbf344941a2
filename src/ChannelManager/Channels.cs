using System;
using Torrimex.Navsuite.Common;

namespace Torrimex.Navsuite.ChannelManager
{
    /// <summary>
    /// A named value of the vessel (sensor, constant or calculated); unavailable while it holds no value.
    /// </summary>
    public interface IChannel
    {
        string ChannelID { get; }
        object CurrentValue { get; }
        bool IsAvailable { get; }
        event EventHandler CurrentValueChanged;
        event EventHandler IsAvailableChanged;
    }

    /// <summary>
    /// Channel commands of SetChannelConfig.
    /// </summary>
    public enum Command
    {
        SENSORVARIATION,
        CALCULATEDVARIATION,
        ShowMagneticBearing,
        ShowTrueBearing
    }

    public enum MagneticVariationSource
    {
        BuiltInSensor,
        Calculated
    }

    /// <summary>
    /// Read-only copy of a channel served to clients.
    /// </summary>
    [Serializable]
    public class ClientChannel
    {
        public readonly string ChannelID;
        public readonly object CurrentValue;
        public readonly bool IsAvailable;

        public ClientChannel(string channelID, object currentValue)
        {
            ChannelID = channelID;
            CurrentValue = currentValue;
            IsAvailable = currentValue != null;
        }
    }
}

namespace Torrimex.Navsuite.ChannelManager.Channel
{
    /// <summary>
    /// A channel of the ChannelManager; its value is set by the manager only.
    /// </summary>
    public class UserChannel : IChannel
    {
        #region Members
        private readonly string _ChannelID;
        private object _CurrentValue;
        #endregion

        public UserChannel(string channelID)
        {
            _ChannelID = channelID;
        }

        #region IChannel Members
        public string ChannelID
        {
            get { return _ChannelID; }
        }

        public object CurrentValue
        {
            get { return _CurrentValue; }
        }

        public bool IsAvailable
        {
            get { return _CurrentValue != null; }
        }

        public event EventHandler CurrentValueChanged;
        public event EventHandler IsAvailableChanged;
        #endregion

        /// <summary>
        /// Stores the value (caller holds the manager lock); tells whether value and availability changed.
        /// </summary>
        internal bool SetValue(object value, out bool availabilityChanged)
        {
            availabilityChanged = (value == null) != (_CurrentValue == null);
            bool changed = !Equals(value, _CurrentValue);
            _CurrentValue = value;
            return changed;
        }

        /// <summary>
        /// Raises the change events (outside the manager lock).
        /// </summary>
        internal void RaiseChanged(bool availabilityChanged)
        {
            EventHandler handler;
            if (availabilityChanged && (handler = IsAvailableChanged) != null)
            {
                handler(this, EventArgs.Empty);
            }
            if ((handler = CurrentValueChanged) != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// The "Nav.GPS.Quality" channel: its numeric value as GPSQuality.
    /// </summary>
    public class GPSQualityChannelFacade : UserChannel
    {
        public GPSQualityChannelFacade(string channelID)
            : base(channelID)
        {
        }

        public GPSQuality GPSQuality
        {
            get
            {
                object value = CurrentValue;
                return value == null ? GPSQuality.Invalid : (GPSQuality)Convert.ToInt32(value);
            }
        }
    }
}
