using System.Collections.Generic;

namespace Dalmelor.ColorHarmony.ColorHarmonyEngine
{
/// <summary>
/// Interface to iterate and look through a given harmony result's
/// list of results.
/// </summary>
public interface IHarmonyResult
    {
    /// <summary>
    /// Get the list of results.
    /// </summary>
    /// <returns>An IEnumerable of IHarmonyColor that are the results.</returns>
    IEnumerable<IHarmonyColor> GetResults();

    /// <summary>
    /// Gets the current best result
    /// </summary>
    /// <returns>IHarmonyColor of the current best result found.</returns>
    IHarmonyColor GetBestResult();

    /// <summary>
    /// Gets the current result
    /// </summary>
    /// <returns>IHarmonyColor of the current result found.</returns>
    IHarmonyColor GetCurrentResult();

    /// <summary>
    /// Lightens the current color.
    /// </summary>
    void Lighten();

    /// <summary>
    /// Darkens the current color.
    /// </summary>
    void Darken();

    /// <summary>
    /// Resets to the best result value.
    /// </summary>
    void ResetToBestResult();

    /// <summary>
    /// Determines whether a lighten of the current color is available.
    /// </summary>
    /// <returns>
    ///   <c>true</c> if a lighten is possible; otherwise, <c>false</c>.
    /// </returns>
    bool IsLightenAvailable();

    /// <summary>
    ///  Determines whether a darken of the current color is available.
    /// </summary>
    /// <returns><c>true</c> if a darken is possilbe; otherwise, <c>false</c>.
    /// </returns>
    bool IsDarkenAvailable();

    /// <summary>
    /// Determines whether a reset is avilable on the current color.
    /// </summary>
    /// <returns><c>true</c> if a reset is avilable; otherwise, <c>false</c>.
    /// </returns>
    bool IsResetAvailable();
    }
}
