/*
 * Static shortcuts that each build a track storage command and run it through
 * DataCacheServerSingleton. Callers can therefore load or save headers, points and track data
 * without building commands themselves.
 */
using System;

using Torrimex.Navsuite.Geo;
using Torrimex.Navsuite.DataCommon;
using Torrimex.Navsuite.VoyageControl;

using Torrimex.Navsuite.CommandQueue;
using Torrimex.Navsuite.DataCacheServer;
using Torrimex.Navsuite.SetupProperties;
using Torrimex.Toolkit.LanguageTranslation;

using Torrimex.Navsuite.EventMediatorPublishableEvents;
using Torrimex.Navsuite.EventMediator;
using Torrimex.Navsuite.Common.DateTimeProvider;

namespace Torrimex.Navsuite.Core.Commands
{
    public static class TrackStorageHelper
    {
        public static void LoadAllHeaders()
        {
            ICommand cmd = new LoadAllHeadersCmd();
            DataCacheServerSingleton.Instance.ExecuteCommand(cmd);
        }
        public static void SaveTrackHeader(ITrack track)
        {
            ICommand cmd  = new SaveTrackHeaderCmd(track);
            DataCacheServerSingleton.Instance.ExecuteCommand(cmd);
        }
        public static void SaveTrackPoint(ITrack track, ITrackPoint tp)
        {
            // The point is saved first, then the header is saved again, so the stored header
            // follows the newly written point.
            ICommand cmd = new SaveTrackPointCmd(track, tp);
            DataCacheServerSingleton.Instance.ExecuteCommand(cmd);

            cmd = new SaveTrackHeaderCmd(track);
            DataCacheServerSingleton.Instance.ExecuteCommand(cmd);
        }

        public static void LoadTrackData(ITrack track)
        {
            ICommand cmd = new LoadTrackDataCmd(track);
            DataCacheServerSingleton.Instance.ExecuteCommand(cmd);
        }

        internal static void SetNoneCurrent()
        {
            // Deletes the files in the track library folder that match the current-track search
            // pattern, which leaves no track marked as current on disk.
            ICommand cmd = new DeleteFilesCmd(NavSpace.TrackLib.Folder, TrackLib.CurrentTrackFileSearch);
            DataCacheServerSingleton.Instance.ExecuteCommand(cmd);
        }

        public static void CloseTrack()
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
