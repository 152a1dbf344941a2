/*
 * Queued command that sets the voyage's waypoint arrival distance to the Distance captured at
 * construction; Execute returns null.
 */
using System;
using Torrimex.Navsuite.Geo;
using Torrimex.Navsuite.CommandQueue;


namespace Torrimex.Navsuite.Core.Commands
{
    [Serializable]
    public class ArrivalDistanceCommand : ICommand
    {
        private Distance _DistParam;

        public ArrivalDistanceCommand(Distance parameter)
        {
            this._DistParam = parameter;
        }

        public object Execute()
        {
            NavSpace.Vessel.Voyage.WptArrivalDist = _DistParam;
            return null;
        }
    }
}
