/*
 * Holds a pigment's name, ounces and shots, plus a correction factor that the three-argument
 * constructor sets to 0.0; all values are read-only after construction.
 */
namespace Formulation.Formulation703
{
    public class Form32PigmentQuantity : IForm32PigmentQuantity
    {
        public Form32PigmentQuantity(string name, int ounces, int shots, double corrFactor)
        {
            Name = name;
            Ounces = ounces;
            Shots = shots;
            CorrectionFactor = corrFactor;
        }
        public Form32PigmentQuantity(string name, int ounces, int shots)
        {
            Name = name;
            Ounces = ounces;
            Shots = shots;
            CorrectionFactor = 0.0;
        }

        public string Name { get; }
        public int Ounces { get; }
        public int Shots { get; }
        public double CorrectionFactor { get; }
    }
}
