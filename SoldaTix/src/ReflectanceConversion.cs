/*
 * Expands 16 reflectance readings, placed at 400 to 700 in steps of 20, into 31 values at steps of
 * 10. Even output positions copy the inputs. Odd positions are filled by Lagrange interpolation,
 * using three points at the two ends and four points elsewhere. The float version widens to
 * double, reuses this routine and narrows the result.
 */
using System;

namespace SoldaTix
{
    public static class ReflectanceConversion
    {
        public static double[] Interpolate16To32(double[] d16)
        {
            // Exactly 16 inputs are required, and the result has 31 elements.
            if (d16.Length != 16)
                throw new ArgumentOutOfRangeException("d16", "Expected 16 elements");

            var d31 = new double[31];

            d31[0] = d16[0];

            // The first gap has no point to its left, so it uses a three-point fit over 400, 420
            // and 440 at 410, with weights 3/8, 3/4 and -1/8.
            d31[1] = Lagrange3(d16[0], d16[1], d16[2],
                              400, 420, 440,
                              410);

            d31[2] = d16[1];

            for (var i = 1; i < 14; i++)
            {
                // For i = 1, this fills position 3 (x = 430) from inputs 0 to 3. At each midpoint
                // the weights are -1/16, 9/16, 9/16 and -1/16, so inputs 0, 1, 1, 0 give 1.125.
                d31[i * 2 + 1] = Lagrange4(d16[i - 1], d16[i], d16[i + 1], d16[i + 2],
                                          400 + (i * 2 - 2) * 10f, 400 + (i * 2) * 10f,
                                          400 + (i * 2 + 2) * 10f, 400 + (i * 2 + 4) * 10f,
                                          400 + (i * 2 + 1) * 10f);

                d31[i * 2] = d16[i];
            }

            d31[28] = d16[14];

            // The last gap has no right neighbour, so it mirrors the start with a three-point fit
            // over 660, 680 and 700 at 690.
            d31[29] = Lagrange3(d16[13], d16[14], d16[15],
                               660, 680, 700,
                               690);

            d31[30] = d16[15];


            return d31;
        }


        public static float[] Interpolate16To32AsFloat(float[] d16)
        {
            var l16 = new double[d16.Length];
            for (var i = 0; i < d16.Length; i++)
            {
                l16[i] = d16[i];
            }

            var l31 = Interpolate16To32(l16);

            var toReturn = new float[l31.Length];

            for (var i = 0; i < l31.Length; i++)
                toReturn[i] = (float)l31[i];

            return toReturn;
        }


        // https://en.wikipedia.org/wiki/Lagrange_polynomial
        private static double Lagrange3(double fx0, double fx1, double fx2,
                                       double x0, double x1, double x2,
                                       double x)
        {
            return (fx0 * (x - x1) * (x - x2)) / ((x0 - x1) * (x0 - x2))
                 + (fx1 * (x - x0) * (x - x2)) / ((x1 - x0) * (x1 - x2))
                 + (fx2 * (x - x0) * (x - x1)) / ((x2 - x0) * (x2 - x1));
        }

        private static double Lagrange4(double fx0, double fx1, double fx2, double fx3,
                                       double x0, double x1, double x2, double x3,
                                       double x)
        {
            var t0 = fx0 * ((x - x1) * (x - x2) * (x - x3)) / ((x0 - x1) * (x0 - x2) * (x0 - x3));
            var t1 = fx1 * ((x - x0) * (x - x2) * (x - x3)) / ((x1 - x0) * (x1 - x2) * (x1 - x3));
            var t2 = fx2 * ((x - x0) * (x - x1) * (x - x3)) / ((x2 - x0) * (x2 - x1) * (x2 - x3));
            var t3 = fx3 * ((x - x0) * (x - x1) * (x - x2)) / ((x3 - x0) * (x3 - x1) * (x3 - x2));
            return t0 + t1 + t2 + t3;
        }

    }
}
