/*
 * Static hub that holds the vessel, the route and track libraries, a Guid-keyed table of
 * navigation objects and one set of calculated channels, all created in the static constructor.
 * Ground and water vectors passed to Handle are only stored on the vessel. Each new position moves
 * the vessel, runs the zone checks and, if a route is set, recomputes the waypoint and destination
 * channels. Channels whose heading or speed inputs are missing are set to null. After CleanUp the
 * vessel is null and every Handle call returns at once.
 */
using System;
using System.Collections;

using Torrimex.Navsuite.Common;
using Torrimex.Navsuite.Geo;
using Torrimex.Navsuite.VoyageControl;
using Torrimex.Navsuite.Core.Zones;
using Torrimex.Navsuite.DeviceHandlers;

namespace Torrimex.Navsuite.Core
{
    public static class NavSpace
    {
        public static readonly NavSpaceProxy Proxy;
        /// <summary>
        /// Keyed by each object's Guid; CheckZones walks every value on each position update.
        /// </summary>
        private static IDictionary _NavObjects;
        private static Vessel _Vessel;
        private static Curve _Curve;
		private static IRouteFactory _RouteFactory;
		private static ITrackFactory _TrackFactory;
		private static ITrackFilterFactory _TrackFilterFactory;
        
        private static NavObjectManager _UserObjectManager;

        private static RouteLib _RouteLib;
        private static TrackLib _TrackLib;

		/// <summary>
		/// Cap of 2400 hours: a waypoint or destination TTG at or above it is reported as
		/// unavailable.
		/// </summary>
		private static readonly Duration _MaxDuration = Duration.Hours(2400);

        /// <summary>
        /// The same instance is passed to the Vessel in the static constructor.
        /// </summary>
        private static CalculatedChannels _CalculatedChannels;

        private static bool _CleanedUp = false;

        static NavSpace()
        {
            Proxy = new NavSpaceProxy();
            _NavObjects = new Hashtable();
            _CalculatedChannels = new CalculatedChannels();
            _RouteLib = new RouteLib();
            _TrackLib = new TrackLib();
            _Vessel = new Vessel(_CalculatedChannels, Proxy);
        }

        /// <summary>
        /// Clean up resources before exiting the application.
        /// </summary>
        public static void CleanUp()
        {
            if (_CleanedUp)
            {
                return;
            }
            // Set before disposing, so later calls return at once even if a disposal below throws.
            _CleanedUp = true;

            if (_Vessel != null)
            {
                _Vessel.Dispose();
                // With the field null, every Handle overload returns immediately from now on.
                _Vessel = null;
            }

            if (_UserObjectManager != null)
            {
                _UserObjectManager.Dispose();
                _UserObjectManager = null;
            }
        }

        public static void Add(INavObject nobj)
        {
            // Indexer assignment, so a duplicate Guid replaces the earlier object instead of
            // throwing.
            _NavObjects[nobj.Guid] = nobj;
        }

        public static void Remove(Guid key)
        {
            _NavObjects.Remove(key);
        }

        public static INavObject Find(Guid guid)
        {
            // The Hashtable indexer gives null for an unknown Guid rather than throwing.
            return (INavObject)_NavObjects[guid];
        }

        public static Curve Curve
        {
            get { return _Curve; }
            set { _Curve = value; }
        }

        public static IRouteFactory RouteFactory
        {
            get { return _RouteFactory; }
            set { _RouteFactory = value; }
        }
        
        public static ITrackFactory TrackFactory
        {
            get { return _TrackFactory; }
            set { _TrackFactory = value; }
        }

		public static ITrackFilterFactory TrackFilterFactory
		{
			get { return _TrackFilterFactory; }
			set { _TrackFilterFactory = value; }
		}

        public static Vessel Vessel
        {
            get { return _Vessel; }
        }

        public static NavObjectManager UserObjectManager
        {
            get { return _UserObjectManager; }
            set { _UserObjectManager = value; }
        }

        public static RouteLib RouteLib
        {
            get { return _RouteLib; }
            set { _RouteLib = value; }
        }

        public static TrackLib TrackLib
        {
            get { return _TrackLib; }
            set { _TrackLib = value; }
        }

        public static INavObject[] Find(GlobeArea area, bool outside)
        {
            return NavSpaceHelper.Find(_NavObjects.Values, area, outside);
        }

        /// <summary>
        /// Reads the Nav.UTC channel as seconds since UTCTimeDatum; an unavailable channel, an
        /// unparsable value or a value of 500000000 seconds or less all give null.
        /// </summary>
        public static DateTime? UniversalTimeFromGPS()
        {
            Torrimex.Navsuite.ChannelManager.IChannel ch = Torrimex.Navsuite.ChannelManager.ChannelManager.Instance.GetUserChannelByID("Nav.UTC");

            if (ch.IsAvailable)
            {
                String strUTC = ch.CurrentValue as String;
                double dUtcInSeconds;
                if (!double.TryParse(strUTC, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out dUtcInSeconds))
                {
                    return null;
                }
                else
                {                    
                    // Convert.ToInt64 rounds rather than truncates: 1234567890.6 becomes
                    // 1234567891.
                    long utcInSeconds = System.Convert.ToInt64(dUtcInSeconds);
                    if (utcInSeconds > 500000000) // Valid utc value
                    {
                        DateTime utcTimeDatum = Common.UnitConversion.Constants.Conversion.UTCTimeDatum;
                        
                        // Seconds become ticks at TimeSpan.TicksPerSecond and are added to the
                        // datum's ticks; the result is marked Utc.
                        DateTime tGPS = new DateTime(utcTimeDatum.Ticks + utcInSeconds * TimeSpan.TicksPerSecond, DateTimeKind.Utc);
                        return tGPS;
                    }                    
                }

               
            }
            return null;
        }

        /// <summary>
        /// Nulls all thirteen channels, including OrigToWptBearing, which nothing else in this
        /// class writes.
        /// </summary>
        public static void ClearCalculatedChannels()
        {
            _CalculatedChannels.WptDTG(null);
            _CalculatedChannels.VesselToWptBearing(null);
            _CalculatedChannels.OrigToWptBearing(null);
            _CalculatedChannels.WptVMG(null);
            _CalculatedChannels.WptTTG(null);
            _CalculatedChannels.WptETA(null);
            _CalculatedChannels.XTE(null);
            _CalculatedChannels.Turn(null);
            _CalculatedChannels.DTS(null);

            _CalculatedChannels.DestDTG(null);
            _CalculatedChannels.DestTTG(null);
            _CalculatedChannels.DestETA(null);

            _CalculatedChannels.WindVMG(null);
        }

        /// <summary>
        /// The position is stored before CheckZones so zone tests see the new fix; zone checks run
        /// even without a route, and only the channel calculations need one.
        /// </summary>
        public static void Handle(GlobePoint pos)
        {
            if (_Vessel == null)
            {
                return;
            }
            
            _Vessel.Position = pos;

            CheckZones();

            // Return safely if the current route is not set.
            if (Vessel.Voyage.Route == null)
            {
                return;
            }
			Voyage vyg = Vessel.Voyage;
			Torrimex.Navsuite.ChannelManager.IChannel headingChannel = Torrimex.Navsuite.ChannelManager.ChannelManager.Instance.GetUserChannelByID("Vessel.Heading.Ground+True");
            bool bHeadingAvailable = headingChannel != null && headingChannel.IsAvailable;
			Torrimex.Navsuite.ChannelManager.IChannel speedChannel = Torrimex.Navsuite.ChannelManager.ChannelManager.Instance.GetUserChannelByID("Vessel.Speed.Ground");
            bool bSpeedAvailable = speedChannel != null && speedChannel.IsAvailable;

			GlobePoint target = vyg.Calc.W2.Position;

            // Always set the value of the Xte.
            Distance xte = vyg.Calc.CrossTrackDistance(pos);
            _CalculatedChannels.XTE(xte);

			IGlobeCalc gc = GlobeCalc.Instance(_Curve);
			Distance wptDist = gc.Length(pos, target);
			_CalculatedChannels.WptDTG(wptDist);

			Angle wptBearing = gc.Course(pos, target);
			wptBearing.To360();
			_CalculatedChannels.VesselToWptBearing(wptBearing);

            // Heading alone yields DTS while the speed-dependent group is nulled below; heading
            // and speed compute both groups; no heading nulls DTS and everything else.
            if (bHeadingAvailable)
            {
                CalcCourseDependentChannels(pos);
                if (bSpeedAvailable)
                {
                    CalcSpeedAndCourseDependentChannels(wptBearing, wptDist);
                }
            }
            else
            {
                // "DTS"
                _CalculatedChannels.DTS(null);
            }

            // Runs when either input is missing; DestDTG is nulled here too, although it needs no
            // speed.
            if (!bSpeedAvailable || !bHeadingAvailable)
            {
                // "WPT VMG"
                _CalculatedChannels.WptVMG(null);
                // "WPT TTG"
                _CalculatedChannels.WptTTG(null);
                // "WPT ETA"
                _CalculatedChannels.WptETA(null);
                // "Turn"
                _CalculatedChannels.Turn(null);

                _CalculatedChannels.DestTTG(null);
                _CalculatedChannels.DestETA(null);
                _CalculatedChannels.DestDTG(null);

                _CalculatedChannels.WindVMG(null);
            }
        }

        private static void CalcCourseDependentChannels(GlobePoint pos)
        {
			IGlobeCalc gc = GlobeCalc.Instance(_Curve);
			Angle dts;
            // A false return means no direction exists, and DTS is nulled instead of taking the
            // out value.
            if (Vessel.Voyage.DirectionToSteer(gc, pos, Vessel.GroundVector.Course, out dts))
            {
                // "DTS"
                _CalculatedChannels.DTS(dts);
            }
            else
            {
                // "DTS"
                _CalculatedChannels.DTS(null);
            }
        }

        /// <summary>
        /// btw and dtgw are the bearing and distance to W2 computed in Handle.
        /// </summary>
        private static void CalcSpeedAndCourseDependentChannels(Angle btw, Distance dtgw)
        {
			IGlobeCalc gc = GlobeCalc.Instance(_Curve);

			TimeSpan timeSpan = TimeSpan.Zero;
            if (DateTime.Today.IsDaylightSavingTime())
            {
                timeSpan = TimeZoneInformation.CurrentTimeZone.DaylightBias;
            }
            else
            {
                timeSpan = TimeZoneInformation.CurrentTimeZone.StandardBias;
            }
			DateTime now = Common.DateTimeProvider.NSDateTime.Instance.Now;

			Voyage vyg = Vessel.Voyage;


			#region Prepare user channel values
			/// Next, prepare user channel values
            // "Vel. Made Good (WPT)":"WPT VMG"
            Speed ground;
            Speed vmg;
            Duration ttgw;
            bool hasTTGW;
            {
                Vector groundVector = Vessel.GroundVector;
                ground = groundVector.Speed;
                vmg = gc.VelocityMadeGood(Vessel.GroundVector, btw);

                _CalculatedChannels.WptVMG(vmg);

                // "Time To Go (WPT)":"WPT TTG"
                ttgw = _MaxDuration;
                hasTTGW = false;
                if (!Vessel.Voyage.NavigatingBeyond())
                {
                    // The 1e-07 knot threshold blocks division by zero and also rejects negative
                    // VMG when the vessel moves away from the waypoint; e.g. 10 NM at 5 kn gives 2
                    // hours, well under the 2400-hour cap, so hasTTGW becomes true.
                    if (vmg.InKnots >= 1e-07)
                    {
                        ttgw = dtgw / vmg;
                        hasTTGW = ttgw.InSeconds < _MaxDuration.InSeconds;
                    }
                }
                if (hasTTGW)
                {
                    _CalculatedChannels.WptTTG(ttgw);
                    _CalculatedChannels.WptETA(now.Add(ttgw.TimeSpan));
                }
                else
                {
                    _CalculatedChannels.WptTTG(null);
                    _CalculatedChannels.WptETA(null);
                }

                // Turn needs a reliable heading, taken from the water vector when it came from a
                // sensor and from the ground course otherwise.
                if (Vessel.HasReliableHeading())
                {
                    Angle heading = Vessel.HeadingFromSensor ? Vessel.WaterVector.Course : Vessel.GroundVector.Course;

                    Angle turn = btw - heading;
                    // The raw difference can be as large as ±360 (e.g. bearing 10° minus heading
                    // 350° gives −340°), which is why it is normalized before publishing.
                    turn.To180();
                    _CalculatedChannels.Turn(turn);
                }
                else
                {
                    _CalculatedChannels.Turn(null);
                }
            }
            #endregion


            #region Prepare destination values
            ///
            /// Next, prepare destination values
			Distance dtgd = vyg.DistanceCurrentToDestWpt();
            // Destination distance adds the voyage's remaining distance beyond the current
            // waypoint: 4 NM to go plus 20 NM gives 24 NM.
            Distance dtg = dtgw + dtgd;
            _CalculatedChannels.DestDTG(dtg);

            // "Total TTG":"DEST TTG"
			Duration ttg = _MaxDuration;
            bool hasTTG = false;
            // Needs a waypoint TTG, so NavigatingBeyond or a non-positive VMG also suppress the
            // destination estimate.
            if (hasTTGW && ground.InKnots >= 1e-07)
            {
                // The remaining legs are timed at ground speed rather than VMG: with a 2-hour
                // waypoint TTG and 30 NM beyond at 6 kn, ttg is 2 + 5 = 7 hours.
                ttg = ttgw + dtgd / ground;
                hasTTG = ttg.InSeconds < _MaxDuration.InSeconds;
            }
            if (hasTTG)
            {
                _CalculatedChannels.DestTTG(ttg);
                DateTime eta = now.Add(ttg.TimeSpan);
                _CalculatedChannels.DestETA(eta);
            }
            else
            {
                _CalculatedChannels.DestTTG(null);
                _CalculatedChannels.DestETA(null);
            }
			#endregion

			Angle trueWindDirection = NavDevices.WindSensor.TrueWindDirection;
			// Wind VMG applies the same VelocityMadeGood calculation to the true wind direction;
			// it is only computed when heading and speed are both available.
			_CalculatedChannels.WindVMG(gc.VelocityMadeGood(Vessel.GroundVector, trueWindDirection));


        }

		/// <summary>
		/// Only stores the vector; channels are recomputed on the next position.
		/// </summary>
		public static void Handle(Vector ground)
        {
            if (_Vessel == null)
            {
                return;
            }
			_Vessel.GroundVector = ground;
        }

		public static void Handle(Vector water, bool headingFromSensor)
        {
            if (_Vessel == null)
            {
                return;
            }
            _Vessel.WaterVector = water;
            _Vessel.HeadingFromSensor = headingFromSensor;
        }

        /// <summary>
        /// For every registered object, first tests each of the vessel's guard zone slots against
        /// the object, then each of the object's warning zones against the vessel, publishing an
        /// event for every non-empty result.
        /// </summary>
        private static void CheckZones()
        {
            foreach (NavObject obj in _NavObjects.Values)
            {
                for (int i = 0; i < Vessel.MaxGuardZoneCount; i++)
                {
                    GuardZone zone = _Vessel.GetGuardZone(i);
					// Empty guard zone slots are skipped; the published index i identifies the
					// slot.
					if (zone == null)
					{
						continue;
					}
                    
                    ZoneFlags t = zone.Test(obj);
                    if (t != ZoneFlags.None)
                    {
                        Torrimex.Navsuite.EventMediator.EventMediatorFacade.Publish(
                            new Torrimex.Navsuite.EventMediatorPublishableEvents.VesselZoneEventArgs(obj.Guid, obj.GetType().AssemblyQualifiedName, i, t));
                    }
                }

                string alarmText = string.Empty;
                for (int i = 0; i < obj.WarningZoneCount; i++)
                {
					ZoneFlags t = obj.WarningZones[i].Test(_Vessel);

					if (t != ZoneFlags.None)
					{
						// In or Out flags mean a border crossing; any other non-empty result is
						// published as a status-quo event.
						if ((t & (ZoneFlags.In | ZoneFlags.Out)) != 0)
						{
							Torrimex.Navsuite.EventMediator.EventMediatorFacade.Publish(
								new Torrimex.Navsuite.EventMediatorPublishableEvents.WarningZoneBorderCrossedEventArgs(obj.Guid, t));
						}
						else
						{
							Torrimex.Navsuite.EventMediator.EventMediatorFacade.Publish(
								new Torrimex.Navsuite.EventMediatorPublishableEvents.WarningZoneStatusQuoEventArgs(obj.Guid, t));
						}

						// Only an exact In result, with no other flags set, makes a hidden object
						// visible and may raise the alarm.
						if (t == ZoneFlags.In)
						{
							if (!obj.Display)
							{
								// The event is published before Display is set, and the check
								// above means it fires only the first time the object is found
								// hidden.
								Torrimex.Navsuite.EventMediator.EventMediatorFacade.Publish(new Torrimex.Navsuite.EventMediatorPublishableEvents.UserObjectEventArgs(obj.Guid, NavObjectEventType.DisplayWaypoint));
								obj.Display = true;
							}

							// Objects whose features include "[anchor]" never set the alarm text,
							// so entering them makes them visible but raises no avoidance alarm.
							if (!obj.Features.Contains("[anchor]"))
							{
								alarmText = obj.Name;
							}
						}
					}
                }

                // "QNM:Vessel.InWayPointAvoidanceArea"
                if (alarmText != string.Empty)
                {
                    // Cleared and raised again inside the object loop, so each object whose zone
                    // was entered re-raises it with its own name.
                    Torrimex.Navsuite.AlarmManagement.AlarmManager.Instance.ClearAlarm("Vessel.InWayPointAvoidanceArea");
                    Torrimex.Navsuite.AlarmManagement.AlarmManager.Instance.RaiseAlarm("Vessel.InWayPointAvoidanceArea", new string[] { alarmText });
                }
            }
        }
    }
}
