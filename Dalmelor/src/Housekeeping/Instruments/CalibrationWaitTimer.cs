/*
 * Counts down a fixed 30-second wait in one-second dispatcher ticks, during which white
 * calibration reports not ready; other calibration types are always ready.
 */
using System;
using System.Windows.Threading;
using InstrumentDrivers;

namespace Dalmelor.Housekeeping.Instruments
{
    public class CalibrationWaitTimer : ICalibrationWaitTimer
    {
        private readonly DispatcherTimer _countdownTimer;
        private int _waitSeconds = 0;
        private const int RecalibrationOnErrorTimer = 30;

        public CalibrationWaitTimer()
        {
            _countdownTimer = new DispatcherTimer(DispatcherPriority.ContextIdle) { Interval = new TimeSpan(0, 0, 0, 1) };
            _countdownTimer.Tick += HandleTimerTick;
        }

        public bool IsCalibrationReady(ECalibrationType calibrationType)
        {
            return calibrationType != ECalibrationType.White || (_waitSeconds <= 0);
        }

        public void StartWaitTimer()
        {
            _waitSeconds = RecalibrationOnErrorTimer;
            _countdownTimer.Start();
        }

        public int GetRemainingWaitSeconds()
        {
            return _waitSeconds;
        }

        private void HandleTimerTick(object sender, EventArgs e)
        {
            // Post-decrement compares before lowering: from 30, the count reaches 0 after 30
            // ticks, and the 31st tick sees 0, stops the timer and leaves -1.
            if(_waitSeconds-- == 0)
            {
                _countdownTimer.Stop();
            }
        }
    }
}
