/*
 * Drives track recording through ModelServerSingleton commands, as a client would. It checks the
 * results in the track files, the voyage, TrackEventArgs events and the header and point queries.
 * The constructor stops the GPS timer, sets a 50 m cross-track threshold and terminates any
 * recording track. Dispose terminates again and restarts the timer, so each test begins with no
 * current track. Restart imitates start-up by emptying the library and reloading headers from the
 * files, and the last two tests check the cross-track filter on its own and a header and its
 * points across a reload.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;
using Torrimex.Navsuite.CommandQueue;
using Torrimex.Navsuite.Common.DateTimeProvider;
using Torrimex.Navsuite.Core;
using Torrimex.Navsuite.Core.Commands;
using Torrimex.Navsuite.EventMediator;
using Torrimex.Navsuite.EventMediatorInterface;
using Torrimex.Navsuite.EventMediatorPublishableEvents;
using Torrimex.Navsuite.Geo;
using Torrimex.Navsuite.ModelServer;
using Torrimex.Navsuite.SetupProperties;
using Torrimex.Navsuite.VoyageControl;

namespace Navsuite.Tests
{
    /// <summary>
    /// Track recording, management, queries and export (jobs 16 to 19), then the track rules.
    /// </summary>
    [Collection("Core")]
    public class TrackTests : IDisposable
    {
        /// <summary>
        /// Event types in the order received; each test gets a new instance, so the sequence
        /// asserts see only that test's events.
        /// </summary>
        private readonly List<TrackEventType> _Events = new List<TrackEventType>();

        public TrackTests(CoreFixture fixture)
        {
            // The GPS timer must not move the vessel while a track records
            EventMediatorFacade.Publish(new StopRaisingEventArgs(true));
            // The recording test's distances are chosen around this 50 m: 27 m is ignored, 890 m
            // recorded.
            GlobalProperties.Instance.TracksCrossTrack = Distance.Meters(50);
            // Ends any track a previous test left recording, so StartNew begins a fresh one.
            Run(new TrackCmd(TrackAction.Terminate));
            EventMediatorFacade.Subscribe(this);
        }

        public void Dispose()
        {
            Run(new TrackCmd(TrackAction.Terminate));
            EventMediatorFacade.Unsubscribe(this);
            EventMediatorFacade.Publish(new StopRaisingEventArgs(false));
        }

        [EventHandlerAttribute(typeof(TrackEventArgs))]
        private void OnTrackEvent(TrackEventType type, Guid id, string name)
        {
            _Events.Add(type);
        }

        #region Helpers
        private static Voyage Voyage { get { return NavSpace.Vessel.Voyage; } }

        private static object Run(ICommand cmd)
        {
            Exception ex;
            object result = ModelServerSingleton.Instance.TryExecuteCommand(cmd, out ex);
            Assert.Null(ex);
            return result;
        }

        private static GlobePoint Deg(double lat, double lon)
        {
            return new GlobePoint(Angle.Deg(lat), Angle.Deg(lon));
        }

        private static string TrackFile(Guid id, string ext)
        {
            // Track files are named by the ID in D format: .trk holds the data, and .Ctrk marks
            // the current track, as the tests below show by its removal on Terminate and its use
            // on start-up.
            return Path.Combine(NavSpace.TrackLib.Folder, id.ToString("D") + ext);
        }

        private static Guid StartNew()
        {
            Run(new TrackCmd(TrackAction.StartNew));
            return Voyage.Track.ID;
        }

        private static STrack Header(Guid id)
        {
            return (STrack)Run(new RetrieveTrackHeadersCmd(TrackQueryType.ID, id));
        }

        private static STrack[] Headers(TrackQueryType query, object key)
        {
            return (STrack[])Run(new RetrieveTrackHeadersCmd(query, key));
        }

        private static T[] Data<T>(Guid id, TrackPointAspects aspect)
        {
            // Takes only the first aspect in the reply, so it suits a single aspect flag; the
            // value is cast to T[], one entry per track point.
            return (T[])((KeyValuePair<TrackPointAspects, object>[])Run(new RetrieveTrackDataCmd(id, aspect)))[0].Value;
        }

        /// <summary>
        /// As at start-up: an empty library and no voyage track, then the headers read from the files.
        /// </summary>
        private static void Restart()
        {
            // ToList copies the library first, so the removals do not happen while it is being
            // enumerated.
            foreach (ITrack t in NavSpace.TrackLib.Cast<ITrack>().ToList())
                NavSpace.TrackLib.Remove(t.ID);
            // Clearing the voyage track and recording flag leaves LoadAllHeadersCmd to decide from
            // the files whether to resume a track or start one.
            Voyage.Track = null;
            Voyage.TrackRecordingEnabled = false;
            Run(new LoadAllHeadersCmd());
        }
        #endregion

        #region Jobs
        [Fact]
        public void RecordingStartsAddsPointsAndTerminates()
        {
            // This position comes before the track starts and is not among the recorded causes;
            // the first point is the fix after StartNew.
            Run(new PositionCmd(Deg(-36.8, 174.8)));
            Guid id = StartNew();
            Assert.True(File.Exists(TrackFile(id, ".trk")) && File.Exists(TrackFile(id, ".Ctrk")));
            Assert.True(Voyage.TrackRecordingEnabled);

            Run(new PositionCmd(Deg(-36.8, 174.8)));        // first fix
            Run(new PositionCmd(Deg(-36.8, 174.8003)));     // 27 m away: not recorded
            Run(new PositionCmd(Deg(-36.8, 174.81)));       // 890 m away
            Run(new PositionCmd(Deg(-36.8, 174.82)));       // along the course: not recorded
            Run(new PositionCmd(Deg(-36.79, 174.83)));      // 1.1 km off the course
            Run(new TrackCmd(TrackAction.AddTrackPoint, TrackPointCause.Manual));
            Run(new TrackCmd(TrackAction.Terminate));

            // Terminate removes the .Ctrk marker but keeps the .trk data, and turns recording off
            // in the global properties.
            Assert.False(File.Exists(TrackFile(id, ".Ctrk")));
            Assert.Null(Voyage.Track);
            Assert.False(GlobalProperties.Instance.TracksRecordVesselTracks);
            Assert.Equal(new[] { TrackEventType.Created, TrackEventType.StartedTracking, TrackEventType.StoppedTracking }, _Events);
            // Five points: TrackStart for the first fix, CrossTrack for the 890 m move and the
            // turn 1.1 km off course, the manual point and TrackEndManual from Terminate; 0.0003°
            // of longitude at 36.8° S is 0.0003 × 111 320 × cos 36.8° ≈ 27 m, under the threshold.
            Assert.Equal(new[] { TrackPointCause.TrackStart, TrackPointCause.CrossTrack, TrackPointCause.CrossTrack,
                TrackPointCause.Manual, TrackPointCause.TrackEndManual }, Data<TrackPointCause>(id, TrackPointAspects.Cause));
        }

        [Fact]
        public void StartUpResumesOrStartsATrackAndShutdownWritesAPoint()
        {
            Guid id = StartNew();
            Run(new TrackCmd(TrackAction.AddTrackPoint, TrackPointCause.Manual));
            // Shutdown is expected to add a Shutdown point and leave the .Ctrk marker, so Restart
            // resumes this track.
            EventMediatorFacade.Publish(new ShutdownStartedEventArgs());

            Restart();
            Assert.Equal(id, Voyage.Track.ID);
            Assert.True(Voyage.TrackRecordingEnabled);
            // Two points, the manual one and the shutdown one; no position was sent while
            // recording, so there is no start point.
            Assert.Equal(2, Voyage.Track.Count);
            Assert.Equal(new[] { TrackPointCause.Manual, TrackPointCause.Shutdown }, Data<TrackPointCause>(id, TrackPointAspects.Cause));

            Run(new TrackCmd(TrackAction.Terminate));
            // With no marker left but recording switched on, start-up is expected to create a new
            // track with its own marker.
            GlobalProperties.Instance.TracksRecordVesselTracks = true;
            Restart();
            Assert.NotEqual(id, Voyage.Track.ID);
            Assert.True(Voyage.TrackRecordingEnabled && File.Exists(TrackFile(Voyage.Track.ID, ".Ctrk")));

            // Two current tracks: neither is resumed, a new one records
            Guid second = Voyage.Track.ID;
            // An empty .Ctrk for the old track makes two markers; start-up is expected to resume
            // neither, remove both and start a third track.
            File.WriteAllText(TrackFile(id, ".Ctrk"), "");
            Restart();
            Assert.True(Voyage.Track.ID != id && Voyage.Track.ID != second && File.Exists(TrackFile(Voyage.Track.ID, ".Ctrk")));
            Assert.False(File.Exists(TrackFile(id, ".Ctrk")) || File.Exists(TrackFile(second, ".Ctrk")));
        }

        [Fact]
        public void TracksAreRenamedShownAndDeleted()
        {
            Guid a = StartNew();
            // StartNew runs inside the foreach over TrackLib and adds a track to it; the test
            // passes only if this enumeration does not throw.
            foreach (ITrack t in NavSpace.TrackLib)         // the library may change while it is read
                if (t.ID == a)
                    StartNew();
            Guid b = Voyage.Track.ID;
            Run(new TrackCmd(TrackAction.Rename, a, "Harbour run"));
            Exception ex;
            // Names compare regardless of case, so "HARBOUR RUN" clashes with "Harbour run" and
            // the command reports DuplicateWRTNameException instead of renaming.
            ModelServerSingleton.Instance.TryExecuteCommand(new TrackCmd(TrackAction.Rename, b, "HARBOUR RUN"), out ex);
            Assert.IsType<DuplicateWRTNameException>(ex);
            Run(new TrackCmd(TrackAction.Display, a, false));
            Run(new TrackCmd(TrackAction.Arrows, a, false));

            STrack h = Header(a);
            Assert.Equal("Harbour run", h.Name);
            Assert.False(h.Display || h.ShowDirection);
            Assert.NotEqual("Harbour run", Header(b).Name);

            // b is the recording track, so deleting it also clears Voyage.Track and removes its
            // .trk file.
            Run(new TrackCmd(TrackAction.Delete, b));
            Assert.Null(Voyage.Track);
            Assert.False(File.Exists(TrackFile(b, ".trk")));
            Assert.DoesNotContain(Headers(TrackQueryType.All, null), t => t.ID == b);
            // Filtered to these three types so the Created and tracking events from StartNew do
            // not disturb the order check.
            Assert.Equal(new[] { TrackEventType.Renamed, TrackEventType.Hidden, TrackEventType.ArrowsDisabled },
                _Events.Where(e => e == TrackEventType.Renamed || e == TrackEventType.Hidden || e == TrackEventType.ArrowsDisabled));
            Assert.Equal(TrackEventType.Deleted, _Events.Last());
        }

        [Fact]
        public void HeadersAndPointsAreRetrieved()
        {
            // Taken before StartNew; the asserts show CreatedAfter is strictly after this time,
            // and the new track must still be included.
            DateTime since = NSDateTime.Instance.UtcNow;
            Guid id = StartNew();
            Run(new TrackCmd(TrackAction.AddTrackPoint, TrackPointCause.Manual));
            Run(new TrackCmd(TrackAction.Terminate));
            // Hiding the track lets the Display query be shown to leave it out.
            Run(new TrackCmd(TrackAction.Display, id, false));

            Assert.Equal(id, Header(id).ID);
            Assert.Contains(Headers(TrackQueryType.All, null), t => t.ID == id);
            STrack[] shown = Headers(TrackQueryType.Display, null);
            Assert.True(shown.All(t => t.Display) && shown.All(t => t.ID != id));
            STrack[] recent = Headers(TrackQueryType.CreatedAfter, since);
            Assert.True(recent.Any(t => t.ID == id) && recent.All(t => t.TimeCreated > since));

            // Two aspect flags combined; the reply holds one pair per aspect, Position first and
            // then Cause, each array with one entry per point.
            var data = (KeyValuePair<TrackPointAspects, object>[])Run(new RetrieveTrackDataCmd(id, TrackPointAspects.Position | TrackPointAspects.Cause));
            Assert.Equal(new[] { TrackPointAspects.Position, TrackPointAspects.Cause }, data.Select(kv => kv.Key));
            Assert.Equal(2, ((GlobePoint[])data[0].Value).Length);
            Assert.Equal(new[] { TrackPointCause.Manual, TrackPointCause.TrackEndManual }, (TrackPointCause[])data[1].Value);
        }

        [Fact]
        public void TrackIsExportedToXml()
        {
            Guid id = StartNew();
            Run(new TrackCmd(TrackAction.AddTrackPoint, TrackPointCause.Manual));
            Run(new TrackCmd(TrackAction.Terminate));
            Run(new TrackCmd(TrackAction.Rename, id, "Tāmaki run"));
            // The export is written beside the .trk file with the .xml extension; the name with a
            // non-ASCII letter checks that the text survives the XML encoding.
            Run(new ExportTrackCmd(id));

            XElement x = XDocument.Load(Path.ChangeExtension(TrackFile(id, ".trk"), ".xml")).Root;
            Assert.Equal("Tāmaki run", (string)x.Attribute("Name"));
            Assert.Equal(id.ToString("D"), (string)x.Attribute("ID"));
            Assert.Equal(new[] { "Manual", "TrackEndManual" }, x.Elements("TrackPoint").Select(e => (string)e.Attribute("Cause")));

            // The export file cannot be made: the track file is closed all the same
            string xml = Path.ChangeExtension(TrackFile(id, ".trk"), ".xml");
            File.Delete(xml);
            // A directory at the export path makes writing the file fail.
            Directory.CreateDirectory(xml);
            Exception ex;
            ModelServerSingleton.Instance.TryExecuteCommand(new ExportTrackCmd(id), out ex);
            Assert.NotNull(ex);
            // Opening the .trk with FileShare.None throws if any handle is still open, so success
            // shows the failed export closed the track file.
            new FileStream(TrackFile(id, ".trk"), FileMode.Open, FileAccess.ReadWrite, FileShare.None).Close();
            Directory.Delete(xml);
        }
        #endregion

        #region Rules
        [Fact]
        public void XtdFilterRecordsFirstFixThenFixesOffTheLastCourse()
        {
            // The filter is used directly with a track built in memory. At the equator one degree
            // is about 111 km, so offsets of 0.0004° and 0.0006° fall on either side of 50 m.
            ITrackFilter f = NavSpace.TrackFilterFactory.CreateTrackFilter("XTD", Distance.Meters(50));
            ITrack t = NavSpace.TrackFactory.CreateTrack(GlobePoint.Zero, f);
            Func<double, double, bool> accept = (lat, lon) => f.Accept(t, Deg(lat, lon));
            Action<double, double> add = (lat, lon) => t.Add(NavSpace.TrackFactory.CreateTrackPoint(
                TrackPointCause.CrossTrack, Deg(lat, lon), Depth.Unknown, Temperature.Unknown, Speed.Knots(5), DateTime.UtcNow));

            // A fix on an empty track is accepted.
            Assert.True(accept(0, 0));
            add(0, 0);
            Assert.False(accept(0, 0.0004));        // 44 m from the only point
            Assert.True(accept(0, 0.0006));         // 67 m
            add(0, 0.01);                           // course east
            Assert.False(accept(0.0004, 0.05));     // far ahead, 44 m off the course
            Assert.True(accept(0.0006, 0.05));      // 67 m off
            // Behind the last point, the test expects the distance from that point to count, not
            // the offset from the course line, which is zero here.
            Assert.True(accept(0, 0.0095));         // behind the last point, 56 m from it
            Assert.False(accept(0, 0.0097));        // behind, 33 m
            // accept only tests fixes; the two added points, (0,0) and (0,0.01), are 0.01° ≈ 1 113
            // m apart, hence the distance range.
            Assert.Equal(2, t.Count);
            Assert.InRange(t.TotalDistance.InMeters, 1100, 1125);
            // An unknown filter name is rejected with ArgumentException.
            Assert.Throws<ArgumentException>(() => NavSpace.TrackFilterFactory.CreateTrackFilter("Time", Distance.Meters(1)));
        }

        [Fact]
        public void HeaderAndPointsRoundTripThroughTheFileUnknownsStayUnknown()
        {
            Vessel v = NavSpace.Vessel;
            Run(new PositionCmd(Deg(-36.84, 174.77)));
            Guid id = StartNew();
            Run(new TrackCmd(TrackAction.Rename, id, "Round trip"));
            Run(new TrackCmd(TrackAction.Arrows, id, false));
            v.DepthBelowWater = Depth.Meters(12.34);
            v.WaterTemperature = Temperature.Celsius(18.5);
            // This fix after StartNew gives the first point, so it carries 12.34 m and 18.5 °C.
            Run(new PositionCmd(Deg(-36.84, 174.77)));
            v.DepthBelowWater = Depth.Unknown;
            v.WaterTemperature = Temperature.Unknown;
            // 0.01° south, about 1.1 km, is recorded as a second point with unknown depth and
            // temperature; Terminate adds the third.
            Run(new PositionCmd(Deg(-36.85, 174.77)));
            Run(new TrackCmd(TrackAction.Terminate));
            STrack before = Header(id);

            // Reload from the files; the header must keep the name and arrows setting, and Display
            // its default of true.
            Restart();
            STrack after = Header(id);
            Assert.Equal(("Round trip", true, false, 3), (after.Name, after.Display, after.ShowDirection, after.TotalCount));
            // The reloaded creation time may be up to 1 s earlier than the one before the reload.
            Assert.InRange((before.TimeCreated - after.TimeCreated).TotalSeconds, 0, 1);
            // At least 1 100 m for the 0.01° move, and no more than before the reload.
            Assert.InRange(after.TotalDistance.InMeters, 1100, before.TotalDistance.InMeters);

            GlobePoint[] pos = Data<GlobePoint>(id, TrackPointAspects.Position);
            Assert.True(pos[0].Equals(Deg(-36.84, 174.77), 1) && pos[1].Equals(Deg(-36.85, 174.77), 1));
            Depth[] depth = Data<Depth>(id, TrackPointAspects.Depth);
            Temperature[] temp = Data<Temperature>(id, TrackPointAspects.WaterTemperature);
            Assert.Equal(12.34, depth[0].InMeters, 2);
            Assert.Equal(18.5, temp[0].InCelsius, 2);
            // Unknown depth and temperature must read back as unknown rather than as a number,
            // including at the end point.
            Assert.True(depth[1].IsUnknown() && temp[1].IsUnknown() && depth[2].IsUnknown());
        }
        #endregion
    }
}
