using System.Diagnostics.CodeAnalysis;

namespace EvreRo.Formulation
{
    /// <summary>
    /// Indicates the method used to select bases.
    /// </summary>
    public enum EBaseSelectionMethod
    {
        /// <summary>
        /// Select bases using the traditional approach.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1027:MarkEnumsWithFlags")]
        Traditional,

        /// <summary>
        /// Select bases using full formulating.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1027:MarkEnumsWithFlags")]
        Full,
    }
}
