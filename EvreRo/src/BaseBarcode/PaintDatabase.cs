/*
 * Turns rows read from a Barcodes.csv file into barcode.dat files, after checking the CSV.
 * BaseBarcodeCsvReader reads the header and data rows into BaseBarcodeCsvData items, each carrying
 * one UPC per set column. BaseBarcodeCsvValidation checks the header, column counts, duplicate
 * rows and can size coverage, logging through IConversionLogger before throwing.
 * BaseBarcodeDatWriter groups rows by the colorant file their four menus resolve to, builds one
 * "BASE=" line per base of that file from the matching rows, and writes one numbered file per UPC
 * set plus a plain barcode.dat. The written layout (a bracketed colorant file header, a PL line,
 * then BASE lines) is the one BaseBarcodeDatReader parses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EvreRo.Crf;
using log4net;

namespace EvreRo.BaseBarcode
{
    public class BaseBarcodeDatWriter
    {
        /// <summary>
        /// Set names come from the first row's UPC keys, so barcodeData must hold at least one row.
        /// Every row is expected to carry those same keys.
        /// </summary>
        public static void CreateBarcodeDats(List<SoldaTix.BaseBarcode.BaseBarcodeCsvData> barcodeData, SoldaTix.Paint.IPaintDatabase paintDB, string outputFolder)
        {
            ValidateBarcodeData(barcodeData);
            List<string> upcSets = barcodeData[0].UPC.Select(upc => upc.Key).ToList();

            // Example: sets "Retail" and "Pro" give barcode1.dat (Retail) and barcode2.dat (Pro),
            // each starting with a [UPCSet] block, and then barcode.dat holding Retail again with
            // no set block.
            for (int setIdx = 1; setIdx <= upcSets.Count; setIdx++)
            {
                var setName = upcSets[setIdx - 1];
                CreateBarcodeDatFile(barcodeData, paintDB, outputFolder, setName, setIdx);
            }

            var firstSetName = upcSets[0];
            // The unnumbered barcode.dat is the file the reader falls back to for the Default set
            // and for any name with no matching file.
            CreateBarcodeDatFile(barcodeData, paintDB, outputFolder, firstSetName, 0);
        }

        private static void ValidateBarcodeData(List<SoldaTix.BaseBarcode.BaseBarcodeCsvData> barcodeData)
        {
            // Only the empty string counts as blank here.
            if(barcodeData.Any(data => data.BaseID == string.Empty))
            {
                throw new System.ApplicationException("Barcodes.csv invalid: Contains blank Base ID.");
            }
        }

        private static void CreateBarcodeDatFile(List<SoldaTix.BaseBarcode.BaseBarcodeCsvData> barcodeData, 
                                                 SoldaTix.Paint.IPaintDatabase paintDB, 
                                                 string outputFolder, 
                                                 string setName, 
                                                 int setIdx)
        {
            // Sections are rebuilt for every file because MatchBaseToBarcode appends to
            // BaseAndBarcodes. Reusing them would repeat every BASE line from the previous set.
            var colorantFileSections = BuildColorantFileSections(barcodeData, paintDB);
            MatchBaseToBarcode(barcodeData, paintDB, setName, colorantFileSections);
            WriteBarcodeDatFile(outputFolder, setName, setIdx, colorantFileSections);
        }

        /// <summary>
        /// Keyed by colorant file name. The first row that maps to a file fixes the menu selections
        /// used for that whole section. Rows whose menus resolve to null are skipped.
        /// </summary>
        private static Dictionary<string, BaseBarcodeDatColorantFileSection> BuildColorantFileSections(IEnumerable<SoldaTix.BaseBarcode.BaseBarcodeCsvData> barcodeData, SoldaTix.Paint.IPaintDatabase paintDB)
        {
            var sections = new Dictionary<string, BaseBarcodeDatColorantFileSection>();

            foreach (var data in barcodeData)
            {
                List<string> selections = new List<string> { data.Menu1, data.Menu2, data.Menu3, data.Menu4 };
                var colorantFilename = paintDB.GetColorantFileForCategorySelections(selections);
                if (colorantFilename != null && !sections.ContainsKey(colorantFilename))
                {
                    sections.Add(colorantFilename,
                        new BaseBarcodeDatColorantFileSection(colorantFilename, selections));
                }
            }
            return sections;
        }

        private static void MatchBaseToBarcode(List<SoldaTix.BaseBarcode.BaseBarcodeCsvData> barcodeData, 
                                               SoldaTix.Paint.IPaintDatabase paintDB, 
                                               string setName, 
                                               Dictionary<string, BaseBarcodeDatColorantFileSection> colorantFileSections)
        {
            // Pairs each section's colorant file with each of its bases, made distinct by
            // BaseNameComparer, so each base gets one line per file.
            var colorantFileCollection = (from colorantFile in colorantFileSections.Keys
                                          from baseColorant in paintDB.GetBasesForColorantFile(
                                              colorantFile).Distinct(new SoldaTix.Paint.BaseNameComparer())
                                          select new
                                          {
                                              colorantFile,
                                              baseColorant
                                          }).ToList();

            foreach (var colorantFile in colorantFileCollection)
            {
                // A base known to the paint database but absent from every CSV row stops the
                // conversion.
                if (!barcodeData.Any(datum => datum.BaseID == colorantFile.baseColorant.Name))
                {
                    throw new BaseBarcodeException(
                        string.Format("Information for Base ID '{0}' not found in Barcodes.csv",
                            colorantFile.baseColorant.Name));
                }

                string baseBarcodeLine = "BASE=" + colorantFile.baseColorant.Name;

                var selections = colorantFileSections[colorantFile.colorantFile].Selections;

                // Only rows whose menus match the section's first selections are used. A base that
                // exists only under other menu selections for the same file gives an empty list
                // here, and conversion then stops with an error naming the base and selections.
                var barcodes = barcodeData.Where(barcode => barcode.BaseID == colorantFile.baseColorant.Name &&
                                                            barcode.Menu1 == selections[0] &&
                                                            barcode.Menu2 == selections[1] &&
                                                            barcode.Menu3 == selections[2] &&
                                                            barcode.Menu4 == selections[3]).ToList();
                if (barcodes.Count == 0)
                {
                    throw new BaseBarcodeException(
                        string.Format("Information for Base ID '{0}' with menu selections '{1}' not found in Barcodes.csv",
                            colorantFile.baseColorant.Name, string.Join(",", selections.ToArray())));
                }

                // Rows are appended in CSV order, and that order becomes the can size index the
                // reader looks up. For example, rows for 1L then 4L give "BASE=White,<1L UPC>,<4L
                // UPC>".
                foreach (var b in barcodes)
                {
                    // Indexed by set name. The UPC dictionaries built by BaseBarcodeCsvReader all
                    // use the header texts as keys.
                    baseBarcodeLine = baseBarcodeLine + ',' + b.UPC[setName];
                }

                colorantFileSections[colorantFile.colorantFile].BaseAndBarcodes.Add(baseBarcodeLine);
                // Each base overwrites the section's product, so the value from the last base
                // processed is the one written on the PL line.
                colorantFileSections[colorantFile.colorantFile].ProductLine = barcodes.First().Product;
            }
        }

        private static void WriteBarcodeDatFile(string outputFolder, string setName, int setIdx, Dictionary<string, BaseBarcodeDatColorantFileSection> colorantFileSections)
        {
            string barcodePath;
            // setIdx 0 marks the unnumbered file.
            var useFallbackFilename = setIdx == 0;
            if (useFallbackFilename)
            {
                barcodePath = Path.Combine(outputFolder, "barcode.dat");
            }
            else
            {
                barcodePath = Path.Combine(outputFolder, string.Format("barcode{0}.dat", setIdx));
            }

            // File.CreateText replaces any existing file with that name.
            using (StreamWriter sw = File.CreateText(barcodePath))
            {
                // barcode.dat gets no [UPCSet] block, so ParseUPCSetName returns null for it and
                // the reader's default falls to Default or All.
                if (!useFallbackFilename)
                {
                    WriteBarcodeSetSection(sw, setName);
                }
                foreach (KeyValuePair<string, BaseBarcodeDatColorantFileSection> colorantFileSection in colorantFileSections)
                {
                    WriteColorantFileSection(sw, colorantFileSection, outputFolder);
                }
            }
        }

        private static void WriteColorantFileSection(StreamWriter sw, KeyValuePair<string, BaseBarcodeDatColorantFileSection> colorantFileSection, string outputFolder)
        {
            sw.WriteLine("[" + colorantFileSection.Key + "]");
            // The PL line must come directly after the header, because the reader skips the line
            // after each header without reading it.
            sw.WriteLine("PL=" + colorantFileSection.Value.ProductLine);

            foreach (var baseBarcode in colorantFileSection.Value.BaseAndBarcodes)
            {
                sw.WriteLine(baseBarcode);
            }
        }

        private static void WriteBarcodeSetSection(StreamWriter sw, string setName)
        {
            sw.WriteLine("[UPCSet]");
            sw.WriteLine("Name=" + setName);
        }
    }


    /// <summary>
    /// Mutable content of one output section: the colorant file key, the menu selections that chose
    /// it, the product written on the PL line, and the finished BASE lines.
    /// </summary>
    public class BaseBarcodeDatColorantFileSection
    {
        public BaseBarcodeDatColorantFileSection(string colorantFilename, List<string> selections)
        {
            ColorantFilename = colorantFilename;
            Selections = selections;
            BaseAndBarcodes = new List<string>();
        }

        public string ColorantFilename { get; private set; }
        public List<string> Selections { get; private set; } 
        public string ProductLine { get; set; }
        public List<string> BaseAndBarcodes { get; set; }
    }

    public class BaseBarcodeCsvReader
    {
        /// <summary>
        /// Fixed column positions for eight descriptive columns. Every column from index 8 onward
        /// is one UPC set, and its header text becomes the set name.
        /// </summary>
        private const int ProductCol = 0;
        private const int Menu1Col = 1;
        private const int Menu2Col = 2;
        private const int Menu3Col = 3;
        private const int Menu4Col = 4;
        private const int BaseIDCol = 5;
        private const int BaseDisplayNameCol = 6;
        private const int CanSizeCol = 7;
        private const int FirstBarcodeCol = 8;

        public List<SoldaTix.BaseBarcode.BaseBarcodeCsvData> BarcodeData { get; private set; }

        public BaseBarcodeCsvReader(string path, IConversionLogger logger)
        {
            ParseBaseBarcodeCSV(path, logger);
        }

        private void ParseBaseBarcodeCSV(string path, IConversionLogger conversionLogger)
        {
            BarcodeData = new List<SoldaTix.BaseBarcode.BaseBarcodeCsvData>();
            // The first record must be the header row.
            var fileRecords = FileHelpers.CommonEngine.ReadCsv(path, ',', 0).ToList();
            FileHelpers.RecordIndexer headerRow = fileRecords.First();
            // The header text is wrapped in a BaseBarcodeCsvData only so the header check can read
            // it by field. It carries no UPCs.
            BaseBarcodeCsvValidation.CheckForMissingHeaderRow(new SoldaTix.BaseBarcode.BaseBarcodeCsvData(headerRow[ProductCol], headerRow[Menu1Col], headerRow[Menu2Col], headerRow[Menu3Col], headerRow[Menu4Col], headerRow[BaseIDCol], headerRow[BaseDisplayNameCol], headerRow[CanSizeCol], null, null), conversionLogger);
            // This runs before any data rows are read, so every row has as many fields as the
            // header and row[i] below stays in range.
            BaseBarcodeCsvValidation.CheckForCorrectNumberOfValuesPerLine(fileRecords, conversionLogger);
            var upcKey = headerRow[FirstBarcodeCol];
            foreach (var row in fileRecords.Skip(1))
            {
                Dictionary<string, string> upcs = new Dictionary<string, string>();
                for (int i = FirstBarcodeCol; i < row.FieldCount; i++)
                {
                    // Two set columns with the same header text make Dictionary.Add throw.
                    upcs.Add(headerRow[i], row[i]);
                }
                BarcodeData.Add(new SoldaTix.BaseBarcode.BaseBarcodeCsvData(row[ProductCol], row[Menu1Col], row[Menu2Col], row[Menu3Col], row[Menu4Col], row[BaseIDCol], row[BaseDisplayNameCol], row[CanSizeCol], upcs, upcKey));
            }
        }
    }



    /// <summary>
    /// Checks on raw records or parsed rows. Each failure is logged to the conversion logger and
    /// then thrown as BaseBarcodeException. Duplicate rows only produce a warning.
    /// </summary>
    public class BaseBarcodeCsvValidation
    {
        private readonly List<SoldaTix.BaseBarcode.BaseBarcodeCsvData> _barcodeData;
        private readonly IEnumerable<string> _canSizes;
        private readonly IConversionLogger _conversionLogger;

        public static BaseBarcodeCsvValidation Create(List<SoldaTix.BaseBarcode.BaseBarcodeCsvData> barcodeData, IEnumerable<string> canSizes, IConversionLogger conversionLogger)
        {
            return new BaseBarcodeCsvValidation(barcodeData, canSizes, conversionLogger);
        }

        private BaseBarcodeCsvValidation(List<SoldaTix.BaseBarcode.BaseBarcodeCsvData> barcodeData, IEnumerable<string> canSizes, IConversionLogger conversionLogger)
        {
            _barcodeData = barcodeData;
            _canSizes = canSizes;
            _conversionLogger = conversionLogger;
        }

        public void Validate(bool validateCMD)
        {
            // Duplicate removal runs first and changes the list passed to Create, so the can size
            // check and the caller both see the reduced list.
            CheckForDuplicateBarcodeRows(_barcodeData);

            if (validateCMD)
            {
                CheckForMissingCanSize(_barcodeData, _canSizes);
            }
        }

        public static void CheckForMissingHeaderRow(SoldaTix.BaseBarcode.BaseBarcodeCsvData barcodeDataHeader, IConversionLogger logger)
        {
            // The first five headers are compared after Trim, RemoveSpaces and upper-casing. Base
            // ID, Base Name and Can Size Name are only trimmed and upper-cased, so their inner
            // spacing must match exactly.
            if (SoldaTix.Utility.StringUtils.RemoveSpaces(barcodeDataHeader.Product.Trim()).ToUpper() != "PRODUCT" ||
                SoldaTix.Utility.StringUtils.RemoveSpaces(barcodeDataHeader.Menu1.Trim()).ToUpper() != "MENU1" ||
                SoldaTix.Utility.StringUtils.RemoveSpaces(barcodeDataHeader.Menu2.Trim()).ToUpper() != "MENU2" ||
                SoldaTix.Utility.StringUtils.RemoveSpaces(barcodeDataHeader.Menu3.Trim()).ToUpper() != "MENU3" ||
                SoldaTix.Utility.StringUtils.RemoveSpaces(barcodeDataHeader.Menu4.Trim()).ToUpper() != "MENU4" ||
                barcodeDataHeader.BaseID.Trim().ToUpper() != "BASE ID" || 
                barcodeDataHeader.BaseDisplayName.Trim().ToUpper() != "BASE NAME" || 
                barcodeDataHeader.CanSizeName.Trim().ToUpper() != "CAN SIZE NAME")
            {
                logger.LogError("Invalid Barcodes.csv - Header row must be in format: Product,Menu1,Menu2,Menu3,Menu4,Base ID,Base Name,Can Size Name,UPC Set Name1,UPC Set Name2, UPC Set Name n...");
                throw new BaseBarcodeException("Invalid Barcodes.csv - Header row must be in format: Product,Menu1,Menu2,Menu3,Menu4,Base ID,Base Name,Can Size Name,UPC Set Name1,UPC Set Name2, UPC Set Name n...");
            }
        }

        public static void CheckForCorrectNumberOfValuesPerLine(List<FileHelpers.RecordIndexer> csvFileRecords, IConversionLogger conversionLogger)
        {
            int rowLength = csvFileRecords.First().Count();
            for (int i = 0; i < csvFileRecords.Count; i++)
            {
                if (csvFileRecords[i].Count() < rowLength)
                {
                    string error = "Invalid Barcodes.csv - Line " + (i + 1) + " has too few values.";
                    conversionLogger.LogError(error, i + 1, "");
                    throw new BaseBarcodeException(error);
                }
                if (csvFileRecords[i].Count() > rowLength)
                {
                    string error = "Invalid Barcodes.csv - Line " + (i + 1) + " has too many values.";
                    conversionLogger.LogError(error, i + 1, "");
                    throw new BaseBarcodeException(error);
                }
            }
        }

        private void CheckForMissingCanSize(IEnumerable<SoldaTix.BaseBarcode.BaseBarcodeCsvData> barcodeData, IEnumerable<string> canSizes)
        {
            // Bases are grouped by ID alone across products and menus, so one row per can size
            // name anywhere in the file satisfies the check. Example: with can sizes "1L" and "4L"
            // and base "W1" listed only for "1L", the check fails for can size "4L".
            var barcodeDataGroupByBaseId = barcodeData.GroupBy(data => data.BaseID);
            foreach (var group in barcodeDataGroupByBaseId)
            {
                var canSizesFromGroup = group.Select(pntBase => pntBase.CanSizeName);
                foreach (var canSize in canSizes)
                {
                    if (!canSizesFromGroup.Contains(canSize))
                    {
                        var error = string.Format("Barcodes.csv does not contain an entry for base '{0}' for can size '{1}'.", group.First().BaseID, canSize);

                        _conversionLogger.LogError(error);
                        throw new BaseBarcodeException(error);
                    }
                }
            }
        }

        private void CheckForDuplicateBarcodeRows(List<SoldaTix.BaseBarcode.BaseBarcodeCsvData> barcodeData)
        {
            List<SoldaTix.BaseBarcode.BaseBarcodeCsvData> duplicates = new List<SoldaTix.BaseBarcode.BaseBarcodeCsvData>();
            // Pairs are compared on every descriptive column but not on the UPC values. Rows that
            // differ only in their UPCs therefore count as duplicates, and the later one is
            // dropped.
            for (int i = 0; i < barcodeData.Count; i++)
            {
                for (int j = i + 1; j < barcodeData.Count; j++)
                {
                    if (barcodeData[i].BaseID == barcodeData[j].BaseID
                        && barcodeData[i].BaseDisplayName == barcodeData[j].BaseDisplayName 
                        && barcodeData[i].CanSizeName == barcodeData[j].CanSizeName 
                        && barcodeData[i].Menu1 == barcodeData[j].Menu1 
                        && barcodeData[i].Menu2 == barcodeData[j].Menu2 
                        && barcodeData[i].Menu3 == barcodeData[j].Menu3 
                        && barcodeData[i].Menu4 == barcodeData[j].Menu4 
                        && barcodeData[i].Product == barcodeData[j].Product)
                    {
                        duplicates.Add(barcodeData[j]);
                        var warning = string.Format("Duplicate rows found in Barcodes.csv at lines {0} and {1}. Duplicate row will be ignored.", i + 2, j + 2);
                        _conversionLogger.LogWarning(warning, j + 2, "");
                    }
                }
            }

            // Removal waits until the scan ends so the indexes above stay valid while comparing.
            foreach (var duplicate in duplicates)
            {
                barcodeData.Remove(duplicate);
            }
        }
    }

    /// <summary>
    /// Exception type thrown for invalid CSV content, and for bases or menu selections that are
    /// missing from the CSV during conversion.
    /// </summary>
    public class BaseBarcodeException : Exception
    {
        public BaseBarcodeException(string message) : base(message)
        {
        }
    }
}
