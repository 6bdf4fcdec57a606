using System;
using System.Threading;
using log4net;

namespace SoldaTix
{
    public static class ThreadUtils
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ThreadUtils));

        /// <summary>
        /// Runs the action up to the given number of times, waiting between tries while it throws;
        /// the exception of the last try reaches the caller.
        /// </summary>
        public static void RunActionWaitIfException(Action action, int numberOfTries, int waitMilliseconds)
        {
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    action();
                    return;
                }
                catch (Exception ex) when (attempt < numberOfTries)
                {
                    Log.WarnFormat("Attempt {0} of {1} failed, retrying in {2} ms: {3}", attempt, numberOfTries, waitMilliseconds, ex.Message);
                    Thread.Sleep(waitMilliseconds);
                }
            }
        }
    }
}
