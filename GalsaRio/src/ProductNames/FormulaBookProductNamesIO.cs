using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using RaimaNet.Dao;
using SoldaTix;
using SoldaTix.DatabaseUtils;
using SoldaTix.Linking;
using EvreRo.Dao;
using GalsaRio.MelbeZa;

namespace GalsaRio.ProductNames
{
    /// <summary>
    /// The product names of the formula book in one folder: read from the book's product lines
    /// (Raima files or its SQL database, by schema), collected while a book is written, and saved as
    /// ProductNames.xml or CSV.
    /// </summary>
    public class FormulaBookProductNamesIO : ProductNamesIO, IProductNamesSQL
    {
        private readonly EFormulaBookSchema _formulaBookSchema;
        private readonly EApplicationType _applicationType;
        private NameDat _nameDat;

        public FormulaBookProductNamesIO(string databasePath, EFormulaBookSchema formulaBookSchema, EApplicationType applicationType) : base(databasePath)
        {
            _formulaBookSchema = formulaBookSchema;
            _applicationType = applicationType;
        }

        /// <summary>
        /// The book's name, part and version, from the name.dat in its folder.
        /// </summary>
        private NameDat NameDat => _nameDat ?? (_nameDat = new NameDat(DatabasePath));

        public override string PartNumber => NameDat.PartNumber;
        public override string Name => NameDat.Name;
        public override string Version => NameDat.Version;
        public override string FileType => _formulaBookSchema.ToString();

        /// <summary>
        /// Keeps each product once, with the options of its first product line.
        /// </summary>
        public void AddProductOption(List<string> options, string productName)
        {
            AddTo(ProductOptions, options, productName);
        }

        public override List<SoldaTix.ProductOptions.ProductOptions> LoadFromDatabase()
        {
            if (_formulaBookSchema != EFormulaBookSchema.Raima)
            {
                return LoadFromSQL();
            }
            var database = new Database(Name, DatabasePath, PartNumber, Version, EDatabaseType.FormulaBook, null);
            return new RaimaDao(new Linker(), new MRConfigDao()).GetMenuSelectionsForDatabase(database)
                .Select(s => new SoldaTix.ProductOptions.ProductOptions(s.Option1, s.Option2, s.Option3, null, s.Option3 ?? s.Option2 ?? s.Option1))
                .ToList();
        }

        /// <summary>
        /// One entry per distinct product name of the book's SQL database, with its options; an
        /// empty list when the database has no product lines yet, or is not there yet (a Raima book
        /// that SqlSchemaUpdater is about to convert).
        /// </summary>
        public List<SoldaTix.ProductOptions.ProductOptions> LoadFromSQL()
        {
            var productOptions = new List<SoldaTix.ProductOptions.ProductOptions>();
            if (!DatabaseUtility.IsDatabaseAttached(SqlConnectionProvider.GetConnectionString(_applicationType), DatabaseUtility.GetDatabaseNameFromPartNumber(PartNumber)))
            {
                return productOptions;
            }
            using (var connection = new SqlConnection(ConnectionString))
            {
                connection.Open();
                using (var command = new SqlCommand("SELECT DISTINCT Option1, Option2, Option3, Option4, ProductName FROM PRODUCTLINES ORDER BY ProductName", connection))
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var options = Enumerable.Range(0, 4).Select(i => reader.IsDBNull(i) ? null : reader.GetString(i)).ToList();
                        AddTo(productOptions, options, reader.IsDBNull(4) ? null : reader.GetString(4));
                    }
                }
            }
            return productOptions;
        }

        /// <summary>
        /// Writes each product's name onto the product lines with its options; true when every
        /// product matched a product line.
        /// </summary>
        public bool UpdateSQLProducts(List<SoldaTix.ProductOptions.ProductOptions> products)
        {
            var allWritten = true;
            using (var connection = new SqlConnection(ConnectionString))
            {
                connection.Open();
                foreach (var product in products)
                {
                    using (var command = new SqlCommand("UPDATE PRODUCTLINES SET ProductName = @ProductName WHERE Option1 = @Option1" +
                                                        " AND (Option2 = @Option2 OR (Option2 IS NULL AND @Option2 IS NULL))" +
                                                        " AND (Option3 = @Option3 OR (Option3 IS NULL AND @Option3 IS NULL))", connection))
                    {
                        command.Parameters.AddWithValue("@ProductName", product.ProductName);
                        command.Parameters.AddWithValue("@Option1", (object)product.Option1 ?? DBNull.Value);
                        command.Parameters.AddWithValue("@Option2", string.IsNullOrEmpty(product.Option2) ? DBNull.Value : (object)product.Option2);
                        command.Parameters.AddWithValue("@Option3", string.IsNullOrEmpty(product.Option3) ? DBNull.Value : (object)product.Option3);
                        allWritten &= command.ExecuteNonQuery() > 0;
                    }
                }
            }
            ProductOptions = products;
            return allWritten;
        }

        private string ConnectionString => SqlConnectionProvider.GetConnectionStringForDatabase(_applicationType, DatabaseUtility.GetDatabaseNameFromPartNumber(PartNumber));

        private static void AddTo(List<SoldaTix.ProductOptions.ProductOptions> productOptions, IList<string> options, string productName)
        {
            if (productOptions.All(p => p.ProductName != productName))
            {
                productOptions.Add(new SoldaTix.ProductOptions.ProductOptions(options.ElementAtOrDefault(0), options.ElementAtOrDefault(1), options.ElementAtOrDefault(2), options.ElementAtOrDefault(3), productName));
            }
        }
    }
}
