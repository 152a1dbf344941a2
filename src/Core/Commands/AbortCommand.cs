/*
 * Queued command that aborts the vessel's current voyage when executed, returning null.
 */
using System;
using Torrimex.Navsuite.CommandQueue;


namespace Torrimex.Navsuite.Core.Commands
{
    [Serializable]
    public class AbortCommand : ICommand
    {
        public object Execute()
        {
            NavSpace.Vessel.Voyage.Abort();
            return null;
        }
    }
}
