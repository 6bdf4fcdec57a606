/*
 * Lists two formulation kinds: a color match and a correction.
 */
namespace SoldaTix.Formulation
{
    public enum EFormulationType
    {
        ColorMatch,
        Correction
    }
}
