/*
 * A Database whose header values VelocisName, ShotSize and SortCriteria are read lazily from
 * options.xml in the database folder. Each getter checks its own cached field against a sentinel
 * and, on first use, calls LoadDatabaseHeaderInfo, which fills all three fields from the
 * PaintDatabase element in one pass. Equality, hashing and ToString read these properties, so they
 * can touch the disk and throw if the file is absent or malformed.
 */
#region Using

using System;
using System.IO;
using System.Xml.Linq;
using SoldaTix.Utility;

#endregion

namespace SoldaTix
{
    /// <summary>
    /// Represents an 803 database.
    /// What is an "803"?  This is a database used by Velociti. The Velociti Engine doesn't need to know anything about the db other that it contains formulas in a known format.
    /// But Velociti can read this database and use its data to colorize its reports.
    /// </summary>
    public class Database803 : Database, IDatabase803
    {
        private string _velocisName;
        /// <summary>
        /// -1 marks ShotSize as not loaded; a file value of exactly -1 makes every ShotSize read
        /// reload the file.
        /// </summary>
        private double _shotSize = -1;
        private string _sortCriteria;

        public Database803(string name, string path, string part, string version)
            : base(name, path, part, version)
        {
        }

        /// <summary>
        /// Always reports ColorMatchingDB; the base constructor used here sets no type, and the
        /// base sphere checks accept this value.
        /// </summary>
        public override EDatabaseType Type
        {
            get { return EDatabaseType.ColorMatchingDB; }
        }

        public string VelocisName
        {
            get
            {
                // If the loaded VelocisName is still null, each later read loads the file again.
                if (_velocisName == null)
                {
                    LoadDatabaseHeaderInfo();
                }
                return _velocisName;
            }
        }

        /// <summary>
        /// Throws when Path is null, options.xml is missing in Path, or the root has no
        /// PaintDatabase child; in each case no field is changed.
        /// </summary>
        private void LoadDatabaseHeaderInfo()
        {
            if (Path == null)
            {
                throw new NullReferenceException("Path can't be null");
            }
            string fileName = System.IO.Path.Combine(Path, "options.xml");
            if (!File.Exists(fileName))
            {
                throw new FileNotFoundException("options.xml was not found for this database");
            }
            XDocument doc = XDocument.Load(fileName);
            XElement root = Utility.Extensions.Root(doc);
            XElement paintDb = root.Element("PaintDatabase");
            if (paintDb == null)
            {
                throw new NullReferenceException("PaintDatabase root element was not found. Is this a valid 803 database?");
            }
            _velocisName = XElementUtils.GetChildValue(paintDb, "VelocisName");
            _shotSize = XElementUtils.ChildDoubleEnglish(paintDb, "ShotSize");
            _sortCriteria = XElementUtils.GetChildValue(paintDb, "SortCriteria");
        }

        public double ShotSize
        {
            get
            {
                if (_shotSize == -1)
                {
                    LoadDatabaseHeaderInfo();
                }
                return _shotSize;
            }
        }

        public string SortCriteria
        {
            get
            {
                if (_sortCriteria == null)
                {
                    LoadDatabaseHeaderInfo();
                }
                return _sortCriteria;
            }
        }

        #region Overrides of Object

        #region Equality members

        public bool Equals(Database803 other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // Base identity fields are compared first, so options.xml is loaded for both objects
            // only when those fields match.
            return base.Equals(other) && Equals(other.VelocisName, VelocisName) && other.ShotSize.Equals(ShotSize) &&
                   Equals(other.SortCriteria, SortCriteria);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // The as cast yields null for anything that is not a Database803, including a plain
            // Database, which the typed Equals treats as unequal.
            return Equals(obj as Database803);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Includes the header values, so hashing loads options.xml and differs between
                // instances whose files differ.
                int result = base.GetHashCode();
                result = (result*397) ^ (VelocisName != null ? VelocisName.GetHashCode() : 0);
                result = (result*397) ^ ShotSize.GetHashCode();
                result = (result*397) ^ (SortCriteria != null ? SortCriteria.GetHashCode() : 0);
                return result;
            }
        }

        #endregion

        public override string ToString()
        {
            return string.Format("{0}, VelocisName: {1}, ShotSize: {2}, SortCriteria: {3}", base.ToString(),
                                 VelocisName, ShotSize, SortCriteria);
        }

        #endregion
    }
}
