/*
 * Extension methods that manage a database's SQL Server files and its presence on the
 * application's server instance. They name the database and its mdf and ldf files, check that
 * files or tables exist, and attach, detach, drop, shrink and back it up. Each server operation
 * gets a connection string from SqlConnectionProvider for the application type and wraps it in an
 * SMO Server. That connection is disconnected in a finally block. Kill and file steps run through
 * ThreadUtils.RunActionWaitIfException, and the drop and detach steps have their own retry loops.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;
using System.IO;

using log4net;

using Microsoft.SqlServer.Management.Smo;
using Microsoft.SqlServer.Management.Common;

using SoldaTix;
using SoldaTix.DatabaseUtils;
using SoldaTix.Utility;

using EvreRo;

namespace GalsaRio
{
    public static class DatabaseExtensions
    {
        /// <summary>
        /// The file names per database type, shared by GetMDFFileName, GetLDFFileName and
        /// IsSQLServerDatabaseFilesExist.
        /// </summary>
        private const string FandeckMdfFileName = "fandeck.mdf";
        private const string FormulaBookMdfFileName = "formulabook.mdf";
        private const string PaintLineMdfFileName = "paintline.mdf";
        private const string FandeckLdfFileName = "fandeck_log.ldf";
        private const string FormulaBookLdfFileName = "formulabook_log.ldf";
        private const string PaintLineLdfFileName = "paintline_log.ldf";

        #region SqlServer Functions

        public static string SqlServerDatabaseName(this IDatabase input)
        {
            return DatabaseUtility.GetDatabaseNameFromPartNumber(input.Part);
        }

        public static string MDFName(this IDatabase input)
        {
            // The mdf lives under MDFPath while the ldf lives under Path, so for a FormulaBook the
            // two files can sit in different folders. Types other than the three SQL ones throw.
            return Path.Combine(input.MDFPath, GetMDFFileName(input.Type));
        }

        public static string LDFName(this IDatabase input)
        {
            return Path.Combine(input.Path, GetLDFFileName(input.Type));
        }

        #endregion

        private static readonly ILog Log = log4net.LogManager.GetLogger(typeof(DatabaseExtensions));

        /// <summary>
        /// Attaches the mdf only when no database of that name is listed. It returns true or
        /// throws, and never returns false.
        /// </summary>
        public static bool Attach(this IDatabase db, EApplicationType applicationType)
        {
            string connStr = SqlConnectionProvider.GetConnectionString(applicationType);
            string serverInstance = SqlConnectionProvider.GetServerInstance(applicationType);
            Log.Info("Attaching to " + serverInstance);

            using (var conn = new SqlConnection(connStr))
            {
                // SMO needs a Microsoft.Data.SqlClient connection. The System.Data.SqlClient
                // connection is never opened and only supplies its connection string.
                var serverConnection = new ServerConnection(new Microsoft.Data.SqlClient.SqlConnection(conn.ConnectionString));
                var server = new Server(serverConnection);
                try
                {
                    StringCollection stringCollection = new StringCollection {db.MDFName()};
                    // This name is the part with hyphens removed ("A-B-C" gives "ABC"), not the
                    // one that SqlServerDatabaseName derives.
                    string attachedDatabaseName = db.Part.Replace("-", "");
                    if (server.Databases[attachedDatabaseName] == null)
                    {
                        // RebuildLog attaches from the mdf alone and lets the server build a new
                        // log file.
                        server.AttachDatabase(attachedDatabaseName, stringCollection, AttachOptions.RebuildLog);
                        Log.Info($"Database {attachedDatabaseName} attached on instance '{serverInstance}'.");
                    }
                }
                catch (Exception e)
                {
                    Log.Error($"DatabaseExtensions:Attach {serverInstance}", e);
                    throw;
                }
                finally
                {
                    serverConnection.Disconnect();
                }
            }

            return true;
        }

        /// <summary>
        /// Returns false for other types, where GetMDFFileName would throw.
        /// </summary>
        public static bool IsSQLServerDatabaseFilesExist(this IDatabase input)
        {
            string fileName;

            switch (input.Type)
            {
                case EDatabaseType.FormulaBook:
                    fileName = FormulaBookMdfFileName;
                    break;
                case EDatabaseType.Fandeck:
                    fileName = FandeckMdfFileName;
                    break;
                case EDatabaseType.SqlServerPaintLine:
                    fileName = PaintLineMdfFileName;
                    break;
                default:
                    return false;
            }
            return File.Exists(Path.Combine(input.MDFPath, fileName));
        }

        public static bool IsRaimaDatabaseFilesExist(this IDatabase input)
        {
            // A Raima database needs formdata.dat plus either of the two dbd files.
            return File.Exists(Path.Combine(input.Path, "formdata.dat")) && (File.Exists(Path.Combine(input.Path, "formbook.dbd")) || File.Exists(Path.Combine(input.Path, "formbook32.dbd")));
        }

        public static string GetSqlServerConnectionString(this IDatabase input, EApplicationType applicationType)
        {
            return SqlConnectionProvider.GetConnectionStringForDatabase(applicationType, input.SqlServerDatabaseName());
        }

        /// <summary>
        /// Kills the connections to the database and ignores any failure there. It then tries the
        /// DROP, and after that deletes the mdf and ldf files.
        /// </summary>
        public static void Delete(this IDatabase input, EApplicationType applicationType)
        {
            var connStr = SqlConnectionProvider.GetConnectionString(applicationType);
            
            using (var conn = new SqlConnection(connStr))
            {
                ServerConnection serverConnection = null;
                try
                {
                    serverConnection = new ServerConnection(new Microsoft.Data.SqlClient.SqlConnection(conn.ConnectionString));
                    var server = new Server(serverConnection);

                    try
                    {
                        ThreadUtils.RunActionWaitIfException(() => server.KillAllProcesses(input.SqlServerDatabaseName()), 5, 5000);
                    }
                    catch
                    {
                        //Ignore
                    }

                    int i = 0;
                    // Three attempts with no wait between them (i is 1, 2, 3 inside the loop). If
                    // all three fail, the errors are only logged, and file deletion still runs.
                    while (i++ < 3)
                    {
                        try
                        {
                            var sqlStatement =
                                $"IF  EXISTS (SELECT name FROM sys.databases WHERE name = N'{input.SqlServerDatabaseName().Replace("'", "''")}') DROP DATABASE [{input.SqlServerDatabaseName().Replace("]", "]]")}]";
                            server.ConnectionContext.ExecuteNonQuery(sqlStatement);
                            break;
                        }
                        catch (Exception e)
                        {
                            Log.Error($"Failed to drop MRDC database [{input.SqlServerDatabaseName()}], try {i} of 3.", e);
                        }
                    }
                }
                finally
                {
                    serverConnection?.Disconnect();
                }

            }

            // Uses the same helper and arguments as the kill step, so locked files get more tries
            // before an exception escapes.
            ThreadUtils.RunActionWaitIfException( () =>
            {
                if (File.Exists(input.MDFName()))
                {
                    File.Delete(input.MDFName());
                }
                if (File.Exists(input.LDFName()))
                {
                    File.Delete(input.LDFName());
                }
            }, 5, 5000);

        }

        public static void Detach(this IDatabase input, EApplicationType applicationType)
        {
            Server server;
            var connStr = SqlConnectionProvider.GetConnectionString(applicationType);
            string serverInstance = SqlConnectionProvider.GetServerInstance(applicationType);
            using (var conn = new SqlConnection(connStr))
            {
                ServerConnection serverConnection = null;
                // Set only when the fifth detach fails. An exception thrown before the loop, such
                // as from the kill wrapper or the connection, leaves it false, so the ldf files
                // are still deleted.
                bool detachFailed = false;
                try
                {
                    serverConnection = new ServerConnection(new Microsoft.Data.SqlClient.SqlConnection(conn.ConnectionString));
                    server = new Server(serverConnection);

                    try
                    {
                        ThreadUtils.RunActionWaitIfException(() => server.KillAllProcesses(input.SqlServerDatabaseName()), 5, 5000);
                    }
                    catch
                    {
                        Log.Warn($"Failed to Kill all processes for database [{input.SqlServerDatabaseName()}] prior to dropping database");
                    }

                    int i = 0;
                    // Up to five tries, 5 s apart, so about 25 s at most. After the fifth failure
                    // the error is rethrown.
                    while (i < 5)
                    {
                        try
                        {
                            // The false argument tells SMO not to update statistics before
                            // detaching.
                            server.DetachDatabase(input.SqlServerDatabaseName(), false);
                            break;
                        }
                        catch (Exception e)
                        {
                            ++i;
                            Log.Warn($"Attempt to detach database failed. Will wait 5 seconds and try again up to 5 times. Try #{i}", e);
                            if (i >= 5)
                            {
                                detachFailed = true;
                                throw;
                            }
                            System.Threading.Thread.Sleep(5 * 1000);
                        }
                    }
                    Log.Info($"Database {input.SqlServerDatabaseName()} detached on instance '{serverInstance}'.");
                }
                finally
                {
                    if (serverConnection != null)
                    {
                        serverConnection.Disconnect();
                    }
                    // In finally, so log files in Path are deleted unless every detach attempt
                    // failed.
                    if (!detachFailed)
                    {
                        DatabaseUtility.DeleteAllLdfFiles(input.Path);
                    }
                }
            }


        }

        /// <summary>
        /// Makes one detach attempt and logs any failure with its message only. Unlike Detach, it
        /// deletes the ldf files in the finally block on every path.
        /// </summary>
        public static void DetachAndIgnoreFailure(this IDatabase input, EApplicationType applicationType)
        {
            Server server;
            var connStr = SqlConnectionProvider.GetConnectionString(applicationType);
            string serverInstance = SqlConnectionProvider.GetServerInstance(applicationType);
            using (var conn = new SqlConnection(connStr))
            {
                ServerConnection serverConnection = null;
                try
                {
                    serverConnection = new ServerConnection(new Microsoft.Data.SqlClient.SqlConnection(conn.ConnectionString));
                    server = new Server(serverConnection);

                    try
                    {
                        ThreadUtils.RunActionWaitIfException(() => server.KillAllProcesses(input.SqlServerDatabaseName()), 5, 5000);
                    }
                    catch
                    {
                        Log.Warn($"Failed to Kill all processes for database [{input.SqlServerDatabaseName()}] prior to dropping database");
                    }

                    try
                    {
                        server.DetachDatabase(input.SqlServerDatabaseName(), false);
                        Log.Info($"Database {input.SqlServerDatabaseName()} detached on instance '{serverInstance}'.");
                    }
                    catch (Exception e)
                    {
                        Log.Warn($"Attempt to detach database failed [{e.Message}].  Ignoring failure.");
                    }
                }
                finally
                {
                    if (serverConnection != null)
                    {
                        serverConnection.Disconnect();
                    }
                    DatabaseUtility.DeleteAllLdfFiles(input.Path);
                }
            }


        }

        public static SqlConnection CreateNewSqlConnection(this IDatabase input, EApplicationType applicationType)
        {
            return new SqlConnection(input.GetSqlServerConnectionString(applicationType));
        }

        /// <summary>
        /// OBJECT_ID with type 'U' matches only user tables, and the name can carry a schema, as in
        /// "dbo.Formula". A null name is sent as an empty string, which finds nothing and returns
        /// false. The 'true' or 'false' text is converted by Convert.ToBoolean.
        /// </summary>
        public static bool SqlTableExists(string strTableNameAndSchema, string connectionString)
        {
            using (var sqlConn = new SqlConnection(connectionString))
            {
                var sqlCommand = new SqlCommand("IF OBJECT_ID(@TableNameAndSchema, 'U') IS NOT NULL SELECT 'true' ELSE SELECT 'false'", sqlConn)
                {
                    CommandType = CommandType.Text
                };
                sqlCommand.Parameters.AddWithValue("@TableNameAndSchema", (object)strTableNameAndSchema ?? string.Empty);

                sqlConn.Open();
                return Convert.ToBoolean(sqlCommand.ExecuteScalar());
            }
        }

        public static void ShrinkDatabase(this IDatabase input, EApplicationType applicationType)
        {
            using (var connection = input.CreateNewSqlConnection(applicationType))
            {

                var server = new Server(new ServerConnection(new Microsoft.Data.SqlClient.SqlConnection(connection.ConnectionString)));

                // The first argument asks SMO to leave 1 percent free space. The connection is
                // never opened here and only supplies its string.
                server.Databases[input.SqlServerDatabaseName()].Shrink(1, ShrinkMethod.Default);
            }
        }

        public static void BackupDatabaseToInstallFolder(this IDatabase database, EApplicationType applicationType)
        {
            using (var connection = database.CreateNewSqlConnection(applicationType))
            {
                var installBackupFolder = Path.Combine(WombatConfig.GetInstallDirectory(), "MTCHRITE-SQL-Backups");
                installBackupFolder =  Path.Combine(installBackupFolder, database.Part);

                if (!(Directory.Exists(installBackupFolder)))
                {
                    Directory.CreateDirectory(installBackupFolder);
                }

                // The backup file name is the same for every database type, and it sits under the
                // install folder in a subfolder named after the part.
                var fileName = Path.Combine(installBackupFolder, "formulabook.mdf.bak");

                if (File.Exists(fileName))
                {
                    // The old file is removed first, so even with NOINIT, which appends, the file
                    // ends up holding only this backup.
                    File.Delete(fileName);
                } 

                var sqlCommand = new SqlCommand
                {
                    Connection = connection,
                    CommandType = CommandType.Text,
                    CommandText = "BACKUP DATABASE @DatabaseName TO  DISK = @FileName WITH NOFORMAT,NOINIT,NAME = @DatabaseName,SKIP,STATS = 10"
                };
                sqlCommand.Parameters.AddWithValue("@DatabaseName", database.SqlServerDatabaseName());
                sqlCommand.Parameters.AddWithValue("@FileName", fileName);

                sqlCommand.Connection.Open();
                // 300 seconds, since a backup can outlast the default command timeout.
                sqlCommand.CommandTimeout = 300;
                sqlCommand.ExecuteNonQuery();
                sqlCommand.Connection.Close();
            }
        }

        public static string GetMDFFileName(this EDatabaseType databaseType)
        {
            switch (databaseType)
            {
                case EDatabaseType.Fandeck:
                    return FandeckMdfFileName;
                case EDatabaseType.FormulaBook:
                    return FormulaBookMdfFileName;
                case EDatabaseType.SqlServerPaintLine:
                    return PaintLineMdfFileName;
                default:
                     throw new ApplicationException($"The database type {databaseType} is does not support SQL mdf file storage");
            }
        }

        private static string GetLDFFileName(EDatabaseType databaseType)
        {
            switch (databaseType)
            {
                case EDatabaseType.Fandeck:
                    return FandeckLdfFileName;
                case EDatabaseType.FormulaBook:
                    return FormulaBookLdfFileName;
                case EDatabaseType.SqlServerPaintLine:
                    return PaintLineLdfFileName;
                default:
                    throw new ApplicationException($"The database type {databaseType} is does not support SQL ldf file storage");
            }
        }

        /// <summary>
        /// Sets the simple recovery model on a database that a create script has just made; the
        /// server's database list is read again first, so that it holds the new database.
        /// </summary>
        internal static void SetSimpleRecoveryModel(this Server server, string databaseName)
        {
            // Refresh rereads the server's database list so that a database just created by a
            // script can be found by name.
            server.Databases.Refresh();
            var database = server.Databases[databaseName];
            database.RecoveryModel = RecoveryModel.Simple;
            // Alter sends the changed recovery model to the server; setting the property alone
            // changes only the local object.
            database.Alter();
        }
    }
}
