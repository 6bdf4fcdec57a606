/*
 * Reports a product link: the source and linked product names and the linked database part number.
 */
namespace SoldaTix.ProductLinks
{
    public interface ILinkProductResult
    {
        string LinkedDatabasePartNumber { get; }

        string SourceProductName { get; }

        string LinkedProductName { get; }
    }
}
