/*
 * Row view model for one paint line in barcode setup. It holds the barcode set names offered for
 * that line and reads and writes the line's selected set through the model, which persists each
 * change.
 */
using System.Collections.Generic;
using System.Linq;
using SoldaTix;
using SoldaTix.MVVM;

namespace Dalmelor.Housekeeping.BarCodes
{
    public class BarCodeSettingValue : ViewModelBase
    {
        private readonly IDatabase _paintLine;
        private readonly SmartObservableCollection<string> _barCodeSets;
        private string _selectedBarCodeSetValue;
        private readonly IBarCodesSetupModel _model;

        public BarCodeSettingValue(IDatabase paintLine, IEnumerable<string> barCodeSets, IBarCodesSetupModel model)
        {
            _paintLine = paintLine;
            _model = model;
            _barCodeSets = new SmartObservableCollection<string>();
            _barCodeSets.AddRange(barCodeSets);
            Initialize();
        }

        private void Initialize()
        {
            var foundSelectedBarCodeSetValue = _model.GetSelectedBarCodeSetForPaintDatabase(_paintLine);
            // When the stored name matches an entry, it is assigned through the setter, which
            // calls SetBarCodeSelection and saves it again. A name present twice is written once
            // per copy. When nothing matches, nothing is assigned and the getter returns the
            // localized Default text.
            foreach (var barCodeSetName in _barCodeSets.Where(barCodeSetName => barCodeSetName.Equals(foundSelectedBarCodeSetValue)))
            {
                SelectedBarCodeSetValue = foundSelectedBarCodeSetValue;
            }
        }

        public string PaintLineName { get { return string.Format("{0} ({1})", _paintLine.Name, _paintLine.Part); } }

        public SmartObservableCollection<string> BarCodeSetList { get { return _barCodeSets; } }
        public string SelectedBarCodeSetValue {
            get
            {
                // Once a non-empty value has been set, the getter returns the model's stored
                // selection, not the field, so it reflects what was persisted.
                if (!string.IsNullOrEmpty(_selectedBarCodeSetValue))
                {
                    return _model.GetSelectedBarCodeSetForPaintDatabase(_paintLine);
                }
                return Properties.Strings.Default;
            }
            // Each assignment persists at once through the model. No property change is raised
            // here.
            set { _selectedBarCodeSetValue = value; _model.SetBarCodeSelection(_paintLine, value); }
        }
    }
}
