// GPS.cs
// GPS interface

#region Using directives

using System;
using System.Timers;
using Torrimex.Navsuite.ChannelManager.Channel;
using Torrimex.Navsuite.CommandQueue;
using Torrimex.Navsuite.Core.Commands;
using Torrimex.Navsuite.Core.DeviceInterfaces;
using Torrimex.Navsuite.Geo;
using Torrimex.Navsuite.EventMediator;
using Torrimex.Navsuite.EventMediatorInterface;
using Torrimex.Navsuite.EventMediatorPublishableEvents;
using Torrimex.Navsuite.AlarmManagement;
using Torrimex.Navsuite.Nmea2000;
using Torrimex.Navsuite.SetupProperties;
using Torrimex.Navsuite.VoyageControl;
using Torrimex.Navsuite.ChannelManager;
using Torrimex.Navsuite.ModelServer;
using Torrimex.Navsuite.Common;
#endregion

namespace Torrimex.Navsuite.DeviceHandlers
{
    /// <summary>
	/// GPS interface class
	/// </summary>
	public class GPS : IDeviceHandler, IPositionProvider, IGroundVectorProvider
    {
        #region Constants
        /// <summary>
        /// One arc second in radians (π/648000), so _PositionLeap is also in radians.
        /// </summary>
        private const double ArcSecond = 4.84813681109536E-06;
        #endregion

        #region Private members

        private string _Name;
        private Guid _Guid;
        private bool _Enabled = true;

        private IChannel _VesselTDs;
        private IChannel _VesselPosition;
        private IChannel _VesselLatitude;
        private IChannel _VesselLongitude;
        private IChannel _VesselCourseOverGround;
        private IChannel _VesselSpeedOverGround;
        private IChannel _VesselSpeedWater;
        private IChannel _GPSQualChannel;
        private IChannel _HeadingCalc;
        private IChannel _Heading;
        private IChannel _HeadingMag;
        private IChannel _MagneticVar;
        private IChannel _LocalTime;
        private IChannel _UTCTime;

        private PosAccept _PosAcceptLevel = AppSettingsHelper.PositionAcceptanceLevel;
        private FixQualitySource _FixQualitySource = AppSettingsHelper.FixQualitySource;

        private readonly double _PositionLeap = AppSettingsHelper.PositionLeap * ArcSecond;
        private readonly int _AcceptPositionLeap = AppSettingsHelper.AcceptPositionLeap;

        private Timer _GPSTimer;
        private readonly object _GPSUpdateLocker = new object();
        private readonly object _VesselPositionUpdateLocker = new object();
        private readonly object _GPSQualityUpdateLocker = new object();

        // Position / Vector properties
        private Angle _Course = new Angle( 0.0 );
        private Speed _Speed = new Speed();
        private Angle _WaterCourse = new Angle( 0.0 );
        private Speed _WaterSpeed = new Speed();

        private Angle _MagneticVariation = new Angle( 0.0 );

        private GlobePoint _Position = GlobePoint.Zero;
        private Vector _GroundVector = Vector.Null;
        private Vector _WaterVector = Vector.Null;

        private GPSQuality _GPSQuality = GPSQuality.Invalid;
        private PositionStatus _PositionStatus = PositionStatus.Unavailable;

        // Model thread updates
        private bool _AsyncPosition = false;
        private bool _AsyncGroundVector = false;
        private bool _AsyncWaterVector = false;

        bool _QualityHeadingAvailable;
        bool _COGHeadingAvailable;

        // The below counter is used for unreliable position
        int _UnreliablePositionCounter;
        #endregion

        #region Constructor

        public GPS( string name, Guid guid )
        {
            _Name = name;
            _Guid = guid;
            Initialise();

            int asyncModel = AppSettingsHelper.AsyncModelUpdate;
            // The setting holds bit flags: 1 for position, 2 for ground vector, 4 for water
            // vector. For example, 5 sends the position and water vector asynchronously and waits
            // on the ground vector.
            _AsyncPosition = ( asyncModel & 1 ) != 0;
            _AsyncGroundVector = ( asyncModel & 2 ) != 0;
            _AsyncWaterVector = ( asyncModel & 4 ) != 0;
        }
        #endregion

        #region IDeviceHandler Members

        // Name
        public string Name
        {
            get { return _Name; }
        }

        // Guid
        public Guid Guid
        {
            get { return _Guid; }
        }
        #endregion

        private bool COGHeadingAvailable
        {
            get { return _COGHeadingAvailable; }
            set { _COGHeadingAvailable = value; }
        }

        #region IPositionProvider Members
        /// <summary>
        /// Position in current datum.
        /// </summary>
        public GlobePoint Position
        {
            get
            {
                GlobePoint pos;
                lock ( _VesselPositionUpdateLocker )
                {
                    pos = _Position;
                }
                return pos;
            }
            private set
            {
                _Position = value;
            }
        }
        #endregion

        #region IGroundVectorProvider Members

        /// <summary>
        /// Ground vector calculated from course and speed over ground.
        /// </summary>
        public Vector GroundVector
        {
            get { return _GroundVector; }
        }

        public Vector WaterVector
        {
            get { return _WaterVector; }
        }
        #endregion

        #region Public Accessors
        public GPSQuality Quality
        {
            get { return _GPSQuality; }
        }

        public bool HeadingAvailable
        {
            get
            {
                // The NCS applies "available" logic to GPS COG
                // but does not apply the same logic to Heading (if this is done both Heading and 
                // the vector from GPS become "unavailable" a few seconds after startup.
                // so this bit was put here so that the GPS shows a heading if it's available from either
                // the heading sensor or the GPS (and still shows unavailable if neither are available). 
                bool availableFromEitherSensorTypeOrSource = ( _QualityHeadingAvailable || COGHeadingAvailable );
                return availableFromEitherSensorTypeOrSource;
            }
        }

        #region IGPS Members

        public Angle MagneticVariation
        {
            get { return _MagneticVariation; }
        }

        #endregion

        #endregion

        #region Private methods

        private void Initialise()
        {
            EventMediatorFacade.Subscribe( this );

            ChannelManager.ChannelManager cm = ChannelManager.ChannelManager.Instance;

            _VesselPosition = cm.GetUserChannelByID( "Vessel.Pos" );
            _VesselTDs = cm.GetUserChannelByID( "Position.TDs" );

            // Monitor for position availability
            _GPSTimer = new Timer( 1000.0 );
            _GPSTimer.Enabled = true;
            _GPSTimer.Start();
            _GPSTimer.Elapsed += new ElapsedEventHandler( _GPSTimer_Elapsed );

            // Check for position availability
            _VesselPosition.IsAvailableChanged += new EventHandler( _VesselPosition_IsAvailableChanged );

            _VesselLatitude = cm.GetUserChannelByID( "Vessel.Pos.Lat" );
            _VesselLongitude = cm.GetUserChannelByID( "Vessel.Pos.Long" );
            _VesselCourseOverGround = cm.GetUserChannelByID( "Vessel.Heading.Ground+True" );
            _VesselCourseOverGround.IsAvailableChanged += new EventHandler( _VesselCourseOverGround_IsAvailableChanged );
            _VesselSpeedOverGround = cm.GetUserChannelByID( "Vessel.Speed.Ground" );
            _VesselSpeedWater = cm.GetUserChannelByID( "Vessel.Speed.Water" );
            _GPSQualChannel = cm.GetUserChannelByID( "Nav.GPS.Quality" );
            _GPSQualChannel.CurrentValueChanged += new EventHandler( _GPSQual_CurrentValueChanged );
            _HeadingCalc = cm.GetUserChannelByID( "Vessel.Heading.Compass.Calc+True" );
            _HeadingCalc.IsAvailableChanged += new EventHandler( _Heading_IsAvailableChanged );
            _Heading = cm.GetUserChannelByID( "Vessel.Heading.Compass+True" );
            _Heading.IsAvailableChanged += new EventHandler( _Heading_IsAvailableChanged );
            _HeadingMag = cm.GetUserChannelByID( "Vessel.Heading.Compass+Mag" );
            _HeadingMag.IsAvailableChanged += new EventHandler( _Heading_IsAvailableChanged );
            _MagneticVar = cm.GetUserChannelByID( "Mag.Variation+Automatic" );
            _MagneticVar.CurrentValueChanged += new EventHandler( _MagneticVar_CurrentValueChanged );

            // this means there is a Heading availability setting in the system somewhere...
            _QualityHeadingAvailable = GetHeadingAvailabilityFromSensor();
            // Availability is seeded here so the first change event compares against the real
            // state.
            COGHeadingAvailable = GetHeadingAvailabilityFromGps();

            // Time channels
            _LocalTime = cm.GetUserChannelByID( "Nav.LocalTime" );
            _UTCTime = cm.GetUserChannelByID( "Nav.UTC" );
        }

        void _GPSTimer_Elapsed( object sender, ElapsedEventArgs e )
        {
            if ( !_Enabled )
            {
                return;
            }

            // Stop the timer as async exection of the commands may mean we get another timer event before
            // commands are executed -> causes scenario where unnessecary commands are being queued.
            if ( _GPSTimer != null )
            {
                _GPSTimer.Stop();
            }

            // Try to do everything we can to make sure that the timer is restarted.
            try
            {
                DoTimeUpdate();
                bool validPosition = DoPositionUpdate();
                // DoPositionUpdate returns true only for a Valid status, so an unreliable or
                // invalid position never updates the ground vector.
                if ( validPosition )
                {
                    DoGroundVectorUpdate();
                }
                else
                {
                    // Clear out any prior calculated or constant channel before continuing.
                    Execute( new NoDataCmd(), _AsyncPosition );
                }
                // The variation and water vector updates run whether or not the position is valid.
                DoMagneticVariationUpdate();
                DoWaterVectorUpdate();
            }
            finally
            {
                // restart the timer.
                if ( _GPSTimer != null )
                {
                    _GPSTimer.Start();
                }

            }
        }

        #region Model update & NMEA APIs

        /// <summary>
        /// Success means the model server reported no exception.
        /// </summary>
        private bool Execute( ICommand cmd, bool async )
        {
            Exception exception;
            if ( async )
            {
                ModelServerSingleton.Instance.TryBeginExecuteCommand( cmd, out exception );
            }
            else
            {
                ModelServerSingleton.Instance.TryExecuteCommand( cmd, out exception );
            }
            return ( exception == null );
        }
        #endregion

        private void UpdateTDs( GlobePoint pos )
        {
            if ( _VesselTDs == null )
            {
                return;
            }

            // A zero position clears the TDs channel instead of computing TDs for it.
            if ( pos.IsZero )
            {
                ChannelManager.ChannelManager.Instance.HandleCalculatedChannelUpdate( _VesselTDs.ChannelID, null );
                return;
            }

            string tds = GlobalProperties.Instance.NavigationTDs;
            TDPair posTDs = new TDPair(
                GlobalProperties.Instance.NavigationGRIIndex,
                pos,
                tds );

            ChannelManager.ChannelManager.Instance.HandleCalculatedChannelUpdate( _VesselTDs.ChannelID, posTDs );

        }

        private bool DoPositionUpdate()
        {
            // This is zero when latitude or longitude is unavailable, and the previous position
            // while a jump is still unconfirmed.
            GlobePoint pos = GetVesselPosition();

            // Dotn forget to update Model server with the TDs.
            UpdateTDs( pos );

            // Early exit for zero position or position that hasnt changed.
            if ( pos.IsZero )
            {
                // Unavailability is published, and the alarm raised, only on the transition, so a
                // lasting loss of position acts once.
                if ( _PositionStatus != PositionStatus.Unavailable )
                {
                    // Update SYTACK.

                    EventMediatorFacade.PublishHighPriority(
                        new PositionChangedEventArgs( _Position, _PositionStatus = PositionStatus.Unavailable, 0 ) );

                    AlarmManager.Instance.RaiseAlarm( "GPS", new string[] { } );
                }
                return false;
            }

            // OK, the position exists so update with it.
            lock ( _VesselPositionUpdateLocker )
            {
                // This is written under the lock that the Position getter reads under.
                _Position = pos;
            }

            // The source may be none of GPS_Q, or if it is we need to determine validity of the fix.
            // We need to do this regardless of the fixquality source since if it's combo it doesnt mean
            // the GPS_Q is guaranteed to exist (it depends on the order of device list).
            int numSats = 0;
            bool setPos = false;
            // The alarm action is 'U' to leave the alarm, 'R' to raise it and 'C' to clear it. It
            // is raised only when leaving Unreliable or Valid, and cleared only on entering Valid,
            // so each transition acts once.
            char alarmAction = 'U';
            if ( _FixQualitySource == FixQualitySource.GPSQ && !GPSQualityChannelAvailable() )
            {
                if ( _PositionStatus == PositionStatus.Unreliable || _PositionStatus == PositionStatus.Valid )
                {
                    alarmAction = 'R';
                }
                _GPSQuality = GPSQuality.Invalid;
                // api wants us to clear out any previous value so resetting the status.
                _PositionStatus = PositionStatus.None;

                // This comparison relies on the declared order of the PosAccept values.
                if ( _PosAcceptLevel <= PosAccept.Level1 )
                {
                    setPos = true;
                }
            }
            // GPSInvalid or (GPSValid but PACCEPT=1)
            else if ( _GPSQuality == GPSQuality.NoFix || _GPSQuality == GPSQuality.Valid )
            {
                if ( _PositionStatus == PositionStatus.Unreliable || _PositionStatus == PositionStatus.Valid )
                {
                    alarmAction = 'R';
                }
                _PositionStatus = PositionStatus.InvalidFix;
                if ( _PosAcceptLevel <= PosAccept.Level1 )
                {
                    setPos = true;
                }
            }
            // (GPSValid or GPSPrecise) AND Reliable
            //  Unrealiable is not correct.
            else if ( _UnreliablePositionCounter > 0 )
            {
                _PositionStatus = PositionStatus.Unreliable;
                // In this branch numSats carries the count of unconfirmed jumps.
                numSats = _UnreliablePositionCounter;
                // Only want to send the event if PACCEPT = T
                if ( _PosAcceptLevel == PosAccept.Term )
                {
                    setPos = true;
                }
            }
            else
            {
                if ( _PositionStatus != PositionStatus.Valid )
                {
                    alarmAction = 'C';
                }
                _PositionStatus = PositionStatus.Valid;
                // For a Valid status this is 2 for ValidPrecise, 1 for ValidPreciseHAcc and 0
                // otherwise.
                numSats = ( _GPSQuality == GPSQuality.ValidPrecise ? 2 : ( _GPSQuality == GPSQuality.ValidPreciseHAcc ? 1 : 0 ) );
                setPos = true;
            }

            // Overwrite any of the above if FIXSOURCE = COMBO and setPos is true.
            if ( _FixQualitySource == FixQualitySource.Term || ( _FixQualitySource == FixQualitySource.GPSTimeout && setPos ) )
            {
                _PositionStatus = PositionStatus.Valid;
            }

            // If the send fails, this returns before the event and the alarm, yet the status set
            // above is kept for the next tick.
            if ( setPos && !Execute( new PositionCmd( _Position ), _AsyncPosition ) )
            {
                return false;
            }

            // Do this regardless of setPos since we always want to check value of positonStatus
            // - while it could be OK to not send, it's going to be waaay too hard to check for all the edge-cases.
            EventMediatorFacade.PublishHighPriority( new PositionChangedEventArgs( _Position, _PositionStatus, numSats ) );

            if ( alarmAction == 'R' )
            {
                AlarmManager.Instance.RaiseAlarm( "GPS", new string[] { } );
            }
            else if ( alarmAction == 'C' )
            {
                AlarmManager.Instance.ClearAlarm( "GPS" );
            }

            // Only Valid counts, and the timer handler uses this to decide whether the ground
            // vector moves.
            return ( _PositionStatus == PositionStatus.Valid );
        }

        private void DoGroundVectorUpdate()
        {
            if ( _VesselCourseOverGround == null || _VesselSpeedOverGround == null
                || !_VesselCourseOverGround.IsAvailable || !_VesselSpeedOverGround.IsAvailable )
            {
                return;
            }

            double dCourseOverGround = Convert.ToDouble( _VesselCourseOverGround.CurrentValue );
            // The course channel is in degrees and the speed channel in metres per second.
            _Course = Angle.Deg( dCourseOverGround );
            double dSpeedOverGround = Convert.ToDouble( _VesselSpeedOverGround.CurrentValue );
            _Speed = Speed.MetersPerSecond( dSpeedOverGround );
            _GroundVector = new Vector( _Course, _Speed );

            if ( Execute( new GroundVectorCmd( _GroundVector ), _AsyncGroundVector ) )
            {
                // Publish vector.
                EventMediatorFacade.PublishHighPriority( new GroundVectorChangedEventArgs( _GroundVector ) );
            }
        }

        private void DoTimeUpdate()
        {
            if ( _LocalTime != null )
            {
                bool isLocalTimeAvailable = _LocalTime.IsAvailable;
            }

            if ( _UTCTime != null )
            {
                bool isUTCTimeAvailable = _UTCTime.IsAvailable;
            }
        }

        private void DoMagneticVariationUpdate()
        {
            // Update auto mag var.
            if ( !_MagneticVar.IsAvailable )
            {
                double? autoMagVar = Nmea2000ChannelDataListener.Instance.CalculatedMagVar;
                if ( autoMagVar != null )
                {
                    // GetValueOrDefault is reached only after the null check above, so it always
                    // returns the calculated value.
                    _MagneticVariation = Angle.Deg( autoMagVar.GetValueOrDefault() );

                    EventMediatorFacade.Publish( new MagneticVariationEventArgs( _MagneticVariation ) );
                }
            }
        }

        private void DoWaterVectorUpdate()
        {
            if ( _VesselSpeedWater != null && _VesselSpeedWater.IsAvailable )
            {
                double dSpeedWater = Convert.ToDouble( _VesselSpeedWater.CurrentValue );
                _WaterSpeed = Speed.MetersPerSecond( dSpeedWater );
            }
            else
            {
                // CR 15745 - send out speed if water speed cannot be derived.
                _WaterSpeed = _Speed;
            }

            if ( _Heading != null || _HeadingCalc != null || _HeadingMag != null || _VesselCourseOverGround != null )
            {
                bool isCOG = true;
                // The order of preference is true compass heading, then magnetic heading plus
                // variation, then course over ground. For example, 100 magnetic with 5 east gives
                // 105. With none of these, no water vector is sent this tick.
                if ( _Heading.IsAvailable )
                {
                    _WaterCourse = Angle.Deg( Convert.ToDouble( _Heading.CurrentValue ) );
                }
                else if ( _HeadingMag.IsAvailable && _MagneticVar.IsAvailable )
                {
                    _WaterCourse = Angle.Deg( Convert.ToDouble( _HeadingMag.CurrentValue ) )
                        + Angle.Deg( Convert.ToDouble( _MagneticVar.CurrentValue ) );
                }
                else if ( _VesselCourseOverGround.IsAvailable )
                {
                    _WaterCourse = _Course;
                    isCOG = false;
                }
                else
                {
                    // With no course source at all, the magnetic heading is still published on its
                    // own.
                    if ( _HeadingMag.IsAvailable )
                    {
                        // Publish event
                        Angle heading = Angle.Deg( Convert.ToDouble( _HeadingMag.CurrentValue ) );
                        EventMediatorFacade.PublishHighPriority( new MagneticHeadingChangedEventArgs( heading ) );
                    }

                    return;
                }

                _WaterVector = new Vector( _WaterCourse, _WaterSpeed );
                if ( Execute( new WaterVectorCmd( _WaterVector, isCOG ), _AsyncWaterVector ) )
                {
                    // Publish water vector
                    EventMediatorFacade.PublishHighPriority( new WaterVectorChangedEventArgs( _WaterVector, isCOG ) );
                }
            }
        }

        #region Navigation Channel Events

        private void _VesselPosition_IsAvailableChanged( object sender, System.EventArgs e )
        {
            if ( !_Enabled )
            {
                return;
            }

            if ( _VesselPosition != null )
            {
                EventMediatorFacade.Publish( new PositionAvailableEventArgs( _VesselPosition.IsAvailable ) );
            }
        }

        private void _MagneticVar_CurrentValueChanged( object sender, System.EventArgs e )
        {
            if ( _Enabled && _MagneticVar != null && ( _MagneticVar.CurrentValue is double ) )
            {
                double dMagVar = (double)_MagneticVar.CurrentValue;
                _MagneticVariation = Angle.Deg( dMagVar );
                EventMediatorFacade.Publish( new MagneticVariationEventArgs( _MagneticVariation ) );
            }
        }
        #endregion

        private bool IsReliablePosition( GlobePoint pos )
        {
            // IEEERemainder over 2π wraps the longitude difference, so points just either side of
            // ±180° differ by a small angle rather than nearly a full turn.
            if ( Math.Abs( _Position.Lat - pos.Lat ) < _PositionLeap && Math.Abs( Math.IEEERemainder( _Position.Lon - pos.Lon, 2 * Math.PI ) ) < _PositionLeap )
            {
                return true;
            }
            return false;
        }

        private GlobePoint GetVesselPosition()
        {
            // Check if vessel position is valid
            if ( ( _VesselLatitude != null ) && ( _VesselLongitude != null ) && ( _VesselLatitude.IsAvailable ) && ( _VesselLongitude.IsAvailable ) )
            {
                double lat = Convert.ToDouble( _VesselLatitude.CurrentValue );
                double lon = Convert.ToDouble( _VesselLongitude.CurrentValue );
                Angle latitude = new Angle( lat );
                Angle longitude = new Angle( lon );
                GlobePoint vesselPosition = new GlobePoint( latitude, longitude );
                if ( IsReliablePosition( vesselPosition ) )
                {
                    _UnreliablePositionCounter = 0;
                    return vesselPosition;
                }
                else
                {
                    // A position outside the leap limit is held back. The previous position is
                    // returned until _AcceptPositionLeap jumps in a row, and then the new one is
                    // taken. Any position within the limit resets the count. Starting from
                    // GlobePoint.Zero, the first real position is itself a jump, so it is only
                    // accepted after that many polls.
                    ++_UnreliablePositionCounter;
                    if ( _UnreliablePositionCounter >= _AcceptPositionLeap )
                    {
                        _UnreliablePositionCounter = 0;
                        // CR 21051: The below code doenst belong here - it's not related to GPS at all..
                        Nmea2000ChannelDataListener.Instance.CalculatedMagVar = null;
                        return vesselPosition;
                    }
                    return _Position;
                }
            }
            return GlobePoint.Zero;                       // Invalid position
        }

        private bool GetHeadingAvailability()
        {
            bool isAvailable =
                ( _Heading != null && _Heading.IsAvailable ) ||
                ( _HeadingCalc != null && _HeadingCalc.IsAvailable ) ||
                ( _VesselCourseOverGround != null && _VesselCourseOverGround.IsAvailable );

            return isAvailable;
        }


        private bool GetHeadingAvailabilityFromSensor()
        {
            bool isAvailable =
                ( _Heading != null && _Heading.IsAvailable ) ||
                ( _HeadingCalc != null && _HeadingCalc.IsAvailable );

            return isAvailable;
        }

        private bool GetHeadingAvailabilityFromGps()
        {
            bool isAvailable =
                ( _VesselCourseOverGround != null && _VesselCourseOverGround.IsAvailable );
            return isAvailable;
        }

        private void _VesselCourseOverGround_IsAvailableChanged( object sender, System.EventArgs e )
        {
            if ( !_Enabled )
            {
                return;
            }

            if ( _VesselCourseOverGround != null )
            {
                // Raise availablility of ground vector
                EventMediatorFacade.Publish( new COGAvailableEventArgs( _VesselCourseOverGround.IsAvailable ) );

                // The sensor flag is left unchanged, so HeadingAvailable stays true while either
                // source has a heading.
                bool newCOGAvailability = GetHeadingAvailabilityFromGps();
                COGHeadingAvailable = newCOGAvailability;
                // Raise availability of heading (this raises if ANY heading available).
                bool available = HeadingAvailable;
                EventMediatorFacade.Publish( new HeadingAvailableEventArgs( available ) );
            }

        }

        private void _Heading_IsAvailableChanged( object sender, System.EventArgs e )
        {
            if ( !_Enabled )
            {
                return;
            }

            // This shares the lock with the quality handler, so heading and quality changes
            // arriving on different threads are handled one at a time.
            lock ( _GPSQualityUpdateLocker )
            {
                // Check if heading is available - this shoudl be the first of the Three heading channels to come
                // in online, and the last of the three to go offline.
                if ( _Heading != null || _HeadingCalc != null )
                {
                    // This is read before the sensor flag is updated, so a change in the combined
                    // availability can be detected.
                    bool oldAvailability = HeadingAvailable;

                    // Have to check the sensor specifically for the sensor server availability, as the 
                    // GPS COG channel could be offline due to lock of UTC (making heading unavailable as 
                    // all 3 Heading channels are off = sensor heading offline).
                    bool newSensorHeadingAvailability = GetHeadingAvailabilityFromSensor();

                    if ( _QualityHeadingAvailable != newSensorHeadingAvailability )
                    {
                        // Raise availability of quality sensor heading only
                        _QualityHeadingAvailable = newSensorHeadingAvailability;
                        EventMediatorFacade.Publish( new QualityHeadingAvailableEventArgs( _QualityHeadingAvailable ) );
                    }

                    // New availablility will be true when any of the three heading channels are getting data.
                    bool newAvailability = HeadingAvailable;

                    if ( newAvailability != oldAvailability )
                    {
                        // Raise availability of heading (combined availability from GPS COG and Compass)
                        EventMediatorFacade.Publish( new HeadingAvailableEventArgs( newAvailability ) );
                    }
                }
            }
        }

        private void _GPSQual_CurrentValueChanged( object sender, System.EventArgs e )
        {
            if ( !_Enabled )
            {
                return;
            }

            // Assume that the GPS_Q channel will always be available. If not, then DoPositionUpdate()
            // will adjust according to the FIXSOURCE.
            GPSQuality newGpsQuality = GPSQuality.Invalid;  // enum is signed, so this is -1.
            lock ( _GPSQualityUpdateLocker )
            {
                if ( GPSQualityChannelAvailable() )
                {
                    // The cast holds because ChannelManager creates this id as a
                    // GPSQualityChannelFacade.
                    newGpsQuality = ( (GPSQualityChannelFacade)_GPSQualChannel ).GPSQuality;
                }

                // This runs before _GPSQuality is overwritten. The event fires only on a drop from
                // ValidPreciseHAccOnly or better to Valid or below. The comparison relies on the
                // declared order of GPSQuality.
                if ( HasTurnedInvalid( newGpsQuality ) )
                {
                    EventMediatorFacade.PublishHighPriority( new GPSQualityChangedEventArgs( newGpsQuality ) );
                }
                // An unavailable quality channel leaves this as Invalid.
                _GPSQuality = newGpsQuality;
            }
        }

        private bool HasTurnedInvalid( GPSQuality newQuality )
        {
            // The previous quality was Precise / PreciseHAcc or better
            if ( _GPSQuality >= GPSQuality.ValidPreciseHAccOnly )
            {
                // And new quality is not very good either.
                if ( newQuality <= GPSQuality.Valid )
                {
                    return true;
                }
            }

            return false;
        }

        private bool GPSQualityChannelAvailable()
        {
            return ( _GPSQualChannel != null && _GPSQualChannel.IsAvailable );
        }
        #endregion

        #region Event handlers
        [EventHandler( typeof( StopRaisingEventArgs ) )]
        private void StopRaisingEvents( bool stop )
        {
            // The timer keeps running while stopped, but every tick and handler returns early.
            _Enabled = !stop;
        }
        #endregion

        #region IDeviceHandler members

        public void ShutDown()
        {
            // The timer is released first, so no new tick starts while the channels below are
            // dropped.
            _GPSTimer.Elapsed -= new ElapsedEventHandler( _GPSTimer_Elapsed );
            _GPSTimer.Enabled = false;
            _GPSTimer.Stop();
            _GPSTimer.Dispose();
            EventMediatorFacade.Unsubscribe( this );

            if ( _VesselPosition != null )
            {
                _VesselPosition.IsAvailableChanged -= new System.EventHandler( _VesselPosition_IsAvailableChanged );
                _VesselPosition = null;
            }

            _VesselTDs = null;
            _VesselLatitude = null;
            _VesselLongitude = null;

            if ( _VesselCourseOverGround != null )
            {
                _VesselCourseOverGround.IsAvailableChanged -= new System.EventHandler( _VesselCourseOverGround_IsAvailableChanged );
                _VesselCourseOverGround = null;
            }

            if ( _VesselSpeedOverGround != null )
            {
                _VesselSpeedOverGround = null;
            }

            if ( _VesselSpeedWater != null )
            {
                _VesselSpeedWater = null;
            }

            if ( _HeadingCalc != null )
            {
                _HeadingCalc.IsAvailableChanged -= new System.EventHandler( _Heading_IsAvailableChanged );
                _HeadingCalc = null;
            }

            if ( _Heading != null )
            {
                _Heading.IsAvailableChanged -= new System.EventHandler( _Heading_IsAvailableChanged );
            }

            if ( _HeadingMag != null )
            {
                _HeadingMag.IsAvailableChanged -= new System.EventHandler( _Heading_IsAvailableChanged );
            }

            if ( _GPSQualChannel != null )
            {
                _GPSQualChannel.CurrentValueChanged -= new System.EventHandler( _GPSQual_CurrentValueChanged );
                _GPSQualChannel = null;
            }

            if ( _MagneticVar != null )
            {
                _MagneticVar.CurrentValueChanged -= new System.EventHandler( _MagneticVar_CurrentValueChanged );
                _MagneticVar = null;
            }
        }
        #endregion

        private static readonly DateTime SYSTEMTIME_SENSIBLEDATE = new DateTime( 2006, 6, 1, 0, 0, 0, DateTimeKind.Utc );
    }
}
