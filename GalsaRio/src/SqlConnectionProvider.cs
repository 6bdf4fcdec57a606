/*
 * Builds SQL Server connection strings by application type. For ESportsSystem and MelbeZa it draws
 * the server, instance and credentials from SettingsHelper; for LDC it uses a fixed local MRDC
 * instance. The instance methods implement the provider interface by forwarding to static
 * counterparts, so callers can use either. Per-database strings are built with a Master catalog
 * and then rewritten to the requested name, and GetConnectionString relies on this by asking for
 * Master itself. Every method that takes an application type throws ApplicationException for any
 * type outside those three.
 */
using System;
using SoldaTix;

namespace GalsaRio
{   
    public class SqlConnectionProvider : ISqlConnectionProvider
    {  
        public string CustomerFilesConnectionString()
        {
            return GetCustomerFilesConnectionString();
        }

        public string ConnectionString(EApplicationType applicationType)
        {
            return GetConnectionString(applicationType);
        }

        public string ConnectionStringForDatabase(EApplicationType applicationType, string databaseName)
        {
            return GetConnectionStringForDatabase(applicationType, databaseName);
        }

        public string ConnectionStringForMelbezaDatabase()
        {
            return GetConnectionStringForMelbezaDatabase();
        }

        public static string GetCustomerFilesConnectionString()
        {
            // Whether credentials are included depends on EncryptCustomerConnection at the moment
            // of the call.
            var connectionStringWithCredentials = SettingsHelper.CustomerFilesConnectionStringWithCredentials;

            return connectionStringWithCredentials + ";Persist Security Info=True";
        }

        public static string GetConnectionString(EApplicationType applicationType)
        {
            // Passing "Master" makes the catalog replacement in GetConnectionStringForDatabase
            // leave the string unchanged.
            return GetConnectionStringForDatabase(applicationType, "Master");
        }

        public static string GetServerInstance(EApplicationType applicationType)
        {
            // This uses the same type grouping as GetConnectionStringForDatabase, with MelbeZa
            // falling through to the ESportsSystem case.
            switch (applicationType)
            {
                case EApplicationType.ESportsSystem:
                case EApplicationType.MelbeZa:
                    return "MELBEZA";
                case EApplicationType.LDC:
                    return "MRDC";
                default:
                    // Only ESportsSystem (and MelbeZa) and LDC map to an instance. Any other type throws.
                    throw new ApplicationException(string.Format("The Application Type {0} does not have a supported Server Instance", applicationType));
            }
        }

        public static string GetServerInstancePwd(EApplicationType applicationType)
        {
            // ESportsSystem and MelbeZa read the password parsed from
            // SettingsHelper.ConnectionCredentials on each call. LDC returns the fixed value that
            // also appears in the LDC connection string.
            switch (applicationType)
            {
                case EApplicationType.ESportsSystem:
                case EApplicationType.MelbeZa:
                    return SettingsHelper.ConnectionPassword;
                case EApplicationType.LDC:
                    return "YOUR_DESIGNER_PASSWORD";
                default:
                    throw new ApplicationException(string.Format("The Application Type {0} does not have a supported Server Instance", applicationType));
            }
        }

        public static string GetConnectionStringForDatabase(EApplicationType applicationType, string sqlDatabaseName)
        {
            string connectionString;
            switch (applicationType)
            {
                case EApplicationType.ESportsSystem:
                case EApplicationType.MelbeZa:
                    // The credentials sit between fixed options and are followed by
                    // ";Pooling=true", so they should not carry a trailing ';'. With "User
                    // ID=bob;Password=pw", the string reads "...Persist Security Info=True;User
                    // ID=bob;Password=pw;Pooling=true".
                    connectionString = "Data Source=" + SettingsHelper.ConnectionServerInstanceName + ";Initial Catalog=Master;Persist Security Info=True;" + SettingsHelper.ConnectionCredentials + ";Pooling=true";
                    break;
                case EApplicationType.LDC:
                    // LDC ignores SettingsHelper entirely and turns pooling off.
                    connectionString = "Data Source=localhost\\MRDC;Initial Catalog=Master;Persist Security Info=True;User ID=sa;Password=YOUR_DESIGNER_PASSWORD;Pooling=false";
                    break;
                default:
                    throw new ApplicationException(string.Format("The Application Type {0} is not supported for database connections", applicationType));
            }
            // Every occurrence of "Catalog=Master" is replaced. For sqlDatabaseName "Sales" the
            // result contains "Initial Catalog=Sales". A null name leaves "Initial Catalog="
            // empty, because concatenating null adds nothing.
            connectionString = connectionString.Replace("Catalog=Master", "Catalog=" + sqlDatabaseName);
            return connectionString;
        }

        public static string GetConnectionStringForMelbezaDatabase()
        {
            // Unlike the per-database method, the catalog here is fixed and the credentials come
            // last, after "Pooling=true;", with no separator after them.
            return "Data Source=" + SettingsHelper.ConnectionServerInstanceName + ";Initial Catalog=MelbeZa;Persist Security Info=True;Pooling=true;" + SettingsHelper.ConnectionCredentials;                
        }
    }
}
