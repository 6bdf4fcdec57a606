using InstrumentDrivers.Measurement;
using SoldaTix.Utility;

namespace Dalmelor.Correction.Formula
{
/// <summary>
/// Interface for the model for the correct formula view.
/// </summary>
public interface ICorrectFormulaModel
    {
    /// <summary>
    /// Get the measurement that has the measured Mistint reflectances.
    /// </summary>
    /// <returns>The measured mistint reflectances.</returns>
    IMeasurement GetMeasuredMistintReflectances();

    /// <summary>
    /// Reset the correct formula model.
    /// </summary>
    void Reset();

    /// <summary>
    /// Gets the mistint measurement completed event reference.
    /// </summary>
    event GenericEventHandler MistintMeasurementCompleted;

    /// <summary>
    /// Called when the measurement for the mistint is completed.
    /// </summary>
    /// <param name="mistintMeasurement">The measurement which was completed.</param>
    void OnMeasurementCompleted(IMeasurement mistintMeasurement);
    }
}
