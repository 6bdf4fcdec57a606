/*
 * Declares how connection strings are obtained: for customer files, per application type, per type
 * and database name, and for MelbeZa.
 */
using System.Data.SqlClient;
using SoldaTix;

namespace GalsaRio
{
    public interface ISqlConnectionProvider
    {
        string CustomerFilesConnectionString();

        string ConnectionString(EApplicationType applicationType);

        string ConnectionStringForDatabase(EApplicationType applicationType, string databaseName);

        string ConnectionStringForMelbezaDatabase();
    }
}
