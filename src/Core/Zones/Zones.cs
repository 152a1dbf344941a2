/*
 * Guard zone attached to a navigation object that remembers whether the vessel was inside its area
 * at the last test and turns each position test into a transition flag. The constructor seeds that
 * memory from an optional test position. Test updates the memory and reports Enter, Inside, Leave
 * or Outside, filtered by the configured flags. Sync moves the area onto the owner's current
 * position.
 */
using System;
using System.IO;
using VoyageControl = Torrimex.Navsuite.VoyageControl;
using EventMediator = Torrimex.Navsuite.EventMediator;
using AQ = Torrimex.Navsuite.AlarmManagement;
using ChannelManager = Torrimex.Navsuite.ChannelManager.ChannelManager;

namespace Torrimex.Navsuite.Core.Zones
{
    /// <summary>
    /// Zone that warns when the vessel enters or leaves the associated area
    /// (used in a sense as 'guard zone' of an attached object).
    /// </summary>
    public class WarningZone : VoyageControl.IZone
    {
        private VoyageControl.INavObject _Owner;
        private Geo.GlobeArea _Area;
        private VoyageControl.ZoneFlags _ZoneFlags;
        /// <summary>
        /// True while the vessel was inside the area at the last test. Without a test position it
        /// starts false, so a vessel already inside reports Enter on its first test.
        /// </summary>
        private bool _Tracked;

        public WarningZone(VoyageControl.INavObject owner, Geo.GlobeArea area, VoyageControl.ZoneFlags flags, Geo.GlobePoint? testPos)
        {
            _Owner = owner;
            _Area  = area;
            _ZoneFlags = flags;

            if (testPos != null)
                _Tracked = _Area.Contains((Geo.GlobePoint)testPos);
        }

        public string AreaDescriptor
        {
            get { return _Area.Descriptor; }
            set
            {
                // Replaces the whole area with one built from the descriptor string.
                _Area = new Geo.GeometryDescriptor(value).Create();
            }
        }

        public Geo.GlobeArea Area
        {
            get 
            {
                return _Area;
            }
        }

        public Geo.Angle Bearing
        {
            get { return (_Area.Bearing); }
            set { _Area.Bearing = value; }
        }

        public VoyageControl.ZoneFlags Test(VoyageControl.INavObject obj)
        {
            // Only a Vessel is tested; any other object yields no flags.
            if (obj is Vessel) 
            {
                bool now = _Area.Contains(((Geo.IPosition)obj).Position);
                VoyageControl.ZoneFlags trans = 0;

                // The last state and the current containment pick the flag: inside then inside
                // gives Inside, outside then inside gives Enter, inside then outside gives Leave,
                // outside then outside gives Outside.
                if (now)
                {
                    if (_Tracked)
                        trans |= VoyageControl.ZoneFlags.Inside;
                    else
                    {
                        trans |= VoyageControl.ZoneFlags.Enter;
                        _Tracked = true;
                    }
                }
                else
                {
                    if (_Tracked)
                    {
                        trans |= VoyageControl.ZoneFlags.Leave;
                        _Tracked = false;
                    }
                    else
                        trans |= VoyageControl.ZoneFlags.Outside;
                }

                // Masking drops transitions the zone is not configured for, though _Tracked has
                // already been updated; e.g. with flags Enter|Leave, a vessel staying inside
                // returns 0.
                return (_ZoneFlags & trans);
            }
            
            return 0;
        }

        public VoyageControl.ZoneFlags ZoneFlags
        {
            get { return(_ZoneFlags); }
            set { _ZoneFlags = value; }
        }

        public void Clear()
        {
        }
        
        public bool TracksObjects
        {
            get { return true; }
        }

        public void Sync()
        {
            // The owner must implement IPosition; the area is moved so it follows the owner.
            _Area.Position = ((Geo.IPosition)_Owner).Position;
        }
    }
}
