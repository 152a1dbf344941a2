using System;
using System.Collections;
using System.IO;
using Torrimex.Navsuite.Common;
using Torrimex.Navsuite.DataCommon;
using Torrimex.Navsuite.EventMediator;
using Torrimex.Navsuite.EventMediatorInterface;
using Torrimex.Navsuite.EventMediatorPublishableEvents;
using Torrimex.Navsuite.Logging;
using Torrimex.Navsuite.SetupProperties;
using Torrimex.Navsuite.TraceLoggingFilters;
using Torrimex.Navsuite.VoyageControl;
using System.Collections.Generic;
using System.Diagnostics;



namespace Torrimex.Navsuite.Core
{
	#region TrackLib
	/// <summary>
	/// Contains all the tracks and manages the creation, access and the datastore of all
	/// tracks for the application.
	/// </summary>
	public class TrackLib : IEnumerable
	{
		#region CONSTANTS
		public static TraceLogFilter TraceLog = TraceLogFilters.Tracks;

		public const int MaxNameLength = 40;
		public const string TrackFileExt = ".trk";
		public const string CurrentTrackFileExt = ".Ctrk";
		public const string TrackFileSearch = "*" + TrackFileExt;
		public const string CurrentTrackFileSearch = "*" + CurrentTrackFileExt;

		public static bool DisableTrackCommands = false;
		#endregion

		[NonSerialized] private Dictionary<Guid, ITrack> _Tracks;
		[NonSerialized] private Hashtable _TrackNames;                      // Key is track name
		[NonSerialized] private string _Folder;                             // Of all track and route files
		private object SyncRoot = new object();

		/// <summary>
		/// Public constructor only for the singleton TheTrack to instantiate.
		/// </summary>
		public TrackLib()
		{
			_Tracks = new Dictionary<Guid, ITrack>();
			_TrackNames = new Hashtable();

			// The data associated with the track library is the same between
			// any data types and configuration. The data directory is always
			// the current data directory.
			_Folder = Path.Combine(
                DataDirectoryHelper.CurrentSchemaCurrentPath(DataType.Internal),
				"Tracks");

			if (!Directory.Exists(_Folder))
				Directory.CreateDirectory(_Folder);

			// Subscribing lets CloseTrackLib run when ShutdownStartedEventArgs is published.
			EventMediatorFacade.Subscribe(this);
		}

		[EventHandlerAttribute(typeof(ShutdownStartedEventArgs))]
		public void CloseTrackLib()
		{
			// Records a final Shutdown point on the recording track. Any exception is swallowed so
			// shutdown carries on.
			try
			{
				Vessel vessel = NavSpace.Vessel;
				Voyage voyage = vessel.Voyage;
				if (voyage.TrackRecordingEnabled && voyage.Track != null)
				{
					ITrackPoint tp = NavSpace.TrackFactory.CreateTrackPoint(
                        TrackPointCause.Shutdown,
						vessel.Position,
						vessel.DepthBelowWater,	
						vessel.WaterTemperature,
						vessel.GroundVector.Speed,
						Common.DateTimeProvider.NSDateTime.Instance.UtcNow);
					Commands.TrackStorageHelper.SaveTrackPoint(voyage.Track, tp);
				}
			}
			catch
			{
				// Ignore
			}

		}

		/// <summary>
		/// Subdirectory of the current schema directory in which files are stored.
		/// </summary>
		public string Folder
		{
			get { return _Folder; }
		}

		/// <summary>
		/// Open a track file with the given mode.
		/// </summary>
		/// <param name="track">The track.</param>
		/// <param name="mode">Read or write (FileMode.Open, FileMode.Create, FileMode.OpenOrCreate).</param>
		public FileStream OpenTrackFile(ITrack track, FileMode mode)
		{
			TraceLog.WriteLine(TraceLevel.Verbose, "OpenTrackFile {0}", mode);
			string filename = TrackFileName(track, TrackFileExt);
			// FileMode.Create truncates an existing file, and FileMode.Open throws if the file is
			// absent.
			return new FileStream(filename, mode);
		}

		/// <summary>
		/// Close an open track file.
		/// </summary>
		public void CloseTrackFile(FileStream fs)
		{
			try
			{
				TraceLog.WriteLine(TraceLevel.Verbose, "CloseTrackFile");
				// A null stream is allowed.
				if (fs != null)
					fs.Close();
			}
			catch (IOException)
			{
				// ignore the exception if the file is being accessed by another process
			}
		}

		private string TrackFileName(ITrack track, string ext)
		{
			// The file name comes from the ID, never from Name, so renaming a track never moves
			// its files. The "D" format gives 36 characters, plus the extension, for example 40
			// for ".trk".
			return Path.Combine(_Folder, track.ID.ToString("D")+ext);
		}

		#region Lib & Files
		/// <summary>
		/// Add the track to the library
		/// </summary>
		internal void Add(ITrack track)
		{
			string name;
			int counter = 0;

			lock (SyncRoot)
			{
				name = track.Name;

				// Names are compared case-insensitively through ToUpper. The suffix is always
				// built from the original name, e.g. with "Harbour" and "HARBOUR/0" taken, the
				// result is "Harbour/1".
				while (_TrackNames.ContainsKey (name.ToUpper()))				
				{					
					name = track.Name + "/" + counter;
					++counter;
				}

				// The caller's track is renamed in place when its name was taken.
				track.Name = name;
				
				// Add the track into the 2 collections - Name and Track
				_Tracks[track.ID] = track;
				_TrackNames[track.Name.ToUpper()] = track.ID;
			}

		}

		internal void AddNotify(ITrack track)
		{
			Add(track);

			// Published after Add has released the lock.
			EventMediatorFacade.Publish(new TrackEventArgs(TrackEventType.Created, track.ID, null));
		}

		/// <summary>
		/// Remove a track from the library. Threadsafe
		/// </summary>
		/// <param name="trackID"></param>
		public void Remove(Guid trackID)
		{
			lock (SyncRoot)
			{
				// Find takes SyncRoot again, which is fine because Monitor locks are re-entrant on
				// the same thread.
				ITrack track = this.Find(trackID);

				if (track != null)
				{
					_Tracks.Remove(trackID);
					// Relies on Rename keeping _TrackNames keyed by the current name.
					_TrackNames.Remove(track.Name.ToUpper());
				}
			}
		}

		/// <summary>
		/// Rename a track in the library.
		/// </summary>
		/// <param name="track"></param>
		/// <param name="newName"></param>
		public void Rename(ITrack track, string newName)
		{
			lock (SyncRoot)
			{
				// The comparison is case-sensitive, so a case-only change re-keys to the same
				// entry. The caller must ensure newName is not used by another track, or that
				// track's mapping is overwritten.
				if (track.Name != newName)
				{
					_TrackNames.Remove(track.Name.ToUpper());
					_TrackNames[newName.ToUpper()] = track.ID;

					track.Name = newName;
				}
			}
		}

		// THIS CALL IS BLOCKING!
		/// <summary>
		/// Find a track using its track ID.
		/// </summary>
		/// <param name="id">Track GUID.</param>
		/// <returns>Track instance or null.</returns>
		internal ITrack Find(Guid id)
		{
			ITrack result;

			lock (SyncRoot)
			{
                return _Tracks.TryGetValue(id, out result) ? result : null;
			}
		}


		internal ITrack[] Find(DateTime since)
		{
            List<ITrack> list;
            ITrack[] result;

			lock (SyncRoot)
			{
			    list = new List<ITrack>();
				foreach (ITrack track in _Tracks.Values)
				{
					// The bound is inclusive: a track created exactly at since is returned.
					if (track.TimeCreated >= since)
                        list.Add(track);
				}
                result = list.ToArray();
			}

			return result;
		}

		/// <summary>
		/// Find a track using its track name. Threadsafe.
		/// </summary>
		/// <param name="trackName">Name assigned to the track.</param>
		/// <returns>Track instance or null.</returns>
		internal ITrack Find(string trackName)
		{
			lock (SyncRoot)
			{
				// The Hashtable indexer returns null for a missing key rather than throwing. A
				// null trackName throws.
				object key = _TrackNames[trackName.ToUpper()];
				if (key != null)
				{
                    Guid id = (Guid)key;
					ITrack track;
                    if (_Tracks.TryGetValue(id, out track))
						return track;
				}
				return null;
			}
		}

		/// <summary>
		/// Get the number of tracks in the library. Threadsafe.
		/// </summary>
		internal int Count
		{
			get	
			{
				lock (SyncRoot)
				{
					return _Tracks.Count;
				}
			}
		}

		/// <summary>
		/// Enumerator over a copy of the tracks, taken under the lock.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			lock (SyncRoot)
			{
				// Returns a snapshot, so callers enumerate without holding the lock and later
				// changes do not affect it.
				return new List<ITrack>(_Tracks.Values).GetEnumerator();
			}
		}

		internal void SetCurrent(Guid id)
		{
			// Runs without SyncRoot. Guid.Empty only stops the current track. An unknown ID stops
			// the old track and starts nothing.
			Voyage voyage = NavSpace.Vessel.Voyage;
			ITrack oldCurrentTrack = voyage.Track;

			// Finish up any existing track
			if (oldCurrentTrack != null)
			{
				// The end point is submitted while recording is still on, before the header is
				// saved.
				voyage.SubmitCurrentPosition(TrackPointCause.TrackEndManual);
				voyage.TrackRecordingEnabled = false;
				Commands.TrackStorageHelper.SaveTrackHeader(oldCurrentTrack);

				// Delete the CTrk file
				if (oldCurrentTrack != null)
				{
					DeleteCtrkFile(oldCurrentTrack);
				}

				// The voyage is cleared before StoppedTracking is published, so handlers see no
				// current track.
				voyage.Track = null;
				EventMediatorFacade.Publish(new TrackEventArgs(TrackEventType.StoppedTracking, oldCurrentTrack.ID, null));
				GlobalProperties.Instance.TracksRecordVesselTracks = false;
			}

			// Start a new track only if an ID is given
			if (id == Guid.Empty)
				return;

			ITrack track = this.Find(id);
			if (track != null)
			{
				track.Display = true;
				voyage.Track = track;
				voyage.TrackRecordingEnabled = true;
				EventMediatorFacade.Publish(new TrackEventArgs(TrackEventType.StartedTracking, id, null));
				GlobalProperties.Instance.TracksRecordVesselTracks = true;

				// Create the file .Ctrk to indicate the track is started
				string path = TrackFileName(track, CurrentTrackFileExt);
				try
				{
					// The empty .Ctrk file marks the track as in progress. The stream File.Create
					// returns is closed at once so the file is not left locked. A failure here
					// still leaves tracking started.
					File.Create(path).Close();
				}
				catch
				{
					// ignore errors
				}
			}
		}
        #endregion Lib & Files

		/// <summary>
		/// Given the track name, truncate after 40 characters. This is an ECN 2124 fix
		/// so that the track name and the whole path including the path to the file
		/// should not exceed 127 characters.
		/// </summary>
		/// <param name="name"></param>
		public static string TruncateTrackName(string name)
		{
			// Example: a 45-character name becomes its first 37 characters plus "...", which is
			// 40. A name of exactly 40 characters is unchanged, and a null name throws.
			if (name.Length > MaxNameLength)
				name = name.Substring(0, MaxNameLength - 3) + "...";

			return name;
		}


#region NUnit Test methods
		internal void Delete(Guid id)
		{
			ITrack track = this.Find(id);
			if (track != null)
			{
				// Stops recording first so the voyage no longer refers to the track when it is
				// removed.
				if (NavSpace.Vessel.Voyage.Track == track)
					SetCurrent(Guid.Empty);
				Remove(id);
				File.Delete(TrackFileName(track, TrackFileExt));
                // Ensure CTRK file is deleted if it exists
                DeleteCtrkFile(track);
				EventMediatorFacade.Publish(new TrackEventArgs(TrackEventType.Deleted, id, null));
			}
		}

        internal void DeleteCtrkFile(ITrack track)
        {
            string path = TrackFileName(track, CurrentTrackFileExt);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

		internal void DeleteFiles(FileInfo[] fis)
		{
			// A failure on one file is ignored so the remaining files are still deleted.
			foreach (FileInfo fi in fis)
				if (fi.Exists)
				{
					try 
					{
						fi.Delete(); 
					}
					catch
					{
						// ignore errors
					}
				}
		}

		/// <summary>
		/// Load tracks from the database.
		/// </summary>
		public void Load(ITrackFactory trackFactory)
		{
			Commands.TrackStorageHelper.LoadAllHeaders();
		}
#endregion NUnit Test methods
	}
	#endregion TrackLib

}
