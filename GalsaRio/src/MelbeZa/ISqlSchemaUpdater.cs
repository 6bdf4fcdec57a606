/*
 * Declares per application type checks for SQL database existence and schema currency, plus schema
 * updates, a fandeck-specific update and a restore of a backed-up database. Two events carry
 * progress percent and busy text.
 */
using log4net;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;
using System.Data.SqlClient;
using System.IO.Compression;
using RaimaNet.Dao;
using SoldaTix;
using SoldaTix.Utility;
using GalsaRio.MelbeZa;
using Microsoft.SqlServer.Management.Sdk.Sfc;

namespace GalsaRio.MelbeZa
{
    public interface ISqlSchemaUpdater
    {
        bool IsSqlSchemaCurrent(IDatabase db, EApplicationType applicationType);
        bool UpdateSqlDatabase(IDatabase databaseToConvert, EApplicationType applicationType);
        event GenericEventWithIntHandler SaveProgressPercentChanged;
        event GenericEventWithStringHandler BusyTextChanged;
        void RestoreBackedUpSQLDatabase(IDatabase db, EApplicationType applicationType);
        bool DoesSqlDatabaseExist(IDatabase db, EApplicationType applicationType);

        bool UpdateSqlDatabaseFandeck(IDatabase db, EApplicationType applicationType);
    }
}
