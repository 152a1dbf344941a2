/*
 * Keeps a synchronized Hashtable of INavObject instances keyed by Guid and mirrors each add and
 * remove into NavSpace. Add and Remove call Save after changing the table. Save, Flush, Dispose,
 * Rename and RemoveSpecial are empty virtual hooks here, so persistence and per-type cleanup come
 * from subclasses. Remove first unlinks the object from routes through NavSpace.RouteLib and hands
 * back the affected waypoint references. The position and name lookups scan the table and return
 * the first match.
 */
using System;
using System.Collections;

using Torrimex.Navsuite.Geo;
using Torrimex.Navsuite.CommandQueue;
using Torrimex.Toolkit.PersistentCollections;
using Torrimex.Navsuite.DataCacheServer;
using Torrimex.Navsuite.DataCommon;
using Torrimex.Navsuite.VoyageControl;
using Torrimex.Navsuite.Core.Commands;
using Torrimex.Navsuite.SetupProperties;
using System.Security.Permissions;

namespace Torrimex.Navsuite.Core
{
    #region NavObjectManager
    public class NavObjectManager :
            INavObjectManager
    {
        #region data
        private Type _NavObjectType;
        private Type _DataSetType;
        /// <summary>
        /// Subclasses reach this table directly because it is protected. Each single read or write
        /// goes through the synchronized wrapper.
        /// </summary>
        protected Hashtable _Objects;
        private bool _FlushEnabled = true;

        #endregion

        #region ctor

        /// <summary>
        /// Only callers whose assembly is signed with this strong-name public key may construct the
        /// manager; the demand throws a security exception for any other caller.
        /// </summary>
        [StrongNameIdentityPermission(SecurityAction.Demand, PublicKey="002400000480000094000000060200000024000052534131000400000100010" +
            "06F1F6A263BACCEBA23AA9400DDE9354FE7779BF2CB7B79813971BCD9A66FB23692ACA9BC3786937DBF9FAC296E6C40" +
            "7C4EB3B71DFD8703A10311512639EF1A18B557EC1D8E2984EDA208E4C0D41B8D779552CB4795B0958EDECE2F0969A29" +
            "7CA6DCEA5D1A3DB09FB9CCB0D044BBDA1654CCFFDEBF8EF5A0E0DDB57885F4394C0")]
        public NavObjectManager(Type navObjectType, Type dataSetType)
        {
            _NavObjectType = navObjectType;
            _DataSetType = dataSetType;
            _Objects = Hashtable.Synchronized(new Hashtable());
        }

        #endregion

        #region Indexer get & set
        virtual /* inherit */public void Add(INavObject obj)
        {
            if(obj == null) 
            {
                throw new ArgumentNullException("obj", "Cannot add null object to NavObjectManager");
            }
            // Guid.Empty is rejected because the Guid is the table key that Find, Contains and
            // Remove use.
            if (obj.Guid == Guid.Empty)
            {
                throw new ArgumentException("Cannot add INavObject with Guid.Empty", "obj");    
            }

            NavSpace.Add(obj);
            // The indexer set overwrites any entry that already has this Guid instead of throwing,
            // so adding a duplicate replaces the earlier object.
            _Objects[obj.Guid] = obj;

            Save();
        }
        /* inherit */public INavObject Find(Guid key)
        {
            // An unknown key yields null, because the Hashtable indexer returns null for a missing
            // key. Unlike Contains, this does not reject Guid.Empty.
            return _Objects[key] as INavObject;
        }

        /* inherit */public bool Contains(Guid key)
        {
            if (key == Guid.Empty)
            {
                throw new ArgumentException("Key is Guid.Empty");    
            }
            return _Objects.ContainsKey(key);
        }

        /* inherit */public SWaypointRef[] Remove(Guid key)
        {
            if (key == Guid.Empty)
            {
                throw new ArgumentException("Key is Guid.Empty");
            }

            // find which routes have references to this object
            // and unlink them
            SWaypointRef[] routeRefs = NavSpace.RouteLib.UnlinkWaypointReferences(key);

            // This runs while the object is still in _Objects, so an override can still look it up
            // by key.
            RemoveSpecial(key);

            // Removing a key that is not present leaves the table unchanged and does not throw.
            _Objects.Remove(key);
            NavSpace.Remove(key);
            Save();

            return routeRefs;
        }


        /* inherit */virtual protected void RemoveSpecial(Guid key)
        {
        }

        /* inherit */virtual public void Rename(INavObject obj, string newName)
        {
        }
       

        #endregion

        #region Find
        /* inherit */public INavObject[] Find(GlobeArea area, bool outside)
        {
            return NavSpaceHelper.Find(_Objects.Values, area, outside);
        }

        /* inherit */public INavObject Find(GlobePoint pos, int accuracy)
        {
            // The first match in Hashtable order is returned, and that order is unspecified. If
            // several objects lie within the accuracy, which one is returned is not predictable.
            foreach (INavObject obj in _Objects.Values)
            {
                if (obj.Position.Equals(pos, accuracy))
                {
                    return obj;
                }
            }
            return null;
        }
        /* inherit */public INavObject Find(GlobePoint pos)
        {
            foreach (INavObject obj in _Objects.Values)
            {
                if (obj.Position.ExactlyEquals(pos))
                {
                    return obj;
                }
            }
            return null;
        }

        public INavObject[] Find(Guid[] ids)
        {
            // The result has the same length and order as ids, with null wherever an id is not in
            // the table.
            INavObject[] result = new INavObject[ids.Length];
            for (int i = 0; i < ids.Length; i++)
            {
               result[i] = (INavObject)_Objects[ids[i]];
            }
            return result;
        } 

        /* inherit */virtual public INavObject Find(string name)
        {
            foreach (INavObject obj in _Objects.Values)
            {
                // The comparison is an exact, case-sensitive string match, and the first hit in
                // table order wins.
                if (obj.Name == name)
                {
                    return obj;
                }
            }
            return null;

        }
        #endregion

        #region Capacity
        public int Count
        {
            get { return _Objects.Count; }
        }
        #endregion

        #region Persistence
        virtual public void Save()
        {
        }

        virtual public void Flush()
        {
        }

        /* inherit */public bool FlushEnabled
        {
            get { return _FlushEnabled; }
            set { _FlushEnabled = value; }
        }
        #endregion

        #region IEnumerable Members
        public IEnumerator GetEnumerator()
        {
            // Only the stored objects are enumerated, not their Guid keys.
            return _Objects.Values.GetEnumerator();
        }
        #endregion

        #region IDisposable Members
        virtual public void Dispose()
        {
        }

        #endregion
    }
    #endregion
}
