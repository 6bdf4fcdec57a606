/*
 * Starts a diagnostics, self-test or analytics run through InstrumentManager, then polls the
 * matching Done command every 200 ms until the reply shows completion. At that point the timer
 * stops and one event is raised on the timer's thread-pool thread: TestFinished with the stored
 * test name, StepFinished, AnalyticsFinished or SelfTestFinished. A single _inHandler flag is
 * shared by all three tick handlers, so a tick that arrives while any poll is in progress is
 * skipped.
 */
using System;
using System.Timers;
using NLog;
using Timer = System.Threading.Timer;

namespace diagnostics
{
    public class TestRunner
    {
        private readonly InstrumentManager _instrumentManager;
        public event Action SelfTestFinished;
        public event Action AnalyticsFinished;
        public event Action<string> TestFinished;
        public event Action StepFinished;
        
        /// <summary>
        /// System.Timers.Timer repeats by default, so each timer keeps polling until its tick
        /// handler calls Stop.
        /// </summary>
        private readonly System.Timers.Timer _diagnosticsStatusTimer;
        private readonly System.Timers.Timer _selfTestStatusTimer;
        private readonly System.Timers.Timer _analyticsStatusTimer;
        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Set by StartDiagnosticsTest and passed out with TestFinished.
        /// </summary>
        private string _testName;
        private bool _inHandler;

        public TestRunner(InstrumentManager instrumentManager)
        {
            _instrumentManager = instrumentManager;
            

            _diagnosticsStatusTimer = new System.Timers.Timer(200);
            _selfTestStatusTimer = new System.Timers.Timer(200);
            _analyticsStatusTimer = new System.Timers.Timer(200);

            _diagnosticsStatusTimer.Elapsed += DiagnosticStatusTimerTick;
            _selfTestStatusTimer.Elapsed += SelfTestStatusTimerTick;
            _analyticsStatusTimer.Elapsed += AnalyticsStatusTimerTick;
        }

        private void DiagnosticStatusTimerTick(object state, ElapsedEventArgs elapsedEventArgs)
        {
            // ignore re-entrancy
            if ( _inHandler )
                return;

            _inHandler = true;
            try
            {
                var testDoneResults = _instrumentManager.CheckDiagnosticsTestStatus();

                // Any reply containing the marker ends polling. Only the exact reply "DIAGNOSTICS
                // 0x07 0" raises TestFinished; a reply such as "DIAGNOSTICS 0x07 2" raises
                // StepFinished.
                if ( testDoneResults.Contains( "DIAGNOSTICS 0x07" ) )
                {
                    _logger.Info( "Stopping Diagnostics results timer" );
                    _diagnosticsStatusTimer.Stop();

                    if ( testDoneResults == "DIAGNOSTICS 0x07 0" )
                        TestFinished?.Invoke( _testName );
                    else
                        StepFinished?.Invoke();
                }
            }
            finally
            {
                _inHandler = false;
            }
        }

        private void AnalyticsStatusTimerTick(object state, ElapsedEventArgs elapsedEventArgs)
        {
            // ignore re-entrancy
            if ( _inHandler )
                return;

            _inHandler = true;

            try
            {
                // A plain substring match on the reply; there is no per-step case as there is for
                // diagnostics.
                if ( _instrumentManager.CheckAnalyticsTestStatus().Contains( "ANALYTICS 0x07" ) )
                {
                    _logger.Info("Stopping Analytics results timer");
                    _analyticsStatusTimer.Stop();
                    AnalyticsFinished?.Invoke();
                }

            }
            finally
            {
                _inHandler = false;
            }
        }

        private void SelfTestStatusTimerTick(object state, ElapsedEventArgs elapsedEventArgs)
        {
            // ignore re-entrancy
            if ( _inHandler )
                return;

            _inHandler = true;

            try
            {
                if ( _instrumentManager.CheckSelfTestStatus().Contains( "SELFTEST 0x07" ) )
                {
                    _logger.Info( "Stopping SelfTest results timer" );
                    _selfTestStatusTimer.Stop();
                    SelfTestFinished?.Invoke();
                }
            }
            finally
            {
                _inHandler = false;
            }
        }

        public void StartDiagnosticsTest( string testName )
        {
            _instrumentManager.RunTest( testName );
            // The name is stored before the timer starts, so the first tick already has it to
            // report.
            _testName = testName;
            _logger.Info( "Starting Diagnostics results timer" );
            _diagnosticsStatusTimer.Start();
        }

        public void StartSelfTest()
        {
            _instrumentManager.RunSelftest();
            _logger.Info( "Starting SelfTest results timer" );
            _selfTestStatusTimer.Start();
        }

        public void StartAnalytics()
        {
            _instrumentManager.Analytics();
            _logger.Info( "Starting Analytics results timer" );
            _analyticsStatusTimer.Start();
        }
    }
}
