namespace Dalmelor.ColorHarmony
{
/// <summary>
/// An enum to describe the step in the color harmony process: 
/// selecting a color
/// looking up or measuring it
/// and harmonizing.
/// </summary>
public enum ENoviceHarmonyStep
    {
    /// <summary>
    /// Getting a source color from a collection
    /// </summary>
    ColorSource,
    /// <summary>
    /// Looking up a color
    /// </summary>
    LookupColor,
    /// <summary>
    /// Measuring a color
    /// </summary>
    MeasureColor,
    /// <summary>
    /// Harmonizing the color
    /// </summary>
    Harmony
    }
}
