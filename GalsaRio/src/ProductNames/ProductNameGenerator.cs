using SoldaTix;
using SoldaTix.ProductNames;
using GalsaRio.MelbeZa;

namespace GalsaRio.ProductNames
{
    /// <summary>
    /// Writes ProductNames.xml beside a formula book that has none, from the product lines the book
    /// itself holds.
    /// </summary>
    public class ProductNameGenerator : IProductNameGenerator
    {
        private readonly FormulaBookProductNamesIOFactory _productNamesIOFactory;

        public ProductNameGenerator(EFormulaBookSchema formulaBookSchema, EApplicationType applicationType)
        {
            _productNamesIOFactory = new FormulaBookProductNamesIOFactory(formulaBookSchema, applicationType);
        }

        /// <summary>
        /// When set, a product line's second option is written as its product name.
        /// </summary>
        public bool UseOption { get; set; }

        public void GenerateProductNamesFile(IDatabase database)
        {
            var productNames = _productNamesIOFactory.CreateSQLProductNames(database.Path);
            productNames.SaveAsXML(productNames.LoadFromDatabase(), UseOption);
        }
    }
}
