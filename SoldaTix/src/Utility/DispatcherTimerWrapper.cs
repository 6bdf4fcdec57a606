/*
 * Forwards every IDispatcherTimer member to one DispatcherTimer created together with the wrapper.
 */
using System;
using System.Windows.Threading;

namespace SoldaTix.Utility
{
    public class DispatcherTimerWrapper : IDispatcherTimer
    {
        private readonly DispatcherTimer _dispatchTimer;

        public DispatcherTimerWrapper()
        {
            // Created without a dispatcher argument, the timer belongs to the dispatcher of the
            // thread that builds the wrapper, and its Tick handlers run on that thread.
            _dispatchTimer = new DispatcherTimer();
        }

        #region Implementation of IDispatcherTimer

        public void AddTickHandler(EventHandler handler)
        {
            _dispatchTimer.Tick += handler;
        }

        /// <summary>
        /// Removing a handler that was never added has no effect.
        /// </summary>
        public void RemoveTickHandler(EventHandler handler)
        {
            _dispatchTimer.Tick -= handler;
        }

        public TimeSpan Interval
        {
            get { return _dispatchTimer.Interval; }
            set { _dispatchTimer.Interval = value; }
        }


        public void Stop()
        {
            _dispatchTimer.Stop();
        }

        public void Start()
        {
            _dispatchTimer.Start();
        }

        #endregion
    }
}
