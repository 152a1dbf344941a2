using Torrimex.Navsuite.Geo;

namespace Torrimex.Navsuite.VoyageControl
{
    /// <summary>
    /// The voyage's track recording.
    /// </summary>
    public partial class Voyage
    {
        #region Track recording
        private ITrack _Track;
        private bool _TrackRecordingEnabled;

        /// <summary>
        /// The track being recorded, or null.
        /// </summary>
        public ITrack Track
        {
            get { return _Track; }
            set { _Track = value; }
        }

        public bool TrackRecordingEnabled
        {
            get { return _TrackRecordingEnabled; }
            set { _TrackRecordingEnabled = value; }
        }

        /// <summary>
        /// Adds the vessel's position, depth, water temperature, ground speed and the UTC time
        /// to the current track as a point of the given cause, and saves it.
        /// </summary>
        public void SubmitCurrentPosition(TrackPointCause cause)
        {
            if (_Track == null)
                return;

            IVessel vessel = _NavSpace.Vessel;
            ITrackPoint tp = _NavSpace.TrackFactory.CreateTrackPoint(cause, vessel.Position,
                vessel.DepthBelowWater, vessel.WaterTemperature, vessel.GroundVector.Speed,
                Common.DateTimeProvider.NSDateTime.Instance.UtcNow);
            _Track.Add(tp);
            Core.Commands.TrackStorageHelper.SaveTrackPoint(_Track, tp);
        }

        /// <summary>
        /// Records the fix when recording is on and the track's filter asks for it.
        /// </summary>
        partial void UpdateTrack(GlobePoint pos)
        {
            if (_TrackRecordingEnabled && _Track != null && _Track.Filter != null && _Track.Filter.Accept(_Track, pos))
                SubmitCurrentPosition(_Track.Count == 0 ? TrackPointCause.TrackStart : TrackPointCause.CrossTrack);
        }
        #endregion
    }
}
