/*
 * Holds one test step's number, instruction text and image string; the private setters mean only
 * the constructor assigns them.
 */
namespace diagnostics
{
    public class TestStep
    {
        public int StepNumber { get; private set; }
        public string StepInstructions { get; private set; }        
        public string StepImage { get; private set; }

        public TestStep(int stepNumber, string stepInstructions, string stepImage)
        {
            this.StepNumber = stepNumber;
            this.StepInstructions = stepInstructions;            
            this.StepImage = stepImage;
        }
    }
}
