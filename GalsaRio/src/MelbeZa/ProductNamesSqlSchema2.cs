/*
 * Implements the same product name lookups against ProductLines alone, with no formula book join
 * or filter, so every product line in the database counts. Lookups by options pick one of four
 * fixed parameterized queries by the number of selections, each run in its own helper, and reject
 * more than four selections with an exception. Each call opens and disposes its own connection
 * from the injected database for the configured application type. No state beyond the two
 * constructor arguments is kept. When nothing matches, name lookups return an empty string and
 * option lookups return an empty list, rather than null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SoldaTix;
using SoldaTix.ProductNames;
using System.Data.SqlClient;
using GalsaRio;

namespace GalsaRio.MelbeZa
{
    public class ProductNamesSqlSchema2 : IProductNames
    {
        /// <summary>
        /// Supplies connections only; its name and part are not read by this class.
        /// </summary>
        private readonly IDatabase _database;
        private readonly EApplicationType _applicationType;

        /// <summary>
        /// Each query constrains exactly as many leading option columns as the selections it
        /// serves, and each helper method pairs one query with that many parameters.
        /// </summary>
        private const string QuerySelectOneOptionProductName = "SELECT ProductName from ProductLines where Option1 = @Option1 ";
        private const string QuerySelectTwoOptionProductName = "SELECT ProductName from ProductLines where Option1 = @Option1 AND Option2 = @Option2 ";
        private const string QuerySelectThreeOptionProductName = "SELECT ProductName from ProductLines where Option1 = @Option1 AND Option2 = @Option2 AND Option3 = @Option3 ";
        private const string QuerySelectFourOptionProductName = "SELECT ProductName from ProductLines where Option1 = @Option1 AND Option2 = @Option2 AND Option3 = @Option3 AND Option4 = @Option4";
        /// <summary>
        /// DISTINCT collapses duplicate option tuples for the same name, but
        /// GetSelectionsForProductName reads only the first row.
        /// </summary>
        private const string QuerySelectOptionsForProductName = "Select distinct Option1, Option2, Option3, Option4 from ProductLines where ProductName = @ProductName";

        public ProductNamesSqlSchema2(IDatabase database, EApplicationType applicationType)
        {
            _database = database;
            _applicationType = applicationType;
        }

        /// <summary>
        /// Dispatches on list size. Zero returns an empty string without a query, one to four run
        /// the matching query, and anything larger throws ApplicationException. ProductNamesSQL
        /// instead ignores selections past the fourth.
        /// </summary>
        public string GetProductNameFor(IList<string> optionSelections)
        {
            if (optionSelections.Count == 0)
            {
                return "";
            }

            // Example: ["Red", "Large"] has Count 2, so GetProductNameForTwoOptions matches on
            // Option1 and Option2 and leaves Option3 and Option4 unconstrained.
            switch (optionSelections.Count)
            {
                case 1:
                    return GetProductNameForOneOption(optionSelections);
                case 2:
                    return GetProductNameForTwoOptions(optionSelections);
                case 3:
                    return GetProductNameForThreeOptions(optionSelections);
                case 4:
                    return GetProductNameForFourOptions(optionSelections);
                default:
                    throw new ApplicationException(string.Format("There is an invalid number of Option selections [{0}] for retrieving a ProductName",optionSelections.Count));
            }
        }

        /// <summary>
        /// ExecuteScalar gives the first column of the first matching row, or null when none match.
        /// Null falls through to the empty string returned after the using blocks end.
        /// </summary>
        private string GetProductNameForOneOption(IList<string> optionSelections)
        {
            using (SqlConnection conn = _database.CreateNewSqlConnection(_applicationType))
            {
                conn.Open();

                using (SqlCommand cmd = new SqlCommand(QuerySelectOneOptionProductName, conn))
                {
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@Option1", optionSelections[0]);
                    var strReturnValue = cmd.ExecuteScalar();
                    if (strReturnValue != null)
                    {
                        return (String)strReturnValue;
                    }
                }
                // Reached only when no row matched. The using statement also closes the connection
                // on the early return path.
                conn.Close();
            }
            return "";
        }

        /// <summary>
        /// Same pattern as the one-option helper, with Option2 also bound and constrained.
        /// </summary>
        private string GetProductNameForTwoOptions(IList<string> optionSelections)
        {
            using (SqlConnection conn = _database.CreateNewSqlConnection(_applicationType))
            {
                conn.Open();

                using (SqlCommand cmd = new SqlCommand(QuerySelectTwoOptionProductName, conn))
                {
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@Option1", optionSelections[0]);
                    cmd.Parameters.AddWithValue("@Option2", optionSelections[1]);
                    var strReturnValue = cmd.ExecuteScalar();
                    if (strReturnValue != null)
                    {
                        return (String)strReturnValue;
                    }
                }
                conn.Close();
            }
            return "";
        }

        /// <summary>
        /// Same pattern, binding and constraining Option1 to Option3.
        /// </summary>
        private string GetProductNameForThreeOptions(IList<string> optionSelections)
        {
            using (SqlConnection conn = _database.CreateNewSqlConnection(_applicationType))
            {
                conn.Open();

                using (SqlCommand cmd = new SqlCommand(QuerySelectThreeOptionProductName, conn))
                {
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@Option1", optionSelections[0]);
                    cmd.Parameters.AddWithValue("@Option2", optionSelections[1]);
                    cmd.Parameters.AddWithValue("@Option3", optionSelections[2]);
                    var strReturnValue = cmd.ExecuteScalar();
                    if (strReturnValue != null)
                    {
                        return (String)strReturnValue;
                    }
                }
                conn.Close();
            }
            return "";
        }

        /// <summary>
        /// Same pattern, binding all four option columns.
        /// </summary>
        private string GetProductNameForFourOptions(IList<string> optionSelections)
        {
            using (SqlConnection conn = _database.CreateNewSqlConnection(_applicationType))
            {
                conn.Open();

                using (SqlCommand cmd = new SqlCommand(QuerySelectFourOptionProductName, conn))
                {
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@Option1", optionSelections[0]);
                    cmd.Parameters.AddWithValue("@Option2", optionSelections[1]);
                    cmd.Parameters.AddWithValue("@Option3", optionSelections[2]);
                    cmd.Parameters.AddWithValue("@Option4", optionSelections[3]);
                    // Several matching rows still give one name. The query has no ORDER BY, so
                    // which name comes back is not fixed.
                    var strReturnValue = cmd.ExecuteScalar();
                    if (strReturnValue != null)
                    {
                        return (String)strReturnValue;
                    }
                }
                conn.Close();
            }
            return "";
        }

        /// <summary>
        /// Returns the non-NULL option values of the first row found for the name, in column order.
        /// When the name is unknown, reader.Read() is false and the list stays empty.
        /// </summary>
        public IList<string> GetSelectionsForProductName(string productName)
        {
            var selections = new List<string>();

            using (SqlConnection conn = _database.CreateNewSqlConnection(_applicationType))
            {
                conn.Open();

                using (SqlCommand cmd = new SqlCommand(QuerySelectOptionsForProductName, conn))
                {
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@ProductName", productName);
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            // Every column is null-checked, so NULL columns are skipped rather
                            // than kept as placeholders. For example, Option1 "A", Option2 NULL
                            // and Option3 "C" yields ["A", "C"].
                            if (!reader.IsDBNull(0))
                            {
                                selections.Add(reader.GetString(0));
                            }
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
            }
            return selections;
        }

        /// <summary>
        /// Counts distinct product names over all of ProductLines; COUNT(DISTINCT ...) leaves NULL
        /// names out. Each read runs a new query.
        /// </summary>
        public int NumberProductNames
        {
            get
            {
                using (SqlConnection conn = _database.CreateNewSqlConnection(_applicationType))
                {
                    conn.Open();

                    using (SqlCommand cmd = new SqlCommand("Select count(distinct  ProductName) as NumberOfProducts from ProductLines", conn))
                    {
                        // COUNT yields an int, so the scalar unboxes straight to int.
                        return (int)cmd.ExecuteScalar();
                    }
                }
            }
        }

        /// <summary>
        /// Returns every distinct name in ascending order as a mutable List. ProductNamesSQL
        /// returns a read-only wrapper instead.
        /// </summary>
        public IList<string> GetAllProductNames()
        {
            var list = new List<string>();

            using (SqlConnection conn = _database.CreateNewSqlConnection(_applicationType))
            {
                conn.Open();

                using (var cmd = new SqlCommand("Select distinct ProductName from ProductLines order by ProductName", conn))
                {
                    cmd.CommandType = CommandType.Text;
                    // Seconds allowed for this query before it times out.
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
            return list;
        }

        /// <summary>
        /// Queries all names again and drops those that disabledProducts.Contains finds, keeping
        /// the sorted order. Disabled names that are missing from the database have no effect.
        /// </summary>
        public IList<string> GetAllEnabledProductNames(IList<string> disabledProducts)
        {
            return GetAllProductNames().Where(p => !disabledProducts.Contains(p)).ToList();
        }

    }
}
