/*
 * Turns readings from the user channel "Depth+Transducer" into a Depth value in metres, or
 * Depth.Unknown when the channel is unavailable or detached. Each reading is sent to the model
 * server as a DepthCmd. DepthChangedEventArgs is published only when starting that command reports
 * no exception. Subscribing happens in the constructor, and ShutDown undoes it.
 */
using System;

using Torrimex.Navsuite.ChannelManager;
using Torrimex.Navsuite.Geo;
using Torrimex.Navsuite.ModelServer;
using Torrimex.Navsuite.Core.Commands;
using Torrimex.Navsuite.EventMediator;
using Torrimex.Navsuite.EventMediatorPublishableEvents;
using Torrimex.Navsuite.CommandQueue;
using Torrimex.Navsuite.DataCommon;

namespace Torrimex.Navsuite.DeviceHandlers
{
    public class DepthSensor : IDeviceHandler
    {
        #region Fields

        string _Name;
        Guid _Guid;

        IChannel _DepthSensor;

        readonly object _DepthUpdateLocker = new object();

        /// <summary>
        /// Holds the latest value from the change handler; it stays Unknown until the first
        /// reading.
        /// </summary>
        Depth _Depth = Depth.Unknown;

        #endregion

        public DepthSensor(string name, Guid guid)
        {
            _Name = name;
            _Guid = guid;

            // The channel subscription is made during construction, so readings can arrive as soon
            // as the handler exists.
            Initialise();
        }

        #region Properties
        public string Name
        {
            get { return _Name; }
        }

        public Guid Guid
        {
            get { return _Guid; }
        }

        public Depth Depth
        {
            get { return _Depth; }
        }


        #endregion

        private void Initialise()
        {
            _DepthSensor = ChannelManager.ChannelManager.Instance.GetUserChannelByID("Depth+Transducer");
            _DepthSensor.CurrentValueChanged += _Depth_CurrentValueChanged;
        }


        public void ShutDown()
        {
            if (_DepthSensor != null)
            {
                // The handler is detached before the field is cleared, and the change handler
                // copies the field first, so a late event sees either the channel or null.
                _DepthSensor.CurrentValueChanged -= _Depth_CurrentValueChanged;
                _DepthSensor = null;
            }
        }


        void _Depth_CurrentValueChanged(object sender, EventArgs e)
        {
            IChannel channel = _DepthSensor;    // ShutDown may clear the field meanwhile
            if (channel != null && channel.IsAvailable)
            {
                lock (_DepthUpdateLocker)
                {
                    double depthMetres = Convert.ToDouble(channel.CurrentValue);

                    _Depth = Depth.Meters(depthMetres);
                }
            }
            else
            {
                // This branch also runs after ShutDown, because the copied field is then null.
                _Depth = Depth.Unknown;
            }

            Exception exception;
            // Failure comes back through the out parameter instead of being thrown; on failure
            // nothing is published.
            ModelServerSingleton.Instance.TryBeginExecuteCommand(new DepthCmd(_Depth), out exception);
            if (exception == null)
            {
                EventMediatorFacade.Publish(new DepthChangedEventArgs(_Depth));
            }
        }

    }
}
