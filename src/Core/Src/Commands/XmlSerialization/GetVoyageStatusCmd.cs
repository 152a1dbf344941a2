/*
 * Command whose Execute returns the vessel's current status as read from
 * NavSpace.Vessel.GetStatus.
 */
using System;
using Torrimex.Navsuite.CommandQueue;
using Torrimex.Navsuite.Geo;

namespace Torrimex.Navsuite.Core.Commands
{
    [Serializable()]
    public class GetVoyageStatusCmd : ICommand
    {
        public object Execute()
        {
            return NavSpace.Vessel.GetStatus();
        }
    }
}
