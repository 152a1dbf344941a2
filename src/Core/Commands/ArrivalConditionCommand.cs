/*
 * Queued command that builds an arrival condition from a type string and its arguments, then
 * installs it as either the voyage's end arrival or its default arrival. The constructor only
 * stores these choices, and all the work happens in Execute.
 */
using System;
using Torrimex.Navsuite.VoyageControl;
using Torrimex.Navsuite.Geo;
using Torrimex.Navsuite.VoyageControl.ArrivalConditions;
using Torrimex.Navsuite.CommandQueue;

namespace Torrimex.Navsuite.Core.Commands
{
    [Serializable]
    public class ArrivalConditionCommand : ICommand
    {
        private bool _IsEndArrival;
        private string _Type;
        private object[] _Args;

        public ArrivalConditionCommand(bool end, string type, params object[] args)
        {
            _IsEndArrival = end;
            _Type = type;
            _Args = args;
        }

        public object Execute()
        {
            IArrival arrivalCondition = null;
            Distance param = Distance.Zero;
            // A type that matches no case leaves the condition null, and that null is still
            // assigned to the chosen arrival slot.
            switch (_Type)
            {
                case "ATD":
                    // "ATD" and "Range" expect a Distance as the first argument, and a missing or
                    // differently typed argument throws here.
                    param = (Distance)_Args[0];
                    arrivalCondition = new ArrivalByRemainingATD(param);
                    break;

                case "Range":
                    param = (Distance)_Args[0];
                    arrivalCondition = new ArrivalInWaypointRange(param);
                    break;

                case "Manual":
                    arrivalCondition = new ArriveManual();
                    break;
            }
            Voyage voyage = NavSpace.Vessel.Voyage;
            if (_IsEndArrival)
            {
                voyage.EndArrival = arrivalCondition;
            }
            else
            {
                voyage.DefaultArrival = arrivalCondition;
            }
            return null;
        }
    }
}
