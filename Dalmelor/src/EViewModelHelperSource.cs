/*
 * Names the feature a view model helper serves; None means no source.
 */
namespace Dalmelor
{
public enum EViewModelHelperSource
    {
    Correction,
    Lookup,
    Measure,
    PaletteSearch,
    Expert,
    None
    }
}
