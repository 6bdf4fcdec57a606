// Stand-in for the outside ColorLibWrapper colour library (namespace ColorLibWrapper): reflectance to CIE XYZ/Lab/LCh,
// sRGB, colour differences and 60° gloss, computed from the CIE formulas and tables in Colorimetry.cs.
using System;
using System.Drawing;
using ColorLibWrapper.ColorSpace;

namespace ColorLibWrapper
{
    public interface IColorLib
    {
        XYZ ReflToXYZ(double[] reflectances, EIllumObs illumObs);
        Lab ReflToCIELab(double[] reflectances, EIllumObs illumObs);
        Lab XYZtoCIELab(XYZ xyz, EIllumObs illumObs);
        LCh XYZtoCIELCh(XYZ xyz, EIllumObs illumObs);
        Color XYZtoRGB(XYZ xyz);
        XYZ LabToXYZ(Lab lab, EIllumObs illumObs);
        Lab CIELChtoCIELab(LCh lch);
        double CalculateDE(Lab standard, Lab sample, EDeltaEType deltaEType, double lightnessWeight = 0, double chromaWeight = 0);
        double CalculateDE(double[] standardReflectances, double[] sampleReflectances, EIllumObs illumObs);
        double LabToDE2000(Lab standard, Lab sample, double kL, double kC);
        void ReflToGloss60(double[] reflectancesIncluded, double[] reflectancesExcluded, EIllumObs illumObs, double[] coefficients, ref double gloss);
    }

    /// <summary>
    /// Reflectances are percentages (0 to 100) at 400-700 nm, 31 points every 10 nm or 16 points every 20 nm;
    /// XYZ is scaled so the perfect white has Y = 100.
    /// </summary>
    public class ColorLib : IColorLib
    {
        public XYZ ReflToXYZ(double[] reflectances, EIllumObs illumObs)
        {
            return Colorimetry.ToXYZ(reflectances, Colorimetry.Weights(illumObs));
        }

        public Lab ReflToCIELab(double[] reflectances, EIllumObs illumObs)
        {
            return XYZtoCIELab(ReflToXYZ(reflectances, illumObs), illumObs);
        }

        public Lab XYZtoCIELab(XYZ xyz, EIllumObs illumObs)
        {
            var white = Colorimetry.White(illumObs);
            double fx = F(xyz.X / white[0]), fy = F(xyz.Y / white[1]), fz = F(xyz.Z / white[2]);
            return new Lab(116 * fy - 16, 500 * (fx - fy), 200 * (fy - fz));
        }

        public LCh XYZtoCIELCh(XYZ xyz, EIllumObs illumObs)
        {
            var lab = XYZtoCIELab(xyz, illumObs);
            return new LCh(lab.L, Math.Sqrt(lab.A * lab.A + lab.B * lab.B), HueDegrees(lab.A, lab.B));
        }

        public XYZ LabToXYZ(Lab lab, EIllumObs illumObs)
        {
            var white = Colorimetry.White(illumObs);
            double fy = (lab.L + 16) / 116, fx = fy + lab.A / 500, fz = fy - lab.B / 200;
            return new XYZ(white[0] * FInverse(fx), white[1] * FInverse(fy), white[2] * FInverse(fz)) { White = white };
        }

        public Lab CIELChtoCIELab(LCh lch)
        {
            double h = lch.H * Math.PI / 180;
            return new Lab(lch.L, lch.C * Math.Cos(h), lch.C * Math.Sin(h));
        }

        /// <summary>
        /// sRGB (IEC 61966-2-1). XYZ that this library computed under another white is first adapted to D65
        /// (Bradford); XYZ built by a caller is taken as D65-relative. Out-of-gamut channels are clamped.
        /// </summary>
        public Color XYZtoRGB(XYZ xyz)
        {
            var d65 = new[] { 95.047, 100.0, 108.883 };
            var v = xyz.White == null ? new[] { xyz.X, xyz.Y, xyz.Z } : Colorimetry.Bradford(new[] { xyz.X, xyz.Y, xyz.Z }, xyz.White, d65);
            double x = v[0] / 100, y = v[1] / 100, z = v[2] / 100;
            return Color.FromArgb(
                Channel(3.2404542 * x - 1.5371385 * y - 0.4985314 * z),
                Channel(-0.9692660 * x + 1.8760108 * y + 0.0415560 * z),
                Channel(0.0556434 * x - 0.2040259 * y + 1.0572252 * z));
        }

        /// <summary>
        /// Lightness and chroma weights: CMC l:c, CIE94 kL/kC, CIEDE2000 kL/kC. A weight of 0 or less takes
        /// the formula's usual value (CMC 2:1, otherwise 1).
        /// </summary>
        public double CalculateDE(Lab standard, Lab sample, EDeltaEType deltaEType, double lightnessWeight = 0, double chromaWeight = 0)
        {
            switch (deltaEType)
            {
                case EDeltaEType.DE:
                    return Math.Sqrt(Sq(sample.L - standard.L) + Sq(sample.A - standard.A) + Sq(sample.B - standard.B));
                case EDeltaEType.DEcmc:
                    return DeltaECmc(standard, sample, lightnessWeight > 0 ? lightnessWeight : 2, chromaWeight > 0 ? chromaWeight : 1);
                case EDeltaEType.DE94:
                    return DeltaE94(standard, sample, lightnessWeight > 0 ? lightnessWeight : 1, chromaWeight > 0 ? chromaWeight : 1);
                case EDeltaEType.DE2000:
                    return LabToDE2000(standard, sample, lightnessWeight > 0 ? lightnessWeight : 1, chromaWeight > 0 ? chromaWeight : 1);
                default:
                    throw new ArgumentOutOfRangeException(nameof(deltaEType));
            }
        }

        /// <summary>CIE76 ΔE*ab of the two curves under the illuminant/observer.</summary>
        public double CalculateDE(double[] standardReflectances, double[] sampleReflectances, EIllumObs illumObs)
        {
            return CalculateDE(ReflToCIELab(standardReflectances, illumObs), ReflToCIELab(sampleReflectances, illumObs), EDeltaEType.DE);
        }

        /// <summary>CIEDE2000 (CIE 142-2001) with kH = 1.</summary>
        public double LabToDE2000(Lab standard, Lab sample, double kL, double kC)
        {
            double c1 = Math.Sqrt(Sq(standard.A) + Sq(standard.B)), c2 = Math.Sqrt(Sq(sample.A) + Sq(sample.B));
            double cMean7 = Math.Pow((c1 + c2) / 2, 7);
            double g = 0.5 * (1 - Math.Sqrt(cMean7 / (cMean7 + Math.Pow(25, 7))));
            double a1 = (1 + g) * standard.A, a2 = (1 + g) * sample.A;
            double cp1 = Math.Sqrt(a1 * a1 + Sq(standard.B)), cp2 = Math.Sqrt(a2 * a2 + Sq(sample.B));
            double hp1 = cp1 == 0 ? 0 : HueDegrees(a1, standard.B), hp2 = cp2 == 0 ? 0 : HueDegrees(a2, sample.B);

            double dL = sample.L - standard.L, dC = cp2 - cp1, dh = 0;
            if (cp1 * cp2 != 0)
            {
                dh = hp2 - hp1;
                if (dh > 180) dh -= 360;
                else if (dh < -180) dh += 360;
            }
            double dH = 2 * Math.Sqrt(cp1 * cp2) * Math.Sin(Radians(dh / 2));

            double lMean = (standard.L + sample.L) / 2, cpMean = (cp1 + cp2) / 2, hMean = hp1 + hp2;
            if (cp1 * cp2 != 0)
            {
                hMean = Math.Abs(hp1 - hp2) <= 180 ? hMean / 2 : (hMean < 360 ? (hMean + 360) / 2 : (hMean - 360) / 2);
            }
            double t = 1 - 0.17 * Math.Cos(Radians(hMean - 30)) + 0.24 * Math.Cos(Radians(2 * hMean))
                       + 0.32 * Math.Cos(Radians(3 * hMean + 6)) - 0.20 * Math.Cos(Radians(4 * hMean - 63));
            double sl = 1 + 0.015 * Sq(lMean - 50) / Math.Sqrt(20 + Sq(lMean - 50));
            double sc = 1 + 0.045 * cpMean, sh = 1 + 0.015 * cpMean * t;
            double cpMean7 = Math.Pow(cpMean, 7);
            double rt = -2 * Math.Sqrt(cpMean7 / (cpMean7 + Math.Pow(25, 7))) * Math.Sin(Radians(60 * Math.Exp(-Sq((hMean - 275) / 25))));
            double l = dL / (kL * sl), c = dC / (kC * sc), h = dH / sh;
            return Math.Sqrt(l * l + c * c + h * h + rt * c * h);
        }

        /// <summary>
        /// 60° gloss from the specular component, the Y of the specular-included curve less the Y of the
        /// specular-excluded one: a linear scale on which a specular component of coefficients[1] % reads
        /// coefficients[0] gloss units (never below 0).
        /// </summary>
        public void ReflToGloss60(double[] reflectancesIncluded, double[] reflectancesExcluded, EIllumObs illumObs, double[] coefficients, ref double gloss)
        {
            double specular = ReflToXYZ(reflectancesIncluded, illumObs).Y - ReflToXYZ(reflectancesExcluded, illumObs).Y;
            gloss = Math.Max(0, coefficients[0] * specular / coefficients[1]);
        }

        private static double DeltaECmc(Lab standard, Lab sample, double l, double c)
        {
            double c1 = Math.Sqrt(Sq(standard.A) + Sq(standard.B)), c2 = Math.Sqrt(Sq(sample.A) + Sq(sample.B));
            double h1 = HueDegrees(standard.A, standard.B);
            double dL = sample.L - standard.L, dC = c2 - c1;
            double dH2 = Math.Max(0, Sq(sample.A - standard.A) + Sq(sample.B - standard.B) - dC * dC);
            double sl = standard.L < 16 ? 0.511 : 0.040975 * standard.L / (1 + 0.01765 * standard.L);
            double sc = 0.0638 * c1 / (1 + 0.0131 * c1) + 0.638;
            double f = Math.Sqrt(Math.Pow(c1, 4) / (Math.Pow(c1, 4) + 1900));
            double t = h1 >= 164 && h1 <= 345 ? 0.56 + Math.Abs(0.2 * Math.Cos(Radians(h1 + 168))) : 0.36 + Math.Abs(0.4 * Math.Cos(Radians(h1 + 35)));
            double sh = sc * (f * t + 1 - f);
            return Math.Sqrt(Sq(dL / (l * sl)) + Sq(dC / (c * sc)) + dH2 / Sq(sh));
        }

        private static double DeltaE94(Lab standard, Lab sample, double kL, double kC)
        {
            double c1 = Math.Sqrt(Sq(standard.A) + Sq(standard.B)), c2 = Math.Sqrt(Sq(sample.A) + Sq(sample.B));
            double dL = sample.L - standard.L, dC = c2 - c1;
            double dH2 = Math.Max(0, Sq(sample.A - standard.A) + Sq(sample.B - standard.B) - dC * dC);
            double sc = 1 + 0.045 * c1, sh = 1 + 0.015 * c1;
            return Math.Sqrt(Sq(dL / kL) + Sq(dC / (kC * sc)) + dH2 / Sq(sh));
        }

        private static double F(double t)
        {
            return t > 216.0 / 24389 ? Math.Pow(t, 1.0 / 3) : (24389.0 / 27 * t + 16) / 116;
        }

        private static double FInverse(double f)
        {
            return f * f * f > 216.0 / 24389 ? f * f * f : (116 * f - 16) * 27 / 24389;
        }

        private static int Channel(double linear)
        {
            double v = linear <= 0.0031308 ? 12.92 * linear : 1.055 * Math.Pow(linear, 1 / 2.4) - 0.055;
            return (int)Math.Round(Math.Min(1, Math.Max(0, v)) * 255);
        }

        private static double HueDegrees(double a, double b)
        {
            double h = Math.Atan2(b, a) * 180 / Math.PI;
            return h < 0 ? h + 360 : h;
        }

        private static double Radians(double degrees)
        {
            return degrees * Math.PI / 180;
        }

        private static double Sq(double v)
        {
            return v * v;
        }
    }
}
