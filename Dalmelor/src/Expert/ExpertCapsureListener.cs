/*
 * Passes capsure selection callbacks to the expert view model. A selected measurement goes
 * straight to colour lookup. A closest-colours request first parses the measurement's L, A and B
 * strings into a Lab value.
 */
using Dalmelor.Capsure;
using SoldaTix.Utility;

namespace Dalmelor.Expert
{
    public class ExpertCapsureListener : ICapsureListener
    {
        private readonly IExpertViewModel _viewModel;

        public ExpertCapsureListener(IExpertViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        public void CapsureMeasurementSelected(CapsureMeasurement capsureMeasurement)
        {
            _viewModel.LookupCapsureColor(capsureMeasurement);
        }

        public void FindClosestColorsSelected(CapsureMeasurement capsureMeasurement)
        {
            var capsureLab = new ColorLibWrapper.ColorSpace.Lab(StringUtils.ToDoubleEnglish(capsureMeasurement.L), 
                                                                StringUtils.ToDoubleEnglish(capsureMeasurement.A), 
                                                                StringUtils.ToDoubleEnglish(capsureMeasurement.B));
            _viewModel.OnCapsureMeasurement(capsureLab);
        }
    }
}
