/*
 * Lists three base kinds for formulation: opaque, clear and colored.
 */
namespace SoldaTix.Formulation
{
    public enum EFormulationBaseType
    {
        Opaque,
        Clear,
        Colored
    }
}
