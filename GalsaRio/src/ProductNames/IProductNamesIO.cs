using System.Collections.Generic;

namespace GalsaRio.ProductNames
{
    /// <summary>
    /// Reads and writes a database's product names with their menu options (ProductNames.xml, CSV).
    /// </summary>
    public interface IProductNamesIO
    {
        List<SoldaTix.ProductOptions.ProductOptions> Load(bool isGetFromSQL);
        List<SoldaTix.ProductOptions.ProductOptions> Reset();
        string SaveAsXML(bool option2IsProductName);
        string SaveAsCSV();
    }
}
