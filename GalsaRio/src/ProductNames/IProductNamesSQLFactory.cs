/*
 * Builds SQL and IO product-name objects from a path and exposes its EApplicationType.
 */
using SoldaTix;
using SoldaTix.ProductNames;

namespace GalsaRio.ProductNames
{
    public interface IProductNamesSQLFactory
    {
        IProductNamesSQL CreateSQLProductNames(string path);
        IProductNamesIO Create(string path);
        EApplicationType ApplicationType { get; }
    }
}
