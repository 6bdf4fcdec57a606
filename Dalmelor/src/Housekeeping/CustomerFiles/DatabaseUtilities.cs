/*
 * Moves customer and color formula data between a SQL Server store database and outside sources.
 * It writes the store's formulas to a tab-delimited text file, and it imports customers and
 * formulas from a Jet database with CUSTOMER and JOB tables or from a file of fixed-length
 * records; a third import is handed to CustomerFilesDatabaseMerger. Both converters fill detached
 * rows of the typed CustomerFiles dataset and pass them to CreateCustomerRecord, which writes one
 * customer, and to CreateColorRecord, which writes a color with its reflectances, unit scheme,
 * product, can sizes, formula and colorants in one transaction. One CustomerFiles instance is
 * passed through a whole import, so rows loaded by earlier lookups stay in its tables and take
 * part in later matching. Progress and completion reach listeners through the static ReadImportDb
 * and CloseImportDb events.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using SoldaTix;
using SoldaTix.Formulation;
using SoldaTix.Utility;
using GalsaRio.CustomerFiles;
using log4net;
using Dalmelor.Properties;
using CustomerFilesDatabaseMerger = Dalmelor.Housekeeping.CustomerFiles.CustomerFilesDatabaseMerger;

namespace Dalmelor.Housekeeping.CustomerFiles
{
    /// <summary>
    /// All members are static, so callers use the methods without creating an instance.
    /// </summary>
    class DatabaseUtilities
    {
        /// <summary>
        /// Length in bytes of one record in the file read by ConvertColorX; each loop step there
        /// reads exactly this many bytes into the buffer.
        /// </summary>
        private const int BYTES = 480;
        /// <summary>
        /// Width of the name field at the start of each record. With the widths below, the bytes
        /// read per record run from 0 to 438 of the 480: name 0–20, date 21–38, one skipped byte, a
        /// 39-byte field at 40, then nine 39-byte fields each followed by one separator byte,
        /// starting at byte 80.
        /// </summary>
        private const int FNAMELEN = 21;
        /// <summary>
        /// Width of the date-and-time text handed to ParseDateTime.
        /// </summary>
        private const int DATELEN = 18;
        /// <summary>
        /// Width of the field read after the date; ConvertColorX uses only its first five
        /// characters, as the product base, and stores no phone number from it.
        /// </summary>
        private const int PHONELEN = 39;
        /// <summary>
        /// Shared width of the five colorant lines, the two reflectance lines and the two note
        /// fields of each record.
        /// </summary>
        private const int NOTESLEN = 39;

        /// <summary>
        /// This holds the invariant culture, so amounts read from files always use a dot as the
        /// decimal separator.
        /// </summary>
        private static IFormatProvider _oEnCultureInfo = CultureInfo.InvariantCulture;

        /// <summary>
        /// Assigns the same invariant culture the field initializer already gives the shared field,
        /// so creating an instance changes no behavior.
        /// </summary>
        public DatabaseUtilities()
        {
            _oEnCultureInfo = CultureInfo.InvariantCulture;
        }

        /// <summary>
        /// Read once when the class is first used; each SQL Server method below opens a new
        /// connection with it and closes that connection in its finally block.
        /// </summary>
        private static readonly string ConnectionString = Settings.Default.ConnectionString;
        /// <summary>
        /// Receives import errors just before they are rethrown or before a record or job is
        /// skipped.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(DatabaseUtilities));

        /// <summary>
        /// Raised with a progress number: ConvertDataColor passes the index of the customer about
        /// to be processed, ConvertColorX a rounded percentage of the file, and ImportColorDesigner
        /// hands the delegate to the merger.
        /// </summary>
        public static event GenericEventWithArgumentHandler<int> ReadImportDb;
        /// <summary>
        /// Raised with true from the finally blocks of both converters, so listeners learn an
        /// import ended whether it succeeded or threw.
        /// </summary>
        public static event GenericEventWithArgumentHandler<bool> CloseImportDb;
        /// <summary>
        /// Only passed on to CustomerFilesDatabaseMerger by ImportColorDesigner below.
        /// </summary>
        public static event GenericEventWithArgumentHandler<string> UpdateMessageEvent;

        /// <summary>
        /// Writes one tab-separated line per formula in the store database and returns true, or
        /// false when anything throws. The can size join needs a CANSIZE row whose product and base
        /// amount match the formula, so a formula without one is not written. Each line holds 14
        /// tab-terminated fields, one empty field, then seven colorant slots of five fields each,
        /// 50 fields in all.
        /// </summary>
        public static bool ExportDBtoTabDelimitedFile(string strPath)
        {
            // Used only as a holder for the colorant rows of the formula being written.
            var oCustomerFiles = new GalsaRio.CustomerFiles.CustomerFiles();
            var oSQLDataAdapter = new SqlDataAdapter();
            var oDataTable = new DataTable();
            var oSQLcn = new SqlConnection(ConnectionString);

            try
            {
                string prefix = strPath;
                // Starting the search after the root keeps the drive part, such as "C:\", from
                // ever being passed to CreateDirectory.
                int SeparatorPosition = Path.GetPathRoot(prefix).Length;
                // Creates each parent directory in turn after the path root. For "C:\a\b\out.txt"
                // it checks "C:\a", then "C:\a\b". The last segment after the final backslash is the file
                // name and is never created as a directory.
                while (true)
                {
                    if (SeparatorPosition <= prefix.Length)
                    {
                        // IndexOf returns -1 once no backslash is left, which ends the loop before
                        // the file name is reached.
                        SeparatorPosition = prefix.IndexOf("\\", SeparatorPosition);
                        if (SeparatorPosition == -1)
                            break;

                        if (Directory.Exists(prefix.Substring(0, SeparatorPosition)) == false)
                        {
                            Directory.CreateDirectory(prefix.Substring(0, SeparatorPosition));
                        }
                        // Moving one past the separator lets the next IndexOf find the following
                        // backslash instead of the same one again.
                        SeparatorPosition = SeparatorPosition + 1;
                    }
                    else
                        break;
                }

                // Opened only after the folders exist; false makes it overwrite any file already
                // at the path.
                var oStreamWriter = new StreamWriter(strPath, false);

                // The query mixes comma joins, filtered in WHERE, with one INNER JOIN on COLOR;
                // ORDER BY PHONENUMBER keeps the formulas of one phone number together. The column
                // order matters, because the loop reads values by index: FormulaID is at 13, BASE
                // at 14 and ALTBASE at 15.
                oSQLDataAdapter.SelectCommand =
                        new SqlCommand(
                            "SELECT C.PHONENUMBER, C.LASTNAME, C.FIRSTNAME, C.STREET, C.CITYSTATEZIP, C.EMAIL, C.CONTRACTOR, F.[DATETIME] , F.DEFAULTCAN, F.BASEAMT, P.SUPPLIER, P.USETYPE, P.PRODLINE, F.FormulaID, P.BASE, S.ALTBASE FROM PRODUCTINFO AS P, FORMULA AS F, CANSIZE AS S, CUSTOMER AS C INNER JOIN COLOR ON (COLOR.CUSTOMERID = C.CUSTOMERID) WHERE F.COLORID = COLOR.COLORID AND P.PRODUCTID = F.PRODUCTID AND S.PRODUCTID = F.PRODUCTID AND S.BASEAMT = F.BASEAMT ORDER BY PHONENUMBER") { Connection = oSQLcn };

                // Opening the connection explicitly keeps it open across the main Fill and every
                // per-row colorant Fill; the finally block closes it.
                oSQLDataAdapter.SelectCommand.Connection.Open();
                oSQLDataAdapter.Fill(oDataTable);

                for (int iIndex = 0; iIndex < oDataTable.Rows.Count; iIndex++)
                {
                    var oValues = oDataTable.Rows[iIndex].ItemArray;

                    oStreamWriter.Write("{0}\t", oValues[0]); //phonenumber
                    oStreamWriter.Write("{0}\t", oValues[1]); //lastname
                    oStreamWriter.Write("{0}\t", oValues[2]); //firstname
                    oStreamWriter.Write("{0}\t", oValues[3]); //street
                    oStreamWriter.Write("{0}\t", oValues[4]); //citystatezip
                    oStreamWriter.Write("{0}\t", oValues[5]); //email
                    Console.WriteLine("oValues[6] is " + oValues[6]);
                    // A null CONTRACTOR converts to an empty string and is written as 0; any other
                    // value is cast to bool and written as 1 or 0.
                    if (!oValues[6].ToString().Equals(string.Empty))
                    {
                        oStreamWriter.Write("{0}\t", (bool)oValues[6] == true ? "1" : "0"); //contractor
                    }
                    else
                    {
                        oStreamWriter.Write("{0}\t", "0"); //contractor
                    }

                    oStreamWriter.Write("{0}\t", oValues[7]); //datetime
                    oStreamWriter.Write("{0}\t", oValues[8]); //defaultcan
                    oStreamWriter.Write("{0}\t", oValues[9]); //baseamt
                    oStreamWriter.Write("{0}\t", oValues[10]); //brand
                    oStreamWriter.Write("{0}\t", oValues[11]); //systemdesc
                    oStreamWriter.Write("{0}\t", oValues[12]); //productline
                    // The can size's ALTBASE replaces the product BASE whenever it has text; a
                    // null ALTBASE also reads as empty and falls back to BASE.
                    oStreamWriter.Write("{0}\t", oValues[15].ToString().Equals(string.Empty) ? oValues[14] : oValues[15]); //base

                    // A new command for each row, sharing the open connection, fetches the
                    // colorants of the formula whose id is at column 13.
                    oSQLDataAdapter.SelectCommand = new SqlCommand("SELECT * FROM COLORANT WHERE FORMULAID = @FORMULAID") { Connection = oSQLcn };
                    oSQLDataAdapter.SelectCommand.Parameters.AddWithValue("FORMULAID", oValues[13]);
                    // Fill appends rows, so clearing first keeps the colorants of earlier formulas
                    // from being written again on later lines.
                    oCustomerFiles.Clear();
                    oSQLDataAdapter.Fill(oCustomerFiles, "COLORANT");

                    // This extra tab leaves an empty field between the base and the first colorant
                    // slot.
                    oStreamWriter.Write("\t");
                    // Exactly seven slots are written: colorants past the seventh are left out and
                    // missing ones become four tabs, which are five empty fields, so every line
                    // has the same column count. With two colorants, slots 3 to 7 are empty.
                    for (int iColorantIndex = 0; iColorantIndex < 7; iColorantIndex++)
                    {
                        //colorant
                        if (iColorantIndex < oCustomerFiles.COLORANT.Count)
                        {

                            // Each slot is the pigment id followed by the four amount levels, from
                            // MAJOR down to SUBSUBMINOR, separated by tabs.
                            oStreamWriter.Write("{0}\t{1}\t{2}\t{3}\t{4}", oCustomerFiles.COLORANT[iColorantIndex].PIGMENTID, //pigmentid
                                oCustomerFiles.COLORANT[iColorantIndex].MAJOR, //major
                                oCustomerFiles.COLORANT[iColorantIndex].MINOR, //minor
                                oCustomerFiles.COLORANT[iColorantIndex].SUBMINOR, //subminor
                                oCustomerFiles.COLORANT[iColorantIndex].SUBSUBMINOR//subsubminor
                                );
                        }
                        else
                            oStreamWriter.Write("\t\t\t\t");

                        // No tab follows the seventh slot, so the line ends right after its last
                        // field.
                        if (iColorantIndex < 6)
                            oStreamWriter.Write("\t");
                    }

                    // Ends the current formula's line.
                    oStreamWriter.WriteLine("");
                }

                // Flushes the written lines to disk before true is returned.
                oStreamWriter.Close();
                return true;
            }
            catch (Exception)
            {
                // Any failure, such as a bad path or a database error, is reported only as false;
                // nothing is logged.
                return false;
            }
            finally
            {
                // Runs on both paths and closes the connection only when it was opened.
                if (oSQLcn.State != ConnectionState.Closed)
                    oSQLcn.Close();
            }
        }

        /// <summary>
        /// Imports customers that have jobs from a Jet database, together with their jobs as
        /// formulas. flOzSelection 0 uses 32 shots per ounce, and any other value uses 48. It
        /// returns customer and formula counts. Any exception is logged and passed on to the
        /// caller. Rows already written stay in the store database. CloseImportDb always fires.
        /// </summary>
        public static CustomerFormulaTotalWrapper ConvertDataColor(string sDBPath, int flOzSelection, IMessageShower msgBoxShower)
        {
            // Passed to every CreateCustomerRecord and CreateColorRecord call of this import, so
            // its tables gather the rows those methods load and add.
            var oCustomerFiles = new GalsaRio.CustomerFiles.CustomerFiles();

            var objectOleCN = new OleDbConnection();
            var oDSData = new DataSet();
            var oCustomerTable = new DataTable("CUSTOMER");
            var objectOleDA = new OleDbDataAdapter();
            GalsaRio.CustomerFiles.CustomerFiles.CUSTOMERRow oCustomerRow;
            GalsaRio.CustomerFiles.CustomerFiles.FORMULARow oFormulaRow;
            GalsaRio.CustomerFiles.CustomerFiles.UNITSRow oUnits;
            GalsaRio.CustomerFiles.CustomerFiles.COLORRow oColor;

            // iTotalFormulas counts only jobs that reach CreateColorRecord; iTotalCustomers counts
            // every customer processed, including one whose jobs were all skipped.
            int iTotalFormulas = 0;
            int iTotalCustomers = 0;
            // One timestamp taken before the loop, so every customer of this import gets the same
            // creation and import dates.
            var now = DateTime.Now;
            var oCustomerFormulaTotal = new CustomerFormulaTotalWrapper();

            try
            {
                // One unit scheme serves the whole import and is not written here;
                // CreateColorRecord looks for an identical stored scheme and inserts this one only
                // if none is found.
                oUnits = oCustomerFiles.UNITS.NewUNITSRow();
                oUnits.UNITID = Guid.NewGuid();
                oUnits.MAJORUNIT = 1;
                oUnits.MAJORPREFIX = "";
                oUnits.MAJORSUFFIX = "Y";
                oUnits.MAJORTITLE = "Ounces:";
                // Only the minor unit depends on flOzSelection. With 32, 2 and 2 below, one major
                // unit holds 128 smallest steps; with 48 it holds 192.
                oUnits.MINORUNIT = (flOzSelection == 0 ? 32 : 48);
                oUnits.MINORPREFIX = "";
                oUnits.MINORSUFFIX = "";
                oUnits.MINORTITLE = "Shots:";
                oUnits.SUBMINORUNIT = 2;
                oUnits.SUBMINORPREFIX = ".";
                oUnits.SUBMINORSUFFIX = "<*5>";
                oUnits.SUBMINORTITLE = "Half Shots:";
                oUnits.SUBSUBMINORUNIT = 2;
                oUnits.SUBSUBMINORPREFIX = "+";
                oUnits.SUBSUBMINORSUFFIX = "/4";
                oUnits.SUBSUBMINORTITLE = "Quarter Shots:";
                oUnits.TERMINATIONSTRING = "";

                // The file path goes straight into the Jet OLE DB connection string; Mode=Share
                // Deny None opens the file without locking out other users.
                objectOleCN.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;User ID=Admin;Data Source=" + sDBPath + ";Mode=Share Deny None;Extended Properties='';Jet OLEDB:System database='';Jet OLEDB:Registry Path='';Jet OLEDB:Engine Type=3;Jet OLEDB:Database Locking Mode=0;Jet OLEDB:Global Partial Bulk Ops=2;Jet OLEDB:Global Bulk Transactions=1;Jet OLEDB:Create System Database=False;Jet OLEDB:Encrypt Database=False;Jet OLEDB:Don't Copy Locale on Compact=False;Jet OLEDB:Compact Without Replica Repair=False;Jet OLEDB:SFP=False";
                objectOleCN.Open();

                // Only customers that have at least one job are loaded, while every job row is
                // loaded; jobs are later matched to customers in memory by CUSTOMERKEY.
                objectOleDA.SelectCommand = new OleDbCommand("SELECT * FROM CUSTOMER WHERE CUSTOMERKEY IN (SELECT DISTINCT CUSTOMERKEY FROM JOB)");
                objectOleDA.SelectCommand.Connection = objectOleCN;
                // The same adapter and connection serve both queries; only the command text
                // changes between the two Fill calls.
                objectOleDA.Fill(oDSData, "CUSTOMER");

                objectOleDA.SelectCommand.CommandText = "SELECT * FROM JOB";
                objectOleDA.Fill(oDSData, "JOB");

                // Both tables are now in memory, so the Jet file is closed before any write to the
                // store database starts.
                objectOleCN.Close();

                oCustomerTable = oDSData.Tables["CUSTOMER"];
                DataTable oJobTable = oDSData.Tables["JOB"];

                // One detached row is created once and refilled for each customer; it is never
                // added to the dataset and only carries values to CreateCustomerRecord.
                oCustomerRow = oCustomerFiles.CUSTOMER.NewCUSTOMERRow();
                //for the customer records

                for (int iCustomerLoop = 0; iCustomerLoop < oCustomerTable.Rows.Count; iCustomerLoop++)
                {
                    // Passes the zero-based index of the customer about to be processed, not a
                    // percentage; with 40 customers, listeners see 0 through 39.
                    GenericEventWithArgumentHandlerHelper.FireEvent(ReadImportDb, iCustomerLoop);
                    DataRow oRow = oCustomerTable.Rows[iCustomerLoop];
                    oCustomerRow.LASTNAME = (string)oRow["CUSTOMERNAME"];
                    oCustomerRow.FIRSTNAME = "";
                    // Resetting the id to empty on every pass makes CreateCustomerRecord assign a
                    // fresh Guid and write it back into this row, which the COLOR rows below then
                    // read.
                    oCustomerRow.CUSTOMERID = Guid.Empty;
                    oCustomerRow.STREET = oRow["ADDRESS1"].ToString();
                    // A space is added only when text comes before the next part, e.g. ADDRESS1
                    // "12 Oak St" and ADDRESS2 "Unit 4" give "12 Oak St Unit 4", while an empty
                    // ADDRESS1 gives just "Unit 4".
                    if (oCustomerRow.STREET.Length > 0)
                        oCustomerRow.STREET += " ";
                    oCustomerRow.STREET += oRow["ADDRESS2"].ToString();
                    oCustomerRow.CONTRACTOR = false;
                    oCustomerRow.CITYSTATEZIP = oRow["CITY"].ToString();
                    // City, state and zip are joined the same way, so CITY "X", STATE "Y" and
                    // ZIPCODE "1" give "X Y 1", and an empty STATE leaves "X 1".
                    if (oCustomerRow.CITYSTATEZIP.Length > 0)
                        oCustomerRow.CITYSTATEZIP += " ";
                    oCustomerRow.CITYSTATEZIP += oRow["STATE"].ToString();
                    if (oCustomerRow.CITYSTATEZIP.Length > 0)
                        oCustomerRow.CITYSTATEZIP += " ";
                    oCustomerRow.CITYSTATEZIP += oRow["ZIPCODE"].ToString();
                    oCustomerRow.PHONENUMBER = oRow["PHONENUMBER"].ToString();
                    oCustomerRow.CREATIONDATE = now;
                    oCustomerRow.EMAIL = "";
                    oCustomerRow.IMPORTDATE = now;
                    oCustomerRow.STOREID = "";

                    // The customer is written in its own committed transaction before any of its
                    // jobs, so it stays stored even when every job is skipped or a later step
                    // throws.
                    CreateCustomerRecord(oCustomerFiles, oCustomerRow);

                    // Single quotes in the key are doubled so the DataTable filter stays a valid
                    // string literal; a key A'B is matched as 'A''B'.
                    foreach (DataRow oJobRow in oJobTable.Select("CUSTOMERKEY = '" + oRow["CUSTOMERKEY"].ToString().Replace("'", "''") + "'"))
                    {
                        oFormulaRow = oCustomerFiles.FORMULA.NewFORMULARow();

                        // Each job becomes one formula whose code is its job number, so automatic
                        // code generation is switched off.
                        oFormulaRow.AUTOFORMULACODE = false;
                        oFormulaRow.FORMULACODE = oJobRow["JOBNUMBER"].ToString();
                        oFormulaRow.FORMULAID = Guid.NewGuid();
                        oFormulaRow.COLORNAME = oJobRow["COLORNAME"].ToString();
                        oFormulaRow.COLORNUMBER = oJobRow["COLORNUMBER"].ToString();
                        oFormulaRow.COLORDESC = oJobRow["PAINTUSE"].ToString();
                        oFormulaRow.JOBDESC = oJobRow["JOBNAME"].ToString();
                        oFormulaRow.STOREID = "";
                        oFormulaRow.ILLUMINANT = 1;

                        String sGlosGeo = oJobRow["GLOSSGEOMETRY"].ToString();
                        String sGlosVal = oJobRow["GLOSSVALUE"].ToString();
                        float GlosVal = 0;
                        // The gloss tag is built only when GLOSSVALUE has text that converts to a
                        // positive number, and the original text goes into the tag: geometry "2"
                        // with value "45" puts <Gloss Angle="60">45</Gloss> into STOREID. Any
                        // other geometry leaves STOREID empty.
                        if (!SoldaTix.Utility.StringUtils.IsEmpty(sGlosVal))
                            GlosVal = SoldaTix.Utility.StringUtils.ToFloat(sGlosVal);

                        if (GlosVal > 0)
                        {
                            //0 => undefined
                            //1 => 20
                            //2 => 60
                            //3 => 80
                            if (sGlosGeo.Equals("0"))
                                oFormulaRow.STOREID = "";
                            else if (sGlosGeo.Equals("1"))
                                oFormulaRow.STOREID = "<Gloss Angle=\"20\">" + sGlosVal + "</Gloss>";
                            else if (sGlosGeo.Equals("2"))
                                oFormulaRow.STOREID = "<Gloss Angle=\"60\">" + sGlosVal + "</Gloss>";
                            else if (sGlosGeo.Equals("3"))
                                oFormulaRow.STOREID = "<Gloss Angle=\"80\">" + sGlosVal + "</Gloss>";
                        }

                        oFormulaRow.NOTES = oJobRow["NOTE1"].ToString();
                        // A space is added after the running text whenever it is non-empty, so
                        // NOTE1 "a", an empty NOTE2 and NOTE3 "b" give "a  b" with two spaces.
                        if (oFormulaRow.NOTES.Length > 0)
                            oFormulaRow.NOTES += " ";
                        oFormulaRow.NOTES += oJobRow["NOTE2"].ToString();
                        if (oFormulaRow.NOTES.Length > 0)
                            oFormulaRow.NOTES += " ";
                        oFormulaRow.NOTES += oJobRow["NOTE3"].ToString();

                        // THEDATE is read as month/day/year text; text that does not split into
                        // exactly three parts gets the current time.
                        string strDateCode = oJobRow["THEDATE"].ToString();
                        string[] strDate = strDateCode.Split(new char[] { '/' });

                        if (strDate.Length == 3)
                        {
                            try
                            {
                                var iMonth = int.Parse(strDate[0]);
                                var iDay = int.Parse(strDate[1]);
                                var iYear = int.Parse(strDate[2]);
                                // Years under 1000 are taken as short years: above 70 they get
                                // 1900 added, otherwise 2000, so 3/14/98 becomes 14 March 1998 and
                                // 3/14/05 becomes 14 March 2005.
                                if (iYear < 1000)
                                {
                                    if (iYear > 70)
                                        iYear = iYear + 1900;
                                    else
                                        iYear = iYear + 2000;
                                }
                                oFormulaRow.DATETIME = new DateTime(iYear, iMonth, iDay, 0, 0, 0, 0);
                            }
                            catch (Exception)
                            {
                                oFormulaRow.DATETIME = DateTime.Now;
                            }
                        }
                        else
                        {
                            oFormulaRow.DATETIME = DateTime.Now;
                        }

                        // A new color for each job, with no RGB, owned by the customer id that
                        // CreateCustomerRecord set above.
                        oColor = oCustomerFiles.COLOR.NewCOLORRow();
                        oColor.SetRNull();
                        oColor.SetGNull();
                        oColor.SetBNull();
                        oColor.COLORID = Guid.NewGuid();
                        oColor.CUSTOMERID = oCustomerRow.CUSTOMERID;

                        // The formula is linked to the color through this shared id;
                        // CreateColorRecord writes the color before the formula.
                        oFormulaRow.COLORID = oColor.COLORID;
                        oFormulaRow.COLORSRC = "";

                        // The variable is reused to hold the lowercased FORMULASIZE text.
                        strDateCode = oJobRow["FORMULASIZE"].ToString();
                        strDateCode = strDateCode.ToLower();
                        // Each job gets its own product row under a new id, which the formula and
                        // the can sizes below share.
                        GalsaRio.CustomerFiles.CustomerFiles.PRODUCTINFORow oProductInfoRow = oCustomerFiles.PRODUCTINFO.NewPRODUCTINFORow();
                        oFormulaRow.PRODUCTID = oProductInfoRow.PRODUCTID = Guid.NewGuid();
                        oProductInfoRow.BASE = oJobRow["SPECTROBASE"].ToString();
                        oProductInfoRow.SUPPLIER = oJobRow["MANUFACTURER"].ToString();
                        oProductInfoRow.USETYPE = oJobRow["SYSTEM"].ToString();
                        oProductInfoRow.SHEEN = "";
                        oProductInfoRow.PRODLINE = oJobRow["BRAND"].ToString();
                        // Points at the import's unit scheme; CreateColorRecord may replace it
                        // with the id of an identical stored scheme.
                        oProductInfoRow.UNITID = oUnits.UNITID;

                        // The can size comes from words in the size text: "5 gallons" or "five
                        // gallon" give 640, any other text with "gallon" gives 128, and "quart"
                        // gives 32. These base amounts are ounces per can, matching the Ounces
                        // major unit.
                        if (((strDateCode.IndexOf("5") > -1) || (strDateCode.IndexOf("five") > -1)) && strDateCode.IndexOf("gallon") > -1)
                        {
                            oFormulaRow.BASEAMT = 640;
                            oFormulaRow.DEFAULTCAN = "5 Gallon";
                        }
                        else if (strDateCode.IndexOf("one gallon") > -1 || strDateCode.IndexOf("gallon") > -1)
                        {
                            oFormulaRow.BASEAMT = 128;
                            oFormulaRow.DEFAULTCAN = "Gallon";
                        }
                        else if (strDateCode.IndexOf("quart") > -1)
                        {
                            oFormulaRow.BASEAMT = 32;
                            oFormulaRow.DEFAULTCAN = "Quart";
                        }
                        else
                        {
                            // A job whose size text matches none of these is skipped: nothing of
                            // it is written and it is not counted.
                            continue;
                        }

                        // Every product gets the same three can sizes; CreateColorRecord inserts
                        // those whose name is not yet in its CANSIZE table.
                        GalsaRio.CustomerFiles.CustomerFiles.CANSIZERow[] oCanSize = new GalsaRio.CustomerFiles.CustomerFiles.CANSIZERow[3];

                        oCanSize[0] = oCustomerFiles.CANSIZE.NewCANSIZERow();
                        oCanSize[0].ALTBASE = "";
                        oCanSize[0].BARCODE = "";
                        oCanSize[0].BASEAMT = 32;
                        oCanSize[0].CANSIZE = "Quart";
                        oCanSize[0].PRODUCTID = oProductInfoRow.PRODUCTID;

                        oCanSize[1] = oCustomerFiles.CANSIZE.NewCANSIZERow();
                        oCanSize[1].ALTBASE = "";
                        oCanSize[1].BARCODE = "";
                        oCanSize[1].BASEAMT = 128;
                        oCanSize[1].CANSIZE = "Gallon";
                        oCanSize[1].PRODUCTID = oProductInfoRow.PRODUCTID;

                        oCanSize[2] = oCustomerFiles.CANSIZE.NewCANSIZERow();
                        oCanSize[2].ALTBASE = "";
                        oCanSize[2].BARCODE = "";
                        oCanSize[2].BASEAMT = 640;
                        oCanSize[2].CANSIZE = "5 Gallon";
                        oCanSize[2].PRODUCTID = oProductInfoRow.PRODUCTID;

                        // Counts how many of INGRED1 to INGRED6 have text; the loop below reads
                        // that many fields, starting from INGRED1.
                        int iTotalcolorants = 0;
                        for (int i = 0; i < 6; i++)
                        {
                            if (oJobRow["INGRED" + (i + 1)].ToString().Length > 0)
                                iTotalcolorants++;
                        }
                        GalsaRio.CustomerFiles.CustomerFiles.COLORANTRow[] colorantArray = new GalsaRio.CustomerFiles.CustomerFiles.COLORANTRow[iTotalcolorants];

                        bool bSkipFormula = false;
                        for (int index = 0; index < iTotalcolorants; index++)
                        {
                            colorantArray[index] = oCustomerFiles.COLORANT.NewCOLORANTRow();
                            colorantArray[index].FORMULAID = oFormulaRow.FORMULAID;

                            // Ingredient text is uppercased and split on '-': the part before is
                            // the pigment id and the part after is the amount. Text without '-'
                            // has no second part, so reading it throws and the job is skipped.
                            strDateCode = oJobRow["INGRED" + (index + 1)].ToString().ToUpper();
                            strDate = strDateCode.Split(new char[] { '-' });
                            colorantArray[index].PIGMENTID = strDate[0];

                            try
                            {
                                // With a 'Y' the amount is already in levels, e.g. "w-1y12+1"
                                // gives pigment W with MAJOR 1, MINOR 12, SUBMINOR 1 and
                                // SUBSUBMINOR 0.
                                if (strDate[1].IndexOf("Y") >= 0)
                                {
                                    strDate = strDate[1].Split(new char[] { 'Y' });
                                    colorantArray[index].MAJOR = short.Parse(strDate[0]);
                                    strDate = strDate[1].Split(new char[] { '+' });
                                    colorantArray[index].MINOR = short.Parse(strDate[0]);
                                    colorantArray[index].SUBMINOR = short.Parse(strDate[1]);
                                    colorantArray[index].SUBSUBMINOR = 0;
                                }
                                else
                                {
                                    // Without 'Y' the amount is a decimal count of major units
                                    // that GetPartsFromVolume splits into levels; 1.3 with 32
                                    // minor units per major gives 1, 9, 1, 0.
                                    IPigmentQuantity pigmentQuantity = new PigmentQuantity { Amount = float.Parse(strDate[1]) };

                                    GetPartsFromVolume(oUnits, pigmentQuantity);
                                    colorantArray[index].MAJOR = (short)pigmentQuantity.MajorAmount;
                                    colorantArray[index].MINOR = (short)pigmentQuantity.MinorAmount;
                                    colorantArray[index].SUBMINOR = (short)pigmentQuantity.SubMinorAmount;
                                    colorantArray[index].SUBSUBMINOR = (short)pigmentQuantity.SubSubMinorAmount;
                                }

                                // RGBColor is read only when not null; FromWin32 takes red from
                                // the lowest byte of the number. The same job color is copied onto
                                // each of its colorants.
                                if (oJobRow["RGBColor"].GetType() != typeof(System.DBNull))
                                {
                                    Color color = ColorTranslator.FromWin32((int)oJobRow["RGBColor"]);
                                    colorantArray[index].R = color.R;
                                    colorantArray[index].G = color.G;
                                    colorantArray[index].B = color.B;
                                }
                            }
                            catch (Exception ex)
                            {
                                // One bad ingredient logs the error and abandons the whole job;
                                // the rows made so far stay detached, so nothing of the job is
                                // written.
                                Log.ErrorFormat("Could not import formula " + oJobRow["FormulaNumber"] + " due to exception " + ex.Message, ex);
                                new FormulaScaler(0, 0, 0, 0);
                                colorantArray[index].MAJOR = colorantArray[index].MINOR = colorantArray[index].SUBMINOR = colorantArray[index].SUBSUBMINOR = 0;
                                colorantArray[index].SetRNull();
                                colorantArray[index].SetGNull();
                                colorantArray[index].SetBNull();
                                bSkipFormula = true;
                                break;
                            }
                        }

                        if (bSkipFormula)
                            continue;

                        GalsaRio.CustomerFiles.CustomerFiles.REFLECTANCESRow[] oReflectances;
                        // REFLECT400 must hold a float. A positive value marks a measured job: all
                        // 16 columns from REFLECT400 to REFLECT700 in steps of 20 are copied, so
                        // index 3 reads REFLECT460 and is stored as wavelength R460.
                        if ((float)oJobRow["REFLECT400"] > 0)
                        {
                            oReflectances = new GalsaRio.CustomerFiles.CustomerFiles.REFLECTANCESRow[16];
                            for (int iRflIndex = 0; iRflIndex < 16; iRflIndex++)
                            {
                                oReflectances[iRflIndex] = oCustomerFiles.REFLECTANCES.NewREFLECTANCESRow();
                                oReflectances[iRflIndex].ColorID = oColor.COLORID;
                                oReflectances[iRflIndex].Type = 4;
                                oReflectances[iRflIndex].Value = (float)oJobRow["REFLECT" + (400 + (iRflIndex * 20))];
                                oReflectances[iRflIndex].Wavelength = "R" + (400 + (iRflIndex * 20));
                            }
                            oFormulaRow.MODE = "Measure";
                        }
                        else
                        {
                            // Without a measurement no reflectance rows are passed, and
                            // CreateColorRecord writes none.
                            oReflectances = null;
                            oFormulaRow.MODE = "ManualEntry";
                        }

                        // Color, formula, product, can sizes and colorants of this job are written
                        // in one transaction.
                        CreateColorRecord(oCustomerFiles, oColor, oFormulaRow, oCanSize, oProductInfoRow, oUnits, colorantArray, oReflectances);
                        iTotalFormulas = iTotalFormulas + 1;
                    }

                    iTotalCustomers++;
                }

                // Totals are set only after the loop finishes; when an exception is rethrown, no
                // totals reach the caller.
                oCustomerFormulaTotal.SetTotalCustomers(iTotalCustomers);
                oCustomerFormulaTotal.SetTotalFormulas(iTotalFormulas);
            }
            catch (Exception ex)
            {
                Log.Error("Could not import database " + sDBPath, ex);
                throw;
            }
            finally
            {
                GenericEventWithArgumentHandlerHelper.FireEvent(CloseImportDb, true);
            }

            return oCustomerFormulaTotal;
        }

        /// <summary>
        /// Inserts one customer in its own transaction and returns the insert's affected row count.
        /// An empty CUSTOMERID makes it look up rows with the same last name, first name and phone,
        /// and a set id makes it look up that id; either way the matches are loaded into
        /// customerFiles.CUSTOMER. A copy of oCustomerRow is then added to that table and inserted,
        /// with a new Guid when the id was empty.
        /// </summary>
        public static int CreateCustomerRecord(GalsaRio.CustomerFiles.CustomerFiles customerFiles, GalsaRio.CustomerFiles.CustomerFiles.CUSTOMERRow oCustomerRow)
        {
            var oCustomerCommand = new SqlCommand();
            var oSQLDataAdapter = new SqlDataAdapter();

            var oSQLcn = new SqlConnection(ConnectionString);

            try
            {
                oSQLcn.Open();
                // The lookup and the insert run in this transaction; a throw before Commit leaves
                // it uncommitted, and closing the connection in finally rolls it back.
                SqlTransaction oSQLTransaction = oSQLcn.BeginTransaction();

                if (oCustomerRow.CUSTOMERID == Guid.Empty)
                {
                    oCustomerCommand.Connection = oSQLcn;
                    oCustomerCommand.Transaction = oSQLTransaction;
                    oCustomerCommand.CommandText = "SELECT * FROM CUSTOMER WHERE LASTNAME = @LASTNAME AND FIRSTNAME = @FIRSTNAME AND PHONENUMBER = @PHONENUMBER";
                    oCustomerCommand.CommandType = CommandType.Text;
                    oCustomerCommand.Parameters.AddWithValue("FIRSTNAME", oCustomerRow.FIRSTNAME);
                    oCustomerCommand.Parameters.AddWithValue("LASTNAME", oCustomerRow.LASTNAME);
                    oCustomerCommand.Parameters.AddWithValue("PHONENUMBER", oCustomerRow.PHONENUMBER);
                    oSQLDataAdapter.SelectCommand = oCustomerCommand;
                    // Fill appends the matching rows to the CUSTOMER table of the dataset the
                    // caller passed in.
                    oSQLDataAdapter.Fill(customerFiles, "CUSTOMER");
                }
                else
                {
                    oCustomerCommand.Connection = oSQLcn;
                    oCustomerCommand.CommandText = "SELECT * FROM CUSTOMER WHERE\tCUSTOMERID = @CUSTOMERID";
                    oCustomerCommand.CommandType = CommandType.Text;
                    oCustomerCommand.Transaction = oSQLTransaction;
                    oCustomerCommand.Parameters.AddWithValue("CUSTOMERID", oCustomerRow.CUSTOMERID);
                    oSQLDataAdapter.SelectCommand = oCustomerCommand;
                    oSQLDataAdapter.Fill(customerFiles, "CUSTOMER");
                }

                // The copy added to the in-memory table is what ConvertColorX scans when it checks
                // whether a customer was already seen.
                var customerRow = customerFiles.CUSTOMER.NewCUSTOMERRow();
                customerRow.FIRSTNAME = oCustomerRow.FIRSTNAME;
                customerRow.LASTNAME = oCustomerRow.LASTNAME;
                customerRow.CITYSTATEZIP = oCustomerRow.CITYSTATEZIP;
                customerRow.STREET = oCustomerRow.STREET;
                customerRow.CONTRACTOR = oCustomerRow.CONTRACTOR;
                customerRow.CREATIONDATE = oCustomerRow.CREATIONDATE;
                customerRow.EMAIL = oCustomerRow.EMAIL;
                customerRow.IMPORTDATE = oCustomerRow.IMPORTDATE;
                customerRow.PHONENUMBER = oCustomerRow.PHONENUMBER;

                // The chained assignment puts the same new Guid into both rows; the caller's row
                // is the one its later COLOR rows read.
                if (oCustomerRow.CUSTOMERID == Guid.Empty)
                    customerRow.CUSTOMERID = oCustomerRow.CUSTOMERID = Guid.NewGuid();
                else
                    customerRow.CUSTOMERID = oCustomerRow.CUSTOMERID;

                // AddCUSTOMERRow changes only the dataset; the INSERT below is what writes the
                // database.
                customerFiles.CUSTOMER.AddCUSTOMERRow(customerRow);

                oSQLDataAdapter.InsertCommand = new SqlCommand("INSERT INTO CUSTOMER (CUSTOMERID, FIRSTNAME, LASTNAME, PHONENUMBER, CITYSTATEZIP, STREET, EMAIL, CONTRACTOR, IMPORTDATE, CREATIONDATE) VALUES  (@CUSTOMERID, @FIRSTNAME, @LASTNAME, @PHONENUMBER, @CITYSTATEZIP, @STREET, @EMAIL, @CONTRACTOR, @IMPORTDATE, @CREATIONDATE)")
                { Connection = oSQLcn, Transaction = oSQLTransaction };
                oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("FIRSTNAME", customerRow.FIRSTNAME);
                oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("LASTNAME", customerRow.LASTNAME);
                oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("PHONENUMBER", customerRow.PHONENUMBER);
                oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("CITYSTATEZIP", customerRow.CITYSTATEZIP);
                oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("STREET", customerRow.STREET);
                oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("EMAIL", customerRow.EMAIL);
                oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("CONTRACTOR", customerRow.CONTRACTOR);
                oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("IMPORTDATE", customerRow.IMPORTDATE);
                oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("CREATIONDATE", customerRow.CREATIONDATE);
                oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("CUSTOMERID", customerRow.CUSTOMERID);

                // ExecuteNonQuery returns the number of rows inserted, which becomes the return
                // value once the commit succeeds.
                int iRetVal = oSQLDataAdapter.InsertCommand.ExecuteNonQuery();

                oSQLTransaction.Commit();
                return iRetVal;
            }
            finally
            {
                if (oSQLcn.State != ConnectionState.Closed)
                    oSQLcn.Close();
            }
        }

        /// <summary>
        /// Writes one color and, unless oFormula is null, its formula with units, product, can
        /// sizes and colorants, all in one transaction on a new connection. Lookups fill
        /// customerFiles, and their results decide the unit id and which can sizes are inserted.
        /// The steps run in a fixed order, COLOR, REFLECTANCES, UNITS, PRODUCTINFO, CANSIZE,
        /// FORMULA, COLORANT, so every id a row refers to is written first. If any step throws,
        /// nothing is committed.
        /// </summary>
        public static void CreateColorRecord(GalsaRio.CustomerFiles.CustomerFiles customerFiles, GalsaRio.CustomerFiles.CustomerFiles.COLORRow oColor, GalsaRio.CustomerFiles.CustomerFiles.FORMULARow oFormula, GalsaRio.CustomerFiles.CustomerFiles.CANSIZERow[] oCanSize, GalsaRio.CustomerFiles.CustomerFiles.PRODUCTINFORow oProductInfo, GalsaRio.CustomerFiles.CustomerFiles.UNITSRow oUnits, GalsaRio.CustomerFiles.CustomerFiles.COLORANTRow[] oColorants, GalsaRio.CustomerFiles.CustomerFiles.REFLECTANCESRow[] oRefl)
        {
            var oSQLDataAdapter = new SqlDataAdapter();
            var oSQLcn = new SqlConnection(ConnectionString);

            try
            {
                oSQLcn.Open();
                // Both the select and the insert command get this transaction, since SqlClient
                // refuses to run a command without it on a connection that has a pending local
                // transaction.
                SqlTransaction oSQLTransaction = oSQLcn.BeginTransaction();

                oSQLDataAdapter.InsertCommand = new SqlCommand();
                oSQLDataAdapter.InsertCommand.Connection = oSQLcn;
                oSQLDataAdapter.SelectCommand = new SqlCommand();
                oSQLDataAdapter.SelectCommand.Connection = oSQLcn;
                oSQLDataAdapter.SelectCommand.Transaction = oSQLTransaction;

                oSQLDataAdapter.InsertCommand.Transaction = oSQLTransaction;
                oSQLDataAdapter.InsertCommand.Connection = oSQLcn;

                oSQLDataAdapter.InsertCommand.CommandText = "INSERT INTO COLOR (CUSTOMERID, COLORID, R, G, B)  VALUES(@CUSTOMERID, @COLORID, @R, @G, @B)";
                // Parameters are cleared before each statement because the one InsertCommand
                // object is reused for every table.
                oSQLDataAdapter.InsertCommand.Parameters.Clear();
                oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("CUSTOMERID", oColor.CUSTOMERID);
                oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("COLORID", oColor.COLORID);
                // Unset RGB channels are sent as DBNull so the columns store NULL; both converters
                // leave all three unset.
                if (!oColor.IsRNull())
                    oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("R", oColor.R);
                else
                    oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("R", DBNull.Value);
                if (!oColor.IsGNull())
                    oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("G", oColor.G);
                else
                    oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("G", DBNull.Value);
                if (!oColor.IsBNull())
                    oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("B", oColor.B);
                else
                    oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("B", DBNull.Value);

                oSQLDataAdapter.InsertCommand.ExecuteNonQuery();

                // A null array means no measurement; otherwise each row is inserted under
                // oColor.COLORID with its own type, wavelength and value.
                if (oRefl != null)
                {
                    foreach (var oRflRow in oRefl)
                    {
                        oSQLDataAdapter.InsertCommand.CommandText = "INSERT INTO REFLECTANCES (COLORID, TYPE, Value, Wavelength) VALUES (@COLORID, @TYPE, @Value, @Wavelength)";
                        oSQLDataAdapter.InsertCommand.Parameters.Clear();

                        oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("COLORID", oColor.COLORID);
                        oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("TYPE", oRflRow.Type);
                        oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("Wavelength", oRflRow.Wavelength);
                        oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("Value", oRflRow.Value);
                        oSQLDataAdapter.InsertCommand.ExecuteNonQuery();
                    }
                }

                // With no formula, only the color and its reflectances are committed and every
                // later step is skipped.
                if (oFormula == null)
                {
                    oSQLTransaction.Commit();
                    return;
                }

                // The scheme is matched on all seventeen descriptive fields, so schemes that
                // differ only in MINORUNIT 32 versus 48, or in MAJORSUFFIX, are stored separately.
                if (oUnits != null)
                {
                    oSQLDataAdapter.SelectCommand.CommandText = "SELECT * FROM UNITS WHERE MAJORUNIT = @MAJORUNIT " +
                                                              "AND MAJORPREFIX = @MAJORPREFIX AND MAJORSUFFIX = @MAJORSUFFIX AND MAJORTITLE = @MAJORTITLE " +
                                                              "AND MINORUNIT = @MINORUNIT AND MINORPREFIX = @MINORPREFIX AND MINORSUFFIX = @MINORSUFFIX AND MINORTITLE = @MINORTITLE " +
                                                              "AND SUBMINORUNIT = @SUBMINORUNIT AND SUBMINORPREFIX = @SUBMINORPREFIX AND SUBMINORSUFFIX = @SUBMINORSUFFIX AND SUBMINORTITLE = @SUBMINORTITLE " +
                                                              "AND SUBSUBMINORUNIT = @SUBSUBMINORUNIT AND SUBSUBMINORPREFIX = @SUBSUBMINORPREFIX AND SUBSUBMINORSUFFIX = @SUBSUBMINORSUFFIX AND SUBSUBMINORTITLE = @SUBSUBMINORTITLE " +
                                                              "AND TERMINATIONSTRING = @TERMINATIONSTRING";

                    oSQLDataAdapter.SelectCommand.Transaction = oSQLTransaction;
                    oSQLDataAdapter.SelectCommand.Connection = oSQLcn;

                    oSQLDataAdapter.SelectCommand.Parameters.Clear();
                    oSQLDataAdapter.SelectCommand.Parameters.AddWithValue("@MAJORUNIT", oUnits.MAJORUNIT);
                    oSQLDataAdapter.SelectCommand.Parameters.AddWithValue("@MAJORPREFIX", oUnits.MAJORPREFIX);
                    oSQLDataAdapter.SelectCommand.Parameters.AddWithValue("@MAJORSUFFIX", oUnits.MAJORSUFFIX);
                    oSQLDataAdapter.SelectCommand.Parameters.AddWithValue("@MAJORTITLE", oUnits.MAJORTITLE);
                    oSQLDataAdapter.SelectCommand.Parameters.AddWithValue("@MINORUNIT", oUnits.MINORUNIT);
                    oSQLDataAdapter.SelectCommand.Parameters.AddWithValue("@MINORPREFIX", oUnits.MINORPREFIX);
                    oSQLDataAdapter.SelectCommand.Parameters.AddWithValue("@MINORSUFFIX", oUnits.MINORSUFFIX);
                    oSQLDataAdapter.SelectCommand.Parameters.AddWithValue("@MINORTITLE", oUnits.MINORTITLE);
                    oSQLDataAdapter.SelectCommand.Parameters.AddWithValue("@SUBMINORUNIT", oUnits.SUBMINORUNIT);
                    oSQLDataAdapter.SelectCommand.Parameters.AddWithValue("@SUBMINORPREFIX", oUnits.SUBMINORPREFIX);
                    oSQLDataAdapter.SelectCommand.Parameters.AddWithValue("@SUBMINORSUFFIX", oUnits.SUBMINORSUFFIX);
                    oSQLDataAdapter.SelectCommand.Parameters.AddWithValue("@SUBMINORTITLE", oUnits.SUBMINORTITLE);
                    oSQLDataAdapter.SelectCommand.Parameters.AddWithValue("@SUBSUBMINORUNIT", oUnits.SUBSUBMINORUNIT);
                    oSQLDataAdapter.SelectCommand.Parameters.AddWithValue("@SUBSUBMINORPREFIX", oUnits.SUBSUBMINORPREFIX);
                    oSQLDataAdapter.SelectCommand.Parameters.AddWithValue("@SUBSUBMINORSUFFIX", oUnits.SUBSUBMINORSUFFIX);
                    oSQLDataAdapter.SelectCommand.Parameters.AddWithValue("@SUBSUBMINORTITLE", oUnits.SUBSUBMINORTITLE);
                    oSQLDataAdapter.SelectCommand.Parameters.AddWithValue("@TERMINATIONSTRING", oUnits.TERMINATIONSTRING);
                    // Matching stored schemes are added to the in-memory UNITS table.
                    oSQLDataAdapter.Fill(customerFiles, "UNITS");

                    // Count covers the whole in-memory UNITS table, which keeps rows loaded by
                    // earlier calls with the same customerFiles. When it is empty, the caller's
                    // scheme is inserted and its id kept; otherwise the product takes the id of
                    // the first loaded row.
                    if (customerFiles.UNITS.Count == 0)
                    {

                        oSQLDataAdapter.InsertCommand.CommandText = "INSERT INTO UNITS (UNITID, MAJORUNIT, MAJORPREFIX, MAJORSUFFIX, MAJORTITLE, MINORUNIT, MINORPREFIX, MINORSUFFIX, MINORTITLE , SUBMINORUNIT, SUBMINORPREFIX, SUBMINORSUFFIX, SUBMINORTITLE, SUBSUBMINORUNIT, SUBSUBMINORPREFIX, SUBSUBMINORSUFFIX, SUBSUBMINORTITLE, TERMINATIONSTRING) VALUES (@UNITID, @MAJORUNIT, @MAJORPREFIX, @MAJORSUFFIX, @MAJORTITLE, @MINORUNIT, @MINORPREFIX, @MINORSUFFIX, @MINORTITLE , @SUBMINORUNIT, @SUBMINORPREFIX, @SUBMINORSUFFIX, @SUBMINORTITLE, @SUBSUBMINORUNIT, @SUBSUBMINORPREFIX, @SUBSUBMINORSUFFIX, @SUBSUBMINORTITLE, @TERMINATIONSTRING)";

                        oSQLDataAdapter.InsertCommand.Parameters.Clear();
                        oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("@UNITID", oUnits.UNITID);
                        oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("@MAJORUNIT", oUnits.MAJORUNIT);
                        oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("@MAJORPREFIX", oUnits.MAJORPREFIX);
                        oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("@MAJORSUFFIX", oUnits.MAJORSUFFIX);
                        oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("@MAJORTITLE", oUnits.MAJORTITLE);
                        oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("@MINORUNIT", oUnits.MINORUNIT);
                        oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("@MINORPREFIX", oUnits.MINORPREFIX);
                        oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("@MINORSUFFIX", oUnits.MINORSUFFIX);
                        oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("@MINORTITLE", oUnits.MINORTITLE);
                        oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("@SUBMINORUNIT", oUnits.SUBMINORUNIT);
                        oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("@SUBMINORPREFIX", oUnits.SUBMINORPREFIX);
                        oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("@SUBMINORSUFFIX", oUnits.SUBMINORSUFFIX);
                        oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("@SUBMINORTITLE", oUnits.SUBMINORTITLE);
                        oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("@SUBSUBMINORUNIT", oUnits.SUBSUBMINORUNIT);
                        oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("@SUBSUBMINORPREFIX", oUnits.SUBSUBMINORPREFIX);
                        oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("@SUBSUBMINORSUFFIX", oUnits.SUBSUBMINORSUFFIX);
                        oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("@SUBSUBMINORTITLE", oUnits.SUBSUBMINORTITLE);
                        oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("@TERMINATIONSTRING", oUnits.TERMINATIONSTRING);

                        // AddWithValue types string values as NVarChar; each of those gets size
                        // 20, while numeric parameters keep their inferred types.
                        for (int i = 0; i < oSQLDataAdapter.InsertCommand.Parameters.Count; i++)
                        {
                            if (oSQLDataAdapter.InsertCommand.Parameters[i].SqlDbType == SqlDbType.NVarChar)
                                oSQLDataAdapter.InsertCommand.Parameters[i].Size = 20;
                        }

                        oSQLDataAdapter.InsertCommand.ExecuteNonQuery();
                        oProductInfo.UNITID = oUnits.UNITID;
                    }
                    else
                    {
                        oProductInfo.UNITID = customerFiles.UNITS[0].UNITID;
                    }
                }

                // A null product skips the product and can size steps, and the formula keeps
                // whatever PRODUCTID it already carries.
                if (oProductInfo != null)
                {
                    // Matching products are loaded into customerFiles; the INSERT that follows
                    // stores the caller's product under its own PRODUCTID.
                    oSQLDataAdapter.SelectCommand.CommandText = "SELECT * FROM PRODUCTINFO WHERE SUPPLIER = @SUPPLIER AND USETYPE = @USETYPE AND SHEEN = @SHEEN AND PRODLINE = @PRODLINE AND BASE = @BASE AND UNITID = @UNITID";

                    oSQLDataAdapter.SelectCommand.Parameters.Clear();
                    oSQLDataAdapter.SelectCommand.Parameters.AddWithValue("@SUPPLIER", oProductInfo.SUPPLIER);
                    oSQLDataAdapter.SelectCommand.Parameters.AddWithValue("@USETYPE", oProductInfo.USETYPE);
                    oSQLDataAdapter.SelectCommand.Parameters.AddWithValue("@SHEEN", oProductInfo.SHEEN);
                    oSQLDataAdapter.SelectCommand.Parameters.AddWithValue("@PRODLINE", oProductInfo.PRODLINE);
                    oSQLDataAdapter.SelectCommand.Parameters.AddWithValue("@BASE", oProductInfo.BASE);
                    oSQLDataAdapter.SelectCommand.Parameters.AddWithValue("@UNITID", oProductInfo.UNITID);
                    oSQLDataAdapter.Fill(customerFiles, "PRODUCTINFO");

                    oSQLDataAdapter.InsertCommand.CommandText = "INSERT INTO PRODUCTINFO (PRODUCTID, SUPPLIER, USETYPE, SHEEN, PRODLINE,BASE, UNITID)  VALUES (@PRODUCTID, @SUPPLIER, @USETYPE, @SHEEN, @PRODLINE,@BASE, @UNITID)";

                    oSQLDataAdapter.InsertCommand.Parameters.Clear();
                    oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("@PRODUCTID", oProductInfo.PRODUCTID);
                    oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("@SUPPLIER", oProductInfo.SUPPLIER);
                    // Explicit sizes set the declared length of each text parameter: 50 for the
                    // names and 30 for BASE.
                    oSQLDataAdapter.InsertCommand.Parameters["@SUPPLIER"].Size = 50;
                    oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("@USETYPE", oProductInfo.USETYPE);
                    oSQLDataAdapter.InsertCommand.Parameters["@USETYPE"].Size = 50;
                    oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("@SHEEN", oProductInfo.SHEEN);
                    oSQLDataAdapter.InsertCommand.Parameters["@SHEEN"].Size = 50;
                    oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("@PRODLINE", oProductInfo.PRODLINE);
                    oSQLDataAdapter.InsertCommand.Parameters["@PRODLINE"].Size = 50;
                    oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("@BASE", oProductInfo.BASE);
                    oSQLDataAdapter.InsertCommand.Parameters["@BASE"].Size = 30;
                    oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("@UNITID", oProductInfo.UNITID);
                    oSQLDataAdapter.InsertCommand.ExecuteNonQuery();

                    // Can sizes already stored for this product id are loaded before deciding
                    // which of the given ones to insert.
                    oSQLDataAdapter.SelectCommand.CommandText = "SELECT * FROM CANSIZE WHERE PRODUCTID = @PRODUCTID";
                    oSQLDataAdapter.SelectCommand.Parameters.Clear();
                    oSQLDataAdapter.SelectCommand.Parameters.AddWithValue("@PRODUCTID", oProductInfo.PRODUCTID);
                    oSQLDataAdapter.Fill(customerFiles, "CANSIZE");

                    if (oCanSize != null)
                    {
                        for (int index = 0; index < oCanSize.Length; index++)
                        {
                            // Each non-null size is inserted only when no row in the in-memory
                            // CANSIZE table has that size name; quotes in the name are doubled for
                            // the filter expression.
                            if (oCanSize[index] != null && ((GalsaRio.CustomerFiles.CustomerFiles.CANSIZERow[])customerFiles.CANSIZE.Select("CANSIZE = '" + oCanSize[index].CANSIZE.Replace("'", "''") + "'")).Length == 0)
                            {
                                oSQLDataAdapter.InsertCommand.CommandText = "INSERT INTO CANSIZE (PRODUCTID, CANSIZE, BASEAMT, BARCODE, ALTBASE) VALUES (@PRODUCTID, @CANSIZE, @BASEAMT, @BARCODE, @ALTBASE)";

                                oSQLDataAdapter.InsertCommand.Parameters.Clear();
                                oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("@PRODUCTID", oProductInfo.PRODUCTID);
                                oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("@CANSIZE", oCanSize[index].CANSIZE);
                                oSQLDataAdapter.InsertCommand.Parameters["@CANSIZE"].Size = 30;
                                oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("@BASEAMT", oCanSize[index].BASEAMT);
                                oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("@BARCODE", oCanSize[index].BARCODE);
                                oSQLDataAdapter.InsertCommand.Parameters["@BARCODE"].Size = 30;
                                oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("@ALTBASE", oCanSize[index].ALTBASE);
                                oSQLDataAdapter.InsertCommand.Parameters["@ALTBASE"].Size = 30;
                                oSQLDataAdapter.InsertCommand.ExecuteNonQuery();
                            }
                        }
                    }
                }

                // The formula is inserted after the product and units, so its PRODUCTID refers to
                // a row written in this transaction or already stored.
                oSQLDataAdapter.InsertCommand.CommandText = "INSERT INTO FORMULA (FORMULAID, COLORID, AUTOFORMULACODE, FORMULACODE, BASEAMT, JOBDESC, COLORDESC, DATETIME, COLORSRC, STOREID, COLORNAME, COLORNUMBER, PRODUCTID, ILLUMINANT, DEFAULTCAN, MODE, NOTES) VALUES (@FORMULAID, @COLORID, @AUTOFORMULACODE, @FORMULACODE, @BASEAMT, @JOBDESC, @COLORDESC, @DATETIME, @COLORSRC, @STOREID, @COLORNAME, @COLORNUMBER, @PRODUCTID, @ILLUMINANT, @DEFAULTCAN, @MODE, @NOTES)";

                oSQLDataAdapter.InsertCommand.Parameters.Clear();
                oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("@FORMULAID", oFormula.FORMULAID);
                oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("@AUTOFORMULACODE", oFormula.AUTOFORMULACODE);
                oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("@FORMULACODE", oFormula.FORMULACODE);
                oSQLDataAdapter.InsertCommand.Parameters["@FORMULACODE"].Size = 50;
                oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("@BASEAMT", oFormula.BASEAMT);
                oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("@DATETIME", oFormula.DATETIME);
                oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("@COLORSRC", oFormula.COLORSRC);
                oSQLDataAdapter.InsertCommand.Parameters["@COLORSRC"].Size = 50;
                oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("@COLORNAME", oFormula.COLORNAME);
                oSQLDataAdapter.InsertCommand.Parameters["@COLORNAME"].Size = 50;
                oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("@COLORNUMBER", oFormula.COLORNUMBER);
                oSQLDataAdapter.InsertCommand.Parameters["@COLORNUMBER"].Size = 50;
                oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("@COLORID", oFormula.COLORID);
                oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("@PRODUCTID", oFormula.PRODUCTID);
                oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("@STOREID", oFormula.STOREID);
                oSQLDataAdapter.InsertCommand.Parameters["@STOREID"].Size = 50;
                oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("@JOBDESC", oFormula.JOBDESC);
                oSQLDataAdapter.InsertCommand.Parameters["@JOBDESC"].Size = 50;
                oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("@COLORDESC", oFormula.COLORDESC);
                oSQLDataAdapter.InsertCommand.Parameters["@COLORDESC"].Size = 50;
                oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("@DEFAULTCAN", oFormula.DEFAULTCAN);
                oSQLDataAdapter.InsertCommand.Parameters["@DEFAULTCAN"].Size = 20;
                oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("@ILLUMINANT", oFormula.ILLUMINANT);
                oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("@MODE", oFormula.MODE);
                oSQLDataAdapter.InsertCommand.Parameters["@MODE"].Size = 20;
                oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("@NOTES", oFormula.NOTES);
                oSQLDataAdapter.InsertCommand.Parameters["@NOTES"].Size = 255;

                oSQLDataAdapter.InsertCommand.ExecuteNonQuery();

                // A null array writes no colorants; an empty one, as a converter can pass, does
                // the same.
                if (oColorants != null)
                {
                    for (int index = 0; index < oColorants.Length; index++)
                    {
                        // An id longer than 10 characters keeps its first 9, with trailing white
                        // space removed, so a 12-character id keeps 9; an id of exactly 10 stays
                        // whole. The parameter below is sized 10.
                        if (oColorants[index].PIGMENTID.Length > 10)
                            oColorants[index].PIGMENTID = oColorants[index].PIGMENTID.Substring(0, 9).TrimEnd(new char[0]);

                        oSQLDataAdapter.InsertCommand.CommandText = "INSERT INTO COLORANT (FORMULAID, PIGMENTID, MAJOR, MINOR, SUBMINOR, SUBSUBMINOR, R, G, B) VALUES (@FORMULAID, @PIGMENTID, @MAJOR, @MINOR, @SUBMINOR, @SUBSUBMINOR, @R, @G, @B)";

                        oSQLDataAdapter.InsertCommand.Parameters.Clear();
                        oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("@FORMULAID", oColorants[index].FORMULAID);
                        oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("@PIGMENTID", oColorants[index].PIGMENTID);
                        oSQLDataAdapter.InsertCommand.Parameters["@PIGMENTID"].Size = 10;
                        oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("@MAJOR", oColorants[index].MAJOR);
                        oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("@MINOR", oColorants[index].MINOR);
                        oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("@SUBMINOR", oColorants[index].SUBMINOR);
                        oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("@SUBSUBMINOR", oColorants[index].SUBSUBMINOR);
                        if (!oColorants[index].IsRNull())
                            oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("@R", oColorants[index].R);
                        else
                            oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("@R", DBNull.Value);
                        if (!oColorants[index].IsGNull())
                            oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("@G", oColorants[index].G);
                        else
                            oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("@G", DBNull.Value);
                        if (!oColorants[index].IsBNull())
                            oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("@B", oColorants[index].B);
                        else
                            oSQLDataAdapter.InsertCommand.Parameters.AddWithValue("@B", DBNull.Value);

                        oSQLDataAdapter.InsertCommand.ExecuteNonQuery();
                    }
                }
                // The commit runs only after every insert of the color, formula and colorants
                // succeeded.
                oSQLTransaction.Commit();

            }
            finally
            {
                if (oSQLcn.State != ConnectionState.Closed)
                    oSQLcn.Close();
            }
        }

        /// <summary>
        /// Hands the import to CustomerFilesDatabaseMerger, passing the ReadImportDb and
        /// UpdateMessageEvent delegates as they are at the time of the call; handlers added
        /// afterwards are not seen. This method does not raise CloseImportDb.
        /// </summary>
        public static CustomerFormulaTotalWrapper ImportColorDesigner(string strPath)
        {
            var importer = new CustomerFilesDatabaseMerger();

            return importer.Merge(strPath, ReadImportDb, UpdateMessageEvent);
        }

        /// <summary>
        /// Imports a file of fixed-length 480-byte records. The first 960 bytes are skipped, and
        /// each remaining record becomes one formula. Records whose name field is empty or starts
        /// with '~' are skipped. It returns the numbers of new customers and formulas. Any
        /// exception is logged and passed on to the caller. CloseImportDb always fires.
        /// </summary>
        public static CustomerFormulaTotalWrapper ConvertColorX(string strPath)
        {

            // One dataset for the whole file; its CUSTOMER table gathers every customer written or
            // loaded, and the duplicate check below scans it.
            GalsaRio.CustomerFiles.CustomerFiles oCustomerFiles = new GalsaRio.CustomerFiles.CustomerFiles();

            FileStream fs = null;

            byte[] myByteBuffer = new byte[BYTES];
            string firstname, strLine;
            int recordsRead = 0;
            int customersRead = 0;
            string telephonenumber, notes1, notes2;
            // Holds the non-empty colorant lines of the current record; cleared at the start of
            // each record.
            ArrayList myArray = new ArrayList();
            string firstInk, secondInk;

            GalsaRio.CustomerFiles.CustomerFiles.CUSTOMERRow oCustomerRow;
            GalsaRio.CustomerFiles.CustomerFiles.FORMULARow oFormulaRow;
            GalsaRio.CustomerFiles.CustomerFiles.REFLECTANCESRow[] oReflRow = null;
            GalsaRio.CustomerFiles.CustomerFiles.UNITSRow oUnits;
            GalsaRio.CustomerFiles.CustomerFiles.COLORRow oColor;
            GalsaRio.CustomerFiles.CustomerFiles.PRODUCTINFORow oPInfoRow;
            GalsaRio.CustomerFiles.CustomerFiles.COLORANTRow[] oColorants;
            GalsaRio.CustomerFiles.CustomerFiles.COLORANTRow oTempC;
            GalsaRio.CustomerFiles.CustomerFiles.CANSIZERow[] oCanSize;
            // Holds the parsed colorant rows of the current record; cleared before each record's
            // colorants are read.
            ArrayList myColorants = new ArrayList();
            DateTime now = DateTime.Now;
            CustomerFormulaTotalWrapper oCustomerFormulaTotal = new CustomerFormulaTotalWrapper();


            try
            {

                // A missing file becomes a FileNotFoundException, which the catch below logs and
                // rethrows.
                if (!File.Exists(strPath))
                    throw new FileNotFoundException("File not found", strPath);

                fs = new FileStream(strPath, FileMode.Open, FileAccess.Read);

                // A file of 960 bytes or less holds no records; the method then returns a wrapper
                // whose totals were never set.
                if (fs.Length > 960)
                {
                    // Same values as ConvertDataColor with 32 minor units, except MAJORSUFFIX is
                    // "x" instead of "Y", so the UNITS lookup treats them as different schemes.
                    oUnits = oCustomerFiles.UNITS.NewUNITSRow();
                    oUnits.UNITID = Guid.NewGuid();
                    oUnits.MAJORUNIT = 1;
                    oUnits.MAJORPREFIX = "";
                    oUnits.MAJORSUFFIX = "x";
                    oUnits.MAJORTITLE = "Ounces:";
                    oUnits.MINORUNIT = 32;
                    oUnits.MINORPREFIX = "";
                    oUnits.MINORSUFFIX = "";
                    oUnits.MINORTITLE = "Shots:";
                    oUnits.SUBMINORUNIT = 2;
                    oUnits.SUBMINORPREFIX = ".";
                    oUnits.SUBMINORSUFFIX = "<*5>";
                    oUnits.SUBMINORTITLE = "Half Shots:";
                    oUnits.SUBSUBMINORUNIT = 2;
                    oUnits.SUBSUBMINORPREFIX = "+";
                    oUnits.SUBSUBMINORSUFFIX = "/4";
                    oUnits.SUBSUBMINORTITLE = "Quarter Shots:";
                    oUnits.TERMINATIONSTRING = "";

                    // Records start after a 960-byte header. iPosition runs one byte ahead of the
                    // stream offset and is used only for the loop bound and progress: a 1920-byte
                    // file gives positions 961 and 1441, so two records with progress 50 and then
                    // 75.
                    fs.Seek(960, SeekOrigin.Begin);
                    for (int iPosition = 961; iPosition < fs.Length; iPosition += BYTES)
                    {
                        Int16 iProgress = Convert.ToInt16(System.Math.Round((iPosition / (double)fs.Length) * 100));
                        SoldaTix.Utility.GenericEventWithArgumentHandlerHelper.FireEvent(ReadImportDb, iProgress);

                        fs.Read(myByteBuffer, 0, BYTES);

                        int iHookPos = 0;

                        // The name is decoded as ASCII and trailing white space is removed.
                        firstname = Encoding.ASCII.GetString(myByteBuffer, iHookPos, FNAMELEN).TrimEnd(new char[0]);
                        iHookPos += FNAMELEN;
                        if (firstname.Length == 0 || firstname[0] == '~')
                            continue;
                        strLine = Encoding.ASCII.GetString(myByteBuffer, iHookPos, DATELEN);
                        DateTime formuladate = ParseDateTime(strLine);
                        iHookPos += DATELEN;
                        // Skips one separator byte after the date field.
                        iHookPos += 1;
                        // Kept untrimmed; only its first five characters are used below.
                        telephonenumber = Encoding.ASCII.GetString(myByteBuffer, iHookPos, PHONELEN);
                        iHookPos += PHONELEN + 1;
                        // Five 39-byte lines follow, each holding one colorant as a pigment id and
                        // amounts; lines empty after trimming are not added.
                        myArray.Clear();
                        strLine = Encoding.ASCII.GetString(myByteBuffer, iHookPos, NOTESLEN).Trim();
                        iHookPos += NOTESLEN + 1;
                        if (strLine.Length > 0) myArray.Add(strLine.Trim());
                        strLine = Encoding.ASCII.GetString(myByteBuffer, iHookPos, NOTESLEN).Trim();
                        iHookPos += NOTESLEN + 1;
                        if (strLine.Length > 0) myArray.Add(strLine.Trim());
                        strLine = Encoding.ASCII.GetString(myByteBuffer, iHookPos, NOTESLEN).Trim();
                        iHookPos += NOTESLEN + 1;
                        if (strLine.Length > 0) myArray.Add(strLine.Trim());
                        strLine = Encoding.ASCII.GetString(myByteBuffer, iHookPos, NOTESLEN).Trim();
                        iHookPos += NOTESLEN + 1;
                        if (strLine.Length > 0) myArray.Add(strLine.Trim());
                        strLine = Encoding.ASCII.GetString(myByteBuffer, iHookPos, NOTESLEN).Trim();
                        iHookPos += NOTESLEN + 1;
                        if (strLine.Length > 0) myArray.Add(strLine.Trim());
                        // The two reflectance lines are kept untrimmed here and cleaned just
                        // before they are checked.
                        firstInk = Encoding.ASCII.GetString(myByteBuffer, iHookPos, NOTESLEN);
                        iHookPos += NOTESLEN + 1;
                        secondInk = Encoding.ASCII.GetString(myByteBuffer, iHookPos, NOTESLEN);
                        iHookPos += NOTESLEN + 1;
                        notes1 = Encoding.ASCII.GetString(myByteBuffer, iHookPos, NOTESLEN).TrimEnd(new char[0]);
                        iHookPos += NOTESLEN + 1;
                        notes2 = Encoding.ASCII.GetString(myByteBuffer, iHookPos, NOTESLEN).TrimEnd(new char[0]);
                        // A new customer row for each record; it may be swapped for an already
                        // known row below.
                        oCustomerRow = oCustomerFiles.CUSTOMER.NewCUSTOMERRow();

                        // The record name becomes the last name and the formula date, as
                        // month-day-year, the first name: a record dated 14 March 1998 gets first
                        // name "3-14-1998". The same name on another day is therefore another
                        // customer.
                        oCustomerRow.LASTNAME = firstname;
                        oCustomerRow.FIRSTNAME = string.Format("{0}-{1}-{2}", formuladate.Month, formuladate.Day, formuladate.Year);
                        oCustomerRow.CUSTOMERID = Guid.Empty;
                        oCustomerRow.STREET = "";
                        oCustomerRow.CONTRACTOR = false;
                        oCustomerRow.CITYSTATEZIP = "";
                        oCustomerRow.PHONENUMBER = "";
                        oCustomerRow.CREATIONDATE = formuladate;
                        oCustomerRow.EMAIL = "";
                        oCustomerRow.IMPORTDATE = now;
                        oCustomerRow.STOREID = "";


                        int bFound;
                        // Looks for a known customer with equal last name, first name, city line,
                        // phone and street; the last three are empty in the new row, so in effect
                        // name and date decide. On a match, the known row and its CUSTOMERID
                        // replace the new one.
                        for (bFound = 0; bFound < oCustomerFiles.CUSTOMER.Rows.Count; bFound++)
                        {
                            if (oCustomerRow.LASTNAME == oCustomerFiles.CUSTOMER[bFound].LASTNAME) //2008-05-30 - We need to store these customers with this date
                                if (oCustomerRow.FIRSTNAME == oCustomerFiles.CUSTOMER[bFound].FIRSTNAME)
                                    if (oCustomerRow.CITYSTATEZIP == oCustomerFiles.CUSTOMER[bFound].CITYSTATEZIP)
                                        if (oCustomerRow.PHONENUMBER == oCustomerFiles.CUSTOMER[bFound].PHONENUMBER)
                                            if (oCustomerRow.STREET == oCustomerFiles.CUSTOMER[bFound].STREET)
                                            {
                                                oCustomerRow = oCustomerFiles.CUSTOMER[bFound];
                                                break;
                                            }
                        }
                        // The loop ran to the end without a match: the customer is written and
                        // gets a new id, and the copy added to the table lets later records with
                        // the same name and date match it. customersRead counts only these new
                        // customers.
                        if (bFound == oCustomerFiles.CUSTOMER.Rows.Count)
                        {
                            CreateCustomerRecord(oCustomerFiles, oCustomerRow);
                            customersRead++;
                        }

                        oColor = oCustomerFiles.COLOR.NewCOLORRow();
                        oColor.COLORID = Guid.NewGuid();
                        // Takes the id of either the matched row or the row just written by
                        // CreateCustomerRecord.
                        oColor.CUSTOMERID = oCustomerRow.CUSTOMERID;

                        oFormulaRow = oCustomerFiles.FORMULA.NewFORMULARow();
                        oFormulaRow.AUTOFORMULACODE = false;
                        oFormulaRow.FORMULACODE = "";
                        // Every formula from this file is stored for a one-gallon can with base
                        // amount 128.
                        oFormulaRow.BASEAMT = 128;
                        oFormulaRow.DEFAULTCAN = "Gallon";
                        oFormulaRow.FORMULAID = Guid.NewGuid();
                        oFormulaRow.COLORNAME = firstname;
                        oFormulaRow.COLORNUMBER = "";
                        oFormulaRow.COLORDESC = "";
                        oFormulaRow.JOBDESC = "";
                        oFormulaRow.STOREID = "";
                        oFormulaRow.ILLUMINANT = 1;
                        oFormulaRow.COLORID = oColor.COLORID;
                        oFormulaRow.COLORSRC = "";
                        oFormulaRow.DATETIME = formuladate;
                        // Notes are kept only when the first note has text and does not start with
                        // '*'; then both notes are joined with one space.
                        if ((notes1.Length > 0) && (notes1[0] != '*'))
                            oFormulaRow.NOTES = notes1 + " " + notes2;
                        else
                            oFormulaRow.NOTES = "";

                        // Leading '*' and trailing '<' and spaces are stripped; only when both
                        // lines are then exactly 32 characters are they read as reflectance data.
                        firstInk = firstInk.TrimStart(new char[] { '*' });
                        firstInk = firstInk.TrimEnd(new char[] { '<', ' ' });

                        secondInk = secondInk.TrimStart(new char[] { '*' });
                        secondInk = secondInk.TrimEnd(new char[] { '<', ' ' });

                        // Each line is eight 4-character numbers in hundredths: the first line
                        // fills R400 to R540 and the second R560 to R700. A chunk " 452" trims to
                        // "452" and is stored as 4.52.
                        if ((firstInk.Length == 32) && (secondInk.Length == 32))
                        {
                            oReflRow = new GalsaRio.CustomerFiles.CustomerFiles.REFLECTANCESRow[16];
                            for (int iReflIndex = 0; iReflIndex < 8; iReflIndex++)
                            {
                                oReflRow[iReflIndex] = oCustomerFiles.REFLECTANCES.NewREFLECTANCESRow();
                                oReflRow[iReflIndex].ColorID = oColor.COLORID;
                                oReflRow[iReflIndex].Type = 2;
                                strLine = firstInk.Substring(iReflIndex * 4, 4);
                                strLine = strLine.TrimStart(new char[] { ' ' });
                                // Parsed with the invariant culture, so a dot is the decimal
                                // separator; a chunk that does not parse throws to the outer
                                // catch, which ends the whole import.
                                oReflRow[iReflIndex].Value = double.Parse(strLine, _oEnCultureInfo) / 100;
                                oReflRow[iReflIndex].Wavelength = "R" + (400 + (iReflIndex * 20));

                                strLine = secondInk.Substring(iReflIndex * 4, 4);
                                strLine = strLine.TrimStart(new char[] { ' ' });
                                oReflRow[iReflIndex + 8] = oCustomerFiles.REFLECTANCES.NewREFLECTANCESRow();
                                oReflRow[iReflIndex + 8].ColorID = oColor.COLORID;
                                oReflRow[iReflIndex + 8].Type = 2;
                                oReflRow[iReflIndex + 8].Value = double.Parse(strLine, _oEnCultureInfo) / 100;
                                oReflRow[iReflIndex + 8].Wavelength = "R" + (400 + (iReflIndex + 8) * 20);
                            }
                            oColor.SetRNull();
                            oColor.SetGNull();
                            oColor.SetBNull();
                            oFormulaRow.MODE = "Measure";
                        }
                        else
                        {
                            oReflRow = null;
                            oColor.SetRNull();
                            oColor.SetGNull();
                            oColor.SetBNull();
                            oFormulaRow.MODE = "ManualEntry";
                        }
                        oPInfoRow = oCustomerFiles.PRODUCTINFO.NewPRODUCTINFORow();
                        oFormulaRow.PRODUCTID = oPInfoRow.PRODUCTID = Guid.NewGuid();
                        // The product base is the first three characters, a dash, and the next two
                        // characters of the field read after the date, so "10020" gives "100-20";
                        // USETYPE copies it and the can sizes use it as ALTBASE.
                        oPInfoRow.BASE = string.Format("{0}-{1}", telephonenumber.Substring(0, 3), telephonenumber.Substring(3, 2));
                        oPInfoRow.USETYPE = oPInfoRow.BASE;
                        oPInfoRow.PRODLINE = "";
                        oPInfoRow.SHEEN = "";
                        oPInfoRow.SUPPLIER = "";
                        oPInfoRow.UNITID = oUnits.UNITID;
                        oPInfoRow.PRODUCTID = oPInfoRow.PRODUCTID;

                        oCanSize = new GalsaRio.CustomerFiles.CustomerFiles.CANSIZERow[3];

                        oCanSize[0] = oCustomerFiles.CANSIZE.NewCANSIZERow();
                        oCanSize[0].ALTBASE = oPInfoRow.BASE;
                        oCanSize[0].BARCODE = "";
                        oCanSize[0].BASEAMT = 32;
                        oCanSize[0].CANSIZE = "Quart";
                        oCanSize[0].PRODUCTID = oPInfoRow.PRODUCTID;

                        oCanSize[1] = oCustomerFiles.CANSIZE.NewCANSIZERow();
                        oCanSize[1].ALTBASE = oPInfoRow.BASE;
                        oCanSize[1].BARCODE = "";
                        oCanSize[1].BASEAMT = 128;
                        oCanSize[1].CANSIZE = "Gallon";
                        oCanSize[1].PRODUCTID = oPInfoRow.PRODUCTID;

                        oCanSize[2] = oCustomerFiles.CANSIZE.NewCANSIZERow();
                        oCanSize[2].ALTBASE = oPInfoRow.BASE;
                        oCanSize[2].BARCODE = "";
                        oCanSize[2].BASEAMT = 640;
                        oCanSize[2].CANSIZE = "5 Gallon";
                        oCanSize[2].PRODUCTID = oPInfoRow.PRODUCTID;

                        myColorants.Clear();
                        bool bSkipRecord = false;
                        // Each line is a pigment id, a space, then one or two numbers. With two,
                        // both are added; with one, only it counts. "W 1 2.5" gives 3.5 and "W
                        // 2.25" gives 2.25.
                        for (int i = 0; i < myArray.Count; i++)
                        {
                            try
                            {
                                oTempC = oCustomerFiles.COLORANT.NewCOLORANTRow();
                                decimal decHalfOunces;

                                decHalfOunces = 0;

                                oTempC.FORMULAID = oFormulaRow.FORMULAID;
                                oTempC.R = oTempC.G = oTempC.B = -1;
                                oTempC.MAJOR = oTempC.MINOR = oTempC.SUBMINOR = oTempC.SUBSUBMINOR = 0;
                                strLine = (string)myArray[i];
                                iHookPos = strLine.IndexOf(" ");
                                // A line without a space has no amount and is dropped without
                                // error.
                                if (iHookPos < 0)
                                    continue;
                                oTempC.PIGMENTID = strLine.Substring(0, iHookPos);
                                strLine = strLine.Substring(iHookPos + 1);
                                strLine = strLine.Trim();

                                iHookPos = strLine.IndexOf(" ");
                                // Only when a second space follows is the first number taken here;
                                // otherwise the search result -1 makes the Substring below keep
                                // the whole text.
                                if (iHookPos > -1)
                                    decHalfOunces = decimal.Parse(strLine.Substring(0, iHookPos), _oEnCultureInfo);

                                strLine = strLine.Substring(iHookPos + 1);
                                strLine = strLine.Trim();

                                // A second number that is zero or negative is ignored.
                                decimal decTemp = (strLine.Length > 0) ? decimal.Parse(strLine, _oEnCultureInfo) : 0;

                                if (decTemp > 0)
                                    decHalfOunces += decTemp;

                                // The total is multiplied by 4 and truncated to whole steps, then
                                // counted down: 128 steps per MAJOR, 4 per MINOR, 2 per SUBMINOR
                                // and 1 per SUBSUBMINOR. 3.5 gives 14 steps, stored as 0, 3, 1, 0;
                                // 2.25 gives 9, stored as 0, 2, 0, 1. Totals under one step drop
                                // the colorant.
                                int iHalfOz = (int)(decHalfOunces * 4);
                                if (iHalfOz <= 0)
                                    continue;
                                while (iHalfOz > 0)
                                {
                                    while (iHalfOz >= 128)
                                    {
                                        oTempC.MAJOR++;
                                        iHalfOz = iHalfOz - 128;
                                    }
                                    while (iHalfOz >= 4)
                                    {
                                        oTempC.MINOR++;
                                        iHalfOz = iHalfOz - 4;
                                    }
                                    while (iHalfOz >= 2)
                                    {
                                        oTempC.SUBMINOR++;
                                        iHalfOz = iHalfOz - 2;
                                    }
                                    while (iHalfOz >= 1)
                                    {
                                        oTempC.SUBSUBMINOR++;
                                        iHalfOz--;
                                    }
                                }
                                // RGB is set to null before the row is kept, so the colorant
                                // insert stores NULL for all three channels.
                                oTempC.SetRNull();
                                oTempC.SetGNull();
                                oTempC.SetBNull();
                                myColorants.Add(oTempC);
                            }
                            catch (Exception ex)
                            {
                                // A number that fails to parse logs the error and skips the whole
                                // record; a customer written above for it stays stored.
                                Log.Error("Could not import formula " + firstname + " due to exception " + ex.Message, ex);
                                bSkipRecord = true;
                                break;
                            }
                        }
                        if (bSkipRecord)
                            continue;
                        // ToArray with the row type yields the typed array that CreateColorRecord
                        // expects.
                        oColorants = (GalsaRio.CustomerFiles.CustomerFiles.COLORANTRow[])myColorants.ToArray(typeof(GalsaRio.CustomerFiles.CustomerFiles.COLORANTRow));

                        // Writes the record's color, formula, product, can sizes and colorants in
                        // one transaction.
                        CreateColorRecord(oCustomerFiles, oColor, oFormulaRow, oCanSize, oPInfoRow, oUnits, oColorants, oReflRow);

                        // Counts only records that reached CreateColorRecord.
                        recordsRead++;
                    }

                    oCustomerFormulaTotal.SetTotalCustomers(customersRead);
                    oCustomerFormulaTotal.SetTotalFormulas(recordsRead);
                }
                return oCustomerFormulaTotal;
            }
            catch (Exception ex)
            {
                Log.Error("Could not import file " + strPath, ex);
                throw;
            }
            finally
            {
                // The stream is closed and CloseImportDb raised on success, on error and after a
                // missing file.
                if (fs != null)
                    fs.Close();
                if (CloseImportDb != null)
                    CloseImportDb(true);
            }

        }

        /// <summary>
        /// Parses text such as "14-Mar-98 13:45:10" into 14 March 1998 at 13:45:10. Leading and
        /// trailing '&lt;' and outer spaces are removed, double spaces are collapsed to one, and
        /// the text is split on spaces, with trailing NUL characters cut from each part.
        /// </summary>
        private static DateTime ParseDateTime(string strDateTime)
        {
            int iDay, iMonth, iYear, iHour, iMinute, iSecond;
            string[] strParts = strDateTime.Trim(new char[] { '<' }).TrimStart(new char[] { ' ' }).TrimEnd(new char[] { ' ' }).Replace("  ", " ").Split(new char[] { ' ' });
            string[] strDateParts;

            for (int index = 0; index < strParts.Length; index++)
            {
                strParts[index] = strParts[index].TrimEnd(new char[] { '\0' });
            }

            // The date part is day-month-year with a three-letter English month name.
            strDateParts = strParts[0].Split(new char[] { '-' });
            try
            {
                iDay = int.Parse(strDateParts[0], _oEnCultureInfo);
                iYear = int.Parse(strDateParts[2], _oEnCultureInfo);
                // Two-digit years below 50 get 2000 added and all others 1900, so 98 becomes 1998
                // and 07 becomes 2007.
                if (iYear < 50)
                    iYear = iYear + 2000;
                else
                    iYear = iYear + 1900;

                // The month name is matched without regard to case.
                switch (strDateParts[1].ToLower())
                {
                    case "jan":
                        iMonth = 1;
                        break;
                    case "feb":
                        iMonth = 2;
                        break;
                    case "mar":
                        iMonth = 3;
                        break;
                    case "apr":
                        iMonth = 4;
                        break;
                    case "may":
                        iMonth = 5;
                        break;
                    case "jun":
                        iMonth = 6;
                        break;
                    case "jul":
                        iMonth = 7;
                        break;
                    case "aug":
                        iMonth = 8;
                        break;
                    case "sep":
                        iMonth = 9;
                        break;
                    case "oct":
                        iMonth = 10;
                        break;
                    case "nov":
                        iMonth = 11;
                        break;
                    case "dec":
                        iMonth = 12;
                        break;
                    // An unknown month name gives January without failing.
                    default:
                        iMonth = 1;
                        break;
                }
            }
            catch
            {
                // A bad day or year, or a date part with fewer than three pieces, is replaced by
                // today's date.
                iDay = DateTime.Now.Day;
                iMonth = DateTime.Now.Month;
                iYear = DateTime.Now.Year;
            }

            try
            {
                // Time parts may be separated by ':' or '~'; any failure, including a missing time
                // part, gives midnight.
                string[] strTimeParts = strParts[1].Split(new char[] { ':', '~' });
                iHour = int.Parse(strTimeParts[0], _oEnCultureInfo);
                iMinute = int.Parse(strTimeParts[1], _oEnCultureInfo);
                iSecond = int.Parse(strTimeParts[2], _oEnCultureInfo);
            }
            catch
            {
                iHour = iMinute = iSecond = 0;
            }

            // A day that does not exist in the month, such as 31-Feb, makes this constructor
            // throw; in ConvertColorX it reaches the outer catch and ends the import.
            return new DateTime(iYear, iMonth, iDay, iHour, iMinute, iSecond);
        }

        /// <summary>
        /// Splits pigmentQuantity.Amount, given in major units, into whole major units plus minor,
        /// subminor and subsubminor counts, rounding the remainder to the nearest smallest step.
        /// Unit counts of zero are treated as 1 so no division by zero occurs, and a major unit
        /// below 0.00001 is treated as 1.
        /// </summary>
        public static void GetPartsFromVolume(GalsaRio.CustomerFiles.CustomerFiles.UNITSRow oUnits, IPigmentQuantity pigmentQuantity)
        {
            double dMajorUnit;
            if (oUnits.MAJORUNIT * 100000 < 1)
                dMajorUnit = 1;
            else
                dMajorUnit = oUnits.MAJORUNIT;

            int iMinorUnit;
            if (oUnits.MINORUNIT == 0)
                iMinorUnit = 1;
            else
                iMinorUnit = (int)oUnits.MINORUNIT;

            int iSubMinorUnit;
            if (oUnits.SUBMINORUNIT == 0)
                iSubMinorUnit = 1;
            else
                iSubMinorUnit = (int)oUnits.SUBMINORUNIT;

            int iSubSubMinorUnit;
            if (oUnits.SUBSUBMINORUNIT == 0)
                iSubSubMinorUnit = 1;
            else
                iSubSubMinorUnit = (int)oUnits.SUBSUBMINORUNIT;

            // The smallest step is one major unit divided by all lower unit counts: with 1, 32, 2,
            // 2 it is 1/128.
            double dSmallestUnit = dMajorUnit / (iMinorUnit * iSubMinorUnit * iSubSubMinorUnit);

            pigmentQuantity.MajorAmount = (int)(pigmentQuantity.Amount / dMajorUnit);
            // Amount 1.3: MajorAmount is 1, the remainder 0.3 is 38.4 steps, adding 0.5 and
            // truncating gives 38, so MinorAmount is 9, SubMinorAmount 1 and SubSubMinorAmount 0.
            int iRemainingUnits = (int)((pigmentQuantity.Amount - pigmentQuantity.MajorAmount * dMajorUnit) / dSmallestUnit + 0.5);
            pigmentQuantity.MinorAmount = iRemainingUnits / (iSubMinorUnit * iSubSubMinorUnit);
            pigmentQuantity.SubMinorAmount = iRemainingUnits % (iSubMinorUnit * iSubSubMinorUnit) / iSubSubMinorUnit;
            pigmentQuantity.SubSubMinorAmount = iRemainingUnits % iSubSubMinorUnit;

            if (pigmentQuantity.SubSubMinorAmount >= iSubSubMinorUnit && iSubSubMinorUnit > 1)
            {
                pigmentQuantity.SubMinorAmount += 1;
                pigmentQuantity.SubSubMinorAmount -= iSubSubMinorUnit;
            }
            if (pigmentQuantity.SubMinorAmount >= iSubMinorUnit && iSubMinorUnit > 1)
            {
                pigmentQuantity.MinorAmount += 1;
                pigmentQuantity.SubMinorAmount -= iSubMinorUnit;
            }
            // Rounding can fill a whole major unit: Amount 1.999 gives 128 steps and MinorAmount
            // 32, which this carry turns into MajorAmount 2 and MinorAmount 0.
            if (pigmentQuantity.MinorAmount >= iMinorUnit && iMinorUnit > 1)
            {
                pigmentQuantity.MajorAmount += 1;
                pigmentQuantity.MinorAmount -= iMinorUnit;
            }
        }
    }
}
