/*
 * Keeps one stopwatch per integer id in a static dictionary shared by all threads, and every
 * access takes a lock on that dictionary. Reset replaces the id's stopwatch with a newly started
 * one. Trace then logs the message at Info level with the seconds elapsed since then.
 */
using System.Collections.Generic;
using System.Diagnostics;
using log4net;

namespace SoldaTix.Utility
{
    /// <summary>
    /// Named stopwatches for timing log lines: Reset starts one, Trace logs the seconds since.
    /// </summary>
    public static class TimeTracer
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(TimeTracer));
        private static readonly Dictionary<int, Stopwatch> Stopwatches = new Dictionary<int, Stopwatch>();

        public static void Reset(int id = 0)
        {
            lock (Stopwatches)
            {
                Stopwatches[id] = Stopwatch.StartNew();
            }
        }

        public static double GetTraceSeconds(int id = 0)
        {
            lock (Stopwatches)
            {
                Stopwatch stopwatch;
                // An id that was never reset reads 0 seconds, so Trace logs 0.000 rather than
                // failing.
                return Stopwatches.TryGetValue(id, out stopwatch) ? stopwatch.Elapsed.TotalSeconds : 0;
            }
        }

        public static void Trace(string message, int id = 0)
        {
            // An elapsed time of 1.23456 s with message "Loading" logs "Loading (1.235 seconds)".
            Log.InfoFormat("{0} ({1:0.000} seconds)", message, GetTraceSeconds(id));
        }
    }
}
