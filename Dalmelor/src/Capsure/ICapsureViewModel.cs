using SoldaTix.Utility;

namespace Dalmelor.Capsure
{
/// <summary>
/// Get Formulas and Find Closest Colors each have their own measurement, and the two may differ.
/// </summary>
public interface ICapsureViewModel
    {
    event GenericEventHandler CloseWindow;

    // for the 'Get Formulas' button capsure measurement - highly specific for capsure
    CapsureMeasurement GetFormulasCapsureMeasurement { get; }

    // for the 'Find Closest Colors' button capsure measurement - highly specific for capsure
    CapsureMeasurement GetClosestColorsCapsureMeasurement { get; }
    }
}
