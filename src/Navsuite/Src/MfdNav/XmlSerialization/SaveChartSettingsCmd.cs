/*
 * Writes the settings bytes to <ID>.xml in the NavPages data folder, the same name
 * LoadChartSettingsCmd reads, replacing any existing file.
 */
using System;
using System.IO;
using Torrimex.Navsuite.CommandQueue;
using Torrimex.Navsuite.DataCommon;

namespace Torrimex.Navsuite.Core.Commands
{
    [Serializable()]
    public class SaveChartSettingsCmd : ICommand
    {
        /// <summary>
        /// Internal so that SaveAndPublishChartSettingsCmd can put the ID in its event.
        /// </summary>
        internal readonly string ID;
        private readonly byte[] _Settings;

        public SaveChartSettingsCmd(string id, byte[] settings)
        {
            ID = id;
            _Settings = settings;
        }

        public object Execute()
        {
            // save chart settings
            var fileName = Path.GetFileName(ID) + ".xml";
            var fullName = Path.Combine(DataDirectoryHelper.CurrentSchemaCurrentPath(DataType.NavPages), fileName);
            // Unlike loading, write errors are not caught and reach the caller.
            File.WriteAllBytes(fullName, _Settings);
            return null;
        }
    }
}
