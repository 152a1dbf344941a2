using System;
using System.Collections;
using System.Collections.Generic;
using System.Resources;

using Torrimex.Navsuite.ChannelManager;
using Torrimex.Navsuite.CommandQueue;
using Torrimex.Navsuite.Common;
using Torrimex.Navsuite.Common.UnitConversion;
using Torrimex.Navsuite.DataCommon;
using Torrimex.Navsuite.DeviceHandlers;
using Torrimex.Navsuite.EventMediator;
using Torrimex.Navsuite.EventMediatorInterface;
using Torrimex.Navsuite.EventMediatorPublishableEvents;
using Torrimex.Navsuite.Geo;
using Torrimex.Navsuite.Logging;
using Torrimex.Navsuite.ModelServer;
using Torrimex.Navsuite.SetupProperties;
using Torrimex.Navsuite.TraceLoggingFilters;
using Torrimex.Navsuite.VoyageControl;

namespace Torrimex.Navsuite.Core
{
    #region NavSpaceHelper

    /// <summary>
    /// An abstract class providing helper methods for NavSpace
    /// </summary>
    public abstract class NavSpaceHelper
    {
        /// <summary>
        /// Method that returns an array of INavObject's within the given area.
        /// </summary>
        /// <param name="collection">The collection of INavObject's to search within.</param>
        /// <param name="area">The region to search within.</param>
        /// <param name="outside">If true, returns INavObject's outside of the given area. If false, inside.</param>
        public static INavObject[] Find(ICollection collection, GlobeArea area, bool outside)
        {
            ArrayList list = new ArrayList();

            foreach (INavObject obj in collection)
            {
                if (area.Contains(obj.Position) ^ outside)
                    list.Add(obj);
            }

            return (INavObject[])list.ToArray(typeof(NavObject));
        }

        /// <summary>
        /// Return an array of guids ie. unique identifiers
        /// for the given array of INavObjects'
        /// </summary>
        /// <param name="objects">Array of INavObjects'</param>
        public static Guid[] GetGuids(INavObject[] objects)
        {
            Guid[] guids = new Guid[objects.Length];

            for (int i = 0; i < objects.Length; ++i)
                guids[i] = objects[i].Guid;

            return guids;
        }

        /// <summary>Prevent instantiation of this class.</summary>
        protected NavSpaceHelper() { }
    }
    #endregion NavSpaceHelper

}
