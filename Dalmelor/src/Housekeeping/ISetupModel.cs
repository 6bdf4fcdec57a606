/*
 * Reports whether color match, color harmony and instrument setup are allowed.
 */
namespace Dalmelor.Housekeeping
{
    public interface ISetupModel
    {
        bool IsColorMatchAllowed();
        bool IsColorHarmonyAllowed();
        bool IsInstrumentsAllowed();

    }
}
