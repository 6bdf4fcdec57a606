/*
 * Drives the formulation engine for three jobs: new formulas from target reflectances, corrections
 * of a mistint, and corrections that start from a known recipe. Each public path first derives the
 * engine's indices: the can number, the base number or 0 for auto, and the illuminant. It also
 * converts the reflectances and finds the smallest dispensable shot, calls the engine, and passes
 * the output to a FormulationResultsBuilder set up for the same database and colorant file.
 * Formulate keeps only results under the Delta E cutoff and sorts them with
 * ColorCombinationsSorter; if sorting leaves nothing under auto base selection, it keeps disabling
 * the leading base and reformulating. Correct sorts and removes duplicates, while
 * CorrectFromFormula returns the builder's output and logs each result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SoldaTix;
using SoldaTix.CanSizes;
using SoldaTix.Formulation;
using SoldaTix.Paint;
using SoldaTix.Utility;
using EvreRo.Dao;
using EvreRo.Formulation;
using log4net;

namespace Formulation.Formulation703
{
    public class Formulator703 : IFormulator
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(Formulator703));
        private readonly IForm32Engine _form32Engine;
        private readonly IFormulationSettings _settings;
        private readonly IPaintDatabaseDao _paintDatabaseDao;
        private readonly CanSizeIniFactory _canSizeIniFactory;
        private readonly ColorCombinationsSorter _colorCombinationsSorter;
        /// <summary>
        /// Read once in the constructor; every FormulationException this class throws itself
        /// carries this text.
        /// </summary>
        private readonly string _formulaCannotBeGeneratedString;
        /// <summary>
        /// Only EBaseSelectionMethod.Full makes Formulate try each available base in turn; any
        /// other value leaves the base choice to a single engine call.
        /// </summary>
        private readonly EBaseSelectionMethod _baseSelectionMethod;

        public Formulator703(IForm32Engine form32Engine, IFormulationSettings settings, IPaintDatabaseDao paintDatabaseDao,
            ColorCombinationsSorter colorCombinationsSorter,
            CanSizeIniFactory canSizeIniFactory, EBaseSelectionMethod baseSelectionMethod)
        {
            _form32Engine = form32Engine;
            _settings = settings;
            _paintDatabaseDao = paintDatabaseDao;
            _colorCombinationsSorter = colorCombinationsSorter;
            _canSizeIniFactory = canSizeIniFactory;
            _formulaCannotBeGeneratedString = EvreRo.Properties.Strings.FormulaCannotBeGenerated;
            _baseSelectionMethod = baseSelectionMethod;
        }

        public IDelimiters GetDelimitersForPaintDatabase(IDatabase paintDatabase)
        {
            return _paintDatabaseDao.GetDelimiters(paintDatabase);
        }

        public List<FormulationResult> Formulate(IDatabase paintDatabase, IReflectanceSet reflectances,
            IList<string> productOptionSelections,
            string productLine, string colorantFile, ICanSize canSize, IBaseSelection baseSelection,
            IIlluminantSelection illuminantSelection, IList<IBase> availableBases)
        {

            // The can size's Number is passed straight to the engine as its can index.
            var canSelectionIndex = canSize.Number;
            var baseSelectionIndex = DetermineBaseSelectionIndex(baseSelection);
            var illuminantSelectionIndex = DetermineIlluminantSelectionIndex(illuminantSelection, colorantFile);
            var refls16Pt = Form32Utility.GetRefls16ForPaintDatabase(reflectances, paintDatabase);
            var delimiters = GetDelimitersForPaintDatabase(paintDatabase);
            var effectiveShotSize = ShotSizeUtility.CalculateSmallestDispensibleUnit(delimiters);
            // Can sizes loaded from the database path feed the alternate base name table, which is
            // keyed by can size.
            var canSizes = LoadCanSizesIni(paintDatabase.Path);
            var altBaseNames = new BaseTblFactory().LoadAlternateBaseNames(paintDatabase.Path, canSizes);

            var formResultBuilder = new FormulationResultsBuilder(delimiters, altBaseNames, _paintDatabaseDao, paintDatabase, colorantFile);

            List<FormulationResult> results;
            // With auto base selection but a method other than Full, baseSelectionIndex is 0 and
            // the single engine call below receives that.
            if (baseSelection.AutoBaseSelect && _baseSelectionMethod == EBaseSelectionMethod.Full)
            {
                results = DoFullAutoBaseSelect(paintDatabase, availableBases, canSize, colorantFile, canSelectionIndex,
                    illuminantSelectionIndex, effectiveShotSize, refls16Pt, formResultBuilder);
            }
            else
            {
                var formulaResults = _form32Engine.Formulate(paintDatabase.Path, _settings.FormulationDirectory, colorantFile, canSelectionIndex, baseSelectionIndex,
                    illuminantSelectionIndex, effectiveShotSize, refls16Pt);
                results = formResultBuilder.BuildFormulationResults(formulaResults, canSize);
            }
                

            // Only results whose MatchRating is strictly below
            // WombatConstants.FormulationDECuttoff stay, so a rating equal to the cutoff is
            // dropped; an empty list ends in a FormulationException.
            var withProhibitedCombinations =
                results.Where(f => f.MatchRating < WombatConstants.FormulationDECuttoff).ToList();
            if (!withProhibitedCombinations.Any())
            {
                Log.Error(string.Format("Formulation resulted in 0 formulas that fit within Delta E cut off of {0}", WombatConstants.FormulationDECuttoff));
                throw new FormulationException(_formulaCannotBeGeneratedString);
            }

            // The sorter can return an empty list even though formulas passed the cutoff; that
            // case is handled next.
            var sortedResults = _colorCombinationsSorter.SortFormulationResults(paintDatabase.Path, colorantFile,
                withProhibitedCombinations);

            // Without auto base selection, an empty sorted list is not retried and goes straight
            // on to duplicate removal.
            if (!sortedResults.Any() && baseSelection.AutoBaseSelect)
            {
                // Starts the retry chain with an empty disabled list; the first base disabled is
                // the one behind the first filtered result above.
                sortedResults = DoTraditionalBaseSelectWithDisabledBases(paintDatabase, canSize,
                    colorantFile, canSelectionIndex, illuminantSelectionIndex, effectiveShotSize,
                    refls16Pt, formResultBuilder, withProhibitedCombinations, new List<int>());
            }
            return FormulaResultUtility.RemoveDuplicatePigmentLists(sortedResults);
        }

        /// <summary>
        /// Each call disables one more base and reformulates, so the list of disabled bases grows
        /// by one per recursion. The base disabled is taken from the first result's first can
        /// result in the previous round. The chain stops when the sorter returns something, or
        /// throws when no formula falls under the cutoff.
        /// </summary>
        private List<FormulationResult> DoTraditionalBaseSelectWithDisabledBases(IDatabase paintDatabase, ICanSize canSize, string colorantFile, int canSelectionIndex, int illuminantSelectionIndex,
            int effectiveShotSize, double[] refls16Pt, FormulationResultsBuilder formResultBuilder, List<FormulationResult> resultsWithProhibitedCombinations, List<int> disabledBases)
        {
            // Callers only pass lists already checked to be non-empty, and each built result holds
            // one can result, so neither First runs on an empty sequence.
            var baseToDisable = resultsWithProhibitedCombinations.First().FormulaCanResults.First().FormulaBase.BaseNumber;
            disabledBases.Add(baseToDisable);

            // Base index 0 is sent along with the disabled list. The ini files must be written
            // before FormulateOnly runs on the formulation directory, so these two calls stay in
            // this order.
            _form32Engine.BuildIniFiles(paintDatabase.Path, _settings.FormulationDirectory, colorantFile, canSelectionIndex,
                0, illuminantSelectionIndex, effectiveShotSize, refls16Pt, disabledBases);

            var formulaResults = _form32Engine.FormulateOnly(_settings.FormulationDirectory);

            var formulations = formResultBuilder.BuildFormulationResults(formulaResults, canSize);
            var withProhibitedCombinations =
                formulations.Where(f => f.MatchRating < WombatConstants.FormulationDECuttoff).ToList();

            if (!withProhibitedCombinations.Any())
            {
                Log.Error(string.Format("Formulation resulted in 0 formulas that fit within Delta E cut off of {0}", WombatConstants.FormulationDECuttoff));
                throw new FormulationException(_formulaCannotBeGeneratedString);
            }

            var withoutProhibitedCombinations = _colorCombinationsSorter.SortFormulationResults(paintDatabase.Path, colorantFile, withProhibitedCombinations);
            if (!withoutProhibitedCombinations.Any())
            {
                // The same disabledBases list is passed on, so every base disabled in earlier
                // rounds stays disabled.
                withoutProhibitedCombinations = DoTraditionalBaseSelectWithDisabledBases(paintDatabase, canSize,
                    colorantFile, canSelectionIndex, illuminantSelectionIndex, effectiveShotSize,
                    refls16Pt, formResultBuilder, withProhibitedCombinations, disabledBases);
            }
            return withoutProhibitedCombinations;
        }

        /// <summary>
        /// Tries each base in turn, passing each base's own BaseNumber to the engine.
        /// It keeps the base whose first result has the lowest MatchRating, which assumes
        /// the engine returns its best formula first. A base that throws is logged and skipped.
        /// </summary>
        private List<FormulationResult> DoFullAutoBaseSelect(IDatabase paintDatabase, IList<IBase> availableBases, ICanSize canSize, string colorantFile, int canSelectionIndex,
            int illuminantSelectionIndex, int effectiveShotSize, double[] refls16Pt, FormulationResultsBuilder formResultBuilder)
        {
            var results = new Dictionary<IBase, List<FormulationResult>>();
            IBase bestBase = null;
            // Starts at 1,000,000, so any base whose first rating is lower becomes the first
            // choice.
            double prevLowestRating = 1000000;
            for (int i = 0; i < availableBases.Count; ++i)
            {
                try
                {
                    var formulaResults = _form32Engine.Formulate(paintDatabase.Path, _settings.FormulationDirectory, colorantFile, canSelectionIndex, availableBases[i].BaseNumber,
                        illuminantSelectionIndex, effectiveShotSize, refls16Pt);
                    var res = formResultBuilder.BuildFormulationResults(formulaResults, canSize);

                    // Every base that formulates is stored, even with zero results. A base listed
                    // twice makes Dictionary.Add throw, which the catch below logs as a failed
                    // base.
                    results.Add(availableBases[i], res);

                    if (res.Count <= 0) continue;
                    // Strict less-than keeps the earlier base on a tie: first ratings of 1.2, 0.8
                    // and 0.8 pick the second base.
                    if (res[0].MatchRating < prevLowestRating)
                    {
                        prevLowestRating = res[0].MatchRating;
                        bestBase = availableBases[i];
                    }
                }
                catch (Exception)
                {
                    Log.Info(string.Format("Unable to formulate in base: {0}", availableBases[i].BaseNumber));
                }
            }

            // Null when every base threw or returned no results.
            if (bestBase == null)
            {
                throw new FormulationException(_formulaCannotBeGeneratedString);
            }

            return results[bestBase];
        }

        /// <summary>
        /// Unlike Formulate, no cutoff filter, sorting or duplicate removal is applied. Results
        /// come back in engine order, with ratings recomputed by
        /// BuildCorrectFromFormulaFormulationResults.
        /// </summary>
        public List<FormulationResult> CorrectFromFormula(string originalFormulaColorName, IDatabase paintDatabase, IReflectanceSet mistintReflectances,
            IReflectanceSet targetReflectances, IList<string> productOptionSelections,
            string productLine, string colorantFile, ICanSize canSize, BaseSelection baseSelection,
            IlluminantSelection illuminantSelection, IList<IPigmentQuantity> recipe)
        {
   
            Log.Info("CorrectFromFormula started");

            var canSelectionIndex = canSize.Number;
            var baseSelectionIndex = DetermineBaseSelectionIndex(baseSelection);
            var illuminantSelectionIndex = DetermineIlluminantSelectionIndex(illuminantSelection, colorantFile);
            var mistintRefls16Pt = Form32Utility.GetRefls16ForPaintDatabase(mistintReflectances, paintDatabase);
            var targetRefls16Pt = Form32Utility.GetRefls16ForPaintDatabase(targetReflectances, paintDatabase);
            var delimiters = GetDelimitersForPaintDatabase(paintDatabase);
            var effectiveShotSize = ShotSizeUtility.CalculateSmallestDispensibleUnit(delimiters);
            // Names and amounts are taken from the recipe in the same order, so index i in both
            // arrays refers to one pigment.
            var pigmentNames = recipe.Select(p => p.PigmentName).ToArray();
            var pigmentAmounts = recipe.Select(p => p.Amount).ToArray();

            Log.Info(string.Format("CorrectFromFormula: Paint Database Path = {0}", paintDatabase.Path));
            Log.Info(string.Format("CorrectFromFormula: Colorant File = {0}", colorantFile));
            Log.Info(string.Format("CorrectFromFormula: Product = {0}", productLine));
            Log.Info(string.Format("CorrectFromFormula: Base = {0}", baseSelection.Base.Name));
            Log.Info(string.Format("CorrectFromFormula: Can Size = {0}", canSize.Name));
            Log.Info(string.Format("CorrectFromFormula: Shot Size = {0}", effectiveShotSize));
            Log.Info(string.Format("CorrectFromFormula: Illuminant = {0}", illuminantSelection.Illuminant));
            // Reflectances are logged space-separated after conversion, so the log shows the same
            // values the engine receives.
            Log.Info(string.Format("CorrectFromFormula: Target = {0}", String.Join(" ", targetRefls16Pt)));
            Log.Info(string.Format("CorrectFromFormula: Trial = {0}", String.Join(" ", mistintRefls16Pt)));
            Log.Info(string.Format("CorrectFromFormula: Formula Pigment Names = {0}", String.Join(" ", pigmentNames)));
            Log.Info(string.Format("CorrectFromFormula: Formula Pigment Amounts = {0}", String.Join(" ", pigmentAmounts)));

            // The engine receives the mistint reflectances before the target ones, followed by the
            // recipe arrays.
            var formulaResults = _form32Engine.CorrectFromFormula(paintDatabase.Path, _settings.FormulationDirectory, colorantFile, canSelectionIndex,
                baseSelectionIndex, illuminantSelectionIndex, effectiveShotSize,
                mistintRefls16Pt, targetRefls16Pt,
                pigmentNames, pigmentAmounts);

            var canSizes = LoadCanSizesIni(paintDatabase.Path);
            var altBaseNames = new BaseTblFactory().LoadAlternateBaseNames(paintDatabase.Path, canSizes);
            var formResultBuilder = new FormulationResultsBuilder(GetDelimitersForPaintDatabase(paintDatabase), altBaseNames, _paintDatabaseDao, paintDatabase, colorantFile);
            var results = formResultBuilder.BuildCorrectFromFormulaFormulationResults(formulaResults, canSize);

            // Each can result is recorded with SearchCorrectLogger under the original formula's
            // colour name, with pigment names, amounts and correction factors in matching order.
            foreach (var result in results)
            {
                foreach (var canResult in result.FormulaCanResults)
                {
                    var pigments = canResult.PigmentQuantityList.Select(p => p.PigmentName).ToArray();
                    var amounts = canResult.PigmentQuantityList.Select(p => p.Amount).ToArray();
                    var factors = canResult.PigmentQuantityList.Select(p => p.CorrectionFactor).ToArray();
                    SearchCorrectLogger.AddCorrectionResult(originalFormulaColorName, result.MatchRating, result.DE1, result.DE2, result.DE3, pigments, amounts, factors);
                }
            }
            Log.Info(string.Format("CorrectFromFormula completed, {0} results returned",results.Count));
            return results;
        }

        /// <summary>
        /// Results are sorted and deduplicated but not filtered by the Delta E cutoff, and no
        /// exception is raised here for an empty list.
        /// </summary>
        public List<FormulationResult> Correct(IDatabase paintDatabase, IReflectanceSet mistintReflectances, IReflectanceSet targetReflectances, IList<string> productOptionSelections,
            string productLine, string colorantFile, ICanSize canSize, BaseSelection baseSelection, IlluminantSelection illuminantSelection)
        {
            var canSelectionIndex = canSize.Number;
            var baseSelectionIndex = DetermineBaseSelectionIndex(baseSelection);
            var illuminantSelectionIndex = DetermineIlluminantSelectionIndex(illuminantSelection, colorantFile);
            var mRefls16Pt = Form32Utility.GetRefls16ForPaintDatabase(mistintReflectances, paintDatabase);
            var tRefls16Pt = Form32Utility.GetRefls16ForPaintDatabase(targetReflectances, paintDatabase);
            var effectiveShotSize = ShotSizeUtility.CalculateSmallestDispensibleUnit(GetDelimitersForPaintDatabase(paintDatabase));

            var formulaResults = _form32Engine.Correct(paintDatabase.Path, _settings.FormulationDirectory, colorantFile, canSelectionIndex,
                baseSelectionIndex, illuminantSelectionIndex, effectiveShotSize,
                mRefls16Pt, tRefls16Pt);

            var canSizes = LoadCanSizesIni(paintDatabase.Path);
            var altBaseNames = new BaseTblFactory().LoadAlternateBaseNames(paintDatabase.Path, canSizes);
            var formResultBuilder = new FormulationResultsBuilder(GetDelimitersForPaintDatabase(paintDatabase), altBaseNames, _paintDatabaseDao, paintDatabase, colorantFile);
            var results = formResultBuilder.BuildFormulationResults(formulaResults, canSize);
            return FormulaResultUtility.RemoveDuplicatePigmentLists(_colorCombinationsSorter.SortFormulationResults(paintDatabase.Path, colorantFile, results));
        }

        private List<ICanSize> LoadCanSizesIni(string databasePath)
        {
            var dcs = new DefaultCanSize(databasePath, _canSizeIniFactory);
            return dcs.LoadDefaultCanSizes();
        }

        private static int DetermineBaseSelectionIndex(IBaseSelection baseSelection)
        {
            // Auto base selection sends index 0 instead of a base number.
            return baseSelection.AutoBaseSelect ? 0 : baseSelection.Base.BaseNumber;
        }

        private static int DetermineIlluminantSelectionIndex(IIlluminantSelection illuminantSelection, string colorantFile)
        {
            if (!illuminantSelection.AutoIlluminantSelect)
            {
                // Manual selection casts the chosen illuminant enum value straight to the engine
                // index; auto selection derives it from the colorant file.
                return (int)illuminantSelection.Illuminant;
            }

            return (int)Form32Utility.DetermineAutoIlluminantFor(colorantFile);
        }

    }
}
