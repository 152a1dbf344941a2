using System;
using System.Collections;
using System.Data;
using System.IO;
using Torrimex.Navsuite.DataCommon;

namespace Torrimex.Navsuite.DataCaching
{
    /// <summary>
    /// Reads or changes one data set (named by its type's full name).
    /// </summary>
    public abstract class DataCacheAccessor
    {
        private readonly string _DataSetTypeName;

        protected DataCacheAccessor(string dataSetTypeName)
        {
            _DataSetTypeName = dataSetTypeName;
        }

        public string DataSetTypeName
        {
            get { return _DataSetTypeName; }
        }

        public abstract void Access(DataSet dataSet);
    }

    /// <summary>
    /// Sets the given columns of the row with the key, adding the row when missing.
    /// </summary>
    public class UpdateRowAccessor : DataCacheAccessor
    {
        private readonly string _Table;
        private readonly object[] _Key;
        private readonly IDictionary _Values;

        public UpdateRowAccessor(string dataSetTypeName, string table, object[] key, IDictionary values)
            : base(dataSetTypeName)
        {
            _Table = table;
            _Key = key;
            _Values = values;
        }

        public override void Access(DataSet dataSet)
        {
            DataTable table = dataSet.Tables[_Table];
            DataRow row = table.Rows.Find(_Key);
            bool added = (row == null);
            if (added)
            {
                row = table.NewRow();
                for (int i = 0; i < _Key.Length; i++)
                {
                    row[table.PrimaryKey[i]] = _Key[i];
                }
            }
            foreach (DictionaryEntry entry in _Values)
            {
                row[(string)entry.Key] = entry.Value ?? DBNull.Value;
            }
            if (added)
            {
                table.Rows.Add(row);
            }
        }
    }

    /// <summary>
    /// Data sets kept as XML files (&lt;type name&gt;.xml) in the Internal data folder.
    /// </summary>
    public class DataCache
    {
        private static readonly DataCache _Instance = new DataCache();
        private readonly object _Lock = new object();

        private DataCache()
        {
        }

        public static DataCache Instance
        {
            get { return _Instance; }
        }

        /// <summary>
        /// Reads the accessor's data set (new when there is no file), hands it over, writes it back.
        /// </summary>
        public void AccessDataCache(DataCacheAccessor accessor)
        {
            lock (_Lock)
            {
                Type type = Type.GetType(accessor.DataSetTypeName, true);
                DataSet dataSet = (DataSet)Activator.CreateInstance(type);
                string file = Path.Combine(DataDirectoryHelper.CurrentSchemaCurrentPath(DataType.Internal), type.Name + ".xml");
                if (File.Exists(file))
                {
                    dataSet.ReadXml(file);
                }
                accessor.Access(dataSet);
                dataSet.WriteXml(file);
            }
        }
    }
}
