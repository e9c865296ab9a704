using System;
using System.Diagnostics;

namespace Encore.Logger
{
    /// <summary>
    /// Writes error lines to the trace listeners.
    /// </summary>
    public static class Log
    {
        public static void LogError(string message, Exception ex, Type type)
        {
            Trace.TraceError("{0}: {1} {2}", type, message, ex);
        }

        public static void LogError(string message, Type type)
        {
            LogError(message, null, type);
        }
    }
}
