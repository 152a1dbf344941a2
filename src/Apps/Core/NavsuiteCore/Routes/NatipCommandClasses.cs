/*
 * Holds SWaypointRef, a serializable record of one route point with its route's ID and name, and
 * SaveRoutesCmd, a command that writes a collection to FileStorage.
 */
#region Using directives

using System.Collections;
using System;
using System.Collections.Generic;

using Torrimex.Navsuite.Geo;
using Torrimex.Navsuite.CommandQueue;

using Torrimex.Toolkit.PersistentCollections;


#endregion
namespace Torrimex.Navsuite.Core
{
    [Serializable]
    public class SWaypointRef
    {
        #region data
        public Guid RouteID;
        public string RouteName;
        public Guid RoutePointID;
        public GlobePoint Position;
        #endregion

        #region ctor
        public SWaypointRef(Guid routeID, string routeName, Guid rpID, GlobePoint pos)
        {
            RouteID = routeID;
            RouteName = routeName;
            RoutePointID = rpID;
            Position = pos;
        }
        #endregion

    }

	public class SaveRoutesCmd : ICommand
	{
		private FileStorage _FileStorage;
        private ICollection _Values;

		public SaveRoutesCmd(FileStorage fs, ICollection values)
		{
			_FileStorage = fs; _Values = values;
		}

		public object Execute()
		{
			// Holding the collection's SyncRoot keeps any other code that locks the same root from
			// changing the values mid-save. Execute always returns null.
			lock (_Values.SyncRoot)
			{
				_FileStorage.Save(_Values);
			}
			return null;
		}
	}

}
