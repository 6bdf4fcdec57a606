/*
 * Declares formulation against a paint database: it returns lists of formulation results for a
 * target, for a correction of a mistint toward a target, or for a correction that starts from an
 * existing recipe, and gives the delimiters for a database.
 */
namespace SoldaTix.Formulation
{
    using System.Collections.Generic;
    using CanSizes;
    using Paint;

    public interface IFormulator
    {
        List<FormulationResult> Formulate(IDatabase paintDatabase, IReflectanceSet reflectances, IList<string> productOptionSelections, string productLine, string colorantFile, ICanSize canSize, IBaseSelection baseSelection, IIlluminantSelection illuminantSelection, IList<IBase> availableBases);

        List<FormulationResult> Correct(IDatabase paintDatabase, IReflectanceSet mistintReflectances, IReflectanceSet targetReflectances, IList<string> productOptionSelections, string productLine, string colorantFile, ICanSize canSize, BaseSelection baseSelection, IlluminantSelection illuminantSelection);

        /// <summary>
        /// Unlike Correct, this also takes the original formula color name and the recipe as a list
        /// of pigment quantities.
        /// </summary>
        List<FormulationResult> CorrectFromFormula(string originalFormulaColorName, IDatabase paintDatabase, IReflectanceSet mistintReflectances, IReflectanceSet targetReflectances, IList<string> productOptionSelections, string productLine, string colorantFile, ICanSize canSize, BaseSelection baseSelection, IlluminantSelection illuminantSelection, IList<IPigmentQuantity> recipe);

        IDelimiters GetDelimitersForPaintDatabase(IDatabase paintDatabase);
    }
}
