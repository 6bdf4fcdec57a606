/*
 * Serves as a base for view models: it raises property-change and close-request events, refills
 * observable collections, and runs work on background threads or on the dispatcher of the thread
 * that built the object. The dispatcher is captured once at construction, and every dialog helper
 * marshals its call to the injected message shower through it, so dialogs can be requested from
 * worker threads. The busy indicator and message shower are optional. The show helpers do nothing
 * when the shower is missing, while the yes/no and button prompts throw.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Windows.Threading;
using SoldaTix.MessageDialogs;
using SoldaTix.Utility;
using SoldaTix.BusyIndicator;
using SoldaTix.MessageBox;

namespace SoldaTix.MVVM
{
    public abstract class ViewModelBase : INotifyPropertyChanged, IDisposable, IViewModelBase, IRequestCloseViewModel
    {
        public event GenericEventHandler RequestClose;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Captured from the thread running the constructor, so the view model must be built on the
        /// UI thread; otherwise every Invoke below targets that other thread's dispatcher.
        /// </summary>
        private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;

        protected readonly IBusyIndicator BusyIndicator;
        protected readonly IMessageShower MessageShower;

        protected ViewModelBase(IBusyIndicator busyIndicator, IMessageShower messageShower)
        {
            BusyIndicator = busyIndicator;
            MessageShower = messageShower;
        }

        /// <summary>
        /// Leaves both helpers null, which turns the show helpers into no-ops, skips busy-indicator
        /// updates and makes the yes/no and button prompts throw.
        /// </summary>
        protected ViewModelBase()
        {
            BusyIndicator = null;
            MessageShower = null;
        }

        /// <summary>
        /// Raises RequestClose with no arguments; nothing happens when no handler is attached.
        /// </summary>
        public void FireRequestClose()
        {
            if (RequestClose != null)
                RequestClose();
        }

        /// <summary>
        /// Subclasses release resources by overriding OnDispose; Dispose itself only forwards the
        /// call.
        /// </summary>
        public void Dispose()
        {
            OnDispose();
        }

        /// <summary>
        /// Clears observable collection and updates it with a new list.
        /// </summary>
        /// <param name="collection"></param>
        /// <param name="itemsToAdd"></param>
        protected static void UpdateObservableCollection(ObservableCollection<string> collection, IEnumerable<string> itemsToAdd)
        {
            // Clear raises a reset and each string is then added one at a time, so subscribers see
            // one add per item; a null itemsToAdd leaves the collection empty.
            collection.Clear();
            if (itemsToAdd != null)
                foreach (string s in itemsToAdd)
                    collection.Add(s);
        }

        /// <summary>
        /// Clears observable collection and updates it with a new list.
        /// </summary>
        /// <param name="collection"></param>
        /// <param name="itemsToAdd"></param>
        protected static void UpdateSmartObservableCollection(SmartObservableCollection<string> collection, IEnumerable<string> itemsToAdd)
        {
            collection.Clear();
            if (itemsToAdd != null)
                collection.AddRange(itemsToAdd);
        }


        /// <summary>
        /// Clears observable collection and updates it with a new list.
        /// </summary>
        /// <param name="collection"></param>
        /// <param name="itemsToAdd"></param>
        protected static void UpdateSmartObservableCollection<T>(SmartObservableCollection<T> collection, IEnumerable<T> itemsToAdd)
        {
            collection.Clear();
            if (itemsToAdd != null)
                collection.AddRange(itemsToAdd);
        }

        /// <summary>
        /// CallerMemberName fills in the calling member, so a property setter can call
        /// OnPropertyChanged() with no argument; the method is virtual so subclasses can hook every
        /// notification.
        /// </summary>
        public virtual void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises PropertyChanged for the property that the expression reads, e.g.
        /// OnPropertyChanged(() => Name).
        /// </summary>
        protected void OnPropertyChanged<T>(System.Linq.Expressions.Expression<Func<T>> property)
        {
            // The lambda body must be a plain member access such as () => Name; any other
            // expression makes this cast throw InvalidCastException.
            OnPropertyChanged(((System.Linq.Expressions.MemberExpression)property.Body).Member.Name);
        }

        protected void RunOnDispatcherThread(Action runAction, Action onCompleted = null)
        {
             // Both delegates run synchronously on the captured dispatcher, runAction first, and
             // this call blocks until both have finished.
             _dispatcher.Invoke(runAction);

            if (onCompleted != null)
                _dispatcher.Invoke(onCompleted);
        }

        protected void RunOnNewDispatcherThread(Action runAction, Action onCompleted = null, Action<Exception> onException = null)
        {
            (new Thread(() =>
            {
                // runAction runs on the new thread, and only onCompleted and onException go
                // through the dispatcher. When runAction throws, onCompleted is skipped; with no
                // onException the exception goes no further than this catch.
                try
                {
                    runAction();

                    if (onCompleted != null)
                        _dispatcher.Invoke(onCompleted);
                }
                catch (Exception ex)
                {
                    if (onException != null)
                        _dispatcher.Invoke(onException, ex);
                }
            })
                ).Start();           
        }

        protected void RunOnNewThread(Action runAction, Action onCompleted = null, Action<Exception> onException = null)
        {
            // The indicator is shown on the calling thread before the worker starts, and it is
            // hidden from the worker whether the work succeeds or fails.
            if (BusyIndicator != null)
                BusyIndicator.SetBusyIndicatorVisible(true);

            (new Thread(() =>
                        {
                            try
                            {
                                runAction();
                                if (BusyIndicator != null)
                                    BusyIndicator.SetBusyIndicatorVisible(false);
                            }
                            catch (Exception ex)
                            {
                                if (BusyIndicator != null)
                                    BusyIndicator.SetBusyIndicatorVisible(false);

                                // Without an onException handler the message goes to the error
                                // dialog, which ShowErrorMessage marshals to the dispatcher.
                                if (onException == null)
                                    ShowErrorMessage(ex.Message);
                                else
                                    _dispatcher.Invoke(onException, ex);
                            }

                            // Runs after success and after a handled failure alike, and it runs on
                            // the worker thread rather than through the dispatcher, unlike in
                            // RunOnNewDispatcherThread.
                            if (onCompleted != null)
                                onCompleted();
                        })
            ).Start();
        }

        protected void RunOnNewThreadTest(Action runAction, Action onCompleted = null, Action<Exception> onException = null)
        {
            if (BusyIndicator != null)
                BusyIndicator.SetBusyIndicatorVisible(true);

            (new Thread(() =>
            {
                try
                {
                    // Here runAction itself is sent to the dispatcher and the worker waits for it.
                    // The work therefore runs on the dispatcher thread, while the worker only
                    // drives the busy indicator, the error routing and onCompleted.
                    _dispatcher.Invoke(runAction);

                    if (BusyIndicator != null)
                        BusyIndicator.SetBusyIndicatorVisible(false);
                }
                catch (Exception ex)
                {
                    if (BusyIndicator != null)
                        BusyIndicator.SetBusyIndicatorVisible(false);

                    if (onException == null)
                        ShowErrorMessage(ex.Message);
                    else
                        _dispatcher.Invoke(onException, ex);
                }

                if (onCompleted != null)
                    _dispatcher.Invoke(onCompleted);
            })
            ).Start();
        }

        /// <summary>
        /// Uses the shower's title-and-message form when a title is given, and its message-only
        /// form otherwise.
        /// </summary>
        protected void ShowMessage(String message, String title = null)
        {
            if (MessageShower == null)
                return;

            if (title != null)
                _dispatcher.Invoke(new Action(() => MessageShower.ShowMessage(title, message)));
            else
                _dispatcher.Invoke(new Action(() => MessageShower.ShowMessage(message)));
        }

        protected void ShowError(String message, String details = null, String number = null)
        {
            ShowErrorMessage(message, details, number);
        }

        protected void ShowErrorMessage(String message, String details = null, String number = null)
        {
            if (MessageShower == null)
                return;

            // The most specific overload wins by argument: a number selects the three-argument
            // ShowError even when details is null, so ("Failed", null, "7") passes details as
            // null.
            if (number != null)
                _dispatcher.Invoke(new Action(() => MessageShower.ShowError(message, details, number)));
            else if (details != null)
                _dispatcher.Invoke(new Action(() => MessageShower.ShowError(message, details)));
            else
                _dispatcher.Invoke(new Action(() => MessageShower.ShowError(message)));
        }


        protected void ShowWarning(String message)
        {
            if (MessageShower == null)
                return;

            _dispatcher.Invoke(new Action(() => MessageShower.ShowWarning(message)));
        }

        /// <summary>
        /// Invoke is synchronous, so result already holds the shower's answer when Invoke returns;
        /// No is only the initial value.
        /// </summary>
        protected MessageBoxResult ShowYesNoMessage(String message)
        {
            if (MessageShower == null)
                throw new NullReferenceException("MessageShower");

            var result = MessageBoxResult.No;
            _dispatcher.Invoke(new Action(() => result = MessageShower.ShowYesNoMessage(message)));
            return result;
        }

        protected MessageBoxResult ShowYesNoCancelMessage(String message)
        {
            if (MessageShower == null)
                throw new NullReferenceException("MessageShower");

            var result = MessageBoxResult.Cancel;
            _dispatcher.Invoke(new Action(() => result = MessageShower.ShowYesNoCancelMessage(message)));
            return result;
        }

        /// <summary>
        /// Returns an empty string on cancel.
        /// </summary>
        protected String PopupFolderDialog(String defaultDirectory = "")
        {
            var result = "";
            _dispatcher.Invoke(new Action(() => result = MessageShower.PopupFolderDialog(defaultDirectory)));
            return result;
        }

        protected String PopupOpenFileDialog(String title, String defaultExtension, String filter, String defaultDirectory = "")
        {
            var result = "";
            _dispatcher.Invoke(new Action(() => result = MessageShower.PopupOpenFileDialog(title, defaultExtension, filter, defaultDirectory)));
            return result;
        }

        protected String PopupSaveFileDialog(String title, String defaultExtension, String filter, String defaultDirectory = "")
        {
            var result = "";
            _dispatcher.Invoke(new Action(() => result = MessageShower.PopupSaveFileDialog(title, defaultExtension, filter, defaultDirectory)));
            return result;
        }

        protected MessageBoxResult ShowYesNoCancelMessage(String title, String message)
        {
            if (MessageShower == null)
                throw new NullReferenceException("MessageShower");

            var result = MessageBoxResult.Cancel;
            _dispatcher.Invoke(new Action(() => result = MessageShower.ShowYesNoCancelMessage(title, message)));
            return result;
        }

        protected int ShowMessageWithButtons(String msgText, String firstButton, String secondButton, EMessageBoxType messageBoxType)
        {
            if(MessageShower == null)
                throw new ApplicationException("The MessageShower was not initialized");

            // Returns the value that the shower's ShowMessageWithButtons reports; -1 is only the
            // initial value before the synchronous Invoke assigns it.
            var result = -1;
            _dispatcher.Invoke(new Action(() => result = MessageShower.ShowMessageWithButtons(msgText, firstButton, secondButton, messageBoxType)));

            return result;
        }

        protected int ShowMessageWithButtons(String msgText, String firstButton, String secondButton, String thirdButton, EMessageBoxType messageBoxType)
        {
            if (MessageShower == null)
                throw new ApplicationException("The MessageShower was not initialized");

            var result = -1;
            _dispatcher.Invoke(new Action(() => result = MessageShower.ShowMessageWithButtons(msgText, firstButton, secondButton, thirdButton, messageBoxType)));

            return result;
        }

        protected virtual void OnDispose()
        {
        }
    }
}
