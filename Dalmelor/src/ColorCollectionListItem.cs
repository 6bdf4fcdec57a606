using System;
using SoldaTix;

namespace Dalmelor
{
    /// <summary>
    /// This is a wrapper class for an <see cref="IDatabase"/> that provides the name of the collection for display.
    /// </summary>
    public class ColorCollectionListItem
    {
        /// <summary>
        /// Null means no name was set, so CollectionName falls back to the database name.
        /// </summary>
        private string _collectionName;

        public ColorCollectionListItem()
        {
            // Names show unqualified by default. Callers set this to false when another item
            // shares the same name.
            IsUniqueCollectionName = true;
        }

        /// <summary>
        /// The <see cref="IDatabase"/> that the <see cref="ColorCollectionListItem"/> wraps.
        /// </summary>
        public IDatabase Database { get; set; }

        /// <summary>
        /// The name of the collection to display.  This is either the set name or the name of the <see cref="IDatabase"/>.
        /// </summary>
        public string CollectionName
        {
            // When no name was set, this reads Database.Name, so Database must be assigned before
            // the name is read.
            get { return _collectionName ?? Database.Name; }
            set { _collectionName = value; }
        }

        /// <summary>
        /// The part of the database.  This is the part number.
        /// </summary>
        public string Part
        {
            // Gives an empty part when there is no database, so the formatted names still produce
            // a string.
            get { return Database == null ? "" : Database.Part; }
        }

        /// <summary>
        /// Returns the name of the database with a unique format.
        /// </summary>
        public string UniqueCollectionName
        {
            // Only a name marked as not unique carries the part. Two items with the same name then
            // tell apart by part number.
            get { return IsUniqueCollectionName ? CollectionName : string.Format(Properties.Strings.DatabaseNamePartFormatting, CollectionName, Part); }
        }

        /// <summary>
        /// Indicates if the database has a unique name.  That is the <see cref="IDatabase.Name"/>.  If the name is not unique
        /// then we must qualify the name with the part number. If this is not set, it is initialized to true.
        /// </summary>
        public bool IsUniqueCollectionName { get; set; }

        /// <summary>
        /// Generates the name of the item for display.
        /// </summary>
        public override string ToString()
        {
            // Always includes the part, whatever IsUniqueCollectionName says, unlike
            // UniqueCollectionName.
            return string.Format(Properties.Strings.DatabaseNamePartFormatting, CollectionName, Part);
        }

        public bool Equals(ColorCollectionListItem other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // Compares the stored name field, not CollectionName, so the fallback database name
            // plays no part. If either side has no database, only the names are compared;
            // otherwise part, version and type must also match.
            return Equals(other._collectionName, _collectionName) &&
                   (
                       Database == null ||
                       other.Database == null ||
                       (
                           Equals(other.Database.Part, Database.Part) &&
                           Equals(other.Database.Version, Database.Version) &&
                           Equals(other.Database.Type, Database.Type)));
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact type, so an instance of a derived class is never equal to this
            // one.
            if (obj.GetType() != typeof (ColorCollectionListItem)) return false;
            return Equals((ColorCollectionListItem) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Hashes only the stored name field, which Equals always compares. The database is
                // left out because Equals ignores it when either side has none.
                return (_collectionName != null ? _collectionName.GetHashCode() : 0);
            }
        }
    }
}
