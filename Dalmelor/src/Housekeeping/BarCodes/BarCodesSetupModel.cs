/*
 * Barcode housekeeping model backed by the settings wrapper. Three flags are read from settings
 * and saved on every write. The paint line list keeps the installed lines whose part is enabled in
 * settings. Barcode set names come from the base barcode reader for each line. Each line's
 * selected set is stored as a "part\nsetName" string in SelectedBarCodeSetForDatabase. Selecting a
 * set saves settings, reloads that line's reader and fires SelectedBarCodeSetForDatabaseChanged,
 * while settings' PaintLineListChanged is forwarded as AvailablePaintLinesChanged.
 */
using System.Collections.Generic;
using System.Linq;
using SoldaTix;
using SoldaTix.Utility;
using GalsaRio;
using GalsaRio.CustomerFiles;

namespace Dalmelor.Housekeeping.BarCodes
{
    class BarCodesSetupModel : IBarCodesSetupModel
    {
        private readonly ISettingsWrapper _settingsWrapper;
        private List<IDatabase> _installedPaintLineList;
        private readonly IGalsaRio _galsaRio;
        private readonly IPaintLineFactory _paintLineFactory;

        public event System.Action SelectedBarCodeSetForDatabaseChanged;
        public event System.Action AvailablePaintLinesChanged;

        public BarCodesSetupModel(ISettingsWrapper settingsWrapper, IPaintLineFactory paintLineFactory, IGalsaRio galsaRio)
        {
            _settingsWrapper = settingsWrapper;
            _galsaRio = galsaRio;
            _paintLineFactory = paintLineFactory;
            // The settings event is re-raised, so view models only need to subscribe to the model.
            _settingsWrapper.PaintLineListChanged += () => ActionHelper.FireAction(AvailablePaintLinesChanged);
        }

        public bool EnableColorCardBarcodeScanning { get { return _settingsWrapper.EnableColorCardBarcodeScanning; } }

        public bool RequireBarCodeScanningWhenTinting { get { return _settingsWrapper.RequireBarcodeScanningWhenTinting; } }

        public bool SendBarcodeToDispenser { get { return _settingsWrapper.SendBarcodeToDispenser; } set { _settingsWrapper.SendBarcodeToDispenser = value; _settingsWrapper.Save(); } }

        public void StoreEnableColorCardBarcodeScanning(bool requireScanning)
        {
            _settingsWrapper.EnableColorCardBarcodeScanning = requireScanning;
            _settingsWrapper.Save();
        }

        public void StoreRequireBarCodeScanningWhenTinting(bool requireScanning)
        {
            _settingsWrapper.RequireBarcodeScanningWhenTinting = requireScanning;
            _settingsWrapper.Save();
        }

        public IEnumerable<IDatabase> GetPaintLines()
        {
            var paintLinesList = new List<IDatabase>();
            // The installed list is fetched fresh on every call. The output follows the order of
            // EnabledPaintLines, so a part listed twice in settings yields its lines twice, and
            // every installed line sharing a part is added. Parts beginning with CF803 or CFH803
            // in any letter case are excluded even when enabled.
            _installedPaintLineList = _paintLineFactory.GetAllPaintLinesUnfilteredUnSorted();
            foreach (var partNum in _settingsWrapper.EnabledPaintLines)
            {
                var partNumber = partNum;
                foreach (var pLine in _installedPaintLineList.Where(pLine => pLine.Part.Equals(partNumber) && !pLine.Part.ToUpper().StartsWith("CF803") && !pLine.Part.ToUpper().StartsWith("CFH803")))
                {
                    paintLinesList.Add(pLine);
                }
            }
            return paintLinesList;
        }

        public IEnumerable<string> GetBarCodeSetsForPaintLine(IDatabase paintLineDb)
        {
            var baseBarcodeReader = _galsaRio.GetBaseBarcodeReader(paintLineDb);
            var availableBarcodesForPaintLine = baseBarcodeReader.GetBarcodeSetNamesForPaintLine(paintLineDb);
            return availableBarcodesForPaintLine;
        }

        public void SetBarCodeSelection(IDatabase paintLineDb, string value)
        {
            var done = false;
            // Entries are "part\nsetName", and empty entries are skipped. The first entry whose
            // part matches is overwritten; otherwise a new entry is appended. Example: ["P1\nA"]
            // with part P2 and set "B" becomes ["P1\nA", "P2\nB"].
            for(var i = 0; i < _settingsWrapper.SelectedBarCodeSetForDatabase.Count; i++)
            {
                var barCodeSetting = _settingsWrapper.SelectedBarCodeSetForDatabase[i];
                if (string.IsNullOrEmpty(barCodeSetting)) continue;
                var codePair = barCodeSetting.Split('\n');
                if(codePair[0].Equals(paintLineDb.Part))
                {
                    _settingsWrapper.SelectedBarCodeSetForDatabase[i] = paintLineDb.Part + "\n" + value;
                    done = true;
                    break;
                }
            }
            if(!done)
            {
                _settingsWrapper.SelectedBarCodeSetForDatabase.Add(paintLineDb.Part + "\n" + value);
            }
            // Settings are saved before the reader is reloaded with the new set name and before
            // listeners are notified.
            _settingsWrapper.Save();
            _galsaRio.GetBaseBarcodeReader(paintLineDb).ReloadReaderForSelectedBarcode(value);
            ActionHelper.FireAction(SelectedBarCodeSetForDatabaseChanged);
        }

        public string GetSelectedBarCodeSetForPaintDatabase(IDatabase paintLineDb)
        {
            var paintLineBarCodeSetting = "";
            // The first non-empty entry whose text before the newline equals the line's part wins.
            // codePair[1] is the text after that newline.
            foreach(var codePair in _settingsWrapper.SelectedBarCodeSetForDatabase.Cast<string>().Where(barCodeSetting => !string.IsNullOrEmpty(barCodeSetting)).Select(barCodeSetting => barCodeSetting.Split('\n')).Where(codePair => codePair[0].Equals(paintLineDb.Part)))
            {
                paintLineBarCodeSetting = codePair[1];
                break;
            }

            // If no entry exists, or the stored set name is empty (e.g. "P1\n"), the reader's
            // default set name for the line is returned instead.
            if(string.IsNullOrEmpty(paintLineBarCodeSetting))
            {
                paintLineBarCodeSetting = _galsaRio.GetBaseBarcodeReader(paintLineDb).GetDefaultBarcodeSetName(paintLineDb);
            }
            return paintLineBarCodeSetting;
        }
    }
}
