/*
 * Command that carries a water vector and a flag for whether heading came from a sensor. When
 * executed, it passes both to NavSpace.Handle and returns null.
 */
using System;
using Torrimex.Navsuite.CommandQueue;
using Torrimex.Navsuite.Geo;
using Torrimex.Navsuite.Logging;

namespace Torrimex.Navsuite.Core.Commands
{
    [Serializable()]
    public class WaterVectorCmd : ICommand
    {
        private Vector _WaterVector;
        private bool _HeadingFromSensor;

        public WaterVectorCmd(Vector waterVector, bool headingFromSensor)
        {
            _WaterVector = waterVector;
            _HeadingFromSensor = headingFromSensor;
        }

        public object Execute()
        {
            NavSpace.Handle(_WaterVector, _HeadingFromSensor);
            return null;
        }
    }
}
