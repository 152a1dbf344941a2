/*
 * Carries out one track action, fixed at construction, against the shared track library when
 * executed, and always returns null. When track commands are disabled it only logs the skipped
 * action. If the first argument is a Guid, the matching track is looked up, and the action's value
 * (a new name or a flag) is read from the second argument. Header changes are saved through
 * TrackStorageHelper and announced through EventMediatorFacade.
 */
using System;
using System.Diagnostics;

using Torrimex.Navsuite.Geo;
using Torrimex.Navsuite.CommandQueue;
using Torrimex.Navsuite.DataCacheServer;
using Torrimex.Navsuite.VoyageControl;
using Torrimex.Navsuite.SetupProperties;
using Torrimex.Toolkit.LanguageTranslation;

using Torrimex.Navsuite.EventMediatorPublishableEvents;
using Torrimex.Navsuite.EventMediator;
using Torrimex.Navsuite.Common.DateTimeProvider;


namespace Torrimex.Navsuite.Core.Commands
{
    [Serializable]
    public class TrackCmd : ICommand
    {
        #region Fields
        /// <summary>
        /// Picks the branch of the switch in Execute.
        /// </summary>
        private TrackAction _Action;
        /// <summary>
        /// For track actions, slot 0 holds the track Guid and slot 1 the value. For AddTrackPoint,
        /// slot 0 holds a TrackPointCause instead.
        /// </summary>
        private object[] _Args;
        #endregion

        #region ctor
        public TrackCmd(TrackAction action, params object[] args)
        {
            _Action = action;
            _Args = args;
        }
        #endregion

        public object Execute()
        {
            if (TrackLib.DisableTrackCommands)
            {
                TrackLib.TraceLog.WriteLine(TraceLevel.Info,
                                            "TrackCommand: {0} not executed", _Action);

                return null;
            }

            TrackLib.TraceLog.WriteLine(TraceLevel.Info,
                        "TrackCommand: {0}", _Action);

            Guid id = Guid.Empty;
            ITrack track=null;

            // Lookup happens only when slot 0 is a Guid, so for StartNew, Terminate and
            // AddTrackPoint the id stays Guid.Empty. For example, new
            // TrackCmd(TrackAction.Display, g, true) sets id to g and finds that track.
            if ((_Args.Length > 0) && (_Args[0] is Guid))
            {
                id = (Guid)_Args[0];
                track = NavSpace.TrackLib.Find(id);
            }

            Voyage voyage = NavSpace.Vessel.Voyage;
            TrackLib trackLib = NavSpace.TrackLib;

            switch (_Action)
            {
                case TrackAction.StartNew:
                    // The filter's parameter comes from the global cross-track setting.
                    ITrackFilter flt = NavSpace.TrackFilterFactory.CreateTrackFilter("XTD", GlobalProperties.Instance.TracksCrossTrack);
                    GlobePoint pos = NavSpace.Vessel.Position;
                    track = NavSpace.TrackFactory.CreateTrack(pos, flt);
                    // The name uses local time in yyyy-MM-dd HH:mm:ss form, while TimeCreated
                    // below stores UTC.
                    track.Name = string.Format("{0} {1:yyyy-MM-dd HH:mm:ss}", LT.Get("_PrefixTrack"), NSDateTime.Instance.Now);
                    track.TimeCreated = NSDateTime.Instance.UtcNow;
                    track.ShowDirection = true;
                    track.Display = true;
                    // The header is written by running the command directly, before the track is
                    // added to the library and made current.
                    SaveTrackHeaderCmd saveTrackHeaderCommand = new SaveTrackHeaderCmd(track);
                    saveTrackHeaderCommand.Execute();
                    trackLib.AddNotify(track);
                    trackLib.SetCurrent(track.ID); 
                    break;
                
                case TrackAction.Terminate:
                    // Guid.Empty means no track is current.
                    trackLib.SetCurrent(Guid.Empty);
                    break;
                
                case TrackAction.Delete:
                    trackLib.Delete(id);
                    break;
                
                case TrackAction.Rename:
                    // The name is truncated before the duplicate check, so the check compares the
                    // form that will actually be stored.
                    string newName = TrackLib.TruncateTrackName((string)_Args[1]);
                    ITrack t = trackLib.Find(newName);
                    // Renaming a track to its own name is allowed; a clash with any other track
                    // throws with that track's ID.
                    if ((t != null) && (t.ID != track.ID))
                    {
                        throw new DuplicateWRTNameException(t.ID);
                    }
                    NavSpace.TrackLib.Rename(track, newName);
                    TrackStorageHelper.SaveTrackHeader(track);
                    EventMediatorFacade.Publish(new TrackEventArgs(TrackEventType.Renamed, id, track.Name));
                    break;

                case TrackAction.Display:
                    track.Display = (bool)_Args[1];
                    TrackStorageHelper.SaveTrackHeader(track);
                    EventMediatorFacade.Publish(new TrackEventArgs(track.Display ? TrackEventType.Displayed : TrackEventType.Hidden, id));
                    break;

                case TrackAction.Arrows:
                    track.ShowDirection = (bool)_Args[1];
                    TrackStorageHelper.SaveTrackHeader(track);
                    EventMediatorFacade.Publish(new TrackEventArgs(track.ShowDirection ? TrackEventType.ArrowsEnabled : TrackEventType.ArrowsDisabled, id));
                    break;

                case TrackAction.AddTrackPoint:
                    // Slot 0 holds a cause here, so the Guid lookup above was skipped.
                    TrackPointCause cause = (TrackPointCause)_Args[0];
                    voyage.SubmitCurrentPosition(cause);
                    break;
            }

            return null;
        }
    }
}
