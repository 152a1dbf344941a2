/*
 * Tests chart-settings storage and publishing, the event mediator, the model server's command
 * queue, global-property persistence, alarms, and nautical formatting and translation, all on the
 * shared core. Commands go through Run, which fails the test if the model server reports an
 * exception. FuncCmd wraps a lambda as a command so that queue order and exception handling can be
 * observed. Listener and Thrower are subscribed per test and unsubscribed afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Xunit;
using Torrimex.Navsuite.AlarmManagement;
using Torrimex.Navsuite.CommandQueue;
using Torrimex.Navsuite.Common;
using Torrimex.Navsuite.Common.UnitConversion;
using Torrimex.Navsuite.Core.Commands;
using Torrimex.Navsuite.Data.GlobalData;
using Torrimex.Navsuite.DataCaching;
using Torrimex.Navsuite.DataCommon;
using Torrimex.Navsuite.EventMediator;
using Torrimex.Navsuite.EventMediatorInterface;
using Torrimex.Navsuite.EventMediatorPublishableEvents;
using Torrimex.Navsuite.Geo;
using Torrimex.Navsuite.ModelServer;
using Torrimex.Navsuite.SetupProperties;
using Torrimex.Toolkit.LanguageTranslation;

namespace Navsuite.Tests
{
    /// <summary>
    /// Chart settings (job 3), then the rules of the event mediator, model server,
    /// global properties, alarms and formats.
    /// </summary>
    [Collection("Core")]
    public class InfrastructureTests
    {
        public InfrastructureTests(CoreFixture fixture)
        {
        }

        #region Helpers
        /// <summary>
        /// Lets a test run any code as a command on the model server.
        /// </summary>
        private class FuncCmd : ICommand
        {
            private readonly Func<object> _Func;
            public FuncCmd(Func<object> func) { _Func = func; }
            public object Execute() { return _Func(); }
        }

        private class ProbeEventArgs : PublishableEventArgs
        {
            /// <summary>
            /// The test shows the constructor arguments arrive at the handler as n and details.
            /// </summary>
            public ProbeEventArgs(int n, params object[] details) : base(n, details) { }
        }

        private class Listener
        {
            public readonly List<object> Got = new List<object>();

            /// <summary>
            /// Handlers may be private; the mediator calls them with the event's fields as
            /// parameters.
            /// </summary>
            [EventHandler(typeof(ChartSettingChangedEventArgs))]
            private void OnChartSetting(string id, string property, object value)
            {
                Got.Add(id + "." + property + "=" + value);
            }

            [EventHandler(typeof(ProbeEventArgs))]
            private void OnProbe(int n, params object[] details)
            {
                Got.Add(n + ":" + string.Join(",", details));
            }
        }

        private class Thrower
        {
            [EventHandler(typeof(ProbeEventArgs))]
            public void OnProbe(int n, object[] details)
            {
                // Always throws, so the test can show that other subscribers still get the event.
                throw new InvalidOperationException("handler failed");
            }
        }

        private static object Run(ICommand cmd)
        {
            Exception ex;
            object result = ModelServerSingleton.Instance.TryExecuteCommand(cmd, out ex);
            Assert.Null(ex);
            return result;
        }
        #endregion

        [Fact]
        public void ChartSettingsAreSavedLoadedAndPublished()
        {
            Listener listener = new Listener();
            EventMediatorFacade.Subscribe(listener);
            try
            {
                // Settings are stored per page name, and a page that was never saved loads as
                // null.
                Run(new SaveChartSettingsCmd("Page1", new byte[] { 1, 2, 3 }));
                Assert.Equal(new byte[] { 1, 2, 3 }, (byte[])Run(new LoadChartSettingsCmd("Page1")));
                Assert.Null(Run(new LoadChartSettingsCmd("NoSuchPage")));
                // A name with ../ is stored where "Page2" would be, so the test loads it back by
                // the plain name.
                Run(new SaveChartSettingsCmd("../Page2", new byte[] { 7 }));    // kept in the pages folder
                Assert.Equal(new byte[] { 7 }, (byte[])Run(new LoadChartSettingsCmd("Page2")));

                // The test treats the result as the number of handlers reached, which includes
                // this listener.
                object reached = Run(new SaveAndPublishChartSettingsCmd("Page1", new byte[] { 4 }, "Zoom", 5));
                Assert.True((int)reached >= 1);
                // The listener sees the id, property and value as "Page1.Zoom=5", and the saved
                // bytes for Page1 are replaced by { 4 }.
                Assert.Equal(new object[] { "Page1.Zoom=5" }, listener.Got);
                Assert.Equal(new byte[] { 4 }, (byte[])Run(new LoadChartSettingsCmd("Page1")));
            }
            finally
            {
                EventMediatorFacade.Unsubscribe(listener);
            }
        }

        [Fact]
        public void EventsReachPrivateHandlersAndAThrowingHandlerStopsNoOther()
        {
            Listener listener = new Listener();
            Thrower thrower = new Thrower();
            EventMediatorFacade.Subscribe(thrower);
            EventMediatorFacade.Subscribe(listener);
            EventMediatorFacade.Subscribe(listener);

            // The listener was subscribed twice but has one entry, so the count of 2 is the
            // thrower plus one delivery to the listener. The throwing handler is counted, and the
            // listener still receives the event.
            Assert.Equal(2, EventMediatorFacade.Publish(new ProbeEventArgs(7, "a", "b")));
            Assert.Equal(new object[] { "7:a,b" }, listener.Got);

            EventMediatorFacade.Unsubscribe(thrower);
            EventMediatorFacade.Unsubscribe(listener);
            // After both unsubscribe, no handler remains for this event, so the high-priority
            // publish reaches 0.
            Assert.Equal(0, EventMediatorFacade.PublishHighPriority(new ProbeEventArgs(8)));
        }

        [Fact]
        public void ModelServerRunsQueuedCommandsInOrderAndCatchesExceptions()
        {
            List<int> order = new List<int>();
            ManualResetEventSlim done = new ManualResetEventSlim();
            Exception ex;
            for (int i = 0; i < 5; i++)
            {
                int n = i;
                // n copies i so each lambda keeps its own value. Each command sleeps less the
                // later it is queued (5 − n ms), so finishing in queue order shows they did not
                // run in parallel.
                ModelServerSingleton.Instance.TryBeginExecuteCommand(new FuncCmd(() => { Thread.Sleep(5 - n); order.Add(n); return null; }), out ex);
                Assert.Null(ex);
            }
            // A last command signals completion; since the queue runs in order, the five before it
            // have finished when it sets the event.
            ModelServerSingleton.Instance.TryBeginExecuteCommand(new FuncCmd(() => { done.Set(); return null; }), out ex);
            Assert.True(done.Wait(5000));
            Assert.Equal(new[] { 0, 1, 2, 3, 4 }, order);

            // A throwing command gives a null result and hands back the exception through ex. The
            // next command still runs and returns 42.
            object result = ModelServerSingleton.Instance.TryExecuteCommand(new FuncCmd(() => { throw new InvalidOperationException("bad"); }), out ex);
            Assert.Null(result);
            Assert.IsType<InvalidOperationException>(ex);
            Assert.Equal(42, ModelServerSingleton.Instance.TryExecuteCommand(new FuncCmd(() => 42), out ex));
            Assert.Null(ex);
        }

        [Fact]
        public void GlobalPropertiesAreWrittenBackAndRead()
        {
            // Properties live in GlobalProperties.txt in the internal data folder. Setting one is
            // immediately visible in the file as name=value, with a Distance written in meters.
            string file = Path.Combine(DataDirectoryHelper.CurrentSchemaCurrentPath(DataType.Internal), "GlobalProperties.txt");
            Distance old = GlobalProperties.Instance.TracksCrossTrack;
            try
            {
                GlobalProperties.Instance.TracksCrossTrack = Distance.Meters(33);
                Assert.Contains("TracksCrossTrack=33", File.ReadAllLines(file));
                Assert.Equal(33, GlobalProperties.Instance.TracksCrossTrack.InMeters, 6);

                // A line appended to the file directly is seen by the next property read.
                File.AppendAllLines(file, new[] { "NavigationGRIIndex=7" });
                Assert.Equal(7, GlobalProperties.Instance.NavigationGRIIndex);
            }
            finally
            {
                // Restored in finally, so other tests see the old distance and an index of 0.
                GlobalProperties.Instance.TracksCrossTrack = old;
                GlobalProperties.Instance.NavigationGRIIndex = 0;
            }
        }

        [Fact]
        public void AlarmsAreRaisedClearedAndDelayedByTheirConfiguration()
        {
            // Raising stores the arguments under the alarm name until it is cleared.
            AlarmManager.Instance.RaiseAlarm("Test", new[] { "why" });
            Assert.Equal(new[] { "why" }, AlarmManager.Instance.GetAlarmArgs("Test"));
            AlarmManager.Instance.ClearAlarm("Test");
            Assert.False(AlarmManager.Instance.IsRaised("Test"));

            // An alarm with no configuration row has delay 0. Writing a row with Delay 1 through
            // the data cache gives Test a 1-second delay.
            Assert.Equal(0, AlarmManager.Instance.GetUserAlarm("Unconfigured").Delay);
            DataCache.Instance.AccessDataCache(new UpdateRowAccessor(typeof(AlarmConfiguration).FullName, "Alarm",
                new object[] { "Test" }, new Hashtable { { "Delay", 1 } }));
            IUserAlarmDelayControl alarm = AlarmManager.Instance.GetUserAlarm("Test");
            Assert.Equal(1, alarm.Delay);
            // After ResetCondition, the delay condition is met only once the delay has passed;
            // sleeping 1100 ms leaves a 100 ms margin.
            alarm.ResetCondition();
            Assert.False(alarm.DelayConditionMet());
            Thread.Sleep(1100);
            Assert.True(alarm.DelayConditionMet());
        }

        [Fact]
        public void NauticalFormatsAndTranslations()
        {
            NauticalFormatProvider f = NauticalFormatProvider.Instance;
            // Degrees become degrees and decimal minutes: 0.84 × 60 = 50.400' and 0.77 × 60 =
            // 46.200'.
            Assert.Equal("36°50.400'S 174°46.200'E", string.Format(f, "{0:ns.Latitude} {1:ns.Longitude}", -36.84, 174.77));
            // The speed input is in m/s: 1852 m in 1800 s is 1 NM in half an hour, that is 2 kn.
            Assert.Equal("2.0 kn", string.Format(f, "{0:ns.Speed.+u[0.0]}", 1852.0 / 1800.0));
            Assert.Equal("12.3 m", string.Format(f, "{0:ns.Depth.+u[0.0]}", 12.34));
            // Bearings are wrapped into 0 to 360, so −10 becomes 350.
            Assert.Equal("350°T", string.Format(f, "{0:ns.Bearing.+u[0]}", -10.0));
            // Magnetic mode together with available variation gives the M suffix. The mode is set
            // back to True afterwards, since the provider is a shared instance.
            f.UpdateBearingMode(BearingMode.Magnetic);
            f.UpdateMagVarAvailability(true);
            Assert.Equal("350°M", string.Format(f, "{0:ns.Bearing.+u[0]}", 350.0));
            f.UpdateBearingMode(BearingMode.True);

            // A known key is translated, and an unknown key comes back unchanged.
            Assert.Equal("Track", LT.Get("_PrefixTrack"));
            Assert.Equal("_NoSuchKey", LT.Get("_NoSuchKey"));
        }
    }
}
