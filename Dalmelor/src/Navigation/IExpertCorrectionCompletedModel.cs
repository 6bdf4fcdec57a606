/*
 * Exposes one Action event that carries CorrectionExpertSearchOptions.
 */
using System;
using Dalmelor.Expert.Correction;

namespace Dalmelor.Navigation
{
    public interface IExpertCorrectionCompletedModel
    {
        event Action<CorrectionExpertSearchOptions> ExpertCorrectionCompleted;
    }
}
