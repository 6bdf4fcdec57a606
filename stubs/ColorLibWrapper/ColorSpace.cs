// Stand-in for the outside ColorLibWrapper colour library (namespace ColorLibWrapper.ColorSpace): colour values and
// the illuminant/observer, geometry and colour-difference enums, written from the calls the project makes.
namespace ColorLibWrapper.ColorSpace
{
    public class XYZ
    {
        public XYZ(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        /// <summary>White point (Y = 100) the values were computed under; null when the caller built them.</summary>
        internal double[] White { get; set; }
    }

    public class Lab
    {
        public Lab(double l, double a, double b)
        {
            L = l;
            A = a;
            B = b;
        }

        public double L { get; }
        public double A { get; }
        public double B { get; }
    }

    public class LCh
    {
        public LCh(double l, double c, double h)
        {
            L = l;
            C = c;
            H = h;
        }

        public double L { get; }
        public double C { get; }
        /// <summary>Hue angle in degrees, 0 to 360.</summary>
        public double H { get; }
    }

    public class XYZLAB
    {
        public XYZLAB() : this(0, 0, 0, 0, 0, 0)
        {
        }

        public XYZLAB(XYZ xyz, Lab lab)
        {
            XYZ = xyz;
            LAB = lab;
        }

        public XYZLAB(double x, double y, double z, double l, double a, double b) : this(new XYZ(x, y, z), new Lab(l, a, b))
        {
        }

        public XYZ XYZ { get; }
        public Lab LAB { get; }
    }

    /// <summary>
    /// Colour-difference formulas. The order matches the palette-search setting that is cast to it
    /// (DE, DEcmc, DE94).
    /// </summary>
    public enum EDeltaEType
    {
        DE = 0,
        DEcmc = 1,
        DE94 = 2,
        DE2000 = 3
    }

    /// <summary>
    /// Illuminant and observer (2° = CIE 1931, 10° = CIE 1964). D50_2 is 7, as the drivers note
    /// ("Observer 2 == D50, EIllumObs == 7").
    /// </summary>
    public enum EIllumObs
    {
        A2 = 0,
        A10 = 1,
        C2 = 2,
        C10 = 3,
        D65_2 = 4,
        D65_10 = 5,
        D50_10 = 6,
        D50_2 = 7,
        D55_2 = 8,
        D55_10 = 9,
        D75_2 = 10,
        D75_10 = 11,
        F2_2 = 12,
        F2_10 = 13,
        F7_2 = 14,
        F7_10 = 15,
        F10_2 = 16,
        F10_10 = 17,
        F11_2 = 18,
        F11_10 = 19,
        F12_2 = 20,
        F12_10 = 21
    }

    /// <summary>
    /// Measuring geometry. The values are the stored customer-file reflectance type codes (0 none, 1 X-Rite
    /// sphere included, 2 0/45, 3 Colorgen sphere included, 4 DataColor sphere, 5 X-Rite sphere excluded,
    /// 6 Colorgen sphere excluded). Spec_45_45 is 45/45 data (CustomerFilesHelper); it has no code of its own
    /// and shares 5.
    /// </summary>
    public enum EGeometry
    {
        None = 0,
        GeometrySphereIncluded = 1,
        Geometry045 = 2,
        GeometrySphereColorgen = 3,
        GeometryDataColor = 4,
        GeometrySphereExcluded = 5,
        GeometrySphereColorgenExcluded = 6,

        Spec_45_45 = GeometrySphereExcluded
    }
}
