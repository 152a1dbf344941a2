using Torrimex.Navsuite.CommandQueue;
using Torrimex.Navsuite.Geo;
using System;
using Torrimex.Navsuite.VoyageControl;
using Torrimex.Navsuite.SetupProperties;
using System.IO;



namespace Torrimex.Navsuite.Core.Commands
{
  [Serializable]
  public class LoadAllHeadersCmd : ICommand
  {
    public object Execute()
    {
      // When track commands are disabled, the command only logs and returns, leaving the library
      // and voyage untouched.
      if (TrackLib.DisableTrackCommands) { TrackLib.TraceLog.WriteLine(System.Diagnostics.TraceLevel.Info, "LoadAllHeadersCmd not executed"); return null; }
      TrackLib.TraceLog.WriteLine(System.Diagnostics.TraceLevel.Info, "LoadAllHeadersCmd");
      

      ITrackFilter filter = NavSpace.TrackFilterFactory.CreateTrackFilter("XTD", Navsuite.Geo.Distance.Meters(10));
      GlobePoint vpos = NavSpace.Vessel.Position;

      DirectoryInfo di = new DirectoryInfo(NavSpace.TrackLib.Folder);
      FileInfo[] fi = di.GetFiles(TrackLib.TrackFileSearch);
      foreach (FileInfo f in fi)
      {
        FileStream fs = f.OpenRead();
        try
        {

          // ReadByte returns -1 on an empty file, so empty files and any version other than 1 are
          // skipped and never added.
          int version = fs.ReadByte();
          if (version == 1)
          {

            ITrack track = TrackFileFormat.ReadTrackHeader(new BinaryReader(fs), vpos, filter);
                       
            // The file name must be a Guid; otherwise the constructor throws, and the finally
            // still closes the stream.
            string trackID = Path.GetFileNameWithoutExtension(f.Name);
            track.ID = new Guid(trackID);
            

            NavSpace.TrackLib.Add(track);
          }

        }
        finally
        {
          NavSpace.TrackLib.CloseTrackFile(fs);
        }
      }

      fi = di.GetFiles(TrackLib.CurrentTrackFileSearch); //current tracks
      // More than one current file cannot be resolved, so all are cleared and the folder is listed
      // again.
      if (fi.Length > 1)
      {
        TrackStorageHelper.SetNoneCurrent();
        fi = di.GetFiles(TrackLib.CurrentTrackFileSearch); //none is current now
      }
     
       
      if (fi.Length == 0) //No current track file exists
      {
        if (GlobalProperties.Instance.TracksRecordVesselTracks)
        {
          // Start a new track
          TrackCmd cmd = new TrackCmd(TrackAction.StartNew);
          cmd.Execute();
        }

      }
      else if (fi.Length != 0)
      {
        
        string trackid = Path.GetFileNameWithoutExtension(fi[0].Name);


        //Use the voyage track as the track being recorded and enable track recording
        if (GlobalProperties.Instance.TracksRecordVesselTracks)
        {
          VoyageControl.Voyage voy = NavSpace.Vessel.Voyage;
          Guid trackGuid = new Guid(trackid);
          voy.Track = NavSpace.TrackLib.Find(trackGuid);

          voy.TrackRecordingEnabled = true;
        }
        else //if the track is not recorded then it shouldnt be used as the current track
        {
          // Without recording, the file is demoted so a later load does not treat it as current.
          TrackStorageHelper.SetNoneCurrent();
        }


      }

      return null;
    }
  }
}
