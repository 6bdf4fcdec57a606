/*
 * Contract for the color harmony setup model: lists harmony source names, gets and sets the
 * default by name, reports disabled harmonies and changes a harmony's enable state.
 */
using System.Collections.Generic;

namespace Dalmelor.Housekeeping.ColorHarmony
{
    public interface IColorHarmonySetupModel
    {
        IEnumerable<string> GetAvailableColorHarmonySources();
        string SelectedColorHarmonySource { get; set; }
        event System.Action AvailableColorCollectionsChanged;
        List<string> DisabledColorHarmonies { get; }
        bool UpdateHarmonyEnableState(string hName, bool isEnabled);
    }
}
