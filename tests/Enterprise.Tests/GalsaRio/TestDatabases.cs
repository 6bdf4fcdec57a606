/*
 * Makes and fills the SQL Server databases the GalsaRio tests use, always connecting as
 * ColorDesignerPlus through SqlConnectionProvider. UseServer writes the shared SettingsHelper
 * values that every other helper reads, so it has to be called first. Recreate and
 * CreateFormulaBook then drop and rebuild databases over the application connection and run table
 * scripts or the product's create scripts on them. CreateDaoFactory, SkyBook and
 * CreateRaimaFormulaBook give tests formula-book DAOs and converter data. The two table-script
 * constants are what tests pass to Recreate.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using ColorLibWrapper;
using ColorLibWrapper.ColorMath16;
using Enterprise.Tests.EvreRo;
using EvreRo.Dao;
using GalsaRio;
using GalsaRio.MelbeZa;
using RaimaNet.Dao;
using SoldaTix;
using SoldaTix.DatabaseUtils;
using SoldaTix.Fandeck;
using SoldaTix.Linking;
using SoldaTix.MVVM;
using SoldaTix.Utility;

namespace Enterprise.Tests.GalsaRio
{
    /// <summary>
    /// The databases the GalsaRio tests make on the SQL Server stand-in, reached through the
    /// program's own settings (SettingsHelper) as the main program sets them.
    /// </summary>
    internal static class TestDatabases
    {
        /// <summary>
        /// The shown tests expect ColorDesignerPlus to map to the MELBEZA instance, the same server
        /// UseServer names.
        /// </summary>
        public const EApplicationType Application = EApplicationType.ColorDesignerPlus;

        /// <summary>
        /// Points the settings at localhost\MELBEZA with the given customer files catalog.
        /// </summary>
        public static void UseServer(string customerCatalog = "CUSTOMER")
        {
            // These values are static, so they stay in force for later tests until the next
            // UseServer call replaces them.
            SettingsHelper.ConnectionString = $@"Data Source=localhost\MELBEZA;Initial Catalog={customerCatalog};";
            SettingsHelper.ConnectionCredentials = "User ID=sa;Password=stand-in";
            SettingsHelper.SqlConnectionTimeout = "30";
            SettingsHelper.CustomerFilesPooling = false;
        }

        /// <summary>
        /// Runs one batch on its own connection, opened and disposed within the call, so no
        /// connection or transaction carries over between calls. The affected-row count is
        /// discarded.
        /// </summary>
        public static void Execute(string connectionString, string sql)
        {
            using (var connection = new SqlConnection(connectionString))
            using (var command = new SqlCommand(sql, connection))
            {
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        /// <summary>The first value the query returns (null when it returns no row).</summary>
        public static object Scalar(string connectionString, string sql)
        {
            // A row whose first column is NULL gives DBNull.Value rather than null.
            using (var connection = new SqlConnection(connectionString))
            using (var command = new SqlCommand(sql, connection))
            {
                connection.Open();
                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// A new empty database of that name with the given tables.
        /// </summary>
        public static void Recreate(string name, string tablesSql)
        {
            // The drop and the create run on the application connection, outside the database
            // being replaced. Only the table script runs on a connection string for the new
            // database, built from its name.
            var master = SqlConnectionProvider.GetConnectionString(Application);
            // IF EXISTS makes the drop a no-op when the database is not there yet, so Recreate
            // works on a first run as well as later ones.
            Execute(master, $"IF EXISTS (SELECT name FROM sys.databases WHERE name = N'{name}') DROP DATABASE [{name}]");
            Execute(master, $"CREATE DATABASE [{name}]");
            Execute(SqlConnectionProvider.GetConnectionStringForDatabase(Application, name), tablesSql);
        }

        public static DaoFactory CreateDaoFactory(EFormulaBookSchema schema)
        {
            // Only the schema varies. The illuminant is the enum default, Rounding starts with
            // FormulaRounding false, each call gets a new Cancelable, and the last argument is
            // null.
            return new DaoFactory(new FandeckColorFactory(new ColorLib(), new ColorMath(), default(EColorMath16Illuminant)), new Rounding(), Application, schema, new Cancelable(), null);
        }

        /// <summary>
        /// A formula book in the folder (its name.dat, an empty Raima book) with an empty SQL database
        /// of the schema, made by the product's create scripts; installed once CD.DAT lists it.
        /// </summary>
        public static IDatabase CreateFormulaBook(string folder, string name, string part, EFormulaBookSchema schema)
        {
            // CreateDirectory also succeeds when the folder already exists.
            Directory.CreateDirectory(folder);
            // name.dat holds three lines: the part number, version 1.0 and the book name. The part
            // and version match those given to the returned Database.
            File.WriteAllLines(Path.Combine(folder, "name.dat"), new[] { part, "1.0", name });
            // The Raima book is initialized in the same folder and disposed by the using block
            // before the SQL side is built.
            using (var raimaBook = new global::RaimaNet.FormulaBookDatabase(folder))
            {
                raimaBook.Initialize();
            }
            // The SQL database name is derived from the part number, so reusing a part replaces
            // the earlier SQL database through the drop that follows.
            var databaseName = DatabaseUtility.GetDatabaseNameFromPartNumber(part);
            var master = SqlConnectionProvider.GetConnectionString(Application);
            Execute(master, $"IF EXISTS (SELECT name FROM sys.databases WHERE name = N'{databaseName}') DROP DATABASE [{databaseName}]");
            var writerFactory = new MelbezaDatabaseWriterFactory();
            // Version1 takes a single create script. Any other schema takes the MelbeZa create
            // script and then the Version2 script, in that order.
            var scripts = schema == EFormulaBookSchema.Version1
                ? new[] { writerFactory.GetCreateSqlDatabaseVersion1Script() }
                : new[] { writerFactory.GetCreateMelbezaSqlDatabaseScript(), writerFactory.GetCreateSqlDatabaseVersion2Script() };
            foreach (var script in scripts)
            {
                // Each script is a format string: {0} receives the database name and {1} the path
                // folder\formulabook. All of them run on the application connection.
                Execute(master, string.Format(script, databaseName, Path.Combine(folder, "formulabook")));
            }
            // The returned Database carries the same part and version that were written to
            // name.dat.
            return new Database(name, folder, part, "1.0", EDatabaseType.FormulaBook);
        }

        /// <summary>
        /// Converter data of a formula book (as a formula-book writer or the JSON databases hold
        /// it): Sky (S-1) in Interior Flat (INT, FLAT), a gallon of 1 oz 24 shots of R.
        /// </summary>
        public static MelbezaDatabaseConverterData SkyBook() => new MelbezaDatabaseConverterData
        {
            MelbezaDatabaseColors = new List<MelbezaDatabaseConverterDataItem>
            {
                new MelbezaDatabaseConverterDataItem
                {
                    // One formula of 1 oz plus 24 shots of R for a Gallon, the only can size, with
                    // volume 128. MinorUnit 48 and the Ounces and Shots titles match the
                    // delimiters that CreateRaimaFormulaBook writes with this data.
                    FormulaColorItem = new FormulaColorItem
                    {
                        ColorCollectionItem = new ColorCollectionItem { Name = "Sky", Number = "S-1" },
                        Option1Value = "INT", Option2Value = "FLAT", BaseIdentifierName = "Base 1", BaseDisplayName = "Base 1", CanSize = "Gallon",
                        PigmentQuantityList = new List<IPigmentQuantity> { new PigmentQuantity { PigmentName = "R", MajorAmount = 1, MinorAmount = 24 } }
                    }
                }
            },
            MinorUnit = 48,
            CanNameVolumeList = new SmartObservableCollection<CanNameVolume> { new CanNameVolume("Gallon", 128) },
            DelimiterSettings = new FormulaDisplaySettings { MajorValue = "1", MajorTitle = "Ounces", MinorValue = "48", MinorTitle = "Shots" }
        };

        /// <summary>
        /// A Raima formula book of <see cref="SkyBook"/>, not yet in SQL, made in the folder by the
        /// program's creator (FormulaBookDaoRaima.CreateFormulaBook). The creator writes NAME.DAT,
        /// which is read as name.dat (file names are case-sensitive here). Run it as an earlier run
        /// (FreshDomain).
        /// </summary>
        public static object CreateRaimaFormulaBook(string folder, string part, string name)
        {
            // The book's units are ounces as major unit 1 and shots as minor unit 48, the same as
            // SkyBook's display settings.
            var delimiters = new NameDat
            {
                NameDatDirectory = folder, PartNumber = part, Version = "1.0",
                MajorTitle = "Ounces", MajorUnit = 1, MinorTitle = "Shots", MinorUnit = 48
            };
            // The same MRConfigDao instance goes to both RaimaDao and FormulaBookDaoRaima.
            var installed = new MRConfigDao();
            new FormulaBookDaoRaima(new RaimaDao(new Linker(), installed), null, installed).CreateFormulaBook(name, SkyBook(), delimiters, new RecordingLogger(), true, true);
            // File.Copy without overwrite throws if name.dat is already there, so the folder must
            // not hold one before this call.
            File.Copy(Path.Combine(folder, "NAME.DAT"), Path.Combine(folder, "name.dat"));
            return null;
        }

        /// <summary>
        /// FormulaRounding stays false unless a test sets it; CreateDaoFactory is the only user.
        /// </summary>
        private class Rounding : IFormulaRoundingSettings
        {
            public bool FormulaRounding { get; set; }
        }

        /// <summary>
        /// Script for a customer files database: customers with their colors and formulas, products
        /// and can sizes, colorant amounts, units, reflectance and gloss readings, BASE803 rows,
        /// config pairs, and a version row of 2.0. In T-SQL each CREATE VIEW must start its own
        /// batch, which is why GO lines separate the two views. The views join formulas with their
        /// customer, product, can size and BASE803 rows.
        /// </summary>
        public const string CustomerTables = @"
CREATE TABLE CUSTOMER (CUSTOMERID uniqueidentifier NOT NULL PRIMARY KEY, LASTNAME nvarchar(50) NULL, FIRSTNAME nvarchar(50) NULL, PHONENUMBER nvarchar(50) NULL,
  CONTRACTOR bit NULL, CITYSTATEZIP nvarchar(255) NULL, STREET nvarchar(255) NULL, EMAIL nvarchar(255) NULL, CREATIONDATE datetime NULL, IMPORTDATE datetime NULL,
  STOREID nvarchar(255) NULL, MarketDataConsentGranted bit NULL, DataStorageConsentGranted bit NULL)
CREATE TABLE COLOR (COLORID uniqueidentifier NOT NULL PRIMARY KEY, CUSTOMERID uniqueidentifier NOT NULL, R smallint NULL, G smallint NULL, B smallint NULL, SNAPSHOT varbinary(max) NULL)
CREATE TABLE FORMULA (FORMULAID uniqueidentifier NOT NULL PRIMARY KEY, COLORID uniqueidentifier NOT NULL, PRODUCTID uniqueidentifier NULL, FORMULACODE nvarchar(50) NULL,
  AUTOFORMULACODE bit NULL, BASEAMT float NULL, JOBDESC nvarchar(255) NULL, COLORDESC nvarchar(255) NULL, NOTES nvarchar(255) NULL, STOREID nvarchar(255) NULL,
  DATETIME datetime NULL, COLORNAME nvarchar(255) NULL, COLORNUMBER nvarchar(255) NULL, COLORSRC nvarchar(255) NULL, ILLUMINANT smallint NULL, MODE nvarchar(50) NULL,
  DEFAULTCAN nvarchar(50) NULL, DATABASEPARTNUMBER nvarchar(50) NULL, DATABASEVERSIONNUMBER nvarchar(10) NULL, COLORANTFILE nvarchar(255) NULL)
CREATE TABLE PRODUCTINFO (PRODUCTID uniqueidentifier NOT NULL PRIMARY KEY, UNITID uniqueidentifier NULL, SUPPLIER nvarchar(255) NULL, USETYPE nvarchar(255) NULL,
  SHEEN nvarchar(255) NULL, PRODLINE nvarchar(255) NULL, BASE nvarchar(255) NULL)
CREATE TABLE CANSIZE (PRODUCTID uniqueidentifier NOT NULL, CANSIZE nvarchar(50) NOT NULL, BASEAMT float NULL, BARCODE nvarchar(50) NULL, ALTBASE nvarchar(255) NULL)
CREATE TABLE AVAILABLECANSIZES (AVAILABLECANSIZEID uniqueidentifier NOT NULL PRIMARY KEY, PRODUCTID uniqueidentifier NOT NULL, CANSIZE nvarchar(50) NULL, BASEAMT float NULL, BARCODE nvarchar(50) NULL)
CREATE TABLE COLORANT (FORMULAID uniqueidentifier NOT NULL, PIGMENTID nvarchar(50) NOT NULL, MAJOR smallint NULL, MINOR smallint NULL, SUBMINOR smallint NULL,
  SUBSUBMINOR smallint NULL, R smallint NULL, G smallint NULL, B smallint NULL)
CREATE TABLE ALLCOLORANTS (ColorantID uniqueidentifier NOT NULL PRIMARY KEY, DATABASEPARTNUMBER nvarchar(50) NULL, DATABASEVERSIONNUMBER nvarchar(10) NULL,
  PIGMENTID nvarchar(50) NULL, R smallint NULL, G smallint NULL, B smallint NULL)
CREATE TABLE UNITS (UNITID uniqueidentifier NOT NULL PRIMARY KEY, MAJORUNIT real NULL, MAJORTITLE nvarchar(50) NULL, MAJORPREFIX nvarchar(50) NULL, MAJORSUFFIX nvarchar(50) NULL,
  MINORUNIT decimal(18, 6) NULL, MINORTITLE nvarchar(50) NULL, MINORPREFIX nvarchar(50) NULL, MINORSUFFIX nvarchar(50) NULL,
  SUBMINORUNIT decimal(18, 6) NULL, SUBMINORTITLE nvarchar(50) NULL, SUBMINORPREFIX nvarchar(50) NULL, SUBMINORSUFFIX nvarchar(50) NULL,
  SUBSUBMINORUNIT decimal(18, 6) NULL, SUBSUBMINORTITLE nvarchar(50) NULL, SUBSUBMINORPREFIX nvarchar(50) NULL, SUBSUBMINORSUFFIX nvarchar(50) NULL, TERMINATIONSTRING nvarchar(50) NULL)
CREATE TABLE REFLECTANCES (ColorID uniqueidentifier NOT NULL, Wavelength nvarchar(10) NOT NULL, Value float NOT NULL, Type smallint NOT NULL)
CREATE TABLE Gloss (ID uniqueidentifier NOT NULL PRIMARY KEY, ColorID uniqueidentifier NOT NULL, GlossAngle real NULL, Value real NULL)
CREATE TABLE BASE803 (BASE803ID uniqueidentifier NOT NULL PRIMARY KEY, FORMULAID uniqueidentifier NOT NULL, CALSETID int NULL, OVERFILLPERCENT real NULL,
  PREFILLPERCENT real NULL, TOPOFFCOLORANTID int NULL, WHILECOLORANTID int NULL)
CREATE TABLE CONFIG (CONFIGNAME nvarchar(50) NULL, CONFIGVALUE nvarchar(255) NULL)
CREATE TABLE CustomerDatabaseVersion (Version nvarchar(10) NOT NULL)
INSERT INTO CustomerDatabaseVersion (Version) VALUES (N'2.0')
GO
CREATE VIEW CustomerFormulaView AS SELECT FORMULA.FORMULAID, FORMULA.COLORID, FORMULA.PRODUCTID, FORMULA.FORMULACODE, FORMULA.AUTOFORMULACODE, FORMULA.BASEAMT,
  FORMULA.JOBDESC, FORMULA.COLORDESC, FORMULA.NOTES, FORMULA.STOREID, FORMULA.DATETIME, FORMULA.COLORNAME, FORMULA.COLORNUMBER, FORMULA.COLORSRC, FORMULA.ILLUMINANT,
  FORMULA.MODE, FORMULA.DEFAULTCAN, FORMULA.DATABASEPARTNUMBER, FORMULA.DATABASEVERSIONNUMBER, FORMULA.COLORANTFILE, COLOR.CUSTOMERID, COLOR.R, COLOR.G, COLOR.B,
  COLOR.SNAPSHOT, CUSTOMER.LASTNAME, CUSTOMER.FIRSTNAME, CUSTOMER.PHONENUMBER, PRODUCTINFO.UNITID, PRODUCTINFO.SUPPLIER, PRODUCTINFO.USETYPE, PRODUCTINFO.SHEEN,
  PRODUCTINFO.PRODLINE, PRODUCTINFO.BASE, CANSIZE.CANSIZE, CANSIZE.BARCODE, CANSIZE.ALTBASE, BASE803.BASE803ID, BASE803.CALSETID, BASE803.WHILECOLORANTID,
  BASE803.TOPOFFCOLORANTID, BASE803.OVERFILLPERCENT, BASE803.PREFILLPERCENT
  FROM FORMULA INNER JOIN COLOR ON FORMULA.COLORID = COLOR.COLORID INNER JOIN CUSTOMER ON COLOR.CUSTOMERID = CUSTOMER.CUSTOMERID
  INNER JOIN PRODUCTINFO ON FORMULA.PRODUCTID = PRODUCTINFO.PRODUCTID LEFT OUTER JOIN CANSIZE ON CANSIZE.PRODUCTID = FORMULA.PRODUCTID
  LEFT OUTER JOIN BASE803 ON BASE803.FORMULAID = FORMULA.FORMULAID
GO
CREATE VIEW CanSizeView AS SELECT FORMULA.FORMULAID, AVAILABLECANSIZES.CANSIZE, AVAILABLECANSIZES.BASEAMT, AVAILABLECANSIZES.BARCODE,
  CANSIZE.CANSIZE AS CanSizeCanSize, CANSIZE.BASEAMT AS CanSizeBaseAmt
  FROM FORMULA INNER JOIN AVAILABLECANSIZES ON AVAILABLECANSIZES.PRODUCTID = FORMULA.PRODUCTID LEFT OUTER JOIN CANSIZE ON CANSIZE.PRODUCTID = FORMULA.PRODUCTID";

        /// <summary>
        /// Tables the MelbeZa settings DAO reads. Colorant set settings, price bands and harmony
        /// settings are keyed on set name, band number and harmony name. COLORANTCOSTS has no key.
        /// Availability and enabled flags are stored as single characters.
        /// </summary>
        public const string MelbeZaTables = @"
CREATE TABLE COLORANTCOSTS (ColorantID nvarchar(50) NOT NULL, ColorantSetName nvarchar(255) NOT NULL, DatabasePartNumber nvarchar(50) NULL,
  DatabaseVersionNumber nvarchar(50) NULL, ColorantCost float NULL, IsAvailableForFormulation nvarchar(1) NULL)
CREATE TABLE COLORANTSETSETTINGS (ColorantSetName nvarchar(255) NOT NULL PRIMARY KEY, CanVolumeUnit nvarchar(50) NULL, CurrencyCode nvarchar(10) NULL)
CREATE TABLE PRICEBANDS (BandNum int NOT NULL PRIMARY KEY, BandId nvarchar(50) NULL, MaximumPrice float NULL)
CREATE TABLE COLORHARMONYSETTINGS (ColorHarmonyName nvarchar(50) NOT NULL PRIMARY KEY, IsEnabled nvarchar(1) NULL)";
    }
}
