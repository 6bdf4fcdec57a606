/*
 * Contract for searching color collections against a measured Lab value under a chosen illuminant
 * selection and measurement geometry. The three DoPaletteSearch overloads differ by input. One
 * takes a single collection and one takes a list of collections, and both return color collection
 * items. The third takes formula books plus a list of FormulaDesignator values and returns
 * designators. CreateFormattedDeltaE turns a delta E number into a string and takes an isDEVisible
 * flag. GetAvailableGeometriesForFandeck lists the geometries for a database.
 */
using System.Collections.Generic;

using ColorLibWrapper.ColorSpace;
using RaimaNet.Dao;
using Dalmelor.Housekeeping.ColorMatch;
using SoldaTix;

namespace Dalmelor.PaletteSearch
{
    public interface IPaletteSearch
    {
        List<IColorCollectionItem> DoPaletteSearch(ColorCollectionListItem colorCollection,
                                                   EPaletteSearchIllumiantSelection illuminantSelection, 
                                                   Lab measurement,
                                                   EGeometry measurementGeometry);
        List<IColorCollectionItem> DoPaletteSearch(IList<ColorCollectionListItem> colorCollectionListItems,
                                                   EPaletteSearchIllumiantSelection illuminantSelection, 
                                                   Lab measurement,
                                                   EGeometry measurementGeometry);
        IList<FormulaDesignator> DoPaletteSearch(IEnumerable<ColorCollectionListItem> formulaBooks, 
                                                 IList<FormulaDesignator> availableFormulas,
                                                 EPaletteSearchIllumiantSelection illuminantSelection, 
                                                 Lab measurement,
                                                 EGeometry measurementGeometry);
        string CreateFormattedDeltaE(double deltaE, bool isDEVisible);
        List<EGeometry> GetAvailableGeometriesForFandeck(IDatabase database);
    }
}
