/*
 * Identifies a base by name, display name and integer number.
 */
namespace SoldaTix.Paint
{
    public interface IBase
    {
        string Name { get; }

        string DisplayName { get; }

        int BaseNumber { get; }
    }
}
