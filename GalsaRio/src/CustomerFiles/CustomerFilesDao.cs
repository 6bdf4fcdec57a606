/*
 * Reads and writes customer, formula, color, colorant and can-size records in a SQL Server
 * database, mostly through generated table adapters and partly through raw SqlCommand queries. All
 * database work except UpdateSqlServerPassword gets its connection string from the
 * ConnectionString property, which combines the settings string, the connected server name and an
 * optional "/sqlconnect" command-line argument, then appends pooling and timeout. Several methods
 * fill or add rows to the shared _customerFiles DataSet and return its tables, so results of one
 * call can still be seen through tables returned earlier. Writes that span tables, as in
 * CreateColorRecord, push one table at a time through UpdateTheTable. New formulas go through
 * AddFormula and FormulaAdder, and formula deletions go through FormulaDelete.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Linq;
using System.Text;
using log4net;
using Dalmelor.CustomerFiles;
using GalsaRio.CustomerFiles;
using SoldaTix;
using SoldaTix.BaseBarcode;
using SoldaTix.CanSizes;
using SoldaTix.Paint;
using SoldaTix.ProductOptions;
using SoldaTix.Utility;
using EvreRo;
using EvreRo.Printer;
// ReSharper disable RedundantUsingDirective

#endregion

namespace GalsaRio.CustomerFiles
{
    /// <summary>
    /// One instance serves both interfaces, and AddFormula and GetFormula pass this same instance
    /// into the helper objects they create, so those helpers reach back into the same connection
    /// settings.
    /// </summary>
    internal class CustomerFilesDao : ICustomerFilesDao, ICustomerFileInfo
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(CustomerFilesDao));

        #region Instance fields

        /// <summary>
        /// Server name that replaces "localhost" in the settings connection string; set by the
        /// constructor and by UpdateConnectedServer. Null or empty means no replacement.
        /// </summary>
        private string _connectedServer;

        /// <summary>
        /// Cached base connection string, without pooling and timeout. Empty makes the next
        /// ConnectionString read rebuild it; UpdateConnectedServer clears it for that reason.
        /// </summary>
        private string _connectString;
        private readonly IPaintLineFactory _paintLineFactory;
        private readonly IGalsaRio _galsaRio;
        #endregion

        #region Properties

        

        /// <summary>
        /// Rebuilt on every read and never opened here; each caller makes its own connection from
        /// it. Example: settings "Data Source=localhost;Initial Catalog=X" with _connectedServer
        /// "SRV1" and no command-line argument gives "Data Source=SRV1;Initial
        /// Catalog=X;pooling=&lt;setting&gt;;Connect Timeout=&lt;setting&gt;".
        /// </summary>
        public string ConnectionString
        {
            get
            {
                var csConnectionString = SettingsHelper.CustomerFilesConnectionStringWithCredentials;

                // The test needs the exact text "=localhost" with no space, but Replace then swaps
                // every "localhost" in the string, not only the one after "=".
                if (!string.IsNullOrEmpty(_connectedServer) && csConnectionString.Contains("=localhost"))
                {
                    csConnectionString = csConnectionString.Replace("localhost", _connectedServer);
                }

                // With nothing cached, a "/sqlconnect" command-line argument takes priority over
                // the settings string.
                if(StringUtils.IsEmpty(_connectString))
                {
                    var args = Environment.GetCommandLineArgs();
                    // Contains, not StartsWith, so the marker may sit anywhere in the argument;
                    // break keeps only the first matching argument.
                    foreach (var str in args.Where(str => str.Contains("/sqlconnect")))
                    {
                        _connectString = str.After("/sqlconnect");
                        break;
                    }

                    // No usable argument was found, so the settings string (after any server
                    // replacement) becomes the cached value.
                    if (StringUtils.IsEmpty(_connectString))
                    {
                        _connectString = csConnectionString;
                    }
                }
                else if (!Environment.GetCommandLineArgs().Any(str => str.Contains("/sqlconnect")))
                {
                    // Once a value is cached and there is no "/sqlconnect" argument, every later read
                    // replaces it with the settings string. So a "/sqlconnect" argument stays in use.
                    _connectString = csConnectionString;
                }

                // Pooling and timeout are read from SettingsHelper on each call and are not
                // cached, so only the base part is remembered between reads.
                return string.Format("{0};pooling={1};Connect Timeout={2}", _connectString, SettingsHelper.CustomerFilesPooling, SettingsHelper.SqlConnectionTimeout);
            }
        }

        /// <summary>
        /// Opens a fresh connection on each read. Count(*) comes back from ExecuteScalar as a boxed
        /// int, which the cast unboxes.
        /// </summary>
        public int NumberOfCustomers
        {
            get
            {
                using (var connection = new SqlConnection { ConnectionString = ConnectionString })
                {
                    connection.Open();
                    using (var command = new SqlCommand("Select Count(*) from Customer", connection))
                    {
                        return (int) command.ExecuteScalar();
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern as NumberOfCustomers, counting Formula rows; GetFormulaCount only returns
        /// this.
        /// </summary>
        public int NumberOfFormulas
        {
            get
            {
                using (var connection = new SqlConnection { ConnectionString = ConnectionString })
                {
                    connection.Open();
                    using (var command = new SqlCommand("Select Count(*) from Formula", connection))
                    {
                        return (int) command.ExecuteScalar();
                    }
                }
            }
        }

        /// <summary>
        /// Shared typed DataSet for the life of this object. GetCustomers, GetAllFormulas,
        /// AddNewCustomer, DeleteCustomerFormulasBeforeDate and UpdateCustomers all fill or change
        /// its tables. The tables returned to callers are these same objects, so a later fill
        /// changes what an earlier caller holds.
        /// </summary>
        private readonly CustomerFiles _customerFiles = new CustomerFiles();

        #endregion

        #region Construction

        /// <summary>
        /// Only stores its arguments; no connection is made until a method needs one.
        /// </summary>
        public CustomerFilesDao(IGalsaRio galsaRio, IPaintLineFactory paintLineFactory, string connectedServer)
        {
            _galsaRio = galsaRio;
            _paintLineFactory = paintLineFactory;
            _connectedServer = connectedServer;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Builds one COLORANT row per pigment quantity in the given DataSet and writes nothing;
        /// the caller must run an adapter Update. Each amount is cast to short, and the R, G and B
        /// values come from the pigment's RGB color.
        /// </summary>
        private static void AddColorants(IFormulaColorItem formulaColorItem, CustomerFiles customerFiles, Guid formulaID)
        {
            foreach (var pigmentQuantity in formulaColorItem.PigmentQuantityList)
            {
                var colorantRow = customerFiles.COLORANT.NewCOLORANTRow();
                colorantRow.FORMULAID = formulaID;
                colorantRow.PIGMENTID = pigmentQuantity.PigmentName;
                colorantRow.MAJOR = (short)pigmentQuantity.MajorAmount;
                colorantRow.MINOR = (short)pigmentQuantity.MinorAmount;
                colorantRow.SUBMINOR = (short)pigmentQuantity.SubMinorAmount;
                colorantRow.SUBSUBMINOR = (short)pigmentQuantity.SubSubMinorAmount;
                colorantRow.R = pigmentQuantity.RGB.R;
                colorantRow.G = pigmentQuantity.RGB.G;
                colorantRow.B = pigmentQuantity.RGB.B;
                customerFiles.COLORANT.AddCOLORANTRow(colorantRow);
            }
        }

        /// <summary>
        /// Inserts one ALLCOLORANTS row for each entry in colorantList, tagged with the given part
        /// number and version. It returns without writing when either tag is null or when rows for
        /// that part and version already exist.
        /// </summary>
        public void AddColorantsToDatabase(List<IColorant> colorants, string colorCollectionPartNumber,
            List<IColorant> colorantList, string partNumber, string version)
        {
            if (partNumber == null)
            {
                return;
            }

            if (version == null)
            {
                return;
            }

            // The check counts rows for the pair and treats any count above zero as present. A
            // second call for the same part and version adds nothing, even with a different list.
            if (IsAllColorantsExistForPartAndVersion(partNumber, version))
            {
                return;
            }

            var allColorants = new CustomerFiles();
            Log.Info("MaxLength of CustomerFiles.ALLCOLORANTS.PIGMENTID is " +
                     allColorants.ALLCOLORANTS.PIGMENTIDColumn.MaxLength);
            foreach (var colorant in colorantList)
            {
                var colorantRow = allColorants.ALLCOLORANTS.NewALLCOLORANTSRow();
                colorantRow.ColorantID = Guid.NewGuid();
                colorantRow.DATABASEPARTNUMBER = partNumber;
                colorantRow.DATABASEVERSIONNUMBER = version;
                // IDs longer than the column limit are cut to MaxLength - 1 characters. Example:
                // with MaxLength 8, "ABCDEFGHIJ" becomes "ABCDEFG" (7 characters); an ID of
                // exactly 8 characters is stored unchanged.
                colorantRow.PIGMENTID = colorant.ID.Length > allColorants.ALLCOLORANTS.PIGMENTIDColumn.MaxLength
                    ? colorant.ID.Substring(0, allColorants.ALLCOLORANTS.PIGMENTIDColumn.MaxLength - 1)
                    : colorant.ID;
                // The ARGB text is parsed as an HTML color, for example "#FF8000" gives R=255,
                // G=128, B=0. Alpha is dropped because only R, G and B are stored, and a string
                // FromHtml cannot parse throws here, before any row is written.
                var pigmentColor = ColorTranslator.FromHtml(colorant.ARGB);
                colorantRow.R = pigmentColor.R;
                colorantRow.G = pigmentColor.G;
                colorantRow.B = pigmentColor.B;
                allColorants.ALLCOLORANTS.AddALLCOLORANTSRow(colorantRow);
            }
            
            // All new rows go to the database in one Update call after the loop; they carry the
            // RowState Added, so the adapter inserts them.
            using (var allColorantsTableAdapter = new CustomerFilesTableAdapters.ALLCOLORANTSTableAdapter())
            {
                allColorantsTableAdapter.Connection.ConnectionString = ConnectionString;
                allColorantsTableAdapter.Update(allColorants);
            }
            
        }

        /// <summary>
        /// Looks up the paint database for the formula's part number to get a barcode reader and
        /// option categories, then creates the formula through FormulaAdder. When no database is
        /// found, the reader and categories stay null and are passed on as null.
        /// </summary>
        public CustomerFiles.FORMULARow AddFormula(IFormulaColorItem formulaColorItem,
            IAvailableCanSizes availableCanSizes, Guid customerID, bool autoFormula, string databasePartNumber, string databaseVersion)
        {
            var database = _paintLineFactory.FindDatabaseForID(formulaColorItem.ColorCollectionItem.PaintDatabasePartNumber);
            IBaseBarcodeReader reader = null;
            IPaintDatabaseDao paintDatabaseDao = null;
            if (database != null)
            {
                reader = _galsaRio.GetBaseBarcodeReader(database);
                paintDatabaseDao = _galsaRio.PaintDatabaseDaoForDatabase(database);
            }
            List<Category> categories = null;
            // Option categories are loaded only for databases whose type is not T2Database and
            // only when a DAO was returned.
            if (database != null && database.Type != EDatabaseType.T2Database && paintDatabaseDao != null)
            {
                categories = paintDatabaseDao.GetOptionCategoriesForDatabase(database);
            }
            // The adapter is disposed when the block ends, and NewFormulaID is read before that,
            // while it is still live.
            using (var formulaAdder = new FormulaAdder(ConnectionString, formulaColorItem, availableCanSizes, customerID, autoFormula, databasePartNumber, databaseVersion, reader,categories,this))
            {
                formulaAdder.Add();
                return formulaAdder.NewFormulaID;
            }
        }

        /// <summary>
        /// Adds the customer to the shared CUSTOMER table and saves it right away. CREATIONDATE and
        /// IMPORTDATE get the same local time, CUSTOMERID a new Guid, and DataStorageConsentGranted
        /// is always set true. The row returned belongs to _customerFiles.
        /// </summary>
        public CustomerFiles.CUSTOMERRow AddNewCustomer(string lastName, string firstName, string phoneNumber, bool marketDataConsentGranted)
        {
            var newCustomerRow = _customerFiles.CUSTOMER.NewCUSTOMERRow();
            newCustomerRow.LASTNAME = lastName;
            newCustomerRow.FIRSTNAME = firstName;
            newCustomerRow.PHONENUMBER = phoneNumber;
            var now = DateTime.Now;
            newCustomerRow.CREATIONDATE = now;
            newCustomerRow.IMPORTDATE = now;
            newCustomerRow.CUSTOMERID = Guid.NewGuid();
            newCustomerRow.MarketDataConsentGranted = marketDataConsentGranted;
            newCustomerRow.DataStorageConsentGranted = true;
            _customerFiles.CUSTOMER.AddCUSTOMERRow(newCustomerRow);
            // Update gets the whole shared DataSet, so any other pending CUSTOMER changes in
            // _customerFiles are written together with this new row.
            using (var tableAdapter = new CustomerFilesTableAdapters.CUSTOMERTableAdapter())
            {
                tableAdapter.Connection.ConnectionString = ConnectionString;
                tableAdapter.Connection.Open();
                tableAdapter.Update(_customerFiles);
                tableAdapter.Connection.Close();
            }
            return newCustomerRow;
        }
        /// <summary>
        /// Same as the short overload, with address, email and contractor fields added. The
        /// recordindex parameter is not written to the row.
        /// </summary>
        public CustomerFiles.CUSTOMERRow AddNewCustomer(string lastName, string firstName, string phoneNumber, string contractor,  string citystatezip,  string street,  string email, string recordindex, bool marketDataConsentGranted)
        {
            var newCustomerRow = _customerFiles.CUSTOMER.NewCUSTOMERRow();
            newCustomerRow.LASTNAME = lastName;
            newCustomerRow.FIRSTNAME = firstName;
            newCustomerRow.PHONENUMBER = phoneNumber;
            // A null contractor leaves the column unset. "0" stores false, and any other text,
            // including "" or "no", stores true.
            if(contractor != null)
                newCustomerRow.CONTRACTOR = !contractor.Equals("0");
            newCustomerRow.CITYSTATEZIP = citystatezip;
            newCustomerRow.STREET = street;
            newCustomerRow.EMAIL = email;
            var now = DateTime.Now;
            newCustomerRow.CREATIONDATE = now;
            newCustomerRow.IMPORTDATE = now;
            newCustomerRow.CUSTOMERID = Guid.NewGuid();
            newCustomerRow.MarketDataConsentGranted = marketDataConsentGranted;
            newCustomerRow.DataStorageConsentGranted = true;
            _customerFiles.CUSTOMER.AddCUSTOMERRow(newCustomerRow);
            using (var tableAdapter = new CustomerFilesTableAdapters.CUSTOMERTableAdapter())
            {
                tableAdapter.Connection.ConnectionString = ConnectionString;
                tableAdapter.Connection.Open();
                tableAdapter.Update(_customerFiles);
                tableAdapter.Connection.Close();
            }
            return newCustomerRow;
        }
        /// <summary>
        /// Copies an existing formula under a customer, with a new pigment list. It expects the
        /// formula ID to exist and its part number to resolve to a paint database, because both
        /// results are used without a null or count check.
        /// </summary>
        public CustomerFiles.FORMULARow AddNewFormulaBasedOnFormulaWithPigments(Guid formulaid, 
            List<SoldaTix.IPigment> pigmentQuantityList, Guid customerid, CustomerFiles customerFiles, string colorName = null)
        {
            var formulaItem = GetFormula(formulaid, customerFiles);
            var database = _paintLineFactory.FindDatabaseForID(
                formulaItem.ColorCollectionItem.PaintDatabasePartNumber);

            formulaItem.Delimiters.NameDatDirectory = database.Path;
            CustomerFiles.FORMULARow formulaRow;
            using (var formulaTableAdapter = new CustomerFilesTableAdapters.FORMULATableAdapter())
            {
                formulaTableAdapter.Connection.ConnectionString = ConnectionString;
                formulaTableAdapter.Connection.Open();
                // Index [0] needs at least one row; an unknown formula ID throws here.
                formulaRow = formulaTableAdapter.GetDataByFormulaID(formulaid)[0];
                formulaTableAdapter.Connection.Close();
            }

            // Rebuilds the source formula's can sizes from AVAILABLECANSIZES rows; each row's
            // CANSIZE serves as both name arguments, with its BASEAMT as the amount.
            var availableCanSizes = new AvailableCansizes();

            using (var canSizeTableAdapter = new CustomerFilesTableAdapters.AVAILABLECANSIZESTableAdapter())
            {
                canSizeTableAdapter.Connection.ConnectionString = ConnectionString;
                foreach (
                    var row in canSizeTableAdapter.GetDataByFormulaID(formulaid))
                {
                    availableCanSizes.Add(new CanSize(row.CANSIZE, row.CANSIZE, (float) row.BASEAMT, 0));
                }
            }

            //clear out the formula pigment list so the old values
            //don't get mixed in with the new ones
            formulaItem.PigmentQuantityList.Clear(); 
              
            // The loop variable's explicit type makes each element a cast from IPigment to
            // IPigmentQuantity; an element that is not one throws InvalidCastException, which
            // leaves the list partly filled.
            foreach (IPigmentQuantity pq in pigmentQuantityList)
            {
                formulaItem.PigmentQuantityList.Add(pq);
            }

            // Both IDs are reset so the copy keeps no link to the source's formula and customer
            // IDs; the target customer is passed to AddFormula separately.
            formulaItem.CustomerFileFormulaID = Guid.Empty;
            formulaItem.CustomerFileCustomerID = Guid.Empty;
            // The auto-formula flag, part number and version are carried over from the source row.
            var newFormula = AddFormula(formulaItem, availableCanSizes, customerid, formulaRow.AUTOFORMULACODE, formulaRow.DATABASEPARTNUMBER, formulaRow.DATABASEVERSIONNUMBER);
            // The color name and colorant file are set after FormulaAdder has run, so the second
            // Update below is what saves them. A null colorName keeps the name FormulaAdder set,
            // and COLORANTFILE is copied only when the source value is not null.
            if (colorName != null)
            {
                newFormula.COLORNAME = colorName;
            }
            if (!formulaRow.IsCOLORANTFILENull())
            {
                newFormula.COLORANTFILE = formulaRow.COLORANTFILE;
            }
            
            using (var formulaTableAdapter = new CustomerFilesTableAdapters.FORMULATableAdapter())
            {
                formulaTableAdapter.Connection.ConnectionString = ConnectionString;
                formulaTableAdapter.Connection.Open();
                formulaTableAdapter.Update(newFormula);
                formulaTableAdapter.Connection.Close();
            }
            return newFormula;
        }


        /// <summary>
        /// Empties twelve tables with one command object on one connection. Each DELETE runs on its
        /// own, so if one throws, the tables already cleared stay cleared. ExecuteScalar returns
        /// nothing useful for a DELETE and its result is ignored.
        /// </summary>
        public void ClearAllCustomerFiles()
        {
            using (var sqlConnection = new SqlConnection(ConnectionString))
            {
                sqlConnection.Open();

                var cmd = new SqlCommand("Delete from ALLCOLORANTS", sqlConnection);
                cmd.ExecuteScalar();
                cmd.CommandText = ("Delete from AVAILABLECANSIZES");
                cmd.ExecuteScalar();
                cmd.CommandText = ("Delete from CANSIZE");
                cmd.ExecuteScalar();
                cmd.CommandText = ("Delete from COLOR");
                cmd.ExecuteScalar();
                cmd.CommandText = ("Delete from COLORANT");
                cmd.ExecuteScalar();
                cmd.CommandText = ("Delete from CONFIG");
                cmd.ExecuteScalar();
                cmd.CommandText = ("Delete from CUSTOMER");
                cmd.ExecuteScalar();
                cmd.CommandText = ("Delete from FORMULA");
                cmd.ExecuteScalar();
                cmd.CommandText = ("Delete from PRODUCTINFO");
                cmd.ExecuteScalar();
                cmd.CommandText = ("Delete from REFLECTANCES");
                cmd.ExecuteScalar();
                cmd.CommandText = ("Delete from UNITS");
                cmd.ExecuteScalar();
                cmd.CommandText = ("Delete from Gloss");
                cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// Saves one color with all its parts, one table at a time in this order: COLOR, FORMULA,
        /// CANSIZE, PRODUCTINFO, UNITS, COLORANT, REFLECTANCES. Each adapter writes only its own
        /// table's pending rows. The rows must be created from customerFiles' own tables, because
        /// adding a row to another table throws ArgumentException.
        /// </summary>
        public bool CreateColorRecord(CustomerFiles customerFiles, CustomerFiles.COLORRow oColor, CustomerFiles.FORMULARow oFormula
            , CustomerFiles.CANSIZERow[] oCanSizeRows, CustomerFiles.PRODUCTINFORow oProductInfo
            , CustomerFiles.UNITSRow oUnits, CustomerFiles.COLORANTRow[] oColorants,
            List<CustomerFiles.REFLECTANCESRow> reflRows)
        {
            // On failure the error is logged and rethrown, so the method returns true whenever it
            // returns at all. Tables saved before the failure stay written.
            try
            {
                customerFiles.COLOR.AddCOLORRow(oColor);

                using (var customerTableAdapter = new CustomerFilesTableAdapters.COLORTableAdapter())
                {
                    UpdateTheTable(customerFiles, customerTableAdapter);
                }

                customerFiles.FORMULA.AddFORMULARow(oFormula);
                using (var formulaTableAdapter = new CustomerFilesTableAdapters.FORMULATableAdapter())
                {
                    UpdateTheTable(customerFiles, formulaTableAdapter);
                }

                foreach (var cansize in oCanSizeRows)
                {
                    customerFiles.CANSIZE.AddCANSIZERow(cansize);
                }
                using (var cansizeAdapter = new CustomerFilesTableAdapters.CANSIZETableAdapter())
                {
                    UpdateTheTable(customerFiles, cansizeAdapter);
                }

                customerFiles.PRODUCTINFO.AddPRODUCTINFORow(oProductInfo);
                using (var productInfoAdapter = new CustomerFilesTableAdapters.PRODUCTINFOTableAdapter())
                {
                    UpdateTheTable(customerFiles, productInfoAdapter);
                }

                customerFiles.UNITS.AddUNITSRow(oUnits);
                using (var unitAdapter = new CustomerFilesTableAdapters.UNITSTableAdapter())
                {
                    UpdateTheTable(customerFiles, unitAdapter);
                }

                foreach (var colorant in oColorants)
                {
                    customerFiles.COLORANT.AddCOLORANTRow(colorant);
                }
                using (var colorantAdapter = new CustomerFilesTableAdapters.COLORANTTableAdapter())
                {
                    UpdateTheTable(customerFiles, colorantAdapter);
                }

                foreach (var refl in reflRows)
                {
                    customerFiles.REFLECTANCES.AddREFLECTANCESRow(refl);
                }
                using (var reflAdapter = new CustomerFilesTableAdapters.REFLECTANCESTableAdapter())
                {
                    UpdateTheTable(customerFiles, reflAdapter);
                }
            }
            catch (Exception e)
            {
                Log.Error("Unable to create color record", e);
                throw;
            }
            return true;
        }

        /// <summary>
        /// Fills a fresh DataSet with the customer's formulas, deletes each through FormulaDelete
        /// on one SqlConnection, and only then deletes the customer row. An exception stops the
        /// loop before the customer row is touched.
        /// </summary>
        public void DeleteCustomer(Guid selectedCustomerId)
        {
            var allFormulas = new CustomerFiles();
            GetFormulasForCustomer(selectedCustomerId, allFormulas);
            using (var connection = new SqlConnection())
            {
                foreach (var formula in allFormulas.CustomerFormulaView)
                {
                    connection.ConnectionString = ConnectionString;
                    using (var deleteFormula = new FormulaDelete(connection, formula.FORMULAID))
                    {
                        deleteFormula.DeleteFormula();
                    }
                }
            }
            DeleteCustomerWithID(selectedCustomerId);
        }


        /// <summary>
        /// Loads the formulas that FillByDate returns for the date into the shared FORMULA table,
        /// then deletes each one. ClearBeforeFill drops earlier rows from that table first, so only
        /// this date's result is looped over; the rows stay in the shared table after deletion.
        /// </summary>
        public void DeleteCustomerFormulasBeforeDate(DateTime selectedDeleteDate)
        {
            var adapter = new CustomerFilesTableAdapters.FORMULATableAdapter();
            adapter.ClearBeforeFill = true;
            adapter.Connection.ConnectionString = ConnectionString;
            adapter.FillByDate(_customerFiles.FORMULA, selectedDeleteDate);
            adapter.Connection.Close();
            using (var connection = new SqlConnection())
            {
                connection.ConnectionString = ConnectionString;
                foreach (var formula in _customerFiles.FORMULA)
                {
                    var deleteFormula = new FormulaDelete(connection, formula.FORMULAID);
                    deleteFormula.DeleteFormula();
                } 
            }
        }

        /// <summary>
        /// The test is on the COLOR table: a customer with no COLOR row is deleted. By SQL NOT IN
        /// rules, a NULL CUSTOMERID anywhere in COLOR makes the condition unknown for every row,
        /// and then nothing is deleted.
        /// </summary>
        public void DeleteCustomersWithoutFormulas()
        {
            using (var connection = new SqlConnection(ConnectionString))
            {
                connection.Open();
                var cmd =
                    new SqlCommand("delete from CUSTOMER where CUSTOMERID not in ( select CUSTOMERID from COLOR )"
                        , connection);
                cmd.ExecuteScalar();
            }
        }



        /// <summary>
        /// Hands FormulaDelete a connection that is not yet open, along with the ID; the connection
        /// is disposed when the block ends.
        /// </summary>
        public void DeleteFormula(Guid formulaID)
        {
            using (var connection = new SqlConnection())
            {
                connection.ConnectionString = ConnectionString;
                using (var deleteFormula = new FormulaDelete(connection, formulaID))
                {
                    deleteFormula.DeleteFormula();
                }
            }
        }

        /// <summary>
        /// Returns a new table from the adapter, separate from _customerFiles; formulaCode goes to
        /// GetDataByFormulaCodeLike unchanged.
        /// </summary>
        public CustomerFiles.FORMULADataTable FindFormulaCodesLike(string formulaCode)
        {
            CustomerFiles.FORMULADataTable formulaTable;
            using (var adapter = new CustomerFilesTableAdapters.FORMULATableAdapter())
            {
                adapter.Connection.ConnectionString = ConnectionString;
                adapter.Connection.Open();

                formulaTable = adapter.GetDataByFormulaCodeLike(formulaCode);
                adapter.Connection.Close();
            }
            return formulaTable;
        }

        /// <summary>
        /// The returned table stays usable after the adapter and its connection are disposed,
        /// because the data was fully read.
        /// </summary>
        public CustomerFiles.AVAILABLECANSIZESDataTable GetAllAvailableCansForProductID(Guid productID)
        {
                using (var adapter = new CustomerFilesTableAdapters.AVAILABLECANSIZESTableAdapter())
                {
                    adapter.Connection.ConnectionString = ConnectionString;
                    adapter.Connection.Open();
                    return adapter.GetDataByProductID(productID);
                }
        }

        /// <summary>
        /// Fills and returns the shared FORMULAWithCustomerID table, so every caller gets the same
        /// table object.
        /// </summary>
        public CustomerFiles.FORMULAWithCustomerIDDataTable GetAllFormulas()
        {
            using (var adapter = new CustomerFilesTableAdapters.FORMULAWithCustomerIDTableAdapter())
            {
                adapter.Connection.ConnectionString = ConnectionString;
                adapter.Connection.Open();
                adapter.Fill(_customerFiles.FORMULAWithCustomerID);
                adapter.Connection.Close();
            }
            return _customerFiles.FORMULAWithCustomerID;
        }

        /// <summary>
        /// Prefix search on formula code. For example, "AB" becomes the pattern "AB%". Empty codes
        /// are skipped, and results are ordered by code. The inner join means a formula without a
        /// COLOR row is not returned.
        /// </summary>
        public IList<FormulaCodeSearchResult> GetAllFormulasWithFormulaCode(string formulaCodeSearch)
        {
            var result = new List<FormulaCodeSearchResult>();
            using (var connection = new SqlConnection(ConnectionString))
            {
                connection.Open();
                using (var command = new SqlCommand(
                    "SELECT        FORMULA.FORMULAID, COLOR.CUSTOMERID, FORMULA.DATETIME, FORMULA.FORMULACODE " +
                    "FROM            FORMULA INNER JOIN COLOR ON FORMULA.COLORID = COLOR.COLORID " +
                    "WHERE (FORMULA.FORMULACODE <> '') And (FORMULA.FORMULACODE LIKE @formCode) Order by FORMULA.FORMULACODE", connection))
                {
                    // The input is not escaped, so a "%" or "_" typed by the user acts as a
                    // wildcard in the LIKE pattern.
                    command.Parameters.AddWithValue("formCode", string.Format("{0}%", formulaCodeSearch));
                    using (var dataReader = command.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            var formulaID= dataReader.GetGuid(0);
                            var customerID = dataReader.GetGuid(1);
                            var dateTime = dataReader.GetDateTime(2);
                            var formulaCode = dataReader.GetString(3);
                            // The constructor takes the customer ID before the formula ID, which
                            // is the reverse of the column order read above.
                            var row = new FormulaCodeSearchResult(customerID, formulaID,formulaCode,dateTime);
                            result.Add(row);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the barcode of the first AVAILABLECANSIZES row matching the formula and base
        /// amount, or "" when there is no row or its BARCODE is null. An early return still
        /// disposes the adapter, which leaves the block.
        /// </summary>
        public string GetBarcodeForFormula(Guid customerFileID, float baseAmount)
        {
                using (var adapter = new CustomerFilesTableAdapters.AVAILABLECANSIZESTableAdapter())
                {
                    adapter.Connection.ConnectionString = ConnectionString;
                    adapter.Connection.Open();

                    var theData = adapter.GetDataByFormulaBaseAmount(baseAmount, customerFileID);

                    if (theData.Count > 0 && !theData[0].IsBARCODENull())
                    {
                        return theData[0].BARCODE;
                    }
                    adapter.Connection.Close();
                }
            return "";
        }

        /// <summary>
        /// Each can size comes from the formula's own CANSIZE and BASEAMT columns, unless that name
        /// is null or empty. Example: a row with CANSIZE "" falls back to CanSizeCanSize and
        /// CanSizeBaseAmt. Each result also carries the row's barcode.
        /// </summary>
        public IList<ICanSize> GetCansizesForFormula(Guid formulaID)
        {
            using (var adapter = new CustomerFilesTableAdapters.CanSizeViewTableAdapter())
            {
                adapter.Connection.ConnectionString = ConnectionString;
                var theData = adapter.GetDataByFormulaId(formulaID);
                var result = new List<ICanSize>();

                foreach (var canSizeViewRow in theData)
                {
                    var name = canSizeViewRow.CANSIZE;
                    var amt = (float) canSizeViewRow.BASEAMT;
                    if(String.IsNullOrEmpty(name))
                    {
                        name = canSizeViewRow.CanSizeCanSize;
                        amt = (float) canSizeViewRow.CanSizeBaseAmt;
                    }
                    var val = new CanSize(name, name, amt, 0)
                        {
                            BaseBarCode = canSizeViewRow.BARCODE
                        };
                    result.Add(val);
                }
                return result;
            }
        }

        /// <summary>
        /// Each ALLCOLORANTS row for the formula becomes a Colorant built from its stored RGB,
        /// sorted by PIGMENTID. FromArgb gives an unnamed opaque color, so ToHtml returns
        /// "#RRGGBB"; for example, R=255, G=128, B=0 gives "#FF8000", the same form
        /// AddColorantsToDatabase parses.
        /// </summary>
        public List<IColorant> GetColorantsForFormula(Guid formulaID)
        {
            var result = new List<IColorant>();
            using (var adapter = new CustomerFilesTableAdapters.ALLCOLORANTSTableAdapter())
            {
                adapter.Connection.ConnectionString = ConnectionString;
                var formulaRows = adapter.GetDataByFormulaID(formulaID);
                result.AddRange(
                    formulaRows.Select((t, i) => formulaRows.Rows[i] as CustomerFiles.ALLCOLORANTSRow).Select(
                        colorantRow =>
                            new {colorantRow, color = Color.FromArgb(colorantRow.R, colorantRow.G, colorantRow.B)})
                        .OrderBy(b => b.colorantRow.PIGMENTID)
                        .Select(b => new Colorant(b.colorantRow.PIGMENTID, b.color, ColorTranslator.ToHtml(b.color))));
            }
            return result;
        }

        /// <summary>
        /// Returns the first matching row's COLORDESC, or "" when there is no row or the value is
        /// null. GetFormulaCode, GetFormulaNotes and GetJobDescription use the same pattern, each
        /// with its own query.
        /// </summary>
        public string GetColorDescription(Guid customerFileFormulaID)
        {
                using (var adapter = new CustomerFilesTableAdapters.FORMULATableAdapter())
                {
                    adapter.Connection.ConnectionString = ConnectionString;
                    var theData = adapter.GetDataByFormulaID(customerFileFormulaID);
                    if (theData.Any())
                    {
                        var theRow = theData.First();
                        if (theRow != null)
                        {
                            if (!theRow.IsCOLORDESCNull())
                                return theRow.COLORDESC;
                        }
                    }
                }
            return "";
        }

        /// <summary>
        /// Fills the caller's COLOR table with the row for colorId; nothing is returned.
        /// </summary>
        public void GetColorForFormulaId(Guid colorId, CustomerFiles customerFiles)
        {
                using (var adapter = new CustomerFilesTableAdapters.COLORTableAdapter())
                {
                    adapter.Connection.ConnectionString = ConnectionString;
                    adapter.Connection.Open();
                    adapter.FillByColorID(customerFiles.COLOR, colorId);
                    adapter.Connection.Close();
                }
        }

        public int GetCustomerCount()
        {
                return NumberOfCustomers;
        }

        /// <summary>
        /// An empty Guid returns null without a query. Otherwise the customer is looked up through
        /// GetCustomers with only the ID filter set, and null is returned when no row comes back.
        /// </summary>
        public CustomerFiles.CUSTOMERRow GetCustomerForCustomerID(Guid customerID)
        {
            if (customerID == Guid.Empty)
            {
                return null;
            }
            var customers = GetCustomers(customerID, null, null, null, null, null, null, null, null, null, null);
            if (!customers.Any())
            {
                return null;
            }
            return customers.First();
        }

        public CustomerFiles.CUSTOMERDataTable GetCustomerForFormulaID(Guid formulaid)
        {
            CustomerFiles.CUSTOMERDataTable customerDataTable;
            using (var adapter = new CustomerFilesTableAdapters.CUSTOMERTableAdapter())
            {
                adapter.Connection.ConnectionString = ConnectionString;
                adapter.Connection.Open();
                customerDataTable = adapter.GetDataByFormulaID(formulaid);
                adapter.Connection.Close();
            }
            return customerDataTable;
        }

        /// <summary>
        /// Passes null for every filter; what null means is decided by the adapter's fill query.
        /// </summary>
        public CustomerFiles.CUSTOMERDataTable GetAllCustomers() => GetCustomers(null, null, null, null, null, null, null, null, null, null, null);

        /// <summary>
        /// Returns Guid.Empty when no customer matches customer.Guid, and the stored CUSTOMERID
        /// otherwise.
        /// </summary>
        public Guid GetCustomerIDForCustomer(ICustomer customer)
        {
            var customers = GetCustomers(customer.Guid, null, null, null, null, null, null, null, null, null, null);
            if (!customers.Any())
            {
                return Guid.Empty;
            }
            return customers.First().CUSTOMERID;
        }

        /// <summary>
        /// Builds "first last" from the row. Examples: "Ann" and "Lee" give "Ann Lee"; a first name
        /// only gives "Ann " with a trailing space; a last name only gives "Lee"; no row gives "".
        /// </summary>
        public string GetCustomerName(Guid customerFileCustomerID)
        {
            var row = GetCustomerForCustomerID(customerFileCustomerID);
            if (row == null)
            {
                return "";
            }
            var sb = new StringBuilder();
            var firstName = row.FIRSTNAME;
            if (!StringUtils.IsEmpty(firstName))
            {
                sb.Append(firstName);
                sb.Append(" ");
                if (!row.IsLASTNAMENull())
                    sb.Append(row.LASTNAME);
            }
            else
            {
                if (!row.IsLASTNAMENull())
                    sb.Append(row.LASTNAME);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Null arguments are passed through to the adapter's fill query. If opening the connection
        /// fails, UpdateSqlServerPassword is called before the fill is tried. An exception during
        /// the fill is logged and passed on.
        /// </summary>
        public CustomerFiles.CUSTOMERDataTable GetCustomers(Guid? customerId, string firstName, string lastName,
            string phoneNumber, string cityStateZip, string street,
            string email, bool? contractor, DateTime? importDate, DateTime? creationDate, string storeId)
        {
            // Fills and returns the shared CUSTOMER table, so the result is the same object on
            // every call.
            using (var adapter = new CustomerFilesTableAdapters.CUSTOMERTableAdapter())
            {
                adapter.Connection.ConnectionString = ConnectionString;
                try
                {
                    adapter.Connection.Open();
                }
                catch (Exception)
                {
                    // A failed Open is not rethrown here. After UpdateSqlServerPassword returns,
                    // the adapter's connection is still closed, and Fill opens and closes it
                    // itself, as a DataAdapter does with a closed connection.
                    UpdateSqlServerPassword();
                }
                try
                {
                    adapter.Fill(_customerFiles.CUSTOMER, customerId, firstName, lastName, phoneNumber, cityStateZip,
                        street, email, contractor, importDate, creationDate, storeId);
                }
                catch (Exception e)
                {
                    Log.Error("Unable to fill customers", e);
                    throw;
                }
                adapter.Connection.Close();
            }
            return _customerFiles.CUSTOMER;
        }

        /// <summary>
        /// Each call builds a new CustomerFileToFormulaItemCreator and passes it only the row's
        /// FORMULAID and the caller's DataSet.
        /// </summary>
        public IFormulaColorItem GetFormula(CustomerFiles.CustomerFormulaViewRow formula, CustomerFiles customerFiles)
        {
            return new CustomerFileToFormulaItemCreator(this, _paintLineFactory, _galsaRio).GetFormula(formula.FORMULAID, customerFiles);
        }

        /// <summary>
        /// Same conversion as the row overload, starting from a formula ID.
        /// </summary>
        public IFormulaColorItem GetFormula(Guid formulaID, CustomerFiles customerFiles)
        {
            var custId = GetCustomerIDForFormulaID(formulaID);
            return new CustomerFileToFormulaItemCreator(this, _paintLineFactory, _galsaRio).GetFormula(formulaID, customerFiles);
        }

        /// <summary>
        /// Returns the formula's FORMULACODE, or "" when the row is missing or the code is null.
        /// </summary>
        public string GetFormulaCode(Guid customerFileFormulaID)
        {

                using (var adapter = new CustomerFilesTableAdapters.FORMULATableAdapter())
                {
                    adapter.Connection.ConnectionString = ConnectionString;
                    var theData = adapter.GetDataByFormulaID(customerFileFormulaID);
                    if (theData.Any())
                    {
                        var theRow = theData.First();
                        if (theRow != null)
                        {
                            if (!theRow.IsFORMULACODENull())
                                return theRow.FORMULACODE;
                        }
                    }
                }
            return "";
        }

        /// <summary>
        /// Runs a live Count(*) query each time.
        /// </summary>
        public int GetFormulaCount()
        {
                return NumberOfFormulas;
        }

        /// <summary>
        /// Returns NOTES for the formula, or "" when the row is missing or the value is null.
        /// </summary>
        public string GetFormulaNotes(Guid customerFileFormulaID)
        {
                using (var adapter = new CustomerFilesTableAdapters.FORMULATableAdapter())
                {
                    adapter.Connection.ConnectionString = ConnectionString;
                    var theData = adapter.GetDataByFormulaID(customerFileFormulaID);
                    if (theData.Any())
                    {
                        var theRow = theData.First();
                        if (theRow != null)
                        {
                            if (!theRow.IsNOTESNull())
                                return theRow.NOTES;
                        }
                    }
                }
            return "";
        }

        /// <summary>
        /// ClearBeforeFill empties the caller's CustomerFormulaView table first, so afterwards it
        /// holds only this customer's formulas.
        /// </summary>
        public void GetFormulasForCustomer(Guid customerID, CustomerFiles customerFiles)
        {
            using (var adapter = new CustomerFilesTableAdapters.CustomerFormulaViewTableAdapter { ClearBeforeFill = true})
            {
                adapter.Connection.ConnectionString = ConnectionString;
                adapter.Connection.Open();
                adapter.FillByCustomerId(customerFiles.CustomerFormulaView, customerID);
                adapter.Connection.Close();
            }
        }

        /// <summary>
        /// Returns JOBDESC for the formula, or "" when the row is missing or the value is null.
        /// </summary>
        public string GetJobDescription(Guid customerFileFormulaID)
        {
                using (var adapter = new CustomerFilesTableAdapters.FORMULATableAdapter())
                {
                    adapter.Connection.ConnectionString = ConnectionString;
                    var theData = adapter.GetDataByFormulaID(customerFileFormulaID);
                    if (theData.Any())
                    {
                        var theRow = theData.First();
                        if (theRow != null)
                        {
                            if (!theRow.IsJOBDESCNull())
                                return theRow.JOBDESC;
                        }
                    }
                }
            return "";
        }

        /// <summary>
        /// The code comes from local time, to the second, with no database lookup, so two calls in
        /// the same second return the same code. The single "y" gives the year modulo 100 with no
        /// leading zero, so a year ending in 05 yields "5" and the code is one character shorter.
        /// </summary>
        public string GetNextAutoFormulaCode()
        {
            return $"{DateTime.Now:yMMddHHmmss}";
        }

        /// <summary>
        /// True when at least one ALLCOLORANTS row comes back for the formula.
        /// </summary>
        public bool IsSavedDatabaseInstalledForFormula(Guid formulaId)
        {
                using (var adapter = new CustomerFilesTableAdapters.ALLCOLORANTSTableAdapter())
                {
                    adapter.Connection.ConnectionString = ConnectionString;
                    var data = adapter.GetDataByFormulaID(formulaId);
                    return data.FirstOrDefault() != null;
                }
        }

        /// <summary>
        /// Clearing the cache makes the next ConnectionString read rebuild it with the new server,
        /// re-reading any "/sqlconnect" argument.
        /// </summary>
        public void UpdateConnectedServer(string connectedServer)
        {
            _connectedServer = connectedServer;
            _connectString = "";
        }

        /// <summary>
        /// Writes the pending changes of the shared CUSTOMER table and then marks them accepted. If
        /// Update throws, AcceptChanges is not reached and the changes stay pending.
        /// </summary>
        public void UpdateCustomers()
        {
                    using (var customerTableAdapter = new CustomerFilesTableAdapters.CUSTOMERTableAdapter())
                    {
                        customerTableAdapter.Connection.ConnectionString = ConnectionString;
                        customerTableAdapter.Connection.Open();
                        customerTableAdapter.Update(_customerFiles.CUSTOMER);
                        customerTableAdapter.Connection.Close();
                    }
                    _customerFiles.CUSTOMER.AcceptChanges();
        }

        /// <summary>
        /// Replaces the formula's colorants: the existing COLORANT rows for its ID are deleted,
        /// then one row per current pigment quantity is inserted. Other formula columns are not
        /// touched.
        /// </summary>
        public void UpdateFormulaFor(IFormulaColorItem formulaColorItem)
        {
            var formulaCustomerFile = new CustomerFiles();
            using (var colorantAdapter = new CustomerFilesTableAdapters.COLORANTTableAdapter())
            {
                colorantAdapter.Connection.ConnectionString = ConnectionString;
                colorantAdapter.Connection.Open();
                colorantAdapter.DeleteQueryFormulaID(formulaColorItem.CustomerFileFormulaID);
                AddColorants(formulaColorItem, formulaCustomerFile, formulaColorItem.CustomerFileFormulaID);
                colorantAdapter.Update(formulaCustomerFile);
                colorantAdapter.Connection.Close();
            }
        }

        /// <summary>
        /// Passes a CustomerFormulaView row to the FORMULA adapter's single-row Update, then marks
        /// the row unchanged so it will not be written again.
        /// </summary>
        public void UpdateFormulas(CustomerFiles.CustomerFormulaViewRow customerFormulaViewRow)
        {
            using (var formulaTableAdapter = new CustomerFilesTableAdapters.FORMULATableAdapter())
            {
                formulaTableAdapter.Connection.ConnectionString = ConnectionString;
                formulaTableAdapter.Connection.Open();
                formulaTableAdapter.Update(customerFormulaViewRow);
                formulaTableAdapter.Connection.Close();
            }
            customerFormulaViewRow.AcceptChanges();
        }

        /// <summary>
        /// Deletes only the CUSTOMER row; DeleteCustomer removes the customer's formulas before
        /// calling this.
        /// </summary>
        private void DeleteCustomerWithID(Guid selectedCustomerId)
        {
            using (var connection = new SqlConnection(ConnectionString))
            {
                connection.Open();
                var cmd =
                    new SqlCommand("delete from CUSTOMER where CUSTOMERID = @CustomerId", connection);
                cmd.Parameters.AddWithValue("CustomerId", selectedCustomerId);
                cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// Returns Guid.Empty when no customer row links to the formula, and the first row's ID
        /// otherwise.
        /// </summary>
        private Guid GetCustomerIDForFormulaID(Guid formulaID)
        {
            var reader = GetCustomerForFormulaID(formulaID);
            if (!reader.Any())
            {
                return Guid.Empty;
            }
            return reader.First().CUSTOMERID;
        }
        /// <summary>
        /// True when any ALLCOLORANTS row has this part number and version; AddColorantsToDatabase
        /// uses it to skip a part and version pair that is already stored.
        /// </summary>
        private bool IsAllColorantsExistForPartAndVersion(string partNumber, string version)
        {
            using (var connection = new SqlConnection(ConnectionString))
            {
                connection.Open();
                var command = new SqlCommand("Select count(*) from AllColorants where DatabasePartNumber = @DatabasePartNumber and DatabaseVersionNumber = @DatabaseVersionNumber", connection);
                command.Parameters.AddWithValue("DatabasePartNumber", partNumber);
                command.Parameters.AddWithValue("DatabaseVersionNumber", version);
                var count = (int) command.ExecuteScalar();
                return count > 0;
            }
        }

        /// <summary>
        /// Opens and then closes a connection to the local CUSTOMER database, built from a literal
        /// string that ignores ConnectionString. Because GetCustomers calls this from a catch
        /// block, an exception from this Open leaves GetCustomers.
        /// </summary>
        private void UpdateSqlServerPassword()
        {
            using (var connection =
                new SqlConnection(string.Format("server={0}; User ID=sa;password=''; Database=CUSTOMER; Pooling={1}", "localhost",
                    SettingsHelper.CustomerFilesPooling)))
            {
                connection.Open();
                connection.Close();
            }
        }

        #endregion

        /// <summary>
        /// The adapter is typed dynamic so one helper serves every generated adapter type.
        /// Connection and Update are bound at run time, so a type without them fails only when this
        /// runs. Update receives the whole DataSet, but each adapter writes only its own table.
        /// </summary>
        private void UpdateTheTable(CustomerFiles customerFiles, dynamic tableAdapter)
        {
            tableAdapter.Connection.ConnectionString = ConnectionString;
            tableAdapter.Connection.Open();
            tableAdapter.Update(customerFiles);
            tableAdapter.Connection.Close();
        }
    }
}
