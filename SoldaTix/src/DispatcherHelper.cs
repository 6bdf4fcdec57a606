using System;
using System.Windows.Threading;

namespace SoldaTix
{
    /// <summary>
    /// Lets the current thread's dispatcher process its pending work (drawing, input) while the
    /// caller keeps the thread busy.
    /// </summary>
    public static class DispatcherHelper
    {
        private static DispatcherTimer _doEventsTimer;

        public static void DoEvents()
        {
            var frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background,
                new DispatcherOperationCallback(exitFrame => ((DispatcherFrame)exitFrame).Continue = false), frame);
            Dispatcher.PushFrame(frame);
        }

        /// <summary>
        /// Keeps processing pending work every 50 ms until StopDoEventsContinue.
        /// </summary>
        public static void DoEventsContinue()
        {
            StopDoEventsContinue();
            _doEventsTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(50), DispatcherPriority.Background,
                (sender, e) => DoEvents(), Dispatcher.CurrentDispatcher);
            _doEventsTimer.Start();
        }

        public static void StopDoEventsContinue()
        {
            if (_doEventsTimer != null)
            {
                _doEventsTimer.Stop();
                _doEventsTimer = null;
            }
        }
    }
}
