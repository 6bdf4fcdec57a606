/*
 * Declares a pigment name with its color held as a Color and as an ARGB string.
 */
namespace SoldaTix
{
    using System.Drawing;

    public interface IPigment
    {
        string PigmentName { get; set; }

        Color RGB { get; set; }

        string ARGB { get; set; }

        bool IsColorSquareVisible { get; set; }
    }
}
