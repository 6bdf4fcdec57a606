// Stand-in for the outside ColorLibWrapper colour library: the CIE data and weighting behind its XYZ maths.
// Tables at 10 nm, 400-700 nm (31 points): CIE 1931 2° and CIE 1964 10° colour-matching functions, illuminant C,
// the daylight basis S0/S1/S2 (D50, D55, D65, D75 follow from the CIE daylight formula at 5003, 5503, 6504 and
// 7504 K), and F2, F7, F10, F11, F12 as the CIE 5 nm tables averaged over each 10 nm band ((λ-5) + 2·λ + (λ+5)) / 4
// so their mercury lines keep their energy. Illuminant A is Planck's law at 2856 K as CIE defines it.
// A 16-point curve (20 nm) is weighted as if linearly interpolated to 10 nm: each 20 nm weight takes its own
// 10 nm weight plus half of each neighbour's.
using System;
using System.Linq;
using System.Collections.Concurrent;
using ColorLibWrapper.ColorSpace;

namespace ColorLibWrapper
{
    internal static class Colorimetry
    {
        private static readonly double[] X2 = { 0.01431, 0.04351, 0.13438, 0.2839, 0.34828, 0.3362, 0.2908, 0.19536, 0.09564, 0.03201, 0.0049, 0.0093, 0.06327, 0.1655, 0.2904, 0.43345, 0.5945, 0.7621, 0.9163, 1.0263, 1.0622, 1.0026, 0.85445, 0.6424, 0.4479, 0.2835, 0.1649, 0.0874, 0.04677, 0.0227, 0.0113592 };
        private static readonly double[] Y2 = { 0.000396, 0.00121, 0.004, 0.0116, 0.023, 0.038, 0.06, 0.09098, 0.13902, 0.20802, 0.323, 0.503, 0.71, 0.862, 0.954, 0.99495, 0.995, 0.952, 0.87, 0.757, 0.631, 0.503, 0.381, 0.265, 0.175, 0.107, 0.061, 0.032, 0.017, 0.00821, 0.004102 };
        private static readonly double[] Z2 = { 0.06785, 0.2074, 0.6456, 1.3856, 1.74706, 1.77211, 1.6692, 1.28764, 0.81295, 0.46518, 0.272, 0.1582, 0.07825, 0.04216, 0.0203, 0.00875, 0.0039, 0.0021, 0.00165, 0.0011, 0.0008, 0.00034, 0.00019, 5e-05, 2e-05, 0, 0, 0, 0, 0, 0 };
        private static readonly double[] X10 = { 0.0191097, 0.084736, 0.204492, 0.314679, 0.383734, 0.370702, 0.302273, 0.195618, 0.080507, 0.016172, 0.003816, 0.037465, 0.117749, 0.236491, 0.376772, 0.529826, 0.705224, 0.878655, 1.01416, 1.11852, 1.12399, 1.03048, 0.856297, 0.647467, 0.431567, 0.268329, 0.152568, 0.0812606, 0.0408508, 0.0199413, 0.00957688 };
        private static readonly double[] Y10 = { 0.0020044, 0.008756, 0.021391, 0.038676, 0.062077, 0.089456, 0.128201, 0.18519, 0.253589, 0.339133, 0.460777, 0.606741, 0.761757, 0.875211, 0.961988, 0.991761, 0.99734, 0.955552, 0.868934, 0.777405, 0.658341, 0.527963, 0.398057, 0.283493, 0.179828, 0.107633, 0.060281, 0.0318004, 0.0159051, 0.0077488, 0.00371774 };
        private static readonly double[] Z10 = { 0.0860109, 0.389366, 0.972542, 1.55348, 1.96728, 1.9948, 1.74537, 1.31756, 0.772125, 0.415254, 0.218502, 0.112044, 0.060709, 0.030451, 0.013676, 0.003988, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0 };
        private static readonly double[] DaylightS0 = { 94.8, 104.8, 105.9, 96.8, 113.9, 125.6, 125.5, 121.3, 121.3, 113.5, 113.1, 110.8, 106.5, 108.8, 105.3, 104.4, 100, 96, 95.1, 89.1, 90.5, 90.3, 88.4, 84, 85.1, 81.9, 82.6, 84.9, 81.3, 71.9, 74.3 };
        private static readonly double[] DaylightS1 = { 43.4, 46.3, 43.9, 37.1, 36.7, 35.9, 32.6, 27.9, 24.3, 20.1, 16.2, 13.2, 8.6, 6.1, 4.2, 1.9, 0, -1.6, -3.5, -3.5, -5.8, -7.2, -8.6, -9.5, -10.9, -10.7, -12, -14, -13.6, -12, -13.3 };
        private static readonly double[] DaylightS2 = { -1.1, -0.5, -0.7, -1.2, -2.6, -2.9, -2.8, -2.6, -2.6, -1.8, -1.5, -1.3, -1.2, -1, -0.5, -0.3, 0, 0.2, 0.5, 2.1, 3.2, 4.1, 4.7, 5.1, 6.7, 7.3, 8.6, 9.8, 10.2, 8.3, 9.6 };
        private static readonly double[] IlluminantC = { 63.3, 80.6, 98.1, 112.4, 121.5, 124, 123.1, 123.8, 123.9, 120.7, 112.1, 102.3, 96.9, 98, 102.1, 105.2, 105.3, 102.3, 97.8, 93.2, 89.7, 88.4, 88.1, 88, 87.8, 88.2, 87.9, 86.3, 84, 80.2, 76.3 };
        private static readonly double[] IlluminantF2 = { 6.18, 6.7825, 4.185, 12.43, 16.2175, 6.615, 7.1775, 7.525, 7.635, 7.5775, 7.29, 7.0725, 7.2075, 8.1075, 13.445, 18.1875, 16.1175, 19.0675, 21.585, 18.585, 16.505, 13.7925, 10.9775, 8.4425, 6.3425, 4.7025, 3.47, 2.5625, 1.9025, 1.4925, 1.115 };
        private static readonly double[] IlluminantF7 = { 9.05, 10.29, 7.72, 17.7125, 22.6325, 11.9825, 13.0475, 13.6875, 13.9275, 13.8025, 13.4375, 13.085, 12.7725, 12.4525, 16.5925, 19.015, 12.58, 13.46, 15.4475, 12.655, 12.18, 11.61, 11.135, 10.7225, 10.17, 10.0475, 9.625, 7.4075, 5.8775, 5.015, 4.145 };
        private static readonly double[] IlluminantF10 = { 3.9225, 4.775, 3.83, 13.2575, 18.6275, 10.6475, 10.04, 8.285, 9.9375, 15.135, 6.415, 2.48, 1.6325, 2.695, 40.34, 37.2875, 4.3675, 2.9025, 10.6375, 12.02, 7.58, 32.775, 17.72, 9.405, 2.63, 2.835, 2.3375, 1.5975, 1.52, 1.5725, 1.655 };
        private static readonly double[] IlluminantF11 = { 3.9075, 4.4125, 2.51, 11.5625, 16.2875, 7.1125, 6.6725, 5.46, 7.6, 13.295, 5.185, 1.5925, 0.9275, 2.0225, 39.23, 36.395, 3.785, 2.4325, 10.4375, 12.49, 8.53, 40.71, 20.525, 10.6975, 2.8975, 3.1275, 2.5275, 1.6375, 1.5475, 1.785, 2 };
        private static readonly double[] IlluminantF12 = { 3.7975, 3.915, 1.1175, 8.495, 11.875, 2.68, 2.49, 2.11, 4.69, 10.3675, 3.8075, 1.01, 0.635, 1.8475, 34.69, 32.88, 3.9475, 3.025, 11.0825, 13.93, 10.6825, 50.5975, 24.185, 12.565, 3.5875, 3.6375, 2.87, 1.765, 1.62, 2.06, 2.42 };

        private static readonly ConcurrentDictionary<EIllumObs, double[][]> WeightsCache = new ConcurrentDictionary<EIllumObs, double[][]>();

        /// <summary>
        /// XYZ from reflectances (31 or 16 points) with weights from Weights(). The program hands over both scales:
        /// instrument readings in percent (0 to 100) and fan-deck and engine curves in fractions (0 to 1); a curve whose
        /// values all stay at or below 1.5 (no paint reflects that little in percent) is read as fractions.
        /// </summary>
        internal static XYZ ToXYZ(double[] reflectances, double[][] weights31)
        {
            if (reflectances == null)
                throw new ArgumentNullException(nameof(reflectances));
            if (reflectances.Length != 31 && reflectances.Length != 16)
                throw new ArgumentException("Reflectances must have 31 (10 nm) or 16 (20 nm) values from 400 to 700 nm, not " + reflectances.Length);
            double scale = reflectances.All(r => r <= 1.5) ? 1 : 100;

            var xyz = new double[3];
            for (int k = 0; k < 3; k++)
            {
                var w = reflectances.Length == 31 ? weights31[k] : To20Nm(weights31[k]);
                for (int i = 0; i < w.Length; i++)
                    xyz[k] += w[i] * reflectances[i] / scale;
            }
            return new XYZ(xyz[0], xyz[1], xyz[2]) { White = WhiteOf(weights31) };
        }

        /// <summary>Weights S(λ)·x̄(λ), S(λ)·ȳ(λ), S(λ)·z̄(λ) scaled so a perfect white gives Y = 100.</summary>
        internal static double[][] Weights(EIllumObs illumObs)
        {
            return WeightsCache.GetOrAdd(illumObs, io =>
            {
                var spd = Spd(io, out bool tenDegree);
                var cmfs = tenDegree ? new[] { X10, Y10, Z10 } : new[] { X2, Y2, Z2 };
                double norm = 0;
                for (int i = 0; i < 31; i++)
                    norm += spd[i] * cmfs[1][i];
                var weights = new double[3][];
                for (int k = 0; k < 3; k++)
                {
                    weights[k] = new double[31];
                    for (int i = 0; i < 31; i++)
                        weights[k][i] = 100 * spd[i] * cmfs[k][i] / norm;
                }
                return weights;
            });
        }

        internal static double[] White(EIllumObs illumObs)
        {
            return WhiteOf(Weights(illumObs));
        }

        /// <summary>Bradford chromatic adaptation of xyz from one white point to another.</summary>
        internal static double[] Bradford(double[] xyz, double[] fromWhite, double[] toWhite)
        {
            double[,] m = { { 0.8951, 0.2664, -0.1614 }, { -0.7502, 1.7135, 0.0367 }, { 0.0389, -0.0685, 1.0296 } };
            double[,] inverse = { { 0.9869929, -0.1470543, 0.1599627 }, { 0.4323053, 0.5183603, 0.0492912 }, { -0.0085287, 0.0400428, 0.9684867 } };
            double[] cone = Multiply(m, xyz), coneFrom = Multiply(m, fromWhite), coneTo = Multiply(m, toWhite);
            for (int i = 0; i < 3; i++)
                cone[i] *= coneTo[i] / coneFrom[i];
            return Multiply(inverse, cone);
        }

        private static double[] Multiply(double[,] m, double[] v)
        {
            var r = new double[3];
            for (int i = 0; i < 3; i++)
                r[i] = m[i, 0] * v[0] + m[i, 1] * v[1] + m[i, 2] * v[2];
            return r;
        }

        private static double[] WhiteOf(double[][] weights31)
        {
            var white = new double[3];
            for (int k = 0; k < 3; k++)
                foreach (var w in weights31[k])
                    white[k] += w;
            return white;
        }

        private static double[] To20Nm(double[] weights31)
        {
            var weights16 = new double[16];
            for (int j = 0; j < 16; j++)
            {
                int i = 2 * j;
                weights16[j] = weights31[i] + (i > 0 ? weights31[i - 1] / 2 : 0) + (i < 30 ? weights31[i + 1] / 2 : 0);
            }
            return weights16;
        }

        private static double[] Spd(EIllumObs illumObs, out bool tenDegree)
        {
            switch (illumObs)
            {
                case EIllumObs.A2: tenDegree = false; return IlluminantA();
                case EIllumObs.A10: tenDegree = true; return IlluminantA();
                case EIllumObs.C2: tenDegree = false; return IlluminantC;
                case EIllumObs.C10: tenDegree = true; return IlluminantC;
                case EIllumObs.D50_2: tenDegree = false; return Daylight(5003);
                case EIllumObs.D50_10: tenDegree = true; return Daylight(5003);
                case EIllumObs.D55_2: tenDegree = false; return Daylight(5503);
                case EIllumObs.D55_10: tenDegree = true; return Daylight(5503);
                case EIllumObs.D65_2: tenDegree = false; return Daylight(6504);
                case EIllumObs.D65_10: tenDegree = true; return Daylight(6504);
                case EIllumObs.D75_2: tenDegree = false; return Daylight(7504);
                case EIllumObs.D75_10: tenDegree = true; return Daylight(7504);
                case EIllumObs.F2_2: tenDegree = false; return IlluminantF2;
                case EIllumObs.F2_10: tenDegree = true; return IlluminantF2;
                case EIllumObs.F7_2: tenDegree = false; return IlluminantF7;
                case EIllumObs.F7_10: tenDegree = true; return IlluminantF7;
                case EIllumObs.F10_2: tenDegree = false; return IlluminantF10;
                case EIllumObs.F10_10: tenDegree = true; return IlluminantF10;
                case EIllumObs.F11_2: tenDegree = false; return IlluminantF11;
                case EIllumObs.F11_10: tenDegree = true; return IlluminantF11;
                case EIllumObs.F12_2: tenDegree = false; return IlluminantF12;
                case EIllumObs.F12_10: tenDegree = true; return IlluminantF12;
                default: throw new ArgumentOutOfRangeException(nameof(illumObs), illumObs, "Unknown illuminant/observer");
            }
        }

        /// <summary>CIE illuminant A: S(λ) = 100 (560/λ)^5 (e^(c2/(2848·560)) - 1) / (e^(c2/(2848·λ)) - 1), c2 = 1.435e7 nm·K.</summary>
        private static double[] IlluminantA()
        {
            var spd = new double[31];
            for (int i = 0; i < 31; i++)
            {
                double wavelength = 400 + 10 * i;
                spd[i] = 100 * Math.Pow(560 / wavelength, 5) * (Math.Exp(1.435e7 / (2848 * 560.0)) - 1) / (Math.Exp(1.435e7 / (2848 * wavelength)) - 1);
            }
            return spd;
        }

        /// <summary>CIE daylight D of the correlated colour temperature (CIE 15, M1 and M2 rounded to 3 decimals).</summary>
        private static double[] Daylight(double temperature)
        {
            double t = temperature;
            double x = t <= 7000
                ? -4.6070e9 / (t * t * t) + 2.9678e6 / (t * t) + 0.09911e3 / t + 0.244063
                : -2.0064e9 / (t * t * t) + 1.9018e6 / (t * t) + 0.24748e3 / t + 0.237040;
            double y = -3.000 * x * x + 2.870 * x - 0.275;
            double m = 0.0241 + 0.2562 * x - 0.7341 * y;
            double m1 = Math.Round((-1.3515 - 1.7703 * x + 5.9114 * y) / m, 3);
            double m2 = Math.Round((0.0300 - 31.4424 * x + 30.0717 * y) / m, 3);
            var spd = new double[31];
            for (int i = 0; i < 31; i++)
                spd[i] = DaylightS0[i] + m1 * DaylightS1[i] + m2 * DaylightS2[i];
            return spd;
        }
    }
}
