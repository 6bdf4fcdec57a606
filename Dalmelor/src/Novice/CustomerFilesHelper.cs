/*
 * Decides whether a formula color item carries target measurements: true when reflectances exist
 * for GeometrySphereIncluded, or for both Geometry045 and Spec_45_45. A missing formulation info
 * or reflectance set gives false.
 */
using ColorLibWrapper.ColorSpace;
using SoldaTix;

namespace Dalmelor.Novice
{
    public static class CustomerFilesHelper
    {
        public static bool HasMeasurementData(IFormulaColorItem formulaColorItem)
        {
            var formFormInfo = formulaColorItem.FormulaFormulationInfo;

            if (formFormInfo != null)
            {
                var targetReflectances = formFormInfo.TargetReflectances;

                if (targetReflectances != null)
                {
                    if (targetReflectances.HasReflectances(EGeometry.GeometrySphereIncluded) ||
                       (targetReflectances.HasReflectances(EGeometry.Geometry045) && targetReflectances.HasReflectances((EGeometry.Spec_45_45))))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
