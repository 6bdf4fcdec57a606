/*
 * Gives typed, parameterized access to the customer-files database, with one adapter per table or
 * view. Every adapter uses the connection string from SqlConnectionProvider. Each adapter fixes a
 * base SELECT and hands it, with its table name and key columns, to the shared TypedTableAdapter
 * base. Filtered queries append a WHERE clause to that base SELECT and pass their parameters to
 * the base Fill, GetData or Execute as alternating name and value arguments. Cross-table lookups
 * follow two chains: CUSTOMER through COLOR to FORMULA, and FORMULA to its product's can sizes and
 * to the colorants of its paint database part and version.
 */
using System;
using System.Data;

namespace GalsaRio.CustomerFiles.CustomerFilesTableAdapters
{

    public partial class CUSTOMERTableAdapter : TypedTableAdapter<CustomerFiles.CUSTOMERDataTable>
    {
        /// <summary>
        /// This is the base query for every CUSTOMER lookup, and the filtered methods append their
        /// WHERE clauses to it. It must therefore never gain a WHERE, ORDER BY or other trailing
        /// clause.
        /// </summary>
        private const string SelectSql = "SELECT CUSTOMERID, LASTNAME, FIRSTNAME, PHONENUMBER, CONTRACTOR, CITYSTATEZIP, STREET, EMAIL, CREATIONDATE, IMPORTDATE, STOREID, MarketDataConsentGranted, DataStorageConsentGranted FROM CUSTOMER";

        /// <summary>
        /// CUSTOMERID is passed as the single key column, after the table name and base query.
        /// </summary>
        public CUSTOMERTableAdapter() : base(SqlConnectionProvider.GetCustomerFilesConnectionString(), "CUSTOMER", SelectSql, "CUSTOMERID")
        {
        }

        /// <summary>
        /// Customers matching every filter given; a null filter matches all. Text filters are LIKE
        /// patterns.
        /// </summary>
        public int Fill(CustomerFiles.CUSTOMERDataTable dataTable, Guid? customerId, string firstName, string lastName, string phoneNumber, string cityStateZip, string street, string email, bool? contractor, DateTime? importDate, DateTime? creationDate, string storeId)
        {
            // Each filter is written as "@X IS NULL OR column ...", so a null argument makes its
            // clause true and drops it. The text filters use LIKE, so callers supply their own
            // wildcards: lastName "Sm%" matches "Smith" and "Small", but "Sm" alone matches only
            // "Sm". Dates and the contractor flag use =, so importDate and creationDate must equal
            // the stored value exactly, including the time part.
            return Fill(dataTable, SelectSql + " WHERE (@CUSTOMERID IS NULL OR CUSTOMERID = @CUSTOMERID) AND (@FIRSTNAME IS NULL OR FIRSTNAME LIKE @FIRSTNAME)" +
                                   " AND (@LASTNAME IS NULL OR LASTNAME LIKE @LASTNAME) AND (@PHONENUMBER IS NULL OR PHONENUMBER LIKE @PHONENUMBER)" +
                                   " AND (@CITYSTATEZIP IS NULL OR CITYSTATEZIP LIKE @CITYSTATEZIP) AND (@STREET IS NULL OR STREET LIKE @STREET)" +
                                   " AND (@EMAIL IS NULL OR EMAIL LIKE @EMAIL) AND (@CONTRACTOR IS NULL OR CONTRACTOR = @CONTRACTOR)" +
                                   " AND (@IMPORTDATE IS NULL OR IMPORTDATE = @IMPORTDATE) AND (@CREATIONDATE IS NULL OR CREATIONDATE = @CREATIONDATE)" +
                                   " AND (@STOREID IS NULL OR STOREID LIKE @STOREID)",
                "@CUSTOMERID", customerId, "@FIRSTNAME", firstName, "@LASTNAME", lastName, "@PHONENUMBER", phoneNumber, "@CITYSTATEZIP", cityStateZip,
                "@STREET", street, "@EMAIL", email, "@CONTRACTOR", contractor, "@IMPORTDATE", importDate, "@CREATIONDATE", creationDate, "@STOREID", storeId);
        }

        public CustomerFiles.CUSTOMERDataTable GetDataByFormulaID(Guid formulaId)
        {
            // The columns are qualified with CUSTOMER because COLOR also has a CUSTOMERID column,
            // which would make the bare name ambiguous. The join goes from FORMULA.COLORID to
            // COLOR, then from COLOR.CUSTOMERID to CUSTOMER. An unknown formula id therefore
            // yields no rows.
            return GetData("SELECT CUSTOMER.CUSTOMERID, CUSTOMER.LASTNAME, CUSTOMER.FIRSTNAME, CUSTOMER.PHONENUMBER, CUSTOMER.CONTRACTOR, CUSTOMER.CITYSTATEZIP, CUSTOMER.STREET, CUSTOMER.EMAIL, CUSTOMER.CREATIONDATE, CUSTOMER.IMPORTDATE, CUSTOMER.STOREID, CUSTOMER.MarketDataConsentGranted, CUSTOMER.DataStorageConsentGranted FROM CUSTOMER" +
                           " INNER JOIN COLOR ON COLOR.CUSTOMERID = CUSTOMER.CUSTOMERID INNER JOIN FORMULA ON FORMULA.COLORID = COLOR.COLORID WHERE FORMULA.FORMULAID = @FORMULAID", "@FORMULAID", formulaId);
        }
    }

    public partial class COLORTableAdapter : TypedTableAdapter<CustomerFiles.COLORDataTable>
    {
        /// <summary>
        /// This is the base query for COLOR, keyed by COLORID. Its CUSTOMERID is the column the
        /// customer and formula joins go through.
        /// </summary>
        private const string SelectSql = "SELECT COLORID, CUSTOMERID, R, G, B, SNAPSHOT FROM COLOR";

        public COLORTableAdapter() : base(SqlConnectionProvider.GetCustomerFilesConnectionString(), "COLOR", SelectSql, "COLORID")
        {
        }

        /// <summary>
        /// Loads into the caller's table the color rows whose COLORID matches; none are added when
        /// nothing matches.
        /// </summary>
        public int FillByColorID(CustomerFiles.COLORDataTable dataTable, Guid colorId)
        {
            return Fill(dataTable, SelectSql + " WHERE COLORID = @COLORID", "@COLORID", colorId);
        }
    }

    public partial class FORMULATableAdapter : TypedTableAdapter<CustomerFiles.FORMULADataTable>
    {
        /// <summary>
        /// This is the base query for FORMULA. Other adapters join on its COLORID, PRODUCTID,
        /// DATABASEPARTNUMBER and DATABASEVERSIONNUMBER columns.
        /// </summary>
        private const string SelectSql = "SELECT FORMULAID, COLORID, PRODUCTID, FORMULACODE, AUTOFORMULACODE, BASEAMT, JOBDESC, COLORDESC, NOTES, STOREID, DATETIME, COLORNAME, COLORNUMBER, COLORSRC, ILLUMINANT, MODE, DEFAULTCAN, DATABASEPARTNUMBER, DATABASEVERSIONNUMBER, COLORANTFILE FROM FORMULA";

        public FORMULATableAdapter() : base(SqlConnectionProvider.GetCustomerFilesConnectionString(), "FORMULA", SelectSql, "FORMULAID")
        {
        }

        /// <summary>
        /// Returns the FORMULA rows with this FORMULAID; an unknown id gives no rows.
        /// </summary>
        public CustomerFiles.FORMULADataTable GetDataByFormulaID(Guid formulaId)
        {
            return GetData(SelectSql + " WHERE FORMULAID = @FORMULAID", "@FORMULAID", formulaId);
        }

        /// <summary>
        /// Formulas saved before the given date.
        /// </summary>
        public int FillByDate(CustomerFiles.FORMULADataTable dataTable, DateTime date)
        {
            // The comparison is strict, so a formula saved exactly at date is left out. Passing
            // midnight of a day returns only what was saved before that day began.
            return Fill(dataTable, SelectSql + " WHERE DATETIME < @DATETIME", "@DATETIME", date);
        }

        /// <summary>
        /// Formulas whose code starts with the given text.
        /// </summary>
        public CustomerFiles.FORMULADataTable GetDataByFormulaCodeLike(string formulaCode)
        {
            // The "%" is appended here, so callers pass a bare prefix: "AB" becomes "AB%" and
            // matches "AB12" and "ABC". Any % or _ inside the argument still acts as a LIKE
            // wildcard. A null formulaCode concatenates to just "%", which matches every non-null
            // code.
            return GetData(SelectSql + " WHERE FORMULACODE LIKE @FORMULACODE", "@FORMULACODE", formulaCode + "%");
        }
    }

    public partial class PRODUCTINFOTableAdapter : TypedTableAdapter<CustomerFiles.PRODUCTINFODataTable>
    {
        private const string SelectSql = "SELECT PRODUCTID, UNITID, SUPPLIER, USETYPE, SHEEN, PRODLINE, BASE FROM PRODUCTINFO";

        /// <summary>
        /// PRODUCTID is the single key, and no filtered queries are defined for this table.
        /// </summary>
        public PRODUCTINFOTableAdapter() : base(SqlConnectionProvider.GetCustomerFilesConnectionString(), "PRODUCTINFO", SelectSql, "PRODUCTID")
        {
        }
    }

    public partial class CANSIZETableAdapter : TypedTableAdapter<CustomerFiles.CANSIZEDataTable>
    {
        private const string SelectSql = "SELECT PRODUCTID, CANSIZE, BASEAMT, BARCODE, ALTBASE FROM CANSIZE";

        /// <summary>
        /// CANSIZE is keyed by the pair PRODUCTID and CANSIZE, so a product can have several can
        /// sizes, but each size only once.
        /// </summary>
        public CANSIZETableAdapter() : base(SqlConnectionProvider.GetCustomerFilesConnectionString(), "CANSIZE", SelectSql, "PRODUCTID", "CANSIZE")
        {
        }
    }

    public partial class AVAILABLECANSIZESTableAdapter : TypedTableAdapter<CustomerFiles.AVAILABLECANSIZESDataTable>
    {
        private const string SelectSql = "SELECT AVAILABLECANSIZEID, PRODUCTID, CANSIZE, BASEAMT, BARCODE FROM AVAILABLECANSIZES";

        /// <summary>
        /// AVAILABLECANSIZEID is the single key.
        /// </summary>
        public AVAILABLECANSIZESTableAdapter() : base(SqlConnectionProvider.GetCustomerFilesConnectionString(), "AVAILABLECANSIZES", SelectSql, "AVAILABLECANSIZEID")
        {
        }

        /// <summary>
        /// Selects the can sizes of the product a formula uses, joined on PRODUCTID. The columns
        /// are qualified because FORMULA also has PRODUCTID and BASEAMT. The query ends in its
        /// WHERE clause, so GetDataByFormulaBaseAmount can narrow it by appending an AND condition.
        /// </summary>
        private const string ForFormulaSql = "SELECT AVAILABLECANSIZES.AVAILABLECANSIZEID, AVAILABLECANSIZES.PRODUCTID, AVAILABLECANSIZES.CANSIZE, AVAILABLECANSIZES.BASEAMT, AVAILABLECANSIZES.BARCODE" +
                                             " FROM AVAILABLECANSIZES INNER JOIN FORMULA ON AVAILABLECANSIZES.PRODUCTID = FORMULA.PRODUCTID WHERE FORMULA.FORMULAID = @FORMULAID";

        /// <summary>
        /// Returns every available can size of the formula's product; an unknown formula id gives
        /// an empty result.
        /// </summary>
        public CustomerFiles.AVAILABLECANSIZESDataTable GetDataByFormulaID(Guid formulaId)
        {
            return GetData(ForFormulaSql, "@FORMULAID", formulaId);
        }

        /// <summary>
        /// Returns the same kind of rows as GetDataByFormulaID, but looks them up directly by
        /// product without touching FORMULA.
        /// </summary>
        public CustomerFiles.AVAILABLECANSIZESDataTable GetDataByProductID(Guid productId)
        {
            return GetData(SelectSql + " WHERE PRODUCTID = @PRODUCTID", "@PRODUCTID", productId);
        }

        /// <summary>
        /// The formula's can sizes of the given base amount.
        /// </summary>
        public CustomerFiles.AVAILABLECANSIZESDataTable GetDataByFormulaBaseAmount(float baseAmount, Guid formulaId)
        {
            // Extends ForFormulaSql with an exact BASEAMT match. The float argument is widened to
            // double before it is bound.
            return GetData(ForFormulaSql + " AND AVAILABLECANSIZES.BASEAMT = @BASEAMT", "@FORMULAID", formulaId, "@BASEAMT", (double)baseAmount);
        }
    }

    public partial class COLORANTTableAdapter : TypedTableAdapter<CustomerFiles.COLORANTDataTable>
    {
        private const string SelectSql = "SELECT FORMULAID, PIGMENTID, MAJOR, MINOR, SUBMINOR, SUBSUBMINOR, R, G, B FROM COLORANT";

        /// <summary>
        /// COLORANT is keyed by FORMULAID plus PIGMENTID, so a formula lists each pigment at most
        /// once.
        /// </summary>
        public COLORANTTableAdapter() : base(SqlConnectionProvider.GetCustomerFilesConnectionString(), "COLORANT", SelectSql, "FORMULAID", "PIGMENTID")
        {
        }

        /// <summary>
        /// Returns all colorant rows of one formula.
        /// </summary>
        public CustomerFiles.COLORANTDataTable GetDataByFormulaID(Guid formulaId)
        {
            return GetData(SelectSql + " WHERE FORMULAID = @FORMULAID", "@FORMULAID", formulaId);
        }

        /// <summary>
        /// Removes every colorant row of the formula in one statement and returns what Execute
        /// returns. Rows already loaded into a data table are left as they are.
        /// </summary>
        public int DeleteQueryFormulaID(Guid formulaId)
        {
            return Execute("DELETE FROM COLORANT WHERE FORMULAID = @FORMULAID", "@FORMULAID", formulaId);
        }
    }

    public partial class ALLCOLORANTSTableAdapter : TypedTableAdapter<CustomerFiles.ALLCOLORANTSDataTable>
    {
        private const string SelectSql = "SELECT ColorantID, DATABASEPARTNUMBER, DATABASEVERSIONNUMBER, PIGMENTID, R, G, B FROM ALLCOLORANTS";

        /// <summary>
        /// ColorantID is the key, and each row carries the database part and version number it
        /// belongs to.
        /// </summary>
        public ALLCOLORANTSTableAdapter() : base(SqlConnectionProvider.GetCustomerFilesConnectionString(), "ALLCOLORANTS", SelectSql, "ColorantID")
        {
        }

        /// <summary>
        /// The colorants stored for the paint database (part and version) the formula was made with.
        /// </summary>
        public CustomerFiles.ALLCOLORANTSDataTable GetDataByFormulaID(Guid formulaId)
        {
            // The join must match both DATABASEPARTNUMBER and DATABASEVERSIONNUMBER; matching the
            // part alone would mix in colorants from other versions. A formula whose part or
            // version is null matches no row, since = never holds for null in SQL.
            return GetData("SELECT ALLCOLORANTS.ColorantID, ALLCOLORANTS.DATABASEPARTNUMBER, ALLCOLORANTS.DATABASEVERSIONNUMBER, ALLCOLORANTS.PIGMENTID, ALLCOLORANTS.R, ALLCOLORANTS.G, ALLCOLORANTS.B" +
                           " FROM ALLCOLORANTS INNER JOIN FORMULA ON ALLCOLORANTS.DATABASEPARTNUMBER = FORMULA.DATABASEPARTNUMBER AND ALLCOLORANTS.DATABASEVERSIONNUMBER = FORMULA.DATABASEVERSIONNUMBER" +
                           " WHERE FORMULA.FORMULAID = @FORMULAID", "@FORMULAID", formulaId);
        }
    }

    public partial class UNITSTableAdapter : TypedTableAdapter<CustomerFiles.UNITSDataTable>
    {
        private const string SelectSql = "SELECT UNITID, MAJORUNIT, MAJORTITLE, MAJORPREFIX, MAJORSUFFIX, MINORUNIT, MINORTITLE, MINORPREFIX, MINORSUFFIX, SUBMINORUNIT, SUBMINORTITLE, SUBMINORPREFIX, SUBMINORSUFFIX, SUBSUBMINORUNIT, SUBSUBMINORTITLE, SUBSUBMINORPREFIX, SUBSUBMINORSUFFIX, TERMINATIONSTRING FROM UNITS";

        /// <summary>
        /// UNITID is the single key. Each row gives a unit, title, prefix and suffix for four
        /// levels, plus a TERMINATIONSTRING.
        /// </summary>
        public UNITSTableAdapter() : base(SqlConnectionProvider.GetCustomerFilesConnectionString(), "UNITS", SelectSql, "UNITID")
        {
        }

        /// <summary>
        /// Returns the UNITS rows with this UNITID.
        /// </summary>
        public CustomerFiles.UNITSDataTable GetDataByUnitID(Guid unitId)
        {
            return GetData(SelectSql + " WHERE UNITID = @UNITID", "@UNITID", unitId);
        }
    }

    public partial class REFLECTANCESTableAdapter : TypedTableAdapter<CustomerFiles.REFLECTANCESDataTable>
    {
        private const string SelectSql = "SELECT ColorID, Wavelength, Value, Type FROM REFLECTANCES";

        /// <summary>
        /// The key is ColorID, Wavelength and Type together. A color can therefore carry several
        /// types of reflectance, each with one value per wavelength.
        /// </summary>
        public REFLECTANCESTableAdapter() : base(SqlConnectionProvider.GetCustomerFilesConnectionString(), "REFLECTANCES", SelectSql, "ColorID", "Wavelength", "Type")
        {
        }

        /// <summary>
        /// Loads every reflectance row of one color, across all wavelengths and types.
        /// </summary>
        public int FillByColorID(CustomerFiles.REFLECTANCESDataTable dataTable, Guid colorId)
        {
            return Fill(dataTable, SelectSql + " WHERE ColorID = @ColorID", "@ColorID", colorId);
        }
    }

    public partial class GLOSSTableAdapter : TypedTableAdapter<CustomerFiles.GLOSSDataTable>
    {
        private const string SelectSql = "SELECT ID, ColorID, GlossAngle, Value FROM Gloss";

        /// <summary>
        /// The SQL table is named Gloss, and this name must match the FROM clause of SelectSql.
        /// </summary>
        public GLOSSTableAdapter() : base(SqlConnectionProvider.GetCustomerFilesConnectionString(), "Gloss", SelectSql, "ID")
        {
        }

        /// <summary>
        /// Returns the gloss readings of one color.
        /// </summary>
        public CustomerFiles.GLOSSDataTable GetDataByColorID(Guid colorId)
        {
            return GetData(SelectSql + " WHERE ColorID = @ColorID", "@ColorID", colorId);
        }
    }

    public partial class BASE803TableAdapter : TypedTableAdapter<CustomerFiles.BASE803DataTable>
    {
        private const string SelectSql = "SELECT BASE803ID, FORMULAID, CALSETID, OVERFILLPERCENT, PREFILLPERCENT, TOPOFFCOLORANTID, WHILECOLORANTID FROM BASE803";

        /// <summary>
        /// BASE803ID is the single key, and FORMULAID ties each row to a formula.
        /// </summary>
        public BASE803TableAdapter() : base(SqlConnectionProvider.GetCustomerFilesConnectionString(), "BASE803", SelectSql, "BASE803ID")
        {
        }
    }

    public partial class CustomerFormulaViewTableAdapter : TypedTableAdapter<CustomerFiles.CustomerFormulaViewDataTable>
    {
        private const string SelectSql = "SELECT FORMULAID, COLORID, PRODUCTID, FORMULACODE, AUTOFORMULACODE, BASEAMT, JOBDESC, COLORDESC, NOTES, STOREID, DATETIME, COLORNAME, COLORNUMBER, COLORSRC, ILLUMINANT, MODE, DEFAULTCAN, DATABASEPARTNUMBER, DATABASEVERSIONNUMBER, COLORANTFILE, CUSTOMERID, R, G, B, SNAPSHOT, LASTNAME, FIRSTNAME, PHONENUMBER, UNITID, SUPPLIER, USETYPE, SHEEN, PRODLINE, BASE, CANSIZE, BARCODE, ALTBASE, BASE803ID, CALSETID, WHILECOLORANTID, TOPOFFCOLORANTID, OVERFILLPERCENT, PREFILLPERCENT FROM CustomerFormulaView";

        /// <summary>
        /// View adapters pass null for the table name and give no key columns, unlike the table
        /// adapters above.
        /// </summary>
        public CustomerFormulaViewTableAdapter() : base(SqlConnectionProvider.GetCustomerFilesConnectionString(), null, SelectSql)
        {
        }

        /// <summary>
        /// Loads all view rows of one customer.
        /// </summary>
        public int FillByCustomerId(CustomerFiles.CustomerFormulaViewDataTable dataTable, Guid customerId)
        {
            return Fill(dataTable, SelectSql + " WHERE CUSTOMERID = @CUSTOMERID", "@CUSTOMERID", customerId);
        }

        /// <summary>
        /// Loads the view rows whose FORMULAID matches.
        /// </summary>
        public int FillByFormulaId(CustomerFiles.CustomerFormulaViewDataTable dataTable, Guid formulaId)
        {
            return Fill(dataTable, SelectSql + " WHERE FORMULAID = @FORMULAID", "@FORMULAID", formulaId);
        }
    }

    public partial class FORMULAWithCustomerIDTableAdapter : TypedTableAdapter<CustomerFiles.FORMULAWithCustomerIDDataTable>
    {
        /// <summary>
        /// Returns the FORMULA columns plus the owning customer's id, which is taken from COLOR
        /// through FORMULA.COLORID. The inner join drops formulas that have no matching COLOR row.
        /// </summary>
        private const string SelectSql = "SELECT FORMULA.FORMULAID, FORMULA.COLORID, FORMULA.PRODUCTID, FORMULA.FORMULACODE, FORMULA.AUTOFORMULACODE, FORMULA.BASEAMT, FORMULA.JOBDESC, FORMULA.COLORDESC, FORMULA.NOTES, FORMULA.STOREID, FORMULA.DATETIME, FORMULA.COLORNAME, FORMULA.COLORNUMBER, FORMULA.COLORSRC, FORMULA.ILLUMINANT, FORMULA.MODE, FORMULA.DEFAULTCAN, FORMULA.DATABASEPARTNUMBER, FORMULA.DATABASEVERSIONNUMBER, FORMULA.COLORANTFILE, COLOR.CUSTOMERID FROM FORMULA INNER JOIN COLOR ON FORMULA.COLORID = COLOR.COLORID";

        /// <summary>
        /// Because this query is a join, it passes null for the table name and no key columns, like
        /// the view adapters.
        /// </summary>
        public FORMULAWithCustomerIDTableAdapter() : base(SqlConnectionProvider.GetCustomerFilesConnectionString(), null, SelectSql)
        {
        }
    }

    public partial class CanSizeViewTableAdapter : TypedTableAdapter<CustomerFiles.CanSizeViewDataTable>
    {
        /// <summary>
        /// CanSizeView returns CANSIZE and BASEAMT alongside separate CanSizeCanSize and
        /// CanSizeBaseAmt columns.
        /// </summary>
        private const string SelectSql = "SELECT FORMULAID, CANSIZE, BASEAMT, BARCODE, CanSizeCanSize, CanSizeBaseAmt FROM CanSizeView";

        public CanSizeViewTableAdapter() : base(SqlConnectionProvider.GetCustomerFilesConnectionString(), null, SelectSql)
        {
        }

        /// <summary>
        /// Returns the view's rows for one formula.
        /// </summary>
        public CustomerFiles.CanSizeViewDataTable GetDataByFormulaId(Guid formulaId)
        {
            return GetData(SelectSql + " WHERE FORMULAID = @FORMULAID", "@FORMULAID", formulaId);
        }
    }
}
