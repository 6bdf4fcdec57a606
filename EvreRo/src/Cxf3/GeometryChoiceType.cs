/*
 * Six geometry kinds, numbered 0 to 5; choice_not_set is 5.
 */
namespace EvreRo.Cxf3
{
    public enum GeometryChoiceType
    {
        EmissiveMode,
        SphereGeometry,
        SingleAngle,
        UnknownGeometry,
        MultiAngle,
        choice_not_set
    }
}
