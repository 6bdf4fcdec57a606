// Stand-in for SMO's Microsoft.SqlServer.ConnectionInfo under Mono (see ../Smo.targets): the connection to a server
// that SMO's objects work on, and the message event of backups and restores. The project's code calls Connect,
// Disconnect, ConnectionString and ExecuteNonQuery.
using System;
using System.Data.SqlClient;
using System.Linq;

namespace Microsoft.SqlServer.Management.Common
{
    public class ConnectionSettings
    {
        /// <summary>The connection string of the server, in Mono's System.Data.SqlClient form.</summary>
        public string ConnectionString { get; internal set; }
    }

    public abstract class ConnectionManager : ConnectionSettings
    {
        private SqlConnection _connection;

        /// <summary>Opens the connection (throws when the server cannot be reached or refuses the login).</summary>
        public void Connect()
        {
            Disconnect();
            _connection = Tsql.Open(ConnectionString);
        }

        public void Disconnect()
        {
            _connection?.Dispose();
            _connection = null;
        }
    }

    public sealed class ServerConnection : ConnectionManager
    {
        public ServerConnection(Microsoft.Data.SqlClient.SqlConnection sqlConnection)
        {
            ConnectionString = sqlConnection.ConnectionString;
        }

        /// <summary>A SQL login to the server instance ("host\instance"), in master.</summary>
        public ServerConnection(string serverInstance, string userName, string password)
        {
            ConnectionString = new SqlConnectionStringBuilder { DataSource = serverInstance, UserID = userName, Password = password }.ConnectionString;
        }

        /// <summary>Runs a script batch by batch (split at its GO lines); returns the rows the batches changed.</summary>
        public int ExecuteNonQuery(string sqlCommand)
        {
            using (var connection = Tsql.Open(ConnectionString))
            {
                return Tsql.Batches(sqlCommand).Sum(batch => Math.Max(0, Tsql.Execute(connection, batch)));
            }
        }
    }

    public class ServerMessageEventArgs : EventArgs
    {
    }

    public delegate void ServerMessageEventHandler(object sender, ServerMessageEventArgs e);
}
