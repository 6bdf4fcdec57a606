/*
 * Accepts an XYZ reading only when X, Y and Z all lie within the inclusive range 3 to 40.
 */
using ColorLibWrapper.ColorSpace;

namespace InstrumentDrivers
{
    public class GrayCalibrationValidator
    {
        private const int MaxXYZValue = 40;
        private const int MinXYZValue = 3;

        public static bool ValidateGrayReflectances(XYZ xyz)
        {
            if (!ValidateXYZParam(xyz.X)) return false;
            if (!ValidateXYZParam(xyz.Y)) return false;
            if (!ValidateXYZParam(xyz.Z)) return false;
            return true;
        }

        private static bool ValidateXYZParam(double xyzParam)
        {
            // Both bounds are inclusive, so 3 and 40 pass while 2.99 or 40.01 fail.
            return xyzParam <= MaxXYZValue && xyzParam >= MinXYZValue;
        }
    }
}
