using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Timers;

using Torrimex.Navsuite.Geo;
using Torrimex.Navsuite.DataCommon;
using Torrimex.Toolkit.PersistentCollections;
using Torrimex.Navsuite.CommandQueue;
using Torrimex.Navsuite.DataCacheServer;
using Torrimex.Navsuite.VoyageControl;
using Torrimex.Navsuite.EventMediator;
using Torrimex.Navsuite.Core.Commands;
using Torrimex.Navsuite.EventMediatorPublishableEvents;
using Torrimex.Navsuite.EventMediatorInterface;

namespace Torrimex.Navsuite.Core
{
    #region RouteLib
    /// <summary>
    /// Holds routes by ID along with a name index keyed by the upper-cased name, so name lookups
    /// ignore case. Writes are coalesced by a restartable timer.
    /// </summary>
    public class RouteLib:
        IRouteLib
	{
        #region data
		private Hashtable _Routes;
        private Hashtable _RouteNames;
        private Timer _SaveDelay;
		private FileStorage _Storage;
        private IRouteFactory _Factory;
        private bool _FlushEnabled = true;
        private Guid _Editing;
        #endregion

        #region ctor
        public RouteLib()
        {
            // Flush reads _Routes from a timer thread, which is why it is wrapped as synchronized.
            // _RouteNames is not wrapped.
            _Routes = Hashtable.Synchronized(new Hashtable());
            _RouteNames = new Hashtable();
        }
        #endregion

        #region Persistence
        public void Load(IRouteFactory factory)
        {
            _Factory = factory;
            String fileName = Path.Combine(DataDirectoryHelper.CurrentSchemaCurrentPath(DataType.Voyage), "Routes.txt");
            // Save restarts this timer. A burst of changes therefore produces one write 3 seconds
            // after the last change.
            _SaveDelay = new Timer(3000); // 3 seconds
            _SaveDelay.Elapsed += new ElapsedEventHandler(SaveDelayElapsed);
            // Loaded routes go through Add, so they also get unique names and schedule a save.
            _Storage = new FileStorage(fileName, new AddToContainer(AddRoute), (IPersistentItemBuilder)factory,
                delegate(IPersistentItem item)
                {
                    // Route points are always persisted. Routes are persisted only when they are
                    // not temporary.
                    return (item is IRoutePoint)?true:!((IRoute)item).IsTemporary;
                }
            );
        }

        private void AddRoute(IPersistentItem item)
        {
            Add((IRoute)item);
        }

        public Guid Editing
        {
            get { return _Editing; }
            set { _Editing = value; }
        }

        public bool FlushEnabled
        {
            get { return _FlushEnabled; }
            set { _FlushEnabled = value; }
        }

        private void SaveDelayElapsed(object sender, ElapsedEventArgs e)
        {
            Flush();
        }

        /// <summary>
        /// The pending timer is stopped even when flushing is disabled. A save scheduled meanwhile
        /// is dropped until the next Save.
        /// </summary>
        public void Flush()
        {
            _SaveDelay.Stop();
            if (FlushEnabled)
            {
                DataCacheServerSingleton.Instance.ExecuteCommand(new SaveRoutesCmd(_Storage, _Routes.Values));
            }
        }

        public void Save()
        {
            // Stopping before starting restarts the full countdown.
            _SaveDelay.Stop();
            _SaveDelay.Start();
        }
        #endregion

        #region Indexer Access
        public void Add(IRoute route)
        {
            string uniqueName = route.Name;
            int i = 0;
            // The suffix is always added to the original name. If "Home" is taken, the next one
            // becomes "Home/0", then "Home/1", and so on.
            while(_RouteNames.ContainsKey(uniqueName.ToUpper()))
            {

                uniqueName = route.Name + "/" + i;
                i++;
            }
            route.Name = uniqueName;

            _Routes[route.ID] = route;
            _RouteNames[uniqueName.ToUpper()] = route.ID;

            Save();
        }

        /// <summary>
        /// Does not schedule a save, so callers must call Save themselves.
        /// </summary>
        private void Remove(Guid routeID)
        {
            IRoute route = (IRoute)_Routes[routeID];
            if (route != null)
            {
                _Routes.Remove(route.ID);
                _RouteNames.Remove(route.Name.ToUpper());
            }
        }
        #endregion

        #region Rename
        /// <summary>
        /// The comparison is case-sensitive, so a change of case only still updates the stored
        /// name. No clash check or save happens here.
        /// </summary>
        public void Rename(IRoute route, string newName)
        {
            if (route.Name != newName)
            {
                _RouteNames.Remove(route.Name.ToUpper());
                _RouteNames[newName.ToUpper()] = route.ID;
                route.Name = newName;
            }
        }
        #endregion

        #region Find
        public IRoute[] Find(GlobeArea area)
        {
            ArrayList found = new ArrayList();

            foreach(IRoute r in _Routes.Values)
            {
                int routeLength = r.Count;
                for(int i = 0; i < routeLength; i++)
                {
                    // Routes with a single point never match an area.
                    if (area.Contains(r.Point(i).Position)&&r.Count > 1)
                    {
                        found.Add(r);
                        break;
                    }
                }
            }
            return (IRoute[])found.ToArray(typeof(IRoute));
        }

        public IRoute Find(Guid id)
        {
            return (IRoute) _Routes[id];
        }

        public IRoute Find(string routeName)
        {
            // A null routeName throws because of ToUpper.
            object routeID = _RouteNames[routeName.ToUpper()];
            if (routeID != null)
            {
                return (IRoute)_Routes[(Guid)routeID];
            }
            return null;
        }

        #endregion

        #region Utilities
        public SWaypointRef[] WaypointReferences(Guid waypointID)
        {
            return ProcessWaypointReferences(waypointID, WaypointRefAction.Retrieve);
        }

        public SWaypointRef[] UnlinkWaypointReferences(Guid waypointID)
        {
            return ProcessWaypointReferences(waypointID, WaypointRefAction.Unlink);
        }

        /// <summary>
        /// With Unlink, every referencing route point loses its waypoint link. A save is scheduled
        /// only if at least one point changed. The references are returned for both actions.
        /// </summary>
        private SWaypointRef[] ProcessWaypointReferences(Guid waypointID, WaypointRefAction action)
        {
            bool somethingChanged = false;
            List<SWaypointRef> result = new List<SWaypointRef>();

            foreach (IRoute route in _Routes.Values)
            {
                int routeLength = route.Count;
                for(int i = 0; i < routeLength;i++)
                {
                    IRoutePoint routepoint = route.Point(i);
                    if (routepoint.WayPointID == waypointID)
                    {
                        if (action == WaypointRefAction.Unlink)
                        { 
                            routepoint.WayPointID = Guid.Empty;
                            somethingChanged = true;
                        }
                        result.Add(new SWaypointRef(route.ID, route.Name, routepoint.ID, routepoint.Position));
                    }
                }
            }

            if (somethingChanged)
            {
                Save();
            }

            return result.ToArray();

        }

        /// <summary>
        /// Delete the route
        /// </summary>
        /// <param name="key"></param>
        /// <param name="deleteUnsharedWaypoints">set to true if all waypoints referenced only by this route should be deleted</param>
        public void Delete(Guid key, bool deleteUnsharedWaypoints)
        {
            IRoute route = (IRoute)_Routes[key];
            if (route != null)
            {
                if (deleteUnsharedWaypoints)
                {
                    int numrps = route.Count;
                    for (int rpIdx = 0; rpIdx < numrps; rpIdx++)
                    {
                        IRoutePoint rp = route.Point(rpIdx);
                        Guid wpid = rp.WayPointID;
                        if (wpid != Guid.Empty)
                        {
                            // Route names are unique, so a reference under any other name belongs
                            // to another route.
                            SWaypointRef[] wprefs = WaypointReferences(rp.WayPointID);

                            // Check if waypoint is used by any other routes
                            bool isInOtherRoute = false;
                            for (int idx = 0; idx < wprefs.Length; idx++)
                            {
                                if (wprefs[idx].RouteName != route.Name)
                                {
                                    isInOtherRoute = true;
                                    break;
                                }
                            }

                            // if a waypoint is not used by other route, delete it
                            if (!isInOtherRoute)
                            {
                                IWayPoint waypoint = (IWayPoint)NavSpace.UserObjectManager.Find(wpid);
                                // Only waypoints marked AutoDelete are removed, even when no other
                                // route uses them.
                                if (waypoint != null && waypoint.AutoDelete)
                                {
                                    NavSpace.UserObjectManager.Remove(wpid);
                                    EventMediatorFacade.Publish(new UserObjectEventArgs(wpid, NavObjectEventType.Deleted, wprefs));
                                }
                            }

                        }
                    }
                }

                // The save is scheduled after removal, so the write no longer contains the route.
                Remove(key); Save();
            }
        }


        public void UnlinkRoutePoint(IRoutePoint rp, IWayPoint wp)
        {
            rp.WayPointID = Guid.Empty;
        }

        public void MoveRoutePoint(IRoutePoint rp, IWayPoint wp)
        {
            rp.Position = wp.Position;
        }

        /// <summary>
        /// UnlinkRoutePoint and MoveRoutePoint both match this signature and can be passed as the
        /// policy.
        /// </summary>
        public delegate void RouteNormalizingPolicy(IRoutePoint rp, IWayPoint wp);

        /// <summary>
        /// Calls fix only for linked points whose waypoint still exists and whose position is not
        /// exactly equal. A save is always scheduled.
        /// </summary>
        public void NormalizeRoutes(RouteNormalizingPolicy fix)
        {
            foreach (IRoute route in _Routes.Values)
            {
                int routeLength = route.Count;
                for (int i = 0; i < routeLength; i++)
                {
                    IRoutePoint routepoint = route.Point(i);
                    Guid wpid = routepoint.WayPointID;
                    if ( wpid != Guid.Empty)
                    {
                        IWayPoint waypoint = (IWayPoint)NavSpace.UserObjectManager.Find(wpid);
                        if (waypoint != null)
                        {
                            if (!routepoint.Position.ExactlyEquals(waypoint.Position))
                            {
                                fix(routepoint, waypoint);
                            }
                        }
                    }

                }
            }
            Save();
        }
        #endregion

        #region UI Utilities
        public Guid[] GetRoutesSharingWaypoint(Guid wpid)
        {
            List<Guid> result = new List<Guid>();
            foreach (IRoute route in _Routes.Values)
            {
                int routeLength = route.Count;
                for (int i = 0; i < routeLength; i++)
                {
                    IRoutePoint routepoint = route.Point(i);
                    if (routepoint.WayPointID == wpid)
                    {
                        result.Add(route.ID);
                        break;
                    }
                }
            }
            return result.ToArray();
        }
        #endregion

        #region Nav Specific
        public int Count
        {
            get { return _Routes.Count;}
        }
        #endregion

        #region IEnumerable Members
        public IEnumerator GetEnumerator()
        {
            return _Routes.Values.GetEnumerator();
        }
        #endregion
    }
    #endregion
}
