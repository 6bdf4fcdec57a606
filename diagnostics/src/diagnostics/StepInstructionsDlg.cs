/*
 * A modal dialog that walks the user through a queue of tests one step at a time. For each step it
 * shows the text, the image and a title with the test count, and the Next button asks for the
 * current test to run. Completion arrives through the four TestRunner events, which are raised on
 * timer threads, so every UI change goes through Invoke. A step event advances the TestStepper. A
 * test-finished event fetches, writes and sends the report, then loads the next queued test or
 * closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using NLog;

namespace diagnostics
{
    public partial class StepInstructionsDlg : Form
    {
        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Replaced by RunTest for each test; it tracks the step shown for that test.
        /// </summary>
        private TestStepper _testStepper;
        private Queue<string> _testsToRun;
        /// <summary>
        /// One-based count of tests started, shown with _totalNumberOfTests in the title. For
        /// example, the second of three queued tests shows "TestB   (2/3)".
        /// </summary>
        private int _currentTestIndexNum;
        private int _totalNumberOfTests;

        public DiagsMain DiagsMain { get; set; }
        /// <summary>
        /// Set to RunNextTestStep by ShowTestInstructions and called by the Next button.
        /// </summary>
        public Action NextStep { get; set; }

        public StepInstructionsDlg()
        {
            InitializeComponent();
            _currentTestIndexNum = 0;
        }

        public string StepInstruction
        {
            set
            {
                // Invoke needs a window handle, which is why ShowTestInstructions creates one
                // before the first set. The call blocks until the UI thread has applied the text.
                this.Invoke( new Action( () => { stepInstructionLabel.Text = value; } ) );
            }
        }

        public string StepImage
        {
            set
            {
                if ( value == null )
                {
                    _logger.Info( "Step image null, not setting image." );
                    return;
                }

                this.Invoke( new Action( () => { stepImagePictureBox.ImageLocation = value; } ) );
            }
        }

        public string TestName
        {
            set
            {
                this.Invoke( new Action( () =>
                {
                    Text = value;
                } ) );
            }
        }

        /// <summary>
        /// Disables Next and shows the marquee before the run is requested. The step and test
        /// finished handlers undo this through SetStepInProgress(false).
        /// </summary>
        private void nextButton_Click( object sender, EventArgs e )
        {
            _logger.Info( "Going to next step" );
            SetStepInProgress( true );
            NextStep?.Invoke();
        }

        public void SetStepInProgress( bool inProgress )
        {
            this.Invoke( new Action( () =>
            {
                nextButton.Enabled = !inProgress;
                stepProgressBar.Visible = inProgress;
            } ) );
        }

        /// <summary>
        /// The first name is dequeued here, so the queue must not be empty, or Dequeue throws
        /// InvalidOperationException. The four handlers stay subscribed until the last test
        /// finishes or the dialog closes.
        /// </summary>
        public void RunTheseTests( Queue<string> testsToRun )
        {
            _testsToRun = testsToRun;
            // Taken before the first Dequeue, so the total includes the first test.
            _totalNumberOfTests = testsToRun.Count;

            DiagsMain.TestRunner.TestFinished += TestRunner_TestFinished;
            DiagsMain.TestRunner.StepFinished += TestRunner_StepFinished;
            DiagsMain.TestRunner.AnalyticsFinished += TestRunner_AnalyticsFinished;
            DiagsMain.TestRunner.SelfTestFinished += TestRunner_SelfTestFinished;

            RunTest( testsToRun.Dequeue() );
            // Runs only after ShowDialog inside RunTest returns, that is, once the dialog has
            // closed.
            UnsubscribeFinishedHandlers();
        }

        /// <summary>
        /// Increments the count first, so the title of the first test reads 1 of the total.
        /// </summary>
        private void RunTest( string testName )
        {
            _currentTestIndexNum++;

            DiagsMain.LoadTest( testName );

            _testStepper = DiagsMain.GetTestStepperForTest( testName );

            ShowTestInstructions();
        }

        private void ShowTestInstructions()
        {
            // Lets the Invoke-based setters below work before the dialog is shown.
            if ( !IsHandleCreated )
                CreateHandle();

            NextStep = RunNextTestStep;

            StepInstruction = _testStepper.CurrentTestStep.StepInstructions;
            StepImage = _testStepper.CurrentTestStep.StepImage;
            TestName = _testStepper.TestName + $"   ({_currentTestIndexNum}/{_totalNumberOfTests})";

            // ShowDialog runs only for the first test and blocks until Close. Later tests update
            // the already-visible dialog in place.
            if ( !Visible )
                ShowDialog();
        }

        public void TestRunner_SelfTestFinished()
        {
            var results = DiagsMain.GetSelfTestReport();

            DiagsMain.WriteTestReport( ETestType.SelfTest.ToString(), results );
            DiagsMain.SendTestResults( results );

            // The next test is loaded before Next is re-enabled, so the button wakes up on the new
            // test's first step.
            if (_testsToRun.Any())
            {
                RunTest(_testsToRun.Dequeue());
                SetStepInProgress( false );
            }
            else
            {
                SetStepInProgress( false );
                UnsubscribeFinishedHandlers();
                // Close must run on the UI thread. Closing ends the blocking ShowDialog, and
                // RunTheseTests then resumes.
                this.Invoke( new Action( Close ) );
            }
        }

        public void TestRunner_AnalyticsFinished()
        {
            var results = DiagsMain.GetAnalyticsReport();

            DiagsMain.WriteTestReport( ETestType.Analytics.ToString(), results );
            DiagsMain.SendTestResults( results );

            if (_testsToRun.Any())
            {
                RunTest(_testsToRun.Dequeue());
                SetStepInProgress( false );
            }
            else
            {
                SetStepInProgress( false );
                UnsubscribeFinishedHandlers();
                this.Invoke( new Action( Close ) );
            }
        }

        public void TestRunner_TestFinished(string testName)
        {
            var result = DiagsMain.GetTestReport( testName );

            DiagsMain.WriteTestReport( testName, result );
            DiagsMain.SendTestResults( result );

            if (_testsToRun.Any())
            {
                RunTest(_testsToRun.Dequeue());
                SetStepInProgress( false );
            }
            else
            {
                SetStepInProgress( false );
                UnsubscribeFinishedHandlers();
                this.Invoke( new Action( Close ) );
            }
        }

        public void TestRunner_StepFinished()
        {
            // On the last step the index stays put and only the button is re-enabled. With three
            // steps, a finish at index 2 leaves it at 2.
            if ( !_testStepper.IsLastStep )
            {
                _testStepper.CurrentStepIndex++;

                this.Invoke( new Action( () =>
                {
                    TestName = _testStepper.TestName + $"   ({_currentTestIndexNum}/{_totalNumberOfTests})";                    
                    StepInstruction = _testStepper.CurrentTestStep.StepInstructions;
                    StepImage = _testStepper.CurrentTestStep.StepImage;
                } ) );
            }

            SetStepInProgress( false );
        }

        private void RunNextTestStep()
        {
            // Passes only the test name; no step index is sent.
            DiagsMain.RunTest( _testStepper.TestName );
        }

        private void UnsubscribeFinishedHandlers()
        {
            // Removing a handler that is not subscribed has no effect, so this method can run both
            // from a finished handler and again in RunTheseTests.
            DiagsMain.TestRunner.TestFinished -= TestRunner_TestFinished;
            DiagsMain.TestRunner.StepFinished -= TestRunner_StepFinished;
            DiagsMain.TestRunner.AnalyticsFinished -= TestRunner_AnalyticsFinished;
            DiagsMain.TestRunner.SelfTestFinished -= TestRunner_SelfTestFinished;
        }
    }
}
