/*
 * Two interfaces: one queues a delegate on a WPF dispatcher, optionally at a given priority, and
 * returns its DispatcherOperation; the other covers a timer's tick handlers, interval, start and
 * stop.
 */
using System;
using System.Windows.Threading;

namespace SoldaTix.Utility
{
    public interface IDispatcherWrapper
    {
        DispatcherOperation BeginInvoke(Delegate method, params object[] args);

        DispatcherOperation BeginInvoke(Delegate method, DispatcherPriority priority, params object[] args);
    }

    public interface IDispatcherTimer
    {
        void AddTickHandler(EventHandler handler);

        void RemoveTickHandler(EventHandler handler);

        TimeSpan Interval { get; set; }

        void Stop();

        void Start();
    }
}
