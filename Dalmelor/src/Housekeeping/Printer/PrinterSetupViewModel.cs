/*
 * View model for the printer setup screen. It fills the printer and template lists from the
 * printer setup model, and maps the empty stored printer to the None entry and back. It stores the
 * chosen label template's description together with its derived type and saves. Reading Template
 * can itself write settings: a stored description missing from the list is replaced by a listed
 * template of the same type, or else by the first one. The DispenserChanged event from settings
 * refreshes AutoPrintWhenTintingVisible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Dalmelor.Properties;
using SoldaTix;
using SoldaTix.MVVM;
using SoldaTix.Utility;
using EvreRo.Printer;

namespace Dalmelor.Housekeeping.Printer
{
    public class PrinterSetupViewModel : ViewModelBase
    {
        private readonly IPrinterSetupModel _printerSetupModel;
        private readonly IMessageShower _msgBoxShower;
        private readonly ISettingsWrapper _settings;
        private readonly Tinter.TinterUtility _tinterUtility;
        private readonly ILabelTemplateUtility _labelUtility;
        private RelayCommand _labelDesignerCommand;

        public PrinterSetupViewModel(IPrinterSetupModel printerSetupModel, IMessageShower msgboxShower, ISettingsWrapper settings, Tinter.TinterUtility tinterUtility, ILabelTemplateUtility labelUtility)
        {
            _settings = settings;
            _tinterUtility = tinterUtility;
            _labelUtility = labelUtility;
            _printerSetupModel = printerSetupModel;
            _msgBoxShower = msgboxShower;
            // The collections must exist before InitView fills them.
            InitDataBindings();

            _settings.DispenserChanged += OnUpdateAutoPrintLabel;
            InitView();
        }

        private void InitDataBindings()
        {
            TemplateList = new SmartObservableCollection<string>();
            PrinterList = new SmartObservableCollection<string>();
        }

        public void InitView()
        {
            TemplateList.SuspendCollectionChangeNotification();
            PrinterList.SuspendCollectionChangeNotification();

            TemplateList.Clear();
            TemplateList.AddRange(_printerSetupModel.Templates);

            PrinterList.Clear();
            // None is the first printer entry after every reload; the Printer property maps it to
            // an empty stored value.
            PrinterList.Add(Strings.None);
            PrinterList.AddRange(_printerSetupModel.Printers);

            TemplateList.ResumeCollectionChangeNotification();
            PrinterList.ResumeCollectionChangeNotification();
        }

        public void OnUpdateAutoPrintLabel()
        {
            OnPropertyChanged("AutoPrintWhenTintingVisible");
        }

        #region Bindable Properties

        public SmartObservableCollection<string> PrinterList { get; private set; }
        public SmartObservableCollection<string> TemplateList { get; private set; }

        public ICommand LabelDesignerCommand
        {
            // Created on first read and reused afterwards.
            get { return _labelDesignerCommand ?? (_labelDesignerCommand = new RelayCommand(param => OnLabelDesigner())); }
        }

        public bool LabelTemplateEnabled
        {
            // Goes through the Printer getter, so an empty stored printer also counts as None and
            // disables templates.
            get { return !Printer.Equals(Strings.None); }
        }

        private void OnLabelDesigner()
        {
            try
            {
                _printerSetupModel.RunLabelDesigner();
            }
            catch (Exception ex)
            {
                // Any exception from the label designer is shown as its message only and not
                // rethrown.
                _msgBoxShower.ShowError(ex.Message);
            }
        }

        public bool CustomLabelVisible
        {
            // Depends on the stored template type, which StoreSelectedLabelTemplate updates; this
            // is why the Template setter raises this property's change.
            get { return _labelUtility.IsCustomLabelVisible(_settings.LabelTemplateType); }
        }

        public bool AutoPrintWhenTintingVisible
        {
            get { return _tinterUtility.AreTintersAvailable(); }
        }

        #endregion

        #region Store Settings

        // If empty, "None" will display in the combobox, other wise the full path to the printer is displayed
        public string Printer
        {
            get
            {
                var selectedPrinter = _settings.Printer;
                if (string.IsNullOrEmpty(selectedPrinter)) return Strings.None;
                return selectedPrinter;
            }
            set
            {
                // Reverses the getter's mapping by storing None as an empty string. Value must not
                // be null, since Equals is called on it.
                _settings.Printer = value.Equals(Strings.None) ? "" : value;
                OnPropertyChanged("CustomLabelVisible");
                // PrintButtonVisible comes from the model's IsPrinterSelected, so it is refreshed
                // here along with the other printer-dependent properties.
                OnPropertyChanged("PrintButtonVisible");
                OnPropertyChanged("LabelTemplateEnabled");
            }
        }

        // There may be an older version of the label templates present. 
        // We are doing our best to update the description as we translate.
        public string Template
        {
            get
            {
                var labelTemplateDescription = _settings.LabelTemplateDescription;
                return GetOrSelectLabelTemplateDescription(labelTemplateDescription);
            }
            set
            {
                StoreSelectedLabelTemplate(value);
                OnPropertyChanged("Template");
                OnPropertyChanged("CustomLabelVisible");
            }
        }

        private string GetOrSelectLabelTemplateDescription(string labelTemplateDescription)
        {
            // Cases, in order: an empty description selects the first listed template; a listed
            // description is returned unchanged; an unlisted one is replaced by a listed template
            // of the same type, which is stored; failing that, the first template is used. With an
            // empty list the result is an empty string and nothing is stored.
            if (string.IsNullOrEmpty(labelTemplateDescription))
            {
                return SelectAndReturnFirstAvailableLabelTemplate();
            }
            if (TemplateList.Contains(labelTemplateDescription)) return labelTemplateDescription;
            var templateType = LabelTemplateTypeFactory.GetLabelTemplateType(labelTemplateDescription);
            var templateDescription = FindAvailableTemplateDescriptionForTemplateType(templateType);
            if (!StringUtils.IsEmpty(templateDescription))
            {
                // just redirect...
                StoreSelectedLabelTemplate(templateDescription);
                return templateDescription;
            }

            return SelectAndReturnFirstAvailableLabelTemplate();
        }

        private string SelectAndReturnFirstAvailableLabelTemplate()
        {
            if (TemplateList.Count > 0)
            {
                StoreSelectedLabelTemplate(TemplateList[0]);
                return TemplateList[0];
            }
            return "";
        }

        private string FindAvailableTemplateDescriptionForTemplateType(ELabelTemplateType templateType)
        {
            // Returns null when no listed template maps to the requested type.
            return
              TemplateList.FirstOrDefault(
                templateDescription => templateType == LabelTemplateTypeFactory.GetLabelTemplateType(templateDescription));
        }

        private void StoreSelectedLabelTemplate(string labelTemplateDescription)
        {
            _settings.LabelTemplateDescription = labelTemplateDescription;

            // The type is always derived from the description, so the two settings agree, and both
            // are saved at once.
            _settings.LabelTemplateType = LabelTemplateTypeFactory.GetLabelTemplateType(labelTemplateDescription);
            _settings.Save();
        }

        public bool AutoPrintWhenTinting
        {
            get { return _settings.AutoPrintWhenTinting; }
            // Not saved here, unlike template changes.
            set { _settings.AutoPrintWhenTinting = value; }
        }

        public string CustomLabelTitle
        {
            get { return _settings.CustomLabelTitle; }
            set { _settings.CustomLabelTitle = value; }
        }

        public bool PrintButtonVisible
        {
            get { return _printerSetupModel.IsPrinterSelected; }
        }

        #endregion
    }
}
