/*
 * Filters trace output by severity. A filter holds a category and a maximum TraceLevel, and
 * WriteLine sends a line to Trace under that category only when its level is not Off and is no
 * more verbose than the filter's.
 */
using System.Diagnostics;

namespace Torrimex.Navsuite.Logging
{
    /// <summary>
    /// Writes to System.Diagnostics.Trace the lines whose level passes the filter.
    /// </summary>
    public class TraceLogFilter
    {
        private static readonly TraceLogFilter _Default = new TraceLogFilter("Navsuite", TraceLevel.Info);

        private readonly string _Category;
        private readonly TraceLevel _Level;

        public TraceLogFilter(string category, TraceLevel level)
        {
            _Category = category;
            _Level = level;
        }

        public static TraceLogFilter Default
        {
            get { return _Default; }
        }

        public void WriteLine(TraceLevel level, string format, params object[] args)
        {
            // TraceLevel runs from Off (0) up to Verbose (4), so an Info filter passes Warning and
            // drops Verbose.
            if (level != TraceLevel.Off && level <= _Level)
            {
                // Without args the format is written as is, so braces in a plain message cannot
                // make string.Format throw.
                Trace.WriteLine(args == null || args.Length == 0 ? format : string.Format(format, args), _Category);
            }
        }
    }
}

namespace Torrimex.Navsuite.TraceLoggingFilters
{
    using Torrimex.Navsuite.Logging;

    /// <summary>
    /// The filters of the product's parts.
    /// </summary>
    public static class TraceLogFilters
    {
        public static readonly TraceLogFilter Tracks = new TraceLogFilter("Tracks", TraceLevel.Info);
    }
}
