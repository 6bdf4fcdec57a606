/*
 * Drives a native color-matching engine through GMMathEngineWrapper to compute paint recipes that
 * match a target reflectance. It can build recipes from scratch (Formulate) or as additions to a
 * mistinted batch (the two Correct overloads). Each of these calls first reloads the IFS
 * assortment, custom illuminants and base limits, then caps each out-of-stock colorant's maximum
 * at zero, runs the engine and lifts the cap. The engine is created in the constructor and
 * destroyed in Dispose, so every call on one instance works on the same native engine state. The
 * recalculation methods round pigment amounts through the dispensing delimiters, synthesize the
 * rounded recipe's spectrum and score it with a DE against the target.
 */
namespace Formulation.FensaRel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using ColorLibWrapper;
    using ColorLibWrapper.ColorSpace;
    using log4net;
    using SoldaTix;
    using SoldaTix.Paint;
    using EvreRo.iMatch;

    public class GMFormulationEngine : IDisposable
    {
        /// <summary>
        /// Kept so RecalculateDEsCorrectionFromFormula can destroy and recreate the native engine
        /// from the same directory.
        /// </summary>
        private readonly string _dllFilesPath;
        private readonly IGMFormulationSettings _settings;
        private readonly IColorLib _colorLib;
        /// <summary>
        /// Holds the native engine; its create call throws if made twice without a destroy in
        /// between.
        /// </summary>
        private readonly GMMathEngineWrapper _wrapper = new GMMathEngineWrapper();

        public GMFormulationEngine(string dllFilesPath, IGMFormulationSettings settings, IColorLib colorLib)
        {
            _dllFilesPath = dllFilesPath;
            _settings = settings;
            _colorLib = colorLib;
            // Creation throws ApplicationException for a bad directory or a missing remtab folder,
            // so a constructed instance has a loaded engine.
            _wrapper.CreateGMMathEngine(dllFilesPath);
        }

        public RecipeOut[] Formulate(
            string ifsFilePath,
            double[,] reflectances,
            IBaseSettings baseSettings,
            IList<int> outOfStockColorants,
            bool fullCombinatorial, 
            OpacitySettings opacitySettings)
        {
            ApplyGMMathEngineSettings(ifsFilePath, baseSettings, fullCombinatorial, opacitySettings);
            
            // Filled by GetColorant through ref for each out-of-stock colorant; left unused when
            // that list is empty, since then neither loop runs.
            short isInSelection = 1;
            double dMinQuantity = 0;
            double dMaxQuantity = 0;
            short bUseInEveryMatch = 0;

            // Each out-of-stock colorant keeps its selection flag and minimum but gets a maximum
            // of zero, so the engine cannot put any of it into this match.
            foreach (int nId in outOfStockColorants)
            {
                _wrapper.GetColorant(nId, ref isInSelection, ref dMinQuantity, ref dMaxQuantity, ref bUseInEveryMatch);
                _wrapper.SetColorant(nId, isInSelection, dMinQuantity, 0, bUseInEveryMatch);
            }
            _wrapper.SetReflectances(reflectances);
            _wrapper.Formulate();
            
            // Lifts the zero cap after the engine has run and before the results are read.
            foreach (int nId in outOfStockColorants)
            {
                _wrapper.SetColorant(nId, isInSelection, dMinQuantity, dMaxQuantity, bUseInEveryMatch);
            }

            // Results come back rescaled so each recipe's quantities sum to 100.
            return CorrectPigmentQuantities(_wrapper.GetResults());
        }

        /// <summary>
        /// Rescales every recipe in place to percentages of its own total: quantities 2, 3 and 5
        /// (total 10) become 20, 30 and 50. A recipe whose quantities sum to zero gets NaN entries,
        /// since each value is divided by zero.
        /// </summary>
        private static RecipeOut[] CorrectPigmentQuantities(RecipeOut[] recipes)
        {
            foreach (var recipe in recipes)
            {
                var total = recipe.dPigmentQty.Sum();
                for (int i = 0; i < recipe.dPigmentQty.Length; i++)
                {
                    recipe.dPigmentQty[i] = recipe.dPigmentQty[i] / total * 100;
                }
            }
            return recipes;
        }

        /// <summary>
        /// Corrects a mistint known only by its measured reflectance: the engine receives the batch
        /// as waste at density 1 and may add up to 100 minus the base minimum percent. The engine's
        /// first listed result is dropped and the rest are returned unscaled.
        /// </summary>
        public RecipeOut[] Correct(
            string ifsFilePath,
            double[,] mistintReflectances,
            double[,] targetReflectances,
            IBaseSettings baseSettings,
            IList<int> outOfStockColorants,
            bool fullCombinatorial,
            OpacitySettings opacitySettings)
        {
            short isInSelection = 1;
            double dMinQuantity = 0;
            double dMaxQuantity = 0;
            short bUseInEveryMatch = 0;

            // As in Formulate, colorants are capped after the settings and assortment are loaded,
            // so the reload cannot bring back their old limits.
            ApplyGMMathEngineSettings(ifsFilePath, baseSettings, fullCombinatorial, opacitySettings);
            foreach (int nId in outOfStockColorants)
            {
                _wrapper.GetColorant(nId, ref isInSelection, ref dMinQuantity, ref dMaxQuantity, ref bUseInEveryMatch);
                _wrapper.SetColorant(nId, isInSelection, dMinQuantity, 0, bUseInEveryMatch);
            }

            _wrapper.SetReflectances(targetReflectances);
            // Example: a base MinQuantity of 80 allows additions of up to 20 percent.
            _wrapper.Correct(mistintReflectances, 1, 100 - baseSettings.MinQuantity);

            foreach (int nId in outOfStockColorants)
            {
                _wrapper.SetColorant(nId, isInSelection, dMinQuantity, dMaxQuantity, bUseInEveryMatch);
            }

            // With no engine results, Skip(1) simply yields an empty array.
            return _wrapper.GetResults().Skip(1).ToArray();
        }

        /// <summary>
        /// Corrects a mistint whose dispensed recipe is known: that recipe, with the prefill as
        /// component 0, is handed to the engine as the batch. The allowed addition is the share of
        /// maxCorrectAmount not already used by the batch.
        /// </summary>
        public RecipeOut[] Correct(
            string ifsFilePath,
            double[,] mistintReflectances,
            double[,] targetReflectances,
            IBaseSettings baseSettings,
            IList<int> outOfStockColorants,
            IList<IPigmentQuantity> mistintRecipe,
            double preFillAmount,
            double maxCorrectAmount,
            bool fullCombinatorial,
            OpacitySettings opacitySettings)
        {
            short isInSelection = 1;
            double dMinQuantity = 0;
            double dMaxQuantity = 0;
            short bUseInEveryMatch = 0;

            ApplyGMMathEngineSettings(ifsFilePath, baseSettings, fullCombinatorial, opacitySettings);
            foreach (int nId in outOfStockColorants)
            {
                _wrapper.GetColorant(nId, ref isInSelection, ref dMinQuantity, ref dMaxQuantity, ref bUseInEveryMatch);
                _wrapper.SetColorant(nId, isInSelection, dMinQuantity, 0, bUseInEveryMatch);
            }

            _wrapper.SetReflectances(targetReflectances);

            var recipeOut = BuildRecipeOut(mistintReflectances, mistintRecipe, ifsFilePath, preFillAmount);
            _wrapper.SetMistintRecipe(recipeOut);

            var totalAmount = preFillAmount + mistintRecipe.Sum(pig => pig.Amount);
            
            // Example: prefill 90 plus colorants totalling 10 gives 100; with maxCorrectAmount 125
            // the engine may add up to 100 - 80 = 20 percent. A batch at or above maxCorrectAmount
            // gives a limit of zero or less.
            _wrapper.Correct(100 - (totalAmount / maxCorrectAmount) * 100);

            foreach (int nId in outOfStockColorants)
            {
                _wrapper.SetColorant(nId, isInSelection, dMinQuantity, dMaxQuantity, bUseInEveryMatch);
            }

            // Unlike the reflectance-only overload, every engine result is returned, and none is
            // rescaled.
            return _wrapper.GetResults();
        }

        /// <summary>
        /// Packs a known recipe into the native RecipeOut layout. Component 0 is the prefill with
        /// ID 1, followed by each pigment in list order with its ID looked up by name in the IFS
        /// file. Every quantity is a percentage of prefill plus pigment total. Example: prefill 80
        /// with pigments of 15 and 5 gives 80, 15 and 5 percent.
        /// </summary>
        private static RecipeOut BuildRecipeOut(
            double[,] mistintReflectances, 
            IList<IPigmentQuantity> pigmentQuantities, 
            string ifsFilePath, 
            double preFillAmount)
        {
            var recipeOut = RecipeOut.Create();

            IFSParser parser = new IFSParser();
            
            // Copies only row 0 of the spectrum; the slot 31 places further on gets a fixed
            // constant instead of row 1. The loop length comes from the input's second dimension.
            for (int i = 0; i < mistintReflectances.GetLength(1); i++)
            {
                recipeOut.dSynthesizedSpectralData[i] = mistintReflectances[0, i];
                recipeOut.dSynthesizedSpectralData[i + 31] = 1e-5;
            }

            var totalAmount = preFillAmount + pigmentQuantities.Sum(pig => pig.Amount);

            recipeOut.nPigmentIDs[0] = 1;
            recipeOut.dPigmentQty[0] = (preFillAmount / totalAmount) * 100;
            for (int i = 0; i < pigmentQuantities.Count; i++)
            {
                recipeOut.nPigmentIDs[i + 1] = parser.GetColorantIdForColorantName(ifsFilePath, pigmentQuantities[i].PigmentName);
                recipeOut.dPigmentQty[i + 1] = (pigmentQuantities[i].Amount / totalAmount) * 100;
            }
            
            // The count includes the prefill entry, so it is one more than the pigment list
            // length.
            recipeOut.nNumberOfComponents = pigmentQuantities.Count + 1;
            recipeOut.dThickness = 1;
            return recipeOut;
        }

        /// <summary>
        /// Loads the IFS assortment, installs the custom illuminant tables from the settings and
        /// sets the base resin limits. If the assortment does not load, FormulationException is
        /// thrown before the illuminants or base are touched.
        /// </summary>
        private void ApplyGMMathEngineSettings(
            string ifsFilePath,
            IBaseSettings baseSettings,
            bool fullCombinatorial,
            OpacitySettings opacitySetting)
        {
            if (!_wrapper.LoadIFSFile(ifsFilePath))
                throw new FormulationException("Invalid or missing IFS file.");

            _wrapper.SetCustomIlluminant(BuildIlluminantsArray(_settings.Illuminants));

            _wrapper.SetBase(baseSettings.BaseId, baseSettings.MinQuantity, baseSettings.MaxQuantity);

            // Records the base limits applied to the engine for each calculation.
            Log.InfoFormat("SetBase(BaseID={0},MinQuantity={1},MaxQuantity={2}", baseSettings.BaseId, baseSettings.MinQuantity, baseSettings.MaxQuantity);
        }

        /// <summary>
        /// Builds a 3 by 93 table with one row per configured illuminant. Unused rows stay zero,
        /// and a list of more than three illuminants throws IndexOutOfRangeException on the fourth
        /// row.
        /// </summary>
        private static double[,] BuildIlluminantsArray(EIlluminantID[] illuminants)
        {
            var ret = new double[3, 93];
            for (int i = 0; i < illuminants.Length; i++)
            {
                var illuminantValues = SelectIlluminantTable(illuminants, i);
                for (int wavelength = 0; wavelength < 93; wavelength++)
                {
                    ret[i, wavelength] = illuminantValues[wavelength];
                }
            }

            return ret;
        }

        /// <summary>
        /// Supports only D65, CWF_2 and A; any other ID throws FormulationException.
        /// </summary>
        private static double[] SelectIlluminantTable(EIlluminantID[] illuminants, int i)
        {
            switch (illuminants[i])
            {
                case EIlluminantID.ILLUMINANT_ID_D65:
                    return Illuminants.D65_10;
                case EIlluminantID.ILLUMINANT_ID_CWF_2:
                    return Illuminants.CWF_2;
                case EIlluminantID.ILLUMINANT_ID_A:
                    return Illuminants.A_10;
                default:
                    throw new FormulationException("Invalid illuminant");
            }
        }

        /// <summary>
        /// Shared by all instances.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(GMFormulationEngine));

        /// <summary>
        /// For each formulation recipe: rounds pigment amounts to dispensable shots using the base
        /// prefill, has the engine synthesize the rounded recipe, and stores a fresh DE against the
        /// target. The array is then sorted in place by RecipeOut's default ordering.
        /// </summary>
        public void RecalculateDEsFormulation(double[,] target, RecipeOut[] recipes, Base903 baseSelection, IDelimiters delimiters)
        {
            for (int j = 0; j < recipes.Length; j++)
            {
                ShotRoundOffFormulation(recipes[j], baseSelection.PrefillOz, delimiters);
                // Passed by ref so the engine writes the synthesized spectrum into the array
                // element that SetNewDE reads next.
                _wrapper.Synthesize(ref recipes[j]);
                recipes[j].dDE = SetNewDE(target, recipes[j]);
            }

            Array.Sort(recipes);
        }

        /// <summary>
        /// Recreates the native engine and reloads settings, so synthesis starts from a fresh
        /// engine rather than the state left by a correction run. Each correction is rounded,
        /// merged into the original recipe, and synthesized as a complete formula, and its DE is
        /// stored on the correction itself.
        /// </summary>
        public void RecalculateDEsCorrectionFromFormula(RecipeOut[] recipes, double[,] target, Base903 baseSelection, IDelimiters delimiters, IList<IPigmentQuantity> originalRecipe, string ifsFilepath, IBaseSettings baseSettings, bool fullCombinatorial, OpacitySettings opacitySettings)
        {
            _wrapper.DestroyGMMathEngine();
            _wrapper.CreateGMMathEngine(_dllFilesPath);
            ApplyGMMathEngineSettings(ifsFilepath, baseSettings, fullCombinatorial, opacitySettings);
            for(int j=0;j<recipes.Length;j++)
            {
                ShotRoundOffCorrectionFromFormula(recipes[j],baseSelection, delimiters, originalRecipe);
                var finalRecipe = BuildFinalFormula(originalRecipe, recipes[j], ifsFilepath, baseSelection);
                _wrapper.Synthesize(ref finalRecipe);
                recipes[j].dDE = SetNewDE(target, finalRecipe);
            }

            Array.Sort(recipes);
        }

        /// <summary>
        /// Adds a correction to clones of the original recipe's entries. Each correction component
        /// after index 0 is turned from a percent of MaxFormulationVolumeOz into a volume and added
        /// to the pigment of the same name, or appended as a new pigment. The first zero ID ends
        /// the scan. Example: 2 percent of a 128 maximum adds 2.56.
        /// </summary>
        private static RecipeOut BuildFinalFormula(IList<IPigmentQuantity> originalRecipe, RecipeOut correction, string ifsFilepath, Base903 baseSelection)
        {
            IFSParser ifsParser = new IFSParser();
            var pigmentQuantities = originalRecipe.Select(pq => pq.Clone() as IPigmentQuantity).ToList();

            for (int i = 1; i < correction.nPigmentIDs.Length; i++)
            {
                if (correction.nPigmentIDs[i] == 0)
                    break;

                var pigmentVolume = (correction.dPigmentQty[i] / 100.0) * baseSelection.MaxFormulationVolumeOz;

                var pigName = ifsParser.GetNameForColorantId(ifsFilepath, correction.nPigmentIDs[i]);
                var pig = pigmentQuantities.FirstOrDefault(p => p.PigmentName == pigName);

                if (pig != null)
                {
                    pig.Amount += pigmentVolume;
                }
                else
                {
                    pigmentQuantities.Add(new PigmentQuantity {PigmentName = pigName, Amount = pigmentVolume});
                }
            }
            
            // The merged list is packed with a zero-filled 2 by 31 spectrum; the caller
            // synthesizes the spectrum afterwards.
            var newRecipe = BuildRecipeOut(new double[2,31],pigmentQuantities, ifsFilepath, baseSelection.PrefillOz);
            CompareNewOldRecipe(BuildRecipeOut(new double[2,31],originalRecipe,ifsFilepath,baseSelection.PrefillOz),newRecipe);
            // Keeps the engine's DE on the formula until the caller replaces it.
            newRecipe.dDE = correction.dDE;
            return newRecipe;
        }

        private static void CompareNewOldRecipe(RecipeOut oldRecipe, RecipeOut combinedRecipe)
        {
            for (int i = 0; i < 10; i++)
            {
                if (oldRecipe.nPigmentIDs[i] == 0)
                    break;
            }
            for (int i = 0; i < 10; i++)
            {
                if (combinedRecipe.nPigmentIDs[i] == 0)
                    break;
            }
        }

        /// <summary>
        /// Rounds correction components 1 to 9 to dispensable volumes measured against
        /// MaxFormulationVolumeOz. It then re-expresses them as percentages of the batch plus all
        /// unrounded additions. Example: with a maximum of 100 and quantities summing to 10,
        /// totalVolume is 110; a 5 percent component is 5 units, is rounded, and is divided by 110.
        /// </summary>
        public void ShotRoundOffCorrectionFromReflectance(IEnumerable<RecipeOut> recipes, Base903 baseSelection, IDelimiters delimiters)
        {
            foreach (var recipe in recipes)
            {
                var totalVolume = ((recipe.dPigmentQty.Sum() / 100.0) * baseSelection.MaxFormulationVolumeOz) + baseSelection.MaxFormulationVolumeOz;

                // start at 1 since 0 is the prefill
                for (int i = 1; i < 10; i++)
                {
                    var volume = (recipe.dPigmentQty[i] / 100.0) * baseSelection.MaxFormulationVolumeOz;
                    recipe.dPigmentQty[i] = (GetNewAmount(delimiters, volume) / totalVolume) * 100.0;
                }
                // Set PigmentID to Correction
                recipe.nPigmentIDs[0] = 1000;
            }
        }
        /// <summary>
        /// Derives the batch size from the prefill share at component 0: prefill 90 at 90 percent
        /// gives a total of 100, so a 4 percent pigment is 4 units before rounding. The loop ends
        /// at the first component at or below 1e-6.
        /// </summary>
        private static void ShotRoundOffFormulation(RecipeOut recipe, double prefill, IDelimiters delimiters)
        {
            for (int i = 1; recipe.dPigmentQty[i] > 1e-6 && i < 10; i++)
            {
                var totalVolume = prefill * 100.0 / recipe.dPigmentQty[0];
                var volume = (recipe.dPigmentQty[i] / 100.0) * totalVolume;
                
                recipe.dPigmentQty[i] = (GetNewAmount(delimiters, volume) / totalVolume) * 100.0;
            }
        }

        /// <summary>
        /// Sizes the correction against the original batch (prefill plus original pigments) and
        /// resets component 0 to the prefill share of it. Each addition is taken as a percent of
        /// MaxFormulationVolumeOz, rounded, and re-expressed as a percent of that original batch.
        /// </summary>
        private static void ShotRoundOffCorrectionFromFormula(RecipeOut recipe, Base903 baseSelection, IDelimiters delimiters, IEnumerable<IPigmentQuantity> originalRecipe)
        {
            var totalVolume = baseSelection.PrefillOz + originalRecipe.Sum(pig => pig.Amount);
            recipe.dPigmentQty[0] = (baseSelection.PrefillOz / totalVolume) * 100;

            for (int i = 1; i < 10; i++)
            {
                var volume = (recipe.dPigmentQty[i] / 100.0) * baseSelection.MaxFormulationVolumeOz;
                recipe.dPigmentQty[i] = (GetNewAmount(delimiters, volume) / totalVolume) * 100.0;
            }
        }

        /// <summary>
        /// Scales the first 31 values of target row 0 and of the synthesized spectrum by 100, then
        /// asks the color library for a DE under the first configured illuminant. The target
        /// therefore needs at least 31 columns.
        /// </summary>
        private double SetNewDE(double[,] target, RecipeOut recipe)
        {
            var standard = new double[31];
            var sample = new double[31];

            for (int i = 0; i < 31; i++)
            {
                standard[i] = target[0, i] * 100;
                sample[i] = recipe.dSynthesizedSpectralData[i] * 100;
            }

            return _colorLib.CalculateDE(standard, sample, ConvertToColorLibIllumObs(_settings.Illuminants[0]));
        }

        /// <summary>
        /// Rounds a volume by converting it to dispensing parts with the delimiters and back again;
        /// the resulting Amount is the rounded volume.
        /// </summary>
        private static double GetNewAmount(IDelimiters delimiters, double amount)
        {
            var pigQty = new PigmentQuantity {Amount = amount, Delimiters = delimiters};
            pigQty.GetPartsFromVolume(delimiters);
            pigQty.GetVolumeFromParts();
            return pigQty.Amount;
        }

        /// <summary>
        /// Only D65, CWF_2 and A map to a color library illuminant/observer pair; any other value
        /// throws ApplicationException.
        /// </summary>
        public static EIllumObs ConvertToColorLibIllumObs(EIlluminantID illum)
        {
            switch (illum)
            {
                case EIlluminantID.ILLUMINANT_ID_D65:
                    return EIllumObs.D65_10;
                case EIlluminantID.ILLUMINANT_ID_CWF_2:
                    return EIllumObs.F2_2;
                case EIlluminantID.ILLUMINANT_ID_A:
                    return EIllumObs.A2;
                default:
                    throw new ApplicationException("Invalid illuminant: " + illum);
            }
        }

        /// <summary>
        /// Releases the native engine held by the wrapper.
        /// </summary>
        public void Dispose()
        {
            _wrapper.DestroyGMMathEngine();
        }
    }
}
