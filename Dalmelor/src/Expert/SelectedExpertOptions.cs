using System.Collections.Generic;
using SoldaTix;
using SoldaTix.Paint;
using SoldaTix.CanSizes;
using GalsaRio;

namespace Dalmelor.Expert
{
    /// <summary>
    /// Holds the search options picked in the UI and decides which kinds of source may be searched.
    /// When AllPaintLines is false, the Search methods read SelectedPaintLine.Type before anything
    /// else. It must then be set, even if IsCrossPaintLinesAllowed is true.
    /// </summary>
    public class SelectedExpertOptions
    {
        /// <summary>
        /// Gets or sets a value indicating whether [all color collections] is selected.
        /// </summary>
        /// <value><c>true</c> if [all color collections]; otherwise, <c>false</c>.</value>
        public bool AllColorCollections { get; set; }
        public bool AllPaintLines { get; set; }
        /// <summary>
        /// Enables formula-book and paint-line searches whatever line is selected. The fandeck
        /// check ignores it.
        /// </summary>
        public bool IsCrossPaintLinesAllowed { get; set; }
        /// <summary>
        /// With AllPaintLines false, a pigment line enables fandeck search. A paint line does so
        /// only when GalsaRio reports that it supports formulation, so GalsaRio must be set in
        /// that case.
        /// </summary>
        public IDatabase SelectedPaintLine { get; set; }
        public ColorCollectionListItem SelectedColorCollection { get; set; }
        public string ProductLineSearchFilter { get; set; }
        public ICanSize CanSizeSearchFilter { get; set; }
        public IBase BaseSearchFilter { get; set; }

        public IEnumerable<ColorCollectionListItem> AvailableColorCollections { get; set; }

        public IEnumerable<IDatabase> AvailablePaintLines { get; set; }
        /// <summary>
        /// Gets a value indicating whether a formula book search is allowed
        /// </summary>
        public bool SearchFormulaBooksEnabled() { return AllPaintLines || SelectedPaintLine.Type == EDatabaseType.FormulaBook || IsCrossPaintLinesAllowed; }

        /// <summary>
        /// Gets a value indicating whether a paint line search is allowed
        /// </summary>
        public bool SearchPaintLinesEnabled() { return AllPaintLines || SelectedPaintLine.Type == EDatabaseType.PaintLine || IsCrossPaintLinesAllowed; }

        /// <summary>
        /// Gets a value indicating whether a fandeck search is allowed
        /// </summary>
        public bool SearchFandecksEnabled() { return AllPaintLines || SelectedPaintLine.Type == EDatabaseType.PigmentLine || (SelectedPaintLine.Type == EDatabaseType.PaintLine && GalsaRio.PaintLineSupportsFormulation(SelectedPaintLine)); }

        /// <summary>
        /// Gets or sets the selected illuminant for the search
        /// </summary>
        public Dalmelor.Housekeeping.ColorMatch.EPaletteSearchIllumiantSelection PaletteSearchIlluminant { get; set; }

        /// <summary>
        /// Gets or sets data access layer object.
        /// </summary>
        public IGalsaRio GalsaRio { get; set; }
    }
}
