using SoldaTix;
using GalsaRio.MelbeZa;

namespace GalsaRio.ProductNames
{
    /// <summary>
    /// Creates the product names reader/writer of the formula book in a folder, for the formula book
    /// schema the application uses.
    /// </summary>
    public class FormulaBookProductNamesIOFactory : IProductNamesSQLFactory
    {
        private readonly EFormulaBookSchema _formulaBookSchema;

        public FormulaBookProductNamesIOFactory(EFormulaBookSchema formulaBookSchema, EApplicationType applicationType)
        {
            _formulaBookSchema = formulaBookSchema;
            ApplicationType = applicationType;
        }

        public EApplicationType ApplicationType { get; }

        public IProductNamesSQL CreateSQLProductNames(string path)
        {
            return new FormulaBookProductNamesIO(path, _formulaBookSchema, ApplicationType);
        }

        public IProductNamesIO Create(string path)
        {
            return new FormulaBookProductNamesIO(path, _formulaBookSchema, ApplicationType);
        }
    }
}
