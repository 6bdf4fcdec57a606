// Stand-in for SMO's Microsoft.SqlServer.Smo under Mono (see ../Smo.targets): the server, its databases and the
// server-level operations the project calls, each sent as T-SQL to the server its connection names.
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using Microsoft.SqlServer.Management.Common;

namespace Microsoft.SqlServer.Management.Smo
{
    public abstract class SqlSmoObject
    {
        /// <summary>Reads again from the server what the object holds of it.</summary>
        public virtual void Refresh()
        {
        }
    }

    public class NamedSmoObject : SqlSmoObject
    {
        internal NamedSmoObject(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public sealed class Server : SqlSmoObject
    {
        public Server(ServerConnection serverConnection)
        {
            ConnectionContext = serverConnection;
            Databases = new DatabaseCollection(this);
        }

        public ServerConnection ConnectionContext { get; }

        /// <summary>Each lookup asks the server (sys.databases).</summary>
        public DatabaseCollection Databases { get; }

        /// <summary>The server's data folder (SERVERPROPERTY('InstanceDefaultDataPath')), without the last separator.</summary>
        public string InstallDataDirectory
        {
            get
            {
                using (var connection = Open())
                {
                    return ((string)Tsql.Column(connection, "SELECT SERVERPROPERTY('InstanceDefaultDataPath')")[0]).TrimEnd('\\', '/');
                }
            }
        }

        public void AttachDatabase(string name, StringCollection files)
        {
            AttachDatabase(name, files, AttachOptions.None);
        }

        /// <summary>CREATE DATABASE ... ON (FILENAME = ...) FOR ATTACH (or ATTACH_REBUILD_LOG: the log files are made anew).</summary>
        public void AttachDatabase(string name, StringCollection files, AttachOptions attachOptions)
        {
            var fileList = string.Join(", ", files.Cast<string>().Select(file => "(FILENAME = N'" + file.Replace("'", "''") + "')"));
            var sql = string.Format("CREATE DATABASE {0} ON {1} FOR {2}", Tsql.Quote(name), fileList,
                attachOptions == AttachOptions.RebuildLog ? "ATTACH_REBUILD_LOG" : "ATTACH");
            FailedOperationException.Run("Attach database", What, () => Execute(sql));
        }

        public void DetachDatabase(string databaseName, bool updateStatistics)
        {
            FailedOperationException.Run("Detach database", What, () => Execute(
                "EXEC master.dbo.sp_detach_db @dbname = @name, @skipchecks = @skipchecks", "@name", databaseName, "@skipchecks", updateStatistics ? "false" : "true"));
        }

        /// <summary>Ends every other session that uses the database (KILL).</summary>
        public void KillAllProcesses(string databaseName)
        {
            FailedOperationException.Run("Kill all processes", What, () =>
            {
                using (var connection = Open())
                {
                    foreach (var spid in Tsql.Column(connection, "SELECT spid FROM master.dbo.sysprocesses WHERE dbid = DB_ID(@name) AND spid <> @@SPID", "@name", databaseName))
                    {
                        Tsql.Execute(connection, "KILL " + System.Convert.ToInt32(spid));
                    }
                }
            });
        }

        /// <summary>Ends the sessions that use the database, then drops it.</summary>
        public void KillDatabase(string database)
        {
            FailedOperationException.Run("Kill database", What, () => Execute(string.Format(
                "ALTER DATABASE {0} SET SINGLE_USER WITH ROLLBACK IMMEDIATE; DROP DATABASE {0}", Tsql.Quote(database))));
        }

        public int GetActiveDBConnectionCount(string dbName)
        {
            using (var connection = Open())
            {
                return System.Convert.ToInt32(Tsql.Column(connection, "SELECT COUNT(*) FROM master.dbo.sysprocesses WHERE dbid = DB_ID(@name)", "@name", dbName)[0]);
            }
        }

        /// <summary>"Server 'host\instance'", as SMO names it in its messages.</summary>
        internal string What => string.Format("Server '{0}'", new System.Data.SqlClient.SqlConnectionStringBuilder(ConnectionContext.ConnectionString).DataSource);

        /// <summary>A connection in the database; server-level work runs in master.</summary>
        internal System.Data.SqlClient.SqlConnection Open(string database = "master")
        {
            return Tsql.Open(ConnectionContext.ConnectionString, database);
        }

        internal void Execute(string sql, params object[] parameters)
        {
            using (var connection = Open())
            {
                Tsql.Execute(connection, sql, parameters);
            }
        }
    }
}
