/*
 * Declares reads and updates of colorant costs, colorant set settings, price bands and harmony
 * enable states, plus an event that carries a string and an object to subscribers.
 */
using System;
using System.Collections.Generic;
using SoldaTix;

namespace GalsaRio.MelbeZa
{
    public interface IMelbeZaDao
    {
        void UpdateColorant(DisplayPigment colorant);
        /// <summary>
        /// Overload that takes a caller's list and returns a bool, while the parameterless overload
        /// returns a new list.
        /// </summary>
        bool GetColorantCosts(List<DisplayPigment> colorantList);
        List<DisplayPigment> GetColorantCosts();

        List<DisplayPigment> GetColorantCostsWithoutColorantSetName();

        /// <summary>
        /// Most update methods here report a bool, but UpdateColorant returns nothing.
        /// </summary>
        bool UpdateColorantSetName(DisplayPigment displayPigment, string colorantSetName);

        ColorantSetSettings GetColorantSetSettings(string colorantSetName);

        List<ColorantSetSettings> GetColorantSettings();

        bool UpdateColorantSetSetting(ColorantSetSettings colorantSetSettings);
        List<PriceBand> GetPriceBands();
        bool UpdatePriceBand(PriceBand priceBand);
        List<ColorHarmonySetting> GetHarmonyList();
        List<string> GetDisabledHarmonyList();
        bool UpdateHarmonyEnableState(string harmonyName, bool enable);

        /// <summary>
        /// Subscribers receive a string and an object.
        /// </summary>
        event Action<string, object> MelbezaSettingsUpdated;
    }
}
