/*
 * Declares the steps that build or copy individual ini and colorant files into a formulation path
 * from a database path, reflectance arrays, a pigment formula or selection indexes. It also
 * declares removal of the reflectance and formula files. The parameters mirror those of
 * IForm32Engine, but BuildChoicesIni and BuildConfigIni take a formulationDirectory instead of a
 * formulationPath.
 */
using System.Collections.Generic;

namespace Formulation.Formulation703
{
    public interface IForm32Factory
    {
        void BuildCanSizeIniFile(string databasePath, string formulationPath);
        void BuildFormIniFile(string databasePath, string formulationPath);
        void CopyColorantFiles(string databasePath, string colorantFile, string formulationPath);
        void CopyMaxMinFile(string databasePath, string formulationPath);
        void BuildTristIniFile(string formulationPath);
        void BuildCGTristIniFile(string formulationPath);
        void CopySortIniFile(string databasePath, string formulationPath);
        /// <summary>
        /// Reflectance arrays are passed whole, and the interface sets no required length.
        /// </summary>
        void BuildReflsIniFile(double[] targetReflectances, string formulationPath);
        void BuildMistintIniFile(double[] mistintReflectances, string formulationPath);
        void BuildFormulaIniFile(string[] pigmentNames, double[] pigmentAmounts, string formulationPath);
        void BuildTargetIniFile(double[] targetReflectances, string formulationPath);

        void BuildChoicesIni(
            string databasePath, 
            string formulationDirectory, 
            string colorantFile, 
            int canSelectionIndex, 
            int baseSelectionIndex, 
            int illuminantSelectionIndex, 
            List<int> extraDisabledBases);
        void BuildConfigIni(
            string databasePath, 
            string formulationDirectory,
            int shotSize);

        // Cleanup
        void RemoveReflIniFile(string formulationPath);
        void RemoveFormulaIniFile(string formulationPath);
    }
}
