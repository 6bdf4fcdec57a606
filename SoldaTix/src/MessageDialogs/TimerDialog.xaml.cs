/*
 * A modal countdown window. A static ShowDialog overload builds the private instance with a start
 * time and a callback, then shows it. Once loaded, a one-second dispatcher timer takes one second
 * off Time at each tick. When Time reaches zero, or the stop button is clicked, the timer stops,
 * the callback runs and the window closes.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace SoldaTix.MessageDialogs
{
    /// <summary>
    /// Interaction logic for TimerDialog.xaml
    /// </summary>
    public partial class TimerDialog
    {
        /// <summary>
        /// A dependency property, so each change made in Tick raises the notifications that
        /// bindings listen to.
        /// </summary>
        public static readonly DependencyProperty TimeProperty =
            DependencyProperty.Register("Time", typeof(TimeSpan), typeof(TimerDialog), new PropertyMetadata(default(TimeSpan)));

        public TimeSpan Time
        {
            get => (TimeSpan)GetValue(TimeProperty);
            set => SetValue(TimeProperty, value);
        }

        /// <summary>
        /// These are static and shared by every dialog. Only the four-argument overload sets them,
        /// so the other overloads reuse whatever was last set.
        /// </summary>
        public static string MessageText { get; set; } = "";
        public static string StopButtonText { get; set; } = "";

        private readonly DispatcherTimer _dispatcherTimer;
        private System.Action _timeHasRunOutCallback;

        private TimerDialog()
        {
            InitializeComponent();

            // Fires every second at Send priority on the constructing thread's dispatcher, and
            // only begins once Loaded starts it.
            _dispatcherTimer = new DispatcherTimer(new TimeSpan(0,0,0,1), 
                DispatcherPriority.Send, Tick, Dispatcher.CurrentDispatcher);
        }

        private void TimerDialog_OnLoaded(object sender, RoutedEventArgs e)
        {
            _dispatcherTimer.Start();
        }

        /// <summary>
        /// Stops once Time reaches zero or goes below it.
        /// </summary>
        private void Tick(object sender, EventArgs eventArgs)
        {
            // Starting from 3 s, the ticks give 2, 1 and 0, and the dialog closes at 0. A start of
            // zero or less closes on the first tick.
            Time = Time.Subtract(new TimeSpan(0, 0, 0, 1));
            if (Time > TimeSpan.Zero) return;
            _dispatcherTimer.Stop();
            // The callback is invoked directly, so callers must supply a non-null one.
            _timeHasRunOutCallback();
            Close();
        }

        private void StopButton_OnClick(object sender, RoutedEventArgs e)
        {
            _dispatcherTimer.Stop();
            // Stopping early runs the same callback as running out, so the caller gets the same
            // signal either way.
            _timeHasRunOutCallback();
            Close();
        }

        public static bool? ShowDialog(int seconds, System.Action timeHasRunOutCallback)
        {
            // The private constructor makes these overloads the only way to create the dialog.
            // Here 90 seconds becomes 1:30.
            TimerDialog timerDialog = new TimerDialog
            {
                Time = new TimeSpan(0, 0, 0, seconds),
                _timeHasRunOutCallback = timeHasRunOutCallback
            };

            return timerDialog.ShowDialog();
        }

        public static bool? ShowDialog(TimeSpan timeSpan, System.Action timeHasRunOutCallback)
        {
            TimerDialog timerDialog = new TimerDialog
            {
                Time = timeSpan,
                _timeHasRunOutCallback = timeHasRunOutCallback
            };

            return timerDialog.ShowDialog();
        }

        public static bool? ShowDialog(TimeSpan timeSpan, string messageText, string stopButtonText, System.Action timeHasRunOutCallback)
        {
            TimerDialog timerDialog = new TimerDialog
            {
                Time = timeSpan,
                _timeHasRunOutCallback = timeHasRunOutCallback
            };

            // Set before ShowDialog, so the new texts are in place when the window is displayed.
            MessageText = messageText;
            StopButtonText = stopButtonText;

            return timerDialog.ShowDialog();
        }
    }
}
