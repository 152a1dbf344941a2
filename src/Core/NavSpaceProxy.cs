/*
 * Implements INavSpace by forwarding every property read and the one method to NavSpace. The proxy
 * keeps no state of its own, so each access returns whatever NavSpace exposes at that moment.
 */
using Geo = Torrimex.Navsuite.Geo;
using Voyage = Torrimex.Navsuite.VoyageControl;
using ChannelManager = Torrimex.Navsuite.ChannelManager.ChannelManager;

namespace Torrimex.Navsuite.Core
{
    public class NavSpaceProxy : Torrimex.Navsuite.VoyageControl.INavSpace
    {
        #region Properties

        public VoyageControl.IRouteLib RouteLib
        {
            get { return NavSpace.RouteLib; }
        }

        public VoyageControl.IRouteFactory RouteFactory
        {
            get { return NavSpace.RouteFactory; }
        }

        public VoyageControl.ITrackFactory TrackFactory
        {
            get { return NavSpace.TrackFactory; }
        }

        public VoyageControl.ITrackFilterFactory TrackFilterFactory
        {
            get { return NavSpace.TrackFilterFactory; }
        }

        public VoyageControl.INavObjectManager UserObjectManager
        {
            get { return NavSpace.UserObjectManager; }
        }

        public VoyageControl.IVessel Vessel
        {
            get { return NavSpace.Vessel; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Clearing the navigation channels here means clearing NavSpace's calculated channels, and
        /// nothing else is reset.
        /// </summary>
        public void ClearNavigationChannels()
        {
            NavSpace.ClearCalculatedChannels();
        }

        #endregion
    }
}
