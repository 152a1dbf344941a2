/*
 * Exercises the channel manager in two ways: through model-server commands, and through direct
 * sensor and constant updates. Heading and wind events published through the event mediator are
 * recorded as rows in a list. All tests share one started core through the "Core" collection, so
 * channel values, bearing mode, variation source and heading priority carry over between tests.
 * Dispose sets these back to true mode, built-in sensor and true priority, and clears the heading,
 * variation and wind channels. Client reads channels as the model server serves them, which is
 * where magnetic conversion shows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Torrimex.Navsuite.ChannelManager;
using Torrimex.Navsuite.ChannelManager.Channel;
using Torrimex.Navsuite.CommandQueue;
using Torrimex.Navsuite.Common;
using Torrimex.Navsuite.Common.UnitConversion;
using Torrimex.Navsuite.Core.Commands;
using Torrimex.Navsuite.EventMediator;
using Torrimex.Navsuite.EventMediatorInterface;
using Torrimex.Navsuite.EventMediatorPublishableEvents;
using Torrimex.Navsuite.EventMediatorPublishableEvents.DevicePublishableEvents;
using Torrimex.Navsuite.Geo;
using Torrimex.Navsuite.ModelServer;
using Torrimex.Navsuite.SetupProperties;
using CM = Torrimex.Navsuite.ChannelManager.ChannelManager;

namespace Navsuite.Tests
{
    /// <summary>
    /// Channel commands (job 2), heading sensor (job 4), wind sensor (job 5), then channel rules.
    /// </summary>
    [Collection("Core")]
    public class ChannelTests : IDisposable
    {
        /// <summary>
        /// Channel ID of the magnetic variation. It is both a sensor channel and the target of the
        /// calculated-variation command.
        /// </summary>
        private const string MagVar = "Mag.Variation+Automatic";
        /// <summary>
        /// Each entry is a small row of event fields appended by the handlers below, and LastEvent
        /// reads the newest. Heading rows hold mode, rounded degrees and the variation flag; wind
        /// rows hold a tag and a rounded value.
        /// </summary>
        private readonly List<object[]> _Events = new List<object[]>();

        public ChannelTests(CoreFixture fixture)
        {
            // Subscribing the instance lets the mediator find the private attributed handlers.
            // Without it _Events stays empty and LastEvent would throw
            // ArgumentOutOfRangeException.
            EventMediatorFacade.Subscribe(this);
        }

        public void Dispose()
        {
            // Unsubscribing first means the resets below are not recorded into the list.
            EventMediatorFacade.Unsubscribe(this);
            Run(new UpdateBearingModeCmd(BearingMode.True));
            Run(new UpdateVariationSourceCmd(MagneticVariationSource.BuiltInSensor));
            GlobalProperties.Instance.HeadingPriority = BearingMode.True;
            foreach (string id in new[] { "Vessel.Heading.Compass+True", "Vessel.Heading.Compass+Mag", MagVar,
                "Wind.True.Direction+True", "Wind.True.Speed" })
            {
                // A null value clears a sensor channel. Job5 shows that clearing the wind speed
                // this way publishes no event.
                CM.Instance.HandleSensorChannelUpdate(id, null);
            }
        }

        #region Handlers and helpers
        [EventHandler(typeof(HeadingChangedEventArgs))]
        private void OnHeading(Angle heading, BearingMode mode, bool hasMagVar)
        {
            // Rounding to six decimals lets the exact object comparisons in the tests match values
            // that have passed through an angle conversion.
            _Events.Add(new object[] { mode, Math.Round(heading.InDeg, 6), hasMagVar });
        }

        [EventHandler(typeof(TrueWindDirectionChangedEventArgs))]
        private void OnWindDirection(Angle direction)
        {
            _Events.Add(new object[] { "dir", Math.Round(direction.InDeg, 6) });
        }

        [EventHandler(typeof(TrueWindSpeedChangedEventArgs))]
        private void OnWindSpeed(Speed speed)
        {
            _Events.Add(new object[] { "speed", Math.Round(speed.InMetersPerSecond, 6) });
        }

        private static object Run(ICommand cmd)
        {
            Exception ex;
            // A failing command is reported through ex rather than thrown, and InfrastructureTests
            // shows the result is then null; the assert turns that into a test failure.
            object result = ModelServerSingleton.Instance.TryExecuteCommand(cmd, out ex);
            Assert.Null(ex);
            return result;
        }

        private static object Value(string id)
        {
            // Reads the manager's own channel object, not the served client copy that Client
            // returns.
            return CM.Instance.GetUserChannelByID(id).CurrentValue;
        }

        private static ClientChannel Client(string id)
        {
            // The command returns channels grouped by the text before the first dot of their ID,
            // so "Test.Course+True" is looked up in group "Test". Single throws if the ID is
            // absent or appears twice.
            var groups = (Dictionary<string, List<ClientChannel>>)Run(new GetChannelsCollectionCmd());
            return groups[id.Split('.')[0]].Single(c => c.ChannelID == id);
        }

        private object[] LastEvent()
        {
            // Throws if no event has been recorded yet.
            return _Events[_Events.Count - 1];
        }
        #endregion

        [Fact]
        public void Job2_ChannelCommands()
        {
            Run(new UpdateCalculatedChannelCmd("Test.Calc", 1.5));
            Run(new UpdateConstantChannelCmd("Test.Course+True", 100.0));
            // With the source set to Calculated, the variation command writes the variation
            // channel, which then holds 20.
            Run(new UpdateVariationSourceCmd(MagneticVariationSource.Calculated));
            Run(new UpdateMagneticVariationChannelCmd(20));
            Assert.Equal(20.0, Value(MagVar));

            Guid observer = Guid.NewGuid();
            // Attaching returns the client view of the channel, carrying its availability and
            // current value.
            ClientChannel attached = (ClientChannel)Run(new AttachChannelObserverCmd("Test.Calc", observer));
            Assert.True(attached.IsAvailable);
            Assert.Equal(1.5, attached.CurrentValue);
            // Detaching returns true only while the observer is registered, so detaching the same
            // observer a second time gives false.
            Assert.True((bool)Run(new DetachChannelObserverCmd("Test.Calc", observer)));
            Assert.False((bool)Run(new DetachChannelObserverCmd("Test.Calc", observer)));

            // Magnetic mode: true bearings served as magnetic, and marked M once the sensor gives a variation
            Torrimex.Navsuite.Nmea2000.Nmea2000ChannelDataListener.Instance.CalculatedMagVar = null;
            // The listener's calculated variation is cleared and the source goes back to the
            // sensor, so no variation is known yet. That is why the bearing suffix is still T
            // right after switching to magnetic mode.
            Run(new UpdateVariationSourceCmd(MagneticVariationSource.BuiltInSensor));
            Run(new UpdateBearingModeCmd(BearingMode.Magnetic));
            Assert.Equal("80.0T", string.Format(NauticalFormatProvider.Instance, "{0:ns.Bearing}", 80.0));
            // Once the sensor supplies 20, served true bearings are reduced by it: 100 − 20 = 80,
            // and the formatter marks M. Test.Calc has no +True in its ID and keeps 1.5.
            CM.Instance.HandleSensorChannelUpdate(MagVar, 20.0);
            Assert.Equal(80.0, Client("Test.Course+True").CurrentValue);
            Assert.Equal(1.5, Client("Test.Calc").CurrentValue);
            Assert.Equal("80.0M", string.Format(NauticalFormatProvider.Instance, "{0:ns.Bearing}", 80.0));
            // Back in true mode, the served course is 100 again and the suffix is T.
            Run(new UpdateBearingModeCmd(BearingMode.True));
            Assert.Equal(100.0, Client("Test.Course+True").CurrentValue);
            Assert.Equal("100.0T", string.Format(NauticalFormatProvider.Instance, "{0:ns.Bearing}", 100.0));

            // A null calculated value makes the channel unavailable.
            Run(new UpdateCalculatedChannelCmd("Test.Calc", null));
            Assert.False(Client("Test.Calc").IsAvailable);
        }

        [Fact]
        public void Job4_HeadingSensor()
        {
            // Under true priority, a magnetic heading is still published as magnetic while there
            // is no true heading. When a true heading then arrives, it is published with the
            // variation flag set, because the variation sensor now holds 20.
            GlobalProperties.Instance.HeadingPriority = BearingMode.True;
            CM.Instance.HandleSensorChannelUpdate("Vessel.Heading.Compass+Mag", 80.0);
            Assert.Equal(new object[] { BearingMode.Magnetic, 80.0 }, LastEvent().Take(2));
            CM.Instance.HandleSensorChannelUpdate(MagVar, 20.0);
            CM.Instance.HandleSensorChannelUpdate("Vessel.Heading.Compass+True", 100.0);
            Assert.Equal(new object[] { BearingMode.True, 100.0, true }, LastEvent());

            // Under magnetic priority, a magnetic update publishes as magnetic even though a true
            // heading is present.
            GlobalProperties.Instance.HeadingPriority = BearingMode.Magnetic;
            CM.Instance.HandleSensorChannelUpdate("Vessel.Heading.Compass+Mag", 81.0);
            Assert.Equal(BearingMode.Magnetic, LastEvent()[0]);

            // Clearing both heading channels publishes mode None.
            CM.Instance.HandleSensorChannelUpdate("Vessel.Heading.Compass+Mag", null);
            CM.Instance.HandleSensorChannelUpdate("Vessel.Heading.Compass+True", null);
            Assert.Equal(BearingMode.None, LastEvent()[0]);

            // While raising is stopped, the true heading update publishes nothing, so the newest
            // recorded event is still the None one.
            EventMediatorFacade.Publish(new StopRaisingEventArgs(true));
            CM.Instance.HandleSensorChannelUpdate("Vessel.Heading.Compass+True", 90.0);
            EventMediatorFacade.Publish(new StopRaisingEventArgs(false));
            Assert.Equal(BearingMode.None, LastEvent()[0]);
        }

        [Fact]
        public void Job5_WindSensor()
        {
            CM.Instance.HandleSensorChannelUpdate("Wind.True.Direction+True", 225.0);
            Assert.Equal(new object[] { "dir", 225.0 }, LastEvent());
            CM.Instance.HandleSensorChannelUpdate("Wind.True.Speed", 7.5);
            Assert.Equal(new object[] { "speed", 7.5 }, LastEvent());
            // Clearing the wind speed publishes no event, so the count does not change.
            int count = _Events.Count;
            CM.Instance.HandleSensorChannelUpdate("Wind.True.Speed", null);
            Assert.Equal(count, _Events.Count);
        }

        [Fact]
        public void VariationSource_OnlyTheChosenSourceWrites()
        {
            // With the sensor as source, the calculated command does not change the channel, which
            // keeps the sensor's 19.5.
            Run(new UpdateVariationSourceCmd(MagneticVariationSource.BuiltInSensor));
            CM.Instance.HandleSensorChannelUpdate(MagVar, 19.5);
            Run(new UpdateMagneticVariationChannelCmd(21.0));
            Assert.Equal(19.5, Value(MagVar));

            // Switching to Calculated shows the last calculated value, 21. Later sensor values are
            // held back but remembered, so switching back shows the sensor's latest value, 18.
            Run(new UpdateVariationSourceCmd(MagneticVariationSource.Calculated));
            Assert.Equal(21.0, Value(MagVar));
            CM.Instance.HandleSensorChannelUpdate(MagVar, 18.0);
            Assert.Equal(21.0, Value(MagVar));

            // Back to the sensor: its latest value returns
            Run(new UpdateVariationSourceCmd(MagneticVariationSource.BuiltInSensor));
            Assert.Equal(18.0, Value(MagVar));
        }

        [Fact]
        public void Channels_EventsOnlyOnChange_AndGPSQualityFacade()
        {
            // Repeated lookups return the same channel object, so the handlers attached here see
            // later updates.
            IChannel channel = CM.Instance.GetUserChannelByID("Test.Events");
            Assert.Same(channel, CM.Instance.GetUserChannelByID("Test.Events"));
            int values = 0, availability = 0;
            channel.CurrentValueChanged += (s, e) => values++;
            channel.IsAvailableChanged += (s, e) => availability++;

            // The updates are 1, 1, 2 and null. The repeated 1 raises nothing, which gives three
            // value events (1, 2, null) and two availability events (becoming available, becoming
            // unavailable).
            CM.Instance.HandleConstantChannelUpdate("Test.Events", 1.0);
            CM.Instance.HandleConstantChannelUpdate("Test.Events", 1.0);
            CM.Instance.HandleConstantChannelUpdate("Test.Events", 2.0);
            CM.Instance.HandleConstantChannelUpdate("Test.Events", null);
            Assert.Equal(3, values);
            Assert.Equal(2, availability);

            // Magnetic mode without any variation leaves true bearings true
            CM.Instance.HandleSensorChannelUpdate(MagVar, null);
            Torrimex.Navsuite.Nmea2000.Nmea2000ChannelDataListener.Instance.CalculatedMagVar = null;
            CM.Instance.HandleConstantChannelUpdate("Test.NoVar+True", 10.0);
            Run(new UpdateBearingModeCmd(BearingMode.Magnetic));
            Assert.Equal(10.0, Client("Test.NoVar+True").CurrentValue);

            // The GPS quality channel is served as a facade type. The test expects the value 3 to
            // map to ValidPreciseHAcc and null to map to Invalid.
            GPSQualityChannelFacade quality = (GPSQualityChannelFacade)CM.Instance.GetUserChannelByID("Nav.GPS.Quality");
            CM.Instance.HandleSensorChannelUpdate("Nav.GPS.Quality", 3.0);
            Assert.Equal(GPSQuality.ValidPreciseHAcc, quality.GPSQuality);
            CM.Instance.HandleSensorChannelUpdate("Nav.GPS.Quality", null);
            Assert.Equal(GPSQuality.Invalid, quality.GPSQuality);
        }
    }
}
