/*
 * Handles Capsure selections in Novice mode by switching navigation to the matching screen and
 * passing the measurement to that screen's model. A selected measurement opens color lookup, and a
 * closest-colors request opens palette search. In both handlers the mode is set before the model
 * receives the measurement.
 */
using Dalmelor.Capsure;
using Dalmelor.LookupColor;
using Dalmelor.Navigation;
using Dalmelor.PaletteSearch;

namespace Dalmelor.Novice
{
    public class NoviceModeCapsureListener : ICapsureListener
    {
        private readonly INavigationModel _navigationModel;
        private readonly LookupColorModel _lookupColorModel;
        private readonly PaletteSearchModel _paletteSearchModel;

        public NoviceModeCapsureListener(INavigationModel navigationModel,
            LookupColorModel lookupColorModel,
            PaletteSearchModel paletteSearchModel)
        {
            _navigationModel = navigationModel;
            _lookupColorModel = lookupColorModel;
            _paletteSearchModel = paletteSearchModel;
        }

        public void CapsureMeasurementSelected(CapsureMeasurement capsureMeasurement)
        {
            _navigationModel.SetCurrentMode(ENavigationMode.LookupColor);
            _lookupColorModel.OnCapsureMeasurementSelected(capsureMeasurement);
        }

        public void FindClosestColorsSelected(CapsureMeasurement capsureMeasurement)
        {
            _navigationModel.SetCurrentMode(ENavigationMode.PaletteSearch);
            _paletteSearchModel.OnCapsureMeasurementSelected(capsureMeasurement);
        }
    }
}
