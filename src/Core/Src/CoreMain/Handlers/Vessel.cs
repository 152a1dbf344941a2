/*
 * Represents the own vessel as a NavObject that owns a Voyage, an Anchor and up to two guard
 * zones. It also holds the ground and water vectors, heading source, water temperature, depth and
 * cruising speed. The constructor takes the waypoint arrival distance from global settings,
 * restores the last saved position from a text file and subscribes the vessel to the event
 * mediator. Each position assignment resyncs the guard zones, saves the position at most once
 * every 4.9 seconds and feeds the voyage. Each ground vector assignment passes its speed to both
 * underway rule sets.
 */
using System;
using Torrimex.Navsuite.Geo;
using Torrimex.Navsuite.Core.Zones;
using Torrimex.Navsuite.ChannelManager;
using Torrimex.Navsuite.VoyageControl;
using Torrimex.Navsuite.Logging;
using Torrimex.Navsuite.EventMediatorPublishableEvents;
using Torrimex.Navsuite.Nmea2000;
using Torrimex.Navsuite.Common.UnitConversion;
using System.IO;
using System.Globalization;
using Torrimex.Navsuite.DataCommon;
using Torrimex.Navsuite.CommandQueue;
using Torrimex.Navsuite.DataCacheServer;

namespace Torrimex.Navsuite.Core
{
    public class Vessel : NavObject, IVessel, IDisposable
    {
        public const int MaxGuardZoneCount = 2;

        private GuardZone[] _GuardZones;
		private Temperature _WaterTemp = Temperature.Unknown;
		private Depth _Depth = Depth.Unknown;
        private Voyage _Voyage;
        private Vector _WaterVector;
        private bool _HeadingFromSensor;
        private Speed _CruisingSpeed = Speed.Knots(10d);
        private string _PositionPath;
        private long _TicksPositionLastSaved;
        private Anchor _Anchor;
        private bool _Disposed;

        public Vessel(ICalculatedChannels calcChannels, INavSpace navSpace)
            : base(Guid.NewGuid())
        {
            _GuardZones = new GuardZone[MaxGuardZoneCount];

            _Voyage = new Voyage(calcChannels, navSpace);
            Distance dist = SetupProperties.GlobalProperties.Instance.NavigationWaypointArrivalDistance;
            _Voyage.WptArrivalDist = dist;
            // The default arrival condition uses the same configured distance, and the end
            // condition is that same object.
            _Voyage.DefaultArrival = new VoyageControl.ArrivalConditions.ArrivalByRemainingATD(dist);
            _Voyage.EndArrival = _Voyage.DefaultArrival;  // This will be the initial EndArrival condition.

            LoadPosition();
            _Anchor = new Anchor(this);

            EventMediator.EventMediatorFacade.Subscribe(this);
        }

        private void LoadPosition()
        {
            // By default, the vessel will appear in NZ waters
            base.Position = GlobePoint.TorrimexNZ;
            base.GroundVector = Vector.Null;
            _PositionPath = Path.Combine(DataDirectoryHelper.CurrentSchemaCurrentPath(DataType.NavPages), "LastVesselPosition.txt");
            // A missing file, empty content, fewer than two comma-separated values, or any parse
            // or I/O error all leave the default position. The two values are parsed with the
            // invariant culture, so a dot is the decimal separator.
            if (File.Exists(_PositionPath))
            {
                try
                {
                    string savedPosition = File.ReadAllText(_PositionPath);
                    if (String.IsNullOrEmpty(savedPosition))
                        return;
                    string[] vals = savedPosition.Split(',');
                    if (vals.Length < 2)
                        return;
                    base.Position = new GlobePoint(Angle.Deg(Double.Parse(vals[0], CultureInfo.InvariantCulture)), Angle.Deg(Double.Parse(vals[1], CultureInfo.InvariantCulture)));

                    DateTime now = DateTime.Now;
                    // Runs only when a saved position was read. The year is fractional: for
                    // example, day 183 of year Y gives Y + 183/365.25, about Y + 0.501.
                    Nmea2000ChannelDataListener.Instance.CalculatedMagVar =
                        MagneticVarianceCalculation.Calculate(base.Position.LatDeg, base.Position.LonDeg,
                            now.Year + now.DayOfYear / 365.25);

                    NauticalFormatProvider.Instance.UpdateMagVarAvailability(true);
                }
                catch
                {
                    // ignore
                }
            }
        }

        private void SavePosition()
        {
            long now = DateTime.UtcNow.Ticks;
            // 49,000,000 ticks of 100 ns is 4.9 s. Example: after a save at time t, updates before
            // t + 4.9 s are skipped and the first one after it saves again.
            if (now > _TicksPositionLastSaved + 49000000L)
            {
                // The write goes through a SaveVesselPositionCmd run by the data cache server,
                // using the path set in LoadPosition.
                DataCacheServerSingleton.Instance.ExecuteCommand(new SaveVesselPositionCmd(_PositionPath, base.Position, base.GroundVector));
                _TicksPositionLastSaved = now;
            }
        }

		#region Bindings  
        #region IVessel Members

        public IAnchor Anchor
        {
            get { return _Anchor; }
        }

		public Speed CruisingSpeed
		{
			get { return _CruisingSpeed; }
			set { _CruisingSpeed = value; }
		}

        public override GlobePoint Position
        {
            get { return base.Position; }
            set
            {
                try
                {
                    base.Position = value;

                    // Guard zones resync before the save and the voyage update; empty slots are
                    // skipped.
                    foreach (GuardZone gz in _GuardZones)
                    {
                        if (gz != null)
                            gz.Sync();
                    }

                    // Save position periodically
                    SavePosition();

                    // Update other things that might depend on the position being updated
                    _Voyage.Update(base.Position, this.GroundVector);
                }
                catch (Exception exc)
                {
                    throw exc;
                }
            }
        }

        public override Vector GroundVector
        {
            set
            {
                base.GroundVector = value;

                // Both rule sets get the new speed; HasReliableHeading later reads the chart
                // rules' underway state.
                _Voyage.UnderwayRulesForVoyage.NewSpeed(value.Speed);
                _Voyage.UnderwayRulesForChart.NewSpeed(value.Speed);
            }
        }

        public Vector WaterVector
        {
            get { return _WaterVector; }
            set { _WaterVector = value; }
        }

        public bool HeadingFromSensor
        {
            get { return _HeadingFromSensor; }
            set { _HeadingFromSensor = value; }
        }

        public bool HasReliableHeading()
        {
            // Heading counts as reliable when the chart rules consider the vessel underway or the
            // heading comes from a sensor.
            return _Voyage.UnderwayRulesForChart.IsUnderway || _HeadingFromSensor;
        }

        public Temperature WaterTemperature
        {
            get { return _WaterTemp; }
            set { _WaterTemp = value; }
        }

        public Depth DepthBelowWater
        {
            get { return _Depth; }
            set { _Depth = value; }
        }

        /// <summary>
        /// Valid indexes are 0 and 1; other values throw IndexOutOfRangeException, and after
        /// Dispose the array is null.
        /// </summary>
        public void SetGuardZone(int i, GuardZone z)
        {
            _GuardZones[i] = z;
        }

        public GuardZone GetGuardZone(int i)
        {
            return _GuardZones[i];
        }

        public Voyage Voyage
        {
            get { return _Voyage; }
            set { _Voyage = value; }
        }

        public VoyageStatus GetStatus()
        {
            VoyageStatus stat = _Voyage.GetStatus();
            stat.Position = this.Position;
            stat.GroundVector = this.GroundVector;
            stat.WaterVector = this.WaterVector;
            stat.ReadsHeadingFromSensor = _HeadingFromSensor;
            stat.CruisingSpeed = this._CruisingSpeed;
            // Guid.Empty stands for no anchor object.
            stat.AnchorID = _Anchor.GetAnchorObject() == null ? Guid.Empty : _Anchor.GetAnchorObject().Guid;
            return stat;
        }

        public override bool Display
        {
            get { return true; }
            // Assigned values are ignored, so Display always reads true.
            set { }
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // Repeat calls return early, so Voyage.CleanUp runs once.
            if (_Disposed) return;
            _Disposed = true;

            _Voyage.CleanUp();
            _GuardZones = null;
        }

        #endregion

		#endregion 
    }
}
