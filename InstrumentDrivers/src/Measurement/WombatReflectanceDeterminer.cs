/*
 * Chooses one curve to display from a measurement's spectral curves, picking by geometry in a
 * fixed order of preference.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace InstrumentDrivers.Measurement
{
    public class WombatReflectanceDeterminer
    {
        public virtual ISpectralCurve GetSpectralCurveForDisplay(IList<ISpectralCurve> spectralCurves)
        {
            // The order is Zero45 first, then Included, then ColorgenIncluded. For a list holding
            // Included and Zero45 curves, the Zero45 curve wins even if it comes later in the
            // list. Within one geometry, the first match in list order is returned.
            foreach (var spectralCurve in spectralCurves.Where(spectralCurve => spectralCurve.SpectralType == SpectralGeometry.Zero45))
            {
                return spectralCurve;
            }

            foreach (var spectralCurve in spectralCurves.Where(spectralCurve => spectralCurve.SpectralType == SpectralGeometry.Included))
            {
                return spectralCurve;
            }

            foreach (var spectralCurve in spectralCurves.Where(spectralCurve => spectralCurve.SpectralType == SpectralGeometry.ColorgenIncluded))
            {
                return spectralCurve;
            }

            // Excluded and ColorgenExcluded curves are never chosen, so a list holding only those,
            // or an empty list, ends here.
            throw new ApplicationException("This does not contain a spectral curve that is appropriate for use in Wombat.  Supported spectral curves include 045, Sphere Included and Colorgen Included.");
        }
    }
}
