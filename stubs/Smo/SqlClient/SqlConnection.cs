// Stand-in for Microsoft.Data.SqlClient under Mono: the connection the project hands to SMO's ServerConnection. It
// only carries the connection string; the SMO stand-in connects through Mono's System.Data.SqlClient.
namespace Microsoft.Data.SqlClient
{
    public sealed class SqlConnection
    {
        public SqlConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string ConnectionString { get; set; }
    }
}
