using System;
using System.Diagnostics;
using Torrimex.Navsuite.Logging;

namespace Torrimex.Toolkit.ExceptionManagement
{
    /// <summary>
    /// Reports exceptions that are caught and not rethrown.
    /// </summary>
    public static class ExceptionManager
    {
        public static void Publish(Exception exception)
        {
            TraceLogFilter.Default.WriteLine(TraceLevel.Error, "Exception: {0}", exception);
        }
    }
}
