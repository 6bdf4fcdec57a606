/*
 * Builds a TestStepper for a named test by asking InstrumentManager for the step count, then
 * fetching each step's instructions in the stored language and its image, and wrapping them as
 * TestStep objects in order.
 */
namespace diagnostics
{
    using System.Collections.Generic;

    public class TestStepReader
    {
        private readonly InstrumentManager _instrumentManager;
        private readonly string _languageCode; 

        public TestStepReader(InstrumentManager instrumentManager, string languageCode)
        {
            _instrumentManager = instrumentManager;        
            _languageCode = languageCode;
        }

        /// <returns>A stepper over the steps in the test.</returns>
        public TestStepper CreateTestStepper(string testName)
        {
            var numberOfSteps = _instrumentManager.GetStepCount(testName);
            var steps = new List<TestStep>();

            // Steps run from 1 through the count inclusive, so a count of 3 queries steps 1, 2 and
            // 3, while 0 or less gives an empty list.
            for (var i = 1; i <= numberOfSteps; i++)
            {
                var stepInstructions = _instrumentManager.GetStepInstructions(testName, _languageCode, i);
                var stepImage = _instrumentManager.GetStepImage(testName, i);
                steps.Add(new TestStep(i, stepInstructions, stepImage));
            }

            return new TestStepper(steps, testName);
        }      
    }
}
