/*
 * Reads a chart settings file by ID from the NavPages data folder and returns its bytes. It
 * returns null if the file is absent or if any error occurs.
 */
using System;
using System.IO;
using Torrimex.Navsuite.CommandQueue;
using Torrimex.Navsuite.DataCommon;

namespace Torrimex.Navsuite.Core.Commands
{
    [Serializable()]
    public class LoadChartSettingsCmd : ICommand
    {
        private string _ID;

        public LoadChartSettingsCmd(string id)
        {
            _ID = id;
        }

        public object Execute()
        {
            try
            {
                // Only the last path segment is kept: for example, "a\b\chart1" becomes
                // chart1.xml.
                var fileName = Path.GetFileName(_ID) + ".xml";
                var fullName = Path.Combine(DataDirectoryHelper.CurrentSchemaCurrentPath(DataType.NavPages), fileName);
                if (!File.Exists(fullName))
                    return null;
                return File.ReadAllBytes(fullName);
            }
            catch
            {
                return null;
            }
        }
    }
}
