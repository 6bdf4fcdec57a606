/*
 * Navigation-initialized model contract that receives a measurement in two calls,
 * OnMeasurementTaken and OnMeasurementCompleted. It raises MeasurementCompleted, lists color
 * collections along with an AllColorCollectionListItem entry, and accepts a write-only
 * FormulaResultsVisible flag.
 */
using System.Collections.Generic;
using InstrumentDrivers.Measurement;
using Dalmelor.Navigation;
using SoldaTix.Utility;

namespace Dalmelor.PaletteSearch
{
    public interface IPaletteSearchModel : INavigationModeInitializer
    {
        ColorCollectionListItem AllColorCollectionListItem { get; }

        void OnMeasurementTaken(IMeasurement measurement);

        void OnMeasurementCompleted(IMeasurement measurement);
        
        event GenericEventHandler MeasurementCompleted;

        List<ColorCollectionListItem> GetListOfColorCollections();

        bool FormulaResultsVisible { set; }
    }
}
