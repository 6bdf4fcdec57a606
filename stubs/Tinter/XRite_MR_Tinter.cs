// Stand-in for the tinter COM server MR_TINTERLib.XRite_MR_Tinter, which sends formulas to the
// dispensers of many makers. This one offers a single simulated tinter, "FM - XML" (a protocol that the program sends a job file to), which
// writes each tint job to the file named by setFilePath/setFileName: one "key=value" line per value the
// program set, then one "Colorant n=name;amount" line per pigment. Compiled into EvreRo (linked from its
// project) because the class implements the event interface that EvreRo's MR_TINTERLib interop declares.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace MR_TINTERLib
{
    public class XRite_MR_Tinter : _IXRite_MR_TinterEvents_Event
    {
        private const string SimulatedTinter = "FM - XML";
        private const int TintFailed = 99;
        private readonly SortedDictionary<string, string> _values = new SortedDictionary<string, string>();
        private readonly SortedDictionary<int, string[]> _colorants = new SortedDictionary<int, string[]>();
        private readonly List<string> _outOfStock = new List<string>();

        public event _IXRite_MR_TinterEvents_LowColorantEventHandler LowColorant;
        public event _IXRite_MR_TinterEvents_DispenserWarningEventHandler DispenserWarning;

        public string GetSupportedTinters()
        {
            return "<Tinters><Tinter>" + SimulatedTinter + "</Tinter></Tinters>";
        }

        public string GetSupportedTinterBrandsAsString()
        {
            return "<Tinters><Tinter><Name>Simulator</Name><Protocol TinterID=\"" + SimulatedTinter + "\">" + SimulatedTinter + "</Protocol></Tinter></Tinters>";
        }

        /// <summary>Writes the job; result 0 on success, 99 when the tinter or the file is not set up.</summary>
        public void WombatTint(ref int result)
        {
            string tinter, path, name;
            _values.TryGetValue("TinterName", out tinter);
            _values.TryGetValue("FilePath", out path);
            _values.TryGetValue("FileName", out name);
            if (tinter != SimulatedTinter || string.IsNullOrEmpty(path) || string.IsNullOrEmpty(name) || !Directory.Exists(path))
            {
                result = TintFailed;
                return;
            }
            if (_colorants.Values.Any(c => _outOfStock.Contains(c[0])))
            {
                LowColorant?.Invoke();
                result = TintFailed;
                return;
            }
            var job = new StringBuilder();
            foreach (var value in _values) job.AppendLine(value.Key + "=" + value.Value);
            foreach (var colorant in _colorants) job.AppendLine("Colorant " + colorant.Key + "=" + string.Join(";", colorant.Value));
            File.WriteAllText(Path.Combine(path, name), job.ToString());
            _colorants.Clear();
            result = 0;
        }

        public void TrackDispense(object pDispXml) { Set("TrackDispense", Convert.ToString(pDispXml)); }
        public int Mix_Clariant() { return 1; }
        public int Purge_Clariant() { return 1; }
        public object GetLowColorantsClariant() { return _outOfStock.ToArray(); }

        public void SetColorantsOutOfStock(object pOutOfStock)
        {
            _outOfStock.Clear();
            var names = pOutOfStock as IEnumerable<string>;
            if (names != null) _outOfStock.AddRange(names);
        }

        public void ClosePort() { }
        public void Pause(int lTimeout) { }
        public void Continue() { }
        public void CancelEvent() { _colorants.Clear(); }
        public void BringWindowToTopWombat(string application) { }
        public void LogErrorText(string message) { DispenserWarning?.Invoke(message); }

        private void Set(string key, string value) { _values[key] = value ?? ""; }

        private void SetColorant(int location, int field, string value)
        {
            string[] colorant;
            if (!_colorants.TryGetValue(location, out colorant)) _colorants[location] = colorant = new[] { "", "" };
            colorant[field] = value ?? "";
        }

        public void setFileName(string value) { Set("FileName", value); }
        public void setTinterName(string value) { Set("TinterName", value); }
        public void setStrDE1(string value) { Set("DE", value); }
        public void setTinterNumber(string value) { Set("TinterNumber", value); }
        public void setFilePath(string value) { Set("FilePath", value); }
        public void setColorTrackerMode(string value) { Set("ColorTrackerMode", value); }
        public void setPort(string value) { Set("Port", value); }
        public void setBaseID(string value) { Set("BaseID", value); }
        public void setTinterNum(string value) { Set("TinterNum", value); }
        public void setProduct0(string value) { Set("Product0", value); }
        public void setProduct1(string value) { Set("Product1", value); }
        public void setProduct2(string value) { Set("Product2", value); }
        public void setFormulaName(string value) { Set("FormulaName", value); }
        public void setFormulaNumber(string value) { Set("FormulaNumber", value); }
        public void setPaintSource(string value) { Set("PaintSource", value); }
        public void setColorSource(string value) { Set("ColorSource", value); }
        public void setTransactionID(string value) { Set("TransactionID", value); }
        public void setDisplayDataMode(string value) { Set("DisplayDataMode", value); }
        public void setCanVolume(string value) { Set("CanVolume", value); }
        public void setCanCount(string value) { Set("CanCount", value); }
        public void setCanSize(string value) { Set("CanSize", value); }
        public void setBaseName(string value) { Set("BaseName", value); }
        public void setBarcode(string value) { Set("Barcode", value); }
        public void setFormulaCode(string value) { Set("FormulaCode", value); }
        public void setFormulaToDispenser(string value) { Set("FormulaToDispenser", value); }
        public void setConfigMajor(string value) { Set("ConfigMajor", value); }
        public void setConfigMinor(string value) { Set("ConfigMinor", value); }
        public void setConfigSubMinor(string value) { Set("ConfigSubMinor", value); }
        public void setConfigSubSubMinor(string value) { Set("ConfigSubSubMinor", value); }
        public void setMajorTitle(string value) { Set("MajorTitle", value); }
        public void setCustomerFirstName(string value) { Set("CustomerFirstName", value); }
        public void setCustomerLastName(string value) { Set("CustomerLastName", value); }
        public void setRgb(string value) { Set("Rgb", value); }
        public void setEffectiveShotSize(string value) { Set("EffectiveShotSize", value); }
        public void setProductLine(string value) { Set("ProductLine", value); }
        public void setDatabasePath(string value) { Set("DatabasePath", value); }
        public void setPath(string value) { Set("Path", value); }
        public void setGDataID(string value) { Set("GDataID", value); }
        public void setOverrideCorobUnits(int value) { Set("OverrideCorobUnits", value.ToString()); }
        public void setDispenseByWeight(int value) { Set("DispenseByWeight", value.ToString()); }
        public void setMajorUnit(string value, int atLocation) { Set("MajorUnit " + atLocation, value); }
        public void setMinorUnit(string value, int atLocation) { Set("MinorUnit " + atLocation, value); }
        public void setSubMinorUnit(string value, int atLocation) { Set("SubMinorUnit " + atLocation, value); }
        public void setSubSubMinorUnit(string value, int atLocation) { Set("SubSubMinorUnit " + atLocation, value); }
        public void setColorantName(string value, int atLocation) { SetColorant(atLocation, 0, value); }
        public void setColorantOzAmount(string value, int atLocation) { SetColorant(atLocation, 1, value); }
        public void setColorantGramAmount(string value, int atLocation) { SetColorant(atLocation, 1, value); }
    }
}
