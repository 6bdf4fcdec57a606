/*
 * Formulates and corrects paint recipes against measured reflectances for one colorant file. Each
 * public entry point follows the same path. It extracts the colorant file from the paint database
 * into a fixed temp subfolder and converts the reflectance sets into 2x31 arrays scaled to 0-1.
 * When the illuminant is chosen manually it rewrites the illuminant order in the shared settings.
 * It then runs a GMFormulationEngine and turns the engine's recipes into FormulationResult lists,
 * filtered by DE, can volume and dispensable amounts. The extracted file and its folder are
 * deleted in a finally block. The settings object is shared state: the illuminant order written at
 * the start is read later through Illuminants[0] when results are built.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ColorLibWrapper.ColorSpace;
using ColorLibWrapper;
using log4net;
using RaimaNet.Dao;
using SoldaTix;
using SoldaTix.CanSizes;
using SoldaTix.Formulation;
using SoldaTix.Paint;
using SoldaTix.Utility;
using EvreRo.iMatch;
using ReflectanceConversion = SoldaTix.ReflectanceConversion;
using Base903 = SoldaTix.Paint.Base903;
using PigmentQuantity = SoldaTix.PigmentQuantity;

namespace Formulation.FensaRel
{
    public class Formulator903 : IFormulator
    {
        private readonly IPaintLineDao _paintDatabaseDao;
        /// <summary>
        /// Not readonly: UpdateFormulationSettings can swap the whole object, and
        /// SetIlluminantFromIlluminantSelection overwrites its Illuminants. Every engine created by
        /// this class receives whichever object is current at that moment.
        /// </summary>
        private IGMFormulationSettings _formulationSettings;
        /// <summary>
        /// Created in the constructor. It reads opacity, base data and colorant IDs and names from
        /// the extracted colorant file, so it only works after ExtractIFSFile has written that
        /// file.
        /// </summary>
        private readonly IIFSParser _ifsParser;
        private readonly IColorLib _colorLib;

        /// <summary>
        /// Resource strings read once per instance and used as the messages of the exceptions
        /// thrown below.
        /// </summary>
        private readonly string _formulaWillNotFitInCanMsg = EvreRo.Properties.Strings.FormulaWillNotFitInCan;
        private readonly string _formulaCannotBeGeneratedMsg = EvreRo.Properties.Strings.FormulaCannotBeGenerated;
        private readonly string _correctionFailedColorsTooCloseMsg = EvreRo.Properties.Strings.CorrectionFailedColorsTooClose;
        private readonly string _correctionCannotBeGeneratedMsg = Properties.Strings.CorrectionCannotBeGenerated;

        private static readonly ILog Log = LogManager.GetLogger(typeof (Formulator903));

        public Formulator903(IPaintLineDao paintDatabaseDao, IGMFormulationSettings formulationSettings, IColorLib colorLib)
        {
            _paintDatabaseDao = paintDatabaseDao;
            _formulationSettings = formulationSettings;
            _colorLib = colorLib;
            _ifsParser = new IFSParser();
        }

        /// <summary>
        /// Extracts the colorant file, then either formulates with the caller's base or, with auto
        /// base select, tries bases in colorant-file order using the configured selection method.
        /// It returns the surviving results of one base and throws when none survive.
        /// </summary>
        public List<FormulationResult> Formulate(IDatabase paintDatabase, IReflectanceSet reflectances, IList<string> productOptionSelections, 
                                                string productLine, string colorantFile, ICanSize canSize, IBaseSelection baseSelection, 
                                                IIlluminantSelection illuminantSelection, IList<IBase> availableBases)
        {
            // Both paths are built before the try, so the finally block can always delete them,
            // even when extraction or parsing fails.
            var colorantsDirectory = Path.Combine(Path.GetTempPath(), "GMMathEngineColorantFiles");
            var pathToColorantFile = Path.Combine(colorantsDirectory, colorantFile);

            try
            {
                // The engine folder is resolved from the process's current directory, so the
                // working directory matters when this runs.
                var gmmathFolder = Path.Combine(Directory.GetCurrentDirectory(), "GMMathEngine\\");
                // This must run before the engine is built and before results are created, because
                // both read the illuminant order from the settings.
                SetIlluminantFromIlluminantSelection(illuminantSelection);
                var formReflectances = GetReflectancesFromReflectanceSet(reflectances);

                if (!Directory.Exists(colorantsDirectory))
                {
                    Directory.CreateDirectory(colorantsDirectory);
                }
                // Every parser call below reads pathToColorantFile, so extraction has to come
                // first.
                _paintDatabaseDao.ExtractIFSFile(paintDatabase, colorantFile, colorantsDirectory);

                // The using block disposes the engine before the finally block deletes the
                // colorant file.
                using (var formulator = new GMFormulationEngine(gmmathFolder, _formulationSettings, _colorLib))
                {
                    if (baseSelection.AutoBaseSelect)
                    {
                        var baseSearchList = GetAutoBaseOrder(pathToColorantFile, availableBases, canSize);

                        // Any BaseSelectionMethod other than Traditional or Full throws instead of
                        // falling back to manual selection.
                        switch(_formulationSettings.BaseSelectionMethod)
                        {
                            case EvreRo.Formulation.EBaseSelectionMethod.Traditional:
                                return DoTraditionalAutoBaseSelect(pathToColorantFile, formReflectances, canSize, paintDatabase, baseSearchList, formulator);
                            case EvreRo.Formulation.EBaseSelectionMethod.Full:
                                return DoFullAutoBaseSelect(pathToColorantFile, formReflectances, canSize, paintDatabase, baseSearchList, formulator);
                            default:
                                throw new ArgumentOutOfRangeException();
                        }                        
                    }
                    var opacitySettings = GetOpacitySettingFromColorantFile(pathToColorantFile);                    
                    var selectedBase = GetBaseFromColorantFile(pathToColorantFile, baseSelection.Base, canSize);
                    var baseSettings = new BaseSettings(selectedBase, canSize);                    
                    var recipeOuts = formulator.Formulate(pathToColorantFile, formReflectances, baseSettings, 
                                                          GetOutOfStockColorants(paintDatabase.Path, pathToColorantFile), 
                                                          selectedBase.FullCombinatorial, opacitySettings);
                    // This runs on the engine's recipes with the database's delimiters before they
                    // are converted, so the dDE values read in GetFormulationResultsFrom come
                    // after this step.
                    formulator.RecalculateDEsFormulation(formReflectances, recipeOuts, selectedBase, GetDelimitersForPaintDatabase(paintDatabase));

                    var formulaResults = GetFormulationResultsFrom(recipeOuts, selectedBase, canSize, paintDatabase, pathToColorantFile, formReflectances);
                    // An empty list means no recipe passed the DE, volume and dropped-colorant
                    // filters in GetFormulationResultsFrom.
                    if (formulaResults.Count != 0)
                    {
                        return formulaResults;
                    }
                    Log.WarnFormat("Formulate: {0}", _formulaWillNotFitInCanMsg);
                    // This is a plain Exception, not a FormulationException, so callers catching
                    // only FormulationException will not catch it.
                    throw new Exception(_formulaWillNotFitInCanMsg);
                }
            }
            finally
            {
                // A failure to delete the directory is only logged here, so it does not replace a
                // result or the exception already in flight.
                FileUtils.DeleteFileIfExists(pathToColorantFile);
                try
                {
                    FileUtils.DeleteDirectoryIfExists(colorantsDirectory);
                }
                catch (Exception e)
                {
                    Log.Warn($"Failed to cleanup formulation directory because of error [{e.Message}]");
                }
            }
        }

        private OpacitySettings GetOpacitySettingFromColorantFile(string pathToColorantFile)
        {
            // The parser's opacity control value is cast straight to EOpacityControl, and the
            // contrast ratio comes from the same file.
            return new OpacitySettings((EOpacityControl) _ifsParser.GetOpacityControl(pathToColorantFile),
                                              _ifsParser.GetOpacityContrastRatio(pathToColorantFile));
        }

        private IList<int> GetOutOfStockColorants(string databasePath, string pathToColorantFile)
        {
            // Colorant names marked out of stock in the database at databasePath are mapped to
            // this colorant file's numeric IDs, keeping their order, so the engine can exclude
            // them.
            return FormulaDisplayParser.GetOutOfStockColorants(databasePath).ToList().Select(oosc => _ifsParser.GetColorantIdForColorantName(pathToColorantFile, oosc)).ToList();
        }

        /// <summary>
        /// Only a manual selection changes the settings. With auto selection, Illuminants keeps
        /// whatever order was last written, even by an earlier call. The chosen illuminant always
        /// goes first because Illuminants[0] is treated as the primary one later. For example, CWF2
        /// gives [CWF_2, A, D65]. D65 and any other value fall to the default order.
        /// </summary>
        private void SetIlluminantFromIlluminantSelection(IIlluminantSelection illuminantSelection)
        {
            if (!illuminantSelection.AutoIlluminantSelect)
            {
                switch (illuminantSelection.Illuminant)
                {
                    case EMelbezaIlluminant.A:
                        _formulationSettings.Illuminants = new[] {EIlluminantID.ILLUMINANT_ID_A, EIlluminantID.ILLUMINANT_ID_CWF_2, EIlluminantID.ILLUMINANT_ID_D65};
                        break;
                    case EMelbezaIlluminant.CWF2:
                        _formulationSettings.Illuminants = new[] {EIlluminantID.ILLUMINANT_ID_CWF_2, EIlluminantID.ILLUMINANT_ID_A, EIlluminantID.ILLUMINANT_ID_D65};
                        break;
                    default:
                        _formulationSettings.Illuminants = new[] {EIlluminantID.ILLUMINANT_ID_D65, EIlluminantID.ILLUMINANT_ID_CWF_2, EIlluminantID.ILLUMINANT_ID_A};
                        break;
                }
            }
        }

        /// <summary>
        /// Formulates every base in the list and keeps the base whose first result has the lowest
        /// MatchRating. Because the comparison is strict, a tie keeps the earlier base. If base 1
        /// rates 0.9 and base 2 rates 0.6, base 2's full result list is returned.
        /// </summary>
        private List<FormulationResult> DoFullAutoBaseSelect(string pathToColorantFile, double[,] formReflectances, ICanSize canSize, 
                                                             IDatabase paintDatabase, List<Base903> baseSearchList, 
                                                             GMFormulationEngine formulator)
        {
            if (baseSearchList.Count == 0)
                throw new InvalidDataException($"No valid bases found in colorant file [{Path.GetFileName(pathToColorantFile)}]");

            var allResults = new Dictionary<Base903, List<FormulationResult>>();
            Base903 selectedBase = null;
            // The starting value is the bar a rating must beat. A first result rated 1000000 or
            // higher can never select its base.
            var best = 1000000d;
            foreach (var selBase in baseSearchList)
            {
                var opacitySettings = GetOpacitySettingFromColorantFile(pathToColorantFile);
                var baseSettings = new BaseSettings(selBase, canSize);                
                var recipeOuts = formulator.Formulate(pathToColorantFile, formReflectances, baseSettings, 
                                                      GetOutOfStockColorants(paintDatabase.Path, pathToColorantFile), 
                                                      selBase.FullCombinatorial, opacitySettings);
                formulator.RecalculateDEsFormulation(formReflectances, recipeOuts, selBase,  GetDelimitersForPaintDatabase(paintDatabase));
                var foundFormulas = GetFormulationResultsFrom(recipeOuts, selBase, canSize, paintDatabase, pathToColorantFile, formReflectances);

                // Results are kept for every base, including empty lists, so the winner's list can
                // be returned without formulating again.
                allResults.Add(selBase, foundFormulas);
                // Only each base's first result is compared. Bases with no results are skipped but
                // still recorded.
                if (foundFormulas.Count <= 0 || !(foundFormulas[0].MatchRating < best))
                    continue;

                best = foundFormulas[0].MatchRating;
                selectedBase = selBase;
            }

            // Null here means no base produced a result rated below the starting value.
            if (selectedBase == null)
            {
                throw new FormulationException(_formulaCannotBeGeneratedMsg);
            }

            return allResults[selectedBase];
        }

        /// <summary>
        /// Walks the bases in order and stops at the first one whose first result meets both
        /// targets: MatchRating below TraditionalDETarget and DE2 below TraditionalM2Target. If no
        /// base meets both, it falls back to the base with the lowest MatchRating. With targets 1.0
        /// and 0.5, a first base at 1.4 becomes the fallback. A second base at 0.8 with DE2 0.3 is
        /// then selected, and the loop ends before any later base is tried.
        /// </summary>
        private List<FormulationResult> DoTraditionalAutoBaseSelect(string pathToColorantFile, double[,] formReflectances, ICanSize canSize,
                                                                            IDatabase paintDatabase, List<Base903> baseSearchList,
                                                                            GMFormulationEngine formulator)
        {
            if (baseSearchList.Count == 0)
                throw new InvalidDataException($"No valid bases found in colorant file [{Path.GetFileName(pathToColorantFile)}]");

            var allResults = new Dictionary<Base903, List<FormulationResult>>();
            Base903 selectedBase = null;
            // The starting bar for the fallback. Only ratings below it can select a base when no
            // base meets both targets.
            var lowestDE = 100000d;
            Log.Info("Performing 903 traditional Auto Base formulation");
            foreach (var selBase in baseSearchList)
            {
                var opacitySettings = GetOpacitySettingFromColorantFile(pathToColorantFile);
                var baseSettings = new BaseSettings(selBase, canSize);
                Log.Info($"Performing formulation for Can Size[{canSize.Name}] Base Display Name [{selBase.DisplayName}] Base Name [{selBase.Name}] Base Id[{baseSettings.BaseId}] Base Max Quantity [{baseSettings.MaxQuantity}] Base Min Quantity [{baseSettings.MinQuantity}]");
                var recipeOuts = formulator.Formulate(pathToColorantFile, formReflectances, baseSettings,
                                                      GetOutOfStockColorants(paintDatabase.Path, pathToColorantFile),
                                                      selBase.FullCombinatorial, opacitySettings);
                Log.Info($"Completed Formulation with {recipeOuts.Length} formula results");
                formulator.RecalculateDEsFormulation(formReflectances, recipeOuts, selBase, GetDelimitersForPaintDatabase(paintDatabase));

                var foundFormulas = GetFormulationResultsFrom(recipeOuts, selBase, canSize, paintDatabase, pathToColorantFile, formReflectances);
                Log.Info($"Generated {foundFormulas.Count} Formulation Results");
                allResults.Add(selBase, foundFormulas);

                if (foundFormulas.Count <= 0)
                {
                    Log.Warn($"Zero Results were generated for the Base [{selBase.DisplayName}]");
                    continue;
                }

                // The early break returns as soon as a base is good enough, so bases later in the
                // colorant-file order are never formulated.
                if (foundFormulas[0].MatchRating < _formulationSettings.TraditionalDETarget
                    && foundFormulas[0].DE2 < _formulationSettings.TraditionalM2Target)
                {
                    selectedBase = selBase;
                    break;
                }

                // A base that misses the targets can still become the fallback. A later base that
                // meets both targets overrides it.
                if(foundFormulas[0].MatchRating < lowestDE)
                {
                    lowestDE = foundFormulas[0].MatchRating;
                    selectedBase = selBase;
                }
            }

            if (selectedBase == null)
            {
                Log.Warn("Traditional Auto Base Selection failed to generate formulas for any base");
                throw new FormulationException(_formulaCannotBeGeneratedMsg);
            }

            Log.Info($"Traditional Auto Base Selection successful with selected Base [{selectedBase.DisplayName}]");
            return allResults[selectedBase];
        }

        /// <summary>
        /// Orders the caller's available bases by the colorant file's sorted base names. Available
        /// bases not named in the file are dropped, and only the first available base matching each
        /// name is used. With file order [B, A, C] and available [A, B], the list is [B, A]. Each
        /// base is then parsed from the file for the given can size.
        /// </summary>
        private List<Base903> GetAutoBaseOrder(string pathToColorantFile, IList<IBase> availableBases, ICanSize canSize)
        {
            var result = new List<Base903>();
            var sortedBases = _ifsParser.GetSortedBaseNames(pathToColorantFile);
            var sortedAvailableBases = new List<IBase>();
            foreach (var baseName in sortedBases)
            {
                foreach (var availBase in availableBases)
                {
                    if (availBase.Name != baseName) continue;
                    sortedAvailableBases.Add(availBase);
                    break;
                }
            }

            foreach (var availableBase in sortedAvailableBases)
            {
                result.Add(GetBaseFromColorantFile(pathToColorantFile, availableBase, canSize));
            }

            return result;
        }

        /// <summary>
        /// Builds the engine's 2x31 input: row 0 holds the reflectance divided by 100 and row 1 is
        /// zero-filled. A value of 45.0 becomes 0.45. Sixteen-point data goes through the
        /// interpolation first. Whatever length results must be exactly 31, or the method throws
        /// InvalidDataException.
        /// </summary>
        private static double[,] GetReflectancesFromReflectanceSet(IReflectanceSet reflectances)
        {
            var formReflectances = new double[2, 31];
            var nativeReflectances = reflectances.GetNativeReflectances();

            if (nativeReflectances.Length == 16)
            {
                nativeReflectances = ReflectanceConversion.Interpolate16To32(nativeReflectances);
            }

            if (nativeReflectances.Length != 31)
            {
                throw new InvalidDataException(
                    "The reflectance object passed to the formulation engine was not able to be scaled to a 31 pt reflectance spectrum");
            }

            for (var i = 0; i < nativeReflectances.Length; i++)
            {
                formReflectances[0, i] = nativeReflectances[i]/100; //divide by 100 to convert into 0-1 range
                formReflectances[1, i] = 0;
            }

            return formReflectances;
        }

        /// <summary>
        /// Reads the base's formulation limits for this can size from the colorant file through the
        /// parser.
        /// </summary>
        private Base903 GetBaseFromColorantFile(string colorantFilePath, IBase selectedBase, ICanSize canSize)
        {
            return _ifsParser.ParseBaseInfo(colorantFilePath, selectedBase, canSize);
        }

        /// <summary>
        /// Converts engine recipes into results. It drops recipes with dDE of 5 or more, recipes
        /// whose total volume exceeds the allowed maximum, and recipes in which a colorant rounds
        /// to zero. Slot 0 of the quantity and ID arrays is treated as the base and slots 1 to 9 as
        /// colorants, and the returned list has duplicate pigment lists removed.
        /// </summary>
        private List<FormulationResult> GetFormulationResultsFrom(IEnumerable<RecipeOut> recipes, Base903 baseSelection, 
                                                                  ICanSize canSize, IDatabase database, string colorantFileName,
                                                                  double[,] targetReflectances)
        {
            var resultList = new List<FormulationResult>();
            var iMatchBase = new Base(baseSelection);
            foreach (var recipe in recipes)
            {
                if (recipe.dDE >= 5) continue;
                // This is decided from the first recipe in the sequence, not the current one, so
                // every recipe in the call takes the same volume branch. A base-only run is marked
                // by pigment ID 1000 in slot 0.
                var isBaseOnly = recipes.First().nPigmentIDs[0] == 1000;
                // The name is the base name with the DE appended, so base "P" with dDE 1.23 gives
                // "P1.23".
                var recipeResultName = baseSelection.Name + recipe.dDE;

                var savings = 0.0;
                // dDE supplies both the second and eighth constructor arguments and dM1 the third.
                // The illuminant is the primary entry of the settings mapped to three values. An
                // ID the mapping does not cover throws ArgumentOutOfRangeException here.
                var formulationResult = new FormulationResult(recipeResultName, recipe.dDE, recipe.dM1, savings, 0, new Lab(0, 0, 0), 0, recipe.dDE, GetMelbeZaIlluminant(_formulationSettings.Illuminants[0]), 0);

                var recipeChipList = new List<IPigmentQuantity>();
                // Delimiters are fetched from the database once per recipe and used both to round
                // colorant amounts and on each PigmentQuantity.
                var delimiters = GetDelimitersForPaintDatabase(database);

                double totalVolume;
                double correctionMaxVolume;
                if (isBaseOnly)
                {
                    // In base-only recipes, quantities are percentages of the maximum formulation
                    // volume added on top of that volume. The sum covers every slot, including
                    // slot 0. Slots summing to 12 with a maximum of 100 oz give 12 + 100 = 112 oz,
                    // which is checked against MaxCorrectionVolumeOz.
                    totalVolume = (recipe.dPigmentQty.Sum()) / 100 * baseSelection.MaxFormulationVolumeOz + baseSelection.MaxFormulationVolumeOz;
                    correctionMaxVolume = baseSelection.MaxCorrectionVolumeOz;
                }
                else
                {
                    // Otherwise slot 0 is the base's percentage of the total, so the total is the
                    // prefill divided by that share. A 90 oz prefill at 90 gives 100 oz. A share
                    // of exactly 0 makes the total positive infinity, and that recipe is skipped
                    // by the check below.
                    totalVolume = baseSelection.PrefillOz / (recipe.dPigmentQty[0] / 100);
                    correctionMaxVolume = baseSelection.MaxFormulationVolumeOz;
                }

                // The small tolerance stops a total that equals the maximum, apart from
                // floating-point error, from being rejected.
                if (totalVolume > correctionMaxVolume + .00001)
                {
                    Log.WarnFormat("Skipping formula with total volume [{0}] larger than max volume [{1}]", totalVolume, correctionMaxVolume);
                }
                else
                {
                    //Loop through colorants and create list of colorants and quantities for this recipe.
                    bool failedColorants = false;
                    // Only slots 1 to 9 are read, so the quantity and ID arrays must hold at least
                    // 10 entries.
                    for (var j = 1; j < 10; j++)
                    {
                        // Quantities below 0.00001 count as absent and produce no entry.
                        if (recipe.dPigmentQty[j] < .00001) continue; //skip qty that is zero

                        var pigmentID = recipe.nPigmentIDs[j];
                        var pigmentName = GetPigmentNameFromColorantFile(colorantFileName, pigmentID);

                        double pigmentVolume;
                        if (isBaseOnly)
                        {
                            // In base-only recipes a colorant's percentage applies to the maximum
                            // formulation volume. For example, 2.5 of 100 oz gives 2.5 oz.
                            pigmentVolume = recipe.dPigmentQty[j] / 100 * baseSelection.MaxFormulationVolumeOz;
                        }
                        else
                        {
                            // Otherwise the percentage applies to the computed total. For example,
                            // 3 of a 100 oz total gives 3 oz.
                            pigmentVolume = recipe.dPigmentQty[j] / 100 * totalVolume;
                        }
                        var color = GetRGBForPigmentName(database, pigmentName);
                        var pigment = new PigmentQuantity
                        {
                            PigmentName = pigmentName,
                            Amount = pigmentVolume,
                            ARGB = System.Drawing.ColorTranslator.ToHtml(color),
                            Delimiters = delimiters,
                            IsColorSquareVisible = true
                        };
                        // The amount is turned into parts with the database's delimiters and back
                        // into a volume. The check below reads Amount only after this round trip.
                        pigment.GetPartsFromVolume(delimiters);
                        pigment.GetVolumeFromParts();

                        // A nonzero colorant ID whose amount rounds to zero discards the whole
                        // recipe instead of dropping that one colorant.
                        if (pigment.Amount == 0 && pigmentID != 0)
                        {
                            Log.InfoFormat("Dropped colorant detected, discarding result with DE={0}", recipe.dDE);
                            failedColorants = true;
                            break;
                        }

                        recipeChipList.Add(pigment);
                    }


                    //Add pigment list to formulation result.
                    if (recipeChipList.Any() && !failedColorants)
                    {
                        formulationResult.AddFormulaCanResult(new FormulaCanResult(true, canSize, iMatchBase, "", 0, canSize.Volume, recipeChipList));
                        resultList.Add(formulationResult);
                    }
                }
            }

            // The deduplicated list is returned. Callers treat an empty list as "formula will not
            // fit in can".
            return FormulaResultUtility.RemoveDuplicatePigmentLists(resultList);
        }

        /// <summary>
        /// Looks up the colorant's display color in the paint database by name. The color is stored
        /// on each pigment as an HTML color string.
        /// </summary>
        private System.Drawing.Color GetRGBForPigmentName(IDatabase database, string name)
        {
            return _paintDatabaseDao.GetRGBForColorant(database, name);
        }

        /// <summary>
        /// Maps the engine's numeric colorant ID back to its name in the extracted colorant file.
        /// </summary>
        private string GetPigmentNameFromColorantFile(string colorantFileName, int id)
        {
            return _ifsParser.GetNameForColorantId(colorantFileName, id);
        }

        /// <summary>
        /// Collapses the engine's illuminant IDs into the three illuminants used on results. IDs
        /// not listed here throw ArgumentOutOfRangeException.
        /// </summary>
        private static EMelbezaIlluminant GetMelbeZaIlluminant(EIlluminantID eIlluminantID)
        {
            switch (eIlluminantID)
            {
                case EIlluminantID.ILLUMINANT_ID_C:
                case EIlluminantID.ILLUMINANT_ID_CWF_2:
                case EIlluminantID.ILLUMINANT_ID_DLF_7:
                case EIlluminantID.ILLUMINANT_ID_NBF_11:
                    return EMelbezaIlluminant.CWF2;
                case EIlluminantID.ILLUMINANT_ID_D50:
                case EIlluminantID.ILLUMINANT_ID_D55:
                case EIlluminantID.ILLUMINANT_ID_D65:
                case EIlluminantID.ILLUMINANT_ID_D75:
                case EIlluminantID.ILLUMINANT_ID_SPL_D65:
                case EIlluminantID.ILLUMINANT_ID_SPL_D75:
                    return EMelbezaIlluminant.D65;
                case EIlluminantID.ILLUMINANT_ID_A:
                case EIlluminantID.ILLUMINANT_ID_SPL_Hor:
                case EIlluminantID.ILLUMINANT_ID_TL83:
                case EIlluminantID.ILLUMINANT_ID_TL84:
                case EIlluminantID.ILLUMINANT_ID_TL85:
                case EIlluminantID.ILLUMINANT_ID_U30:
                    return EMelbezaIlluminant.A;
                default:
                    throw new ArgumentOutOfRangeException(nameof(eIlluminantID));
            }
        }

        /// <summary>
        /// Computes correction recipes that move a mistinted sample toward the target with the
        /// caller's base. It uses the same extract, engine and convert steps as Formulate. It first
        /// refuses samples whose Lab values are nearly equal, and it rounds recipes to shots before
        /// converting them.
        /// </summary>
        public List<FormulationResult> Correct(IDatabase paintDatabase, IReflectanceSet mistintReflectances, 
            IReflectanceSet targetReflectances,IList<string> productOptionSelections,
            string productLine, string colorantFile, ICanSize canSize, BaseSelection baseSelection, 
            IlluminantSelection illuminantSelection)
        {            
            var colorantsDirectory = Path.Combine(Path.GetTempPath(), "GMMathEngineColorantFiles");
            var pathToColorantFile = Path.Combine(colorantsDirectory, colorantFile);
            try
            {
                var gmmathFolder = Path.Combine(Directory.GetCurrentDirectory(), "GMMathEngine\\");
                SetIlluminantFromIlluminantSelection(illuminantSelection);
                var formMistintReflectances = GetReflectancesFromReflectanceSet(mistintReflectances);
                var formTargetReflectances = GetReflectancesFromReflectanceSet(targetReflectances);

                //Check if mistint != target.
                if (ColorsTooCloseTogether(formMistintReflectances, formTargetReflectances, _formulationSettings.Illuminants[0]))
                {
                    throw new FormulationException(_correctionFailedColorsTooCloseMsg);
                }

                if (!Directory.Exists(colorantsDirectory))
                {
                    Directory.CreateDirectory(colorantsDirectory);
                }
                _paintDatabaseDao.ExtractIFSFile(paintDatabase, colorantFile, colorantsDirectory);

                using (var formulator = new GMFormulationEngine(gmmathFolder, _formulationSettings, _colorLib))
                {
                    
                    var opacitySettings = GetOpacitySettingFromColorantFile(pathToColorantFile);
                    var selectedBase = GetBaseFromColorantFile(pathToColorantFile, baseSelection.Base, canSize);
                    // MinQuantity is overridden with the maximum formulation volume as a
                    // percentage of the maximum correction volume. For example, 100 oz against 125
                    // oz gives 80.
                    var baseSettings = new BaseSettings(selectedBase, canSize) {MinQuantity = selectedBase.MaxFormulationVolumeOz / selectedBase.MaxCorrectionVolumeOz * 100};
                    var recipeOuts = formulator.Correct(pathToColorantFile, formMistintReflectances,
                                                        formTargetReflectances, baseSettings,
                                                        GetOutOfStockColorants(paintDatabase.Path,
                                                                               pathToColorantFile),
                                                        selectedBase.FullCombinatorial, opacitySettings).ToArray();
                    // An empty engine result throws here, before the round-off step receives an
                    // empty array.
                    if (recipeOuts.Length == 0)
                    {
                        throw new FormulationException(_correctionCannotBeGeneratedMsg);
                    }

                    // The recipes are rounded to shots with the database's delimiters before
                    // conversion, so the volume and zero-amount checks see the rounded recipes.
                    formulator.ShotRoundOffCorrectionFromReflectance(recipeOuts, selectedBase, GetDelimitersForPaintDatabase(paintDatabase));
                    var formulaResults = GetFormulationResultsFrom(recipeOuts, selectedBase, canSize, paintDatabase,
                                                                      pathToColorantFile, formTargetReflectances);
                    if (formulaResults.Count != 0)
                    {
                        return formulaResults;
                    }
                    Log.WarnFormat("Correct: {0}", _formulaWillNotFitInCanMsg);
                    throw new Exception(_formulaWillNotFitInCanMsg);
                }
            }
            finally
            {
                FileUtils.DeleteFileIfExists(pathToColorantFile);
                // Unlike in Formulate, a failure deleting the directory is not caught here and
                // propagates out of the finally block.
                FileUtils.DeleteDirectoryIfExists(colorantsDirectory);
            }            
        }

        /// <summary>
        /// Reports whether mistint and target are within 0.15 in each of L, a and b separately
        /// under the given illuminant. This is a per-channel check, not a combined colour
        /// difference. It uses row 0 of each array only. L 50.0 against 50.1 and a 10.0 against
        /// 10.2 is not too close, because a differs by 0.2.
        /// </summary>
        private bool ColorsTooCloseTogether(double[,] mistintReflectances, double[,] targetReflectances, EIlluminantID illuminantSelection)
        {
            var mistintReflectancesArray = new double[31];
            var targetReflectanceArray = new double[31];
            for (var i = 0; i < 31; i++)
            {
                mistintReflectancesArray[i] = mistintReflectances[0, i];
                targetReflectanceArray[i] = targetReflectances[0, i];
            }

            var mistintLab = _colorLib.ReflToCIELab(mistintReflectancesArray, GMFormulationEngine.ConvertToColorLibIllumObs(illuminantSelection));
            var targetLab = _colorLib.ReflToCIELab(targetReflectanceArray, GMFormulationEngine.ConvertToColorLibIllumObs(illuminantSelection));

            // All three channel differences must be under 0.15 for the samples to count as too
            // close.
            var tooClose = Math.Abs(mistintLab.L - targetLab.L) < .15 && Math.Abs(mistintLab.A - targetLab.A) < .15 && Math.Abs(mistintLab.B - targetLab.B) < .15;
            Log.InfoFormat("Target LAB={0}. Mistint LAB={1}.", targetLab, mistintLab);

            return tooClose;
        }

        /// <summary>
        /// Follows the same steps as Correct, but it keeps the default BaseSettings without the
        /// MinQuantity override and converts the engine's recipes without the shot round-off step.
        /// </summary>
        public List<FormulationResult> CorrectFromFormula(string origFormulaName, IDatabase paintDatabase,
            IReflectanceSet mistintReflectances, IReflectanceSet targetReflectances, 
            IList<string> productOptionSelections, string productLine, string colorantFile, 
            ICanSize canSize, BaseSelection baseSelection, IlluminantSelection illuminantSelection,
            IList<IPigmentQuantity> formula)
        {
            var colorantsDirectory = Path.Combine(Path.GetTempPath(), "GMMathEngineColorantFiles");
            var pathToColorantFile = Path.Combine(colorantsDirectory, colorantFile);
            try
            {
                var gmmathFolder = Path.Combine(Directory.GetCurrentDirectory(), "GMMathEngine\\");
                SetIlluminantFromIlluminantSelection(illuminantSelection);
                var formMistintReflectances = GetReflectancesFromReflectanceSet(mistintReflectances);
                var formTargetReflectances = GetReflectancesFromReflectanceSet(targetReflectances);

                //Check if mistint != target.
                if (ColorsTooCloseTogether(formMistintReflectances, formTargetReflectances, _formulationSettings.Illuminants[0]))
                {
                    throw new FormulationException(_correctionFailedColorsTooCloseMsg);
                }

                if (!Directory.Exists(colorantsDirectory))
                {
                    Directory.CreateDirectory(colorantsDirectory);
                }
                _paintDatabaseDao.ExtractIFSFile(paintDatabase, colorantFile, colorantsDirectory);

                using (var formulator = new GMFormulationEngine(gmmathFolder, _formulationSettings, _colorLib))
                {
                    var opacitySettings = GetOpacitySettingFromColorantFile(pathToColorantFile);
                    var selectedBase = GetBaseFromColorantFile(pathToColorantFile, baseSelection.Base, canSize);
                    var baseSettings = new BaseSettings(selectedBase, canSize);
                    var recipeOuts = formulator.Correct(pathToColorantFile, formMistintReflectances, 
                                                        formTargetReflectances, baseSettings,
                                                        GetOutOfStockColorants(paintDatabase.Path, pathToColorantFile),
                                                        selectedBase.FullCombinatorial, opacitySettings);
                    // An empty correction throws before conversion, the same as in Correct.
                    if (recipeOuts.Length == 0)
                    {
                        throw new FormulationException(_correctionCannotBeGeneratedMsg);
                    }
                    var formulaResults = GetFormulationResultsFrom(recipeOuts, selectedBase, canSize, paintDatabase, 
                                                                      pathToColorantFile, formTargetReflectances);
                    if (formulaResults.Count != 0)
                    {
                        return formulaResults;
                    }
                    Log.WarnFormat("CorrectFromFormula: {0}", _formulaWillNotFitInCanMsg);
                    throw new Exception(_formulaWillNotFitInCanMsg);
                }
            }
            finally
            {
                FileUtils.DeleteFileIfExists(pathToColorantFile);
                FileUtils.DeleteDirectoryIfExists(colorantsDirectory);
            }
        }

        /// <summary>
        /// Public so delimiter lookup goes through the same DAO that the rounding and
        /// result-building steps use.
        /// </summary>
        public IDelimiters GetDelimitersForPaintDatabase(IDatabase paintDatabase)
        {
            return _paintDatabaseDao.GetDelimiters(paintDatabase);
        }

        /// <summary>
        /// Only engines created after this call see the new settings. Later manual illuminant
        /// selections write into the new object.
        /// </summary>
        public void UpdateFormulationSettings(IGMFormulationSettings newSettings)
        {
            _formulationSettings = newSettings;
        }
    }
}
