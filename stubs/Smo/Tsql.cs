// Stand-in for SQL Server Management Objects under Mono (see Smo.targets): how the stand-in assemblies reach the
// server their connection names. Each operation opens a connection of its own (not pooled) through Mono's
// System.Data.SqlClient and sends its T-SQL there, values as parameters. Compiled into each stand-in assembly.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;

namespace Microsoft.SqlServer.Management.Common
{
    internal static class Tsql
    {
        /// <summary>An open connection to the server of the connection string, in the database (null: the string's own).</summary>
        public static SqlConnection Open(string connectionString, string database = null)
        {
            var builder = new SqlConnectionStringBuilder(connectionString) { Pooling = false };
            if (database != null)
            {
                builder.InitialCatalog = database;
            }
            var connection = new SqlConnection(builder.ConnectionString);
            connection.Open();
            return connection;
        }

        /// <summary>Runs the SQL with its parameters (name, value, name, value ...); returns the rows it changed.</summary>
        public static int Execute(SqlConnection connection, string sql, params object[] parameters)
        {
            using (var command = Command(connection, sql, parameters))
            {
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>The first column of each row the query returns.</summary>
        public static List<object> Column(SqlConnection connection, string sql, params object[] parameters)
        {
            return Rows(connection, sql, parameters).Select(row => row[0]).ToList();
        }

        public static List<object[]> Rows(SqlConnection connection, string sql, params object[] parameters)
        {
            var rows = new List<object[]>();
            using (var command = Command(connection, sql, parameters))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    rows.Add(row);
                }
            }
            return rows;
        }

        /// <summary>A script as SMO sends it: the batches between its GO lines, each on its own.</summary>
        public static IEnumerable<string> Batches(string script)
        {
            return Regex.Split(script, @"^[ \t]*GO[ \t]*;?[ \t]*\r?$", RegexOptions.Multiline | RegexOptions.IgnoreCase)
                .Where(batch => batch.Trim().Length > 0);
        }

        /// <summary>A name as a bracketed identifier.</summary>
        public static string Quote(string name)
        {
            return "[" + name.Replace("]", "]]") + "]";
        }

        private static SqlCommand Command(SqlConnection connection, string sql, object[] parameters)
        {
            var command = new SqlCommand(sql, connection) { CommandTimeout = 0 };
            for (var i = 0; i + 1 < parameters.Length; i += 2)
            {
                command.Parameters.AddWithValue((string)parameters[i], parameters[i + 1] ?? DBNull.Value);
            }
            return command;
        }
    }
}
