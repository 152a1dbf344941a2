/*
 * Returns the chosen point aspects of the track with the given ID, first loading its point data
 * from disk if it is not yet loaded. It returns null when track commands are disabled or no track
 * has that ID.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;

using Torrimex.Navsuite.CommandQueue;
using Torrimex.Navsuite.DataCacheServer;
using Torrimex.Navsuite.VoyageControl;

namespace Torrimex.Navsuite.Core.Commands
{
    [Serializable]
    public class RetrieveTrackDataCmd : ICommand
    {
        #region data
        private Guid _ID;
        /// <summary>
        /// Passed to Extract to choose which point data ends up in the returned result.
        /// </summary>
        private TrackPointAspects _Aspects;
        #endregion

        #region ctor
        public RetrieveTrackDataCmd(Guid id, TrackPointAspects aspects)
        {
            _ID = id;
            _Aspects = aspects;
        }
        #endregion

        #region ICommand
        public object Execute()
        {
            if ( TrackLib.DisableTrackCommands)
	        {
                TrackLib.TraceLog.WriteLine( TraceLevel.Info,
                        "RetrieveTrackDataCmd: {0} {1} not executed", _ID, _Aspects);

                return null;
            }

            TrackLib.TraceLog.WriteLine(TraceLevel.Info,
                        "RetrieveTrackDataCmd: {0} {1}", _ID, _Aspects);

            // When no track matches the ID, the result is null, which skips the load and makes
            // Execute return null.
            ITrack track = NavSpace.TrackLib.Find(_ID);

            if (track != null && !track.IsDataLoaded)
            {
                // Load the trackpoint data from disk if necessary 
                TrackStorageHelper.LoadTrackData(track);
            }

            // Convert it to a packable array
            return (track!=null)
                            ? track.Extract(_Aspects)
                            : null;
        }
        #endregion

    }
}
