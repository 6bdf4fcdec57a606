/*
 * Drives the native Form32 engine through a fixed sequence: the factory writes or copies every
 * input file into the formulation directory, the engine is run on that directory, its return code
 * is turned into an exception on failure, and results.ini is handed to the parser. Formulate,
 * Correct and CorrectFromFormula do all of this in one call, differing in which reflectance and
 * formula files they leave in the directory. BuildIniFiles and FormulateOnly split the same work
 * so the files can be prepared once and the engine run separately. Error messages are loaded from
 * localized strings when an instance is constructed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using log4net;

namespace Formulation.Formulation703
{
    public class Form32Engine : IForm32Engine
    {
        private readonly IForm32 _form32;
        private readonly IForm32Factory _form32Factory;
        private readonly IForm32ResultsParser _resultsParser;

        /// <summary>
        /// Static, yet assigned in every constructor; the static VerifyFormultionResult reads them,
        /// which works because it is only reached through instance methods, after a constructor has
        /// run.
        /// </summary>
        private static string _formulaCannotBeGeneratedCantFitInCanMsg;
        private static string _formulaCannotBeGeneratedMsg;
        private static string _formulaCannotBeGeneratedOutOfStockMsg;
        private static string _colorsTooCloseForCorrectionMsg;


        /// <summary>
        /// The engine's output file, looked up in the formulation directory after each run.
        /// </summary>
        private const string ResultsIni = "results.ini";

        /// <summary>
        /// Matches 'Base selection' 0 = AutoBase as written to Choices.ini by
        /// Form32Factory.BuildChoicesIni.
        /// </summary>
        public const int AutoBaseIndex = 0;

        // Light names - Order must match the combobox text and 703 engine for primary illuminant
        public const int DayLightIndex = 0;
        public const int IncandescentLightIndex = 1;
        public const int FluorescentLightIndex = 2;

        private static readonly ILog Log = LogManager.GetLogger(typeof(Form32Engine));

        public Form32Engine(IForm32 form32, IForm32Factory form32Factory, IForm32ResultsParser resultsParser)
        {
            _form32 = form32;
            _form32Factory = form32Factory;
            _resultsParser = resultsParser;

            _formulaCannotBeGeneratedCantFitInCanMsg = Properties.Strings.FormulaCannotBeGeneratedCantFitInCan;
            _formulaCannotBeGeneratedMsg = Properties.Strings.FormulaCannotBeGenerated;
            _formulaCannotBeGeneratedOutOfStockMsg = Properties.Strings.FormulaCannotBeGeneratedOutOfStock;
            _colorsTooCloseForCorrectionMsg = Properties.Strings.ColorsTooCloseForCorrection;
        }

        /// <summary>
        /// Produces a new formulation from target reflectances: refl.ini gets the 16 values, any
        /// formula.ini left in the directory is deleted, and null is passed so no extra bases are
        /// disabled.
        /// </summary>
        public IForm32Result Formulate(string databasePath, string formulationPath, string colorantFile, int canSelectionIndex, int baseSelectionIndex, int illuminantSelectionIndex, int effectiveShotSize, double[] reflectances)
        {
            // Build out the formulation directory for the Form32 engine
            _form32Factory.BuildCanSizeIniFile(databasePath, formulationPath);
            _form32Factory.BuildFormIniFile(databasePath, formulationPath);
            // BuildChoicesIni and BuildConfigIni open files in formulationPath without creating
            // it; the two copy steps above create the directory only when the database holds its
            // own CANSIZES.INI or Form.ini.
            _form32Factory.BuildChoicesIni(databasePath, formulationPath, colorantFile, canSelectionIndex, baseSelectionIndex, illuminantSelectionIndex, null);
            _form32Factory.BuildConfigIni(databasePath, formulationPath, effectiveShotSize);
            _form32Factory.CopyColorantFiles(databasePath, colorantFile, formulationPath);
            _form32Factory.CopyMaxMinFile(databasePath, formulationPath);
            _form32Factory.BuildTristIniFile(formulationPath);
            _form32Factory.BuildCGTristIniFile(formulationPath);
            _form32Factory.CopySortIniFile(databasePath, formulationPath);
            _form32Factory.BuildReflsIniFile(reflectances, formulationPath);
            _form32Factory.RemoveFormulaIniFile(formulationPath);
            var formulationCode = _form32.Formulate32(formulationPath);
            // Throws on any nonzero code, so results.ini is only parsed after the engine reported
            // success.
            VerifyFormultionResult(formulationCode);

            return BuildFormulationResults(formulationPath);
        }

        /// <summary>
        /// Writes the same files as Formulate, plus extraDisabledBases appended to the base table's
        /// disabled list, but does not run the engine; FormulateOnly is then called on the same
        /// formulationPath, possibly several times.
        /// </summary>
        public void BuildIniFiles(string databasePath, string formulationPath, string colorantFile, int canSelectionIndex, int baseSelectionIndex, int illuminantSelectionIndex, int effectiveShotSize, double[] reflectances, List<int> extraDisabledBases)
        {
            // Build out the formulation directory for the Form32 engine
            _form32Factory.BuildCanSizeIniFile(databasePath, formulationPath);
            _form32Factory.BuildFormIniFile(databasePath, formulationPath);
            _form32Factory.BuildChoicesIni(databasePath, formulationPath, colorantFile, canSelectionIndex, baseSelectionIndex, illuminantSelectionIndex, extraDisabledBases);
            _form32Factory.BuildConfigIni(databasePath, formulationPath, effectiveShotSize);
            _form32Factory.CopyColorantFiles(databasePath, colorantFile, formulationPath);
            _form32Factory.CopyMaxMinFile(databasePath, formulationPath);
            _form32Factory.BuildTristIniFile(formulationPath);
            _form32Factory.BuildCGTristIniFile(formulationPath);
            _form32Factory.CopySortIniFile(databasePath, formulationPath);
            _form32Factory.BuildReflsIniFile(reflectances, formulationPath);
            _form32Factory.RemoveFormulaIniFile(formulationPath);
        }

        /// <summary>
        ///  returns results but doesn't create formulation Ini files as those are created in BuildIniFiles
        /// This is used to add support for size unite cans where multiple calls to the 703 engine are required. 
        /// </summary>
        /// <param name="formulationPath"></param>
        /// <returns></returns>
        public IForm32Result FormulateOnly(string formulationPath)
        {
            // Uses whatever files the directory holds now, so BuildIniFiles must have prepared
            // this formulationPath first.
            var formulationCode = _form32.Formulate32(formulationPath);
            VerifyFormultionResult(formulationCode);
            return BuildFormulationResults(formulationPath);
        }

        /// <summary>
        /// Maps the engine's return code to an exception: 0 returns normally, 2000 and 2003 share
        /// the generic cannot-be-generated message, 2001 and 2002 have their own, and 47 means
        /// colors too close. Any other nonzero code, say 5, throws a plain Exception instead of
        /// FormulationException, so a handler catching only FormulationException lets it through.
        /// </summary>
        private static void VerifyFormultionResult(int formulationReturnCode)
        {
            switch (formulationReturnCode)
            {
                case 2000:
                    throw new FormulationException(_formulaCannotBeGeneratedMsg, formulationReturnCode);
                case 2001:
                    throw new FormulationException(_formulaCannotBeGeneratedCantFitInCanMsg, formulationReturnCode);
                case 2002:
                    throw new FormulationException(_formulaCannotBeGeneratedOutOfStockMsg, formulationReturnCode);
                case 2003:
                    throw new FormulationException(_formulaCannotBeGeneratedMsg, formulationReturnCode);
                case 47:
                    // "Colors are too close for a correction" 
                    throw new FormulationException(_colorsTooCloseForCorrectionMsg, formulationReturnCode);
                default:
                    if (formulationReturnCode != 0)
                    {
                        throw new Exception(string.Format(Properties.Strings.GenericFormulationFailed, formulationReturnCode));
                    }
                    break;
            }
        }

        /// <summary>
        /// Computes a correction from a mistint and a target: mistint.ini and target.ini are
        /// written, while refl.ini and formula.ini are deleted so neither a previous formulation's
        /// target nor a previous formula stays in the directory.
        /// </summary>
        public IForm32Result Correct(string databasePath, string formulationPath, string colorantFile, int canSelectionIndex, int baseSelectionIndex, int illuminantSelectionIndex, int effectiveShotSize, double[] mistintReflectances, double[] targetReflectances)
        {
            // Build out the formulation directory for the Form32 engine
            _form32Factory.BuildCanSizeIniFile(databasePath, formulationPath);
            _form32Factory.BuildFormIniFile(databasePath, formulationPath);
            _form32Factory.BuildChoicesIni(databasePath, formulationPath, colorantFile, canSelectionIndex, baseSelectionIndex, illuminantSelectionIndex, null);
            _form32Factory.BuildConfigIni(databasePath, formulationPath, effectiveShotSize);
            _form32Factory.CopyColorantFiles(databasePath, colorantFile, formulationPath);
            _form32Factory.CopyMaxMinFile(databasePath, formulationPath);
            _form32Factory.BuildTristIniFile(formulationPath);
            _form32Factory.BuildCGTristIniFile(formulationPath);
            _form32Factory.CopySortIniFile(databasePath, formulationPath);
            _form32Factory.BuildMistintIniFile(mistintReflectances, formulationPath);
            _form32Factory.BuildTargetIniFile(targetReflectances, formulationPath);
            _form32Factory.RemoveReflIniFile(formulationPath);
            _form32Factory.RemoveFormulaIniFile(formulationPath);
            var formulationCode = _form32.Formulate32(formulationPath);
            VerifyFormultionResult(formulationCode);

            return BuildFormulationResults(formulationPath);
        }

        /// <summary>
        /// Like Correct, but also writes formula.ini from pigmentNames and pigmentAmounts, which
        /// must pair by index; refl.ini is still removed and formula.ini is kept for the run.
        /// </summary>
        public IForm32Result CorrectFromFormula(string databasePath, string formulationPath, string colorantFile,
            int canSelectionIndex, int baseSelectionIndex, int illuminantSelectionIndex, int effectiveShotSize,
            double[] mistintReflectances, double[] targetReflectances, string[] pigmentNames, double[] pigmentAmounts)
        {
            // Build out the formulation directory for the Form32 engine
            _form32Factory.BuildCanSizeIniFile(databasePath, formulationPath);
            _form32Factory.BuildFormIniFile(databasePath, formulationPath);
            _form32Factory.BuildChoicesIni(databasePath, formulationPath, colorantFile, canSelectionIndex, baseSelectionIndex, illuminantSelectionIndex, null);
            _form32Factory.BuildConfigIni(databasePath, formulationPath, effectiveShotSize);
            _form32Factory.CopyColorantFiles(databasePath, colorantFile, formulationPath);
            _form32Factory.CopyMaxMinFile(databasePath, formulationPath);
            _form32Factory.BuildTristIniFile(formulationPath);
            _form32Factory.BuildCGTristIniFile(formulationPath);
            _form32Factory.CopySortIniFile(databasePath, formulationPath);
            _form32Factory.BuildMistintIniFile(mistintReflectances, formulationPath);
            _form32Factory.BuildTargetIniFile(targetReflectances, formulationPath);
            _form32Factory.BuildFormulaIniFile(pigmentNames, pigmentAmounts, formulationPath);
            _form32Factory.RemoveReflIniFile(formulationPath);

            // The path and the raw return code are logged before VerifyFormultionResult can throw,
            // so a failing code still reaches the log.
            Log.Info($"CorrectFromFormula: Formulation Path = {formulationPath}");

            var formulationCode = _form32.Formulate32(formulationPath);

            Log.Info($"CorrectFromFormula: Formulate32 Return Code = {formulationCode}");

            VerifyFormultionResult(formulationCode);

            return BuildFormulationResults(formulationPath);
        }

        /// <summary>
        /// Throws if the engine left no results.ini; only its existence is checked, not when it was
        /// written, before the parser reads the directory.
        /// </summary>
        private IForm32Result BuildFormulationResults(string formulationPath)
        {
            if (!File.Exists(Path.Combine(formulationPath, ResultsIni)))
            {
                throw new Exception($"Formulation did not generate a 'results.ini' file in the Directory[{formulationPath}]");
            }


            // try to parse the results
            return _resultsParser.ParseResults(formulationPath);


        }
    }
}
