/*
 * Polls an ISpecialDeviceServices driver every 20 ms on a WPF DispatcherTimer while live preview
 * is on. Each tick raises ButtonPressed when the measure button is down and LivePreviewUpdate when
 * preview data is available. The timer is stopped during the tick and restarted only if preview is
 * still on, so ticks never overlap, and StopLivePreview halts the polling loop.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace InstrumentDrivers.SpecialDeviceServices
{
    public class SpecialDeviceServiceProvider : ISpecialDeviceServiceProvider
    {
        private readonly ISpecialDeviceServices _driver;
        private DispatcherTimer _dispatcherTimer;
        private bool _isPreviewOn;

        public event LivePreviewDelegate LivePreviewUpdate;
        public event ButtonPressedDelegate ButtonPressed;

        /// <summary>
        /// Leaves the driver and the timer null, so every member that uses either one needs the
        /// other constructor.
        /// </summary>
        public SpecialDeviceServiceProvider()
        {
            
        }

        public SpecialDeviceServiceProvider(ISpecialDeviceServices driver)
        {
            _driver = driver;
            _dispatcherTimer = new DispatcherTimer();
            _dispatcherTimer.Tick += _dispatcherTimer_Tick;
            // This TimeSpan is 0 days, 0 hours, 0 minutes, 0 seconds and 20 milliseconds.
            _dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 20);
        }
        
        public void StartLivePreview()
        {
            _driver.StartPreview();
            _dispatcherTimer.Start();
            _isPreviewOn = true;
        }

        public void StopLivePreview()
        {
            _dispatcherTimer.Stop();
            _driver.StopPreview();
            _isPreviewOn = false;
        }

        private void _dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Stopping the timer first keeps a slow driver call or handler from queuing further
            // ticks behind this one.
            _dispatcherTimer.Stop();
            try
            {
                // The button is checked before preview data is fetched, so in the same tick
                // ButtonPressed fires before LivePreviewUpdate.
                if (_driver.IsMeasureButtonPressed())
                {
                    if (ButtonPressed != null) ButtonPressed();
                }

                var livePreviewData = _driver.GetLivePreviewData();
                if (livePreviewData != null)
                {
                    if (LivePreviewUpdate != null)
                        LivePreviewUpdate(livePreviewData);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // If StopLivePreview ran from a handler during this tick, the flag is now false
                // and polling ends here. Exceptions caught above do not stop the loop.
                if (_isPreviewOn)
                {
                    _dispatcherTimer.Start();
                }
            }
        }


        public void SetTarget(double x, double y)
        {
            _driver.SetLivePreviewTargetRing(x, y);
        }

        public void SetApertureSize(int diameter)
        {
            _driver.SetApertureSize(diameter);
        }
    }
}
