/*
 * Gives one pigment's amount as whole ounces and shots, plus a correction factor.
 */
namespace Formulation.Formulation703
{
    public interface IForm32PigmentQuantity
    {
        string Name { get; }
        int Ounces { get; }
        int Shots { get; }
        double CorrectionFactor { get; }
    }
}
