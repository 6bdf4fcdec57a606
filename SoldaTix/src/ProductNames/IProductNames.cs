using System.Collections.Generic;
using SoldaTix.Utility;

namespace SoldaTix.ProductNames
{
    /// <summary>
    /// Two-way lookup between a product's menu selections and its product name.
    /// </summary>
    public interface IProductNames
    {
        string GetProductNameFor(IList<string> optionSelections);

        IList<string> GetSelectionsForProductName(string productName);

        int NumberProductNames { get; }

        IList<string> GetAllProductNames();

        IList<string> GetAllEnabledProductNames(IList<string> disabledProducts);
    }

    public interface IProductNameFactory
    {
        IProductNames LoadProductNames(IDatabase database);

        IProductNames CreateEmptyProductNames();
    }

    /// <summary>
    /// Writes ProductNames.xml for a database that has none.
    /// </summary>
    public interface IProductNameGenerator
    {
        void GenerateProductNamesFile(IDatabase database);
    }

    public delegate IFileUtils CreateFileUtilsDelegate();

    public delegate System.Xml.Linq.XDocument LoadXMLDocumentDelegate(string fileNamePath);
}
