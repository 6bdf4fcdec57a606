/*
 * Three readers share the IBaseBarcodeReader interface, and a factory builds them.
 * BaseBarcodeReader answers lookups from an XML tree of BaseSelect elements, each holding Barcode
 * children per can size. BaseBarcodeSQLReader queries the UPC tables of a paint line database and
 * keeps a selected set name that ReloadReaderForSelectedBarcode can change between lookups.
 * NullBaseBarcodeReader returns empty results for every call. An unmatched lookup yields an empty
 * string in all three readers.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Xml.Linq;
using log4net;
using SoldaTix;
using SoldaTix.BaseBarcode;
using SoldaTix.DatabaseUtils;
using SoldaTix.Paint;
using SoldaTix.Utility;
using GalsaRio.MelbeZa;
using EvreRo.Properties;

namespace EvreRo.BaseBarcode
{
    public class BaseBarcodeReader :IBaseBarcodeReader
    {
        /// <summary>
        /// Parsed once in the constructor and only read afterwards; every lookup walks this tree.
        /// </summary>
        private XDocument XmlDoc { get; set; }

        public BaseBarcodeReader(string xmlStr)
        {
            XmlDoc = XDocument.Parse(xmlStr);
        }

        public string GetBarcodeFor(IList<string> productSelections, String baseType, Int32 canSize,
            Boolean anySet = false)
        {
            // The lookup needs at least three entries. A shorter list returns "" as no match.
            if ((productSelections == null) || (productSelections.Count < 3))
            {
                return "";
            }
            try
            {
                if (XmlDoc.Root != null)
                {
                    // The three selections map in order to UseType, Sheen and Product, and all
                    // four attributes must match exactly; a missing attribute reads as null.
                    var baseSelects = from b in XmlDoc.Root.Elements("BaseSelect")
                        where (string) b.Attribute("UseType") == productSelections[0] &&
                              (string) b.Attribute("Sheen") == productSelections[1] &&
                              (string) b.Attribute("Product") == productSelections[2] &&
                              (string) b.Attribute("Base") == baseType
                        select b;
                    if (!baseSelects.Any())
                        return ""; // base selection not found

                    // Only the first matching BaseSelect is searched. Can sizes are compared as
                    // text, so canSize 2 matches Cansize="2", which is the form BaseBarcodeWriter
                    // produces from CanSizeIndex.
                    var barCodesForCanSize = from bc in baseSelects.First().Elements("Barcode")
                        where (string) bc.Attribute("Cansize") == canSize.ToString()
                        select bc;
                    if (!barCodesForCanSize.Any())
                        return ""; // can size not found

                    var barcodeValue = barCodesForCanSize.First();
                    return barcodeValue == null ? "" : barcodeValue.Value;
                }
                else
                    return "";
            }
            catch (InvalidOperationException)
            {
                // An InvalidOperationException from the LINQ lookup gives the same empty-string
                // result as no match.
                return "";
            }
        }

        /// <summary>
        /// Flattens the tree into one item per Barcode element, with its parent's four attributes
        /// copied onto each item. A BaseSelect with no Barcode children adds nothing, and missing
        /// attributes become empty strings.
        /// </summary>
        public IEnumerable<BaseBarcodeSQLItem> GetBarcodes()
        {
            var barcodes = new List<BaseBarcodeSQLItem>();
            if (XmlDoc.Root != null)
                foreach (var baseSelect in XmlDoc.Root.Elements("BaseSelect"))
                {
                    var useType = GetStringValue(baseSelect.Attribute("UseType"));
                    var sheen = GetStringValue(baseSelect.Attribute("Sheen"));
                    var product = GetStringValue(baseSelect.Attribute("Product"));
                    var @base = GetStringValue(baseSelect.Attribute("Base"));

                    foreach (var barcode in baseSelect.Elements("Barcode"))
                    {
                        var cansize = GetStringValue(barcode.Attribute("Cansize"));
                        barcodes.Add(new BaseBarcodeSQLItem(useType, sheen, product, @base, cansize, barcode.Value));
                    }
                }

            return barcodes;
        }

        /// <summary>
        /// This reader keeps no set names: it returns an empty list and does not touch the
        /// database.
        /// </summary>
        public IEnumerable<string> GetBarcodeSetNamesForPaintLine(IDatabase database)
        {
            return new List<string>();
        }

        /// <summary>
        /// Nothing to reload, because the XML tree is fixed at construction.
        /// </summary>
        public void ReloadReaderForSelectedBarcode(string value)
        {
        }

        public string GetDefaultBarcodeSetName(IDatabase paintLineDb)
        {
            return "";
        }

        /// <summary>
        /// Maps a missing attribute to an empty string, so GetBarcodes stores no null attribute
        /// fields.
        /// </summary>
        private static string GetStringValue(XAttribute attribute)
        {
            if (attribute == null)
                return "";
            return attribute.Value;
        }
    }

    public class BaseBarcodeReaderFactory : IBaseBarcodeReaderFactory
    {
        public IBaseBarcodeReader CreateSQLBaseBarCodeReader(IDatabase db, string connectionString, string selectedBarCodeSet)
        {
            return new BaseBarcodeSQLReader(db, connectionString, selectedBarCodeSet);
        }

        /// <summary>
        /// Reads the whole file and parses it at once, so file and XML errors surface here rather
        /// than at lookup time.
        /// </summary>
        public IBaseBarcodeReader CreateXMLBaseBarCodeReader(string barcodeFilePath)
        {
            var xmlStr = System.IO.File.ReadAllText(barcodeFilePath);
            return new BaseBarcodeReader(xmlStr);
        }

        public IBaseBarcodeReader CreateDatBaseBarCodeReader(IPaintDatabase paintDatabase, IDatabase database, string selectedBarCodeSet)
        {
            return new BaseBarcodeDatReader(paintDatabase, database, selectedBarCodeSet);
        }
    }

    /// <summary>
    /// Reads barcodes from a paint line's SQL database. It reaches that database by replacing
    /// Catalog=Master in the connection string with the name DatabaseUtility derives from the part
    /// number. Each call that reaches the database opens and closes its own connection.
    /// </summary>
    public class BaseBarcodeSQLReader : IBaseBarcodeReader
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(BaseBarcodeDatReader));
        private readonly IDatabase _database;
        private readonly string _connectionString;
        /// <summary>
        /// ReloadReaderForSelectedBarcode replaces this value, and later lookups that are not
        /// anySet use the new name.
        /// </summary>
        private string _selectedBarCodeSet;

        public BaseBarcodeSQLReader(IDatabase database, string connectionString, string selectedBarCodeSet)
        {
            _database = database;
            _connectionString = connectionString;
            _selectedBarCodeSet = selectedBarCodeSet;
        }

        /// <summary>
        /// Connects to the database named from the given paint line's part, not the one passed to
        /// the constructor, and reads every SetName. Strings.Default is added if absent, and
        /// Strings.All once there are two or more names. Example: a UPCSET holding only "A" gives
        /// [A, Default] and then [A, Default, All]; an empty UPCSET gives just [Default].
        /// </summary>
        public IEnumerable<string> GetBarcodeSetNamesForPaintLine(IDatabase database)
        {
            List<string> results = new List<string>();
            // Replace matches only the exact text Catalog=Master; any other spelling leaves the
            // connection string unchanged.
            using (var conn = new SqlConnection(_connectionString.Replace("Catalog=Master", "Catalog=" + DatabaseUtility.GetDatabaseNameFromPartNumber(database.Part))))
            {
                conn.Open();
                using (var cmd = new SqlCommand("SELECT SetName FROM UPCSET", conn))
                {
                    using (var sqlReader = cmd.ExecuteReader())
                    {
                        while (sqlReader.Read())
                        {
                            var setName = sqlReader.GetString(sqlReader.GetOrdinal("SetName"));
                            results.Add(setName);
                        }
                    }
                }
                conn.Close();
            }
            if (!results.Contains(Strings.Default))
            {
                results.Add(Strings.Default);
            }
            if (results.Count > 1 && !results.Contains(Strings.All))
            {
                results.Add(Strings.All);
            }
            return results;
        }

        public void ReloadReaderForSelectedBarcode(string value)
        {
            _selectedBarCodeSet = value;
        }

        /// <summary>
        /// Returns the first set flagged IsDefault = 'Y', or null when none is flagged. It runs on
        /// the caller's connection, which must already be open.
        /// </summary>
        private string GetDefaultBarcodeSetName(SqlConnection sqlConnection)
        {
            string defaultBarcodeSetName = null;
            using (var cmd = new SqlCommand("SELECT SetName FROM UPCSET where IsDefault = 'Y'", sqlConnection))
            {
                using (var sqlReader = cmd.ExecuteReader())
                {
                    if (sqlReader.Read())
                    {
                        defaultBarcodeSetName = sqlReader.GetString(sqlReader.GetOrdinal("SetName"));
                    }
                }
            }

            return defaultBarcodeSetName;
        }

        /// <summary>
        /// Opens a connection through GetBarcodeSetNamesForPaintLine. That list always contains
        /// Default, so a count above one means UPCSET holds some other name and All is chosen. A
        /// table holding only Default, or nothing at all, yields Default.
        /// </summary>
        public string GetDefaultBarcodeSetName(IDatabase paintLineDb)
        {
            string selectedBarCodeSetName;
            if (GetBarcodeSetNamesForPaintLine(paintLineDb).Count() > 1)
            {
                selectedBarCodeSetName = Strings.All;
            }
            else
            {
                selectedBarCodeSetName = Strings.Default;
            }
            return selectedBarCodeSetName;
        }

        /// <summary>
        /// Runs one parameterised query filtered by base name and can size, by set name unless
        /// anySet is true, and by each non-empty selection as Option1 to Option3. All matching UPC
        /// codes are joined by newlines, with the default-set code first.
        /// </summary>
        public string GetBarcodeFor(IList<string> selections, string baseType, int canSizeIndex, bool anySet)
        {
            if (selections == null || selections.Count == 0 || String.IsNullOrEmpty(baseType))
            {
                return "";
            }
            var updatedSqlFile = _connectionString.Replace("Catalog=Master", "Catalog=" + DatabaseUtility.GetDatabaseNameFromPartNumber(_database.Part));
            String barcode = "";

            using (var conn = new SqlConnection(updatedSqlFile))
            {
                conn.Open();
                String setName = "";
                String query = "";
                if (anySet)
                {
                    query = "SELECT UPCCode, IsDefault " +
                            "FROM UPCVALUES INNER JOIN UPCSET on UPCVALUES.SetId = UPCSET.SetId " +
                            "INNER JOIN PRODUCTLINES ON UPCVALUES.ProductId = PRODUCTLINES.ProductLineId INNER JOIN BASES ON PRODUCTLINES.BaseId = BASES.BaseId " +
                            "where (BaseName = @BaseName) AND (CanSize = @CanSize)";
                }
                else
                {
                    // Falls back to the IsDefault set when the selected name is not in UPCSET. If
                    // neither exists, the name is null and is sent as a database null, matching no row.
                    setName = GetInstalledSetName(conn);
                    query = "SELECT UPCCode, IsDefault " +
                            "FROM UPCVALUES INNER JOIN UPCSET on UPCVALUES.SetId = UPCSET.SetId " +
                            "INNER JOIN PRODUCTLINES ON UPCVALUES.ProductId = PRODUCTLINES.ProductLineId INNER JOIN BASES ON PRODUCTLINES.BaseId = BASES.BaseId " +
                            "where (SetName = @SetName) AND (BaseName = @BaseName) AND (CanSize = @CanSize)";
                }

                // An empty or missing selection drops that option filter entirely, which widens
                // the match instead of requiring an empty column value.
                bool hasOption1 = selections.Count > 0 && !String.IsNullOrEmpty(selections[0]);
                bool hasOption2 = selections.Count > 1 && !String.IsNullOrEmpty(selections[1]);
                bool hasOption3 = selections.Count > 2 && !String.IsNullOrEmpty(selections[2]);

                if (hasOption1)
                    query += " AND (PRODUCTLINES.Option1 = @option1)";
                if (hasOption2)
                    query += " AND (PRODUCTLINES.Option2 = @option2) ";
                if (hasOption3)
                    query += " AND (PRODUCTLINES.Option3 = @option3) ";

                using (var cmd = new SqlCommand(query, conn))
                {
                    if (!anySet)
                    {
                        cmd.Parameters.AddWithValue("@SetName", (object)setName ?? DBNull.Value);
                    }
                    cmd.Parameters.AddWithValue("@BaseName", baseType);
                    cmd.Parameters.AddWithValue("@CanSize", canSizeIndex);
                    if (hasOption1)
                        cmd.Parameters.AddWithValue("@option1", selections[0]);
                    if (hasOption2)
                        cmd.Parameters.AddWithValue("@option2", selections[1]);
                    if (hasOption3)
                        cmd.Parameters.AddWithValue("@option3", selections[2]);

                    var count = 0;
                    var defaultIndex = 0;
                    var barcodeList = new List<String>();
                    
                    using (var sqlReader = cmd.ExecuteReader())
                    {
                        // The first Read separates the no-row case, which is only logged, from the
                        // rows that are collected.
                        if (sqlReader.Read())
                        {
                            barcodeList.Add(sqlReader.GetString(sqlReader.GetOrdinal("UPCCode")));
                            // If several rows are flagged default, the last one read wins, because
                            // defaultIndex is overwritten each time.
                            if (sqlReader.GetString(sqlReader.GetOrdinal("IsDefault")) == "Y")
                            {
                                defaultIndex = count;
                            }
                            count++;
                            while (sqlReader.Read())
                            {
                                barcodeList.Add(sqlReader.GetString(sqlReader.GetOrdinal("UPCCode")));
                                if (sqlReader.GetString(sqlReader.GetOrdinal("IsDefault")) == "Y")
                                {
                                    defaultIndex = count;
                                }
                                count++;
                            }
                        }
                        else
                        {
                            // Selections past the end of the list are logged as empty text rather
                            // than indexed.
                            Log.Info(String.Format("No Bar Code in '{0}' set '{1}', base '{2}', can '{3}', options '{4} {5} {6}'",
                                _database.Name, _selectedBarCodeSet, baseType, canSizeIndex, selections[0] ?? "",
                                (selections.Count > 1 ? selections[1] : null) ?? "", (selections.Count > 2 ? selections[2] : null) ?? ""));
                        }
                    }
                    // The default code comes first and the rest follow in read order. Example:
                    // rows X (N), Y (Y), Z (N) give defaultIndex 1 and the result Y, X, Z
                    // separated by newlines.
                    if (  barcodeList.Any() ) 
                    {
                        barcode = barcodeList[defaultIndex];  // set default
                        for (var i = 0; i < barcodeList.Count; i++)
                            if (i != defaultIndex)
                            {
                                barcode += "\n";
                                barcode += barcodeList[i];
                            }
                    }
                }
                conn.Close();
            }
            return barcode;
        }

        /// <summary>
        /// Returns the selected name when UPCSET contains it, otherwise the IsDefault set name or
        /// null. The reader is disposed before the fallback query runs, which matters because a
        /// SqlConnection normally allows only one open reader at a time.
        /// </summary>
        private string GetInstalledSetName(SqlConnection sqlConnection)
        {
            using (var cmd = new SqlCommand("SELECT SetId FROM UPCSET where SetName = @SetName", sqlConnection))
            {
                cmd.Parameters.AddWithValue("@SetName", _selectedBarCodeSet);

                using (var sqlReader = cmd.ExecuteReader())
                {
                    if (sqlReader.Read())
                    {
                        return _selectedBarCodeSet;
                    }
                }
            }
            return GetDefaultBarcodeSetName(sqlConnection);
        }

        /// <summary>
        /// This reader does not enumerate its contents and returns an empty list.
        /// </summary>
        public IEnumerable<BaseBarcodeSQLItem> GetBarcodes()
        {
            return new List<BaseBarcodeSQLItem>();
        }
    }

    /// <summary>
    /// Answers every call with an empty string or an empty list, and keeps no state.
    /// </summary>
    public class NullBaseBarcodeReader : IBaseBarcodeReader
    {
        public string GetBarcodeFor(IList<string> productSelections, String baseType, Int32 canSizeIndex, Boolean anySet)
        {
            return "";
        }

        public IEnumerable<BaseBarcodeSQLItem> GetBarcodes()
        {
            return new List<BaseBarcodeSQLItem>();
        }

        public IEnumerable<string> GetBarcodeSetNamesForPaintLine(IDatabase database)
        {
            return new List<string>();
        }

        public void ReloadReaderForSelectedBarcode(string value)
        {
        }

        public string GetDefaultBarcodeSetName(IDatabase paintLineDb)
        {
            return "";
        }
    }
}
