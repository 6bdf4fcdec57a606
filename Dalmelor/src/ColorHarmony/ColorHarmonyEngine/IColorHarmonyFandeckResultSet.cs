using System.Collections.Generic;

namespace Dalmelor.ColorHarmony.ColorHarmonyEngine
{
/// <summary>
/// Interface for a single source color harmony color result 
/// set for the given fandeck used in harmonizing
/// </summary>
public interface IColorHarmonyFandeckResultSet
    {
    /// <summary>
    /// Gets the complementary list of blended colors
    /// </summary>
    IEnumerable<IHarmonyResult> GetComplementary();

    /// <summary>
    /// Gets the achromatic list of blended colors
    /// </summary>
    IEnumerable<IHarmonyResult> GetAchromatic();

    /// <summary>
    /// Gets the monochromatic list of blended colors
    /// </summary>
    IEnumerable<IHarmonyResult> GetMonochromatic();

    /// <summary>
    /// Gets the near neighbor plus 30 list of blended colors
    /// </summary>
    IEnumerable<IHarmonyResult> GetNearNeighborPlus30();

    /// <summary>
    /// Gets the near neighbor minus 30 list of blended colors
    /// </summary>
    IEnumerable<IHarmonyResult> GetNearNeighborMinus30();

    /// <summary>
    /// Gets the far neighbor plus 150 list of blended colors
    /// </summary>
    IEnumerable<IHarmonyResult> GetFarNeighborPlus150();

    /// <summary>
    /// Gets the far neighbor minus 150 list of blended colors
    /// </summary>
    IEnumerable<IHarmonyResult> GetFarNeighborMinus150();

    /// <summary>
    /// Gets the hue monochromatic list of blended colors
    /// </summary>
    IEnumerable<IHarmonyResult> GetHueMonochromatic();

    /// <summary>
    /// Gets the triadic plus list of blended colors
    /// </summary>
    IEnumerable<IHarmonyResult> GetTriadicPlus();


    /// <summary>
    /// Gets the triadic minus list of blended colors
    /// </summary>
    IEnumerable<IHarmonyResult> GetTriadicMinus();
    }
}
