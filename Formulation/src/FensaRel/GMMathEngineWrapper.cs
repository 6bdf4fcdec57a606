/*
 * Exposes the native GMMathEngine library to managed code through P/Invoke entry points and thin
 * instance methods that convert arguments, such as bool to short flags and illuminant enums to
 * ints. The native side keeps state between calls. An engine is created, then an IFS assortment,
 * illuminants, base and colorant limits and a standard spectrum are loaded, a formulation or
 * correction runs, and the recipe list is read back. A flag stops this wrapper from creating the
 * engine twice without destroying it first.
 */
namespace Formulation.FensaRel
{
    using System;
    using System.Runtime.InteropServices;

    public class GMMathEngineWrapper
    {
        /// <summary>
        /// A relative path; the library is loaded when the first extern below is called.
        /// </summary>
        private const string DllName = @"GMMathEngine\GMMathEngine.dll";

        /// <summary>
        /// Tracks only what this wrapper has done; it does not query the native side.
        /// </summary>
        private bool _isLoaded = false;

        #region extern
        [DllImport(DllName, EntryPoint = "GMMathEngineCreate")]
        private static extern short GMMathEngineCreate(string path);

        [DllImport(DllName, EntryPoint = "GMMathEngineDestroy")]
        private static extern short GMMathEngineDestroy();

        [DllImport(DllName, EntryPoint = "GMMathEngineLoadAssortment")]
        private static extern short GMMathEngineLoadAssortment(string filePath);

        [DllImport(DllName, EntryPoint = "GMMathEngineSetOpacitySetting")]
        private static extern void GMMathEngineSetOpacitySetting(EOpacityControl opacityControl, double contrastRatio);
    
        [DllImport(DllName, EntryPoint = "GMMathEngineSetCalculationOptions")]
        private static extern void GMMathEngineSetCalculationOptions(EInputMode inputMode, double[] thickness, short fullCombinatorial, int maxNumberOfComponents);

        [DllImport(DllName, EntryPoint = "GMMathEngineSetColorSystemSettings")]
        private static extern void GMMathEngineSetColorSystemSettings(double[] lchWeight, EColorEquation colorEquation);

        [DllImport(DllName, EntryPoint = "GMMathEngineSetIlluminant")]
        private static extern void GMMathEngineSetIlluminant(int[] illuminants, EObserver observer);

        [DllImport(DllName, EntryPoint = "GMMathEngineSetStandard")]
        private static extern void GMMathEngineSetStandard(SpectralDataStruct standardSpectrum);

        [DllImport(DllName, EntryPoint = "GMMathEngineSetResin")]
        private static extern void GMMathEngineSetResin(int resinID, double minQuantity, double maxQuantity);

        [DllImport(DllName, EntryPoint = "GMMathEnginecalForm")]
        private static extern void GMMathEnginecalForm();

        [DllImport(DllName, EntryPoint = "GMMathEnginecalCorr")]
        private static extern void GMMathEnginecalCorr();

        [DllImport(DllName, EntryPoint = "GMMathEngineSetAdditionModeOptions")]
        private static extern void GMMathEngineSetAdditionModeOptions(double dMaxAdd, double dMinAdd, short bAddResin);

        [DllImport(DllName, EntryPoint = "GMMathEngineSetGeneralCorrectionOptions")]
        private static extern void GMMathEngineSetGeneralCorrectionOptions(int eAddMode, int allowNewPigment, bool bColorOnly);

        [DllImport(DllName, EntryPoint = "GMMathEngineBatchAsWaste")]
        private static extern void GMMathEngineBatchAsWaste(double[,] mistintSpectrum, double density);

        /// <summary>
        /// The recipe goes by ref, so the native side receives the address of the caller's struct.
        /// </summary>
        [DllImport(DllName, EntryPoint = "GMMathEngineSetBatchRecipe")]
        private static extern void GMMathEngineSetBatchRecipe(bool bBatchIsValid, ref RecipeOut mistintRecipe, bool bMeasuredOnBlack);

        [DllImport(DllName, EntryPoint = "GMMathEngineRecipeListSeekHead")]
        private static extern short GMMathEngineRecipeListSeekHead();

        [DllImport(DllName, EntryPoint = "GMMathEngineNumberOfRecipes")]
        private static extern int GMMathEngineNumberOfRecipes();

        /// <summary>
        /// Fills the caller's struct with the list entry at the current position.
        /// </summary>
        [DllImport(DllName, EntryPoint = "GMMathEngineRecipeListGetNext")]
        private static extern void GMMathEngineRecipeListGetNext(ref RecipeOut recipe);

        [DllImport(DllName, EntryPoint = "GMMathEngineGetSubstrate")]
        public static extern void GMMathEngineGetSubstrate(double[,] stSubstrateSpectrum, ref double roughness);

        [DllImport(DllName, EntryPoint = "GMMathEngineGetColorant")]
        public static extern void GMMathEngineGetColorant(int nId, ref short bIsInSelection, ref double dMinQuantity, ref double dMaxQuantity, ref short bUseInEveryMatch);

        [DllImport(DllName, EntryPoint = "GMMathEngineSetColorant")]
        public static extern void GMMathEngineSetColorant(int nId, short bIsInSelection, double dMinQuantity, double dMaxQuantity, short bUseInEveryMatch);

        [DllImport(DllName, EntryPoint = "GMMathEngineSynthesize")]
        public static extern void GMMathEngineSynthesize([In, Out] ref RecipeOut recipe);

        [DllImport(DllName, EntryPoint = "GMMathEngineSetCustomIlluminant")]
        public static extern void GMMathEngineSetCustomIlluminant(double[,] illuminantSpec, string pIlluminant, string pObserver);
        #endregion extern

        /// <summary>
        /// Maps the native create code. A code of 0 marks the wrapper loaded and returns true; -1
        /// and -2 report a bad directory or a missing remtab folder; any other code is a generic
        /// load failure. Every failure throws ApplicationException, so false is never returned.
        /// </summary>
        public bool CreateGMMathEngine(string dllFilesPath)
        {
            if (_isLoaded)
                throw new ApplicationException("Only call CreateGMMathEngine Once per Instance");
            switch(GMMathEngineCreate(dllFilesPath))
            {
                case 0:
                    _isLoaded = true;
                    return true;
                case -1:
                    throw new ApplicationException("dllFilesPath does not point to a valid directory");
                case -2:
                    throw new ApplicationException("dllFilesPath does not contain remtab folder");
                default:
                    throw new ApplicationException("unknown error loading GMMathEngine.dll");
            }
        }

        /// <summary>
        /// The flag is cleared before the native call, so create may follow. The native return code
        /// is ignored.
        /// </summary>
        public void DestroyGMMathEngine()
        {
            _isLoaded = false;
            GMMathEngineDestroy();
        }

        /// <summary>
        /// True only when the native loader reports 0.
        /// </summary>
        public bool LoadIFSFile(string ifsFilePath)
        {
            return GMMathEngineLoadAssortment(ifsFilePath) == 0;
        }

        /// <summary>
        /// By default opacity control is off and the contrast ratio is zero.
        /// </summary>
        public void SetOpacitySetting(EOpacityControl opacityControl = EOpacityControl.OpacityControlNone, double contrastRatio = 0)
        {
            GMMathEngineSetOpacitySetting(opacityControl, contrastRatio);
        }

        public void SetCalculationOptions(
            EInputMode inputMode, 
            double[] thickness, 
            bool fullCombinatorial, 
            int maxNumberOfComponents)
        {
            // The native side takes a short flag: true becomes 1, false 0.
            GMMathEngineSetCalculationOptions(inputMode, thickness, fullCombinatorial ? (short)1 : (short)0, maxNumberOfComponents);
        }

        public void SetColorSystemSettings(double[] lchWeight, EColorEquation colorEquation)
        {
            GMMathEngineSetColorSystemSettings(lchWeight, colorEquation);
        }

        public void SetIlluminant(EIlluminantID[] illuminants, EObserver observer)
        {
            GMMathEngineSetIlluminant(ConvertToInts(illuminants), observer);
        }

        /// <summary>
        /// Casts each illuminant to its underlying int, keeping the order.
        /// </summary>
        private static int[] ConvertToInts(EIlluminantID[] illuminants)
        {
            var intIlluminats = new int[illuminants.Length];
            for (int i = 0; i < illuminants.Length; i++)
            {
                intIlluminats[i] = (int)illuminants[i];
            }
            return intIlluminats;
        }

        /// <summary>
        /// Wraps the spectrum in SpectralDataStruct and sets it as the standard the engine matches.
        /// </summary>
        public void SetReflectances(double[,] standardSpectrum)
        {
            GMMathEngineSetStandard(new SpectralDataStruct(standardSpectrum));
        }

        /// <summary>
        /// Reflectance-only correction. It writes -1 into row 1, column 0 of the caller's array, so
        /// the caller sees that change. It then allows additions up to maxAdditionPercent with a
        /// zero minimum and the resin flag off, and hands the batch over as waste at the given
        /// density.
        /// </summary>
        public void Correct(double[,] mistintSpectrum, double density, double maxAdditionPercent)
        {
            mistintSpectrum[1, 0] = -1;
            GMMathEngineSetAdditionModeOptions(maxAdditionPercent, 0, 0);
            // Addition mode 0, allowNewPigment set to 1, and bColorOnly false.
            GMMathEngineSetGeneralCorrectionOptions(0, 1, false);
            GMMathEngineBatchAsWaste(mistintSpectrum, density);
        }

        /// <summary>
        /// Correction for a batch already given through SetMistintRecipe: it uses the same addition
        /// and correction options, then runs the native correction.
        /// </summary>
        public void Correct(double maxAdditionPercent)
        {
            GMMathEngineSetAdditionModeOptions(maxAdditionPercent, 0, 0);
            GMMathEngineSetGeneralCorrectionOptions(0, 1, false);
            GMMathEnginecalCorr();
        }

        public void SetMistintRecipe(RecipeOut recipeOut)
        {
            // Passed as a valid batch that was not measured on black.
            GMMathEngineSetBatchRecipe(true, ref recipeOut, false);
        }

        public void Synthesize(ref RecipeOut recipeOut)
        {
            // By ref so the native side can write the synthesized result back into the caller's
            // recipe.
            GMMathEngineSynthesize(ref recipeOut);
        }

        public void SetBase(int resinID, double minQuantity, double maxQuantity)
        {
            GMMathEngineSetResin(resinID, minQuantity, maxQuantity);
        }

        public void Formulate()
        {
            GMMathEnginecalForm();
        }

        /// <summary>
        /// Reads the count first, moves the native list to its head, then fills one default
        /// RecipeOut per entry in order. A count of zero yields an empty array.
        /// </summary>
        public RecipeOut[] GetResults()
        {

            var count = GMMathEngineNumberOfRecipes();
            GMMathEngineRecipeListSeekHead();
            var recipes = new RecipeOut[count];
            for (int i = 0; i < count; i++)
            {
                GMMathEngineRecipeListGetNext(ref recipes[i]);
            }
            return recipes;
        }

        public void GetSubstrate(double[,] stSubstrateSpectrum, ref double roughness)
        {
            GMMathEngineGetSubstrate(stSubstrateSpectrum, ref roughness);
        }

        /// <summary>
        /// Reads a colorant's current selection flag, limits and every-match flag into the caller's
        /// variables.
        /// </summary>
        public void GetColorant(int nId, ref short bIsInSelection, ref double dMinQuantity, ref double dMaxQuantity, ref short bUseInEveryMatch)
        {
            GMMathEngineGetColorant(nId, ref bIsInSelection, ref dMinQuantity, ref dMaxQuantity, ref bUseInEveryMatch);
        }

        public void SetColorant(int nId, short bIsInSelection, double dMinQuantity, double dMaxQuantity, short bUseInEveryMatch)
        {
            GMMathEngineSetColorant(nId, bIsInSelection, dMinQuantity, dMaxQuantity, bUseInEveryMatch);
        }

        /// <summary>
        /// Passes the table with empty illuminant and observer names.
        /// </summary>
        public void SetCustomIlluminant(double[,] illData)
        {
            GMMathEngineSetCustomIlluminant(illData, "", "");
        }
    }
}
