/*
 * Declares the formulation engine contract: formulate a match from target reflectances, correct a
 * mistint toward a target, optionally starting from a known pigment formula, or only prepare the
 * ini files. Each full call takes the same database path, formulation path, colorant file,
 * selection indexes and shot size. FormulateOnly takes just the formulation path and returns an
 * IForm32Result like the other calls.
 */
using System.Collections.Generic;
using SoldaTix.Formulation;

namespace Formulation.Formulation703
{
    public interface IForm32Engine
    {
        IForm32Result Formulate(string databasePath,
            string formulationPath,
            string colorantFile,
            int canSelectionIndex,
            int baseSelectionIndex, 
            int illuminantSelectionIndex,
            int effectiveShotSize,
            double[] reflectances);

        IForm32Result Correct(string databasePath, 
            string formulationPath,
            string colorantFile,
            int canSelectionIndex,
            int baseSelectionIndex, 
            int illuminantSelectionIndex,
            int effectiveShotSize,
            double[] mistintReflectances,
            double[] targetReflectances);

        IForm32Result CorrectFromFormula(string databasePath,
            string formulationPath,
            string colorantFile,
            int canSelectionIndex,
            int baseSelectionIndex, 
            int illuminantSelectionIndex,
            int effectiveShotSize,
            double[] mistintReflectances,
            double[] targetReflectances,
            string[] pigmentNames,
            double[] pigmentAmounts);

        /// <summary>
        /// Unlike the other calls it returns no result, and it is the only one that takes
        /// extraDisabledBases, a list of ints.
        /// </summary>
        void BuildIniFiles(
            string databasePath, 
            string formulationPath,
            string colorantFile,
            int canSelectionIndex, 
            int baseSelectionIndex, 
            int illuminantSelectionIndex,
            int effectiveShotSize,
            double[] reflectances,
            List<int> extraDisabledBases);

        IForm32Result FormulateOnly(string formulationPath);

    }
}
