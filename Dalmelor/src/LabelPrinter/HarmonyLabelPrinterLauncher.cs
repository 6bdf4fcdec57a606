/*
 * Turns harmony colours into accent colours and either sends a colour-harmony label straight to
 * the printer or opens a modal label-printer dialog loaded with the same data. Both public paths
 * share the printer, message shower and settings passed to the constructor, and both build the
 * accent list through CreateAccentColors.
 */
using System.Collections.Generic;
using System.Linq;
using Dalmelor.ColorHarmony;
using SoldaTix;
using EvreRo.Printer;

namespace Dalmelor.LabelPrinter
{
    public class HarmonyLabelPrinterLauncher
    {
        private readonly IMessageShower _shower;
        private readonly Printer _printer;
        private readonly ISettingsWrapper _settings;

        public HarmonyLabelPrinterLauncher(Printer printer, IMessageShower shower, ISettingsWrapper settings)
        {
            _printer = printer;
            _shower = shower;
            _settings = settings;
        }

        /// <summary>
        /// Available only to subclasses; it leaves all three fields null.
        /// </summary>
        protected HarmonyLabelPrinterLauncher()
        {
        }

        public virtual void SendToPrinter(IColorCollectionItem referenceColor, string accentFandeckName, string accentDescription, IEnumerable<IHarmonyColor> harmonyColors)
        {
            _printer.PrintColorHarmonyLabel(referenceColor, accentFandeckName, accentDescription, CreateAccentColors(harmonyColors), 1, _settings);
        }

        public virtual void LaunchLabelPrinterDialog(IColorCollectionItem referenceColor, string accentFandeckName, string accentDescription, IEnumerable<IHarmonyColor> harmonyColors)
        {
            var view = new LabelPrinterView
                           {
                               DataContext = new HarmonyLabelPrinterViewModel(_printer, _shower, _settings, referenceColor, accentFandeckName, accentDescription, CreateAccentColors(harmonyColors))
                           };
            // ShowDialog blocks the caller until the user closes the dialog.
            view.ShowDialog();
        }

        private static IEnumerable<AccentColor> CreateAccentColors(IEnumerable<IHarmonyColor> harmonyColors)
        {
            // Each harmony colour becomes one accent colour carrying only its name and number;
            // ToList evaluates the projection once, at call time, instead of leaving it lazy.
            return harmonyColors.Select(harmonyColor => new AccentColor(harmonyColor.Name, harmonyColor.Number)).ToList();
        }

    }
}
