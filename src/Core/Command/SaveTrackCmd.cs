/*
 * Stores each vessel track in one binary file. SaveTrackHeaderCmd writes a version byte, the
 * color, the creation time, display flags, the distance and a fixed-width name, then records in
 * DataOffset where point data starts. SaveTrackPointCmd appends fixed 21-byte point records after
 * the header. TrackFileFormat reads both layouts back, so its field order and widths must match
 * the writers exactly. LoadTrackDataCmd reads the points into the track in memory, and
 * ExportTrackCmd writes them to an XML file beside the track file. All five commands only log and
 * return null when TrackLib.DisableTrackCommands is set, and each track file they open is closed
 * in a finally block.
 */
using Torrimex.Navsuite.CommandQueue;
using System;
using Torrimex.Navsuite.Geo;
using Torrimex.Navsuite.VoyageControl;
using Torrimex.Navsuite.Common.UnitConversion;
using System.IO;

namespace Torrimex.Navsuite.Core.Commands
{
    /// <summary>
    /// Class to Create new file containing track header information
    /// </summary>
    [Serializable]
    public class SaveTrackHeaderCmd : ICommand
    {
        /// <summary>
        /// The track whose file is written; Execute also updates its DataOffset.
        /// </summary>
        private ITrack _Track;

        public SaveTrackHeaderCmd(ITrack track)
        {
            _Track = track;
        }

        public object Execute()
        {
            // When disabled, the file is not touched and DataOffset keeps its previous value.
            if (TrackLib.DisableTrackCommands) { TrackLib.TraceLog.WriteLine(System.Diagnostics.TraceLevel.Info, "SaveTrackHeaderCmd: {0} not executed", _Track.ID); return null; }
            TrackLib.TraceLog.WriteLine(System.Diagnostics.TraceLevel.Info, "SaveTrackHeaderCmd: {0}", _Track.ID);

            // The header is written from the start of the file, and OpenOrCreate lets this run for
            // a track that has no file yet.
            FileStream fs = NavSpace.TrackLib.OpenTrackFile(_Track, FileMode.OpenOrCreate);

            try
            {

                BinaryWriter bw = new BinaryWriter(fs);

                bw.Write((byte)1); //Write Version number
                bw.Write(_Track.Color);
                
                // The time is stored as whole seconds after UTCTimeDatum in a signed 32-bit int,
                // and the cast drops fractions: 90.7 seconds after the datum is stored as 90.
                // ReadTrackHeader adds the seconds back to the same datum.
                TimeSpan ts = _Track.TimeCreated - Constants.Conversion.UTCTimeDatum;
                bw.Write((int)ts.TotalSeconds);
                
                // Packs two flags into bits, with Display as 1 and ShowDirection as 2, so both set
                // gives 3. ReadTrackHeader tests the same bits on a UInt16.
                short display = (short)((_Track.Display ? 1 : 0) + (_Track.ShowDirection ? 2 : 0));
                

                bw.Write(display);                
                
                #region Write the Track details

                // The distance is stored as whole meters in an unsigned int, and the cast
                // truncates: 1234.9 m becomes 1234.
                bw.Write((uint)_Track.TotalDistance.InMeters);
                // The name takes 40 bytes, whatever its letters, so the points keep their place
                string name = _Track.Name;
                while (System.Text.Encoding.UTF8.GetByteCount(name) > 40) name = name.Substring(0, name.Length - 1);
                // BinaryWriter.Write(string) writes a length prefix and then the UTF-8 bytes.
                // Padding with one-byte spaces by the gap between character count and byte count
                // makes the bytes exactly 40: a 2-character name taking 3 bytes is padded to 39
                // characters, which is 37 spaces plus 3 bytes. Because 40 is below 128, the prefix
                // is a single byte.
                bw.Write(name.PadRight(40 + name.Length - System.Text.Encoding.UTF8.GetByteCount(name)));

                // The position after the name is where the first point record begins.
                // LoadTrackDataCmd seeks here, so this must be read after the last header field is
                // written.
                _Track.DataOffset = fs.Position;                                

                #endregion

                return null;
            }
            finally
            {
                NavSpace.TrackLib.CloseTrackFile(fs);
            }

        }


    }

    /// <summary>
    /// Class to append a track point to a track file
    /// </summary>
    [Serializable]
    public class SaveTrackPointCmd : ICommand
    {
        private ITrack _Track;
        private ITrackPoint _TrackPoint;

        public SaveTrackPointCmd(ITrack track, ITrackPoint tp)
        {
            _Track = track;
            _TrackPoint = tp;
        }

        public object Execute()
        {
            if (TrackLib.DisableTrackCommands) { TrackLib.TraceLog.WriteLine(System.Diagnostics.TraceLevel.Info, "SaveTrackPointCmd: {0} {1} not executed", _Track.ID, _TrackPoint); return null; }
            TrackLib.TraceLog.WriteLine(System.Diagnostics.TraceLevel.Info, "SaveTrackPointCmd: {0} {1}", _Track.ID, _TrackPoint);

            // Append places the record after any existing bytes, so the header must already be in
            // the file for the record to land after it.
            FileStream fs = NavSpace.TrackLib.OpenTrackFile(_Track, FileMode.Append);

            try
            {
                ITrackPoint tp = _TrackPoint;

                BinaryWriter bw = new BinaryWriter(fs);

                #region Write Position

                // Lat and Lon are scaled by the same factor that ReadTrackPoint divides by, then
                // rounded by Convert.ToInt32, which throws OverflowException if the product is
                // outside the Int32 range.
                bw.Write(Convert.ToInt32(tp.Position.Lat * 683565275.5764316));
                bw.Write(Convert.ToInt32(tp.Position.Lon * 683565275.5764316));

                #endregion

                // Uses the same whole-seconds-after-UTCTimeDatum encoding as the header.
                TimeSpan ts = tp.TimeCreated - Constants.Conversion.UTCTimeDatum;
                bw.Write((int)ts.TotalSeconds);

                // Cause takes one byte, and ReadTrackPoint casts it back to TrackPointCause.
                bw.Write((byte)tp.Cause);

                #region Write Depth

                int depth;
                // A known depth is stored in centimeters, so 3.5 m becomes 350. int.MinValue is
                // the marker that ReadTrackPoint turns back into Depth.Unknown.
                if (tp.Depth.IsUnknown())
                    depth = int.MinValue;
                else
                    depth = Convert.ToInt32(100 * tp.Depth.InMeters);  // Note that a Track point depth can be +/- 21474836m - more than enough for any vessel

                bw.Write(depth);
                
                #endregion


                #region Write Temperature

                short temp;
                // A known temperature is stored in hundredths of a degree Celsius, so 18.25
                // becomes 1825. Convert.ToInt16 throws OverflowException beyond ±327.67. The value
                // -27300 is the unknown marker that ReadTrackPoint tests for.
                if (tp.WaterTemperature.IsUnknown())
                    temp = -27300;
                else
                    temp = Convert.ToInt16(100 * tp.WaterTemperature.InCelsius); // Note that a Track point temperature can be +/- 32x1000 = =/-327 Degrees Celsius (more than enough for any vessel)


                bw.Write(temp);

                #endregion

                // Speed is stored in hundredths of a knot and has no unknown marker. The record
                // ends here at 4+4+4+1+4+2+2 = 21 bytes, the size ReadTrackHeader divides by to
                // count points.
                bw.Write(Convert.ToInt16(100 * tp.Speed.InKnots));  // Note that a Track point Speed can be +/- 327 knots (more than enough for any vessel)

                return null;
            }
            finally
            {
                NavSpace.TrackLib.CloseTrackFile(fs);
            }

        }


    }

    /// <summary>
    /// Command to load track data into a track header
    /// </summary>
    [Serializable]
    public class LoadTrackDataCmd : ICommand
    {
        /// <summary>
        /// Its DataOffset must already be set, since Execute seeks there.
        /// </summary>
        private ITrack _Track;  //Should not be null

        public LoadTrackDataCmd(ITrack track)
        {
            _Track = track;
        }

        public object Execute()
        {
            if (TrackLib.DisableTrackCommands) { TrackLib.TraceLog.WriteLine(System.Diagnostics.TraceLevel.Info, "LoadTrackDataCmd {0} not executed", _Track.ID); return null; }
            TrackLib.TraceLog.WriteLine(System.Diagnostics.TraceLevel.Info, "LoadTrackDataCmd {0}", _Track.ID);

            // Points are cleared before the file is opened, so if the open throws, the track is
            // left empty and IsDataLoaded is not set.
            _Track.Clear();


            FileStream fs = NavSpace.TrackLib.OpenTrackFile(_Track, FileMode.Open);//Throws exception
            try
            {
                long fsl = fs.Length;
                // Skips the header by seeking to DataOffset, which SaveTrackHeaderCmd or
                // ReadTrackHeader set.
                fs.Position = _Track.DataOffset;
                BinaryReader br = new BinaryReader(fs);

                // Reads whole 21-byte records until the end of the file. A trailing partial record
                // makes BinaryReader throw EndOfStreamException, which leaves IsDataLoaded unset
                // while finally still closes the file.
                while (fs.Position < fsl) //Load all track points
                {
                    ITrackPoint trackPoint = TrackFileFormat.ReadTrackPoint(br);

                    _Track.Add(trackPoint);
                }

                // Set only after every record has been added.
                _Track.IsDataLoaded = true;

                return null;
            }
            finally
            {
                NavSpace.TrackLib.CloseTrackFile(fs);
            }

        }

    }

    /// <summary>
    /// A Command to export a given track to an .xml file
    /// </summary>
    public class ExportTrackCmd : ICommand
    {
        private Guid _TrackID;

        public ExportTrackCmd(Guid trackID)
        {
            _TrackID = trackID;
        }

        public object Execute()
        {
            if (TrackLib.DisableTrackCommands) { TrackLib.TraceLog.WriteLine(System.Diagnostics.TraceLevel.Info, "ExportTrackCmd: {0} not executed", _TrackID); return null; }
            TrackLib.TraceLog.WriteLine(System.Diagnostics.TraceLevel.Info, "ExportTrackCmd: {0}", _TrackID);

            // The track is looked up by ID to locate its file.
            ITrack track = NavSpace.TrackLib.Find(_TrackID);
            FileStream fs = NavSpace.TrackLib.OpenTrackFile(track, FileMode.Open);
            System.Xml.XmlWriter xw;
            try
            {
                // The XML goes to the track file's path with an .xml extension. If creating the
                // writer fails, the track file is closed here, because the later finally block has
                // not yet been entered.
                xw = System.Xml.XmlWriter.Create(Path.ChangeExtension(fs.Name, ".xml"));
            }
            catch
            {
                NavSpace.TrackLib.CloseTrackFile(fs);
                throw;
            }

            xw.WriteStartDocument();
            xw.WriteStartElement("Track");

            try
            {
                long fsl = fs.Length;
                BinaryReader br = new BinaryReader(fs);

                // This is the version byte written by SaveTrackHeaderCmd, and ReadTrackHeader
                // expects the reader to be already past it. For any other version the Track
                // element gets no attributes and no points.
                int version = br.ReadByte();
                if (version == 1)
                {

                    // GlobePoint.Zero and a null filter are passed because only the parsed header
                    // fields are used here. The reader is left at the first point record, which is
                    // where the loop below starts.
                    ITrack header = TrackFileFormat.ReadTrackHeader(br, GlobePoint.Zero, null);


                    xw.WriteAttributeString("ID", _TrackID.ToString("D"));
                    xw.WriteAttributeString("Version", "1");

                    xw.WriteAttributeString("Name", header.Name);
                    xw.WriteAttributeString("TimeCreated", header.TimeCreated.ToString("yyyy-MM-dd HH:mm:ss"));
                    xw.WriteAttributeString("Display", header.Display.ToString());
                    xw.WriteAttributeString("ShowDirection", header.ShowDirection.ToString());
                    xw.WriteAttributeString("TotalDistance", header.TotalDistance.ToString());


                    while (fs.Position < fsl) //Load all track points
                    {
                        ITrackPoint trackPoint = TrackFileFormat.ReadTrackPoint(br);

                        xw.WriteStartElement("TrackPoint");
                        GlobePoint gp = trackPoint.Position;

                        xw.WriteAttributeString("Lat", string.Format(NauticalFormatProvider.Instance, "{0:ns.Latitude}", gp.LatDeg));
                        xw.WriteAttributeString("Lon", string.Format(NauticalFormatProvider.Instance, "{0:ns.Longitude}", gp.LonDeg));
                        xw.WriteAttributeString("TimeCreated", trackPoint.TimeCreated.ToString("yyyy-MM-dd HH:mm:ss"));
                        xw.WriteAttributeString("Cause", trackPoint.Cause.ToString());
                        // Speed is given to the format provider in meters per second. Depth and
                        // temperature are omitted when they equal the Unknown values that
                        // ReadTrackPoint produces from the stored markers.
                        xw.WriteAttributeString("Speed",
                          string.Format(NauticalFormatProvider.Instance, "{0:ns.Speed.+u[0.0]}", trackPoint.Speed.InMetersPerSecond));
                        if (!trackPoint.Depth.Equals(Depth.Unknown))
                        {
                            xw.WriteAttributeString("Depth",
                              string.Format(NauticalFormatProvider.Instance, "{0:ns.Depth.+u[0.0]}", trackPoint.Depth.InMeters));
                        }
                        if (!trackPoint.WaterTemperature.Equals(Temperature.Unknown))
                        {
                            xw.WriteAttributeString("WaterTemperature",
                              string.Format(NauticalFormatProvider.Instance, "{0:ns.Temperature.+u[0.0]}", trackPoint.WaterTemperature.InCelsius));
                        }

                        xw.WriteEndElement();
                    }

                }


                return null;
            }
            finally
            {
                // Runs even when reading throws, so the track file is closed and the XML is still
                // completed with the Track element closed.
                NavSpace.TrackLib.CloseTrackFile(fs);
                
                xw.WriteEndElement();
                xw.WriteEndDocument();
                xw.Close();
            }

        }
    }

    /// <summary>
    /// Deletes the files in one folder whose names match a wildcard pattern.
    /// </summary>
    public class DeleteFilesCmd : ICommand
    {
        private string _Folder;
        private string _Pattern;

        public DeleteFilesCmd(string folder, string pattern)
        {
            _Folder = folder;
            _Pattern = pattern;
        }

        public object Execute()
        {

            if (TrackLib.DisableTrackCommands) { TrackLib.TraceLog.WriteLine(System.Diagnostics.TraceLevel.Info, "DeleteFilesCmd: {0} {1} not executed", _Folder, _Pattern); return null; }
            TrackLib.TraceLog.WriteLine(System.Diagnostics.TraceLevel.Info, "DeleteFilesCmd: {0} {1}", _Folder, _Pattern);

            DirectoryInfo di = new DirectoryInfo(_Folder);
            // GetFiles(pattern) searches only the top folder, not subfolders. A missing folder
            // throws DirectoryNotFoundException before anything is deleted.
            FileInfo[] fi = di.GetFiles(_Pattern);            

            NavSpace.TrackLib.DeleteFiles(fi);

            return null;
        }
    }

    /// <summary>
    /// A serializable copy of a track's header values, without its points. TotalCount is taken from
    /// track.Count.
    /// </summary>
    [Serializable]
    public struct STrack
    {
        public Guid ID;
        public DateTime TimeCreated;
        public string Name;
        public int TotalCount;
        public Distance TotalDistance;
        public bool Display;
        public bool ShowDirection;

        public STrack(ITrack track)
        {
            ID = track.ID;
            Name = track.Name;
            TimeCreated = track.TimeCreated;
            TotalCount = track.Count;
            TotalDistance = track.TotalDistance;
            Display = track.Display;
            ShowDirection = track.ShowDirection;
        }
    }

    /// <summary>
    /// Static class that provides reading and writing functions for track binary files
    /// </summary>
    static class TrackFileFormat
    {
        /// <summary>
        /// Reads the fields in the order SaveTrackHeaderCmd writes them after the version byte, so
        /// the caller must have consumed that byte. The new track comes from TrackFactory with the
        /// given pos and filter, and its points are not loaded.
        /// </summary>
        internal static ITrack ReadTrackHeader(BinaryReader br, GlobePoint pos, ITrackFilter filter)
        {
            byte color = br.ReadByte();

            int timeCreated = br.ReadInt32();
            DateTime dt = Constants.Conversion.UTCTimeDatum.AddSeconds(timeCreated);

            UInt16 display = br.ReadUInt16();

            
            UInt32 totalDistance = br.ReadUInt32();
            Distance dist = Distance.Meters(totalDistance);

            // Trim removes the padding spaces added on save, and it also removes any leading or
            // trailing spaces of the name itself.
            string name = br.ReadString().Trim();

            long dataOffset = br.BaseStream.Position;

            // The remaining bytes divided by the 21-byte record size gives the point count: 105
            // bytes after the header gives 5. Integer division ignores a partial record.
            int count = (int)((br.BaseStream.Length - dataOffset) / 21);

            ITrack track = NavSpace.TrackFactory.CreateTrack(pos, filter); 
            
            track.Name = name;
            track.TimeCreated = dt;
            track.Count = count;
            track.TotalDistance = dist;
            track.Color = color;
            track.Display = (display & 1) != 0;
            track.ShowDirection = (display & 2) != 0;
            track.DataOffset = dataOffset;

            return track;
        }


        internal static ITrackPoint ReadTrackPoint(BinaryReader br)
        {


            #region Read Position

            int lat = br.ReadInt32();
            int lon = br.ReadInt32();
                        
            // Divides by the factor SaveTrackPointCmd multiplied by.
            GlobePoint pos = new GlobePoint(lat/683565275.5764316, lon/683565275.5764316);
            
            #endregion


            int seconds = br.ReadInt32();
            DateTime dt = Constants.Conversion.UTCTimeDatum.AddSeconds(seconds);

            TrackPointCause cause = (TrackPointCause)br.ReadByte();

            #region Read Depth
            const int unknownDepth = int.MinValue;
            int depth = br.ReadInt32();
            // Centimeters become meters, so 350 gives 3.5 m. Only the int.MinValue marker maps to
            // Depth.Unknown.
            Depth d = (depth == unknownDepth) ? Depth.Unknown : Depth.Meters((double)depth / 100);
            #endregion

            #region Read temperature
            const short unknownTemperature = -27300;
            short temp = br.ReadInt16();
            Temperature t = (temp == unknownTemperature) ? Temperature.Unknown : Temperature.Celsius((double)temp / 100);
            #endregion

            // Hundredths of a knot become knots, so 1250 gives 12.5 knots.
            Speed s = Speed.Knots((double)br.ReadInt16() / 100);


            // The reads consume exactly one 21-byte record, which is what lets callers loop on
            // stream position alone.
            return NavSpace.TrackFactory.CreateTrackPoint(cause, pos, d, t, s, dt);

        }

    }


}
