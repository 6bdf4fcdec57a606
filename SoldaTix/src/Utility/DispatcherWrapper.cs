/*
 * Offers three IDispatcherWrapper choices for running a delegate on a WPF dispatcher. One queues
 * work to a dispatcher supplied at construction, one runs the delegate at once on the calling
 * thread's dispatcher, and one queues work to the running application's dispatcher.
 */
using System;
using System.Windows.Threading;

namespace SoldaTix.Utility
{
    public class DispatcherWrapper : IDispatcherWrapper
    {
        private readonly Dispatcher _dispatcher;

        public DispatcherWrapper(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        #region Implementation of IDispatcherWrapper

        public DispatcherOperation BeginInvoke(Delegate method, params object[] args)
        {
            // Queues the delegate and returns at once; the returned operation can be used to wait
            // for it or cancel it.
            return _dispatcher.BeginInvoke(method, args);
        }

        public DispatcherOperation BeginInvoke(Delegate method, DispatcherPriority priority, params object[] args)
        {
            return _dispatcher.BeginInvoke(method, priority, args);
        }

        #endregion
    }

    /// <summary>
    /// Just passes through all the values to the Dispatcher of the Current thread
    /// good for UT's mainly
    /// </summary>
    public class PassThroughDispatcherWrapper : IDispatcherWrapper
    {
        #region Implementation of IDispatcherWrapper

        public DispatcherOperation BeginInvoke(Delegate method, params object[] args)
        {
            // Invoke waits for the delegate to finish before returning. The null result gives
            // callers no operation to track or wait on.
            Dispatcher.CurrentDispatcher.Invoke(method, args);
            return null;
        }

        public DispatcherOperation BeginInvoke(Delegate method, DispatcherPriority priority, params object[] args)
        {
            Dispatcher.CurrentDispatcher.Invoke(method, priority, args);
            return null;
        }

        #endregion
    }

    /// <summary>
    /// Passes through to the Dispatcher of the current Application
    /// </summary>
    public class CurrentApplicationDispatcher : IDispatcherWrapper
    {
        #region Implementation of IDispatcherWrapper

        public DispatcherOperation BeginInvoke(Delegate method, params object[] args)
        {
            // Application.Current is read on every call rather than stored, so each call uses
            // whichever application is current at that moment.
            return System.Windows.Application.Current.Dispatcher.BeginInvoke(method, args);
        }

        public DispatcherOperation BeginInvoke(Delegate method, DispatcherPriority priority, params object[] args)
        {
            return System.Windows.Application.Current.Dispatcher.BeginInvoke(method, priority, args);
        }

        #endregion
    }
}
