using SoldaTix;

namespace Dalmelor
{
    /// <summary>
    /// Formulation limits of the main program.
    /// </summary>
    public static class DalmelorConstants
    {
        /// <summary>
        /// Formulas whose delta E is not below this are dropped, except book formulas.
        /// </summary>
        public const double FormulationDECuttoff = WombatConstants.FormulationDECuttoff;

        /// <summary>
        /// A selected formula whose delta E is above this gets a warning; only book formulas can be.
        /// </summary>
        public const double FormulaDEWarning = FormulationDECuttoff;
    }
}
