/*
 * Tracks raised alarms in one process-wide instance. Raising stores the alarm's arguments under
 * its id, clearing removes the entry, and both log a warning through the trace filter. IsRaised
 * and GetAlarmArgs read the same lock-guarded dictionary. GetUserAlarm reads the alarm's Delay
 * from the cached alarm configuration and wraps it in a new delay clock that starts counting when
 * it is created.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using Torrimex.Navsuite.DataCaching;
using Torrimex.Navsuite.Logging;

namespace Torrimex.Navsuite.AlarmManagement
{
    /// <summary>
    /// Delay clock of a user alarm.
    /// </summary>
    public interface IUserAlarmDelayControl
    {
        /// <summary>Seconds.</summary>
        int Delay { get; }

        /// <summary>True once Delay seconds have passed since ResetCondition().</summary>
        bool DelayConditionMet();

        void ResetCondition();
    }

    /// <summary>
    /// Keeps which alarms are raised (with their arguments); each change is logged.
    /// </summary>
    public class AlarmManager
    {
        #region Private members
        private static readonly AlarmManager _Instance = new AlarmManager();
        /// <summary>
        /// Maps each raised alarm's id to its arguments; IsRaised reports whether a key is present,
        /// and every access locks this dictionary.
        /// </summary>
        private readonly Dictionary<string, string[]> _Raised = new Dictionary<string, string[]>();
        #endregion

        private AlarmManager()
        {
        }

        public static AlarmManager Instance
        {
            get { return _Instance; }
        }

        #region Public methods
        public void RaiseAlarm(string id)
        {
            RaiseAlarm(id, new string[0]);
        }

        public void RaiseAlarm(string id, string[] args)
        {
            lock (_Raised)
            {
                // Raising an id that is already raised replaces its arguments instead of adding a
                // second entry. Null arguments are stored as an empty array, so GetAlarmArgs
                // returns null only for an alarm that is not raised.
                _Raised[id] = args ?? new string[0];
            }
            // Logged outside the lock, on every raise, repeats included.
            TraceLogFilter.Default.WriteLine(TraceLevel.Warning, "Alarm raised: {0} {1}", id, string.Join(", ", args ?? new string[0]));
        }

        public void ClearAlarm(string id)
        {
            bool cleared;
            lock (_Raised)
            {
                cleared = _Raised.Remove(id);
            }
            // Only an actual removal is logged, so clearing an alarm that is not raised writes
            // nothing.
            if (cleared)
            {
                TraceLogFilter.Default.WriteLine(TraceLevel.Warning, "Alarm cleared: {0}", id);
            }
        }

        public bool IsRaised(string id)
        {
            return GetAlarmArgs(id) != null;
        }

        /// <summary>
        /// Arguments of a raised alarm; null when not raised.
        /// </summary>
        public string[] GetAlarmArgs(string id)
        {
            lock (_Raised)
            {
                string[] args;
                return _Raised.TryGetValue(id, out args) ? args : null;
            }
        }

        /// <summary>
        /// Delay clock of the alarm; its Delay comes from the AlarmConfiguration row (0 without one).
        /// </summary>
        public IUserAlarmDelayControl GetUserAlarm(string id)
        {
            // Delay keeps its default of 0 unless Access sets it, and each call returns a new
            // clock whose start is its construction time.
            DelayReader reader = new DelayReader(id);
            DataCache.Instance.AccessDataCache(reader);
            return new UserAlarm(reader.Delay);
        }
        #endregion

        #region Private classes
        private class DelayReader : DataCacheAccessor
        {
            private readonly string _ID;
            public int Delay;

            public DelayReader(string id)
                : base(typeof(Data.GlobalData.AlarmConfiguration).FullName)
            {
                _ID = id;
            }

            public override void Access(DataSet dataSet)
            {
                // Find searches by the table's primary key, so the id is matched against the Name
                // column.
                DataRow row = dataSet.Tables["Alarm"].Rows.Find(_ID);
                // A missing row or a DBNull Delay gives 0, which makes DelayConditionMet true at
                // once.
                Delay = (row == null || row.IsNull("Delay")) ? 0 : Convert.ToInt32(row["Delay"]);
            }
        }

        private class UserAlarm : IUserAlarmDelayControl
        {
            private readonly int _Delay;
            private DateTime _Start = DateTime.UtcNow;

            public UserAlarm(int delay)
            {
                _Delay = delay;
            }

            public int Delay
            {
                get { return _Delay; }
            }

            public bool DelayConditionMet()
            {
                // For example, with Delay 30 and a reset at second 100, this returns false until
                // second 130 and true from then on.
                return (DateTime.UtcNow - _Start).TotalSeconds >= _Delay;
            }

            public void ResetCondition()
            {
                _Start = DateTime.UtcNow;
            }
        }
        #endregion
    }
}
