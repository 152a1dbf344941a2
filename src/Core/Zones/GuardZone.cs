#region Using directives

using System;
using System.Collections;
using Torrimex.Navsuite.Core.DeviceInterfaces;
using Torrimex.Navsuite.Geo;
using Torrimex.Navsuite.VoyageControl;
using Torrimex.Navsuite.DeviceHandlers;
#endregion

namespace Torrimex.Navsuite.Core.Zones
{
	/// <summary>
	/// A guard zone object.
	/// </summary>
	public class GuardZone : IZone
	{
        #region Private Members
        protected IGeometry _Area;
		protected Angle     _HalfWidth;
		IDictionary         _Objects;
		ZoneFlags           _ZoneFlags;
       #endregion

        #region Constructors
        /// <summary>
        /// Constructs a new GuardZone object.
        /// </summary>
        public GuardZone()
        {
            _Objects = new System.Collections.Specialized.HybridDictionary();
        }

		/// <summary>
		/// Provides/sets the half width of the zone.
		/// </summary>
		public Angle HalfWidth
		{
			get {return _HalfWidth;}
			set {_HalfWidth = value;}
		}
        #endregion

        #region Private methods
        private bool IsInside(INavObject obj)
        {
            // Requires _Area to be non-null; only the object's current position is tested.
            return _Area.Contains(obj.Position);
        }
		#endregion

        #region IZone Members
        /// <summary>
		/// Tests whether the passed object is within the zone, and returns flags
		/// indicating the nature of the test result. The flags correspond to those
		/// defined by #ZoneFlags. A result of 0 indicates no change, that is the 
		/// object remains outside the zone if it previously was outside.
		/// </summary>
		/// <param name="obj">The object to be tested.</param>
		/// <returns>The result of the test - flags indicating what happened since the
		/// last test.</returns>		
		/// <remarks>Note this. The test inside will change the return value depending
		/// on applying the type of zone object. If its an enter zone, then only
		/// the ENTER flag will be set in the return value. Even when the object is in
		/// the zone on subsequent tests. It is a one-shot.</remarks>
		public ZoneFlags Test(INavObject obj)
		{			
			
			bool isInside = IsInside(obj);
			// Membership is remembered by Guid, so an object arriving under a new Guid counts as
			// never seen.
			bool wasInside = _Objects.Contains(obj.Guid);
			
			ZoneFlags flags = 0;
            
			// If its inside and it wasnt, then we have an enter event.
			if (isInside) 
			{
                if (wasInside)
                {
                    flags |= ZoneFlags.CurrentlyInside;
                }
                else
                {
                    flags |= ZoneFlags.Enter;
                    // Recording the object makes the next inside test report CurrentlyInside
                    // instead of a second Enter.
                    _Objects[obj.Guid] = obj;			
                }
			} 
			// The object is no longer inside so remove it.
			else if (wasInside)
			{
				flags |= ZoneFlags.Leave;
				// Dropping the entry lets a later return report Enter again.
				_Objects.Remove(obj.Guid);
			}
			// We dont care since the object was outside the zone and an remais outside.
			else
			{
				flags |= ZoneFlags.CurrentlyOutside;
			}

			// Only flags enabled in ZoneFlags are reported; with ZoneFlags left at zero every test
			// returns 0, though tracking still updates.
			return _ZoneFlags & flags;
		}

		/// <summary>
		/// Gets/sets zone flags.
		/// </summary>
		public ZoneFlags ZoneFlags
		{
			get {return _ZoneFlags;}
			set {_ZoneFlags = value;}
		}

		/// <summary>
		/// Clears any tracked objects (which affects the behaviour of enter/leave and inside/outside 
		/// flag generation/interpretation).
		/// </summary>
		public void Clear()
		{
			// After clearing, an object already inside reports Enter on its next test.
			_Objects.Clear();
		}

        /// <summary>
        /// Tracked objects accessor
        /// </summary>
        public bool TracksObjects
        {
            get { return true; }
        }

        /// <summary>
        /// Aligns the zone area with the GPS course over ground and position.
        /// </summary>
        public void Sync()
        {
            // Each sync moves the zone with the vessel, turning it to the course over ground and
            // recentring it on the GPS position.
            _Area.Bearing = NavDevices.GPS.GroundVector.Course;
            _Area.Position = NavDevices.GPS.Position;
        }

        #endregion
    }
}
