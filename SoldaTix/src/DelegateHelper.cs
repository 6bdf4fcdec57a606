/*
 * Runs delegates of up to four arguments either on the caller's thread or on the thread pool. Each
 * synchronous Invoke overload checks for null and calls the delegate directly, so any exception
 * reaches the caller. Each BeginInvoke overload splits the delegate into its single targets and
 * starts each one asynchronously. A callback then ends each call and logs its failure. The only
 * shared state is the static logger, and no call order is required between the methods.
 */
using System;
using log4net;

namespace SoldaTix
{
    /// <summary>
    /// Utility class for drying up try catch logic for invoking delegates on various threads.
    /// </summary>
    public class DelegateHelper : IDelegateHelper
    {
        /// <summary>
        /// A single static logger shared by all instances; only the BeginInvoke callbacks write to
        /// it.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof (DelegateHelper));

        #region IDelegateHelper Members

        #region Invoke

        public void Invoke(Action del)
        {
            if (del != null)
            {
                // Invoke runs on the calling thread with no try/catch, so exceptions reach the
                // caller; a null delegate is a no-op.
                del();
            }
        }

        /// <summary>
        /// The one-, two- and three-argument overloads follow the same rule: a multicast delegate
        /// runs its targets in order, and the first target that throws stops the ones after it.
        /// </summary>
        public void Invoke<T>(Action<T> del, T param)
        {
            if (del != null)
            {
                del(param);
            }
        }

        public void Invoke<T1, T2>(Action<T1, T2> del, T1 param1, T2 param2)
        {
            if (del != null)
            {
                del(param1, param2);
            }
        }

        public void Invoke<T1, T2, T3>(Action<T1, T2, T3> del, T1 param1, T2 param2, T3 param3)
        {
            if (del != null)
            {
                del(param1, param2, param3);
            }
        }

        /// <summary>
        /// For a multicast Func, the direct call returns only the last target's result. For
        /// example, targets returning 1 and then 2 give 2, and the 1 is discarded.
        /// </summary>
        public TResult Invoke<T1, T2, TResult>(Func<T1, T2, TResult> del, T1 param1, T2 param2)
        {
            if (del != null)
            {
                return del(param1, param2);
            }
            // A null delegate gives default(TResult).
            return default(TResult);
        }

        #endregion

        #region BeginInvoke

        /// <summary>
        /// Returns as soon as every target is queued. It neither waits nor reports errors, so the
        /// caller cannot tell when or whether the delegate finished.
        /// </summary>
        public void BeginInvoke(Action del)
        {
            if (del == null)
            {
                return;
            }
            // The callback ends each call on the thread pool; EndInvoke brings out any exception
            // the delegate threw, which is logged, as no caller waits for the call to end.
            AsyncCallback asyncCallback = ar =>
                                              {
                                                  // AsyncState holds the single target that was passed
                                                  // as the last BeginInvoke argument, because
                                                  // EndInvoke must be called on the same delegate
                                                  // instance that began the call.
                                                  var action = (Action)ar.AsyncState;
                                                  try
                                                  {
                                                      // Any exception the target threw is rethrown here,
                                                      // on the pool thread, rather than to the code that
                                                      // called BeginInvoke.
                                                      action.EndInvoke(ar);
                                                  }
                                                  catch (Exception ex)
                                                  {
                                                      Log.ErrorFormat("Error ending invocation of delegate:{0}{1}",
                                                                      Environment.NewLine, ex);
                                                  }
                                              };
            // Each subscriber of a multicast delegate is started on its own, since asynchronous
            // BeginInvoke works only on a single-target delegate; each one is passed as AsyncState
            // so the callback can end its own call.
            Delegate[] list = del.GetInvocationList();
            // The typed loop variable casts each Delegate in the list to Action. This works
            // because every entry in an Action's invocation list is itself an Action.
            foreach (Action a in list)
            {
                // Targets run concurrently in no set order. With three subscribers, any may finish
                // first, and one failing does not stop the other two, unlike the synchronous
                // Invoke.
                a.BeginInvoke(asyncCallback, a);
            }
        }

        /// <summary>
        /// The same param value is passed to every target, so a mutable reference argument is
        /// shared by targets that may run at the same time.
        /// </summary>
        public void BeginInvoke<T>(Action<T> del, T param)
        {
            if (del == null)
            {
                return;
            }
            // The callback is built inside each overload because its cast of AsyncState needs that
            // overload's type arguments; otherwise it matches the parameterless version.
            AsyncCallback asyncCallback = ar =>
                                              {
                                                  var action = (Action<T>)ar.AsyncState;
                                                  try
                                                  {
                                                      action.EndInvoke(ar);
                                                  }
                                                  catch (Exception ex)
                                                  {
                                                      Log.ErrorFormat("Error ending invocation of delegate:{0}{1}",
                                                                      Environment.NewLine, ex);
                                                  }
                                              };
            Delegate[] list = del.GetInvocationList();
            foreach (Action<T> a in list)
            {
                // In the delegate's BeginInvoke, the arguments come first, then the callback, then
                // the state object.
                a.BeginInvoke(param, asyncCallback, a);
            }
        }

        /// <summary>
        /// Same pattern with two arguments: one callback for all targets, and each target carries
        /// itself as state.
        /// </summary>
        public void BeginInvoke<T1, T2>(Action<T1, T2> del, T1 param1, T2 param2)
        {
            if (del == null)
            {
                return;
            }
            AsyncCallback asyncCallback = ar =>
                                              {
                                                  var action = (Action<T1, T2>)ar.AsyncState;
                                                  try
                                                  {
                                                      action.EndInvoke(ar);
                                                  }
                                                  catch (Exception ex)
                                                  {
                                                      Log.ErrorFormat("Error ending invocation of delegate:{0}{1}",
                                                                      Environment.NewLine, ex);
                                                  }
                                              };
            Delegate[] list = del.GetInvocationList();
            foreach (Action<T1, T2> a in list)
            {
                // Both arguments go unchanged to every target in the list.
                a.BeginInvoke(param1, param2, asyncCallback, a);
            }
        }

        /// <summary>
        /// Same pattern with three arguments.
        /// </summary>
        public void BeginInvoke<T1, T2, T3>(Action<T1, T2, T3> del, T1 param1, T2 param2, T3 param3)
        {
            if (del == null)
            {
                return;
            }
            AsyncCallback asyncCallback = ar =>
                                              {
                                                  var action = (Action<T1, T2, T3>)ar.AsyncState;
                                                  try
                                                  {
                                                      action.EndInvoke(ar);
                                                  }
                                                  catch (Exception ex)
                                                  {
                                                      Log.ErrorFormat("Error ending invocation of delegate:{0}{1}",
                                                                      Environment.NewLine, ex);
                                                  }
                                              };
            Delegate[] list = del.GetInvocationList();
            foreach (Action<T1, T2, T3> a in list)
            {
                a.BeginInvoke(param1, param2, param3, asyncCallback, a);
            }
        }

        /// <summary>
        /// Has no typed synchronous counterpart here; a four-argument delegate can only be run
        /// synchronously through the late-bound Invoke below.
        /// </summary>
        public void BeginInvoke<T1, T2, T3, T4>(Action<T1, T2, T3, T4> del, T1 param1, T2 param2, T3 param3, T4 param4)
        {
            if (del == null)
            {
                return;
            }
            AsyncCallback asyncCallback = ar =>
                                              {
                                                  var action = (Action<T1, T2, T3, T4>)ar.AsyncState;
                                                  try
                                                  {
                                                      action.EndInvoke(ar);
                                                  }
                                                  catch (Exception ex)
                                                  {
                                                      Log.ErrorFormat("Error ending invocation of delegate:{0}{1}",
                                                                      Environment.NewLine, ex);
                                                  }
                                              };
            Delegate[] list = del.GetInvocationList();
            foreach (Action<T1, T2, T3, T4> a in list)
            {
                // Casting the AsyncState to the four-argument Action in the callback matches the
                // target passed here.
                a.BeginInvoke(param1, param2, param3, param4, asyncCallback, a);
            }
        }

        #endregion

        #endregion

        #region Methods

        /// <summary>
        /// Late-bound call; exceptions arrive wrapped in TargetInvocationException, and argument
        /// count or types are checked only when it runs.
        /// </summary>
        public void Invoke(Delegate del, params object[] args)
        {
            // A null delegate is a no-op, as with the typed overloads.
            if (del != null)
            {
                // Arguments are bound by position. Whatever the delegate returns is discarded, and
                // a multicast delegate runs all of its targets.
                del.DynamicInvoke(args);
            }
        }

        #endregion
    }
}
