using System;
using Torrimex.Navsuite.CommandQueue;
using Torrimex.Navsuite.Geo;
using Torrimex.Navsuite.VoyageControl;

namespace Torrimex.Navsuite.Core.Commands
{
    /// <summary>
    /// This command is used when jumping from "Route Local" menu.
    /// </summary>
    [Serializable]
    public class FollowRouteCommand : ICommand
    {
        private Guid _RouteID;
		private GlobePoint _Origin; // Place where a vessel has been jumped away from the last time.
        private Guid _RoutePointID;

		public FollowRouteCommand(Guid routeID, GlobePoint origin, Guid routePointID)
        {
            _RouteID = routeID;
            _Origin = origin;
            _RoutePointID = routePointID;
        }

        /// <summary>
        /// Route and point are looked up by ID only when the command runs, so the command holds
        /// just IDs and the origin.
        /// </summary>
        public object Execute()
        {
            IRoute route = NavSpace.RouteLib.Find(_RouteID);
            IRoutePoint rp = route.Point(_RoutePointID);

            // The stored origin is passed through unchanged as the start of the followed leg.
            NavSpace.Vessel.Voyage.Follow(route, _Origin, rp);

            return null;
        }


    }
}
