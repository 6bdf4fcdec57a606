using Dalmelor.Formula;
using SoldaTix;
using SoldaTix.Utility;

namespace Dalmelor.FormulaResults
{
    /// <summary>
    /// Process-wide holder of formula results visibility, shared so other screens can query it and
    /// listen for changes.
    /// </summary>
    public sealed class FormulaResultsVisiblityHolder : IFormulaResultsVisiblityHolder
    {
        private static readonly FormulaResultsVisiblityHolder StaticInstance;

        static FormulaResultsVisiblityHolder()
        {
            StaticInstance = new FormulaResultsVisiblityHolder();
        }

        private FormulaResultsVisiblityHolder()
        {}

        public static FormulaResultsVisiblityHolder Instance
        {
            get { return StaticInstance; }
        }

        /// <summary>
        /// Event that fires whenever the visibility of the Formula Results changes
        /// </summary>
        public event GenericEventHandler VisibilityChanged;

        /// <summary>
        /// Determines whether the Formula Results are visible
        /// </summary>
        private bool FormulaVisible { get; set;}

        /// <summary>
        /// Returns flag indicating whether the Formula Results are visible
        /// </summary>
        /// <returns> Returns flag indicating whether the Formula Results are visible</returns>
        public bool AreFormulaResultsVisible()
        {
            return FormulaVisible;
        }

        /// <summary>
        /// Sets flag indicating whether the Formula Results are visible
        /// </summary>
        /// <param name="isVisible">flag indicating whether the Formula Results are visible</param>
        public void SetFormulaResultsVisible(bool isVisible)
        {
            bool visibleChanged = isVisible != FormulaVisible;
            FormulaVisible = isVisible;

            if (visibleChanged)
            {
                GenericEventHandlerHelper.FireEvent(VisibilityChanged);
            }
        }
    }
}
