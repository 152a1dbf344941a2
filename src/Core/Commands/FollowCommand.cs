/*
 * Serializable command that redirects the vessel's current voyage when executed. GoTo follows from
 * the vessel's present position to a route point looked up by ID in the voyage's route. GoFrom,
 * Next and Previous pass a stored GlobePoint to the matching Voyage method. Execute always returns
 * null.
 */
using System;
using Torrimex.Navsuite.CommandQueue;
using Torrimex.Navsuite.VoyageControl;
using Torrimex.Navsuite.Geo;

namespace Torrimex.Navsuite.Core.Commands
{
    [Serializable]
    public class FollowCommand : ICommand
    {
        private FollowAction _Action;
        /// <summary>
        /// Holds a Guid for GoTo and a GlobePoint for every other action; the casts in Execute
        /// depend on this pairing.
        /// </summary>
        private object _Arg;

		public FollowCommand(FollowAction action, GlobePoint pos)
        {
            // Rejecting GoTo here keeps a GlobePoint from reaching the Guid cast in Execute.
            if (action == FollowAction.GoTo)
            {
                throw new ArgumentException("GoTo takes a route point ID", "action");
            }
            _Action = action;
            _Arg = pos;
        }

        public FollowCommand(Guid routePointID)
        {
            _Action = FollowAction.GoTo;
            _Arg = routePointID;
        }

        public object Execute()
        {
            Voyage voyage = NavSpace.Vessel.Voyage;

            switch (_Action)
            {
                case FollowAction.GoTo:
                    {
                        IPosition origin = NavSpace.Vessel.Position;
                        Guid routePointID = (Guid)_Arg;
                        IRoutePoint rp = NavSpace.Vessel.Voyage.Route.Point(routePointID);
                        voyage.Follow(origin, rp);
                        break;
                    }

                case FollowAction.GoFrom:
					voyage.GoFrom((GlobePoint)_Arg);
                    break;

                case FollowAction.Next:
					voyage.FollowNext((GlobePoint)_Arg);
                    break;

                case FollowAction.Previous:
					voyage.FollowPrevious((GlobePoint)_Arg);
                    break;
            }
            return null;
        }
    }
}
