/*
 * Answers a track query with STrack snapshots: one snapshot for an ID lookup, or an array of every
 * track in NavSpace.TrackLib that passes a filter chosen by the query type. When
 * TrackLib.DisableTrackCommands is set, Execute only logs and returns null.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;

using Torrimex.Navsuite.CommandQueue;
using Torrimex.Navsuite.DataCacheServer;
using Torrimex.Navsuite.VoyageControl;

using Torrimex.Navsuite.EventMediatorInterface;
using Torrimex.Navsuite.EventMediatorPublishableEvents; 

namespace Torrimex.Navsuite.Core.Commands
{
    [Serializable]
    public class RetrieveTrackHeadersCmd : ICommand
    {
        TrackQueryType _QueryType;
        /// <summary>
        /// The runtime type of the key must match the query type: a Guid for ID and a DateTime for
        /// CreatedAfter, or the cast in Execute throws. Display ignores the key.
        /// </summary>
        object _Key;

        public RetrieveTrackHeadersCmd(TrackQueryType queryType, object key)
        {
            _QueryType = queryType;
            _Key = key;
        }

        public object Execute()
        {
            if (TrackLib.DisableTrackCommands)
            {
                TrackLib.TraceLog.WriteLine(TraceLevel.Info,
                        "RetrieveTrackHeadersCmd {0} {1} not executed", _QueryType, _Key);

                return null;
            }

            TrackLib.TraceLog.WriteLine(TraceLevel.Info,
                        "RetrieveTrackHeadersCmd {0} {1}", _QueryType, _Key);

            Predicate<ITrack> pred = null;

            switch (_QueryType)
            {
                case TrackQueryType.ID:
                // This path returns a single STrack, not an array, so callers get a different
                // result type depending on the query.
                Guid id = (Guid)_Key;
                ITrack t = NavSpace.TrackLib.Find(id);
                return new STrack(t);

                case TrackQueryType.Display:
                    pred =
                        delegate(ITrack t1)
                        {
                            return t1.Display;
                        }; 
                    break;

                // Only tracks created strictly later than the key are kept; a track created at
                // exactly that instant is left out.
                case TrackQueryType.CreatedAfter:
                    DateTime since = (DateTime)_Key;
                    pred = delegate(ITrack t1)
                        {
                            return t1.TimeCreated > since;
                        };
                    break;
            }


            // A query type without a case above leaves pred null, so every track is copied.
            int count = NavSpace.TrackLib.Count;
            List<STrack> list = new List<STrack>(count);
            foreach (ITrack track in NavSpace.TrackLib)
            {
                if ((pred == null)|| pred(track))
                {
                    STrack trackSnapshot = new STrack(track);
                    list.Add(trackSnapshot);
                }
            }
            return list.ToArray();
        }
    }
}
