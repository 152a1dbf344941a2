using System;
using Torrimex.Navsuite.Geo;

namespace Torrimex.Navsuite.VoyageControl
{
    /// <summary>
    /// Snapshot of the vessel and its voyage for clients.
    /// </summary>
    [Serializable]
    public class VoyageStatus
    {
        public GlobePoint Position;
        public Vector GroundVector;
        public Vector WaterVector;
        public bool ReadsHeadingFromSensor;
        public Speed CruisingSpeed;
        public Guid AnchorID;
        public Guid RouteID;
        public Guid RoutePointID;
        public bool NavigatingBeyond;
        public bool Underway;
    }

    /// <summary>
    /// Thrown when a name is already held by another object.
    /// </summary>
    [Serializable]
    public class DuplicateWRTNameException : Exception
    {
        private Guid _ID;

        public DuplicateWRTNameException(Guid id)
            : base("Name already used by " + id.ToString("D"))
        {
            _ID = id;
        }

        public Guid ID
        {
            get { return _ID; }
        }
    }
}
