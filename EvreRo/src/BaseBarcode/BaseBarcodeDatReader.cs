/*
 * Loads barcode.dat-style files from a paint database folder into lookup tables keyed by colorant
 * file and base name, and answers barcode queries for a product selection, base and can size
 * index. Construction and ReloadReaderForSelectedBarcode resolve the selected UPC set to one file,
 * or to every distinct set file for the "All" set, and parse each file into its own dictionary in
 * _baseBarcodeCollection. Parsing works through the _baseBarcode field: each load first assigns a
 * fresh dictionary to it, ParseBarCodeDatFile and ParseBase fill it, and the load then appends it.
 * Static helpers find candidate files by name and read their [UPCSet] names to build the set list
 * and choose a default. BaseBarcodeItem is a record compared by value on use type, sheen, product
 * and base.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using SoldaTix.Paint;
using SoldaTix.Utility;
using log4net;

namespace EvreRo.BaseBarcode
{
    public class BaseBarcodeDatReader: SoldaTix.BaseBarcode.IBaseBarcodeReader
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(BaseBarcodeDatReader));

        private readonly IPaintDatabase _paintDatabase;
        private readonly SoldaTix.IDatabase _database;
        private string _selectedBarCodeSet;
        /// <summary>
        /// Working reference to the dictionary ParseBase is filling during the current parse; it is
        /// reassigned for every file loaded.
        /// </summary>
        private Dictionary<ColorantBase, IList<string>> _baseBarcode;

        /// <summary>
        /// Holds one dictionary per parsed file, in load order. GetBarcodeFor reads all of them, so
        /// under the "All" set a query returns one line for each file that knows the base.
        /// </summary>
        private List<Dictionary<ColorantBase, IList<string>>> _baseBarcodeCollection;

        const string BarcodeFileName = "barcode.dat";
        
        public BaseBarcodeDatReader(IPaintDatabase paintDatabase, SoldaTix.IDatabase database, string selectedBarCodeSet)
        {
            _paintDatabase = paintDatabase;
            _database = database;
            _selectedBarCodeSet = selectedBarCodeSet;
            _baseBarcodeCollection = new List<Dictionary<ColorantBase, IList<string>>>();
            // The constructor parses straight away, so format errors, and a missing file when a
            // single named set is selected, surface here.
            ReloadReaderForSelectedBarcode(selectedBarCodeSet);
        }

        public string GetBarcodeFor(IList<string> productSelections, string baseType, int canSizeIndex, bool anySet = false)
        {
            // Returns an empty string instead of throwing for missing selections or a negative can
            // index. A can index past the end of a base's list adds no barcode for that file.
            if (productSelections == null || productSelections.Count < 1  || canSizeIndex < 0)
            {
                return "";
            }

            // The colorant file comes from the paint database for the selections, and baseType
            // must match the base name exactly as it is written after BASE= in the file.
            var colorantBase = new ColorantBase(_paintDatabase.GetColorantFileForCategorySelections(productSelections), baseType);

            var barcode = string.Empty;
            // Example: two loaded files whose entries for this base are "111,222" and "333,444",
            // with canSizeIndex 1, give "222\n444\n". A file that lacks the base, or has fewer
            // cans, adds nothing.
            foreach (var baseBarcode in _baseBarcodeCollection)
            {
                if (baseBarcode.ContainsKey(colorantBase) && canSizeIndex < baseBarcode[colorantBase].Count)
                {
                    barcode += baseBarcode[colorantBase][canSizeIndex];
                    barcode += "\n";
                }
            }

            // An "n/a" entry is stored as "" but still adds "\n", so the result is not empty and
            // no log line is written.
            if (StringUtils.IsEmpty(barcode))
            {
                // Missing second or third selections are logged as empty text.
                Log.Info(string.Format("No Bar Code in '{0}' set '{1}', base '{2}', can '{3}', options '{4} {5} {6}'",
                                        _database.Name, _selectedBarCodeSet, baseType, canSizeIndex, productSelections[0] ?? "", productSelections.ElementAtOrDefault(1) ?? "", productSelections.ElementAtOrDefault(2) ?? ""));
            }

            return barcode;
        }

        public IEnumerable<SoldaTix.BaseBarcode.BaseBarcodeSQLItem> GetBarcodes()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Expected layout: a "[NAME.XC]" header, then a line that is skipped without being read
        /// (the PL= line), then one or more "BASE=" lines. Any other lines, such as the [UPCSet]
        /// block, are passed over.
        /// </summary>
        void ParseBarCodeDatFile(string filePath)
        {
            using (StreamReader barCodeReader = File.OpenText(filePath))
            {
                var currentLine = barCodeReader.ReadLine();

                // When a run of base lines ends, currentLine already holds the following non-base
                // line, so the loop tests it as the next header without reading again.
                while (!barCodeReader.EndOfStream)
                {
                    if (IsXCFileLine(currentLine))
                    {
                        var xcFile = ParseXCFileLine(currentLine);
                        // Get Past PL Line
                        barCodeReader.ReadLine();

                        currentLine = barCodeReader.ReadLine();
                        // The do runs ParseBase once unconditionally. Each header must therefore
                        // be followed, after the PL line, by at least one BASE= line, or ParseBase
                        // throws.
                        do
                        {
                            ParseBase(currentLine, xcFile);
                            currentLine = barCodeReader.ReadLine();
                        } while (currentLine != null && IsBaseLine(currentLine));
                    }
                    else
                    {
                        currentLine = barCodeReader.ReadLine();
                    }
                }

            }
        }

        private void ParseBase(string baseLine, string xcFile)
        {
            if (!IsBaseLine(baseLine))
            {
                throw new ApplicationException(string.Format("Failed to parse barcode.dat file.  Expected Base entry matching 'Base=...', but got '{0}'", baseLine));
            }

            // Substring(5) drops the five characters of "BASE=". For example, "BASE=White,123,n/a"
            // splits into "White", "123" and "n/a".
            var baseBarCodes = baseLine.Substring(5, baseLine.Length - 5).Split(',');

            if (baseBarCodes.Length < 1)
            {
                throw new ApplicationException(string.Format("Failed to parse barcode.dat file.  Expected Base entry matching 'Base=<BaseName>,<BarCodeForCan1>,<BarCodeForCan2>,etc', but got '{0}'", baseLine));
            }

            var baseName = baseBarCodes[0];
            var _barCodes = new List<string>();
            // The list position is the can size index that GetBarcodeFor uses, which is why "n/a"
            // entries are kept as "" to hold their place.
            for (var i = 1; i < baseBarCodes.Length; i++)
            {
                _barCodes.Add(GetBarCode(baseBarCodes[i]));
            }

            // Dictionary.Add throws when an equal key has already been added from the same file.
            _baseBarcode.Add(new ColorantBase(xcFile, baseName), _barCodes);
        }

        private static bool IsBaseLine(string baseLine)
        {
            // The prefix check is case-sensitive, so a line starting "Base=" is not treated as a
            // base line.
            return baseLine.StartsWith("BASE=");
        }

        private static string GetBarCode(string barCodeEntry)
        {
            // "n/a" is matched in any letter case.
            if (barCodeEntry.ToLower().Equals("n/a"))
            {
                return "";
            }
            return barCodeEntry;
        }

        private static string ParseXCFileLine(string xcFileLine)
        {
            // Strips the first and last characters, so "[WHITE.XC]" becomes "WHITE.XC".
            string xcFile = xcFileLine.Substring(1, xcFileLine.Length - 2);
            if (!xcFile.EndsWith(".XC", ignoreCase: true, culture: CultureInfo.CurrentCulture))
            {
                throw new ApplicationException(string.Format("Failed to parse barcode.dat file.  Expected Colorant File entry matching '[COLORANTFILE.XC]', but got '{0}'", xcFileLine));
            }
            return xcFile;
        }

        public static string ParseUPCSetName(string filePath)
        {
            // Reads the whole file. The set name is the text between the first and second '=' of
            // the line directly after an exact "[UPCSet]" line; for example, "Name=Retail" gives
            // "Retail". Returns null when there is no such header. The header must not be the last
            // line, and the line after it must contain '='.
            var tmp = File.ReadAllLines(filePath);
            var indexOfSetName = Array.IndexOf(tmp, "[UPCSet]");
            return indexOfSetName == -1 ? null : tmp[indexOfSetName + 1].Split('=')[1];
        }

        private static bool IsXCFileLine(string xcFileLine)
        {
            // Headers must start with '[' and contain ".XC]" in upper case.
            return xcFileLine.StartsWith("[") && xcFileLine.Contains(".XC]");
        }

        public bool HasBarCodes(SoldaTix.IDatabase database)
        {
            // True when the folder holds any file whose path contains "BARCODE" in any case,
            // whether or not that file parses.
            return GetBarcodeFiles(database.Path).Any();
        }

        public string GetBarcodeDatForUPCSet(SoldaTix.IDatabase database, string selectedSetName)
        {
            // Each candidate file is read in full until one declares the set name. Files without a
            // [UPCSet] header never match.
            var barcode = GetBarcodeFiles(database.Path).FirstOrDefault(file => selectedSetName == ParseUPCSetName(file));
            if (barcode == null)
            {
                Log.Info(string.Format("Barcode.dat with set name [{0}] not found, using default [{1}]", selectedSetName, Path.Combine(database.Path, BarcodeFileName)));
                // Falls back to barcode.dat without checking that it exists. This is how the
                // Default set and any unknown name resolve.
                return Path.Combine(database.Path, BarcodeFileName);
            }

            Log.Info(barcode + " contains UPC set name " + selectedSetName);
            return barcode;
        }

        public IEnumerable<string> GetBarcodeSetNamesForPaintLine(SoldaTix.IDatabase database)
        {
            var setNames = new List<string>();

            if (Directory.Exists(database.Path))
            {
                // The Where against setNames is evaluated lazily during the loop, so a name
                // repeated across files is added only once. Null and empty names are dropped.
                foreach (var upcSetName in GetBarcodeFiles(database.Path).ToList().Select(ParseUPCSetName).Where(setName => !setNames.Contains(setName)).Where(setName => !string.IsNullOrEmpty(setName)))
                {
                    setNames.Add(upcSetName);
                }
            }

            // Example: files naming "Retail", "Retail" and "Pro" give Retail, Pro, Default, All.
            // With no named files the list is only Default, without All.
            if (!setNames.Contains(Properties.Strings.Default))
            {
                setNames.Add(Properties.Strings.Default);
            }

            if (setNames.Count > 1 && !setNames.Contains(Properties.Strings.All))
            {
                setNames.Add(Properties.Strings.All);
            }

            return setNames;
        }

        public void ReloadReaderForSelectedBarcode(string selectedBarCodeSet)
        {
            // Clearing first means a reload replaces the previous tables rather than adding to
            // them.
            _baseBarcodeCollection.Clear();

            _selectedBarCodeSet = selectedBarCodeSet;

            string barCodeDatPath;
            if (_selectedBarCodeSet == Properties.Strings.All)
            {
                // Several set names can resolve to the same file, because unknown names and
                // Default all fall back to barcode.dat. Paths are therefore tracked
                // case-insensitively so each file is parsed once.
                var loadedPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (var setName in GetBarcodeSetNamesForPaintLine(_database))
                {
                    if (setName == Properties.Strings.All)
                    {
                        continue;
                    }

                    // This must be a fresh dictionary before parsing, since ParseBase writes into
                    // this field.
                    _baseBarcode = new Dictionary<ColorantBase, IList<string>>();
                    barCodeDatPath = GetBarcodeDatForUPCSet(_database, setName);
                    // Missing files are skipped here. In the single-set branch below,
                    // File.OpenText throws for a missing file instead.
                    if (!File.Exists(barCodeDatPath) || !loadedPaths.Add(barCodeDatPath))
                    {
                        continue;
                    }
                    ParseBarCodeDatFile(barCodeDatPath);
                    _baseBarcodeCollection.Add(_baseBarcode);
                }
            }
            else
            {
                _baseBarcode = new Dictionary<ColorantBase, IList<string>>();
                barCodeDatPath = GetBarcodeDatForUPCSet(_database, selectedBarCodeSet);
                ParseBarCodeDatFile(barCodeDatPath);
                _baseBarcodeCollection.Add(_baseBarcode);
            }
        }

        public string GetDefaultBarcodeSetName(SoldaTix.IDatabase paintLineDb)
        {
            string setName = null;
            // barcode.dat is read from this reader's own database folder, while the set names come
            // from paintLineDb.
            var barcodeDatFilename = Path.Combine(_database.Path, BarcodeFileName);
            if (File.Exists(barcodeDatFilename))
            {
                setName = ParseUPCSetName(barcodeDatFilename);
            }

            // A barcode.dat without a [UPCSet] header yields null. The set list always contains
            // Default and contains All only when it has more than one entry, so All is chosen
            // whenever at least one named set file exists.
            if (string.IsNullOrEmpty(setName))
            {
                setName = GetBarcodeSetNamesForPaintLine(paintLineDb).Count() > 1
                    ? Properties.Strings.All
                    : Properties.Strings.Default;
            }

            return setName;
        }

        private static IEnumerable<string> GetBarcodeFiles(string filePath)
        {
            // A missing folder gives an empty list. Otherwise every file in the folder whose full
            // path, upper-cased, contains "BARCODE" is returned.
            if (!Directory.Exists(filePath))
            {
                var emptyFiles = new List<string>();
                return emptyFiles;
            }
            var files = Directory.EnumerateFiles(filePath).ToList();
            return files.Where(datFile => datFile.ToUpper().Contains("BARCODE"));
        }

    }

    /// <summary>
    /// Record of use type, sheen, product and base with its per-can barcodes. Equality and hashing
    /// use only the four strings, so CanSizeBarcodes never affects comparison.
    /// </summary>
    public class BaseBarcodeItem
    {
        public string UseType { get; private set; }

        public string Sheen { get; private set; }

        public string Product { get; private set; }

        public string Base { get; private set; }

        public IList<CansizeBarcode> CanSizeBarcodes { get; private set; }
            

        public BaseBarcodeItem(string useType, string sheen, string product, string @base)
        {
            UseType = useType;
            Sheen = sheen;
            Product = product;
            Base = @base;

            CanSizeBarcodes = new List<CansizeBarcode>();
        }

        public bool Equals(BaseBarcodeItem other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return Equals(other.UseType, UseType) && Equals(other.Sheen, Sheen) && Equals(other.Product, Product) && Equals(other.Base, Base);
        }

        public override bool Equals(Object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Because of this exact type check, an instance of a derived class never equals a
            // BaseBarcodeItem through this overload.
            if (obj.GetType() != typeof(BaseBarcodeItem))
            {
                return false;
            }

            return Equals((BaseBarcodeItem) obj);
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiply-and-xor wrap on overflow. Null fields contribute 0,
            // which agrees with Equals treating two nulls as equal.
            unchecked
            {
                int result = (UseType != null ? UseType.GetHashCode() : 0);
                result = (result * 397) ^ (Sheen != null ? Sheen.GetHashCode() : 0);
                result = (result * 397) ^ (Product != null ? Product.GetHashCode() : 0);
                result = (result * 397) ^ (Base != null ? Base.GetHashCode() : 0);
                return result;
            }
        }
    }
}
