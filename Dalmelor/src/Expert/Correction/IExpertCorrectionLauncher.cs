/*
 * Starts expert correction, reports readiness and returns the chosen correction search options.
 */
namespace Dalmelor.Expert.Correction
{
    public interface IExpertCorrectionLauncher
    {
        void LaunchCorrection();
        bool IsCorrectionReady();
        CorrectionExpertSearchOptions GetSelectedCorrectionSearchOptions();
    }
}
