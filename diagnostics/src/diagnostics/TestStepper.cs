/*
 * Holds a test's name, its ordered steps and a settable current index starting at 0. IsLastStep is
 * true at Count - 1, e.g. index 2 for three steps.
 */
using System.Collections.Generic;

namespace diagnostics
{
    public class TestStepper
    {
        public string TestName { get; private set; }
        public List<TestStep> TestSteps { get; private set; }
        public int CurrentStepIndex { get; set; }

        public TestStepper(List<TestStep> testSteps, string testName)
        {
            TestSteps = testSteps;
            TestName = testName;
        }

        public TestStep CurrentTestStep => TestSteps[CurrentStepIndex];

        public bool IsLastStep => CurrentStepIndex == TestSteps.Count - 1;
    }
}
