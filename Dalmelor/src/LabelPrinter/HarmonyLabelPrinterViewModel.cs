/*
 * Label printer view model for colour harmony labels, used by the shared label printer view
 * through ILabelPrinterViewModel. All label content is fixed at construction: a reference colour
 * plus an accent fandeck name, a description and the accent colours. Printing sends these to the
 * printer together with NumLabels and the settings, and any exception from the printer is shown as
 * an error message instead of propagating. Custom labels are not offered here: the custom button
 * is hidden and disabled, and its command does nothing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Dalmelor.Properties;
using SoldaTix;
using SoldaTix.MVVM;

namespace Dalmelor.LabelPrinter
{
    /// <summary>
    /// Interaction logic for ColorHarmony Label Printing
    /// </summary>
    public class HarmonyLabelPrinterViewModel : ViewModelBase, ILabelPrinterViewModel
    {
        private RelayCommand _printLabelCommand;
        private RelayCommand _printCustomLabelCommand;
        private readonly EvreRo.Printer.Printer _printer;
        private readonly IMessageShower _shower;
        private readonly ISettingsWrapper _settings;
        /// <summary>
        /// These fields are never reassigned after construction, so every print uses the same
        /// reference colour and accents.
        /// </summary>
        private readonly IColorCollectionItem _referenceColor;
        private readonly string _accentFandeckName;
        private readonly string _accentDescription;
        private readonly IEnumerable<EvreRo.Printer.AccentColor> _accentColors;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="printer"></param>
        /// <param name="shower"></param>
        /// <param name="settings"></param>
        /// <param name="referenceColor"></param>
        /// <param name="accentFandeckName"></param>
        /// <param name="accentDescription"></param>
        /// <param name="accentColors"></param>
        public HarmonyLabelPrinterViewModel(EvreRo.Printer.Printer printer, IMessageShower shower, ISettingsWrapper settings, IColorCollectionItem referenceColor, string accentFandeckName, string accentDescription, IEnumerable<EvreRo.Printer.AccentColor> accentColors)
        {
            _printer = printer;
            _shower = shower;
            _settings = settings;
            _referenceColor = referenceColor;
            _accentFandeckName = accentFandeckName;
            _accentDescription = accentDescription;
            _accentColors = accentColors;
        }

        /// <summary>
        /// Print label command
        /// </summary>
        public ICommand PrintLabelCommand
        {
            // Created on first access and reused; the command parameter is ignored.
            get { return _printLabelCommand ?? (_printLabelCommand = new RelayCommand(param => OnPrintLabel())); }
        }

        /// <summary>
        /// Title for the view
        /// </summary>
        public string Title => Strings.LabelPrinterHarmonyTitle;

        /// <summary>
        /// Title for the print button
        /// </summary>
        public string PrintButtonTitle => Strings.PrintHarmonyLabel;

        /// <summary>
        /// Print button custom visibility
        /// </summary>
        public bool PrintCustomLabelVisible => false;

        /// <summary>
        /// Handle the print button
        /// </summary>
        private void OnPrintLabel()
        {
            try
            {
                // NumLabels is whatever the view last wrote, and 0 before the view writes
                // anything.
                _printer.PrintColorHarmonyLabel(_referenceColor, _accentFandeckName, _accentDescription, _accentColors, NumLabels, _settings);
            }
            catch (Exception ex)
            {
                _shower.ShowError(Strings.ErrorPrintingLabel, ex.Message);
            }
        }

        public string CustomLabelText { get; set; }
        /// <summary>
        /// Written by LabelPrinterView's print click handlers from the spinner value, truncated to
        /// a short.
        /// </summary>
        public short NumLabels { get; set; }

        /// <summary>
        /// Print custom label command
        /// </summary>
        public ICommand PrintCustomLabelCommand => _printCustomLabelCommand ?? (_printCustomLabelCommand = new RelayCommand(param => { }));

        public bool PrintCustomLabelEnabled => false;

    }
}
