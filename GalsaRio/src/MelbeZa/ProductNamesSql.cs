/*
 * Maps between lists of up to four option values and product names, and lists the product names,
 * by querying SQL Server tables that join formula books to formulas to product lines. Each member
 * opens its own connection from the injected database for the configured application type and
 * disposes it before returning, so no connection state is shared between calls. GetProductNameFor
 * narrows its lookup to the formula book whose name and part match the injected database. The
 * other queries only require a product line to be reachable through some formula and formula book.
 * ProductNamesSqlFactory builds either this implementation or ProductNamesSqlSchema2.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SoldaTix;
using System.Data.SqlClient;
using SoldaTix.ProductNames;
using GalsaRio;

namespace GalsaRio.MelbeZa
{
    /// <summary>
    /// SQL Implementation
    /// </summary>
    class ProductNamesSQL : IProductNames

    {
        /// <summary>
        /// Source of new SQL connections, and of the name and part that pick this database's
        /// formula book in GetProductNameFor.
        /// </summary>
        private readonly IDatabase _database;
        /// <summary>
        /// Passed to every CreateNewSqlConnection call and not otherwise read by this class.
        /// </summary>
        private readonly EApplicationType _applicationType;

        public ProductNamesSQL(IDatabase database, EApplicationType applicationType)
        {
            _database = database;
            _applicationType = applicationType;
        }
        /// <summary>
        /// Returns the product name of the product line whose leading option columns equal the
        /// selections in order, within this database's formula book. An empty list returns an empty
        /// string without touching the database. When no row matches, ExecuteScalar yields null and
        /// so does this method.
        /// </summary>
        public string GetProductNameFor(IList<string> optionSelections)
        {
            if (optionSelections.Count == 0)
            {
                return "";
            }
            else
            {
                // The base query always filters on Option1, and the WHERE clause then gains one
                // equality per further selection.
                string query = "Select ProductName from " +
                               "FORMULABOOK INNER JOIN " +
                               "FORMULAS ON FORMULABOOK.FormulaBookId = FORMULAS.FormulaBookId INNER JOIN " +
                               "PRODUCTLINES ON FORMULAS.ProductLineId = PRODUCTLINES.ProductLineId " +
                               "Where  FORMULABOOK.FormulaBookId = @fbid " +
                               "And Option1 = @option1 ";


                // Example: three selections add the Option2 and Option3 clauses but not Option4,
                // so a product line matches on its first three options whatever its Option4 holds.
                // Selections beyond the fourth never add a clause.
                if (optionSelections.Count >= 2)
                {
                    query += "And Option2 = @option2 ";
                }
                if (optionSelections.Count >= 3)
                {
                    query += "And Option3 = @option3 ";
                }
                if (optionSelections.Count >= 4)
                {
                    query += "And Option4 = @option4 ";
                }


                // The formula book lookup below shares this open connection, so the id is resolved
                // in the same session just before the main query runs.
                using (SqlConnection conn = _database.CreateNewSqlConnection(_applicationType))
                {
                    conn.Open();

                    using (SqlCommand cmd = new SqlCommand(query, conn))
                    {
                        // The formula book is this database's, found by its name and part.
                        using (SqlCommand fbCmd = new SqlCommand("Select FormulaBookId from FormulaBook where FormulaBookName = @name and FormulaBookPart = @part", conn))
                        {
                            fbCmd.Parameters.AddWithValue("name", _database.Name);
                            fbCmd.Parameters.AddWithValue("part", _database.Part);
                            // ExecuteScalar returns null when no formula book row matches, and the
                            // coalesce keeps a non-null value bound to @fbid.
                            cmd.Parameters.AddWithValue("fbid", fbCmd.ExecuteScalar() ?? Guid.Empty);
                        }
                        // Binds option1 to optionN from the list in order, capped at four to match
                        // the clauses added above. With five selections the fifth is ignored, not
                        // rejected.
                        for (int i = 0; i < Math.Min(optionSelections.Count, 4); i++)
                        {
                            cmd.Parameters.AddWithValue("option" + (i + 1), optionSelections[i]);
                        }
                        // ExecuteScalar takes the first column of the first result row. The query
                        // has no ORDER BY, so when several product lines match, the server decides
                        // which name comes back.
                        return (String)cmd.ExecuteScalar();
                    }
                }
            }
        }

        /// <summary>
        /// Reverse of GetProductNameFor: returns the option values of a product line with the given
        /// name, in column order, from the first row of the DISTINCT result only. The name is
        /// matched across all formula books, not just this database's.
        /// </summary>
        public IList<string> GetSelectionsForProductName(string productName)
        {
            var selections = new List<string>();

            using (SqlConnection conn = _database.CreateNewSqlConnection(_applicationType))
            {
                conn.Open();

                using (SqlCommand cmd = new SqlCommand("SELECT DISTINCT " +
                                                       "PRODUCTLINES.Option1, " +
                                                       "PRODUCTLINES.Option2, " +
                                                       "PRODUCTLINES.Option3, " +
                                                       "PRODUCTLINES.Option4 " +
                                                       "FROM            FORMULABOOK INNER JOIN " +
                                                       "FORMULAS ON FORMULABOOK.FormulaBookId = FORMULAS.FormulaBookId INNER JOIN " +
                                                       "PRODUCTLINES ON FORMULAS.ProductLineId = PRODUCTLINES.ProductLineId " +
                                                       "WHERE  " +
                                                       "(PRODUCTLINES.ProductName = @productName)", conn))
                {
                    cmd.Parameters.AddWithValue("productName", productName);
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        reader.Read();
                        selections.Add(reader.GetString(0));
                        // Option1 is added unconditionally, while Option2 to Option4 are added
                        // only when not NULL. For example, Option1 "A", Option2 "B" and the rest
                        // NULL gives ["A", "B"].
                        if (!reader.IsDBNull(1))
                        {
                            selections.Add(reader.GetString(1));
                        }
                        if (!reader.IsDBNull(2))
                        {
                            selections.Add(reader.GetString(2));
                        }
                        if (!reader.IsDBNull(3))
                        {
                            selections.Add(reader.GetString(3));
                        }


                    }
                }
            }
            return selections;
        }

        /// <summary>
        /// Counts distinct product names among product lines that are reachable through at least
        /// one formula and formula book, since the inner joins drop product lines with no formula.
        /// The count is not limited to this database's formula book, and each read runs a fresh
        /// query.
        /// </summary>
        public int NumberProductNames
        {
            get
            {
                using (SqlConnection conn = _database.CreateNewSqlConnection(_applicationType))
                {
                    conn.Open();

                    using (SqlCommand cmd = new SqlCommand("SELECT        COUNT(DISTINCT PRODUCTLINES.ProductName) AS NumberOfProducts " +
                                                           "FROM            PRODUCTLINES INNER JOIN " +
                                                           "FORMULAS ON PRODUCTLINES.ProductLineId = FORMULAS.ProductLineId INNER JOIN " +
                                                           "FORMULABOOK ON FORMULAS.FormulaBookId = FORMULABOOK.FormulaBookId ", conn))
                    {
                        // COUNT returns an int in SQL Server, so the boxed scalar unboxes directly
                        // to int.
                        return (int)cmd.ExecuteScalar();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the same set of names that NumberProductNames counts, sorted by name and wrapped
        /// as a read-only list so callers cannot add or remove entries.
        /// </summary>
        public IList<string> GetAllProductNames()
        {
            var list = new List<string>();

            using (SqlConnection conn = _database.CreateNewSqlConnection(_applicationType))
            {
                conn.Open();

                using (var cmd = new SqlCommand("SELECT DISTINCT " +
                                                "PRODUCTLINES.ProductName " +
                                                "FROM            PRODUCTLINES INNER JOIN " +
                                                "FORMULAS ON PRODUCTLINES.ProductLineId = FORMULAS.ProductLineId INNER JOIN " +
                                                "FORMULABOOK ON FORMULAS.FormulaBookId = FORMULABOOK.FormulaBookId " +
                                                "ORDER BY PRODUCTLINES.ProductName ", conn))
                {
                    cmd.CommandType = CommandType.Text;
                    // Timeout in seconds, for this command only.
                    cmd.CommandTimeout = 90;

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            list.Add(reader.GetString(0));
                        }
                    }
                }
            }
            return list.AsReadOnly();
        }

        /// <summary>
        /// Runs the full query again and keeps the names that disabledProducts.Contains rejects,
        /// preserving the sorted order. The result is a new mutable list, not the read-only
        /// wrapper.
        /// </summary>
        public IList<string> GetAllEnabledProductNames(IList<string> disabledProducts)
        {
            return GetAllProductNames().Where(p => !disabledProducts.Contains(p)).ToList();
        }

    }
}

namespace GalsaRio.MelbeZa
{
    /// <summary>
    /// Chooses between the two SQL-backed IProductNames implementations by method. Both methods are
    /// virtual, so a subclass can return other implementations.
    /// </summary>
    public class ProductNamesSqlFactory
    {
        /// <summary>
        /// Returns the implementation that joins formula books, formulas and product lines.
        /// </summary>
        public virtual SoldaTix.ProductNames.IProductNames CreateProductNamesSchema1(IDatabase database, EApplicationType applicationType)
        {
            return new ProductNamesSQL(database, applicationType);
        }

        /// <summary>
        /// Returns the implementation that reads ProductLines alone.
        /// </summary>
        public virtual IProductNames CreateProductNamesSchema2(IDatabase database, EApplicationType applicationType)
        {
            return new ProductNamesSqlSchema2(database, applicationType);
        }
    }
}
