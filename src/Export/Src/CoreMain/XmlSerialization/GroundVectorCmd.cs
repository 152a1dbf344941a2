/*
 * Command that stores a ground vector and, when executed, passes it to the NavSpace.Handle
 * overload that takes a single Vector, then returns null.
 */
using System;
using Torrimex.Navsuite.CommandQueue;
using Torrimex.Navsuite.Geo;
using Torrimex.Navsuite.Logging;

namespace Torrimex.Navsuite.Core.Commands
{
    [Serializable()]
    public class GroundVectorCmd : ICommand
    {
        private Vector _GroundVector;

        public GroundVectorCmd(Vector groundVector)
        {
            _GroundVector = groundVector;
        }

        public object Execute()
        {
            NavSpace.Handle(_GroundVector);
            return null;
        }
    }
}
