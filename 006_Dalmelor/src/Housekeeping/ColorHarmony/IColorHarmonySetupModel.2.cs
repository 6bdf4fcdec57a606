using System;
using System.Collections.Generic;

namespace Dalmelor.Housekeeping.ColorHarmony
{
    /// <summary>
    /// Source of color harmonies and those turned off.
    /// </summary>
    public interface IColorHarmonySetupModel
    {
        event Action AvailableColorCollectionsChanged;

        IEnumerable<string> GetAvailableColorHarmonySources();

        string SelectedColorHarmonySource { get; set; }

        List<string> DisabledColorHarmonies { get; }

        /// <summary>
        /// Returns whether the state changed.
        /// </summary>
        bool UpdateHarmonyEnableState(string hName, bool isEnabled);
    }
}
