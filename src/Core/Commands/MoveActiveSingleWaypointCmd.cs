/*
 * Queued command that moves the first point of the voyage's route to a stored position. It then
 * either resets arrival and sets W1 to the vessel's current position, or only marks calculations
 * dirty. Finally it refreshes the waypoint name channels and publishes a route-edit event and a
 * leg-changed event.
 */
using System;
using Torrimex.Navsuite.VoyageControl;
using Torrimex.Navsuite.CommandQueue;
using Torrimex.Navsuite.Geo;
using Torrimex.Navsuite.EventMediator;
using Torrimex.Navsuite.EventMediatorPublishableEvents;


namespace Torrimex.Navsuite.Core.Commands
{
    [Serializable]
    public class MoveActiveSingleWaypointCmd : ICommand
    {
		private GlobePoint _Pos;
        private bool _ResetXTE;

		public MoveActiveSingleWaypointCmd(GlobePoint pos, bool resetXTE)
        {
            _Pos = pos;
            _ResetXTE = resetXTE;
        }

        public object Execute()
        {
            IRoute route = NavSpace.Vessel.Voyage.Route;
            // With no route, nothing changes and null is still returned.
            if (route != null)
            {
                IRoutePoint rp = route.Point(0);
                rp.Position = _Pos; 
                Voyage voyage = NavSpace.Vessel.Voyage;
                if (_ResetXTE)
                {
                    voyage.ResetArrival();
                    voyage.Calc.W1 = NavSpace.Vessel.Position;
                }
                else
                {
                    voyage.Calc.SetDirty();
                }
                voyage.UpdateWaypointNameChannels();
                // The edit event carries the new position as its only payload item.
                EventMediatorFacade.Publish(new RouteEventArgs(RouteEventType.Edit, route.ID, new object[] {_Pos}));
                voyage.PublishLegChanged();
            }
            return null;
        }
    }
}
