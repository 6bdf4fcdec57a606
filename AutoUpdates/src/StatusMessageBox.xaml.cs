/*
 * Runs one update inside a modal status window: it polls the server until a package is ready,
 * downloads it, installs it, then may launch an elevated file copier and exits the process. The
 * work is a chain of three tasks (request and poll, then download, then install) run off the UI
 * thread. Each step writes messages and progress into the view model that the window binds to.
 * Updater events and the Cancel button work through static fields, so the window, the event
 * handlers and the tasks share one cancellation source, one error flag and one install counter.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.ComponentModel;
using AutoUpdates.Properties;
using VALNEVIKDatabasePackager;
using NLog;
using System.Globalization;

namespace AutoUpdates
{
    using System.Net;

    public partial class StatusMessageBox
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Set by the updater's exception event and read by the polling loop.
        /// </summary>
        private static bool _hasExceptionOccurred;

        private static CancellationTokenSource _cancellationTokenSource;
        private static StatusMessageBoxViewModel _statusMessageBoxViewModel;

        /// <summary>
        /// Counts PackageUpdate events and drives both the count text and the progress value during
        /// install.
        /// </summary>
        private static int _currentIndexOfIteration;
        private static int _totalCountOfUpdates;

        private StatusMessageBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The handlers are attached before the work starts, so events raised while polling,
        /// downloading and installing all reach the static fields. The method returns the window's
        /// DialogResult once the window closes.
        /// </summary>
        public static bool? ShowDialog(StatusMessageBoxViewModel statusMessageBoxViewModel,
            IAutoUpdater autoUpdater,
            IAutoUpdateModel autoUpdateModel,
            CancellationTokenSource cancellationTokenSource,
            int totalCountOfUpdates,
            bool restartValnevik,
            CultureInfo cultureInfo)
        {
            _totalCountOfUpdates = totalCountOfUpdates;
            _cancellationTokenSource = cancellationTokenSource;
            _statusMessageBoxViewModel = statusMessageBoxViewModel;
            // Fills the TotalCount format with 0 and the total before any package has been
            // installed.
            _statusMessageBoxViewModel.DatabaseCountString = string.Format(Strings.TotalCount, 0, totalCountOfUpdates);
            // Get Handlers ready for event
            autoUpdater.DownloadProgressChanged += AutoUpdaterOnDownloadProgressChanged;
            autoUpdater.ExceptionOccurred += AutoUpdaterOnExceptionOccurred;
            autoUpdater.PackageUpdate += AutoUpdaterOnPackageUpdate;

            var statusMessageBox = new StatusMessageBox {DataContext = statusMessageBoxViewModel};
            // Written by the first task and read by its continuation, which moves on to the
            // download only when polling ended normally.
            var packageReady = false;

            // The culture is set on the pool thread so that localized strings read there use the
            // chosen culture. A null culture falls back to the current culture, and because the
            // captured variable itself is reassigned, the later continuations use that fallback
            // too.
            Task.Run(() =>
            {
                if (cultureInfo == null)
                    cultureInfo = CultureInfo.CurrentCulture;

                Thread.CurrentThread.CurrentCulture = cultureInfo;
                Thread.CurrentThread.CurrentUICulture = cultureInfo;

                // A null result and a false result both mean there is nothing to do. True means
                // the request was accepted and a package has to be waited for.
                var updateRequestResult = autoUpdater.SendUpdateRequest();
                if (updateRequestResult == null)
                {
                    statusMessageBoxViewModel.ProgressIsIndeterminate = false;
                    statusMessageBoxViewModel.MajorMessage = Strings.AllUpdatesUpToDate;
                    statusMessageBoxViewModel.MinorMessage = Strings.NoUpdatesAvailable;
                    return;
                }

                if (updateRequestResult.Value)
                {
                    statusMessageBoxViewModel.ProgressIsIndeterminate = true;
                    statusMessageBoxViewModel.MajorMessage = Strings.SendingUpdateRequest;
                    statusMessageBoxViewModel.MinorMessage = Strings.RequestingUpdateFromServer;

                    // Polls every 3 seconds. An exception event faults the task, while a cancel
                    // returns.
                    while (!autoUpdater.IsUpdatePackageReady())
                    {
                        if (_hasExceptionOccurred)
                            throw new InvalidOperationException("The updater reported an exception while preparing the package.");

                        if (cancellationTokenSource.IsCancellationRequested)
                            return;

                        // Cancel and the error flag are checked once per pass, so a cancel can
                        // take up to 3 seconds to take effect.
                        Thread.Sleep(3000);
                    }
                    // Reached only when IsUpdatePackageReady returns true; every early return
                    // above leaves packageReady false.
                    packageReady = true;
                }
                else
                {
                    statusMessageBoxViewModel.ProgressIsIndeterminate = false;
                    statusMessageBoxViewModel.MajorMessage = Strings.AllUpdatesUpToDate;
                    statusMessageBoxViewModel.MinorMessage = Strings.NoUpdatesAvailable;
                    return;
                }
            }, cancellationTokenSource.Token).ContinueWith(task =>
            {
                // Runs after the first task faults, is canceled or returns, unless the token is
                // already cancelled when it would start. The culture is set again because this may
                // run on a different thread.
                Thread.CurrentThread.CurrentCulture = cultureInfo;
                Thread.CurrentThread.CurrentUICulture = cultureInfo;

                Log.Info("Update package ready.");

                // A fault comes either from the exception flag in the polling loop or from a throw
                // inside an updater call. The view model is reset so that only the error text is
                // shown.
                if (task.Exception != null)
                {
                    statusMessageBoxViewModel.ProgressIsIndeterminate = false;
                    // In the resource text '||' marks a paragraph break and is replaced by two
                    // newlines.
                    statusMessageBoxViewModel.MajorMessage = Strings.PackagePreparationError.Replace("||", Environment.NewLine + Environment.NewLine);
                    statusMessageBoxViewModel.MinorMessage = "";
                    statusMessageBoxViewModel.Progress = 0;
                    statusMessageBoxViewModel.DatabaseCountString = "";
                    statusMessageBoxViewModel.MaxValue = 0;
                    statusMessageBoxViewModel.DatabaseCountVisible = Visibility.Collapsed;
                    Log.Error("Exception occurred.");
                    Log.Error(task.Exception);
                    return;
                }

                // Checked after the fault branch, so a run that both failed and was cancelled
                // shows the error.
                if (task.IsCanceled || cancellationTokenSource.IsCancellationRequested)
                {
                    Log.Info("Task was canceled.");
                    return;
                }

                // False when the server reported nothing to do; the status text set by the first
                // task stays as it is.
                if (!packageReady)
                    return;

                Log.Info("Starting download.");

                statusMessageBoxViewModel.MajorMessage = Strings.DownloadingUpdate;
                statusMessageBoxViewModel.MinorMessage = Strings.StartingUpdate;
                statusMessageBoxViewModel.ProgressIsIndeterminate = false;

                // A null task ends the run here, with the download message still shown.
                var downloadTask = autoUpdater.Download(cancellationTokenSource, cultureInfo);

                if (downloadTask == null)
                    return;

                if (cancellationTokenSource.IsCancellationRequested)
                    return;

                // This continuation also gets the token. The install below runs only if the
                // download ends without a fault or a cancel.
                downloadTask.ContinueWith(continuationTask =>
                {
                    Log.Info("Download complete.");
                    Thread.CurrentThread.CurrentCulture = cultureInfo;
                    Thread.CurrentThread.CurrentUICulture = cultureInfo;

                    if (continuationTask.Exception != null)
                    {
                        Log.Error("Exception occurred.");
                        Log.Error(continuationTask.Exception);
                        statusMessageBoxViewModel.ProgressIsIndeterminate = false;
                        statusMessageBoxViewModel.MajorMessage = continuationTask.Exception.GetBaseException().Message;
                        statusMessageBoxViewModel.MinorMessage = "";
                        return;
                    }

                    // The static source is the same object as the local one for this call.
                    if (continuationTask.IsCanceled || _cancellationTokenSource.IsCancellationRequested)
                    {
                        Log.Info("Task was canceled.");
                        return;
                    }

                    Log.Info("Start actual install.");

                    statusMessageBoxViewModel.MajorMessage = Strings.StartingInstallation;
                    statusMessageBoxViewModel.MinorMessage = Strings.InstallingUpdates;
                    // Cancel is turned off from this point. The progress bar switches to counting
                    // installed packages, from 0 up to the total.
                    statusMessageBoxViewModel.IsCancelEnabled = false;
                    statusMessageBoxViewModel.MaxValue = totalCountOfUpdates;
                    statusMessageBoxViewModel.DatabaseCountVisible = Visibility.Visible;
                    UpdateDetails updateDetails;
                    // PackageUpdate events raised during Install advance the counter and the bar.
                    // The returned text becomes the minor message, and updateDetails, when not
                    // null, holds what the copier needs.
                    var message = autoUpdater.Install(out updateDetails);
                    Log.Info("Install complete.");
                    statusMessageBoxViewModel.MajorMessage = Strings.InstallationComplete;
                    statusMessageBoxViewModel.MinorMessage = message;
                    statusMessageBoxViewModel.Progress = 0;
                    statusMessageBoxViewModel.DatabaseCountString = "";
                    statusMessageBoxViewModel.MaxValue = 0;
                    statusMessageBoxViewModel.DatabaseCountVisible = Visibility.Collapsed;
                    autoUpdater.StoreUpdatedDatabases();
                    if (updateDetails != null)
                    {
                        // The copier is found under the Program Files folder and gets the
                        // serialized update details as its argument.
                        var updateFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "AlraLio","ColorDesignerPLUS", "VALNEVIK_AutoDBUpdaterFileCopier.exe");
                        Log.Info( "Running the file copier" );
                        try
                        {
                            // UseShellExecute with the runas verb asks Windows for elevation. A
                            // declined prompt or a missing file raises Win32Exception, which is
                            // shown as the minor message and leaves the process running.
                            Process.Start(new ProcessStartInfo(updateFilePath, updateDetails.SerializedFile) {UseShellExecute = true, Verb = "runas"});
                        }
                        catch (Win32Exception ex)
                        {
                            Log.Error(ex);
                            statusMessageBoxViewModel.MinorMessage = ex.Message;
                            return;
                        }
                    }
                    // Reached after the copier starts or when there are no details to pass on. The
                    // process ends with code 0, which also closes the window.
                    Environment.Exit(0);
                }, cancellationTokenSource.Token);
            }, cancellationTokenSource.Token);

            // Shows the window modally and blocks here until it is closed or the process exits.
            return statusMessageBox.ShowDialog();
        }

        /// <summary>
        /// Runs on whatever thread Install raises the event from. With a total of 4, the third
        /// event shows 3 of 4 and sets progress to 3.
        /// </summary>
        private static void AutoUpdaterOnPackageUpdate(object sender, PackageUpdateEventArgs e)
        {
            _currentIndexOfIteration++;
            _statusMessageBoxViewModel.MinorMessage = string.Format(Strings.InstallationStatus, e.PartNumber, e.Version);
            _statusMessageBoxViewModel.DatabaseCountString = string.Format(Strings.TotalCount, _currentIndexOfIteration, _totalCountOfUpdates);
            _statusMessageBoxViewModel.Progress = _currentIndexOfIteration;
        }

        /// <summary>
        /// Progress only moves forward: a report of 40 after 55 is ignored.
        /// </summary>
        private static void AutoUpdaterOnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            if (e.ProgressPercentage >= _statusMessageBoxViewModel.Progress)
            {
                _statusMessageBoxViewModel.Progress = e.ProgressPercentage;
            }
        }

        private static void AutoUpdaterOnExceptionOccurred(object sender, EventArgs e)
        {
            _hasExceptionOccurred = true;
        }

        /// <summary>
        /// Cancels the shared source; whichever step is running stops at its next check.
        /// </summary>
        private void Cancel_OnClick(object sender, RoutedEventArgs e)
        {
            _cancellationTokenSource.Cancel();
        }
    }
}
