/*
 * A device handler whose name and GUID are fixed at construction. It is also a heading provider,
 * but its heading and frequency are constants rather than readings.
 */
using System;
using Geo = Torrimex.Navsuite.Geo;

namespace Torrimex.Navsuite.DeviceHandlers
{
    public class Radar : IDeviceHandler, Core.DeviceInterfaces.IHeadingProvider
    {
        #region Construction

        public Radar(string name, Guid guid)
        {
            _Name = name;
            _Guid = guid;
        }

        #endregion

        #region Variables

        private string _Name;
        private System.Guid _Guid;

        #endregion

        #region Interface

        #region IDeviceHandler Members

        public string Name
        {
            get { return(_Name); }
        }
        
        public Guid Guid
        {
            get { return(_Guid); }
        }

        #endregion

        #region IHeadingProvider Members

        public Geo.Angle Heading
        {
            // Every read returns a new default-constructed Angle, so callers never share an
            // instance.
            get { return (new Geo.Angle()); }
        }

        public double Frequency
        {
            get { return(0); }
            // Assigned values are discarded, so Frequency reads 0 whatever was set.
            set { }
        }

        #endregion

        #endregion
    }
}
