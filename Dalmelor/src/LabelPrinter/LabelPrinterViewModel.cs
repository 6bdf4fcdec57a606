/*
 * View model for printing formula labels and free-text custom labels through the shared label
 * printer view. Each print command passes the printer the formula or the custom text, along with
 * NumLabels and the settings. Any exception is caught and reported through the message box shower
 * instead of reaching the view. Formula printing chooses between two error messages by looking at
 * the exception's message text.
 */
using System;
using System.Windows.Input;
using Dalmelor.Properties;
using SoldaTix;
using SoldaTix.MessageBox;
using SoldaTix.MVVM;
using SoldaTix.Utility;
using EvreRo.Printer;

namespace Dalmelor.LabelPrinter
{
    /// <summary>
    /// Interaction logic for formula label printing
    /// </summary>
    internal class LabelPrinterViewModel : ViewModelBase, ILabelPrinterViewModel
    {
        private SoldaTix.MVVM.RelayCommand _printLabelCommand;
        private SoldaTix.MVVM.RelayCommand _printCustomLabelCommand;

        /// <summary>
        /// Reports printing errors; every exception caught by the print handlers is shown through
        /// it.
        /// </summary>
        private readonly MessageBoxShower _messageBoxShower;
        private readonly Printer _printer;
        private string _customLabelText;
        private readonly IFormulaColorItem _formulaColorItem;
        private readonly ISettingsWrapper _settings;

        /// <summary>
        /// Constructor
        /// </summary>
        public LabelPrinterViewModel(Printer p, IFormulaColorItem formulaColorItem, MessageBoxShower mbs, ISettingsWrapper settings)            
        {
            _messageBoxShower = mbs;    
            _printer = p;               
            _formulaColorItem = formulaColorItem;
            _settings = settings;
        }

        /// <summary>
        /// Print label command
        /// </summary>
        public ICommand PrintLabelCommand
        {
            // Created on first access and cached, so the view binds to one instance.
            get { return _printLabelCommand ?? (_printLabelCommand = new SoldaTix.MVVM.RelayCommand(param => OnPrintLabel())); }
        }

        /// <summary>
        /// True once the custom text is non-empty; the view also enables the custom button itself
        /// from the text box's TextChanged event.
        /// </summary>
        public bool PrintCustomLabelEnabled => !StringUtils.IsEmpty(_customLabelText);

        /// <summary>
        /// Title for the view
        /// </summary>
        public string Title => Strings.LabelPrinterFormulaTitle;

        /// <summary>
        /// Title for the print button
        /// </summary>
        public string PrintButtonTitle => Strings.PrintFormulaLabel;

        /// <summary>
        /// Print button custom visibility
        /// </summary>
        public bool PrintCustomLabelVisible => true;
        
        /// <summary>
        /// Handle the print button
        /// </summary>
        private void OnPrintLabel()
        {
            try
            {
                _printer.PrintLabel(_formulaColorItem, NumLabels, _settings);
            }
            catch (Exception ex)
            {
                // Two message patterns are reported as label template problems, using the
                // configured template description: exactly "InvalidLabelTemplateException", or any
                // message starting with "Unexpected exception". Every other failure shows the
                // printer's own message.
                if (ex.Message.Equals("InvalidLabelTemplateException") ||
                    ex.Message.StartsWith("Unexpected exception"))
                {
                    _messageBoxShower.ShowError(Strings.ErrorPrintingLabelTemplate,
                         string.Format(Strings.ErrorPrintingLabelTemplateMore, _settings.LabelTemplateDescription));
                }
                else
                {
                    _messageBoxShower.ShowError(Strings.ErrorPrintingLabel, ex.Message);
                }
            }
        }

        /// <summary>
        /// Print custom label command
        /// </summary>
        public ICommand PrintCustomLabelCommand
        {
            get { return _printCustomLabelCommand ?? (_printCustomLabelCommand = new SoldaTix.MVVM.RelayCommand(param => OnPrintCustomLabel())); }
        }

        /// <summary>
        /// Handle the print custom label button
        /// </summary>
        private void OnPrintCustomLabel()
        {
            try
            {
                // This method does not check CustomLabelText, so the printer receives it as is,
                // even when null or empty.
                _printer.PrintCustomLabel(CustomLabelText, NumLabels, _settings);
            }
            catch (Exception ex)
            {
                _messageBoxShower.ShowError(Strings.ErrorPrintingLabel, ex.Message);
            }
        }

        /// <summary>
        /// Gets and sets the custom label text
        /// </summary>
        public string CustomLabelText
        {
            get { return _customLabelText; }
            // Only CustomLabelText is announced; PrintCustomLabelEnabled is computed on read and
            // gets no change notification from this setter.
            set
            {
                _customLabelText = value;
                OnPropertyChanged("CustomLabelText");
            }
        }

        /// <summary>
        /// number of labels to print
        /// </summary>
        public short NumLabels { get; set; }
    }
}
