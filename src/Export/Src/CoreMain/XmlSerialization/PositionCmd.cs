/*
 * Command that stores a position and, when executed, passes it to NavSpace.Handle and returns
 * null; a zero position is passed on without filtering.
 */
using System;
using Torrimex.Navsuite.CommandQueue;
using Torrimex.Navsuite.Geo;
using Torrimex.Navsuite.Logging;

namespace Torrimex.Navsuite.Core.Commands
{
    [Serializable()]
    public class PositionCmd : ICommand
    {
        private GlobePoint _Pos;

        public PositionCmd(GlobePoint pos)
        {
            _Pos = pos;
        }

        public object Execute()
        {
            NavSpace.Handle(_Pos);
            return null;
        }
    }
}
