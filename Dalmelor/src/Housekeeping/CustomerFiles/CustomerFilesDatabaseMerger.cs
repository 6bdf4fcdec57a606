/*
 * Restores a customer-files backup into a temporary SQL Server database, then copies its rows into
 * the live customer database, skipping rows that already have a match there. Merge drives the run:
 * it backs up the live database, restores the temporary copy, probes its columns to pick a schema
 * version, and walks each CUSTOMER row, matching or inserting the customer and then copying that
 * customer's colors, formulas, product info, Base803 rows, reflectances and colorants. After the
 * customer loop it copies units and can sizes, plus colorants and available can sizes for VALNEVIK
 * versions, and then drops the temporary database. The helpers share liveDbCommand and each one
 * overwrites its CommandText and parameters before executing, so no helper can rely on command
 * state left by another.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;
using Dalmelor.Properties;
using SoldaTix.Utility;
using Settings = Dalmelor.Properties.Settings;

namespace Dalmelor.Housekeeping.CustomerFiles
{
	/// <summary>
	/// Merges a customer files database backup into the live customer database.
	/// </summary>
	public class CustomerFilesDatabaseMerger
	{
		/// <summary>
		/// Connection string of the live database, read from settings; the temporary database's
		/// connection string is derived from it in the constructor.
		/// </summary>
		readonly string _connectionString = Settings.Default.ConnectionString;
		private readonly FileUtils _fileUtils;
		/// <summary>
		/// Points at the restored temporary database. The settings string must contain the exact
		/// text "Catalog=CUSTOMER", or Replace leaves it unchanged and both strings name the same
		/// database.
		/// </summary>
		private readonly string _connectionStrToMergingDb;
		private readonly global::CustomerFiles.ManageDatabases _manageDatabases;
		/// <summary>
		/// Name of the restored temporary database. It is the restore target, the base of the
		/// relocated data and log file names, and the name passed to the kill calls before and
		/// after a merge.
		/// </summary>
		private const string TempCustomerDatabase = "TempCustomerDatabase";

		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(CustomerFilesDatabaseMerger));

		/// <summary>
		/// Format string with a placeholder for the percent value, loaded once and filled in for
		/// every customer read.
		/// </summary>
		private readonly string _customerDBImportProgressWithPercentString;
		/// <summary>
		/// Column list shared by every schema version. It ends with a trailing space so that the
		/// optional column fragments and the FROM clause can be appended directly.
		/// </summary>
		const string CustomerFilesSelectAllFormulas = "SELECT " + 
														"FORMULA.FORMULAID, FORMULA.AUTOFORMULACODE, FORMULA.FORMULACODE, FORMULA.BASEAMT, FORMULA.DATETIME, FORMULA.COLORSRC, FORMULA.COLORNAME, FORMULA.COLORNUMBER, FORMULA.PRODUCTID, FORMULA.STOREID, " +
														"FORMULA.JOBDESC, FORMULA.COLORDESC, FORMULA.DEFAULTCAN, FORMULA.ILLUMINANT, FORMULA.MODE, FORMULA.NOTES, CUSTOMER.FIRSTNAME, CUSTOMER.LASTNAME, CUSTOMER.PHONENUMBER, CUSTOMER.CITYSTATEZIP, " +
														"CUSTOMER.STREET, CUSTOMER.EMAIL, CUSTOMER.CONTRACTOR, CUSTOMER.IMPORTDATE, CUSTOMER.CREATIONDATE, COLOR.COLORID, COLOR.R, COLOR.G, COLOR.B, PRODUCTINFO.USETYPE, PRODUCTINFO.SUPPLIER, " +
														"PRODUCTINFO.SHEEN, PRODUCTINFO.PRODLINE, PRODUCTINFO.BASE, PRODUCTINFO.UNITID, COLOR.CUSTOMERID ";
		/// <summary>
		/// Starts with a comma so it can follow the base column list. Because Base803Join is a LEFT
		/// OUTER JOIN, these columns come back as DBNull for a formula without a BASE803 row, and
		/// CopyBase803 checks for that.
		/// </summary>
		const string Base803Select = ", BASE803.BASE803ID, BASE803.CALSETID, BASE803.PREFILLPERCENT, BASE803.OVERFILLPERCENT, BASE803.WHILECOLORANTID, BASE803.TOPOFFCOLORANTID ";
		/// <summary>
		/// The inner joins drop any color without a formula and any formula without a PRODUCTINFO
		/// row. The outer join keeps colors whose customer row is missing.
		/// </summary>
		const string CustomerFilesJoins = "FROM COLOR " +
											"INNER JOIN FORMULA ON COLOR.COLORID = FORMULA.COLORID " +
											"INNER JOIN PRODUCTINFO ON FORMULA.PRODUCTID = PRODUCTINFO.PRODUCTID " +
											"LEFT OUTER JOIN CUSTOMER ON COLOR.CUSTOMERID = CUSTOMER.CUSTOMERID ";
		/// <summary>
		/// Must be appended after CustomerFilesJoins and only together with Base803Select, because
		/// the Base803 columns refer to this joined table.
		/// </summary>
		const string Base803Join = "LEFT OUTER JOIN BASE803 ON FORMULA.FORMULAID = BASE803.FORMULAID ";
		const string CustomerFilesWhereClause = "WHERE COLOR.CUSTOMERID = @customerId";
		/// <summary>
		/// Appended for VALNEVIK1 and later. CopyFormula reads these two columns only for those
		/// versions.
		/// </summary>
		const string VALNEVIKAdditionalColumns = ", FORMULA.DATABASEPARTNUMBER, FORMULA.DATABASEVERSIONNUMBER ";
		/// <summary>
		/// Appended only for VALNEVIK2, the one version in which CopyFormula reads COLORANTFILE.
		/// </summary>
		const string VALNEVIK20AdditionalColumns = ", FORMULA.COLORANTFILE ";

		/// <summary>
		/// The version checks elsewhere use &gt;= and &lt;, so they depend on this declaration
		/// order (CD105 &lt; VALNEVIK1 &lt; VALNEVIK2). Inserting a value between them would change
		/// which branches each version takes.
		/// </summary>
		private enum ECfVersion { CD105, VALNEVIK1, VALNEVIK2};
		
		public CustomerFilesDatabaseMerger()
		{
			_fileUtils = new FileUtils();
			// Example: "Data Source=x;Initial Catalog=CUSTOMER" becomes "Data Source=x;Initial
			// Catalog=TempCustomerDatabase".
			_connectionStrToMergingDb = _connectionString.Replace("Catalog=CUSTOMER", "Catalog=" + TempCustomerDatabase);
			_manageDatabases = new global::CustomerFiles.ManageDatabases(_fileUtils);
			_customerDBImportProgressWithPercentString = Properties.Strings.CustomerDBImportProgressWithPercent;
		}

		/// <summary>
		/// Merges a customer files database .bak file to the current database.
		/// </summary>
		/// <param name="pathOfCustomerFilesToMerge">The path of customer files to merge.</param>
		/// <param name="readImportDb">Used for incrementing the progress bar of a caller.
		/// The int argument is the percent</param>
		/// <param name="updateMessageEvent">The update message event.</param>
		public CustomerFormulaTotalWrapper Merge(string pathOfCustomerFilesToMerge, GenericEventWithArgumentHandler<int> readImportDb, GenericEventWithArgumentHandler<string> updateMessageEvent)
		{
			// The live database is backed up before anything is written to it. The automatic
			// backup path is used when it is set, and the manual backup path otherwise.
			_manageDatabases.BackupDatabase(string.IsNullOrEmpty(Settings.Default.AUTO_BACKUP_CUSTOMER_DB_PATH) ? Settings.Default.BACKUP_CUSTOMER_DB_PATH : Settings.Default.AUTO_BACKUP_CUSTOMER_DB_PATH, null);
			var totals = new CustomerFormulaTotalWrapper();
			// This server object is used both to restore the temporary database and, after the
			// merge, to drop it.
			var server = new Server(new ServerConnection("localhost\\MELBEZA", "sa", "<SA_PASSWORD>"));
			ServerConnection serverConnection;
			try
			{
				// Any restore failure, including the FileNotFoundException for a missing file,
				// ends the merge before the live database is touched. The caller sees it as a
				// customer total of -1, and the formula total is never set.
				serverConnection = RestoreMergingDatabase(pathOfCustomerFilesToMerge, server);
			}
			catch(Exception)
			{
				totals.SetTotalCustomers(-1);
				return totals;
			}
			// Two connections to the temporary database are needed because a SqlConnection allows
			// one open data reader at a time unless Multiple Active Result Sets is enabled. The
			// CUSTOMER reader stays open on mergingConnection while CopyColorsAndFormulas runs its
			// own reader on mergingReadExternal.
			using (var mergingConnection = new SqlConnection(_connectionStrToMergingDb))
			using (var mergingReadExternal = new SqlConnection(_connectionStrToMergingDb))
			using (var dbConnection = new SqlConnection(_connectionString))
			{
				int totalCustomersMerged = 0;
				int totalFormulasMerged = 0;
				mergingConnection.Open();
				dbConnection.Open();
				mergingReadExternal.Open();

				var wasAnyFormulaOrphaned = false;

				// mergingDbCommand carries the customer reader and the later table copies. The
				// external command carries the per-customer formula queries. liveDbCommand carries
				// every read and write against the live database.
				using (SqlCommand mergingDbCommand = mergingConnection.CreateCommand())
				using (SqlCommand mergingDbCommandExternalCommand = mergingReadExternal.CreateCommand())
				using (SqlCommand liveDbCommand = dbConnection.CreateCommand())
				{
					// Stays CD105 when neither probe below succeeds.
					ECfVersion fromVersion = ECfVersion.CD105;
					{
						// figure out what type of database we're getting
						if (DoesColumnExist("DATABASEPARTNUMBER", "FORMULA", mergingDbCommand))
						{
							// DATABASEPARTNUMBER exists, must be VALNEVIK
							fromVersion = ECfVersion.VALNEVIK1;
						}
						// Both columns must exist for VALNEVIK2. When they do, this overrides the VALNEVIK1
						// result set above, so the last test to pass decides the version.
						if (DoesColumnExist("COLORANTFILE", "FORMULA", mergingDbCommand) && DoesColumnExist("ColorID", "REFLECTANCES", mergingDbCommand))
						{
							// VALNEVIK2.0 database has the appropriate columns
							fromVersion = ECfVersion.VALNEVIK2;   
						}
					}

					// This count is the denominator for the progress percent. When it is zero the
					// read loop never runs, so no division by zero happens.
					mergingDbCommand.CommandText = "SELECT count(*) FROM CUSTOMER";
					mergingDbCommand.Parameters.Clear();
					int countCustomersInMergeDb = (int)mergingDbCommand.ExecuteScalar();
					mergingDbCommand.CommandText = "SELECT * FROM CUSTOMER";
					mergingDbCommand.Parameters.Clear();
					using (var mergerReader = mergingDbCommand.ExecuteReader())
					{
						// To show progress in UI.
						int countCustomers = 0;
						bool foundWasAnyFormulaOrphaned;
						// Each iteration either finds the customer in the live database or inserts
						// it, reports progress, and then copies that customer's colors and
						// formulas.
						while (mergerReader.Read())
						{
							countCustomers++;
							Guid customerIdBeingRead;
							Guid customerToCopyColorAndFormulas;
							// CopyCustomer returns true only when it inserted a new row. When it
							// matches an existing live customer it returns false, but the out
							// value holds that customer's live id. When it fails it returns false
							// with Guid.Empty.
							if (CopyCustomer(liveDbCommand, mergerReader, out customerToCopyColorAndFormulas))
							{
								// For a new customer the live row keeps the id from the temporary
								// database, so the id being read and the id being written are the
								// same.
								customerIdBeingRead = customerToCopyColorAndFormulas;
								totalCustomersMerged++;
							}
							else
							{
								// For a matched customer, colors are read under the id from the
								// temporary database and written under the existing live id, so
								// they attach to the live customer.
								customerIdBeingRead = mergerReader.GetGuid(mergerReader.GetOrdinal("CUSTOMERID"));
							}
															
							// The float cast avoids integer division, which would give 0 until the
							// final customer. Example: customer 3 of 8 gives 3/8 = 0.375, times
							// 100 = 37.5, truncated to 37.
							int percent = (int)(((countCustomers / (float)countCustomersInMergeDb) * 100));
							GenericEventWithArgumentHandlerHelper.FireEvent(updateMessageEvent, string.Format(_customerDBImportProgressWithPercentString, percent));
							GenericEventWithArgumentHandlerHelper.FireEvent(readImportDb, percent);    // percent complete
							
							// Guid.Empty here means CopyCustomer failed. That customer's colors
							// are skipped and the orphan flag is raised.
							if (customerToCopyColorAndFormulas == Guid.Empty)
							{
								wasAnyFormulaOrphaned = true;
								continue;
							}
							totalFormulasMerged += CopyColorsAndFormulas(customerIdBeingRead, customerToCopyColorAndFormulas, mergingDbCommandExternalCommand, liveDbCommand, fromVersion, out foundWasAnyFormulaOrphaned);
							// if any formulas was orphaned then set the bool to true.
							if (!wasAnyFormulaOrphaned)
							{
								wasAnyFormulaOrphaned = foundWasAnyFormulaOrphaned;
							}
						}
						// Runs once after the loop with Guid.Empty as both ids. It selects colors
						// whose CUSTOMERID equals the empty GUID and writes them under the empty
						// GUID. Only colors with that exact value match; a NULL CUSTOMERID does
						// not equal it.
						totalFormulasMerged += CopyColorsAndFormulas(Guid.Empty, Guid.Empty, mergingDbCommandExternalCommand, liveDbCommand, fromVersion, out foundWasAnyFormulaOrphaned);

					}

					// Runs after the customer reader is disposed, because mergingDbCommand's
					// connection can hold only one open reader.
					CopyUnits(mergingDbCommand, liveDbCommand);
					CopyCanSizes(mergingDbCommand, liveDbCommand);
					// Colorant and available can size tables are copied only from VALNEVIK databases.
					// Units and can sizes are copied for every version.
					if (fromVersion >= ECfVersion.VALNEVIK1)
					{
						CopyAllColorants(mergingDbCommand, liveDbCommand);
						CopyAvailableCanSizes(mergingDbCommand, liveDbCommand);
					}

					// Closes the temporary-database connection before the drop below. The drop
					// also kills any remaining sessions on that database.
					mergingConnection.Close();

					if (wasAnyFormulaOrphaned)
					{
						Log.Info("Some formulas were not imported because they were either duplicated or not connected to a valid customer record.");
					}
				}													

				totals.SetTotalCustomers(totalCustomersMerged);
				totals.SetTotalFormulas(totalFormulasMerged);
				
			}
			// Dropping the temporary database is best effort. A failure is only logged, and the
			// totals are still returned.
			try
			{
				server.KillAllProcesses(TempCustomerDatabase);
				server.KillDatabase(TempCustomerDatabase);

			}
			catch (Exception exc)
			{
				Log.Error("Unable to drop temporary customer files database.", exc);
			}
			// The restore's Complete handler also disconnects this connection, so this call may
			// find it already closed.
			serverConnection.Disconnect();
			return totals;
		}

		/// <summary>
		/// Copies AVAILABLECANSIZES rows keyed by AVAILABLECANSIZEID. Rows whose id already exists
		/// in the live database are left as they are, not updated.
		/// </summary>
		private void CopyAvailableCanSizes(SqlCommand mergingDbCommand, SqlCommand liveDbCommand)
		{
			//PRIMARY KEY (AVAILABLECANSIZEID)
			liveDbCommand.CommandText = "IF NOT EXISTS (select * from AVAILABLECANSIZES where AVAILABLECANSIZEID = @AVAILABLECANSIZEID) " +
				"INSERT INTO AVAILABLECANSIZES (AVAILABLECANSIZEID, PRODUCTID, CANSIZE, BASEAMT, BARCODE, ALTBASE) VALUES (@AVAILABLECANSIZEID, @PRODUCTID, @CANSIZE, @BASEAMT, @BARCODE, @ALTBASE)";
			// Clears any parameters left on the shared merging command by its previous query.
			mergingDbCommand.Parameters.Clear();

			mergingDbCommand.CommandText = "SELECT * FROM AVAILABLECANSIZES";
			using (var mergerReader = mergingDbCommand.ExecuteReader())
			{ 
				// copy the values from availablecansizes.
				while (mergerReader.Read())
				{
					// CommandText is set once before the loop and only the parameters are reset
					// per row. That works only because nothing else uses liveDbCommand inside this
					// loop.
					liveDbCommand.Parameters.Clear();
					// GetValue returns DBNull for a NULL column, and AddWithValue passes it on as
					// SQL NULL, so nullable values are copied unchanged.
					liveDbCommand.Parameters.AddWithValue("AVAILABLECANSIZEID", mergerReader.GetValue(mergerReader.GetOrdinal("AVAILABLECANSIZEID")));
					liveDbCommand.Parameters.AddWithValue("PRODUCTID", mergerReader.GetValue(mergerReader.GetOrdinal("PRODUCTID")));
					liveDbCommand.Parameters.AddWithValue("CANSIZE", mergerReader.GetValue(mergerReader.GetOrdinal("CANSIZE")));
					liveDbCommand.Parameters.AddWithValue("BASEAMT", mergerReader.GetValue(mergerReader.GetOrdinal("BASEAMT")));
					liveDbCommand.Parameters.AddWithValue("BARCODE", mergerReader.GetValue(mergerReader.GetOrdinal("BARCODE")));
					liveDbCommand.Parameters.AddWithValue("ALTBASE", mergerReader.GetValue(mergerReader.GetOrdinal("ALTBASE")));
					liveDbCommand.ExecuteNonQuery();
				}					

			}
		}

		/// <summary>
		/// Copies ALLCOLORANTS rows. The existence check compares only COLORANTID, so any live row
		/// with the same id blocks the insert, whatever its part and version numbers are.
		/// </summary>
		private void CopyAllColorants(SqlCommand mergingDbCommand, SqlCommand liveDbCommand)
		{
			//PRIMARY KEY (ColorantID, DATABASEPARTNUMBER, DATABASEVERSIONNUMBER)
			liveDbCommand.CommandText = "IF NOT EXISTS (select * from ALLCOLORANTS where COLORANTID = @ColorantID) " +
				"INSERT INTO ALLCOLORANTS (ColorantID, DATABASEPARTNUMBER, DATABASEVERSIONNUMBER, PIGMENTID, R, G, B) VALUES (@ColorantID, @DATABASEPARTNUMBER, @DATABASEVERSIONNUMBER, @PIGMENTID, @R, @G, @B)";
			mergingDbCommand.Parameters.Clear();

			//FOREIGN KEY (PIGMENTID) REFERENCES PIGMENTINFO(PIGMENTID)
			mergingDbCommand.CommandText = "SELECT * FROM ALLCOLORANTS";
			using (var mergerReader = mergingDbCommand.ExecuteReader())
			{
				// copy the values from allcolorants which we have to merge into the live database.
				while (mergerReader.Read())
				{
					liveDbCommand.Parameters.Clear();
					liveDbCommand.Parameters.AddWithValue("ColorantID", mergerReader.GetValue(mergerReader.GetOrdinal("ColorantID")));
					liveDbCommand.Parameters.AddWithValue("DATABASEPARTNUMBER", mergerReader.GetValue(mergerReader.GetOrdinal("DATABASEPARTNUMBER")));
					liveDbCommand.Parameters.AddWithValue("DATABASEVERSIONNUMBER", mergerReader.GetValue(mergerReader.GetOrdinal("DATABASEVERSIONNUMBER")));
					liveDbCommand.Parameters.AddWithValue("PIGMENTID", mergerReader.GetValue(mergerReader.GetOrdinal("PIGMENTID")));
					liveDbCommand.Parameters.AddWithValue("R", mergerReader.GetValue(mergerReader.GetOrdinal("R")));
					liveDbCommand.Parameters.AddWithValue("G", mergerReader.GetValue(mergerReader.GetOrdinal("G")));
					liveDbCommand.Parameters.AddWithValue("B", mergerReader.GetValue(mergerReader.GetOrdinal("B")));
					liveDbCommand.ExecuteNonQuery();
				}
			}
		}

		/// <summary>
		/// Copies the UNITS table row by row, inserting only those UNITIDs missing from the live
		/// database. Both commands are prepared before the reader opens.
		/// </summary>
		private void CopyUnits(SqlCommand mergingDbCommand, SqlCommand liveDbCommand)
		{
			//PRIMARY KEY (UNITID)
			mergingDbCommand.Parameters.Clear();
			mergingDbCommand.CommandText = "SELECT * FROM UNITS";
			liveDbCommand.CommandText = "IF NOT EXISTS (select * from UNITS where UNITID = @UNITID) INSERT INTO UNITS ( " +
				"UNITID, MAJORUNIT, MAJORPREFIX, MAJORSUFFIX, MAJORTITLE, MINORUNIT, MINORPREFIX, MINORSUFFIX, MINORTITLE, SUBMINORUNIT, " +
				"SUBMINORPREFIX, SUBMINORSUFFIX, SUBMINORTITLE, SUBSUBMINORUNIT, SUBSUBMINORPREFIX, SUBSUBMINORSUFFIX, SUBSUBMINORTITLE, TERMINATIONSTRING ) " +
				"VALUES (@UNITID,@MAJORUNIT, @MAJORPREFIX, @MAJORSUFFIX, @MAJORTITLE, @MINORUNIT, @MINORPREFIX, @MINORSUFFIX, @MINORTITLE, @SUBMINORUNIT, @SUBMINORPREFIX, @SUBMINORSUFFIX, " +
				"@SUBMINORTITLE, @SUBSUBMINORUNIT, @SUBSUBMINORPREFIX, @SUBSUBMINORSUFFIX, @SUBSUBMINORTITLE, @TERMINATIONSTRING) ";
			using (var mergerReader = mergingDbCommand.ExecuteReader())
			{
				// copy the values from units which we have to merge into the live database.
				while (mergerReader.Read())
				{
					// Every unit column is copied through GetValue, so NULL values stay NULL in
					// the live row.
					liveDbCommand.Parameters.Clear();
					liveDbCommand.Parameters.AddWithValue("UNITID", mergerReader.GetValue(mergerReader.GetOrdinal("UNITID")));
					liveDbCommand.Parameters.AddWithValue("MAJORUNIT", mergerReader.GetValue(mergerReader.GetOrdinal("MAJORUNIT")));
					liveDbCommand.Parameters.AddWithValue("MAJORPREFIX", mergerReader.GetValue(mergerReader.GetOrdinal("MAJORPREFIX")));
					liveDbCommand.Parameters.AddWithValue("MAJORSUFFIX", mergerReader.GetValue(mergerReader.GetOrdinal("MAJORSUFFIX")));
					liveDbCommand.Parameters.AddWithValue("MAJORTITLE", mergerReader.GetValue(mergerReader.GetOrdinal("MAJORTITLE")));
					liveDbCommand.Parameters.AddWithValue("MINORUNIT", mergerReader.GetValue(mergerReader.GetOrdinal("MINORUNIT")));
					liveDbCommand.Parameters.AddWithValue("MINORPREFIX", mergerReader.GetValue(mergerReader.GetOrdinal("MINORPREFIX")));
					liveDbCommand.Parameters.AddWithValue("MINORSUFFIX", mergerReader.GetValue(mergerReader.GetOrdinal("MINORSUFFIX")));
					liveDbCommand.Parameters.AddWithValue("MINORTITLE", mergerReader.GetValue(mergerReader.GetOrdinal("MINORTITLE")));
					liveDbCommand.Parameters.AddWithValue("SUBMINORUNIT", mergerReader.GetValue(mergerReader.GetOrdinal("SUBMINORUNIT")));
					liveDbCommand.Parameters.AddWithValue("SUBMINORPREFIX", mergerReader.GetValue(mergerReader.GetOrdinal("SUBMINORPREFIX")));
					liveDbCommand.Parameters.AddWithValue("SUBMINORSUFFIX", mergerReader.GetValue(mergerReader.GetOrdinal("SUBMINORSUFFIX")));
					liveDbCommand.Parameters.AddWithValue("SUBMINORTITLE", mergerReader.GetValue(mergerReader.GetOrdinal("SUBMINORTITLE")));
					liveDbCommand.Parameters.AddWithValue("SUBSUBMINORUNIT", mergerReader.GetValue(mergerReader.GetOrdinal("SUBSUBMINORUNIT")));
					liveDbCommand.Parameters.AddWithValue("SUBSUBMINORPREFIX", mergerReader.GetValue(mergerReader.GetOrdinal("SUBSUBMINORPREFIX")));
					liveDbCommand.Parameters.AddWithValue("SUBSUBMINORSUFFIX", mergerReader.GetValue(mergerReader.GetOrdinal("SUBSUBMINORSUFFIX")));
					liveDbCommand.Parameters.AddWithValue("SUBSUBMINORTITLE", mergerReader.GetValue(mergerReader.GetOrdinal("SUBSUBMINORTITLE")));
					liveDbCommand.Parameters.AddWithValue("TERMINATIONSTRING", mergerReader.GetValue(mergerReader.GetOrdinal("TERMINATIONSTRING")));
					liveDbCommand.ExecuteNonQuery();
				}			
			}
		}

		/// <summary>
		/// Probes for a column by running a SELECT of it. Any exception, including one for a
		/// missing table, counts as the column not existing.
		/// </summary>
		private bool DoesColumnExist(string columnName, string tableName, SqlCommand command)
		{
			bool result = true;
			command.Parameters.Clear();
			// The column and table names are inserted into the SQL text directly, so they must be
			// plain identifiers. Every call in Merge passes literal names.
			command.CommandText = $"SELECT {columnName} from {tableName}";
			try
			{
				// The full SELECT runs and its rows are discarded; only whether it throws matters.
				// The command is left holding this probe text, so callers set CommandText again
				// before their next use.
				command.ExecuteNonQuery();
			}
			catch (Exception)
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Copies the colors and formulas for a given customer.
		/// </summary>
		/// <param name="customerIdBeingRead">The Customer ID that is read from mergerReader.</param>
		/// <param name="customerIdBeingWritten">The Customer ID that is used when copying to the live database.</param>
		/// <param name="mergingDbCommandReader"> </param>
		/// <param name="liveDbCommand"> </param>
		/// <param name="ver"> </param>
		/// <param name="someFormulasOrphaned"> </param>
		/// <returns>The number of formulas that were copied.</returns>
		private int CopyColorsAndFormulas(Guid customerIdBeingRead, Guid customerIdBeingWritten, SqlCommand mergingDbCommandReader,SqlCommand liveDbCommand, ECfVersion ver, out bool someFormulasOrphaned)
		{			
			// Counts colors newly inserted into the live database for this customer. It is
			// returned even when an exception stops the loop partway.
			int result = 0;
			someFormulasOrphaned = false;
			try
			{
				mergingDbCommandReader.Parameters.Clear();
				// For VALNEVIK2 the final text is: base columns, VALNEVIK columns, Base803
				// columns, COLORANTFILE, the three joins, the BASE803 join, and then the WHERE
				// clause.
				mergingDbCommandReader.CommandText = CustomerFilesSelectAllFormulas;
				// The SELECT text is built as the column lists first, then the joins, then the
				// WHERE clause. Base803 columns require the Base803 join, and both are added only
				// for VALNEVIK1 and later.
				if (ver >= ECfVersion.VALNEVIK1)
				{
					mergingDbCommandReader.CommandText += VALNEVIKAdditionalColumns;
					mergingDbCommandReader.CommandText += Base803Select;
				}
				if (ver >= ECfVersion.VALNEVIK2)
				{
					mergingDbCommandReader.CommandText += VALNEVIK20AdditionalColumns;
				}
				mergingDbCommandReader.CommandText += CustomerFilesJoins;
				if (ver >= ECfVersion.VALNEVIK1)
				{
					mergingDbCommandReader.CommandText += Base803Join;
				}
				
				mergingDbCommandReader.CommandText += CustomerFilesWhereClause;

				// Bound to the id used in the temporary database, which can differ from
				// customerIdBeingWritten when the customer was matched in the live database.
				mergingDbCommandReader.Parameters.AddWithValue("customerId", customerIdBeingRead);

				// copy colors and formulas.
				using (var mergerReader = mergingDbCommandReader.ExecuteReader())
				{
					// Copy the colors.
					while (mergerReader.Read())
					{						
						// GetGuid throws on a NULL value. Any such throw is caught below and ends
						// the copy for this customer.
						Guid colorId = mergerReader.GetGuid(mergerReader.GetOrdinal("COLORID"));
						Guid formulaId = mergerReader.GetGuid(mergerReader.GetOrdinal("FORMULAID"));
						Guid mergerProductId = mergerReader.GetGuid(mergerReader.GetOrdinal("PRODUCTID"));

						// CopyColor returns false when the color already exists in the live
						// database. That includes a later row for the same color when a color has
						// more than one formula. Any such row raises the orphan flag and is not
						// counted.
						if (colorId != Guid.Empty && CopyColor(customerIdBeingWritten, colorId, mergerReader, liveDbCommand))
						{
							result++;
						}
						else
						{
							someFormulasOrphaned = true;
						}

						// The formula, product and child-row copies run whether or not the color
						// was inserted. Each one checks for an existing row first, so repeated ids
						// are skipped rather than duplicated.
						CopyFormula(colorId, formulaId, mergerReader, liveDbCommand, ver);
						CopyProductInfo(mergerProductId, mergerReader, liveDbCommand);
						if (ver >= ECfVersion.VALNEVIK1)
						{
							CopyBase803(mergerReader, liveDbCommand);
						}
						// Versions earlier than VALNEVIK2 keep reflectances in REFL16 columns. VALNEVIK2
						// keeps them as rows in REFLECTANCES.
						if (ver < ECfVersion.VALNEVIK2)
						{
							// Each of these calls opens its own connection to the temporary
							// database, because this method's reader is still open on the external
							// connection.
							CopyRefl16(colorId, liveDbCommand);
						}
						else
						{
							CopyReflectances(colorId, liveDbCommand);
						}
						// Colorants are read by formula id and written under the same formula id.
						CopyColorants(formulaId, liveDbCommand);
					}
				}
			}
			catch (Exception exception)
			{
				// One failing row aborts the remaining rows for this customer. Customers and
				// tables copied earlier stay in the live database.
				Log.Error($"Unable to merge color to customer file database for customer {customerIdBeingRead}", exception);
			}
			return result;

		}

		/// <summary>
		/// Copies the can size.
		/// </summary>
		/// <param name="mergingDbCommand">The merging db command.</param>
		/// <param name="liveDbCommand">The live db command.</param>
		private void CopyCanSizes(SqlCommand mergingDbCommand, SqlCommand liveDbCommand)
		{
			// Duplicates are detected by PRODUCTID and BASEAMT only, so an incoming row whose can
			// size or barcode differs but matches on those two columns is not inserted.
			liveDbCommand.CommandText =
				"IF NOT EXISTS (select * from CANSIZE where PRODUCTID = @PRODUCTID and BASEAMT = @BASEAMT) INSERT INTO CANSIZE (PRODUCTID, CANSIZE, BASEAMT, BARCODE, ALTBASE) VALUES (@PRODUCTID, @CANSIZE, @BASEAMT, @BARCODE, @ALTBASE)";

			mergingDbCommand.Parameters.Clear();
			mergingDbCommand.CommandText = "SELECT * FROM CANSIZE";
			// The reader is named colorantReader but reads CANSIZE rows.
			using (var colorantReader = mergingDbCommand.ExecuteReader())
			{
				while (colorantReader.Read())
				{
					liveDbCommand.Parameters.Clear();
					liveDbCommand.Parameters.AddWithValue("PRODUCTID", colorantReader.GetValue(colorantReader.GetOrdinal("PRODUCTID")));
					liveDbCommand.Parameters.AddWithValue("CANSIZE", colorantReader.GetValue(colorantReader.GetOrdinal("CANSIZE")));
					liveDbCommand.Parameters.AddWithValue("BASEAMT", colorantReader.GetValue(colorantReader.GetOrdinal("BASEAMT")));
					liveDbCommand.Parameters.AddWithValue("BARCODE", colorantReader.GetValue(colorantReader.GetOrdinal("BARCODE")));
					liveDbCommand.Parameters.AddWithValue("ALTBASE", colorantReader.GetValue(colorantReader.GetOrdinal("ALTBASE")));
					liveDbCommand.ExecuteNonQuery();
				}
			}
		}


		/// <summary>
		/// Copies the colorants.
		/// </summary>
		/// <param name="formulaId">The formula id.</param>
		/// <param name="liveDbCommand"> </param>
		private void CopyColorants(Guid formulaId, SqlCommand liveDbCommand)
		{
			// Reads from the temporary database, using a connection opened inside this method.
			const string selectColorants = "SELECT * FROM COLORANT WHERE FORMULAID = @FORMULAID";
			// A colorant row is treated as present when the formula already has a row for the same
			// pigment.
			const string insertColorants =
				"IF NOT EXISTS (select * from COLORANT where FORMULAID = @FORMULAID and PIGMENTID = @PIGMENTID) " +
				"INSERT INTO COLORANT (FORMULAID, PIGMENTID, MAJOR, MINOR, SUBMINOR, SUBSUBMINOR, R, G, B) " +
				"VALUES (@FORMULAID, @PIGMENTID, @MAJOR, @MINOR, @SUBMINOR, @SUBSUBMINOR, @R, @G, @B)";

			// A separate connection is needed because both existing connections to the temporary
			// database have an open reader while this runs.
			var connection = new SqlConnection(_connectionStrToMergingDb);
			connection.Open();
			// Set on every call because the previous helper left its own statement on the shared
			// command.
			liveDbCommand.CommandText = insertColorants;
			using (SqlCommand mergerColoranCommand = connection.CreateCommand())
			{
				mergerColoranCommand.CommandText = selectColorants;
				mergerColoranCommand.Parameters.AddWithValue("FORMULAID", formulaId);
				using (var colorantReader = mergerColoranCommand.ExecuteReader())
				{
					while (colorantReader.Read())
					{
						liveDbCommand.Parameters.Clear();
						// The formula id comes from the method argument rather than the reader;
						// they are equal because the select filters on it.
						liveDbCommand.Parameters.AddWithValue("FORMULAID", formulaId);
						liveDbCommand.Parameters.AddWithValue("PIGMENTID", colorantReader.GetValue(colorantReader.GetOrdinal("PIGMENTID")));
						liveDbCommand.Parameters.AddWithValue("MAJOR", colorantReader.GetValue(colorantReader.GetOrdinal("MAJOR")));
						liveDbCommand.Parameters.AddWithValue("MINOR", colorantReader.GetValue(colorantReader.GetOrdinal("MINOR")));
						liveDbCommand.Parameters.AddWithValue("SUBMINOR", colorantReader.GetValue(colorantReader.GetOrdinal("SUBMINOR")));
						liveDbCommand.Parameters.AddWithValue("SUBSUBMINOR", colorantReader.GetValue(colorantReader.GetOrdinal("SUBSUBMINOR")));
						liveDbCommand.Parameters.AddWithValue("R", colorantReader.GetValue(colorantReader.GetOrdinal("R")));
						liveDbCommand.Parameters.AddWithValue("G", colorantReader.GetValue(colorantReader.GetOrdinal("G")));
						liveDbCommand.Parameters.AddWithValue("B", colorantReader.GetValue(colorantReader.GetOrdinal("B")));
						liveDbCommand.ExecuteNonQuery();
					}
				}
			}
			connection.Close();
		}

		private void CopyReflectances(Guid colorId, SqlCommand liveDbCommand)
		{
			// Used for VALNEVIK2 databases, which already store one REFLECTANCES row per color,
			// type and wavelength.
			const string selectReflectances = "SELECT * FROM REFLECTANCES where ColorID = @COLORID";
			// A reflectance row is unique on color, type and wavelength. Existing live rows are
			// kept and their values are not overwritten.
			const string insertReflectances =
				"IF NOT EXISTS (select * from REFLECTANCES where COLORID = @COLORID and TYPE = @TYPE and Wavelength = @Wavelength) " +
				"INSERT INTO REFLECTANCES (COLORID, TYPE, Value, Wavelength) " +
				"VALUES (@COLORID, @TYPE, @Value, @Wavelength)";

			// Opens its own connection to the temporary database for the same
			// one-reader-per-connection reason as CopyColorants.
			var connection = new SqlConnection(_connectionStrToMergingDb);
			connection.Open();
			liveDbCommand.CommandText = insertReflectances;
			using (SqlCommand mergerReflCommand = connection.CreateCommand())
			{
				mergerReflCommand.CommandText = selectReflectances;
				mergerReflCommand.Parameters.AddWithValue("COLORID", colorId);
				using (var reflReader = mergerReflCommand.ExecuteReader())
				{
					while (reflReader.Read())
					{
						liveDbCommand.Parameters.Clear();
						liveDbCommand.Parameters.AddWithValue("COLORID", colorId);
						liveDbCommand.Parameters.AddWithValue("TYPE", reflReader.GetValue(reflReader.GetOrdinal("TYPE")));
						liveDbCommand.Parameters.AddWithValue("Wavelength", reflReader.GetValue(reflReader.GetOrdinal("Wavelength")));
						liveDbCommand.Parameters.AddWithValue("Value", reflReader.GetValue(reflReader.GetOrdinal("Value")));
						liveDbCommand.ExecuteNonQuery();
					}
				}
			}
			connection.Close();
		}

		/// <summary>
		/// Converts older REFL16 rows, which hold one column per wavelength, into the REFLECTANCES
		/// row layout used by VALNEVIK2.
		/// </summary>
		private void CopyRefl16(Guid colorId, SqlCommand liveDbCommand)
		{
			const string selectRefl16 = "SELECT * FROM REFL16 WHERE COLORID = @COLORID";
			// The same insert as CopyReflectances, so converted rows and native rows share one
			// layout and one duplicate check.
			const string insertReflectances =
				"IF NOT EXISTS (select * from REFLECTANCES where COLORID = @COLORID and TYPE = @TYPE and Wavelength = @Wavelength) " +
				"INSERT INTO REFLECTANCES (COLORID, TYPE, Value, Wavelength) " +
				"VALUES (@COLORID, @TYPE, @Value, @Wavelength)";

			var connection = new SqlConnection(_connectionStrToMergingDb);
			connection.Open();
			liveDbCommand.CommandText = insertReflectances;
			using (SqlCommand mergerReflCommand = connection.CreateCommand())
			{
				mergerReflCommand.CommandText = selectRefl16;
				mergerReflCommand.Parameters.AddWithValue("COLORID", colorId);
				using (var reflReader = mergerReflCommand.ExecuteReader())
				{
					while (reflReader.Read())
					{
						// The type is read once per REFL16 row and reused for each wavelength of
						// that row.
						object type = reflReader.GetValue(reflReader.GetOrdinal("TYPE"));
						// Covers 400, 420, ..., 700, which is (700 - 400) / 20 + 1 = 16
						// wavelengths, so each REFL16 row becomes 16 REFLECTANCES rows.
						for (int wl = 400; wl <= 700; wl += 20)
						{
							// The Wavelength value stored is this text, such as "R400", and the
							// same text is used as the REFL16 column name read below.
							var wavelengthKeyStr = $"R{wl}";
							liveDbCommand.Parameters.Clear();
							liveDbCommand.Parameters.AddWithValue("COLORID", colorId);
							liveDbCommand.Parameters.AddWithValue("TYPE", type);
							liveDbCommand.Parameters.AddWithValue("Wavelength", wavelengthKeyStr);
							// GetOrdinal throws when a column such as R420 is absent. The
							// exception reaches the catch in CopyColorsAndFormulas and stops that
							// customer's copy.
							liveDbCommand.Parameters.AddWithValue("Value", reflReader.GetValue(reflReader.GetOrdinal(wavelengthKeyStr)));
							liveDbCommand.ExecuteNonQuery();
						}
					}
				}
			}
			connection.Close();
		}

		/// <summary>
		/// Copies the product info.
		/// </summary>
		/// <param name="productId">The product id.</param>
		/// <param name="mergerReader">The merger reader.</param>
		/// <param name="liveDbCommand"> </param>
		private void CopyProductInfo(Guid productId, SqlDataReader mergerReader, SqlCommand liveDbCommand)
		{
			// Product fields come from the joined PRODUCTINFO columns in the formula reader, so no
			// separate query is needed.
			liveDbCommand.Parameters.Clear();
			liveDbCommand.CommandText =
				"IF NOT EXISTS (select * from PRODUCTINFO where PRODUCTID = @PRODUCTID) " +
				"INSERT INTO PRODUCTINFO (PRODUCTID, SUPPLIER, USETYPE, SHEEN, PRODLINE, BASE, UNITID) " +
				"VALUES (@PRODUCTID, @SUPPLIER, @USETYPE, @SHEEN, @PRODLINE, @BASE, @UNITID)";
			// The id comes from the caller, which read it from the same row.
			liveDbCommand.Parameters.AddWithValue("PRODUCTID", productId);
			liveDbCommand.Parameters.AddWithValue("SUPPLIER", mergerReader.GetValue(mergerReader.GetOrdinal("SUPPLIER")));
			liveDbCommand.Parameters.AddWithValue("USETYPE", mergerReader.GetValue(mergerReader.GetOrdinal("USETYPE")));
			liveDbCommand.Parameters.AddWithValue("SHEEN", mergerReader.GetValue(mergerReader.GetOrdinal("SHEEN")));
			liveDbCommand.Parameters.AddWithValue("PRODLINE", mergerReader.GetValue(mergerReader.GetOrdinal("PRODLINE")));
			liveDbCommand.Parameters.AddWithValue("BASE", mergerReader.GetValue(mergerReader.GetOrdinal("BASE")));
			liveDbCommand.Parameters.AddWithValue("UNITID", mergerReader.GetValue(mergerReader.GetOrdinal("UNITID")));
			liveDbCommand.ExecuteNonQuery();
		}

		/// <summary>
		/// Copies Base803 information
		/// </summary>
		/// <param name="mergerReader">The merger reader.</param>
		/// <param name="liveDbCommand">Command Object</param>
		private void CopyBase803(SqlDataReader mergerReader, SqlCommand liveDbCommand)
		{
			// CommandText is replaced before the null check, so an early return still leaves this
			// statement on the shared command, unexecuted.
			liveDbCommand.Parameters.Clear();
			liveDbCommand.CommandText = "IF NOT EXISTS (select * from BASE803 where BASE803ID = @BASE803ID) INSERT INTO BASE803 (BASE803ID, CALSETID, PREFILLPERCENT, OVERFILLPERCENT, WHILECOLORANTID, TOPOFFCOLORANTID, FORMULAID) VALUES (@BASE803ID, @CALSETID, @PREFILLPERCENT, @OVERFILLPERCENT, @WHILECOLORANTID, @TOPOFFCOLORANTID, @FORMULAID)";

			object baseObject = mergerReader.GetValue(mergerReader.GetOrdinal("BASE803ID"));
			// The BASE803 join is outer, so a formula without a Base803 row gives DBNull here and
			// nothing is written.
			if (baseObject == System.DBNull.Value) return;

			liveDbCommand.Parameters.AddWithValue("BASE803ID", baseObject);
			liveDbCommand.Parameters.AddWithValue("CALSETID", mergerReader.GetValue(mergerReader.GetOrdinal("CALSETID")));
			liveDbCommand.Parameters.AddWithValue("PREFILLPERCENT", mergerReader.GetValue(mergerReader.GetOrdinal("PREFILLPERCENT")));
			liveDbCommand.Parameters.AddWithValue("OVERFILLPERCENT", mergerReader.GetValue(mergerReader.GetOrdinal("OVERFILLPERCENT")));
			liveDbCommand.Parameters.AddWithValue("WHILECOLORANTID", mergerReader.GetValue(mergerReader.GetOrdinal("WHILECOLORANTID")));
			liveDbCommand.Parameters.AddWithValue("TOPOFFCOLORANTID", mergerReader.GetValue(mergerReader.GetOrdinal("TOPOFFCOLORANTID")));
			// FORMULAID is read from the FORMULA side of the join, so it is filled even though
			// BASE803 columns are selected separately.
			liveDbCommand.Parameters.AddWithValue("FORMULAID", mergerReader.GetValue(mergerReader.GetOrdinal("FORMULAID")));
			liveDbCommand.ExecuteNonQuery();
		}

		/// <summary>
		/// Copies the color information.
		/// </summary>
		/// <param name="customerId">The customer id.</param>
		/// <param name="colorId">The color id.</param>
		/// <param name="mergerReader">The merger reader.</param>
		/// <param name="liveDbCommand"> </param>
		private bool CopyColor(Guid customerId,Guid colorId, SqlDataReader mergerReader, SqlCommand liveDbCommand)
		{
			// Writes the color under the customer id chosen by Merge, which may be an existing
			// live customer rather than the customer it belonged to in the temporary database.
			liveDbCommand.Parameters.Clear();
			liveDbCommand.CommandText =
				"IF NOT EXISTS (select * from COLOR where COLORID = @COLORID) INSERT INTO COLOR (CUSTOMERID, COLORID, R, G, B) VALUES (@CUSTOMERID, @COLORID, @R, @G, @B)";
			liveDbCommand.Parameters.AddWithValue("CUSTOMERID", customerId);
			liveDbCommand.Parameters.AddWithValue("COLORID", colorId);
			liveDbCommand.Parameters.AddWithValue("R", mergerReader.GetValue(mergerReader.GetOrdinal("R")));
			liveDbCommand.Parameters.AddWithValue("G", mergerReader.GetValue(mergerReader.GetOrdinal("G")));
			liveDbCommand.Parameters.AddWithValue("B", mergerReader.GetValue(mergerReader.GetOrdinal("B")));
			// ExecuteNonQuery reports the rows affected. When the color exists the insert is
			// skipped, no rows are affected, and the result is false.
			return liveDbCommand.ExecuteNonQuery()>0;
		}

		/// <summary>
		/// Copies the formula.
		/// </summary>
		/// <param name="colorId">The color id.</param>
		/// <param name="formulaId">Value that the reader has</param>
		/// <param name="mergerReader">The merger reader.</param>
		/// <param name="liveDbCommand"> </param>
		/// <param name="ver"> </param>
		private void CopyFormula(Guid colorId, Guid formulaId, SqlDataReader mergerReader, SqlCommand liveDbCommand, ECfVersion ver)
		{
			// The insert always lists all twenty columns, and the version branches below supply
			// values for the columns older databases lack.
			liveDbCommand.Parameters.Clear();
			liveDbCommand.CommandText =
				"IF NOT EXISTS (select * from FORMULA where FORMULAID = @FORMULAID) INSERT INTO FORMULA (" +
				"FORMULAID, AUTOFORMULACODE, FORMULACODE, BASEAMT, DATETIME, COLORSRC, COLORNAME, COLORNUMBER,COLORID, PRODUCTID," +
				"STOREID, JOBDESC, COLORDESC, DEFAULTCAN, ILLUMINANT, MODE, NOTES, DATABASEPARTNUMBER, DATABASEVERSIONNUMBER, COLORANTFILE ) " +
				"VALUES (@FORMULAID, @AUTOFORMULACODE, @FORMULACODE, @BASEAMT, @DATETIME, @COLORSRC, @COLORNAME, @COLORNUMBER,@COLORID, @PRODUCTID, @STOREID," +
				"@JOBDESC, @COLORDESC, @DEFAULTCAN, @ILLUMINANT, @MODE, @NOTES, @DATABASEPARTNUMBER, @DATABASEVERSIONNUMBER, @COLORANTFILE)";
			// The color and formula ids come from the caller, which read them from the same row.
			liveDbCommand.Parameters.AddWithValue("COLORID", colorId);
			liveDbCommand.Parameters.AddWithValue("FORMULAID", formulaId);
			liveDbCommand.Parameters.AddWithValue("AUTOFORMULACODE", mergerReader.GetValue(mergerReader.GetOrdinal("AUTOFORMULACODE")));
			liveDbCommand.Parameters.AddWithValue("FORMULACODE", mergerReader.GetValue(mergerReader.GetOrdinal("FORMULACODE")));
			liveDbCommand.Parameters.AddWithValue("BASEAMT", mergerReader.GetValue(mergerReader.GetOrdinal("BASEAMT")));
			liveDbCommand.Parameters.AddWithValue("DATETIME", mergerReader.GetValue(mergerReader.GetOrdinal("DATETIME")));
			liveDbCommand.Parameters.AddWithValue("COLORSRC", mergerReader.GetValue(mergerReader.GetOrdinal("COLORSRC")));
			liveDbCommand.Parameters.AddWithValue("COLORNAME", mergerReader.GetValue(mergerReader.GetOrdinal("COLORNAME")));
			liveDbCommand.Parameters.AddWithValue("COLORNUMBER", mergerReader.GetValue(mergerReader.GetOrdinal("COLORNUMBER")));
			liveDbCommand.Parameters.AddWithValue("PRODUCTID", mergerReader.GetValue(mergerReader.GetOrdinal("PRODUCTID")));
			liveDbCommand.Parameters.AddWithValue("STOREID", mergerReader.GetValue(mergerReader.GetOrdinal("STOREID")));
			liveDbCommand.Parameters.AddWithValue("JOBDESC", mergerReader.GetValue(mergerReader.GetOrdinal("JOBDESC")));
			liveDbCommand.Parameters.AddWithValue("COLORDESC", mergerReader.GetValue(mergerReader.GetOrdinal("COLORDESC")));
			liveDbCommand.Parameters.AddWithValue("DEFAULTCAN", mergerReader.GetValue(mergerReader.GetOrdinal("DEFAULTCAN")));
			liveDbCommand.Parameters.AddWithValue("ILLUMINANT", mergerReader.GetValue(mergerReader.GetOrdinal("ILLUMINANT")));
			liveDbCommand.Parameters.AddWithValue("MODE", mergerReader.GetValue(mergerReader.GetOrdinal("MODE")));
			liveDbCommand.Parameters.AddWithValue("NOTES", mergerReader.GetValue(mergerReader.GetOrdinal("NOTES")));
			// These columns are selected only for VALNEVIK1 and later, matching the branch in
			// CopyColorsAndFormulas.
			if (ver >= ECfVersion.VALNEVIK1)
			{
				liveDbCommand.Parameters.AddWithValue("DATABASEPARTNUMBER", mergerReader.GetValue(mergerReader.GetOrdinal("DATABASEPARTNUMBER")));
				liveDbCommand.Parameters.AddWithValue("DATABASEVERSIONNUMBER", mergerReader.GetValue(mergerReader.GetOrdinal("DATABASEVERSIONNUMBER")));
			}
			else
			{
				// Databases older than VALNEVIK1 have no part or version columns, so empty strings are
				// stored in their place.
				liveDbCommand.Parameters.AddWithValue("DATABASEPARTNUMBER", "");
				liveDbCommand.Parameters.AddWithValue("DATABASEVERSIONNUMBER", "");
			}
			// Only VALNEVIK2 selects COLORANTFILE. Reading it for any other version would throw because
			// the column is missing from the reader.
			liveDbCommand.Parameters.AddWithValue("COLORANTFILE", ver == ECfVersion.VALNEVIK2 ? mergerReader.GetValue(mergerReader.GetOrdinal("COLORANTFILE")) : "");
			
			// An existing FORMULAID causes the insert to be skipped, and the live formula is left
			// unchanged.
			liveDbCommand.ExecuteNonQuery();
		}

		/// <summary>
		/// Copies the customer.
		/// </summary>
		/// <param name="liveDbCommand">The SqlCommand that is used for inserting records into the live database</param>
		/// <param name="mergerReader">The Sql Data Reader for the merger database</param>
		/// <param name="customerIdBeingWritten">The customer id being written to in the live  db.</param>
		private bool CopyCustomer(SqlCommand liveDbCommand, SqlDataReader mergerReader, out Guid customerIdBeingWritten)
		{
			// Returns true only for a newly inserted customer. The out parameter carries whichever
			// live id the customer's colors should be written under.
			bool result = false;
			customerIdBeingWritten = Guid.Empty;
			try
			{
				// GetString throws on a NULL value. A customer with a NULL first name, last name
				// or phone number lands in the catch, returns Guid.Empty and is skipped by Merge.
				string firstName = mergerReader.GetString(mergerReader.GetOrdinal("FIRSTNAME"));
				string lastName = mergerReader.GetString(mergerReader.GetOrdinal("LASTNAME"));
				string phoneNumber = mergerReader.GetString(mergerReader.GetOrdinal("PHONENUMBER"));
				liveDbCommand.Parameters.Clear();
				// A customer is matched on first name, last name and phone number, not on
				// CUSTOMERID. When several live rows match, the first one read supplies the id.
				liveDbCommand.CommandText = "SELECT * FROM CUSTOMER WHERE FIRSTNAME = @firstname and LASTNAME=@lastname and PHONENUMBER=@phonenumber";
				liveDbCommand.Parameters.AddWithValue("firstname", firstName);
				liveDbCommand.Parameters.AddWithValue("lastname", lastName);
				liveDbCommand.Parameters.AddWithValue("phonenumber", phoneNumber);

				// if no read does not exist then write the new customer.
				using (SqlDataReader liveDbReader = liveDbCommand.ExecuteReader())
				{
					// if reading a record for the same customer.
					if (liveDbReader.Read())
					{
						customerIdBeingWritten = liveDbReader.GetGuid(liveDbReader.GetOrdinal("CUSTOMERID"));
					}
				}

				// copy customer to live database if customer does not already exist.
				if (customerIdBeingWritten == Guid.Empty)
				{
					// Returning true means a new customer row was inserted, so the caller counts
					// it as merged.
					result = true;
					liveDbCommand.Parameters.Clear();
					liveDbCommand.CommandText =
						"INSERT INTO CUSTOMER (CUSTOMERID, FIRSTNAME, LASTNAME, PHONENUMBER, CITYSTATEZIP, STREET, EMAIL, CONTRACTOR, IMPORTDATE, CREATIONDATE) VALUES " +
						" (@CUSTOMERID, @FIRSTNAME, @LASTNAME, @PHONENUMBER, @CITYSTATEZIP, @STREET, @EMAIL, @CONTRACTOR, @IMPORTDATE, @CREATIONDATE)";
					// The new live row keeps the CUSTOMERID from the temporary database, which
					// lets CopyColorsAndFormulas read and write under the same id.
					customerIdBeingWritten = mergerReader.GetGuid(mergerReader.GetOrdinal("CUSTOMERID"));
					liveDbCommand.Parameters.AddWithValue("CUSTOMERID", customerIdBeingWritten);
					liveDbCommand.Parameters.AddWithValue("FIRSTNAME", firstName);
					liveDbCommand.Parameters.AddWithValue("LASTNAME", lastName);
					liveDbCommand.Parameters.AddWithValue("PHONENUMBER", phoneNumber);
					liveDbCommand.Parameters.AddWithValue("CITYSTATEZIP", mergerReader.GetValue(mergerReader.GetOrdinal("CITYSTATEZIP")));
					liveDbCommand.Parameters.AddWithValue("STREET", mergerReader.GetValue(mergerReader.GetOrdinal("STREET")));
					liveDbCommand.Parameters.AddWithValue("EMAIL", mergerReader.GetValue(mergerReader.GetOrdinal("EMAIL")));
					liveDbCommand.Parameters.AddWithValue("CONTRACTOR", mergerReader.GetValue(mergerReader.GetOrdinal("CONTRACTOR")));
					liveDbCommand.Parameters.AddWithValue("IMPORTDATE", mergerReader.GetValue(mergerReader.GetOrdinal("IMPORTDATE")));
					liveDbCommand.Parameters.AddWithValue("CREATIONDATE", mergerReader.GetValue(mergerReader.GetOrdinal("CREATIONDATE")));
					liveDbCommand.ExecuteNonQuery();
				}
			}
			catch (Exception exc)
			{
				// On any failure both outputs are reset, so Merge treats the customer as failed
				// even when the failure happened after the insert.
				Log.Error("Error inserting record:", exc);
				result = false;
				customerIdBeingWritten = Guid.Empty;
			}
			return result;
		}



		/// <summary>
		/// Restores the merging customer database from the selected database.
		/// </summary>
		/// <param name="pathOfCustomerFilesToMerge"></param>
		/// <param name="server">The instance of the sql server.</param>
		private ServerConnection RestoreMergingDatabase(string pathOfCustomerFilesToMerge, Server server)
		{
			// Clears any temporary database left by an earlier run. When none exists the failure
			// is only logged and the restore continues.
			try
			{
				server.KillAllProcesses(TempCustomerDatabase);
				server.KillDatabase(TempCustomerDatabase);
			}
			catch (Exception exception)
			{
				Log.Error("Unable to drop temporary customer files database. ", exception);
			}
			
			// Merge catches this exception and reports a customer total of -1.
			if (!_fileUtils.FileExist(pathOfCustomerFilesToMerge))
			{
				throw new FileNotFoundException("ColorDesigner database not found.", pathOfCustomerFilesToMerge);
			}
					
			string databaseFileName = pathOfCustomerFilesToMerge;
			// When the file is extracted from an archive, databaseFileName is replaced by the
			// extracted backup's path, and the return value records whether that happened.
			bool wasExtracted = _fileUtils.ExtractToTempBackupFile(ref databaseFileName);
			Log.InfoFormat("Attempting to import customer files from {0}; successfully extracted from zip file: {1}", databaseFileName, wasExtracted);
			var restoreDb = new Restore();
			// This connection is returned to Merge, which disconnects it after the merge.
			var serverConnection = new ServerConnection("localhost\\MELBEZA", "sa", "<SA_PASSWORD>");

			// Runs when the restore completes. It deletes the extracted backup and its directory
			// only when extraction ran, so a plain backup file given by the caller is not deleted.
			ServerMessageEventHandler serverMessageEventHandler = (sender, args) =>
			{
				if (wasExtracted)
				{
					_fileUtils.DeleteFile(databaseFileName);
					_fileUtils.DeleteDirectory(_fileUtils.GetDirectoryName(databaseFileName));
				}
				serverConnection.Disconnect();
			};

			restoreDb.Complete += serverMessageEventHandler;
			restoreDb.Devices.AddDevice(databaseFileName, DeviceType.File);
			restoreDb.Action = RestoreActionType.Database;
			restoreDb.Database = TempCustomerDatabase;
			// Overwrites any existing database with the temporary name.
			restoreDb.ReplaceDatabase = true;
			// The data and log files are moved to the server's DATA folder under the temporary
			// name, so they do not take the live database's file names. The logical names CUSTOMER
			// and CUSTOMER_log must match those stored in the backup.
			var destination = Path.Combine(server.InstallDataDirectory,"DATA");
			restoreDb.RelocateFiles.Add(new RelocateFile("CUSTOMER", Path.Combine(destination, $"{TempCustomerDatabase}.mdf")));
			restoreDb.RelocateFiles.Add(new RelocateFile("CUSTOMER_log", Path.Combine(destination, $"{TempCustomerDatabase}_log.LDF")));
			// The restore runs here, and Merge opens its connections to the temporary database
			// only after this returns.
			restoreDb.SqlRestore(server);
			return serverConnection;
		}
	}
}
