/*
 * Enforces a 30-second wait before a reflectance calibration may run again. StartWaitTimer sets
 * the countdown, and a one-second dispatcher timer lowers it until it stops.
 */
using System;
using System.Windows.Threading;
using InstrumentDrivers;

namespace ActivationLauncher {
    public class CalibrationWaitTimer : ICalibrationWaitTimer {
        private readonly DispatcherTimer _countdownTimer;
        private const int RecalibrationOnErrorTimer = 30;
        private int _waitSeconds;

        public CalibrationWaitTimer() {
            _countdownTimer = new DispatcherTimer(DispatcherPriority.ContextIdle) {Interval = new TimeSpan(0, 0, 0, 1)};
            _countdownTimer.Tick += HandleTimerTick;
        }

        public bool IsCalibrationReady(ECalibrationType calibrationType) {
            // Only reflectance calibration waits; it becomes ready once the countdown reaches
            // zero, which takes 30 ticks after StartWaitTimer.
            return calibrationType != ECalibrationType.Reflectance || _waitSeconds <= 0;
        }

        public void StartWaitTimer() {
            _waitSeconds = RecalibrationOnErrorTimer;
            _countdownTimer.Start();
        }

        public int GetRemainingWaitSeconds() {
            return _waitSeconds;
        }

        private void HandleTimerTick(object sender, EventArgs e) {
            // Post-decrement: the tick that sees 0 stops the timer and leaves the value at -1, so
            // the remaining seconds can read -1 afterwards.
            if (_waitSeconds-- == 0) {
                _countdownTimer.Stop();
            }
        }
    }
}
