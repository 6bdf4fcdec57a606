/*
 * Six getters list installed databases by kind, and six methods return one IDatabase for a part
 * number. Paint has a lookup and a bool presence check but no list getter, while color matching
 * has only a list.
 */
using System.Collections.Generic;
using SoldaTix;

namespace RaimaNet.Dao
{
    public interface IInstalledDatabasesDao
    {
        IList<IDatabase> GetFandeckDatabases();
        IList<IDatabase> GetFormulaBookDatabases();
        IList<IDatabase> GetColorMatchingDatabases();
        IList<IDatabase> GetScreenSaverDatabases();
        IList<IDatabase> GetLogoDatabases();
        IList<IDatabase> GetPaintLineDatabases();

        IDatabase GetFandeckDatabaseForPartNumber(string partNumber);
        IDatabase GetFormulaBookDatabaseForPartNumber(string partNumber);
        IDatabase GetPaintDatabaseForPartNumber(string partNumber);
        IDatabase GetPaintLineDatabasesForPartNumber(string partNumber);
        bool HasPaintDatabaseForPartNumber(string partNumber);
        IDatabase GetScreenSaverDatabaseForPartNumber(string partNumber);
        IDatabase GetLogoDatabaseForPartNumber(string partNumber);
        uint CboNumber { get; }

        string GetNameForPartNumber(string partNumber);
    }
}
