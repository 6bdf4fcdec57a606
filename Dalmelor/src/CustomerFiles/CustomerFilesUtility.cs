using ColorLibWrapper;
using ColorSpace = ColorLibWrapper.ColorSpace;

using SoldaTix;


namespace Dalmelor.CustomerFiles
{
    /// <summary>
    /// Provides a centralized way to get a complete set of Reflectances that would be
    /// correct to use for CIELAB simulation under an appropriate illuminant.
    /// </summary>
    public static class CustomerFilesUtility
    {
        /// <summary>
        /// We want to have all of the available reflectance measurements in the reflectance
        /// set.  In addition to, for each geometry for which reflectances are available,
        /// populating the reflectance set with these reflectances for use in generic CIELAB
        /// simulation, we want to also populate the whole set with the most appropriate 10nm
        /// reflectances in order to give client software access to these for use in CCMs.
        /// </summary>
        /// <param name="formulaReflectanceSet">A set of reflectances </param>
        public static ReflectanceSet PopulateAllReflectanceSets(ReflectanceSet formulaReflectanceSet)
        {
            // Native reflectances are the fallback for every geometry the set lacks, so each slot
            // below ends up non-null as long as this value is.
            double[] native10nmReflectances = formulaReflectanceSet.GetNativeReflectances();

            // Each lookup yields null when that geometry has no data; the checks further down then
            // replace the null with the native values.
            double[] sphereINCL10nmReflectances = GetReflsOrNull(formulaReflectanceSet,
                ColorSpace.EGeometry.Geometry045);

            double[] sphereEXCL10nmReflectances = GetReflsOrNull(formulaReflectanceSet,
                ColorSpace.EGeometry.GeometrySphereIncluded);

            double[] xriteSphereINCL10nmReflectances = GetReflsOrNull(formulaReflectanceSet,
                ColorSpace.EGeometry.GeometrySphereExcluded);

            double[] de6045 = GetReflsOrNull(formulaReflectanceSet,
                ColorSpace.EGeometry.GeometrySphereColorgen);

            double[] colorgenSphereExcl = GetReflsOrNull(formulaReflectanceSet,
                ColorSpace.EGeometry.GeometrySphereColorgenExcluded);

            // When the native geometry is Geometry045, the native array is used directly instead of the
            // stored copy, so that geometry always carries the instrument's own data.
            if(formulaReflectanceSet.NativeGeometry == ColorSpace.EGeometry.Geometry045 ||
               !formulaReflectanceSet.HasReflectances(ColorSpace.EGeometry.Geometry045))
            {
                sphereINCL10nmReflectances = native10nmReflectances;
            }

            if(formulaReflectanceSet.NativeGeometry == ColorSpace.EGeometry.GeometrySphereIncluded ||
               !formulaReflectanceSet.HasReflectances(ColorSpace.EGeometry.GeometrySphereIncluded))
            {
                sphereEXCL10nmReflectances = native10nmReflectances;
            }

            if(formulaReflectanceSet.NativeGeometry == ColorSpace.EGeometry.GeometrySphereExcluded ||
               !formulaReflectanceSet.HasReflectances(ColorSpace.EGeometry.GeometrySphereExcluded))
            {
                xriteSphereINCL10nmReflectances = native10nmReflectances;
            }

            if(formulaReflectanceSet.NativeGeometry == ColorSpace.EGeometry.GeometrySphereColorgen ||
               !formulaReflectanceSet.HasReflectances(ColorSpace.EGeometry.GeometrySphereColorgen))
            {
                de6045 = native10nmReflectances;
            }

            // After this step all five arrays are assigned, either from the set's own geometry
            // data or from the native reflectances.
            if(formulaReflectanceSet.NativeGeometry == ColorSpace.EGeometry.GeometrySphereColorgenExcluded ||
               !formulaReflectanceSet.HasReflectances(ColorSpace.EGeometry.GeometrySphereColorgenExcluded))
            {
                colorgenSphereExcl = native10nmReflectances;
            }

            //We're setting the native10nm reflectances in the constructor, so no-one can ever pass null here
            ReflectanceSet newSet = new ReflectanceSet(sphereINCL10nmReflectances,
                                                       sphereEXCL10nmReflectances,
                                                       xriteSphereINCL10nmReflectances,
                                                       de6045,
                                                       colorgenSphereExcl,
                                                       formulaReflectanceSet.NativeGeometry);

            // Wavelengths are filled only where the new set left them null, so any wavelengths the
            // constructor derived are kept. Every gap gets the native wavelengths, which match the
            // native reflectances used as fallback above.
            newSet.Wavelengths045 = newSet.Wavelengths045 ?? formulaReflectanceSet.GetNativeWavelengths();
            newSet.WavelengthsAlraLioSphereInc = newSet.WavelengthsAlraLioSphereInc ?? formulaReflectanceSet.GetNativeWavelengths();
            newSet.WavelengthsAlraLioSphereExc = newSet.WavelengthsAlraLioSphereExc ?? formulaReflectanceSet.GetNativeWavelengths();
            newSet.WavelengthsColorgenSphereInc = newSet.WavelengthsColorgenSphereInc ?? formulaReflectanceSet.GetNativeWavelengths();
            newSet.WavelengthsColorgenSphereExc = newSet.WavelengthsColorgenSphereExc ?? formulaReflectanceSet.GetNativeWavelengths();

            return newSet;
        }

        /// <summary>
        /// Lookups are guarded by HasReflectances, so a geometry with no data gives null and never
        /// reaches GetReflectances.
        /// </summary>
        private static double[] GetReflsOrNull(ReflectanceSet formulaReflectanceSet, ColorSpace.EGeometry geometry)
        {
            if(formulaReflectanceSet.HasReflectances(geometry))
            {
                return formulaReflectanceSet.GetReflectances(geometry);
            }
            else
            {
                return null;
            }
        }
    }
}
