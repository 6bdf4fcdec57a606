namespace SoldaTix.Formulation
{
    using System;

    /// <summary>
    ///     Enum FormulationSortMethod.
    /// </summary>
    public enum EFormulationSortMethod
    {
        /// <summary>
        ///     The match rating
        /// </summary>
        MatchRating,

        /// <summary>
        ///     The cost
        /// </summary>
        Cost,

        BalanceDefault = MatchRating
    }
}
