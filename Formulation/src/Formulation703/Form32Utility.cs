/*
 * Static helpers for formulation input. One picks a default illuminant from a colorant file name.
 * The other extracts the reflectances a paint database needs and reduces them to 16 points.
 * GetRefls16ForPaintDatabase tests the database flags in the fixed order 045, Sphere, then
 * Colorgen Sphere, and uses the first flag that is set. It then requires the colour to carry that
 * geometry and passes those reflectances to ParseReflsTo16Pt. A database with none of these flags,
 * a missing geometry, or a reflectance count other than 16 or 31 raises an exception.
 */
using System;
using ColorLibWrapper.ColorSpace;
using SoldaTix;
using SoldaTix.Formulation;

namespace Formulation.Formulation703{
    public static class Form32Utility{
        /// <summary>
        /// The test ignores case and looks only at the first character. A name starting with "i" or
        /// "I" gives Incandescent, and every other name, including an empty one, gives Daylight.
        /// </summary>
        public static EMelbezaIlluminant DetermineAutoIlluminantFor(string colorantFile){
            const string incandescent = "i";

            return colorantFile.ToLower().StartsWith(incandescent) ? EMelbezaIlluminant.Incandescent : EMelbezaIlluminant.Daylight;
        }

        /// <summary>
        /// Parse the 45 Degree, COMPONENT, Sphere reflectances of the given color
        ///  based on the paint database
        /// </summary>
        /// <param name="reflectances">Reflectances of the color to format</param>
        /// <param name="paintDatabase">The paint database to format the color under</param>
        public static double[] GetRefls16ForPaintDatabase(IReflectanceSet reflectances, IDatabase paintDatabase){
            double[] refls16;

            // If more than one flag were set, this branch order decides the geometry, with 045
            // taking precedence.
            if (paintDatabase.IsAlraLio045Database){
                if (!reflectances.IsGeometrySupported(ColorLibWrapper.ColorSpace.EGeometry.Geometry045)){
                    throw new ApplicationException(string.Format("The paint database '{0}' is a 045 database, but the color does not contain 045 reflectances", paintDatabase.Name));
                }

                refls16 = ParseReflsTo16Pt(reflectances.GetReflectances(ColorLibWrapper.ColorSpace.EGeometry.Geometry045));
            } else if (paintDatabase.IsAlraLioSphereDatabase){
                if (!reflectances.IsGeometrySupported(ColorLibWrapper.ColorSpace.EGeometry.GeometrySphereIncluded)){
                    throw new ApplicationException(string.Format("The paint database '{0}' is a Sphere database, but the color does not contain Sphere reflectances", paintDatabase.Name));
                }

                refls16 = ParseReflsTo16Pt(reflectances.GetReflectances(ColorLibWrapper.ColorSpace.EGeometry.GeometrySphereIncluded));
            } else if (paintDatabase.IsColorgenSphereDatabase) {
                if (!reflectances.IsGeometrySupported(ColorLibWrapper.ColorSpace.EGeometry.GeometrySphereColorgen)) {
                    throw new ApplicationException(string.Format("The paint database '{0}' is a Colorgen Sphere database, but the color does not contain Colorgen Sphere reflectances", paintDatabase.Name));
                }

                refls16 = ParseReflsTo16Pt(reflectances.GetReflectances(ColorLibWrapper.ColorSpace.EGeometry.GeometrySphereColorgen));
            } else {
                // Reached when no supported geometry flag is set. The message includes both the
                // database Name and Part.
                throw new ApplicationException($"Paint Database Name[{paintDatabase.Name}] Part[{paintDatabase.Part}] Geometry is not supported");
            }

            return refls16;
        }

        /// <summary>
        /// A 16-value array is returned as a new copy. A 31-value array keeps every second value
        /// starting at index 0: indices 0, 2, up to 30 give 16 values, and the last one is the
        /// final entry.
        /// </summary>
        private static double[] ParseReflsTo16Pt(double[] fullRefls){
            if (fullRefls.Length == 16){
                // ConvertAll with an identity function returns a new array, so changes to the
                // result do not reach the source reflectances.
                return System.Array.ConvertAll(fullRefls, x => x);
            }

            double[] refls16 = new double[16];
            if (fullRefls.Length == 31){
                int index = 0;

                for (int i = 0; i < refls16.Length; i++){
                    refls16[i] = fullRefls[index];
                    index += 2;
                }

                return refls16;
            }

            // Any other length, including an empty array, is rejected here.
            throw new System.ArgumentException("Expected 16 or 31 reflectance values");
        }
    }
}
