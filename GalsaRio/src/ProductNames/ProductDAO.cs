/*
 * Declares product option storage. IProductNamesCollector only accepts options per product name,
 * while IProductNamesSQL extends it with loading, SQL updates and export as XML or CSV text.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Xml.Serialization;
using log4net;
using SoldaTix.ProductNames;
using GalsaRio.ProductNames;

namespace GalsaRio.ProductNames
{
    public interface IProductNamesCollector
    {
        /// <summary>
        /// IFormulaSqlAdderSchema2.AddFormulas asks for only this narrow interface, while
        /// IFormulaSqlAdder.AddFormulas needs the full IProductNamesSQL.
        /// </summary>
        void AddProductOption(List<string> options, string productName);
    }
    public interface IProductNamesSQL: IProductNamesCollector
    {
        List<SoldaTix.ProductOptions.ProductOptions> LoadFromSQL();
        string SaveAsXML(IList<SoldaTix.ProductOptions.ProductOptions> productOptions, bool option2IsProductName);
        /// <summary>
        /// Overload without an explicit options list; both return the XML as a string.
        /// </summary>
        string SaveAsXML(bool option2IsProductName);
        string SaveAsCSV();
        bool UpdateSQLProducts(List<SoldaTix.ProductOptions.ProductOptions> products);
        List<SoldaTix.ProductOptions.ProductOptions> LoadFromDatabase();
    }
}
