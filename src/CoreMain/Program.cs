using System;
using System.Diagnostics;
using Torrimex.Navsuite.CommandQueue;
using Torrimex.Navsuite.Core.Commands;
using Torrimex.Navsuite.DeviceHandlers;
using Torrimex.Navsuite.EventMediator;
using Torrimex.Navsuite.EventMediatorPublishableEvents;
using Torrimex.Navsuite.Geo;
using Torrimex.Navsuite.ModelServer;
using Torrimex.Navsuite.Nmea2000;
using Torrimex.Navsuite.UDPChannelDataListener;

namespace Torrimex.Navsuite.Core
{
    /// <summary>
    /// Starts the navigation core, runs it until Enter or the end of input, then stops it.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            Trace.Listeners.Add(new ConsoleTraceListener());
            Trace.AutoFlush = true;

            Start();
            Console.WriteLine("Navsuite Core running; press Enter to stop.");
            Console.ReadLine();
            Stop();
        }

        /// <summary>
        /// Sets up the devices, the navigation space and the sensor link.
        /// </summary>
        public static void Start()
        {
            NavDevices.Setup();
            EventMediatorFacade.Subscribe(Nmea2000ChannelDataListener.Instance);

            NavSpace.Curve = Curve.Rhumb;
            NavSpace.RouteFactory = new RouteFactory();
            NavSpace.TrackFactory = new TrackFactory();
            NavSpace.TrackFilterFactory = new TrackFilterFactory();
            NavSpace.UserObjectManager = new NavObjectManager(typeof(WayPoint), null);

            NavSpace.RouteLib.Load(NavSpace.RouteFactory);
            NavSpace.TrackLib.Load(NavSpace.TrackFactory);

            // Sensor link: listen, then ask the sensor server for every value
            UDPChannelDataListenerFacade.Start();
            Exception exception;
            ModelServerSingleton.Instance.TryExecuteCommand(new RequestUDPChannelRefreshCmd(), out exception);
        }

        /// <summary>
        /// Publishes the shutdown, saves the routes and shuts the devices down.
        /// </summary>
        public static void Stop()
        {
            UDPChannelDataListenerFacade.Stop();
            EventMediatorFacade.Publish(new ShutdownStartedEventArgs());
            NavSpace.RouteLib.Flush();
            NavDevices.Shutdown();
            NavSpace.CleanUp();
        }
    }
}
