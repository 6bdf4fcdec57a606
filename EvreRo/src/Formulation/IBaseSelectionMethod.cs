namespace EvreRo.Formulation
{
    /// <summary>
    /// Gets or sets the base selection method.
    /// </summary>
    /// <remarks>
    /// This interface cane be applied to FormulatorHelper to support multiple formulations per scan.
    /// </remarks>
    public interface IBaseSelectionMethod
    {
        /// <summary>
        /// Read and written by the formulator helper to switch between traditional and full base
        /// selection.
        /// </summary>
        EBaseSelectionMethod BaseSelectionMethod { get; set; }
    }
}
