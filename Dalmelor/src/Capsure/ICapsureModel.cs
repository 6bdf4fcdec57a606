using System.Collections.Generic;

namespace Dalmelor.Capsure
{
/// <summary>
/// Every member is get-only, but CapsureMeasurements returns a List whose contents callers can
/// still change.
/// </summary>
public interface ICapsureModel
    {
    /// <summary>
    /// Gets a value indicating whether there are capsure measurements.
    /// </summary>
    bool HasMeasurements { get; }

    /// <summary>
    /// Gets a value indicating whether the CxF file provided by capsure is in use.
    /// </summary>
    bool CxFFileInUse { get; }

    /// <summary>
    /// The capsure measurements
    /// </summary>
    List<CapsureMeasurement> CapsureMeasurements { get; }

    /// <summary>
    /// The folder where capsure application data is located
    /// </summary>
    string CapsureAppDataPath { get; }

    /// <summary>
    /// Determines whether find colors is currently available.
    /// </summary>
    /// <returns>True or false based on find color availability.</returns>
    bool IsFindCloseColorsAvailable();
    }
}
