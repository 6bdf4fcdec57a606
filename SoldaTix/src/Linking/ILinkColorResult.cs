/*
 * Holds the id, name and link-to number strings of one linked color.
 */
namespace SoldaTix.Linking
{
    public interface ILinkColorResult
    {
        string ID { get; }

        string Name { get; }

        string LinkToNumber { get; }
    }
}
