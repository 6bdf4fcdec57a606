/*
 * Lists two add modes, Minimum and Fixed.
 */
namespace SoldaTix.Paint
{
    public enum EAddMode
    {
        Minimum,

        Fixed
    }
}
