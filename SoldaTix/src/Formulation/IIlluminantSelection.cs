/*
 * Holds an illuminant choice together with a flag for automatic illuminant selection.
 */
namespace SoldaTix.Formulation
{
    public interface IIlluminantSelection
    {
        bool AutoIlluminantSelect { get; }

        EMelbezaIlluminant Illuminant { get; }
    }
}
