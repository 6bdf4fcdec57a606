/*
 * Holds one immutable CIELab reading, with its L, A and B values and the id string of the color
 * specification it refers to.
 */
namespace EvreRo.Cxf3
{
    public class Cxf3ColorCIELab
    {
        public double L { get; private set; }
        public double A { get; private set; }
        public double B { get; private set; }
        public string ColorSpecificationId { get; private set; }

        public Cxf3ColorCIELab(double l, double a, double b, string colorSpecificationId)
        {
            L = l;
            A = a;
            B = b;
            ColorSpecificationId = colorSpecificationId;
        }
    }
}
