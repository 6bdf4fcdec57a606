/*
 * Entry point for formula label printing. SendToPrinter prints a single label straight away, with
 * no dialog. LaunchLabelPrinterDialog opens the modal label printer view with a new
 * LabelPrinterViewModel for the given formula, so the user can choose a count or print custom
 * text; that call returns only once the view is closed. Both paths use the printer, message shower
 * and settings passed in.
 */
using SoldaTix;
using SoldaTix.MessageBox;
using EvreRo.Printer;

namespace Dalmelor.LabelPrinter
{
    /// <summary>
    /// Launches the label printer view
    /// </summary>
    public class LabelPrinterLauncher
    {
        private readonly MessageBoxShower _messageBoxShower;
        private readonly EvreRo.Printer.Printer _printer;
        private readonly ISettingsWrapper _settings;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="printer"></param>
        /// <param name="mbs"></param>
        /// <param name="settings"></param>
        public LabelPrinterLauncher(EvreRo.Printer.Printer printer, MessageBoxShower mbs, ISettingsWrapper settings)
        {
            _printer = printer;
            _messageBoxShower = mbs;
            _settings = settings;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        protected LabelPrinterLauncher()
        {
        }

        /// <summary>
        /// Send the formula to the label printer
        /// </summary>
        /// <param name="formulaColorItem">formula</param>
        public virtual void SendToPrinter(IFormulaColorItem formulaColorItem)
        {
            // Unlike the dialog path, exceptions from the printer are not caught here and reach
            // the caller.
            _printer.PrintLabel(formulaColorItem, 1, _settings);
        }

        /// <summary>
        /// Show the label printer dialog
        /// </summary>
        /// <param name="formulaColorItem">formulaColorItem for the dataContext</param>
        public virtual void LaunchLabelPrinterDialog(IFormulaColorItem formulaColorItem)
        {
            var cv = new LabelPrinterView { DataContext = new LabelPrinterViewModel(_printer, formulaColorItem, _messageBoxShower, _settings) };
            cv.ShowDialog();
        }
    }
}
