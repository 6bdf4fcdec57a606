/*
 * Shows one shared progress dialog whose bar advances on a timer rather than on real work. Begin
 * cancels any earlier run, waits for it to stop, then starts a BackgroundWorker that steps from 0
 * to 100 across the given time. End only requests cancellation, and the completion handler hides
 * the dialog and resets the bar. Every call goes through the single static instance.
 */
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Application = System.Windows.Application;

namespace SoldaTix.MessageDialogs
{
    public partial class ProgressBarDialog
    {
        #region Members
        
        /// <summary>
        /// Both progress reporting and cancellation are switched on, since OnDoWork reports
        /// progress and End cancels.
        /// </summary>
        private readonly BackgroundWorker BackgroundWorker;
        private int MaxTime;
        static private readonly ProgressBarDialog Dialog = new ProgressBarDialog();

        #endregion

        #region Properties

        public string MessageText { get; set; } = "";

        #endregion

        //-------------------------------------
        // ctor
        //
        //-------------------------------------
        #region Constructors

        private ProgressBarDialog()
        {
            InitializeComponent();

            BackgroundWorker = new BackgroundWorker() { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            BackgroundWorker.DoWork += OnDoWork;
            BackgroundWorker.ProgressChanged += OnProgressChanged;
            BackgroundWorker.RunWorkerCompleted += OnRunWorkerCompleted;
        }
        #endregion


        //-------------------------------------
        // OnDoWork
        //
        //-------------------------------------
        #region OnDoWork

        private void OnDoWork(object sender, DoWorkEventArgs e)
        {
            // This is integer division in milliseconds, so a MaxTime of 5000 gives 50 ms per step
            // and the 101 reports take about 5050 ms. Any MaxTime below 100 gives 0, and the bar
            // fills without pausing.
            int step = MaxTime / 100;
            for (int i = 0; i <= 100; ++i)
            {
                // Checked before each report so that End stops the loop within one step. Returning
                // early still raises RunWorkerCompleted, which hides the dialog.
                if (BackgroundWorker.CancellationPending) return;
                BackgroundWorker.ReportProgress(i);
                Thread.Sleep(step);
            }
        }
        #endregion


        //-------------------------------------
        // OnProgressChanged
        //
        //-------------------------------------
        #region OnProgressChanged

        private void OnProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            ProgressBar.Value = e.ProgressPercentage;

            //Wait for progress bar to be set..
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Input, new ThreadStart(delegate { }));
        }

        #endregion


        //-------------------------------------
        // OnRunWorkerCompleted
        //
        //-------------------------------------
        #region OnRunWorkerCompleted

        private void OnRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // This uses the static Dialog, which is the instance that owns this worker.
            Dialog.Hide();
            Dialog.ProgressBar.Value = 0;
        }
        #endregion


        //-------------------------------------
        // End
        //
        //-------------------------------------
        #region End

        static public void End()
        {
            Dialog.BackgroundWorker.CancelAsync();
        }
        #endregion


        //-------------------------------------
        // Begin
        //
        //-------------------------------------
        #region Begin

        static public void Begin(string messageText, int maxTime)
        {
            // The cancel request from End completes asynchronously, so wait for the previous run
            // to finish before starting the worker again.
            End();
            // Pumps the dispatcher so the pending completion handler can run and IsBusy can turn
            // false. RunWorkerAsync throws while the worker is still busy.
            while (Dialog.BackgroundWorker.IsBusy)
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(delegate { }));

            Dialog.MessageText = messageText;
            Dialog.MaxTime = maxTime;
            Dialog.ProgressBar.Value = 0;
            Dialog.BackgroundWorker.RunWorkerAsync();

            Dialog.Show();
            // Flushes the dispatcher so the window renders before the caller continues.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate { }));
        }
        #endregion
    }
}
