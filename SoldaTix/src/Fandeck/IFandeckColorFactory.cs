/*
 * Declares a factory that builds a fandeck color from name, number, index, native geometry and
 * three float reflectance arrays.
 */
namespace SoldaTix.Fandeck
{
    using ColorLibWrapper.ColorSpace;

    public interface IFandeckColorFactory
    {
        FandeckColor CreateFandeckColor(string name, string number, int index, EGeometry nativeGeometry, float[] refls045, float[] reflsSphereIncluded, float[] reflsSphereColorgen);
    }
}
