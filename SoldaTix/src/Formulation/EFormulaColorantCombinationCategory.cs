/*
 * Defines three categories for formula colorant combinations, numbered from zero.
 */
using System.Data.SqlClient;

namespace SoldaTix.Formulation
{
    public enum EFormulaColorantCombinationCategory
    {
        Good = 0,
        /// <summary>
        /// Implicitly 1; No follows as 2.
        /// </summary>
        Avoid,
        No
    }
}
