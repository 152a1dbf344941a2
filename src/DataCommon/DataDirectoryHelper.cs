/*
 * Works out the folder for one kind of data and creates it. The root is the NAVSUITE_DATA
 * environment variable when set and not empty, otherwise a Data folder in the program's base
 * directory, and the enum value's name is added as a sub-folder.
 */
using System;
using System.IO;

namespace Torrimex.Navsuite.DataCommon
{
    public enum DataType
    {
        Voyage,
        NavPages,
        Internal
    }

    /// <summary>
    /// Data folders: &lt;root&gt;/&lt;DataType&gt;; the root is NAVSUITE_DATA, else "Data" beside the program.
    /// </summary>
    public static class DataDirectoryHelper
    {
        public static string CurrentSchemaCurrentPath(DataType dataType)
        {
            string root = Environment.GetEnvironmentVariable("NAVSUITE_DATA");
            if (string.IsNullOrEmpty(root))
            {
                root = Path.Combine(AppContext.BaseDirectory, "Data");
            }
            string path = Path.Combine(root, dataType.ToString());
            // CreateDirectory does nothing when the folder already exists, so every caller gets a
            // folder that exists, e.g. <base>/Data/Internal.
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
