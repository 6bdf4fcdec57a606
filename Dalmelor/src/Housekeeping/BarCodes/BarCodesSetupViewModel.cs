/*
 * View model for the barcode setup screen. It copies the two scanning flags from the model at
 * start-up and writes changes back through the model, showing any exception text as an error.
 * SendBarcodeToDispenser passes straight through to the model. PaintLineBarCodeList holds one
 * BarCodeSettingValue per enabled paint line and is refilled whenever the model raises
 * AvailablePaintLinesChanged.
 */
using System;
using SoldaTix;
using SoldaTix.MVVM;

namespace Dalmelor.Housekeeping.BarCodes
{
    class BarCodesSetupViewModel : ViewModelBase
    {
        private readonly IBarCodesSetupModel _model;
        private readonly IMessageShower _shower;
        private bool _enableColorCardBarcodeScanning;
        private bool _requireBarCodeScanningWhenTinting;

        public BarCodesSetupViewModel(IBarCodesSetupModel model, IMessageShower shower)
        {
            _model = model;
            _shower = shower;
            // The handler uses PaintLineBarCodeList, which Initialize creates right after the
            // subscription.
            _model.AvailablePaintLinesChanged += OnAvailablePaintLinesChanged;

            Initialize();
        }

        void OnAvailablePaintLinesChanged()
        {
            // The existing collection is cleared and refilled rather than replaced, so bound lists
            // update. Each new row reads its stored selection from the model in its constructor.
            PaintLineBarCodeList.Clear();
            foreach (var paint in _model.GetPaintLines())
            {
                var barCodesForPaint = _model.GetBarCodeSetsForPaintLine(paint);
                PaintLineBarCodeList.Add(new BarCodeSettingValue(paint, barCodesForPaint, _model));
            }
        }

        public void  Initialize()
        {
            _enableColorCardBarcodeScanning = _model.EnableColorCardBarcodeScanning;
            _requireBarCodeScanningWhenTinting = _model.RequireBarCodeScanningWhenTinting;
            PaintLineBarCodeList = new SmartObservableCollection<BarCodeSettingValue>();
            OnAvailablePaintLinesChanged();
        }

        public SmartObservableCollection<BarCodeSettingValue> PaintLineBarCodeList { get; private set; }

        public bool EnableColorCardBarcodeScanning
        {
            get
            {
                return _enableColorCardBarcodeScanning;
            }
            set
            {
                try
                {
                    // The field changes before the store call, so after an exception the property
                    // still returns the new value and only the error message reports the failure.
                    _enableColorCardBarcodeScanning = value;
                    _model.StoreEnableColorCardBarcodeScanning(value);
                }
                catch (Exception e)
                {
                    _shower.ShowError(e.Message);
                }
            }
        }

        public bool RequireBarCodeScanningWhenTinting
        {
            get
            {
                return _requireBarCodeScanningWhenTinting;
            }
            set
            {
                try
                {
                    _requireBarCodeScanningWhenTinting = value;
                    _model.StoreRequireBarCodeScanningWhenTinting(value);
                }
                catch (Exception e)
                {
                    _shower.ShowError(e.Message);
                }
            }
        }

        /// <summary>
        /// Nothing is cached here. Each set goes to the model, which saves immediately, and
        /// exceptions are not caught, unlike the two flags above.
        /// </summary>
        public bool SendBarcodeToDispenser { get { return _model.SendBarcodeToDispenser; } set { _model.SendBarcodeToDispenser = value; } }
    }
}
