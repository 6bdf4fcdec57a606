namespace EvreRo.Formulation
{
    /// <summary>
    /// Interface supporting logging formulations from the formula book.
    /// </summary>
    public interface IFormulaBookFormulation
    {
        /// <summary>
        /// Logs the formulation.
        /// </summary>
        void LogFormulation();
    }
}
