/*
 * Formula book schema kinds, returned by IDaoFactory.GetFormulaBookSchema.
 */
namespace GalsaRio.MelbeZa
{
    public enum EFormulaBookSchema
    {
        Raima = 0,
        Version1 = 1,
        Version2 = 2,
    }
}
