/*
 * A device handler that only stores the name and Guid it is given; Initialise and ShutDown have
 * empty bodies, so creating or shutting down a Sounder has no further effect.
 */
using System;

using Torrimex.Navsuite.ChannelManager;
using Torrimex.Navsuite.Geo;

namespace Torrimex.Navsuite.DeviceHandlers
{
    public class Sounder : IDeviceHandler
    {
        #region Fields
        string _Name;
        Guid _Guid;
        #endregion

        public Sounder(string name, Guid guid)
        {
            _Name = name;
            _Guid = guid;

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
        #endregion

        private void Initialise()
        {
        }

        #region IDeviceHandler Members

        public void ShutDown()
        {
        }


        #endregion

    }
}
