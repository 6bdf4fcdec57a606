using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using log4net;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;
using SoldaTix.Utility;
using StringUtils = SoldaTix.Utility.StringUtils;

namespace SoldaTix.DatabaseUtils
{
    public static class DatabaseUtility
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(DatabaseUtility));
        
        /// <summary>
        /// Removes a database.
        /// </summary>
        /// <param name="databaseName">The database name.</param>
        /// <param name="connectionString">The connection string.</param>
        public static void RemoveDatabase(string databaseName, string connectionString)
        {
            using (var connection = new SqlConnection(connectionString))
            {
                // A null name becomes empty so the string replacements below do not throw.
                var name = databaseName ?? string.Empty;
                // The name appears twice in the SQL: quotes are doubled inside the N'' literal,
                // and closing brackets are doubled inside the [] identifier.
                var sqlCommand = String.Format("IF  EXISTS (SELECT name FROM sys.databases WHERE name = N'{0}') DROP DATABASE [{1}]", name.Replace("'", "''"), name.Replace("]", "]]"));

                var server = new Server(new ServerConnection(new Microsoft.Data.SqlClient.SqlConnection(connection.ConnectionString)));

                // Failures are only logged, so callers cannot tell whether the drop happened.
                try
                {
                    server.ConnectionContext.ExecuteNonQuery(sqlCommand);
                }
                catch (Exception e)
                {
                    Log.Error("Error removing database " + databaseName, e);
                }
            }
        }

        /// <summary>
        /// Detaches the management database.
        /// </summary>
        /// <param name="sqlDatabaseName">The Sql database management name.</param>
        /// <param name="connectionString">The connection string for the database to detach.</param>
        public static void DetachDatabase(string sqlDatabaseName, string connectionString)
        {
            using (var connection = new SqlConnection(connectionString))
            {
                ServerConnection serverConnection = null;
                try
                {
                    serverConnection = new ServerConnection(new Microsoft.Data.SqlClient.SqlConnection(connection.ConnectionString));
                    var server = new Server(serverConnection);
                    
                    //Ignore the return value.  It is unimportant.  The kill throws exceptions when we try to kill the super process.  Which we can never do, so ignore it.
                    try
                    {
                        // Killing connections can throw for processes that cannot be killed; it is
                        // retried with the given count and wait, then only a warning is logged.
                        ThreadUtils.RunActionWaitIfException(()=>server.KillAllProcesses(sqlDatabaseName), 5, 5*1000);//Kill any running procs/users
                    }
                    catch
                    {
                        Log.Warn(string.Format("Failed to Kill all processes for database [{0}] prior to dropping database", sqlDatabaseName));
                    }
                    // The existence check comes after the kill attempt, so a missing database
                    // still goes through the kill step before this exception is thrown.
                    if (!server.Databases.Contains(sqlDatabaseName))
                        throw new ApplicationException(String.Format("The database '{0}' does not exist for this server", sqlDatabaseName));
                    //Ok Use detach database method.  the terminate method does not work properly
                    server.DetachDatabase(sqlDatabaseName, false);
                }
                catch (Exception e)
                {
                    Log.Error(string.Format("Failed to detach database [{0}] because of error [{1}]", sqlDatabaseName, e.Message), e);
                    // Unlike attach and remove, detach failures are rethrown to the caller after
                    // logging.
                    throw;
                }
                finally
                {
                    // Disconnect runs on both success and failure so the SMO connection is
                    // released.
                    if (serverConnection != null)
                        serverConnection.Disconnect();
                }
                connection.Close();
            }
        }

        /// <summary>
        /// Attaches the a given databas management name given the path of the attachable mdf and the corresponding ldf must be NEXT to the MDF file.  
        /// Recreate by calling CreateAttachableDatabase().
        /// </summary>
        /// <param name="sqlDatabaseName">The database management name we will use to attach.</param>
        /// <param name="mdfFilePath">The full path to the MDF for the database.</param>
        /// <param name="connectionString">The SQL connection string.</param>
        /// <returns>True if success, false otherwise</returns>
        public static bool AttachDatabase(string sqlDatabaseName, string mdfFilePath, string connectionString)
        {
            Log.Info(string.Format("Attaching MDF file [{0}] to Database [{1}]", mdfFilePath, sqlDatabaseName));
            
            using (var conn = new SqlConnection(connectionString))
            {
                var serverConn = new ServerConnection(new Microsoft.Data.SqlClient.SqlConnection(conn.ConnectionString));
                var server = new Server(serverConn);
                try
                {
                    var filePaths = new StringCollection {mdfFilePath};
                    // If a database with this name already exists, nothing is attached and the
                    // method still returns true.
                    if (server.Databases[sqlDatabaseName] == null)
                    {
                        // RebuildLog lets the attach succeed using only the MDF, which is the
                        // single file passed.
                        server.AttachDatabase(sqlDatabaseName, filePaths, AttachOptions.RebuildLog);
                        Log.Info(string.Format("Database {0} attached to Sql Server Instance.", sqlDatabaseName));
                    }
                    else
                    {
                        Log.Info(string.Format("Database {0} is already attached to Sql Server Instance.", sqlDatabaseName));
                    }
                }
                catch (Exception e)
                {
                    Log.Error(string.Format("Database {0} failed to attach to Sql Server Instance.", sqlDatabaseName), e);
                    return false;
                }
                finally
                {
                    serverConn.Disconnect();
                }
            }
            return true;
        }


        /// <summary>
        /// Removes all log files in the supplied directory.
        /// </summary>
        /// <param name="directory">The directory.</param>
        public static void DeleteAllLdfFiles(string directory)
        {
            var fileUtils = new FileUtils();
            // The suffix test ignores case, so ".LDF" also matches; any name ending in "ldf" is
            // included, not just the extension.
            IEnumerable<string> ldfFiles = fileUtils.FilesInDirectory(directory).Where(file => file.EndsWith("ldf",true,null));
            foreach (var file in ldfFiles)
            {
                try
                {
                    // Each deletion failure is logged and skipped so the remaining files are still
                    // tried.
                    fileUtils.DeleteFile(Path.Combine(directory, file));
                }
                catch (Exception e)
                {
                    Log.Warn(string.Format("ClearLdfFiles: Unable to delete LDF file: [{0}]", Path.Combine(directory, file)));
                    Log.Warn("ClearLdfFiles", e);
                }
            }
        }

        /// <summary>
        /// Given a database part number, return the name we use for the Database DM name
        /// </summary>
        /// <param name="databasePartNumber">databasePartNumber e.g. CF706-</param>
        /// <returns>the management name for the database - No hyphen</returns>
        public static string GetDatabaseNameFromPartNumber(string databasePartNumber)
        {
            // Example: "CF706-" becomes "CF706". A null part number throws.
            return databasePartNumber.Replace("-", "");
        }

        /// <summary>
        /// Given a part number, determine what kind of database it is.
        /// </summary>
        /// <param name="partNumber">The part number of the database.</param>
        /// <returns>The database type</returns>
        /// <exception cref="System.ApplicationException">if the partnumber is invalid, or unknown</exception>
        public static EDatabaseType GetDatabaseTypeFromPartNumber(string partNumber)
        {
            // Prefixes are checked in order and compared without regard to case; an unmatched part
            // number throws rather than returning a default.
            if (partNumber.StartsWithIgnoreCase("CF703") || partNumber.StartsWithIgnoreCase("CFH703") || partNumber.StartsWithIgnoreCase("CFL703"))
                return EDatabaseType.ColorMatchingDB;
            if (partNumber.StartsWithIgnoreCase("CF803") || partNumber.StartsWithIgnoreCase("CFH803"))
                return EDatabaseType.ColorMatchingDB;
            if (partNumber.StartsWithIgnoreCase("CF705"))
                return EDatabaseType.FormulaBook;
            if (partNumber.StartsWithIgnoreCase("CF706"))
                return EDatabaseType.Fandeck;
            if (partNumber.StartsWithIgnoreCase("CF710"))
                return EDatabaseType.ScreenSaver;
            if (partNumber.StartsWithIgnoreCase("CF711"))
                return EDatabaseType.Logo;
            if (partNumber.StartsWithIgnoreCase("CF715"))
                return EDatabaseType.Configuration;
            if (partNumber.StartsWithIgnoreCase("CF903") || partNumber.StartsWithIgnoreCase("CFH903"))
                return EDatabaseType.PaintLine;
            throw new ApplicationException(string.Format("The Part Number [{0}] is not a known database type", partNumber));
        }

        /// <summary>
        /// Extension methodd on SqlConnection that checks to see if the database supplied in the connection exists.
        /// Usefull for hardware variant databases.
        /// </summary>
        /// <param name="connToTest">The SqlConnection that contains the connection string to use.</param>
        public static void OpenIfExists(this SqlConnection connToTest)
        {
            string sql = "select count(*) from sysdatabases where name = @name";
            // Points the connection at master by swapping the "Catalog=<db>" text; this only works
            // if the connection string spells its database with that exact form.
            using (var masterConnection = new SqlConnection(connToTest.ConnectionString.Replace("Catalog=" + connToTest.Database, "Catalog=master")))
            {
                masterConnection.Open();
                using (var command = masterConnection.CreateCommand())
                {
                    command.CommandText = sql;
                    command.Parameters.AddWithValue("@name", connToTest.Database);
                    SqlDataReader reader = command.ExecuteReader();
                    reader.Read();
                    // Throws before opening when the catalog is not listed, so callers never open
                    // a connection to a missing database.
                    if(reader.GetInt32(0) == 0)
                        throw new ApplicationException("Database: " + connToTest.Database + " is not installed on this system");
                    connToTest.Open();
                }
            }
        }

        /// <summary>
        /// Detaches all attached databases.
        /// </summary>
        /// <param name="connStr">The connection string.</param>
        public static void DetachAllAttachedDatabases(string connStr)
        {
            // Detach rethrows its errors, so the first failure stops the loop and leaves later
            // databases attached.
            foreach (var db in GetAllAttachedDatabases(connStr))
            {
                DetachDatabase(db, connStr);
            }
        }

        /// <summary>
        /// Attempts to remove any attached WB databases from the SQL server
        /// based off naming
        /// </summary>
        /// <param name="connStr">The SQL connection string.</param>
        public static void RemoveAllSQLPartNumberDatabases(string connStr)
        {
            using (var conn = new SqlConnection(connStr))
            {
                ServerConnection serverConn = null;
                try
                {
                    serverConn = new ServerConnection(new Microsoft.Data.SqlClient.SqlConnection(conn.ConnectionString));
                    var server = new Server(serverConn);
                    foreach (var database in GetListOfDatabasesToRemove(server))
                    {
                        // Only databases whose names contain these part-number prefixes are
                        // dropped; other user databases are only logged.
                        if (database.Name.ContainsIqnoreCase("CF705") || database.Name.ContainsIqnoreCase("CF706") || database.Name.ContainsIqnoreCase("CF903") || database.Name.ContainsIqnoreCase("CFH903"))
                        {
                            Log.Info(string.Format("Will attempt to delete database: {0}", database.Name));
                            server.KillAllProcesses(database.Name);
                            database.Drop();
                        }
                        else
                        {
                            Log.Info(string.Format("Update.exe: {0} database was not removed.", database.Name));
                        }
                    }
                }
                finally
                {
                    if (serverConn != null)
                        serverConn.Disconnect();
                }
            }
        }

        private static IEnumerable<Microsoft.SqlServer.Management.Smo.Database> GetListOfDatabasesToRemove(Server server)
        {
            // Materialized with ToList so dropping databases during the loop does not change the
            // collection being enumerated.
            return server.Databases.Cast<Microsoft.SqlServer.Management.Smo.Database>().Where(database => !database.IsSystemObject && !database.Name.Equals("CUSTOMER") && !database.Name.Equals("MelbeZa")).ToList();
        }


        /// <summary>
        /// Gets all the database names of the imported database files for preview software upgrade
        /// </summary>       
        /// <param name="connStr">the connection string</param>
        /// <returns>All attached database names tied to this WB</returns>
        public static IEnumerable<string> GetAllAttachedDatabases(string connStr)
        {
            using (var connection = new SqlConnection(connStr))
            {
                connection.Open();
                using (var sqlCommand = connection.CreateCommand())
                {
                    var databaseNames = new List<string>();
                    // The four system databases are excluded by name; every other database is
                    // returned.
                    sqlCommand.CommandText = "SELECT name FROM master..sysdatabases WHERE name NOT IN ('master', 'tempdb', 'model', 'msdb');";
                    var reader = sqlCommand.ExecuteReader();
                    while (reader.Read())
                    {
                        databaseNames.Add(reader.GetString(0));
                    }
                    return databaseNames;
                }
            }
        }

        /// <summary>
        /// Is the supplied database name in the list of current attached databases.
        /// </summary>
        /// <param name="connStr">The connection string.</param>
        /// <param name="sqlDatabaseName">The supplied database name.</param>
        /// <returns></returns>
        public static bool IsDatabaseAttached(string connStr, string sqlDatabaseName)
        {
            // Comparison is exact and case-sensitive, unlike the part-number checks.
            return GetAllAttachedDatabases(connStr).Contains(sqlDatabaseName);
        }
    }
}
