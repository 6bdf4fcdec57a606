/*
 * Declares how callers administer the customer files database; implementations work against the
 * settable ServerName and CustomerFilesDao, so both should be set before the other members are
 * used.
 */
using System;
using System.Collections.Generic;
using Microsoft.SqlServer.Management.Smo;
using SoldaTix;
using GalsaRio.CustomerFiles;

namespace CustomerFiles
{
    /// <summary>
    /// Manages the customer files database on its SQL Server: connection test, backup and restore,
    /// repair and shrink, schema upgrades and the periodic backup.
    /// </summary>
    public interface IManageDatabases
    {
        string ServerName { get; set; }
        ICustomerFilesDao CustomerFilesDao { get; set; }
        bool TestConnection();
        void RepairDatabase();
        void CompressDatabase();
        void RecreateCustomerFileView();
        void RestoreSchema1FormulaBook(string partNumber);
        /// <summary>
        /// Progress arrives through the SMO PercentCompleteEventHandler, while the outcome is
        /// reported through the two delegates: restoreCompleteAction with a bool, or
        /// exceptionAction with the exception.
        /// </summary>
        void RestoreDatabase(string databaseFileName, PercentCompleteEventHandler percentCompleteEventHandler, Action<bool> restoreCompleteAction, Action<Exception> exceptionAction);
        void UpdateColorLookupTables(IDatabase fb);
        void UpdateDatabaseFromColorDesignerToWombat();
        void UpdateCustomerDatabase();
        /// <summary>
        /// The out parameter hands back the backup file path that was used; the overload below
        /// drops it.
        /// </summary>
        bool BackupDatabase(string databasePath, Backup backupDatabase, out string dbFilePath);
        bool BackupDatabase(string databasePath, Backup backupDatabase);
        /// <summary>
        /// Both the interval and the path are passed as strings.
        /// </summary>
        void ActivateBackupAgents(string autoBackupInterval, string autoBackupPath);
        void SetAutoBackupPath(string value);
        List<string> ListAvailableSQLServers();
    }
}
