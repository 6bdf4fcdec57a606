/*
 * A two-value choice between specular-included and specular-excluded geometry.
 */
namespace EvreRo.Cxf3
{
    public enum GeometryChoice
    {
        Specular_Included,
        Specular_Excluded
    }
}
