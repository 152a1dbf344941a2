using System.Data;

namespace Torrimex.Navsuite.Data.GlobalData
{
    /// <summary>
    /// Alarm settings: table Alarm (Name primary key, AlarmOn Y/N, Delay in seconds).
    /// </summary>
    public class AlarmConfiguration : DataSet
    {
        public AlarmConfiguration()
            : base("AlarmConfiguration")
        {
            DataTable alarm = Tables.Add("Alarm");
            DataColumn name = alarm.Columns.Add("Name", typeof(string));
            alarm.Columns.Add("AlarmOn", typeof(string)).DefaultValue = "Y";
            alarm.Columns.Add("Delay", typeof(int)).DefaultValue = 0;
            alarm.PrimaryKey = new DataColumn[] { name };
        }
    }
}
