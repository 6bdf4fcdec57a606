/*
 * Turns IFS colorant files, made of "[Section]" header lines and key=value lines, into IIFSFile
 * objects, base can details, colorant name/ID lookups and single settings. ParseLines is the
 * central path. It reads global settings from the first line containing each key, then derives the
 * display delimiters and the unit of measurement, then the colorants and the per-base prefill
 * amounts for the enabled can sizes. Amounts are converted to fluid ounces: an OUNCE value of 1
 * means ounces and any other value means milliliters. Colorant name and ID lookups go through a
 * per-instance cache keyed by file name, while the other file-name methods re-read the file on
 * every call. Many missing keys or malformed values raise an exception instead of falling back to
 * a default.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ColorLibWrapper.ColorSpace;
using log4net;
using SoldaTix;
using SoldaTix.CanSizes;
using SoldaTix.Formulation;
using SoldaTix.Paint;
using SoldaTix.Utility;
using EvreRo.Properties;

#endregion

namespace EvreRo.iMatch {
    /// <summary>
    /// The colorant cache is the only instance state, so one parser can serve several files.
    /// Methods that take a file name read it with File.ReadAllLines, while ParseIFSFiles works on
    /// contents already held in memory.
    /// </summary>
    public class IFSParser : IIFSParser {
        private static readonly ILog Log = LogManager.GetLogger(typeof (IFSParser));

        /// <summary>
        /// Created lazily by GetColorantsForIfsFile and filled once per file name. Edits made to a
        /// file on disk after its first lookup are not seen by this instance.
        /// </summary>
        private Dictionary<string, IList<IFSColorant>> _colorantsForIfsFile;

        /// <summary>
        /// Parses each file independently and keeps input order. A file with a missing required
        /// setting makes ParseLines throw, which aborts the whole batch instead of skipping that
        /// file.
        /// </summary>
        public List<IIFSFile> ParseIFSFiles(IEnumerable<Cxf3FormulationInfo> ifsFiles) {
            var filesParsed = new List<IIFSFile>();
            foreach (var file in ifsFiles) {
                // Splitting on '\n' leaves the '\r' of CRLF text at the end of each line. The Trim
                // below removes it along with leading spaces, so exact matches such as
                // "[Colorant]" and StartsWith("CAN") work.
                var lines = file.FileContents.Split('\n');
                for (var i = 0; i < lines.Length; i++) {
                    lines[i] = lines[i].Trim();
                }
                var parsedFile = ParseLines(lines, file.Filename);
                filesParsed.Add(parsedFile);
            }
            // Every file either yields a parsed result or throws, so this case is reached only
            // when the input sequence is empty.
            if (filesParsed.Count == 0) {
                Log.Error("No IFS data preset.");
                throw new Exception(Strings.NoIFSData);
            }
            return filesParsed;
        }

        /// <summary>
        /// Finds the [Colorant] section whose ID equals the base name, takes its IDNumber, then
        /// reads that section's line for the can size's label. If the base or the label line is
        /// never found, the -1 sentinels and add mode 0 are returned without an error.
        /// </summary>
        public Base903 ParseBaseInfo(string colorantFileName, IBase selectedBase, ICanSize canSize) {
            var foundNumber = -1;
            double weight = -1;
            double shotWeight = -1;
            double fraction = -1;
            EAddMode addMode = 0;
            // These lines are not trimmed, unlike those in ParseIFSFiles, so header and key
            // comparisons here depend on the file having no stray spaces.
            var lines = File.ReadAllLines(colorantFileName);
            var fullCombinatorial = ParseFullCombinatorial(lines, colorantFileName);
            // Throws InvalidDataException before any scanning when the can size name has no
            // "CANn=name" line in the file.
            var label = FindLabelForCanSize(lines, canSize.Name);
            var unitOfMeasurement = ParseUnitOfMeasurement(lines);
            var foundInd = false;
            var foundBase = false;
            for (var i = 0; i < lines.Length; i++) {
                if (StringUtils.IsEmpty(lines[i])) {
                    continue;
                }
                // A line without '=' is a section header. Only the "[Colorant]" header turns
                // foundInd on, so ID lines under any other header cannot select the base.
                if (!lines[i].Contains('=')) {
                    foundInd = lines[i] == "[Colorant]";
                    continue;
                }
                // Until an IDNumber has been read, keyed lines outside a colorant header block are
                // ignored. After that, keyed lines are checked in any section until the label line
                // is reached.
                if (foundNumber < 0 && !foundInd) {
                    continue;
                }
                var tempSplitLines = lines[i].Trim().Split('=');
                // A non-short-circuit '&' is used here, but both operands are plain bools, so the
                // result is the same as '&&'. Once foundBase is set it is never cleared, so every
                // later keyed line takes part in the IDNumber and label checks.
                if (tempSplitLines[0] == "ID" & foundInd) {
                    if (tempSplitLines[1].Trim().Equals(selectedBase.Name)) {
                        foundBase = true;
                    }
                }
                if (!foundBase) {
                    continue;
                }
                if (tempSplitLines[0] == "IDNumber") {
                    foundNumber = Convert.ToInt32(tempSplitLines[1].Trim());
                }
                // The label is the key, such as "CAN2", that FindLabelForCanSize matched to the
                // can size name. The first such line after the matched ID ends the search.
                if (tempSplitLines[0] != label) {
                    continue;
                }
                // Fields are positional. For "CAN2=1.5,0.25,0.5,0.1,M", weight is 1.5, fraction is
                // 0.25, shotWeight is 0.1 and the add mode is Minimum. Field 2 (0.5) is the
                // prefill amount, which GetPrefillAmountFor reads instead.
                var can = tempSplitLines[1].Split(',');
                weight = StringUtils.ToDouble(can[0].Trim());
                shotWeight = StringUtils.ToDouble(can[3].Trim());
                fraction = StringUtils.ToDouble(can[1].Trim());
                // The three values are converted with the file-wide unit from
                // ParseUnitOfMeasurement, so they share one scale with the prefill amounts.
                weight = ResinUnitUtility.ConvertAmountToFluidOunces(unitOfMeasurement, weight);
                shotWeight = ResinUnitUtility.ConvertAmountToFluidOunces(unitOfMeasurement, shotWeight);
                fraction = ResinUnitUtility.ConvertAmountToFluidOunces(unitOfMeasurement, fraction);
                addMode = ParseAddMode(can);
                break;
            }
            return new Base903(selectedBase.Name, selectedBase.DisplayName, selectedBase.BaseNumber,
                foundNumber, weight, fraction, shotWeight, fullCombinatorial, addMode);
        }

        /// <summary>
        /// Field 4 of a can line must be exactly "M" or "F" after trimming. Fewer than five fields,
        /// or any other letter, throws ApplicationException, so a found label line with a bad flag
        /// fails the whole ParseBaseInfo call.
        /// </summary>
        private static EAddMode ParseAddMode(IList<string> volumes) {
            if (volumes.Count < 5) {
                throw new ApplicationException("Missing fixed/minimum setting.");
            }
            EAddMode addMode;
            if (volumes[4].Trim() == "M") {
                addMode = EAddMode.Minimum;
            } else if (volumes[4].Trim() == "F") {
                addMode = EAddMode.Fixed;
            } else {
                throw new ApplicationException("Invalid or missing fixed/minimum setting.");
            }
            return addMode;
        }

        /// <summary>
        /// Matches the colorant name case-insensitively against the cached colorants and takes the
        /// first match. Returns -1 when none matches.
        /// </summary>
        public int GetColorantIdForColorantName(string colorantFileName, string colorantName) {
            var colorant =
                GetColorantsForIfsFile(colorantFileName)
                    .Where(c => StringUtils.EqualsIgnoreCase(c.Name, colorantName))
                    .FirstOrDefault();
            return colorant?.IdNumber ?? -1;
        }

        /// <summary>
        /// On the first request for a file name, the whole file is parsed through ParseLines. The
        /// file must therefore hold every required global setting even when only colorants are
        /// wanted, or the lookup throws.
        /// </summary>
        private IEnumerable<IFSColorant> GetColorantsForIfsFile(string colorantFileName) {
            if (_colorantsForIfsFile == null) {
                _colorantsForIfsFile = new Dictionary<string, IList<IFSColorant>>();
            }
            if (!_colorantsForIfsFile.ContainsKey(colorantFileName)) {
                var data = File.ReadAllLines(colorantFileName);
                var file = ParseLines(data, colorantFileName);
                _colorantsForIfsFile.Add(colorantFileName, file.GetColorants());
            }
            return _colorantsForIfsFile[colorantFileName];
        }

        /// <summary>
        /// Uses an exact IdNumber match against the cached colorants. An unknown ID gives an empty
        /// string rather than an exception.
        /// </summary>
        public string GetNameForColorantId(string colorantFileName, int idNumber) {
            var colorant = GetColorantsForIfsFile(colorantFileName).Where(c => c.IdNumber == idNumber).FirstOrDefault();
            return colorant?.Name ?? "";
        }

        /// <summary>
        /// Works in three passes. A forward scan finds the "IDNumber=id" line, and when isBase is
        /// set it also requires CurrentIdIsForBase. A backward scan then checks that the nearest
        /// header above is "[Colorant]". A final forward scan returns that section's ID value.
        /// </summary>
        private static string GetNameForColorantId(string colorantFileName, int id, string[] fileContents, bool isBase) {
            var i = 0;
            for (; i < fileContents.Length; i++) {
                if (!fileContents[i].Contains('=')) continue;

                var tempSplitLines = fileContents[i].Split('=');
                if (tempSplitLines[0] != "IDNumber") continue;
                // Convert.ToInt32 throws FormatException on a non-numeric IDNumber value, and that
                // stops the whole search, not only this line.
                if (Convert.ToInt32(tempSplitLines[1].Trim()) != id) continue;

                // Without isBase the first matching IDNumber wins. With it, a non-base colorant
                // that shares the number is passed over and the scan continues.
                if (!isBase || CurrentIdIsForBase(fileContents, i)) break;
            }
            if (i == fileContents.Length) {
                Log.Error($"Colorant id [{id}] was not found in the ifs file [{Path.GetFileName(colorantFileName)}]");
                throw new InvalidDataException($"Colorant id [{id}] was not found in the ifs file [{Path.GetFileName(colorantFileName)}]");
            }
            // Blank lines and keyed lines are skipped, so the first unkeyed line met going upward
            // is the section header. Any header other than "[Colorant]" is an error.
            for (i--; i >= 0; i--) {
                if (StringUtils.IsEmpty(fileContents[i]) || fileContents[i].Contains('=')) {
                    continue;
                }
                if (fileContents[i] == "[Colorant]") {
                    break;
                }
                var message = $"IDNumber was not under a colorant section for id [{id}] in colorant file [{Path.GetFileName(colorantFileName)}]";
                Log.Error(message);
                throw new InvalidDataException(message);
            }
            // Reached when no header exists above the IDNumber line, so the loop ran past the
            // first line.
            if (i < 0) {
                var message = $"Colorant file [{Path.GetFileName(colorantFileName)}] is invalid.";
                Log.Error(message);
                throw new InvalidDataException(message);
            }
            // The scan restarts just below the header and stops at the next header. An ID key
            // placed after IDNumber in the same section is still found.
            for (i++; i < fileContents.Length; i++) {
                if (StringUtils.IsEmpty(fileContents[i])) {
                    continue;
                }
                if (!fileContents[i].Contains('=')) {
                    break;
                }
                var tempSplitLines = fileContents[i].Split('=');
                if (tempSplitLines[0] != "ID") {
                    continue;
                }
                return tempSplitLines[1].Trim();
            }
            var message2 = $"Colorant file [{Path.GetFileName(colorantFileName)}] is invalid.";
            Log.Error(message2);
            throw new InvalidDataException(message2);
        }

        /// <summary>
        /// Starting after the IDNumber line, the scan skips the rest of the keyed lines until the
        /// first blank or header line. After that, any key beginning with "CAN" means the colorant
        /// is a base, while a header other than "[NWSettings]" ends the search with false. For
        /// example, "[Colorant]", "ID=White", "IDNumber=3", "[NWSettings]", "CAN1=…" gives true.
        /// </summary>
        private static bool CurrentIdIsForBase(string[] fileContents, int lineNumber) {
            var foundId = false;
            for (var i = lineNumber + 1; i < fileContents.Length; i++) {
                if (!foundId) {
                    if (fileContents[i].Contains('=')) {
                        continue;
                    }
                    foundId = true;
                    continue;
                }
                // Blank lines and the "[NWSettings]" header pass through. Blank lines split to a
                // single empty key that cannot start with "CAN".
                if (!StringUtils.IsEmpty(fileContents[i]) && !StringUtils.EqualsIgnoreCase(
                        fileContents[i], "[NWSettings]") && !fileContents[i].Contains('=')) {
                    return false;
                }
                var tempSplitLines = fileContents[i].Split('=');
                if (tempSplitLines[0].StartsWith("CAN")) return true;
            }
            return false;
        }

        /// <summary>
        /// Returns base names in the order given by the SortedResinIDs setting. Entries that are
        /// not integers are skipped, but an integer with no matching base section throws
        /// InvalidDataException.
        /// </summary>
        public IEnumerable<string> GetSortedBaseNames(string colorantFileName) {
            var ifsLines = File.ReadAllLines(colorantFileName);
            var ids = GetValueForIFSLine(ifsLines, "SortedResinIDs").Split(',');
            var bases = new List<string>();
            foreach (var number in ids) {
                var id = 0;
                var isValid = int.TryParse(number, out id);
                if (!isValid) continue;
                bases.Add(GetNameForColorantId(colorantFileName, id, ifsLines, true));
            }
            return bases;
        }

        /// <summary>
        /// The order of steps matters. The display format picks the delimiters, the unit is read
        /// from the raw major value before that value is converted, and the prefill amounts need
        /// both the parsed colorants and the enabled can sizes.
        /// </summary>
        private static IIFSFile ParseLines(string[] fileContents, string filename) {
            var productName = ParseProductName(fileContents);

            var canSizes = ParseCanSizes(fileContents);

            var isStandardFormat = ParseDisplayFormat(fileContents);

            var delimiters = ParseDelimiters(fileContents, isStandardFormat);

            // This must run before ConvertMajorValueToFlOz. The check compares the file's own
            // major value with 1, and once the value has been converted that test would no longer
            // reflect the file's unit.
            var unitOfMeasurement = DetermineUnitOfMeasurement(delimiters);

            // Logs the values as read from the file, before the major value is rewritten in fluid
            // ounces.
            Log.InfoFormat("MajorValue={0}, MinorValue={1}, SubMinorValue={2}", delimiters.MajorValue,
                delimiters.MinorValue, delimiters.SubMinorValue);

            ConvertMajorValueToFlOz(unitOfMeasurement, delimiters);

            var colorants = ParseColorants(fileContents);

            var sortedResinIds = ParseSortedResinIDs(fileContents);

            var fullCombinatorial = ParseFullCombinatorial(fileContents, filename);

            var opacityControl = ParseOpacityControl(fileContents, filename);

            var opacityContrastRatio = ParseOpacityContrastRatio(fileContents, filename);

            // Only enabled can sizes are included. A disabled size with no label line in a base
            // section therefore does not cause a failure here.
            var prefillAmounts = ParsePrefillAmountsFlOzForCanSizesPerBase(fileContents, colorants,
                canSizes.EnabledCanSizes, unitOfMeasurement);

            var geometry = ParseGeometry(fileContents, filename);

            var fileGloss = ParseFileGloss(fileContents, filename);

            return new IFSFile(productName, canSizes, delimiters, colorants, isStandardFormat, filename,
                sortedResinIds, unitOfMeasurement, prefillAmounts, fullCombinatorial, opacityControl,
                opacityContrastRatio, geometry, fileGloss);
        }

        /// <summary>
        /// Rewrites MajorValue in place on the settings object that goes into the IFSFile. Later
        /// readers see the fluid-ounce figure, not the file's own value.
        /// </summary>
        private static void ConvertMajorValueToFlOz(EUnitOfMeasurement unitOfMeasurement,
            IFormulaDisplaySettings delimiters) {
            var majorVal = StringUtils.ToDouble(delimiters.MajorValue);
            majorVal = ResinUnitUtility.ConvertAmountToFluidOunces(unitOfMeasurement, majorVal);
            // The format keeps at least five and at most fifteen decimals. For example, 0.5
            // becomes "0.50000" and 1 becomes "1.00000".
            delimiters.MajorValue = majorVal.ToString("0.00000##########");
        }

        /// <summary>
        /// Only the exact value "1" counts as true; "0", "yes" or "true" all give false. A file
        /// without a bFullCombinatorial line makes First throw InvalidOperationException.
        /// </summary>
        private static bool ParseFullCombinatorial(IEnumerable<string> fileContents, string calSetName) {
            var foundFullCombinatorial = fileContents.First(line => line.Contains("bFullCombinatorial")).Trim().Split('=')
                [1].Trim() == "1";
            Log.Info(Path.GetFileName(calSetName) + ": bFullCombinatorial=" + foundFullCombinatorial);
            return foundFullCombinatorial;
        }

        /// <summary>
        /// Re-reads and scans the file on each call, bypassing the colorant cache.
        /// </summary>
        public int GetOpacityControl(string colorantFilename) {
            var data = File.ReadAllLines(colorantFilename);
            return ParseOpacityControl(data, colorantFilename);
        }

        /// <summary>
        /// StringUtils.ToInt parses the text after the first '=' on the first line that contains
        /// "eOpacityControl".
        /// </summary>
        private static int ParseOpacityControl(IEnumerable<string> fileContents, string calSetName) {
            var foundOpacityControl = StringUtils.ToInt(fileContents
                .First(line => line.Contains("eOpacityControl")).Trim().Split('=')[1].Trim());
            Log.Info(Path.GetFileName(calSetName) + ": eOpacityControl=" + foundOpacityControl);
            return foundOpacityControl;
        }

        /// <summary>
        /// Works the same way as the other single-setting parsers: the first line containing the
        /// key supplies the text after '='.
        /// </summary>
        private static float ParseFileGloss(IEnumerable<string> fileContents, string calSetName) {
            var fGloss = StringUtils.ToFloat(fileContents
                .First(line => line.Contains("fFileGloss")).Trim().Split('=')[1].Trim());
            Log.Info(Path.GetFileName(calSetName) + ": fFileGloss=" + fGloss);
            return fGloss;
        }

        private static EGeometry ParseGeometry(IEnumerable<string> fileContents, string calSetName) {
            // The value comes from the first line containing "Filterwheel" anywhere in the file,
            // so a match in any earlier line wins.
            var filterWheel = StringUtils.ToInt(fileContents
                .First(line => line.Contains("Filterwheel")).Trim().Split('=')[1].Trim());
            EGeometry geometry;
            // Filterwheel 1 maps to GeometrySphereIncluded and 7, 8 or 9 map to GeometrySphereColorgen. Any
            // other value rejects the file.
            switch (filterWheel) {
                case 1:
                    geometry = EGeometry.GeometrySphereIncluded;
                    break;
                case 7:
                case 8:
                case 9:
                    geometry = EGeometry.GeometrySphereColorgen;
                    break;
                default:
                    throw new InvalidDataException($"Filterwheel setting of [{filterWheel}] is invalid");
            }
            Log.Info(Path.GetFileName(calSetName) + ": geometry=" + geometry);
            return geometry;
        }

        /// <summary>
        /// Re-reads the file on each call. It throws if no line contains "fContrastRatio".
        /// </summary>
        public double GetOpacityContrastRatio(string colorantFilename) {
            var data = File.ReadAllLines(colorantFilename);
            return ParseOpacityContrastRatio(data, colorantFilename);
        }

        public float GetFileGloss(string colorantFilename) {
            var data = File.ReadAllLines(colorantFilename);
            return ParseFileGloss(data, colorantFilename);
        }
        
        private static double ParseOpacityContrastRatio(IEnumerable<string> fileContents, string calSetName) {
            var foundContrastRatio = StringUtils.ToDouble(fileContents
                .First(line => line.Contains("fContrastRatio")).Trim().Split('=')[1].Trim());
            Log.Info(Path.GetFileName(calSetName) + ": fContrastRatio=" + foundContrastRatio);
            return foundContrastRatio;
        }

        /// <summary>
        /// Returns true (standard format) for every value except 1. Unparsable text leaves
        /// displayFormat at 0 from TryParse, so it also counts as standard.
        /// </summary>
        private static bool ParseDisplayFormat(IEnumerable<string> fileContents) {
            Log.Info("Getting string Display Format.");
            int displayFormat;
            int.TryParse(fileContents
                .First(line => line.Contains("nShotDisplayType")).Trim().Split('=')[1].Trim(), out displayFormat);
            return !(displayFormat == 1);
        }

        /// <summary>
        /// Takes the value of the first line containing "szProductName", trimmed. An empty value
        /// gives an empty product name.
        /// </summary>
        private static string ParseProductName(IEnumerable<string> fileContents) {
            Log.Info("Getting IFS product name.");
            return fileContents
                .First(line => line.Contains("szProductName")).Trim().Split('=')[1].Trim();
        }

        /// <summary>
        /// Maps a can size name to its key, such as "CAN2" for "CAN2=Quart". Only keyed "CAN" lines
        /// with no "Enabled", no comma and no 'S' as fourth character count as name lines; the
        /// comma rule drops the per-colorant amount lines. Name matching is exact and
        /// case-sensitive.
        /// </summary>
        private static string FindLabelForCanSize(string[] fileContents, string canSizeName) {
            var canBlueDead =
                fileContents.Where(line => line.StartsWith("CAN") && line.Contains("Enabled")).ToList();

            var canBlueDead2 = fileContents
                .Where(line => line.StartsWith("CAN") && line.Contains(","));

            var canSizes = fileContents
                .Where(line => line.StartsWith("CAN") && line[3] != 'S')
                .Except(canBlueDead)
                .Except(canBlueDead2);

            foreach (var canSizeLine in canSizes) {
                var canLine = canSizeLine.Split('=');
                if (canLine[1].Trim().Equals(canSizeName)) {
                    return canLine[0].Trim();
                }
            }
            throw new InvalidDataException("Can Size was not found in the IFS file");
        }

        /// <summary>
        /// Uses the same name-line filter as FindLabelForCanSize, then pairs each name line with an
        /// Enabled flag line through the digits in their keys.
        /// </summary>
        private static EnabledDisabledCanSizes ParseCanSizes(string[] fileContents) {
            Log.Info("Getting IFS can sizes.");
            var enabledCanSizes = new List<string>();
            var disabledCanSizes = new List<string>();
            var canBlueDead =
                fileContents.Where(line => line.StartsWith("CAN") && line.Contains("Enabled")).ToList();

            var canBlueDead2 = fileContents.Where(line => line.StartsWith("CAN") && line.Contains(","));

            // Except works with set semantics. Two identical name lines collapse into one, so the
            // duplicate check below only catches the same name under different keys.
            var canSizes = fileContents
                .Where(line => line.StartsWith("CAN") && line[3] != 'S')
                .Except(canBlueDead)
                .Except(canBlueDead2);

            foreach (var canSizeLine in canSizes) {
                // For example, "CAN3=Gallon" and a flag line "CAN3Enabled=0" both yield "3", so
                // Gallon is placed on the disabled list.
                var canNum = ExtractNumber(canSizeLine);
                // A can size is disabled only when its Enabled flag is exactly "0". Sizes with no
                // flag count as enabled. Both the Any check and the First lookup match the
                // flag's number exactly.
                if (canBlueDead.Any(line => canNum == ExtractNumber(line))
                    && (canBlueDead.First(line => canNum == ExtractNumber(line))).Split('=')[1].Trim() == "0") {
                    var canSize = canSizeLine.Split('=')[1].Trim();
                    disabledCanSizes.Add(canSize);
                }
                else {
                    var canSize = canSizeLine.Split('=')[1].Trim();
                    enabledCanSizes.Add(canSize);
                }
            }
            // Only enabled names are checked. Blank or repeated names on the disabled list are
            // accepted.
            ValidateCanSizeData(enabledCanSizes);
            return new EnabledDisabledCanSizes(enabledCanSizes, disabledCanSizes);
        }

        private static void ValidateCanSizeData(List<string> enabledCanSizes) {
            if (enabledCanSizes.Contains("")) {
                throw new ApplicationException(
                    "Can size names in input file can not be blank.");
            }
            // Duplicate names must be rejected here because the prefill dictionary later uses
            // these names as keys, and a repeat would make Add throw.
            if (ListUtils.ContainsDuplicates(enabledCanSizes)) {
                throw
                    new ApplicationException(
                        "Can size names in input file can not contain duplicates.");
            }
        }

        /// <summary>
        /// Joins every digit in the key part, in order. "CAN12=Gallon" and "CAN12Enabled=1" both
        /// give "12", and a key with no digits gives "".
        /// </summary>
        private static string ExtractNumber(string canSizeLine) {
            var canNum = "";
            canSizeLine.Split('=')[0].ToList().ForEach((ch) => {
                    if (char.IsDigit(ch)) {
                        canNum += ch;
                    }
                });
            return canNum;
        }

        /// <summary>
        /// Tokens that int.TryParse rejects are dropped without notice. "3, 5,x,7" gives 3, 5, 7,
        /// since surrounding spaces are allowed, and an empty value gives an empty list.
        /// </summary>
        public static IList<int> ParseSortedResinIDs(string[] fileContents) {
            var ids = GetValueForIFSLine(fileContents, "SortedResinIDs").Split(',');

            var sortedResinIds = new List<int>();
            foreach (var number in ids) {
                int id;
                var isValid = int.TryParse(number, out id);
                if (isValid) {
                    sortedResinIds.Add(id);
                }
            }
            return sortedResinIds;
        }

        private static FormulaDisplaySettings ParseDelimiters(string[] fileContents, bool isStandardFormat) {
            Log.Info("Getting IFS delimiters.");
            // Standard format uses "/" on both sides. The other format, chosen when
            // nShotDisplayType is 1, uses "Y " after the major unit and "-" before the sub-minor
            // unit.
            var majorSuffix = isStandardFormat ? "/" : "Y ";
            var subMinorPrefix = isStandardFormat ? "/" : "-";

            return new FormulaDisplaySettings {
                MajorTitle = GetValueForIFSLine(fileContents, "OunceName"),
                MajorValue = GetValueForIFSLine(fileContents, "OUNCE"),
                MinorTitle = GetValueForIFSLine(fileContents, "ShotName"),
                MinorValue = GetValueForIFSLine(fileContents, "SHOT"),
                MajorSuffix = majorSuffix,
                SubMinorPrefix = subMinorPrefix,
                SubMinorTitle = GetValueForIFSLine(fileContents, "FractionName"),
                SubMinorValue = GetValueForIFSLine(fileContents, "FRACTION")
            };
        }

        /// <summary>
        /// Reads the raw OUNCE value for callers that have no parsed settings object. A parse
        /// failure is logged, and majorValue stays 0, which selects milliliters.
        /// </summary>
        private static EUnitOfMeasurement ParseUnitOfMeasurement(IEnumerable<string> fileContents) {
            var sMajorValue = GetValueForIFSLine(fileContents, "OUNCE");
            float majorValue;
            if (!float.TryParse(sMajorValue, out majorValue)) {
                Log.ErrorFormat("Could not parse value {0} as a float", sMajorValue);
            }
            return DetermineUnitOfMeasurement(majorValue);
        }

        private static EUnitOfMeasurement DetermineUnitOfMeasurement(FormulaDisplaySettings delimiters) {
            return DetermineUnitOfMeasurement(delimiters.MajorVal);
        }

        /// <summary>
        /// A tolerance of 1e-6 absorbs float rounding around 1. For example, 1.0000001 counts as
        /// ounces, while 30 or 0 count as milliliters.
        /// </summary>
        private static EUnitOfMeasurement DetermineUnitOfMeasurement(float majorValue) {
            if (Math.Abs(majorValue - 1) < 0.000001)
                return EUnitOfMeasurement.Ounces;
            return EUnitOfMeasurement.Milliliters;
        }

        /// <summary>
        /// Matching is a case-sensitive substring test anywhere in the line, so the first line
        /// containing the setting wins even when it is not that key. A line without '=' throws
        /// IndexOutOfRangeException.
        /// </summary>
        private static string GetValueForIFSLine(IEnumerable<string> fileContents, string setting) {
            var value = fileContents.First(line => line.Contains(setting)).Split('=')[1].Trim();
            return value;
        }

        /// <summary>
        /// Builds a dictionary from base IdNumber to a dictionary of can size name and prefill
        /// amount in fluid ounces. Non-base colorants are skipped. Two bases sharing an IdNumber
        /// make Add throw ArgumentException.
        /// </summary>
        private static Dictionary<int, Dictionary<string, double>> ParsePrefillAmountsFlOzForCanSizesPerBase(
            string[] fileContents, IEnumerable<IFSColorant> knownColorants, IEnumerable<string> knownCanSizes,
            EUnitOfMeasurement unitOfMeasurement) {
            Log.Info("Getting Prefill amounts.");
            var colorantCanSizePrefillAmountsFlOz = new Dictionary<int, Dictionary<string, double>>();
            // The list is materialised so the can sizes can be walked once for each base without
            // enumerating the source again.
            var canSizesAsList = knownCanSizes as IList<string> ?? knownCanSizes.ToList();
            foreach (var colorant in knownColorants) {
                if (!colorant.IsBase) continue;
                Log.Info($"Getting Prefill amounts for Colorant {colorant.DisplayName}");
                var prefillCanSizesAmounts = new Dictionary<string, double>();
                foreach (var canSize in canSizesAsList) {
                    // Every enabled can size must have a label line in every base section, or
                    // GetPrefillAmountFor throws and the whole parse fails.
                    var amount = GetPrefillAmountFor(fileContents, colorant, canSize);
                    amount = ResinUnitUtility.ConvertAmountToFluidOunces(
                        unitOfMeasurement, amount);
                    prefillCanSizesAmounts.Add(canSize, amount);
                }
                colorantCanSizePrefillAmountsFlOz.Add(colorant.IdNumber, prefillCanSizesAmounts);
            }
            return colorantCanSizePrefillAmountsFlOz;
        }

        /// <summary>
        /// Returns field 2 of the label line in the [Colorant] section whose ID equals the
        /// colorant's name and whose IDNumber equals its IdNumber. The value is returned raw; the
        /// caller converts it to fluid ounces.
        /// </summary>
        private static double GetPrefillAmountFor(string[] fileContents, IFSColorant colorant, string canSize) {
            var label = FindLabelForCanSize(fileContents, canSize);
            var foundInd = false;
            var foundBase = false;
            var foundColorant = false;
            foreach (var line in fileContents) {
                // foundInd turns on at the first "[Colorant]" header and is never cleared. Lines
                // before that header are ignored, and after it every line, headers included, goes
                // through the key checks.
                if (!foundInd && !line.Contains('=')) {
                    foundInd = line == "[Colorant]";
                    continue;
                }
                if (!foundInd) continue;

                var tempSplitLines = line.Trim().Split('=');
                // Both the name and the number must match in the same section. If a section has
                // the right ID but the wrong IDNumber, the number check clears foundColorant, so
                // that section's can lines are not used.
                if (!foundColorant && (tempSplitLines[0] == "ID")) {
                    if (tempSplitLines[1].Trim() == colorant.Name) {
                        foundColorant = true;
                    }
                    else {
                        foundBase = false;
                    }
                }
                // For example, with ID=White and IDNumber=5 while 3 is wanted, foundColorant is
                // cleared. A later section with ID=White and IDNumber=3 sets both flags, and its
                // CAN2 line supplies the amount.
                if ((!foundBase) && (tempSplitLines[0] == "IDNumber")) {
                    if (Convert.ToInt32(tempSplitLines[1].Trim()) == colorant.IdNumber) {
                        foundBase = true;
                    }
                    else {
                        foundColorant = false;
                    }
                }
                if (!foundColorant) continue;
                if (foundBase && tempSplitLines[0] == label) {
                    var can = tempSplitLines[1].Split(',');
                    // For "CAN2=1.5,0.25,0.5,0.1,M" the prefill is 0.5. A line with fewer than
                    // three fields throws IndexOutOfRangeException.
                    return StringUtils.ToDouble(can[2].Trim());
                }
            }
            var message = string.Format("Could not find Prefill amount for Colorant ID[{0}] IDNumber[{1}] and CanSize[{2}]", colorant.Name, colorant.IdNumber, canSize);
            Log.Error(message);
            throw new ApplicationException(message);
        }

        /// <summary>
        /// Walks the file once and builds one IFSColorant for each [Colorant] section that has a
        /// UniqueID. The sub-section straight after a colorant's header block decides whether that
        /// colorant is a base.
        /// </summary>
        private static IList<IFSColorant> ParseColorants(string[] fileContents) {
            Log.Info("Getting IFS colorants.");
            var colorants = new List<IFSColorant>();
            var uniqueID = string.Empty;
            var name = string.Empty;
            var displayName = string.Empty;
            var foundInd = false;
            var lookingForRatio = false;
            var isBase = false;
            var idNumber = -1;
            for (var i = 0; i < fileContents.Length; i++) {
                // A colorant record is flushed when the next "[Colorant]" header starts or after the
                // last line, so the final section is kept without a trailing header. Sections with
                // no UniqueID are never added. Name, display name and IdNumber are not reset
                // between sections, so a section missing them inherits the previous section's
                // values.
                if (fileContents[i] == "[Colorant]") {
                    if (uniqueID != string.Empty) {
                        colorants.Add(new IFSColorant(displayName, name, uniqueID, isBase, idNumber));
                        isBase = false;
                    }
                }
                // When a non-"[Colorant]" header follows a colorant block, lookingForRatio takes
                // the value true and ID, IDNumber and Info are no longer read. Any later header
                // sets lookingForRatio from foundInd again.
                if (!fileContents[i].Contains('=') && !StringUtils.IsEmpty(fileContents[i])) {
                    if (fileContents[i] == "[Colorant]") {
                        foundInd = true;
                    }
                    else {
                        lookingForRatio = foundInd;
                        foundInd = false;
                    }
                }
                var tempSplitLines = fileContents[i].Trim().Split('=');
                // The display name first takes the ID value. A later non-empty Info line in the
                // same block replaces it, while the name keeps the ID value.
                if (tempSplitLines[0] == "ID" & foundInd) {
                    name = tempSplitLines[1].Trim();
                    displayName = tempSplitLines[1].Trim();
                }
                int foundIdNumber;
                if (tempSplitLines[0] == "IDNumber" & foundInd && int.TryParse(tempSplitLines[1].Trim(), out foundIdNumber)) {
                    idNumber = foundIdNumber;
                }
                if (tempSplitLines[0] == "Info" & foundInd && tempSplitLines[1].Trim() != string.Empty) {
                    displayName = tempSplitLines[1].Trim();
                }
                // UniqueID is read in any section, not only the colorant header block, and is
                // upper-cased. Values therefore compare consistently no matter how they are cased
                // in the file.
                if (tempSplitLines[0] == "UniqueID") {
                    uniqueID = tempSplitLines[1].Trim().ToUpper();
                }
                // A "CAN" key inside the sub-section after a colorant block marks the current
                // colorant as a base. This mirrors the test done by CurrentIdIsForBase.
                if (tempSplitLines[0].StartsWith("CAN") & lookingForRatio) {
                    isBase = true;
                }
            }
            // If the last line is itself a "[Colorant]" header, the record held at that moment was
            // already added by the header check in the loop, so it must not be added twice.
            if (uniqueID != string.Empty && fileContents.Length > 0
                && fileContents[fileContents.Length - 1] != "[Colorant]") {
                colorants.Add(new IFSColorant(displayName, name, uniqueID, isBase, idNumber));
            }
            return colorants;
        }
    }

    /// <summary>
    /// Holds the two lists that were passed in without copying them, so changes the caller makes to
    /// those lists show through these properties.
    /// </summary>
    public class EnabledDisabledCanSizes {
        public EnabledDisabledCanSizes(List<string> enabledCanSizes, List<string> disabledCanSizes) {
            EnabledCanSizes = enabledCanSizes;
            DisabledCanSizes = disabledCanSizes;
        }

        public IList<string> EnabledCanSizes { get; private set; }
        public IList<string> DisabledCanSizes { get; private set; }
    }
}
