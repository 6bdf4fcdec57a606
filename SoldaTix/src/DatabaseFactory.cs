#region Using

using System;
using System.Collections.Generic;

#endregion

namespace SoldaTix
{
    /// <summary>
    /// Represents a factory for creating database instance objects
    /// </summary>
    public static class DatabaseFactory
    {
        /// <summary>
        /// Create a database instance
        /// </summary>
        /// <param name="name">Display name of the database</param>
        /// <param name="path">Disk path to the database</param>
        /// <param name="part">Part number of the database</param>
        /// <param name="version">Version number of the database</param>
        /// <param name="type">the type of database (see Enum EDatabaseType for more information)</param>
        /// <param name="linkedDatabaseParts">a list of part numbers that this database is linked to</param>
        /// <param name="capsureLinks">an enumerable list of Capsure Markets this database is linked to</param>
        /// <returns>an instance of type IDatabase</returns>
        public static IDatabase CreateDatabase(string name, string path, string part, string version, EDatabaseType type,
                                               List<string> linkedDatabaseParts, IEnumerable<Guid> capsureLinks)
        {
            // A base Database is built first only so its part number can be checked; for an 803
            // part it is discarded and a Database803 is returned.
            var db = new Database(name, path, part, version, type, linkedDatabaseParts, capsureLinks);
            if (db.IsDatabaseTypeOfPart(Database.Type803))
            {
                // An 803 part is accepted only as a colour-matching database; any other type
                // throws ArgumentException.
                if (type != EDatabaseType.ColorMatchingDB)
                {
                    throw new ArgumentException("Part number is 803 and type is not a paint database");
                }
                // Linked part numbers and Capsure links are not passed on, so the Database803 gets
                // empty link lists.
                return new Database803(name, path, part, version);
            }
            return db;
        }

        /// <summary>
        /// Create a database instance
        /// </summary>
        /// <param name="name">Display name of the database</param>
        /// <param name="path">Disk path to the database</param>
        /// <param name="part">Part number of the database</param>
        /// <param name="version">Version number of the database</param>
        /// <param name="type">the type of database (see Enum EDatabaseType for more information)</param>
        /// <returns>an instance of type IDatabase</returns>
        public static IDatabase CreateDatabase(string name, string path, string part, string version, EDatabaseType type)
        {
            var db = new Database(name, path, part, version, type);
            if (db.IsDatabaseTypeOfPart(Database.Type803))
            {
                if (type != EDatabaseType.ColorMatchingDB)
                {
                    throw new ArgumentException("Part number is 803 and type is not a paint database");
                }
                return new Database803(name, path, part, version);
            }
            return db;
        }
    }
}
