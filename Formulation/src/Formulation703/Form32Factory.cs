/*
 * Prepares the formulation directory the native Form32 engine reads: configuration files are
 * copied from the database directory when present, some fall back to resources embedded in this
 * assembly, colorant files are decompressed through IForm32, and reflectance, formula, config and
 * choices files are generated from the caller's values. Each writer deletes and rewrites its file,
 * and the Remove methods delete files that would otherwise be left from an earlier run in the same
 * directory. Form32Engine calls these in a set order, since some writers assume the directory
 * already exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using log4net;
using SoldaTix;
using SoldaTix.Utility;
using EvreRo.Dao;

namespace Formulation.Formulation703
{
    public class Form32Factory : IForm32Factory
    {
        /// <summary>
        /// Used only for decompressing colorant files.
        /// </summary>
        private readonly IForm32 _form32;

        /// <summary>
        /// Fixed file names the engine expects inside the formulation directory; some are also
        /// looked up in the database directory under the same name.
        /// </summary>
        private const string FormIni = "Form.ini";
        private const string TristIni = "Trist.ini";
        private const string CgtristIni = "Cgtrist.ini";
        private const string CanSizesIni = "CANSIZES.INI";
        private const string MaxMinIni = "Max_Min.ini";
        private const string SortIni = "sort.ini";
        private const string ReflIni = "refl.ini";
        private const string MisTintIni = "mistint.ini";
        private const string FormulaIni = "formula.ini";
        private const string TargetIni = "target.ini";

        private static readonly ILog Log = LogManager.GetLogger(typeof(Form32Factory));

        public Form32Factory(IForm32 form32)
        {
            _form32 = form32;
        }

        /// <summary>
        /// Prefers the database's CANSIZES.INI, overwriting any existing copy; without one, the
        /// embedded default is written instead, and only the database branch creates the directory.
        /// </summary>
        public void BuildCanSizeIniFile(string databasePath, string formulationPath)
        {
            var engineCanSizesIniFile = Path.Combine(databasePath, CanSizesIni);
            var formulatoinCanSizesIniFile = Path.Combine(formulationPath, CanSizesIni);

            if (File.Exists(engineCanSizesIniFile))
            {
                CreateDirectoryIfDoesNotExist(formulationPath);
                File.Copy(engineCanSizesIniFile, formulatoinCanSizesIniFile, true);
            }
            else
            {   // Copy the embedded CANSIZES.INI file
                FileUtils.CopyEmbeddedResourceToLocation(Assembly.GetExecutingAssembly(), "Formulation.Resources.Form32.Cansizes.ini", formulatoinCanSizesIniFile);
            }
        }

        /// <summary>
        /// Same database-first, embedded-fallback rule as BuildCanSizeIniFile, applied to Form.ini.
        /// </summary>
        public void BuildFormIniFile(string databasePath, string formulationPath)
        {
            var engineFormIniFile = Path.Combine(databasePath, FormIni);
            var formulationFormIniFile = Path.Combine(formulationPath, FormIni);

            if (File.Exists(engineFormIniFile))
            {
                CreateDirectoryIfDoesNotExist(formulationPath);
                File.Copy(engineFormIniFile, formulationFormIniFile, true);
            }
            else
            {   // Copy the embedded Form.ini file
                FileUtils.CopyEmbeddedResourceToLocation(Assembly.GetExecutingAssembly(), "Formulation.Resources.Form32.Form.ini", formulationFormIniFile);
            }
        }

        /// <summary>
        /// Has no fallback: when the database lacks Max_Min.ini nothing is copied, and a
        /// Max_Min.ini already in the formulation directory is left as it is.
        /// </summary>
        public void CopyMaxMinFile(string databasePath, string formulationPath)
        {
            var engineMaxMinIniFile = Path.Combine(databasePath, MaxMinIni);
            var formulationMaxMinIniFile = Path.Combine(formulationPath, MaxMinIni);

            if (File.Exists(engineMaxMinIniFile))
            {
                CreateDirectoryIfDoesNotExist(formulationPath);
                File.Copy(engineMaxMinIniFile, formulationMaxMinIniFile, true);
            }
        }

        /// <summary>
        /// Trist.ini and, below, Cgtrist.ini always come from the embedded resources, never from
        /// the database directory.
        /// </summary>
        public void BuildTristIniFile(string formulationPath)
        {
            FileUtils.CopyEmbeddedResourceToLocation(Assembly.GetExecutingAssembly(), "Formulation.Resources.Form32.Trist.ini", Path.Combine(formulationPath, TristIni));
        }

        public void BuildCGTristIniFile(string formulationPath)
        {
            FileUtils.CopyEmbeddedResourceToLocation(Assembly.GetExecutingAssembly(), "Formulation.Resources.Form32.Cgtrist.ini", Path.Combine(formulationPath, CgtristIni));
        }

        /// <summary>
        /// Same rule as CopyMaxMinFile for sort.ini: copied only if present, never generated.
        /// </summary>
        public void CopySortIniFile(string databasePath, string formulationPath)
        {
            var engineSortIniFile = Path.Combine(databasePath, SortIni);
            var formulationSortIniFile = Path.Combine(formulationPath, SortIni);

            if (File.Exists(engineSortIniFile))
            {
                CreateDirectoryIfDoesNotExist(formulationPath);
                File.Copy(engineSortIniFile, formulationSortIniFile, true);
            }
        }

        /// <summary>
        /// An empty colorant name is rejected before any file is touched. The compressed source is
        /// the name with a C appended, so a colorant file BASE.XC is read from BASE.XCC in the
        /// database and decompressed to BASE.XC in the formulation directory.
        /// </summary>
        public void CopyColorantFiles(string databasePath, string colorantFile, string formulationPath)
        {

            if (StringUtils.IsEmpty(colorantFile))
            {
                var message =
                    $"Cannot perform Formulation/Correction because the Colorant File [{colorantFile}] is unknown";
                Log.Error(message);
                throw new Exception(message);
            }

            var sourceFileName = Path.Combine(databasePath, string.Format("{0}C", colorantFile));
            var destinationFileName = Path.Combine(formulationPath, colorantFile);

            CreateDirectoryIfDoesNotExist(formulationPath);
            var success = _form32.DecompressColorantXCCFile(sourceFileName, destinationFileName);
            // Any return value other than 1 from the decompressor counts as failure and stops
            // preparation with an exception.
            if (success != 1)
            {
                var message =
                    $"There was an error decompressing Colorant File [{sourceFileName}] to Directory [{formulationPath}]";
                Log.Error(message);
                throw new Exception(message);
            }

            // now decompress white top off file if it exists
            var whitetopoffFileName = Path.Combine(databasePath, "WHITETOP.XCC");
            if (File.Exists(whitetopoffFileName))
            {
                var whitetopoffDestFileName = Path.Combine(formulationPath, "WHITETOP.XC");
                var retVal = _form32.DecompressColorantXCCFile(whitetopoffFileName, whitetopoffDestFileName);
                if (retVal != 1)
                {

                    var message = $"There was an error decompressing White Top off File [{whitetopoffFileName}] to Directory [{formulationPath}]";
                    Log.Error(message);
                    throw new Exception(message);

                }

            }

        }

        /// <summary>
        /// refl.ini holds the target reflectances for a plain formulation; Correct and
        /// CorrectFromFormula delete it through RemoveReflIniFile.
        /// </summary>
        public void BuildReflsIniFile(double[] targetReflectances, string formulationPath)
        {
            CreateDirectoryIfDoesNotExist(formulationPath);

            var reflIni = Path.Combine(formulationPath, ReflIni);
            BuildReflectancesFile(targetReflectances, reflIni);
        }

        /// <summary>
        /// mistint.ini holds mistintReflectances for a correction run, with the same 16-value rule
        /// as refl.ini.
        /// </summary>
        public void BuildMistintIniFile(double[] mistintReflectances, string formulationPath)
        {
            CreateDirectoryIfDoesNotExist(formulationPath);

            var misTintIni = Path.Combine(formulationPath, MisTintIni);
            BuildReflectancesFile(mistintReflectances, misTintIni);
        }

        /// <summary>
        /// Writes one numbered section per pigment, starting at [Pigment 1]; the count comes from
        /// pigmentNames, so pigmentAmounts needs at least as many entries or an
        /// IndexOutOfRangeException is thrown, and extra amounts are ignored. Amounts are formatted
        /// with the current culture.
        /// </summary>
        public void BuildFormulaIniFile(string[] pigmentNames, double[] pigmentAmounts, string formulationPath)
        {
            CreateDirectoryIfDoesNotExist(formulationPath);

            var formulaIni = Path.Combine(formulationPath, FormulaIni);

            if (File.Exists(formulaIni))
            {
                File.Delete(formulaIni);
            }

            using (var writer = new StreamWriter(formulaIni, false))
            {
                writer.WriteLine("[Info]");
                writer.WriteLine($"Number of pigments={pigmentNames.Length}");
                for (var i = 0; i < pigmentNames.Length; i++)
                {
                    writer.WriteLine($"[Pigment {i + 1}]");
                    writer.WriteLine($"Name={pigmentNames[i]}");
                    writer.WriteLine($"Amount={pigmentAmounts[i]}");
                }
            }
        }

        /// <summary>
        /// Deleting a missing file is skipped, so this can run before every plain formulation.
        /// </summary>
        public void RemoveFormulaIniFile(string formulationPath)
        {
            var formulaIni = Path.Combine(formulationPath, FormulaIni);
            if (File.Exists(formulaIni))
            {
                File.Delete(formulaIni);
            }
        }

        public void BuildTargetIniFile(double[] targetReflectances, string formulationPath)
        {
            CreateDirectoryIfDoesNotExist(formulationPath);

            var targetIni = Path.Combine(formulationPath, TargetIni);
            BuildReflectancesFile(targetReflectances, targetIni);
        }

        private static void CreateDirectoryIfDoesNotExist(string formulationPath)
        {
            if (!Directory.Exists(formulationPath))
            {
                Directory.CreateDirectory(formulationPath);
            }
        }

        /// <summary>
        /// Shared by refl.ini, mistint.ini and target.ini. Exactly 16 values are required; value i
        /// is written under key 400 + 20·i, so index 0 gives 400=... and index 15 gives 700=....
        /// Doubles are formatted with the current culture.
        /// </summary>
        private static void BuildReflectancesFile(IList<double> targetReflectances, string filePath)
        {
            if (targetReflectances.Count != 16)
            {
                // taking a param instead of the color.Reflectances because we need to accept computed reflectances
                throw new ArgumentException("The Form32 engine requires exactly 16 reflectances values (400nm-700nm every 20nm)");
            }

            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }

            using (var writer = new StreamWriter(filePath, false))
            {
                writer.WriteLine("[Reflectance]");

                double wl = 400;
                for (var i = 0; i < 16; i++)
                {
                    writer.WriteLine($"{wl}={targetReflectances[i]}");
                    wl += 20;
                }
            }
        }

        /// <summary>
        /// Max formulas is 99 when combinations.xml exists in the database directory and 8
        /// otherwise; shotSize is written as given. The directory is not created here.
        /// </summary>
        public void BuildConfigIni(string databasePath, string formulationDirectory, int shotSize)
        {
            int formulaNum;


            if (File.Exists(Path.Combine(databasePath, "combinations.xml")))
            {
                //this is the reliable way to identify a combo formulation. 
                formulaNum = 99;
            }
            else
            {
                formulaNum = 8;
            }

            
            var initPath = Path.Combine(formulationDirectory, "Config.ini");
            if (File.Exists(initPath))
            {
                File.Delete(initPath);
            }
        
            using (var writer = new StreamWriter(initPath, false))
            {
                writer.WriteLine("[CONFIGURATION]");
                writer.WriteLine($"Shot size={shotSize}");
                writer.WriteLine("[FORMULATION]");
                writer.WriteLine($"Max formulas={formulaNum}");
            }
        }

        /// <summary>
        /// Removed before correction runs so that a refl.ini from an earlier formulation in the
        /// same directory is absent.
        /// </summary>
        public void RemoveReflIniFile(string formulationPath)
        {
            var reflIni = Path.Combine(formulationPath, ReflIni);
            if (File.Exists(reflIni))
            {
                File.Delete(reflIni);
            }


        }

        /// <summary>
        /// Disabled bases are the base table's list for this colorant file and can, plus
        /// extraDisabledBases, joined by commas without removing duplicates: [2, 5] plus [5] gives
        /// 'Disabled bases=2,5,5', and no bases give an empty value. The selection and illuminant
        /// indices are written unchanged; their meanings are listed in the comment lines written to
        /// the file.
        /// </summary>
        public void BuildChoicesIni(string databasePath, string formulationDirectory, string colorantFile, int canSelectionIndex, int baseSelectionIndex, int illuminantSelectionIndex, List<int> extraDisabledBases)
        {
            var disabledBases = BaseTblParser.LoadNABaseNumbers(databasePath, colorantFile, canSelectionIndex);
            if (extraDisabledBases != null)
            {
                disabledBases.AddRange(extraDisabledBases);
            }

            var initPath = Path.Combine(formulationDirectory, "Choices.ini");
            if (File.Exists(initPath))
            {
                File.Delete(initPath);
            }

            using (var writer = new StreamWriter(initPath, false))
            {
                // Out-of-stock pigments are written as Pigment #1, #2 and so on, after a count
                // line; with none, only 'Number of pigments=0' follows the section header.
                var outOfStockPigments = FormulaDisplayParser.GetOutOfStockColorants(databasePath).ToList();

                // General secion of the Choice.ini controls
                writer.WriteLine("[General]");
                writer.WriteLine($"File name={colorantFile}");
                writer.WriteLine(";Base Selection  0=AutoBase, 1,2,3.. Manual Select");
                writer.WriteLine($"Base selection={baseSelectionIndex}");
                writer.WriteLine(";Disabled Bases");
                writer.WriteLine($"Disabled bases={string.Join(",", disabledBases)}");
                writer.WriteLine(";Primary illuminant  0=Daylight, 1=Incandescent, 2=Fluorescent");
                writer.WriteLine($"Primary illuminant={illuminantSelectionIndex}");
                writer.WriteLine($"Can name code={canSelectionIndex}");

                writer.WriteLine("[Out of stock]");
                writer.WriteLine($"Number of pigments={outOfStockPigments.Count}");
                for (var i = 0; i < outOfStockPigments.Count; i++)
                {
                    writer.WriteLine($"Pigment #{i + 1}={outOfStockPigments[i]}");
                }
            }
        }
    }
}
