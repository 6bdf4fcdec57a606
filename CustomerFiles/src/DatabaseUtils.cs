/*
 * Runs maintenance on the SQL Server customer database and imports customer records from a zipped
 * legacy ColorDesigner backup. DatabaseUtils connects through SMO to repair or shrink the CUSTOMER
 * database and picks the backup folder. ImportLegacyColorDesigner drives the native library in a
 * fixed order: open the extracted database, read the record count and first customer, then walk
 * customers and, for each one, its formulas. Each customer goes through CreateCustomer, and each
 * formula that is not a duplicate goes through CreateFormula. CreateFormula fills typed-dataset
 * rows and passes them together to ICustomerFilesDao.CreateColorRecord.
 */
using System;
using System.Data.SqlClient;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;
using GalsaRio;
using EvreRo;
using log4net;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;
using Ionic.Zip;
using System.Diagnostics;
using System.Collections.Generic;
using SoldaTix.Utility;
using System.Globalization;
using System.Drawing;

namespace CustomerFiles
{
    using GalsaRio.CustomerFiles;

    /// <summary>
    /// Each public method opens its own connection to the Master catalog and disposes it before
    /// returning, so no connection or server object is kept between calls.
    /// </summary>
    public class DatabaseUtils
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(DatabaseUtils));
        /// <summary>
        /// All SMO calls below look up the database by this name, while the two ALTER statements
        /// name the database in their own text.
        /// </summary>
        private const string CustomerFilesDatabaseName = "CUSTOMER";
        private const string SingleUserModeSql = "Alter database Customer set single_user with no_wait";
        private const string MultiUserModeSql = "Alter database Customer set MULTI_USER  with no_wait";
        /// <summary>
        /// Built once per instance from SettingsHelper. The credentials text is appended as it is
        /// after the trailing semicolon, so it must itself be in key=value form. Persist Security
        /// Info=True keeps the password in ConnectionString after Open, and Repair and Shrink rely
        /// on that to build a second connection from it.
        /// </summary>
        private readonly string _connectionString = string.Concat(string.Format("Data Source={0};Initial Catalog=Master;Persist Security Info=True;", SettingsHelper.ConnectionServerInstanceName),
                                   string.Format("{0}", SettingsHelper.ConnectionCredentials));


        /// <summary>
        /// Ends every session on CUSTOMER, then runs a table check that is allowed to lose data.
        /// Any SMO or SQL error propagates to the caller once the finally blocks have run.
        /// </summary>
        public void Repair()
        {
            using (var conn = new SqlConnection(_connectionString))
            {
                // The connection is opened so its ConnectionString can be copied into the
                // Microsoft.Data.SqlClient connection that SMO's ServerConnection requires. SMO
                // then works only through that second connection.
                conn.Open();
                var serverConnection = new ServerConnection(new Microsoft.Data.SqlClient.SqlConnection(conn.ConnectionString));

                try
                {
                    var wombatServer = new Microsoft.SqlServer.Management.Smo.Server(serverConnection);
                    // Sessions still attached to the database would prevent the switch to
                    // single-user mode below, so they are ended first.
                    wombatServer.KillAllProcesses(CustomerFilesDatabaseName);
                    // The check only logs a warning. The repair still runs, and it may fail when
                    // the mode switch cannot get exclusive access.
                    if (wombatServer.GetActiveDBConnectionCount(CustomerFilesDatabaseName) > 0)
                    {
                        Log.Warn("Still have active connection after KillAllPRocesses in customer. Will try to repair, but it probably won't work");
                    }

                    // Repair with AllowDataLoss is accepted only while the database is in
                    // single-user mode. Multi-user mode is set back after CheckTables, whether
                    // it returns or throws.
                    wombatServer.ConnectionContext.ExecuteNonQuery(SingleUserModeSql);
                    try
                    {
                        wombatServer.Databases[CustomerFilesDatabaseName].CheckTables(RepairType.AllowDataLoss);
                    }
                    finally
                    {
                        wombatServer.ConnectionContext.ExecuteNonQuery(MultiUserModeSql);
                    }
                }
                finally
                {
                    // Disconnects the SMO connection even when the repair throws. The outer using
                    // then disposes the first connection.
                    serverConnection.Disconnect();
                }
            }

        }

        /// <summary>
        /// Shrinks the CUSTOMER database files, asking SMO to leave about 20 percent free space.
        /// For example, 10 GB of used data would leave roughly 2.5 GB of file allocated but free.
        /// No finally block disconnects the SMO connection here.
        /// </summary>
        public void Shrink()
        {
            using (var conn = new SqlConnection(_connectionString))
            {
                conn.Open();
                var serverConnection = new ServerConnection(new Microsoft.Data.SqlClient.SqlConnection(conn.ConnectionString));

                var wombatServer = new Microsoft.SqlServer.Management.Smo.Server(serverConnection);
                wombatServer.Databases[CustomerFilesDatabaseName].Shrink(20, ShrinkMethod.Default);
            }
        }

        /// <summary>
        /// Returns the folder that backups should use and creates it if needed, so the caller can
        /// write into the result straight away.
        /// </summary>
        public string GetDefaultBackupPath(string backupPath)
        {
            // A null or empty argument falls back to a CustomerFileBackups folder under the
            // install directory. Any other value is used unchanged, including relative paths.
            if (string.IsNullOrEmpty(backupPath))
            {
                backupPath = Path.Combine(WombatConfig.GetInstallDirectory(), "CustomerFileBackups");
            }
            // Directory creation also builds missing parent folders. An existing folder is left as
            // it is.
            if (!Directory.Exists(backupPath))
            {
                Directory.CreateDirectory(backupPath);
            }
            return backupPath;
        }
    }


    /// <summary>
    /// Imports a zipped Raima ColorDesigner customer database through native exports. The native
    /// side keeps its own open-database and cursor state, so one instance should run only one
    /// import at a time. _customerFiles supplies the typed tables used only as factories for new
    /// rows.
    /// </summary>
    class ImportLegacyColorDesigner
    {
        #region Raima
        /// <summary>
        /// Result codes returned by the native exports. Only OK lets the import continue, and
        /// NO_MORE_RECORDS from the first customer read gets its own message.
        /// </summary>
        enum ECustErr
        {
            OK = 0,
            UNDEFINED = 1,
            NOT_OPEN = 2,
            BAD_INDEX = 3,
            NEW_RECORD_FAILED = 4,
            NO_MORE_RECORDS = 5,
            DUP_CODE = 6
        }

        private readonly FileUtils _fileUtils;
        readonly CustomerFiles _customerFiles;

        /// <summary>
        /// Every import below resolves from this native library, using the C calling convention.
        /// </summary>
        private const string RaimaCustomerFilesDll = "MRCustomerFiles.dll";
        [DllImport(RaimaCustomerFilesDll, EntryPoint = "GetCDCustomerRecordCount", CallingConvention = CallingConvention.Cdecl)]
        private static extern ECustErr GetCDCustomerRecordCount(ref uint lRecordCount);
        [DllImport(RaimaCustomerFilesDll, EntryPoint = "OpenCDDatabase", CallingConvention = CallingConvention.Cdecl)]
        private static extern ECustErr OpenCDDatabase(string strPath);
        [DllImport(RaimaCustomerFilesDll, EntryPoint = "CloseCDDatabase", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CloseCDDatabase();
        /// <summary>
        /// The first and next readers return a BSTR through the ref pointer. The caller owns it and
        /// must convert it and then release it with Marshal.FreeBSTR.
        /// </summary>
        [DllImport(RaimaCustomerFilesDll, EntryPoint = "GetFirstCDCustomer", CallingConvention = CallingConvention.Cdecl)]
        private static extern ECustErr GetFirstCDCustomer(ref IntPtr bstrCustomer);
        [DllImport(RaimaCustomerFilesDll, EntryPoint = "GetNextCDCustomer", CallingConvention = CallingConvention.Cdecl)]
        private static extern ECustErr GetNextCDCustomer(ref IntPtr bstrCustomer);
        [DllImport(RaimaCustomerFilesDll, EntryPoint = "GetFirstCDFormula", CallingConvention = CallingConvention.Cdecl)]
        private static extern ECustErr GetFirstCDFormula(ref IntPtr bstrFormula);
        [DllImport(RaimaCustomerFilesDll, EntryPoint = "GetNextCDFormula", CallingConvention = CallingConvention.Cdecl)]
        private static extern ECustErr GetNextCDFormula(ref IntPtr bstrFormula);

        /// <summary>
        /// Both helpers are created once and reused for every import run by this instance.
        /// </summary>
        public ImportLegacyColorDesigner()
        {
            _fileUtils = new FileUtils();
            _customerFiles = new CustomerFiles();
        }

        /// <summary>
        /// Returns false without touching stored data when the file is not a zip. Otherwise it
        /// returns true once every customer has been walked, or throws. Existing customer files are
        /// cleared only after the first customer has been read. Bad customers, bad formulas and
        /// duplicates are counted but do not stop the run. The progress handler and completion
        /// action parameters are not called here.
        /// </summary>
        public bool RestoreFromRaima(string databaseFileName, ICustomerFilesDao customerFilesDao, PercentCompleteEventHandler percentCompleteEventHandler, Action<bool> restoreCompleteAction)
        {
            uint dwCustomerCount = 0;
            IntPtr bstrCustomer;
            IntPtr bstrFormula;
            bstrCustomer = IntPtr.Zero;

            // The ExtractToTempFile result doubles as the zip check. An empty string means the
            // file is not a zip archive.
            string tempDirectory = ExtractToTempFile(databaseFileName);
            if (string.IsNullOrEmpty(tempDirectory))
                return false;

            var sw = Stopwatch.StartNew();
            // Records whether OpenCDDatabase succeeded, so the finally block calls CloseCDDatabase
            // only for a database that was actually opened.
            var dbOpened = false;
            try
            {
                // Opens the native database from the folder the zip was extracted into. Any code
                // other than OK aborts the import before data is cleared.
                ECustErr eRes = OpenCDDatabase(tempDirectory);

                if (eRes != ECustErr.OK)
                    throw new Exception("Error opening ColorDesigner Legacy Database: " + eRes);
                dbOpened = true;

                eRes = GetCDCustomerRecordCount(ref dwCustomerCount);

                if (eRes != ECustErr.OK)
                    throw new Exception("Error getting customer record count");

                // An archive that opens but holds no customers is treated as an error. Throwing
                // here ensures the existing customer files are kept.
                if (dwCustomerCount == 0)
                    throw new Exception("Could not find any customer files");

                // Positions the native cursor on the first customer. NO_MORE_RECORDS and other
                // failures get separate messages, and both abort before clearing.
                eRes = GetFirstCDCustomer(ref bstrCustomer);

                if (eRes == ECustErr.NO_MORE_RECORDS)
                    throw new Exception("Unable to read first customer file from backup");
  
                if (eRes != ECustErr.OK)
                    throw new Exception("Unable to get the first customer");

                // Wipes all current customer files. Every step above this line either returns or
                // throws without changing stored data.
                customerFilesDao.ClearAllCustomerFiles();

                bstrFormula = IntPtr.Zero;
                // One document is reused for parsing both customer and formula XML, so it holds
                // only the most recent record.
                var xmlCust = new XmlDocument();
                XmlDocument xmlFormula;
                XmlNodeList colorNodeList;
                XmlNode colorNode, formulaInfoNode;

                int iCount = 0;
                int iNumCustomers = 0;
                int iNumBadCustomers = 0;
                int iNumFormulas = 0;
                int iNumBadFormulas = 0;
                int iNumDupFormulas = 0;

                // In a do-while, a continue jumps to the loop condition. Skipping a customer
                // therefore still calls GetNextCDCustomer and moves to the next record.
                do
                {
                    iNumCustomers++;
                    // The string is copied out of the BSTR before it is freed, and the pointer is
                    // not used after FreeBSTR.
                    var strCustomer = Marshal.PtrToStringBSTR(bstrCustomer);
                    Marshal.FreeBSTR(bstrCustomer);
                    Guid customerId;
                    try
                    {
                        // LoadXml rejects malformed customer XML before anything is stored.
                        // CreateCustomer then parses the same string again on its own.
                        xmlCust.LoadXml(strCustomer);
                        // The returned id becomes the parent of every formula created for this
                        // customer.
                        customerId = CreateCustomer(strCustomer, customerFilesDao);
                    }
                    catch (Exception)
                    {
                        // A customer that fails to parse or store is counted as bad, and the loop
                        // moves on without reading its formulas.
                        iNumBadCustomers++;
                        continue;
                    }
                
                    //create temp document for formula info block this is used for dupes
                    colorNode = xmlCust.SelectSingleNode("//RecordIndex");

                    // A formula-cursor result other than OK, such as no formulas for this
                    // customer, skips straight to the next customer.
                    eRes = GetFirstCDFormula(ref bstrFormula);

                    if (eRes != ECustErr.OK)
                        continue;

                    // A fresh Root document per customer collects the formulas already accepted.
                    // Duplicates are therefore detected only within one customer, never across
                    // customers.
                    xmlFormula = new XmlDocument();
                    colorNode = xmlFormula.CreateNode(XmlNodeType.Element, "Root", "");
                    xmlFormula.AppendChild(colorNode);
                    
                    //now have first formula loop through and retrieve all formulas for current customer
                    {
                        do
                        {
                            // Counts every formula read, including bad and duplicate ones. As with
                            // the outer loop, continue here falls through to GetNextCDFormula.
                            iNumFormulas++;

                            //read formula block into document
                            var strFormula = Marshal.PtrToStringBSTR(bstrFormula);
                            // The formula BSTR is released immediately after copying, matching the
                            // customer handling above.
                            Marshal.FreeBSTR(bstrFormula);

                            try
                            {
                                // A formula that is not well-formed XML is counted as bad and
                                // skipped without creating any rows.
                                xmlCust.LoadXml(strFormula);
                            }
                            catch (Exception)
                            {
                                iNumBadFormulas++;
                                continue;
                            }
                
                            //use cDateTime to identify different formulas
                            formulaInfoNode = xmlCust.SelectSingleNode("//SavedTime");
                            // Reads the VariantTime attribute of the formula's SavedTime element.
                            // The query below looks for an already accepted formula with the same
                            // value.
                            var strVarTime = ((XmlElement)formulaInfoNode).GetAttribute("VariantTime");
                            colorNode = xmlFormula.SelectSingleNode("../FormulaInfo/SavedTime[@VariantTime='" + strVarTime + "']");
                        
                            // When the time query finds a node, the formula is counted as a
                            // duplicate and no rows are created for it.
                            if (colorNode != null)
                            {
                                iNumDupFormulas++;
                            }

                            else
                            {
                                //remove cDateTime and test for dupes using just the formula info child
                                formulaInfoNode.InnerText = "";

                                // Every formula accepted so far for this customer, each stored as
                                // a FormulaInfo copy under Root.
                                colorNodeList = xmlFormula.SelectNodes("Root/FormulaInfo");

                                var isDuplicate = false;
                                for (int i = 0; i < colorNodeList.Count; i++)
                                {
                                    // Compares the concatenated text of the whole formula against
                                    // each stored copy. For example, two formulas whose XML
                                    // differs only in the SavedTime text, which was blanked above,
                                    // give equal strings, so the second is counted as a duplicate.
                                    if (xmlCust.DocumentElement.InnerText == colorNodeList.Item(i).InnerText)
                                    {
                                        iNumDupFormulas++;
                                        isDuplicate = true;
                                        break;
                                    }
                                }

                                // A duplicate adds nothing to the Root document and creates no
                                // rows.
                                if (isDuplicate)
                                    continue;

                                // The copy is stored before CreateFormula runs, so a formula that
                                // fails to save still counts as seen for later duplicate checks.
                                colorNode = xmlFormula.CreateNode(XmlNodeType.Element, "FormulaInfo", "");
                                //set inner xml to pull the entire subtree not just the <formula/> tag
                                colorNode.InnerXml = xmlCust.DocumentElement.InnerXml;
                                xmlFormula.SelectSingleNode("Root").AppendChild(colorNode);

                                //create new formulas
                                try
                                {
                                    // Receives the original formula string, so the blanked
                                    // SavedTime text does not affect what is stored. Any
                                    // exception, for example from a missing unit child or a
                                    // non-integer pigment amount, counts the formula as bad.
                                    CreateFormula(strFormula, customerId, customerFilesDao);
                                }
                                catch (Exception)
                                {
                                    iNumBadFormulas++;
                                }
                            }
                        }
                        while (GetNextCDFormula(ref bstrFormula) == ECustErr.OK);
                    }

                } while (GetNextCDCustomer(ref bstrCustomer) == ECustErr.OK);

            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                sw.Stop();
                // The temporary folder is deleted whether the import succeeds or throws, after the
                // native database has been closed.
                if (dbOpened)
                    CloseCDDatabase();
                DeleteTempFiles(tempDirectory);
            }

            return true;
        }

        /// <summary>
        /// Deletes each file that FileUtils lists in the folder, then the folder itself.
        /// Directory.Delete without recursion throws if anything remains, such as a subfolder from
        /// the archive.
        /// </summary>
        private void DeleteTempFiles(string tempDirectory)
        {
            var files = _fileUtils.FilesInDirectory(tempDirectory);
            if (files.Count > 0)
            {
                foreach (var file in files)
                {
                    // File names from the listing are joined with the folder path before deleting.
                    _fileUtils.DeleteFile(Path.Combine(tempDirectory, file));
                }
            }

            Directory.Delete(tempDirectory);
        }

        /// <summary>
        /// Extracts the contents of the Raima database archive into a temporary directory.
        /// </summary>
        private string ExtractToTempFile(string databaseFileName)
        {
            // If the database is not in a zip file, return an empty string
            if (!ZipFile.IsZipFile(databaseFileName))
                return "";

            // Each call gets a new temporary directory. It is removed when RestoreFromRaima
            // finishes, whether the import succeeds or throws.
            var tempDirectory = _fileUtils.CreateTempDirectory();
            // Extracts every archive entry into the new folder. The native open call then reads
            // from that folder as its path.
            using (var zip = ZipFile.Read(databaseFileName))
            {
                zip.ExtractAll(tempDirectory);
            }
            return tempDirectory;
        }


        //create customer record from Raima customer descriptor
        public Guid CreateCustomer(string strCustomer, ICustomerFilesDao customerFilesDao)
        {
            // Parses the customer XML and searches the whole document for each field by element
            // name. When an element name occurs more than once, the first match wins.
            var oXMLDoc = new XmlDocument();
            oXMLDoc.LoadXml(strCustomer);
            var xmlNode = oXMLDoc.SelectSingleNode(".//PhoneNumber");
            var xmlNode1 = oXMLDoc.SelectSingleNode(".//FirstName");
            var xmlNode2 = oXMLDoc.SelectSingleNode(".//LastName");
            var xmlNode3 = oXMLDoc.SelectSingleNode(".//Contractor");
            var xmlNode4 = oXMLDoc.SelectSingleNode(".//CityStateZip");
            var xmlNode5 = oXMLDoc.SelectSingleNode(".//Street");
            var xmlNode6 = oXMLDoc.SelectSingleNode(".//EMail");
            var xmlNode7 = oXMLDoc.SelectSingleNode(".//RecordIndex");

            // The argument order is last name, first name, phone, contractor, city/state/zip,
            // street, e-mail and record index. Missing elements become empty strings, so a
            // customer with none of these fields is still added.
            var customerRow = customerFilesDao.AddNewCustomer(xmlNode2 != null ? xmlNode2.InnerText : "",
                xmlNode1 != null ? xmlNode1.InnerText : "",
                xmlNode != null ? xmlNode.InnerText : "",
                xmlNode3 != null ? xmlNode3.InnerText : "",
                xmlNode4 != null ? xmlNode4.InnerText : "",
                xmlNode5 != null ? xmlNode5.InnerText : "",
                xmlNode6 != null ? xmlNode6.InnerText : "",
                xmlNode7 != null ? xmlNode7.InnerText : "");
            // The id of the new row is returned so formulas can be linked to this customer.
            return customerRow.CUSTOMERID;
        }

        //receives formula xml for extraction of the color, formula, product, unit and colorant data
        public string CreateFormula(string strFormula, Guid customerGuid, ICustomerFilesDao customerFilesDao)
        {
            XmlNode xmlNode;
            XmlNode colorInfoNode;
            XmlNode formulaInfoNode;

            var xmlFormula = new XmlDocument();
            xmlFormula.LoadXml(strFormula);

            // NewCOLORRow creates a detached row with a new id. All other rows created below link
            // back to it through COLORID.
            var colorRow = _customerFiles.COLOR.NewCOLORRow();
            colorRow.COLORID = Guid.NewGuid();
            colorRow.CUSTOMERID = customerGuid;

            // Only Spectral blocks with one of these four Type values are read. Each R child
            // becomes one reflectance row.
            var refNodeList = xmlFormula.SelectNodes(".//Spectral[@Type='XRite Included' or @Type='Reflectance' or @Type='Colorgen Included' or @Type='Unknown']");
            var refRows = new List<CustomerFiles.REFLECTANCESRow>();
            foreach (XmlNode node in refNodeList)
            {
                var refNodeValuesList = node.SelectNodes("R");
                foreach (XmlNode valueNode in refNodeValuesList)
                {
                    var refRow = _customerFiles.REFLECTANCES.NewREFLECTANCESRow();
                    refRow.Value = valueNode.InnerText.ToDouble();
                    refRow.Wavelength = valueNode.Name;
                    refRow.ColorID = colorRow.COLORID;
                    // A Competitive attribute takes precedence over Type. The value DF100 maps to
                    // Df100, and any other competitive value maps to XriteIncluded.
                    xmlNode = node.Attributes["Competitive"];
                    if (xmlNode != null)
                    {
                        string compValue = xmlNode.InnerText;
                        if (compValue == "DF100")
                        {
                            refRow.Type = (short)CustomerFiles.ReflectanceType.Df100;
                        }
                        else
                        {
                            refRow.Type = (short)CustomerFiles.ReflectanceType.XriteIncluded;
                        }
                    }
                    else
                    {
                        // Without Competitive, Type chooses the reflectance kind, and any unlisted
                        // text maps to Unknown.
                        xmlNode = node.Attributes["Type"];
                        if (xmlNode != null)
                        {
                            switch (xmlNode.InnerText)
                            {
                                case "XRite Included":
                                    refRow.Type = (short)CustomerFiles.ReflectanceType.XriteIncluded;
                                    break;
                                case "Reflectance":
                                    refRow.Type = (short)CustomerFiles.ReflectanceType.Reflectance;
                                    break;
                                case "Colorgen Included":
                                    refRow.Type = (short)CustomerFiles.ReflectanceType.ColorgenIncluded;
                                    break;
                                case "Unknown":
                                    refRow.Type = (short)CustomerFiles.ReflectanceType.Unknown;
                                    break;
                                default:
                                    refRow.Type = (short)CustomerFiles.ReflectanceType.Unknown;
                                    break;
                            }
                        }
                    }
                    refRows.Add(refRow);
                }
            }

            // Missing or empty display color text leaves R, G and B at -1, which marks that no
            // screen color is known.
            colorInfoNode = xmlFormula.SelectSingleNode(".//FormulaInfo/DisplayData/OnScreenColorRGB");
            if (colorInfoNode != null && colorInfoNode.InnerText.Length > 0)
            {
                // Accepts a '#' value only when it is exactly seven characters, such as #FF8000,
                // which gives R=255, G=128 and B=0. Text without '#' is passed to FromHtml, which
                // accepts color names. A short form such as #F80 gets -1.
                if (colorInfoNode.InnerText[0] == '#' && colorInfoNode.InnerText.Length == 7 || colorInfoNode.InnerText[0] != '#')
                {
                    try
                    {
                        var color = ColorTranslator.FromHtml(colorInfoNode.InnerText);
                        colorRow.R = color.R;
                        colorRow.G = color.G;
                        colorRow.B = color.B;
                    }
                    catch (Exception)
                    {
                        // FromHtml throws on text it cannot read as a color, and -1 is stored then
                        // too.
                        colorRow.R = colorRow.G = colorRow.B = -1;
                    }
                }
                else
                {
                    colorRow.R = colorRow.G = colorRow.B = -1;
                }
            }
            else
            {
                colorRow.R = colorRow.G = colorRow.B = -1;
            }


            //create row objects
            var formulaRow = _customerFiles.FORMULA.NewFORMULARow();
            // BASEAMT starts at zero and is replaced by the default can's volume when can sizes
            // exist.
            formulaRow.AUTOFORMULACODE = false;
            formulaRow.BASEAMT = 0;
            formulaRow.FORMULAID = Guid.NewGuid();
            formulaRow.COLORID = colorRow.COLORID;

            // The formula must contain a FormulaInfo element. If it does not, reading Attributes
            // throws and the caller counts the formula as bad.
            formulaInfoNode = xmlFormula.SelectSingleNode(".//FormulaInfo");
            xmlNode = (formulaInfoNode.Attributes.GetNamedItem("Code"));
            formulaRow.FORMULACODE = xmlNode != null ? xmlNode.InnerText : "";
            colorInfoNode = xmlFormula.SelectSingleNode(".//FormulaInfo/Formula/JobID");
            // Job text is cut to the column's MaxLength. For example, with a limit of 50, an
            // 80-character job ID keeps its first 50 characters.
            var maxLength = _customerFiles.FORMULA.JOBDESCColumn.MaxLength;
            formulaRow.JOBDESC = colorInfoNode != null ? colorInfoNode.InnerText.Substring(0, Math.Min(maxLength, colorInfoNode.InnerText.Length)) : "";
            colorInfoNode = xmlFormula.SelectSingleNode(".//FormulaInfo/Formula/ColorID");
            formulaRow.COLORDESC = colorInfoNode != null ? colorInfoNode.InnerText : "";
            colorInfoNode = xmlFormula.SelectSingleNode(".//FormulaInfo/Formula/GlossValue");
            formulaRow.STOREID = colorInfoNode != null ? colorInfoNode.InnerText : "";
            colorInfoNode = xmlFormula.SelectSingleNode(".//FormulaInfo/Formula/ColorID");
            formulaRow.COLORDESC = colorInfoNode != null ? colorInfoNode.InnerText : "";
            colorInfoNode = xmlFormula.SelectSingleNode(".//FormulaInfo/Formula/Notes");
            maxLength = _customerFiles.FORMULA.NOTESColumn.MaxLength;
            formulaRow.NOTES = colorInfoNode != null ? colorInfoNode.InnerText.Substring(0, Math.Min(maxLength, colorInfoNode.InnerText.Length)) : "";

            // Unlike the .// queries, this path is relative to the document node, so it matches
            // only when FormulaInfo is the root element.
            colorInfoNode = xmlFormula.SelectSingleNode("FormulaInfo/SavedTime");
            if (colorInfoNode != null)
            {
                xmlNode = colorInfoNode.Attributes.GetNamedItem("VariantTime");
                if (xmlNode != null && xmlNode.Value.Length > 0)
                {
                    try
                    {
                        // A comma decimal separator is turned into a dot so the en-US parse
                        // accepts it. For example, 45000,5 becomes 45000.5, an OLE Automation day
                        // count whose fraction .5 is noon.
                        if (xmlNode.Value.IndexOf(",") > -1)
                        {
                            xmlNode.Value = xmlNode.Value.Replace(",", ".");
                        }
                        formulaRow.DATETIME = DateTime.FromOADate(double.Parse(xmlNode.Value, _eNCultureInfo));
                    }
                    catch (Exception)
                    {
                        // An unparsable or out-of-range time falls back to the moment of import,
                        // as do a missing attribute and a missing SavedTime element.
                        formulaRow.DATETIME = DateTime.Now;
                    }
                }
                else formulaRow.DATETIME = DateTime.Now;
            }
            else
            {
                formulaRow.DATETIME = DateTime.Now;
            }

            // STOREID is set more than once in this method. The GlossValue assignment below is the
            // last one, so it decides the stored value.
            formulaRow.STOREID = "";
            colorInfoNode = xmlFormula.SelectSingleNode(".//FormulaInfo/DisplayData/ColorName");
            formulaRow.COLORNAME = colorInfoNode != null ? colorInfoNode.InnerText : "";
            colorInfoNode = xmlFormula.SelectSingleNode(".//FormulaInfo/DisplayData/ColorNumber");
            formulaRow.COLORNUMBER = colorInfoNode != null ? colorInfoNode.InnerText : "";
            colorInfoNode = xmlFormula.SelectSingleNode(".//FormulaInfo/DisplayData/ColorSource");
            formulaRow.COLORSRC = colorInfoNode != null ? colorInfoNode.InnerText : "";
            colorInfoNode = xmlFormula.SelectSingleNode(".//FormulaInfo/Formula/GlossValue");
            formulaRow.STOREID = colorInfoNode != null ? colorInfoNode.InnerText : "";
            // Daylight, Incandescent and Fluorescent map to 0, 1 and 2. Other text or a missing
            // element gives -1.
            colorInfoNode = xmlFormula.SelectSingleNode(".//FormulaInfo/DisplayData/Illuminant");
            if (colorInfoNode != null)
            {
                switch (colorInfoNode.InnerText)
                {
                    case "Daylight":
                        formulaRow.ILLUMINANT = 0;
                        break;
                    case "Incandescent":
                        formulaRow.ILLUMINANT = 1;
                        break;
                    case "Fluorescent":
                        formulaRow.ILLUMINANT = 2;
                        break;
                    default:
                        formulaRow.ILLUMINANT = -1;
                        break;
                }
            }
            else
                formulaRow.ILLUMINANT = -1;

            //use the entry mode if it is there, otherwise ManualEntry
            colorInfoNode = xmlFormula.SelectSingleNode(".//DisplayData/Mode");
            // Both a missing Mode element and an empty one count as manual entry.
            if (colorInfoNode == null || colorInfoNode.InnerText.Length == 0)
            {
                formulaRow.MODE = "ManualEntry";
            }
            else
            {
                formulaRow.MODE = colorInfoNode.InnerText;
            }

            CustomerFiles.PRODUCTINFORow prodInfoRow;
            CustomerFiles.UNITSRow unitsRow;
            CustomerFiles.CANSIZERow[] canRows = null;
            CustomerFiles.COLORANTRow[] pigRows = null;

            // A units row exists only when the formula has a Delimiters block. Without one it is
            // set to null, and the product row gets Guid.Empty as its unit id.
            unitsRow = _customerFiles.UNITS.NewUNITSRow();
            colorInfoNode = xmlFormula.SelectSingleNode(".//Delimiters");
            if (colorInfoNode != null)
            {
                // Inside Delimiters every Major, Minor, SubMinor and SubSubMinor child is read
                // without a null check. A missing one throws NullReferenceException, and the
                // caller counts the formula as bad.
                var buff = colorInfoNode.SelectSingleNode("Major/unit").InnerText;
                // Empty text or "none" in any letter case stores a zero unit. Other text that does
                // not parse also becomes zero through the safe parsers.
                if (buff.Length == 0 || buff.ToLower().Equals("none"))
                    unitsRow.MAJORUNIT = 0;
                else
                    unitsRow.MAJORUNIT = SafeParseFloat(buff, _eNCultureInfo);
                // The major unit is parsed as a float, while the three smaller units use decimal.
                unitsRow.MAJORTITLE = colorInfoNode.SelectSingleNode("Major/Title").InnerText;
                unitsRow.MAJORPREFIX = colorInfoNode.SelectSingleNode("Major/prefix").InnerText;
                unitsRow.MAJORSUFFIX = colorInfoNode.SelectSingleNode("Major/suffix").InnerText;

                buff = colorInfoNode.SelectSingleNode("Minor/unit").InnerText;
                if (buff.Length == 0 || buff.ToLower().Equals("none"))
                    unitsRow.MINORUNIT = 0;
                else
                    unitsRow.MINORUNIT = SafeParseDecimal(buff, _eNCultureInfo);
                unitsRow.MINORTITLE = colorInfoNode.SelectSingleNode("Minor/Title").InnerText;
                unitsRow.MINORPREFIX = colorInfoNode.SelectSingleNode("Minor/prefix").InnerText;
                unitsRow.MINORSUFFIX = colorInfoNode.SelectSingleNode("Minor/suffix").InnerText;

                buff = colorInfoNode.SelectSingleNode("SubMinor/unit").InnerText;
                if (buff.Length == 0 || buff.ToLower().Equals("none"))
                    unitsRow.SUBMINORUNIT = 0;
                else
                    unitsRow.SUBMINORUNIT = SafeParseDecimal(buff, _eNCultureInfo);
                unitsRow.SUBMINORTITLE = colorInfoNode.SelectSingleNode("SubMinor/Title").InnerText;
                unitsRow.SUBMINORPREFIX = colorInfoNode.SelectSingleNode("SubMinor/prefix").InnerText;
                unitsRow.SUBMINORSUFFIX = colorInfoNode.SelectSingleNode("SubMinor/suffix").InnerText;

                buff = colorInfoNode.SelectSingleNode("SubSubMinor/unit").InnerText;
                if (buff.Length == 0 || buff.ToLower().Equals("none"))
                    unitsRow.SUBSUBMINORUNIT = 0;
                else
                    unitsRow.SUBSUBMINORUNIT = SafeParseDecimal(buff, _eNCultureInfo);
                unitsRow.SUBSUBMINORTITLE = colorInfoNode.SelectSingleNode("SubSubMinor/Title").InnerText;
                unitsRow.SUBSUBMINORPREFIX = colorInfoNode.SelectSingleNode("SubSubMinor/prefix").InnerText;
                unitsRow.SUBSUBMINORSUFFIX = colorInfoNode.SelectSingleNode("SubSubMinor/suffix").InnerText;

                unitsRow.TERMINATIONSTRING = colorInfoNode.SelectSingleNode("TerminationString").InnerText;

                // Each formula gets its own units row with a new id. Identical delimiter blocks
                // are not shared between formulas.
                unitsRow.UNITID = Guid.NewGuid();
            }
            else
                unitsRow = null;

            prodInfoRow = _customerFiles.PRODUCTINFO.NewPRODUCTINFORow();
            // The same new id is given to the formula and its product, and every can-size row
            // below uses it as well.
            formulaRow.PRODUCTID = prodInfoRow.PRODUCTID = Guid.NewGuid();
            // Links the product to the units row created above, or to Guid.Empty when the formula
            // has no Delimiters block.
            prodInfoRow.UNITID = unitsRow != null ? unitsRow.UNITID : Guid.Empty;
            colorInfoNode = xmlFormula.SelectSingleNode(".//DisplayData/PaintSource");
            prodInfoRow.SUPPLIER = colorInfoNode != null ? colorInfoNode.InnerText : "";
            // Product elements are told apart by ID: 0 holds the use type, 1 the sheen and 2 the
            // product line.
            colorInfoNode = xmlFormula.SelectSingleNode(".//DisplayData/Product[@ID=\"0\"]");
            prodInfoRow.USETYPE = colorInfoNode != null ? colorInfoNode.InnerText : "";
            colorInfoNode = xmlFormula.SelectSingleNode(".//DisplayData/Product[@ID=\"1\"]");
            prodInfoRow.SHEEN = colorInfoNode != null ? colorInfoNode.InnerText : "";
            colorInfoNode = xmlFormula.SelectSingleNode(".//DisplayData/Product[@ID=\"2\"]");
            prodInfoRow.PRODLINE = colorInfoNode != null ? colorInfoNode.InnerText : "";
            colorInfoNode = xmlFormula.SelectSingleNode(".//DisplayData/BaseName");
            prodInfoRow.BASE = colorInfoNode != null ? colorInfoNode.InnerText : "";

            // Without can sizes, the formula is stored with no cans, no colorants and an empty
            // default can.
            XmlNodeList nodeList = xmlFormula.SelectNodes(".//Formula/CanSize");
            if (nodeList == null || nodeList.Count == 0)
            {
                formulaRow.DEFAULTCAN = "";
                canRows = null;
                pigRows = null;
            }
            else
            {
                // A non-empty Base in the first can replaces the BaseName read from the display
                // data.
                colorInfoNode = nodeList.Item(0).SelectSingleNode("Base");
                if (colorInfoNode != null && colorInfoNode.InnerText.Length > 0)
                {
                    prodInfoRow.BASE = colorInfoNode.InnerText;
                }
                else if (prodInfoRow.BASE == null)
                    prodInfoRow.BASE = "";
                canRows = new CustomerFiles.CANSIZERow[nodeList.Count];
                // These track the first can marked default. idxDefaultCAN stays 0 when no can is
                // marked, so the first can then supplies the volume and pigments.
                var blnDefault = false;
                var idxDefaultCAN = 0;
                for (var intCAN = 0; intCAN < nodeList.Count; intCAN++)
                {
                    canRows[intCAN] = _customerFiles.CANSIZE.NewCANSIZERow();
                    canRows[intCAN].PRODUCTID = prodInfoRow.PRODUCTID;

                    var canSizeNameNode = nodeList.Item(intCAN).SelectSingleNode("Name");
                    var canSizeVolumeNode = nodeList.Item(intCAN).SelectSingleNode("Volume");
                    var canSizeBarcodeNode = nodeList.Item(intCAN).SelectSingleNode("Barcode");
                    string buff = ((XmlElement)nodeList[intCAN]).GetAttribute("default");
                    // default="true" is matched ignoring case, and only the first match counts. If
                    // that can has no Name, the index is not updated, so can 0 is still used.
                    if (!blnDefault && string.Compare(buff, "TRUE", true) == 0)
                    {
                        if (canSizeNameNode != null)
                        {
                            formulaRow.DEFAULTCAN = canSizeNameNode.InnerText;
                            idxDefaultCAN = intCAN;
                        }
                        else
                            formulaRow.DEFAULTCAN = "";
                        blnDefault = true;
                    }

                    colorInfoNode = nodeList.Item(intCAN).SelectSingleNode("AlternateBaseName");
                    canRows[intCAN].ALTBASE = colorInfoNode != null ? colorInfoNode.InnerText : "";

                    // Volume is parsed with en-US rules. For example, 1.25 gives 1.25, while text
                    // that is not a number throws to the caller.
                    if (canSizeVolumeNode != null && canSizeVolumeNode.InnerText.Length > 0)
                    {
                        canRows[intCAN].BASEAMT = double.Parse(canSizeVolumeNode.InnerText, _eNCultureInfo);
                    }
                    else
                        canRows[intCAN].BASEAMT = 0;
                    canRows[intCAN].BARCODE = canSizeBarcodeNode != null ? canSizeBarcodeNode.InnerText : "";
                    canRows[intCAN].CANSIZE = canSizeNameNode != null ? canSizeNameNode.InnerText : "";
                }

                // No can marked as default gives an empty default-can name. The values below still
                // come from the can at idxDefaultCAN.
                if (!blnDefault)
                    formulaRow.DEFAULTCAN = "";
                // The formula's base amount is the volume of the chosen default can, or 0 when
                // that can has no volume.
                colorInfoNode = nodeList.Item(idxDefaultCAN).SelectSingleNode("Volume");
                if (colorInfoNode != null && colorInfoNode.InnerText.Length > 0)
                {
                    formulaRow.BASEAMT = double.Parse(colorInfoNode.InnerText, _eNCultureInfo);
                }
                else
                    formulaRow.BASEAMT = 0;

                // Colorants are read only from the chosen can, and pigments in other cans are not
                // stored.
                XmlNodeList pigNodeList = nodeList.Item(idxDefaultCAN).SelectNodes("./Pigment");
                pigRows = new CustomerFiles.COLORANTRow[pigNodeList.Count];
                for (var intPigment = 0; intPigment < pigNodeList.Count; intPigment++)
                {
                    pigRows[intPigment] = _customerFiles.COLORANT.NewCOLORANTRow();
                    pigRows[intPigment].FORMULAID = formulaRow.FORMULAID;
                    // Every Pigment must carry an ID attribute, otherwise this line throws and the
                    // formula is counted as bad.
                    pigRows[intPigment].PIGMENTID = pigNodeList.Item(intPigment).Attributes.GetNamedItem("ID").InnerText;
                    colorInfoNode = pigNodeList.Item(intPigment).SelectSingleNode("MajorAmount");
                    if (colorInfoNode != null && colorInfoNode.InnerText.Length > 0)
                    {
                        // Amounts must be whole numbers within the short range. For example, 12
                        // parses, while 1.5 or 40000 throws and the formula is counted as bad.
                        pigRows[intPigment].MAJOR = short.Parse(colorInfoNode.InnerText, _eNCultureInfo);
                    }
                    else
                        pigRows[intPigment].MAJOR = 0;

                    colorInfoNode = pigNodeList.Item(intPigment).SelectSingleNode("MinorAmount");
                    if (colorInfoNode != null && colorInfoNode.InnerText.Length > 0)
                    {
                        pigRows[intPigment].MINOR = short.Parse(colorInfoNode.InnerText, _eNCultureInfo);
                    }
                    else
                        pigRows[intPigment].MINOR = 0;

                    colorInfoNode = pigNodeList.Item(intPigment).SelectSingleNode("SubMinorAmount");
                    if (colorInfoNode != null && colorInfoNode.InnerText.Length > 0)
                    {
                        pigRows[intPigment].SUBMINOR = short.Parse(colorInfoNode.InnerText, _eNCultureInfo);
                    }
                    else
                        pigRows[intPigment].SUBMINOR = 0;

                    colorInfoNode = pigNodeList.Item(intPigment).SelectSingleNode("SubSubMinorAmount");
                    if (colorInfoNode != null && colorInfoNode.InnerText.Length > 0)
                    {
                        pigRows[intPigment].SUBSUBMINOR = short.Parse(colorInfoNode.InnerText, _eNCultureInfo);
                    }
                    else
                        pigRows[intPigment].SUBSUBMINOR = 0;

                    colorInfoNode = pigNodeList.Item(intPigment).SelectSingleNode("RGB");
                    if (colorInfoNode != null && colorInfoNode.InnerText.Length > 0)
                    {
                        // Pigment colors follow the same acceptance rule as the display color
                        // above, with -1 meaning no known color.
                        if (colorInfoNode.InnerText[0] == '#' && colorInfoNode.InnerText.Length == 7 || colorInfoNode.InnerText[0] != '#')
                        {
                            try
                            {
                                var color = ColorTranslator.FromHtml(colorInfoNode.InnerText);
                                pigRows[intPigment].R = color.R;
                                pigRows[intPigment].G = color.G;
                                pigRows[intPigment].B = color.B;
                            }
                            catch (Exception)
                            {
                                pigRows[intPigment].R = pigRows[intPigment].G = pigRows[intPigment].B = -1;
                            }
                        }
                        else
                        {
                            pigRows[intPigment].R = pigRows[intPigment].G = pigRows[intPigment].B = -1;
                        }
                    }
                    else
                    {
                        pigRows[intPigment].R = pigRows[intPigment].G = pigRows[intPigment].B = -1;
                    }
                }
            }

            // All rows for this formula are handed over together. canRows and pigRows are null
            // when the formula has no can sizes, and unitsRow is null when it has no delimiters.
            customerFilesDao.CreateColorRecord(_customerFiles, colorRow, formulaRow, canRows, prodInfoRow, unitsRow, pigRows,
                                                refRows);
            // Always returns an empty string. Failures are reported only by throwing.
            return "";
        }

        /// <summary>
        /// Returns 0 for text that float.Parse rejects, such as letters. For example, 2.5 parses to
        /// 2.5 under en-US.
        /// </summary>
        static float SafeParseFloat(string strBuffer, IFormatProvider oENCultureInfo)
        {
            try
            {
                return float.Parse(strBuffer, oENCultureInfo);
            }
            catch
            {
                return 0f;
            }
        }

        /// <summary>
        /// Returns decimal zero on any parse failure, so a bad unit value is stored as zero.
        /// </summary>
        static decimal SafeParseDecimal(string strBuffer, IFormatProvider oENCultureInfo)
        {
            try
            {
                return decimal.Parse(strBuffer, oENCultureInfo);
            }
            catch
            {
                return decimal.Zero;
            }
        }

        /// <summary>
        /// en-US with user overrides off, so every parse above expects a dot decimal separator
        /// whatever the machine's regional settings are.
        /// </summary>
        private static readonly CultureInfo _eNCultureInfo = new CultureInfo("en-US", false);
        #endregion
    }
}
