/*
 * Holds process-wide static state for the navigation device handlers: one default handler and one
 * array per device kind, plus the run mode. Setup must run before the array properties are read.
 * It creates default GPS, depth, heading, water temperature and wind handlers with Guid.Empty,
 * sets camera and radar to null, gives every array zero length, and then marks the class as
 * started. Shutdown clears that flag, then shuts down each default handler and finally the channel
 * manager. Each step has its own try block, so a failure is published and the remaining steps
 * still run.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Torrimex.Navsuite.EventMediator;
using Torrimex.Navsuite.EventMediatorPublishableEvents;
using Torrimex.Navsuite.ChannelManager;
using Torrimex.Toolkit.ExceptionManagement;

namespace Torrimex.Navsuite.DeviceHandlers
{
    public abstract class NavDevices
    {
        private static bool _Started = false;
        private static int _Mode = (int)NavDevicesModeEnum.LiveMode;
		private static ChannelManager.ChannelManager _ChannelManager = null;

		internal static Radar[] _Radars;
        internal static Radar _Radar;
		internal static GPS[] _GPSs;
		internal static GPS _GPS;
		internal static DepthSensor[] _DepthSensors;
		internal static DepthSensor _DepthSensor;
		internal static WaterTemperatureSensor[] _WaterTempSensors;
		internal static WaterTemperatureSensor _WaterTempSensor;
		internal static Camera[] _Cameras;
        internal static Camera _Camera;
        internal static HeadingSensor[] _HeadingSensors;
        internal static HeadingSensor _HeadingSensor;
        internal static WindSensor[] _WindSensors;
        internal static WindSensor _WindSensor;


        public static bool Started { get { return _Started; } }
        public static int Mode
        {
            get { return _Mode; }
            // Mode writes are ignored before Setup and after Shutdown. Interlocked.Exchange makes
            // each accepted write atomic across threads.
            set { if (_Started) Interlocked.Exchange(ref _Mode, value); }
        }

        public static Radar[] Radars
        {
            // Returns a shallow copy, so callers cannot replace entries in the shared array.
            // Before Setup the field is null, and Clone throws NullReferenceException.
            get { return (Radar[])_Radars.Clone(); }
        }

        public static Radar Radar
        {
            get { return _Radar; }
        }

        public static GPS[] GPSs
        {
            get { return (GPS[])_GPSs.Clone(); }
        }

        public static GPS GPS
        {
            get { return _GPS; }
        }

        public static DepthSensor[] DepthSensors
        {
            get { return (DepthSensor[])_DepthSensors.Clone(); }
        }

        public static DepthSensor DepthSensor
        {
            get { return _DepthSensor; }
        }

        public static WaterTemperatureSensor[] WaterTempSensors
        {
            get { return (WaterTemperatureSensor[])_WaterTempSensors.Clone(); }
        }

        public static WaterTemperatureSensor WaterTempSensor
        {
            get { return _WaterTempSensor; }
        }

        // Used to provide access to all the Camera Devices
        public static Camera[] Cameras
        {
            get { return (Camera[])_Cameras.Clone(); }
        }


        // Used to provide access to an initialised Camera Device
        public static Camera Camera
        {
            get { return _Camera; }
        }

        public static HeadingSensor[] HeadingSensors
        {
            get { return (HeadingSensor[])_HeadingSensors.Clone(); }
        }

        public static HeadingSensor HeadingSensor
        {
            get { return _HeadingSensor; }
        }
        
        
        public static WindSensor[] WindSensors
        {
            get { return (WindSensor[])_WindSensors.Clone(); }
        }

        public static WindSensor WindSensor
        {
            get { return _WindSensor; }
        }
        
  
        public static void Setup()
		{
			// Kept so that Shutdown can close the channel manager after the device handlers.
			_ChannelManager = ChannelManager.ChannelManager.Instance; 
            
            // Init defaults
			_GPS = new GPS("GPS", Guid.Empty);
			_GPSs = new GPS[0];

			_DepthSensor = new DepthSensor("DepthSensor", Guid.Empty);
			_DepthSensors = new DepthSensor[0];

			_HeadingSensor = new HeadingSensor("HeadingSensor", Guid.Empty);
			_HeadingSensors = new HeadingSensor[0];

			_WaterTempSensor = new WaterTemperatureSensor("WaterTempSensor", Guid.Empty);
			_WaterTempSensors = new WaterTemperatureSensor[0];
			
			// Constructing the WindSensor subscribes it to its channels immediately.
			_WindSensor = new WindSensor("WindSensor", Guid.Empty);
			_WindSensors = new WindSensor[0];
			
			_Camera = null;
			_Cameras = new Camera[0];

            // Camera and Radar stay null, so their properties return null until assigned
            // elsewhere.
            _Radar = null;
            _Radars = new Radar[0];

			Logging.TraceLogFilter.Default.WriteLine(TraceLevel.Verbose, "Completed NavDevices Startup");
			// Set only after every default handler exists; from here on, Mode writes are accepted.
			_Started = true;
		}

        public static void Shutdown()
        {
            // Cleared first, so Mode writes are refused while the devices shut down.
            _Started = false;
            
            
            try
            {
                if (_GPS != null)
                    _GPS.ShutDown();
            }
            catch (Exception exc)
            {
				ExceptionManager.Publish(exc);
            }

            try
            {
                if (_DepthSensor != null)
                    _DepthSensor.ShutDown();
            }
            catch (Exception exc)
            {
				ExceptionManager.Publish(exc);
            }

            try
            {
                if (_HeadingSensor != null)
                    _HeadingSensor.ShutDown();
            }
            catch (Exception exc)
            {
				ExceptionManager.Publish(exc);
            }

            try
            {
                if (_WaterTempSensor != null)
                    _WaterTempSensor.ShutDown();
            }
            catch (Exception exc)
            {
				ExceptionManager.Publish(exc);
            }
            
            try
            {
                if (_WindSensor != null)
                    _WindSensor.ShutDown();
            }
            catch (Exception exc)
            {
				ExceptionManager.Publish(exc);
            }

            try
            {
                // Runs after every default handler's ShutDown has been called.
                if (_ChannelManager != null)
                    _ChannelManager.Shutdown();
            }
            catch (Exception exc)
            {
				ExceptionManager.Publish(exc);
            }
        }
    }


}
