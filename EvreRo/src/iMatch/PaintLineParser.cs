/*
 * Turns CxF3 colour files, and the IFS files they carry, into fandeck colours, can and colorant
 * lists, and converter records for a paint database. ParseCxfFandeckColors stands alone.
 * ParseColoriMatchPaintLine or ParseColoriMatchColorants must run before GetConverterData, because
 * they fill the shared _cxf3PaintLine and _ifsFiles fields that it reads. Parsing copies RGB
 * values from CxF3 colorants onto IFS colorants, and validation reports its counts through
 * _totalRecordsDiscarded and _totalBasesDiscarded. GetConverterData then builds base-only and
 * formula records from the stored state, tracking cans both by name and by bit position in a
 * sorted can list.
 */
using System.Globalization;
using System.Linq;
using System.Collections.Generic;
using System;
using EvreRo.Cxf3;
using EvreRo.Crf;
using SoldaTix;
using SoldaTix.CanSizes;
using SoldaTix.Fandeck;
using SoldaTix.MVVM;
using ColorLibWrapper.ColorSpace;
using SoldaTix.Formulation;
using SoldaTix.Utility;
using EvreRo.Properties;

namespace EvreRo.iMatch
{
    public class PaintLineParser
    {
        /// <summary>
        /// Reads the paint line structure, the colorant data and the fandeck colours from CxF3
        /// files.
        /// </summary>
        private readonly Cxf3Parser _cxf3Parser;
        private readonly IIFSParser _ifsParser;
        /// <summary>
        /// Set by either parse method and read by GetConverterData, which checks that it is no
        /// longer null.
        /// </summary>
        private Cxf3PaintLine _cxf3PaintLine;
        /// <summary>
        /// Parsed IFS files; the first one supplies the unit of measurement and the delimiter
        /// settings, so those members need the list to be non-empty.
        /// </summary>
        private List<IIFSFile> _ifsFiles;
        /// <summary>
        /// Running count of discarded colour records. ParseColoriMatchPaintLine resets it, then
        /// passes it by ref to the CxF3 parser, the validation and the duplicate-recipe discard, so
        /// each of them can add to it.
        /// </summary>
        private int _totalRecordsDiscarded;
        /// <summary>
        /// Count of discarded bases; ParseColoriMatchPaintLine resets it, while
        /// ParseColoriMatchColorants adds to the value already held.
        /// </summary>
        private int _totalBasesDiscarded;
        /// <summary>
        /// Divisor that turns a millilitre volume into ounces in BuildMelbezaDatabaseConverterData;
        /// for example, about 3785.41 mL becomes 128.
        /// </summary>
        private const double MillilitersInOunce = 29.5735296875;

        /// <summary>
        /// Builds with concrete parsers; the second constructor lets callers supply their own.
        /// </summary>
        public PaintLineParser() : this(new Cxf3Parser(), new IFSParser()) { }
        public PaintLineParser(Cxf3Parser cxf3Parser, IIFSParser ifsParser)
        {
            _cxf3Parser = cxf3Parser;
            _ifsParser = ifsParser;
        }

        /// <summary>
        /// Reads the unit from the first IFS file only, so it is valid only after a parse method
        /// has filled _ifsFiles; the units of the other files are not checked. Any unit other than
        /// ounces or milliliters throws.
        /// </summary>
        public UnitOfMeasurement DefaultUnitOfMeasurement
        {
            get 
            {
                // Throws when no parse has run yet (the field is still null) or the parsed list is
                // empty.
                if (_ifsFiles == null || _ifsFiles.Count < 1)
                {
                    throw new ApplicationException("Conversion failed because there are no valid IFS files.  See log file for more details");
                }

                var unitOfMeasurement = _ifsFiles.First().UnitOfMeasurement;
                switch (unitOfMeasurement)
                {
                    case EUnitOfMeasurement.Ounces:
                        return new UnitOfMeasurement(EUnitOfMeasurement.Ounces);
                    case EUnitOfMeasurement.Milliliters:
                        return new UnitOfMeasurement(EUnitOfMeasurement.Milliliters);
                    default:
                        throw new ApplicationException(string.Format("The IFS Unit Of Measurement {0} is not supported by this software", unitOfMeasurement));
                }
            }
        }

        public int TotalBasesDiscarded { get {return _totalBasesDiscarded;} }

        /// <summary>
        /// Returns the number of colours kept. discardedColors grows for OL/OD colours and for
        /// geometry mismatches, but colours dropped in BuildFandeckColor for missing or short
        /// reflectance data are only logged, not counted.
        /// </summary>
        public int ParseCxfFandeckColors(string cxf3FileName, bool importSamples, EGeometry geometry, out IList<FandeckColor> fandeckColors, IConversionLogger conversionLogger, ref int discardedColors)
        {
            List<Cxf3ColorItem> colorItemList;
            // The dictionary is keyed by specification name, which each colour item refers to
            // through ColorSpecification.
            IDictionary<string, Cxf3ColorSpecification> colorSpecSection = _cxf3Parser.GetFandeckColorsForSource(cxf3FileName, out colorItemList);
            GetFandeckColorsFromCxf3ColorAndSpecification(colorItemList, colorSpecSection, geometry, out fandeckColors, conversionLogger, ref discardedColors);
            return fandeckColors.Count;
        }

        /// <summary>
        /// Walks the colours in file order and keeps those that pass every check. The
        /// missing-specification check comes first and throws, so one colour without a
        /// specification aborts the whole list, even if that colour would otherwise have been
        /// discarded.
        /// </summary>
        private static void GetFandeckColorsFromCxf3ColorAndSpecification(IEnumerable<Cxf3ColorItem> colorList, IDictionary<string, Cxf3ColorSpecification> colorSpecs, EGeometry geometry, out IList<FandeckColor> fandeckColors, IConversionLogger conversionLogger, ref int discardedColors)
        {
            fandeckColors = new List<FandeckColor>();

            foreach (var color in colorList)
            {
                if (!colorSpecs.ContainsKey(color.ColorSpecification))
                {
                    throw new Cxf3ParseException(string.Format("Error: Color {0} does not have a related color specification in cxf file", color.ColorName));
                }
                if (HasOLODReflectances(color))
                {
                    conversionLogger.LogWarning(string.Format("Discarded color {0} because OL/OD reflectances are not supported.", color.ColorName));
                    discardedColors = discardedColors + 1;
                    continue;
                }
                var colorSpec = colorSpecs[color.ColorSpecification];
                var item = BuildFandeckColor(color, colorSpec, conversionLogger);
                // A null result was already logged in BuildFandeckColor and is not added to
                // discardedColors.
                if (item == null) 
                {
                    continue;
                }
                // The geometry comes from the colour's specification, so all colours sharing one
                // specification are kept or dropped together.
                if (item.NativeGeometry != geometry) 
                {
                    conversionLogger.LogWarning(string.Format(
                    "Color standard [{1}] for color [{0}] does not use a supported geometry. Discarding color", 
                    color.ColorName,
                    color.ColorSpecification));
                    discardedColors = discardedColors + 1;
                    continue;
                }
                fandeckColors.Add(item);
            }
        }

        /// <summary>
        /// True when any reflectance set is named exactly "OL/OD"; the comparison is ordinal and
        /// case-sensitive.
        /// </summary>
        private static bool HasOLODReflectances(Cxf3ColorItem color)
        {
            foreach (var cxf3Reflectance in color.Cxf3Reflectances)
            {
                if (cxf3Reflectance.Name == "OL/OD")
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds a reflectance list for every set the colour has but uses only the first, which
        /// needs at least 31 values. The same 16-point array is passed for three colour arguments,
        /// so they share one instance. The full first reflectance is kept on Reflectance.
        /// </summary>
        private static FandeckColor BuildFandeckColor(Cxf3ColorItem color, Cxf3ColorSpecification spec, IConversionLogger conversionLogger)
        {
            var reflectances = BuildReflectancesList(color, spec);
            if (!reflectances.Any())
            {
                conversionLogger.LogWarning(string.Format("No reflectance data for color {0} found. Discarding record", color.ColorName));
                return null;
            }
            if (reflectances.First().ReflectanceValues.Count < 31)
            {
                conversionLogger.LogWarning(string.Format("Reflectance data for color {0} is not at least 31 point and is therefore not supported. Discarding record", color.ColorName));
                return null;
            }
            var reflectance = reflectances.First();
            float[] reflectances16Pt = Get16PtReflectancesFromReflectance(reflectance);

            return new FandeckColor(color.ColorName, color.ColorNumber, 0, spec.Geometry, 
                reflectances16Pt, reflectances16Pt, reflectances16Pt, null, null, System.Drawing.Color.White, color.ColorCollection) 
                {BarCode = color.ColorBarCode, InstrumentName = spec.InstrumentModel, Reflectance = reflectance };
        }

        /// <summary>
        /// Picks 16 values at 400, 420, … 700 nm by exact wavelength match. With 31 values starting
        /// at 400 in 10 nm steps it takes every other one. A set starting at 410 has no 400 value,
        /// so First throws InvalidOperationException even though the 31-point check passed.
        /// </summary>
        private static float[] Get16PtReflectancesFromReflectance(Reflectance reflectance)
        {
            float[] reflectances16Pt = new float[16];

            for (int i = 0; i < reflectances16Pt.Length; i++)
            {
                reflectances16Pt[i] = reflectance.ReflectanceValues.First(rv => rv.Wavelength == (400 + (i * 20))).Value;
            }

            return reflectances16Pt;
        }

        /// <summary>
        /// Resets both counters, parses the CxF3 paint line and the IFS files it lists, and stores
        /// both in fields for GetConverterData. Colorants from every recipe of every colour item
        /// are gathered so their RGB values reach the IFS colorants before validation. Throws
        /// Cxf3ParseException when validation finds nothing valid for the geometry.
        /// </summary>
        public CansAndColorants ParseColoriMatchPaintLine(string cxfFilePath, EGeometry geometry, IConversionLogger conversionLogger)
        {
            _totalRecordsDiscarded = 0;
            _totalBasesDiscarded = 0;
            // The parser may already count discarded records here, before validation adds its own.
            _cxf3PaintLine = _cxf3Parser.ParseCxf3PaintLine(cxfFilePath, conversionLogger, ref _totalRecordsDiscarded);
            _ifsFiles = _ifsParser.ParseIFSFiles(_cxf3PaintLine.IFSFiles);
            var cxfColorants = new List<Cxf3Colorant>();
            
            foreach (var cxfColorItem in _cxf3PaintLine.Cxf3ColorItems)
            {
                foreach (var cxfRecipe in cxfColorItem.Cxf3Recipes)
                {
                    cxfColorants.AddRange(cxfRecipe.Colorants);
                }
            }

            // Runs before validation and before BuildColorantList, so the returned colorants carry
            // their colours.
            PopulateIFSColorantsWithCxfRGBValues(cxfColorants, _ifsFiles);

            var paintLineVal = new PaintLineValidation(_cxf3PaintLine, _ifsFiles, geometry, conversionLogger);
            // Validation updates both counters by ref; a false return logs an error and ends the
            // parse.
            if (!paintLineVal.ValidatePaintLine(ref _totalRecordsDiscarded, ref _totalBasesDiscarded))
            {
                conversionLogger.LogError(string.Format("There are no valid color records to convert for cxf file [{0}] with selected geometry [{1}]", cxfFilePath, geometry));
                throw new Cxf3ParseException(Strings.NoValidColorRecords);
            }

            // Can names come from the IFS files that hold each recipe's base; colorants are the
            // non-base entries of all files.
            var canList = BuildCanList(_cxf3PaintLine.Cxf3ColorItems, _ifsFiles);

            var colorantList = BuildColorantList(_ifsFiles);

            return new CansAndColorants(canList, colorantList);
        }

        /// <summary>
        /// Loads colorants and IFS data from a CxF3 file without using colour recipes. A fresh,
        /// empty Cxf3PaintLine is stored so that GetConverterData's guard passes, but it holds no
        /// colour items, so formula building later finds nothing to convert. The geometry and
        /// illuminant-table checks throw before any RGB values are copied.
        /// </summary>
        public CansAndColorants ParseColoriMatchColorants(string cxf3FilePath, IConversionLogger conversionLogger, EGeometry selectedGeometry)
        {
            _cxf3PaintLine = new Cxf3PaintLine();
            var colorants = _cxf3Parser.GetCxf3colorants(cxf3FilePath);
            var illumTableVers = _cxf3Parser.GetIlluminantTableVersions(cxf3FilePath);
            // The slicer splits out the file's IFS parts, whose contents are both stored on the
            // paint line and parsed.
            CxfSlicerDicer colorantCxfSlicer = new CxfSlicerDicer(cxf3FilePath);
            var ifsfiles = _cxf3Parser.GetIFSContents(colorantCxfSlicer.IFSParts);
            _cxf3PaintLine.AddIFSFiles(ifsfiles);
             
            _ifsFiles = _ifsParser.ParseIFSFiles(ifsfiles);

            CheckColorantDataGeometry(selectedGeometry);

            var paintLineValidation = new PaintLineValidation(_ifsFiles, conversionLogger);
            int basesDiscarded = paintLineValidation.DiscardIFSFilesWithEmptyProductNames();
            // Adds to the count already held rather than resetting it.
            _totalBasesDiscarded = TotalBasesDiscarded + basesDiscarded;
            CheckIllumTableVersions(illumTableVers);
            PopulateIFSColorantsWithCxfRGBValues(colorants, _ifsFiles);
            
            var colorantList = BuildColorantList(_ifsFiles);
            // Cans are the distinct enabled can names across all IFS files, in first-seen order.
            return new CansAndColorants(_ifsFiles.SelectMany(file => file.GetEnabledCanSizes()).Distinct().ToList(), colorantList);
        }

        /// <summary>
        /// Throws if any IFS file was measured with another geometry; an empty file list passes.
        /// </summary>
        private void CheckColorantDataGeometry(EGeometry selectedGeometry)
        {
            if (_ifsFiles.Any(ifs => ifs.Geometry != selectedGeometry))
            {
                throw new ApplicationException(string.Format("Selected geometry of [{0}] does not match colorant data.", selectedGeometry));
            }
        }

        /// <summary>
        /// Every version must equal the exact string E308_Table6; an empty sequence passes.
        /// </summary>
        private static void CheckIllumTableVersions(IEnumerable<string> illumTableVers)
        {
            foreach (var ver in illumTableVers)
            {
                if (ver != "E308_Table6")
                {
                    throw new ApplicationException(string.Format("Invalid illuminant table: {0}. Only E308_Table6 is valid.", ver));
                }
            }
        }

        /// <summary>
        /// Gives every colorant of every IFS file, bases included, a colour string: "#" plus the
        /// RGB of the first CxF3 colorant with the exact same name, or "#FFFFFF" when none matches.
        /// A CxF3 RGB of "FF0000" becomes "#FF0000". BuildMelbezaDatabaseConverterData strips the
        /// leading "#" again.
        /// </summary>
        private static void PopulateIFSColorantsWithCxfRGBValues(List<Cxf3Colorant> cxfColorants, IEnumerable<IIFSFile> ifsFiles)
        {
            foreach (var file in ifsFiles)
            {
                foreach (var colorant in file.GetColorants())
                {
                    string ifsColorantName = colorant.Name;
                    Cxf3Colorant cxfColorantData = cxfColorants.FirstOrDefault(color => color.Name == ifsColorantName);
                    if (cxfColorantData != null)
                    {
                        colorant.RGB = "#" + cxfColorantData.RGB;
                    }
                    else
                    {
                        colorant.RGB = "#FFFFFF";
                    }
                }
            }
        }

        /// <summary>
        /// Needs a prior parse call, which it checks through _cxf3PaintLine. conversionLogger
        /// receives duplicate-discard and summary messages, while logger receives the warnings from
        /// base sorting. recordsDiscarded is read after building, so it includes duplicate recipes
        /// discarded there.
        /// </summary>
        public IMelbezaDatabaseConverterData GetConverterData(List<IFSColorant> colorants, List<CanNameVolume> canSizes, bool isMetric, bool isGeometrySphere, IConversionLogger conversionLogger, out int recordsDiscarded, out int basesDiscarded, bool includeFormulasForLookup, bool includeColorantData, IConversionLogger logger)
        {
            if (_cxf3PaintLine == null)
            {
                throw new InvalidOperationException("ParseColoriMatchPaintLine must be run first");
            }
            
            var converterData = BuildMelbezaDatabaseConverterData(colorants, canSizes, isMetric, isGeometrySphere, conversionLogger, includeFormulasForLookup, includeColorantData, logger);

            recordsDiscarded = _totalRecordsDiscarded;
            basesDiscarded = TotalBasesDiscarded;
            conversionLogger.LogInfo("iMatch input parsing complete.");

            LogResultInfo(conversionLogger, recordsDiscarded, basesDiscarded, converterData, includeFormulasForLookup);
            
            return converterData;
        }

        /// <summary>
        /// Logs the number of all converter items as formulas converted and the number of distinct
        /// base identifier names as bases converted; the formula lines appear only when formulas
        /// were included. When colorant data is also included, the base-only items count toward the
        /// first number.
        /// </summary>
        private static void LogResultInfo(IConversionLogger conversionLogger, int recordsDiscarded, int basesDiscarded, IMelbezaDatabaseConverterData converterData, bool includeFormulasForLookup)
        {
            var numberOfFormulas =
                converterData.MelbezaDatabaseColors.Select(color => color.FormulaColorItem.BaseIdentifierName)
                    .Distinct()
                    .Count();
            var numberOfBases = converterData.MelbezaDatabaseColors.Count;
            if (includeFormulasForLookup)
            {
                conversionLogger.LogInfo("Formulas converted:" + numberOfBases);
                conversionLogger.LogInfo("Formulas discarded:" + recordsDiscarded);
            }
            conversionLogger.LogInfo("Bases converted:" + numberOfFormulas);
            conversionLogger.LogInfo("Bases discarded:" + basesDiscarded);
        }

        /// <summary>
        /// Returns the first can whose name matches exactly, or null.
        /// </summary>
        private CanNameVolume GetMatchingCanNameVolume(string canName, IEnumerable<CanNameVolume> canSizes)
        {
            return canSizes.FirstOrDefault(canNameVolume => canNameVolume.Name.Equals(canName));
        }

        /// <summary>
        /// Sorts the caller's can list in place and, for metric input, overwrites each can's Volume
        /// with ounces, so the caller's objects change and every list built here holds ounce
        /// volumes. The sorted order fixes each can's index in CanSize and its bit in every
        /// CanSizeBitMask.
        /// </summary>
        private IMelbezaDatabaseConverterData BuildMelbezaDatabaseConverterData(List<IFSColorant> colorants, List<CanNameVolume> canSizes, bool isMetric, bool isGeometrySphere, IConversionLogger conversionLogger, bool includeFormulasForLookup, bool includeColorantData, IConversionLogger logger)
        {
            // Must happen before any bitmask or CanSize index is made, because both depend on list
            // position.
            canSizes.Sort();

            var colorantList = new SmartObservableCollection<ColorantValue>();
            // Removes the first character, the "#" added in PopulateIFSColorantsWithCxfRGBValues.
            colorantList.AddRange(colorants.Select(color => new ColorantValue { ColorantId = color.Name, ARGB = color.RGB.Remove(0, 1) }));

            var canSizesList = new List<ICanSize>();
            for (var i = 0; i < canSizes.Count; i++)
            {
                var volume = canSizes[i].Volume;
                // A metric can of 946 mL gives about 31.99; non-metric volumes pass through
                // unchanged.
                var canVolume = (isMetric) ? (volume / MillilitersInOunce) : volume;
                canSizesList.Add(new CanSize(canSizes[i].Name, canSizes[i].Name, (float)canVolume, i));
                // Searches the same list by name, which finds canSizes[i] itself unless an earlier
                // can has the same name; the write-back is what later readers of Volume see.
                var canNameVolume = GetMatchingCanNameVolume(canSizes[i].Name, canSizes);
                if (canNameVolume != null)
                {
                    canNameVolume.Volume = canVolume;
                }
            }

            var canNameVolumeList = new SmartObservableCollection<CanNameVolume>();
            canNameVolumeList.AddRange(canSizes);
            var canSizeList = canSizes.Select(can => can.Name).ToList();
            // Delimiter settings come from the first IFS file, and indexing [0] throws if
            // _ifsFiles is empty.
            var curDelimiters = _ifsFiles[0].GetDelimiters().Units;
            var delimiters = _ifsFiles[0].GetDelimiters();
            // The flag is set on the same settings object that is handed out as DelimiterSettings.
            delimiters.GeometrySphere = isGeometrySphere;

            var melbezaDatabaseColors = BuildMRDCDataItemList(colorants, canSizes, out var customMessages, includeFormulasForLookup, includeColorantData, logger);
            if (includeFormulasForLookup)
            {
                // Runs only when formula items were built; removals are added to
                // _totalRecordsDiscarded by ref.
                PaintLineValidation.DiscardDuplicateRecipes(melbezaDatabaseColors, conversionLogger,
                    ref _totalRecordsDiscarded);
            }


            // DefaultCanSize 0 is the first can of the sorted list.
            var converterData = new MelbezaDatabaseConverterData
            {
                MelbezaDatabaseColors = melbezaDatabaseColors,
                CanNameVolumeList = canNameVolumeList,
                ColorantValueList = colorantList,
                CanSizeList = canSizeList,
                CanSizesList = canSizesList,
                DefaultCanSize = 0,
                ColorantList = colorants.Select(color => color.Name).ToList(),
                FractionalDenominator = curDelimiters,
                IsDelimitersSet = true,
                DelimiterSettings = delimiters,
                CustomMessages = customMessages,
                IFSFiles = _cxf3PaintLine.IFSFiles
            };

            return converterData;
        }
       
        /// <summary>
        /// With formulas, the list holds the base-only items (when includeColorantData is set)
        /// followed by the formula items, and customMessages comes from the formula build. Without
        /// formulas, base-only items are built regardless of includeColorantData, and
        /// customMessages is empty.
        /// </summary>
        private List<MelbezaDatabaseConverterDataItem> BuildMRDCDataItemList(List<IFSColorant> colorants, List<CanNameVolume> canSizes, out List<string> customMessages, 
            bool includeFormulasForLookup, bool includeColorantData, IConversionLogger logger)
        {
            if (includeFormulasForLookup)
            {
                var allBases = new List<MelbezaDatabaseConverterDataItem>();
                if (includeColorantData)
                {
                    // An empty exclusion list is passed, so no base is left out.
                    allBases = BuildMRDCDataItemListWithoutFormulas(canSizes, new List<MelbezaDatabaseConverterDataItem>(), logger);
                }

                allBases.AddRange(BuildMRDCDataItemListWithFormulas(colorants, canSizes, out customMessages));
                
                return allBases;
            }

            customMessages = new List<string>();
            return BuildMRDCDataItemListWithoutFormulas(canSizes, new List<MelbezaDatabaseConverterDataItem>(), logger);
        }

        /// <summary>
        /// Makes one item per distinct base of each IFS file, in SortBases order, with the file's
        /// can bitmask and its smallest enabled can. Bases that match an entry of basesToExclude by
        /// file name and base display name are skipped. PopupMessage is "-1" here, while formula
        /// items carry an index into customMessages.
        /// </summary>
        private List<MelbezaDatabaseConverterDataItem> BuildMRDCDataItemListWithoutFormulas(List<CanNameVolume> canSizes,
            IEnumerable<MelbezaDatabaseConverterDataItem> basesToExclude, IConversionLogger logger)
        {
            if (basesToExclude == null)
            {
                throw new ArgumentNullException("basesToExclude");
            }

            var mrdcData = new List<MelbezaDatabaseConverterDataItem>();
            foreach (var ifsFile in _ifsFiles)
            {
                var fileCanSizeBitmask = BuildCanSizeBitMask(canSizes, ifsFile.GetEnabledCanSizes());
                var allBases = ifsFile.GetColorants().Where(colorant => colorant.IsBase &&
                   !basesToExclude.Any(item => item.FormulaColorItem.CalSetName == ifsFile.IfsFilename && item.FormulaColorItem.BaseDisplayName == colorant.Name)).Distinct();

                foreach (var ifsBase in SortBases(ifsFile, allBases, logger))
                {
                    // Depends only on the file, so every base of a file gets the same can; it
                    // throws if none of the file's enabled cans is in canSizes.
                    var smallestCan = GetSmallestCanSizeForRecipe(ifsFile, canSizes);
                    var item = new MelbezaDatabaseConverterDataItem
                    {
                        CanSizeBitMask = fileCanSizeBitmask,
                        DateStored = DateTime.Now,
                        FormulaColorItem = new FormulaColorItem
                        {
                            BaseDisplayName = ifsBase.Name,
                            BaseIdentifierName = ifsBase.Name,
                            PaintProduct = ifsFile.GetProductName(),
                            Option1Value = ifsFile.GetProductName(),
                            CalSetName = ifsFile.IfsFilename,
                            CanSize = smallestCan.Name,
                            CanVolume = (float)smallestCan.Volume,
                            DefaultCanSize = smallestCan.Name,
                            PopupMessage = "-1",
                            FileGloss = ifsFile.GetFileGloss()
                        }
                    };
                    mrdcData.Add(item);
                }
            }

            return mrdcData;
        }

        /// <summary>
        /// Orders bases by the file's sorted resin IDs, then appends the bases not named there in
        /// their original order. For example, IDs [3, 1, 9] with bases numbered 1, 2 and 3 give 3,
        /// 1, 2, plus a logged warning for 9.
        /// </summary>
        private static IEnumerable<IFSColorant> SortBases(IIFSFile ifsFile, IEnumerable<IFSColorant> allBases, IConversionLogger logger)
        {
            IList<int> sortOrder = ifsFile.GetSortedResinIDs();
            List<IFSColorant> sortedBases = new List<IFSColorant>();
            var basesArray = allBases.ToList();

            foreach (var sortedResinID in sortOrder)
            {
                var sortedBase = basesArray.FirstOrDefault(ifsColorant => ifsColorant.IdNumber == sortedResinID);
                if (sortedBase != null)
                {
                    sortedBases.Add(sortedBase);
                }
                else
                {
                    logger.LogWarning(string.Format("The base IDNumber[{0}] specified by the SortedResinIDs in IFS file [{1}] does not exist", sortedResinID, ifsFile.IfsFilename));
                }
            }

            foreach (var ifsColorant in basesArray.Where(ifsColorant => !sortedBases.Contains(ifsColorant)))
            {
                sortedBases.Add(ifsColorant);
            }

            return sortedBases;
        }

        /// <summary>
        /// Emits one item for each recipe that has colorants and each IFS file holding the recipe's
        /// first colorant, its base, so one recipe can yield several items. An empty string sits at
        /// index 0, so a recipe without comments gets id "0". The first distinct comment gets id
        /// "1", and after the empty string is removed it sits at position 0, so id n refers to list
        /// position n − 1.
        /// </summary>
        private IEnumerable<MelbezaDatabaseConverterDataItem> BuildMRDCDataItemListWithFormulas(List<IFSColorant> colorants, List<CanNameVolume> canSizes,
            out List<string> customMessages)
        {
            var mrdcData = new List<MelbezaDatabaseConverterDataItem>();
            customMessages = new List<string>{string.Empty};

            foreach (var colorItem in _cxf3PaintLine.Cxf3ColorItems)
            {
                foreach (var recipe in colorItem.Cxf3Recipes)
                {
                    if (!recipe.Colorants.Any())
                    {
                        continue;
                    }

                    // Writes back to the recipe, so a null comment stays an empty string
                    // afterwards.
                    if (recipe.Comments == null)
                    {
                        recipe.Comments = string.Empty;
                    }

                    if (!customMessages.Contains(recipe.Comments))
                    {
                        customMessages.Add(recipe.Comments);
                    }

                    // Invariant culture keeps the id free of culture-specific formatting.
                    string messageId = customMessages.IndexOf(recipe.Comments).ToString(CultureInfo.InvariantCulture);

                    foreach (var ifsFile in _ifsFiles.Where(file => file.HasColorantForID(recipe.Colorants[0].Id)))
                    {
                        var colorSpecification = _cxf3PaintLine.GetCxf3ColorSpecification(recipe.ColorSpecification);
                        var delimiters = ifsFile.GetDelimiters();
                        var canSizeBitMask = BuildCanSizeBitMask(canSizes, ifsFile.GetEnabledCanSizes());
                        var formula = BuildFormulaColorItem(colorItem, recipe, ifsFile, colorants, canSizes, colorSpecification, delimiters, messageId);
                        var data = new MelbezaDatabaseConverterDataItem
                        {
                            CanSizeBitMask = canSizeBitMask,
                            DateStored = DateTime.Now,
                            FormulaColorItem = formula
                        };
                        mrdcData.Add(data);
                    }
                }
            }
            // Removes the single placeholder; the Contains check above keeps it unique.
            customMessages.Remove(string.Empty);
            return mrdcData;
        }

        /// <summary>
        /// Returns the prefill amount in fluid ounces for the recipe's base in the file's smallest
        /// enabled can; GetColorantForID must find the base's id.
        /// </summary>
        private static double GetSmallestPrefillAmountForRecipe(IIFSFile ifsFile, IEnumerable<CanNameVolume> canSizes, Cxf3Recipe recipe)
        {
            var colorantIdNumber = ifsFile.GetColorantForID(recipe.Colorants[0].Id).IdNumber;
            return ifsFile.GetPrefillAmountFlOz(colorantIdNumber, GetSmallestCanSizeForRecipe(ifsFile, canSizes).Name);
        }

        private static CanNameVolume GetSmallestCanSizeForRecipe(IIFSFile ifsFile, IEnumerable<CanNameVolume> canSizes)
        {
            // use accending cans because list given to us is not sorted
            return GetOrderedCans(ifsFile.GetEnabledCanSizes(), canSizes).First();
        }

        /// <summary>
        /// Keeps the cans whose name is enabled for the file and orders them by volume, smallest
        /// first; cans with equal volumes keep their input order.
        /// </summary>
        private static List<CanNameVolume> GetOrderedCans(IList<string> enabledCans, IEnumerable<CanNameVolume> canSizes)
        {
            var listCans = canSizes.Where(can => enabledCans.Contains(can.Name)).OrderBy(can => can.Volume);
            return listCans.ToList();
        }

        /// <summary>
        /// Builds one lookup formula for a recipe and an IFS file: the smallest enabled can sets
        /// the can fields, and the base's prefill in that can scales the pigment amounts.
        /// BaseDisplayName is the IFS colorant's name for the base id, while BaseIdentifierName is
        /// the recipe's own colorant name, so the two can differ.
        /// </summary>
        private static FormulaColorItem BuildFormulaColorItem(
            Cxf3ColorItem colorItem,
            Cxf3Recipe recipe,
            IIFSFile ifsFile,
            IEnumerable<IFSColorant> colorants,
            IEnumerable<CanNameVolume> canSizes,
            Cxf3ColorSpecification colorSpec,
            IFormulaDisplaySettings delimiters,
            string messageId)
        {
            // Materialises the cans once, so both lookups below enumerate the same list.
            var listCans = canSizes as IList<CanNameVolume> ?? canSizes.ToList();
            var smallestCan = GetSmallestCanSizeForRecipe(ifsFile, listCans);
            var smallestPrefillVolume = GetSmallestPrefillAmountForRecipe(ifsFile, listCans, recipe);
            return new FormulaColorItem
            {
                ColorCollectionItem = BuildColorCollectionItem(colorItem, recipe, colorSpec),
                PigmentQuantityList = BuildPigmentQuantityList(recipe, delimiters, smallestPrefillVolume,  colorants),
                GeneratedFormulaType = EGeneratedFormulaType.Lookup,
                CanSize = smallestCan.Name,
                CanVolume = (float)smallestCan.Volume,
                DefaultCanSize = smallestCan.Name,
                BaseDisplayName = ifsFile.GetColorantForID(recipe.Colorants[0].Id).Name,
                BaseIdentifierName = recipe.Colorants[0].Name,
                CalSetName = ifsFile.IfsFilename,
                PaintProduct = ifsFile.GetProductName(),
                Option1Value = ifsFile.GetProductName(),
                PopupMessage = messageId,
                FileGloss = ifsFile.GetFileGloss()
            };
        }

        /// <summary>
        /// The recipe's first colorant names the base, and every reflectance set of the colour is
        /// attached.
        /// </summary>
        private static IColorCollectionItem BuildColorCollectionItem(Cxf3ColorItem colorItem, Cxf3Recipe recipe, Cxf3ColorSpecification colorSpec)
        {
            return new ColorCollectionItem
            {
                BarCode = colorItem.ColorBarCode,
                Base = recipe.Colorants[0].Name,
                ColorCollection = colorItem.ColorCollection,
                Name = colorItem.ColorName,
                Number = colorItem.ColorNumber,
                Reflectances = BuildReflectancesList(colorItem, colorSpec)
            };
        }

        /// <summary>
        /// Rebuilds wavelengths from the specification: value i sits at StartWavelength + i ×
        /// WavelengthIncrement. With 31 values from 400 in steps of 10, lastWaveLength is 710 and
        /// the loop covers 400 to 700. An increment of 0 makes lastWaveLength equal the start, so
        /// no values are added.
        /// </summary>
        private static List<Reflectance> BuildReflectancesList(Cxf3ColorItem colorItem, Cxf3ColorSpecification colorSpec)
        {
            var reflectances = new List<Reflectance>();
            foreach (var cxf3Reflectance in colorItem.Cxf3Reflectances)
            {
                Reflectance reflectance = new Reflectance
                {
                    Geometry = colorSpec.Geometry,
                    InstrumentName = colorSpec.InstrumentModel,
                    ReflectanceValues = new List<ReflectanceValue>()
                };
                var lastWaveLength = ((cxf3Reflectance.ReflectanceValues.Length) * colorSpec.WavelengthIncrement) + colorSpec.StartWavelength;
                int i = 0;
                for (int wavelength = colorSpec.StartWavelength; wavelength < lastWaveLength; wavelength += colorSpec.WavelengthIncrement)
                {
                    reflectance.ReflectanceValues.Add(new ReflectanceValue
                    {
                        Wavelength = wavelength,
                        Value = Convert.ToSingle(cxf3Reflectance.ReflectanceValues[i])
                    });
                    i++;
                }
                reflectances.Add(reflectance);
            }

            return reflectances;
        }

        /// <summary>
        /// The recipe's first colorant is the base; it gets no pigment entry and its percentage is
        /// the divisor. Each other colorant's amount is its percentage over the base's, times
        /// prefillVolume, so a ratio of 0.05 with a prefill of 2.0 gives 0.1. First throws if a
        /// recipe colorant is missing from colorants by name.
        /// </summary>
        private static IList<IPigmentQuantity> BuildPigmentQuantityList(Cxf3Recipe recipe, IFormulaDisplaySettings delimiters,
            double prefillVolume, IEnumerable<IFSColorant> colorants)
        {
            var pigmentQtyList = new List<IPigmentQuantity>();

            // Built from the four delimiter values of the IFS file; GetPartsFromVolume is applied
            // to each quantity after its Amount is set.
            var formulaScaler = new FormulaScaler(
                delimiters.MajorValue.ToFloat(),
                delimiters.MinorValue.ToFloat(),
                delimiters.SubMinorValue.ToFloat(),
                delimiters.SubSubMinorValue.ToFloat());

            var totalVolumePercent = recipe.Colorants[0].PercentVolume;
            for (var i = 1; i < recipe.Colorants.Count; i++)
            {
                var recipeColorant = recipe.Colorants[i];
                var colorant = colorants.First(color => color.Name == recipeColorant.Name);
                double recipeColorantPercentVolume = (recipeColorant.PercentVolume / totalVolumePercent) * prefillVolume;
                IPigmentQuantity pigmentQuantity = new PigmentQuantity
                {
                    PigmentName = recipeColorant.Name,
                    Amount = recipeColorantPercentVolume,
                    ARGB = colorant.RGB
                };

                formulaScaler.GetPartsFromVolume(pigmentQuantity);
                pigmentQtyList.Add(pigmentQuantity);
            }
                
            return pigmentQtyList;
        }

        /// <summary>
        /// Sets bit i for each can at index i whose name is enabled, matching names exactly; for
        /// cans [A, B, C] with A and C enabled, the mask is binary 101, or 5.
        /// </summary>
        private static int BuildCanSizeBitMask(List<CanNameVolume> canList, IList<string> enabledCanSizes)
        {
            int bitMask = 0;
            for (var i = 0; i < canList.Count; i++)
            {
                if (enabledCanSizes.Contains(canList[i].Name))
                {
                    // Bit i matches the can at index i of canList, so the mask only has meaning
                    // against that same order. canList is sorted in
                    // BuildMelbezaDatabaseConverterData before any mask is built. With more than
                    // 31 cans, 1 << i wraps, because C# masks the shift count of an int to five
                    // bits.
                    bitMask = bitMask | (1 << i);
                }
            }

            return bitMask;
        }

        /// <summary>
        /// Collects the non-base colorants across all files; Distinct uses the type's own equality.
        /// </summary>
        private static List<IFSColorant> BuildColorantList(IEnumerable<IIFSFile> ifsFiles)
        {
            var allColorants = new List<IFSColorant>();
            allColorants.AddRange(
                (from ifsFile in ifsFiles
                 from ifsColorant in ifsFile.GetColorants()
                 where !ifsColorant.IsBase
                 select ifsColorant));

            return allColorants.Distinct().ToList();
        }

        /// <summary>
        /// Returns distinct can names in first-seen order; recipes with no colorants are skipped.
        /// </summary>
        private static List<string> BuildCanList(IEnumerable<Cxf3ColorItem> colorItems, IList<IIFSFile> ifsFiles)
        {
            var list = new List<string>();

            // get all base ids for all cxf3 recipes
            var baseIds = colorItems.SelectMany(colorItem => colorItem.Cxf3Recipes).Where(recipe => recipe.Colorants.Any()).Select(recipe => recipe.Colorants[0].Id);

            foreach (var baseColorID in baseIds)
            {
                // for each base, find all ifs files that have it and add that file's can sizes to the list
                foreach (var file in ifsFiles.Where(file => file.HasColorantForID(baseColorID)))
                {
                    list.AddRange(file.GetEnabledCanSizes());
                }
            }

            return list.Distinct().ToList();
        }
    }
}
