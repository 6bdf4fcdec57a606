/*
 * Exposes only a read-only formulation directory path.
 */
namespace Formulation.Formulation703
{
    public interface IFormulationSettings
    {
        string FormulationDirectory { get; }
    }
}
