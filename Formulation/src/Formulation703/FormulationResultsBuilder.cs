/*
 * Turns the formulation engine's raw output into FormulationResult objects, one per engine
 * formula, each holding a single FormulaCanResult. For every formula, BuildFormulaCanResult
 * converts the engine's ounce-and-shot pigment amounts into the paint database's own units and
 * colours. It also resolves an alternate base name and matches the can size and base against the
 * paint database. All instance state is read-only and set in the constructor, tying a builder to
 * one paint database and colorant file. Lookup failures throw rather than skip, so one unmatched
 * can size or base aborts the whole list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using log4net;
using SoldaTix;
using SoldaTix.CanSizes;
using SoldaTix.Formulation;
using SoldaTix.Paint;
using SoldaTix.Utility;
using EvreRo.Dao;

namespace Formulation.Formulation703
{
    public class FormulationResultsBuilder
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(FormulationResultsBuilder));

        private readonly IDelimiters _delimiters;
        /// <summary>
        /// Keyed by colorant file, can size and engine base name; BuildFormulaCanResult reads it to
        /// pick the alternate name for the base.
        /// </summary>
        private readonly Dictionary<BaseAltNameKey, string> _altBaseNames;
        private readonly IPaintDatabaseDao _paintDatabaseDao;
        private readonly IDatabase _paintDatabase;
        /// <summary>
        /// Forms part of every alternate-base-name key, so entries loaded for other colorant files
        /// never match.
        /// </summary>
        private readonly string _colorantFile;

        public FormulationResultsBuilder(IDelimiters delimiters, Dictionary<BaseAltNameKey, string> altBaseNames,
            IPaintDatabaseDao paintDatabaseDao, IDatabase paintDatabase, string colorantFile)
        {
            _delimiters = delimiters;
            _altBaseNames = altBaseNames;
            _paintDatabaseDao = paintDatabaseDao;
            _paintDatabase = paintDatabase;
            _colorantFile = colorantFile;
        }

        /// <summary>
        /// Keeps the engine's own MatchRating for each formula. The list follows the engine's
        /// formula order, and a formula is included only when its can result is non-null.
        /// </summary>
        public List<FormulationResult> BuildFormulationResults(IForm32Result form32Results,
            ICanSize canSize)
        {
            var results = new List<FormulationResult>();
            foreach (var res in form32Results.Formulas)
            {
                var formulationResult = new FormulationResult(res.ID, res.MatchRating, res.RealDE1, res.RealDE2, res.RealDE3, res.ExpectedLab, res.FormulaCategory, res.OriginalMatchRating, form32Results.PrimaryIlluminant);

                var formulaCanResult = BuildFormulaCanResult(res, form32Results, canSize, _paintDatabase);
                if (formulaCanResult != null)
                {
                    formulationResult.AddFormulaCanResult(formulaCanResult);
                    results.Add(formulationResult);
                }

            }
            return results;
        }

        /// <summary>
        /// Works like BuildFormulationResults, except that the match rating is recomputed from the
        /// three real Delta E values rather than taken from the engine.
        /// </summary>
        public List<FormulationResult> BuildCorrectFromFormulaFormulationResults(IForm32Result form32Results,
            ICanSize canSize)
        {
            var results = new List<FormulationResult>();
            foreach (var res in form32Results.Formulas)
            {
                // DE1 is counted twice, so it carries half the weight: DE1 1.0, DE2 2.0, DE3 3.0
                // gives (1 + 1 + 2 + 3) / 4 = 1.75.
                var matchRating = (res.RealDE1 + res.RealDE1 + res.RealDE2 + res.RealDE3) / 4d;
                var formulationResult = new FormulationResult(res.ID, matchRating, res.RealDE1, res.RealDE2, res.RealDE3, res.ExpectedLab, res.FormulaCategory, res.OriginalMatchRating, form32Results.PrimaryIlluminant);

                var formulaCanResult = BuildFormulaCanResult(res, form32Results, canSize, _paintDatabase);
                if (formulaCanResult != null)
                {
                    formulationResult.AddFormulaCanResult(formulaCanResult);
                    results.Add(formulationResult);
                }
            }
            return results;
        }

        private FormulaCanResult BuildFormulaCanResult(IForm32FormulaResult res, IForm32Result form32Results, ICanSize canSize, IDatabase paintDatabase)
        {
            // Colorants are fetched from the DAO once per formula; they supply the ARGB colour for
            // each pigment line.
            var pigmentQuantities = GetPigmentQuantities(res, _delimiters, _paintDatabaseDao.GetColorantsForDatabase(paintDatabase));

            // look up alt base name, if none exists, using the provided name
            string altBaseName;
            // The first attempt uses the exact can size together with the colorant file and the
            // engine's base name.
            if (_altBaseNames.ContainsKey(new BaseAltNameKey(_colorantFile, canSize, form32Results.BaseName)))
            {
                altBaseName = _altBaseNames[new BaseAltNameKey(_colorantFile, canSize, form32Results.BaseName)];
            }
            else
            {
                // The second attempt uses a copy of the can size whose second constructor argument
                // is empty, so an entry stored under that blank form still matches. Only if both
                // keys miss does the engine's base name stand in as the alternate name.
                var noNameCanSize = new CanSize(canSize.Name, "", canSize.Volume, canSize.Number);
                if (_altBaseNames.ContainsKey(new BaseAltNameKey(_colorantFile, noNameCanSize, form32Results.BaseName)))
                {
                    altBaseName = _altBaseNames[new BaseAltNameKey(_colorantFile, noNameCanSize, form32Results.BaseName)];
                }
                else
                {
                    altBaseName = form32Results.BaseName;
                }
            }

            var baseSelection = new Base(form32Results.BaseName, altBaseName, form32Results.BaseNumber);
            // Both lookups below throw on a miss, so a can result is never built from unmatched
            // database data.
            var canSizeSelection = GetCanSize(paintDatabase, canSize);
            var baseInfo = GetBases(paintDatabase, canSize, baseSelection);

            var formulaCanResult = new FormulaCanResult(true, canSizeSelection, baseInfo, "", 0, res.Volume,
               pigmentQuantities);

            return formulaCanResult;
        }

        private ICanSize GetCanSize(IDatabase paintDatabase, ICanSize canSize)
        {
            // Uses string.Equals, so the can size name must match case exactly, unlike the
            // case-insensitive base lookup; the first database can size with that name wins.
            var databaseCanSize = _paintDatabaseDao.GetCanSizesFor(paintDatabase).FirstOrDefault(can => can.Name.Equals(canSize.Name));
            if (databaseCanSize != null)
                return databaseCanSize;

            Log.Error(string.Format("Formulation had results, but failed to find a matching Can Size [{0}] in paint database [{1}]", canSize.Name, paintDatabase.Part));
            throw new ApplicationException("Can size in formulation result does not match any known can sizes in paint database");
        }

        /// <summary>
        /// Runs two passes. The strict pass requires the name (ignoring case), a compatible display
        /// name and the same base number. If nothing passes, the display name check is dropped, but
        /// the base number is never relaxed.
        /// </summary>
        private Base GetBases(IDatabase paintDatabase, ICanSize canSize, IBase baseSelection)
        {
            var bases = _paintDatabaseDao.GetBasesForDatabaseAndCanSize(paintDatabase, canSize);
            var baseMatches = bases.Where(formulaBase => formulaBase.Name.EqualsIgnoreCase(baseSelection.Name) &&
                                                         DoBaseDisplayNamesMatch(baseSelection, formulaBase) && 
                                                         formulaBase.BaseNumber == baseSelection.BaseNumber);
            
            // baseMatches is a deferred query, so Any and First each rescan the base list.
            if (!baseMatches.Any())
            {
                baseMatches = bases.Where(formulaBase => formulaBase.Name.EqualsIgnoreCase(baseSelection.Name) &&
                                                         formulaBase.BaseNumber == baseSelection.BaseNumber);
                if (!baseMatches.Any())
                {
                    Log.Error(string.Format("Formulation had results, but failed to find a matching Base Name[{0}] DisplayName[{1}] BaseNumber[{2}] in paint database [{3}]", baseSelection.Name, baseSelection.DisplayName,baseSelection.BaseNumber, paintDatabase.Part));
                    throw new FormulationException(EvreRo.Properties.Strings.FormulationFailedNoValidBases);
                }
            }

            // The as cast yields null when the matched IBase is not a Base.
            return baseMatches.First() as Base;
        }

        private static bool DoBaseDisplayNamesMatch(IBase base1, IBase base2)
        {
            // An empty display name on either side counts as a match, so a base without one never
            // fails the strict pass on this test alone.
            if (base1.DisplayName.IsEmpty() || base2.DisplayName.IsEmpty())
            {
                return true;
            }

            return base1.DisplayName.EqualsIgnoreCase(base2.DisplayName);
        }

        /// <summary>
        /// Each engine quantity makes a round trip. Ounces and shots become a volume, using a major
        /// unit of 1 and the smallest dispensable shot as the minor unit. That volume is then split
        /// again into the database's major, minor, sub-minor and sub-sub-minor parts.
        /// </summary>
        private static List<IPigmentQuantity> GetPigmentQuantities(IForm32FormulaResult res, IDelimiters delimiters, List<IColorant> colorants)
        {
            var resPigQuantities = new List<IPigmentQuantity>();

            float shotSizeUnit = ShotSizeUtility.CalculateSmallestDispensibleUnit(delimiters);

            foreach (IForm32PigmentQuantity piggy in res.PigmentQuantities)
            {
                var converter = new FormulaScaler(1.0f, shotSizeUnit, 0, 0);
                var pQuantity = new PigmentQuantity
                {
                    PigmentName = piggy.Name,
                    MajorAmount = piggy.Ounces,
                    MinorAmount = piggy.Shots,
                    Delimiters = delimiters,
                    CorrectionFactor = piggy.CorrectionFactor
                };

                // The next statement reads pQuantity.Amount as the volume produced from
                // MajorAmount and MinorAmount here.
                converter.GetVolumeFromParts(pQuantity);

                var convertedQuantity = new FormulaScaler(delimiters.MajorUnit, delimiters.MinorUnit,
                    delimiters.SubMinorUnit, delimiters.SubSubMinorUnit).GetPartsFromVolume(pQuantity.Amount);

                // GetPartsFromVolume hands back a separate quantity, so the name, delimiters and
                // correction factor are set on it again.
                convertedQuantity.PigmentName = piggy.Name;
                convertedQuantity.Delimiters = delimiters;
                convertedQuantity.CorrectionFactor = piggy.CorrectionFactor;

                // Pigment names are matched to colorant IDs ignoring case.
                var matchingColorant = colorants.FirstOrDefault(colorant => colorant.ID.EqualsIgnoreCase(piggy.Name));
                if (matchingColorant != null)
                {
                    string argbHexValue = matchingColorant.ARGB;
                    convertedQuantity.ARGB = argbHexValue;
                    convertedQuantity.RGB = ColorTranslator.FromHtml(argbHexValue);
                    // The colour square is shown only when the colorant has a non-empty ARGB
                    // string.
                    convertedQuantity.IsColorSquareVisible = !string.IsNullOrEmpty(argbHexValue);
                }
                else
                {
                    Log.Warn(string.Format("The Colorant [{0}] in the resulting formula is not a known Colorant.  This could be a problem with the FormulaDisplay.xml file being out of sync with the calibration set data", piggy.Name));
                    // Unknown colorants still appear in the list, but drawn as black with the
                    // colour square hidden.
                    convertedQuantity.ARGB = Color.Black.Name;
                    convertedQuantity.RGB = Color.Empty;
                    convertedQuantity.IsColorSquareVisible = false;
                }
                resPigQuantities.Add(convertedQuantity);
            }
            // Sorts by pigment name with string.CompareTo, a culture-sensitive comparison, so the
            // engine's pigment order is not kept.
            resPigQuantities.Sort((a, b) => a.PigmentName.CompareTo(b.PigmentName));

            return resPigQuantities;
        }
    }
}
