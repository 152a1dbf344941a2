/*
 * Keeps track of which user navigation object serves as the anchor, and turns zone events for that
 * object into anchor status events and the "Anchor" alarm. Set and Init choose the object. The
 * handlers receive border-crossed, status-quo and user-object events and ignore any whose Guid is
 * not the anchor's. SignalAnchorStatus decides between dragging and holding by testing the vessel
 * position against the object's first warning zone. The alarm control is looked up lazily and
 * cached until the next Set.
 */
using System;
using Voyage = Torrimex.Navsuite.VoyageControl;
using AQ = Torrimex.Navsuite.AlarmManagement;
using EM = Torrimex.Navsuite.EventMediator;
using EMI = Torrimex.Navsuite.EventMediatorInterface;
using Geo = Torrimex.Navsuite.Geo;
using DataCache = Torrimex.Navsuite.DataCaching.DataCache;
using UpdateRowAccessor = Torrimex.Navsuite.DataCaching.UpdateRowAccessor;
using Specialized = System.Collections.Specialized;
using Data = Torrimex.Navsuite.Data;

namespace Torrimex.Navsuite.Core
{
    /// <summary>
    /// Wraps access to the anchor object, and attached guard zone.
    /// </summary>
    public class Anchor : Torrimex.Navsuite.VoyageControl.IAnchor
	{
        public Anchor(Vessel vessel)
        {
            // The vessel is kept so IsAnchorDragging can read its current position.
            _Vessel = vessel;
            // Registers this instance with the event mediator; the attributed handlers below react
            // to events about the anchor object.
            EM::EventMediatorFacade.Subscribe(this);
        }

        /// <summary>
        /// Replaces the anchor object and publishes Set or Cleared. It returns the previous
        /// anchor's Guid, or newID when there was none, so clearing with no anchor returns
        /// Guid.Empty.
        /// </summary>
        public Guid Set(Guid newID)
        {
            Guid oldID =( _Object != null) ? _Object.Guid : newID;
            Torrimex.Navsuite.VoyageControl.AnchorEventEnum anchorEvent;
            _AnchorAlarm = null;    // the watch takes the alarm's current delay

            // The cached alarm has already been dropped at this point, so a failed lookup still
            // forces a fresh fetch while leaving _Object unchanged.
            if (newID != Guid.Empty)
            {
                // check to see that we have an object
                // by this guid.
                VoyageControl.INavObject obj = NavSpace.UserObjectManager.Find(newID);
                if (obj == null)
                    throw new ArgumentException("No object " + newID, "newID");
                _Object = obj;
                anchorEvent = Torrimex.Navsuite.VoyageControl.AnchorEventEnum.Set;
            }
            else
            {
                _Object = null;
                anchorEvent = Torrimex.Navsuite.VoyageControl.AnchorEventEnum.Cleared;
            }

            // A clear reports the Guid of the object just removed; e.g. clearing anchor A
            // publishes Cleared with A's Guid.
            EM.EventMediatorFacade.Publish(new Torrimex.Navsuite.EventMediatorPublishableEvents.AnchorEventArgs(newID != Guid.Empty ? newID : oldID, anchorEvent));
			return(oldID);
        }

        public void Init(VoyageControl.INavObject obj)
        {
            // Assigns the object without publishing an event or dropping the cached alarm, unlike
            // Set.
            _Object = obj;
        }

        public VoyageControl.INavObject GetAnchorObject()
        {
            return _Object;
        }

        [EMI::EventHandler(typeof(Torrimex.Navsuite.EventMediatorPublishableEvents.WarningZoneBorderCrossedEventArgs))]
        public void OnZoneBorderCrossedEvent(System.Guid guid, Voyage.ZoneFlags flag)
        {
            if (_Object != null && _Object.Guid == guid)
            {
                // Every crossing of the anchor zone's border, in or out, republishes Holding or
                // Dragging.
                SignalAnchorStatus();
                if (flag == Torrimex.Navsuite.VoyageControl.ZoneFlags.Enter)
                {
                    // Reset the timer when entering, in case the boat initially started off grounded...
                    GetAnchorAlarm().ResetCondition();
                }
            }
        }

        [EMI::EventHandler( typeof(Torrimex.Navsuite.EventMediatorPublishableEvents.WarningZoneStatusQuoEventArgs) )]
        public void OnZoneStatusQuoEventArgs(System.Guid guid, Voyage.ZoneFlags flag)
        {
            if (_Object != null && _Object.Guid == guid)
            {
                AQ.IUserAlarmDelayControl anchorAlarm = GetAnchorAlarm();
                // While the vessel stays outside, the signal repeats each time the alarm's delay
                // condition is met. A delay of zero turns the repeat off, leaving only border
                // crossings to signal.
                if (anchorAlarm.Delay != 0 && flag == Torrimex.Navsuite.VoyageControl.ZoneFlags.Outside &&
                    anchorAlarm.DelayConditionMet())
                {
                    SignalAnchorStatus();
                    anchorAlarm.ResetCondition();
                }
            }
        }

        [EMI::EventHandler(typeof(Torrimex.Navsuite.EventMediatorPublishableEvents.UserObjectEventArgs))]
        public void OnUserObjectEvent(System.Guid guid, Voyage.NavObjectEventType  e, params object [] details)
        {
            // Deleting the anchor object clears the anchor and any raised Anchor alarm, and
            // records AlarmOn as N in the cached alarm configuration row keyed Anchor.
            if (e == Torrimex.Navsuite.VoyageControl.NavObjectEventType.Deleted &&
                _Object != null && _Object.Guid == guid)
            {
                Set(System.Guid.Empty);

                AQ.AlarmManager.Instance.ClearAlarm("Anchor");
                
                // turn off saved alarm state
                System.Collections.IDictionary dataFormat = new Specialized::ListDictionary();
                dataFormat.Add("AlarmOn", "N");

                DataCache.Instance.AccessDataCache(
                    new UpdateRowAccessor(
                        typeof(Data.GlobalData.AlarmConfiguration).FullName,
                        "Alarm",
                        new object [] { "Anchor" },
                        dataFormat ) );
            }
        }

        private bool IsAnchorDragging()
        {
            // No anchor or no guard zone counts as holding.
            if ((_Object == null) || (_Object.WarningZoneCount == 0))
                return false;

            // Only the first warning zone is consulted.
            Zones.WarningZone wz = _Object.WarningZones[0] as Zones.WarningZone;

            // assume moving if outside the inner zone...
            return (! wz.Area.Contains(_Vessel.Position));
        }

        private Torrimex.Navsuite.AlarmManagement.IUserAlarmDelayControl GetAnchorAlarm()
        {
            if(_AnchorAlarm == null)
            {
                // Fetched once and reused until Set clears the field.
                _AnchorAlarm = Torrimex.Navsuite.AlarmManagement.AlarmManager.Instance.GetUserAlarm( "Anchor" );
            }
            return _AnchorAlarm;
        }

        private void SignalAnchorStatus()
        {
            Torrimex.Navsuite.VoyageControl.AnchorEventEnum anchorEvent;

            // Only dragging raises the alarm; the holding branch publishes Holding but does not
            // clear an alarm already raised.
            if (_Object != null && IsAnchorDragging())
            {
                AQ::AlarmManager.Instance.RaiseAlarm("Anchor");
                anchorEvent = Torrimex.Navsuite.VoyageControl.AnchorEventEnum.Dragging;
            }
            else
            {
                anchorEvent = Torrimex.Navsuite.VoyageControl.AnchorEventEnum.Holding;
            }

            // _Object.Guid is read here without a check; both handlers call this only after
            // matching _Object against the event's Guid.
            EM::EventMediatorFacade.Publish(new Torrimex.Navsuite.EventMediatorPublishableEvents.AnchorEventArgs(_Object.Guid, anchorEvent));
        }

        private Vessel                                      _Vessel;
        private VoyageControl.INavObject                    _Object;
        /// <summary>
        /// Null until first needed, and reset to null by Set.
        /// </summary>
        private AQ.IUserAlarmDelayControl                   _AnchorAlarm;
    }
}
