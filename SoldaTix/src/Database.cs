#region Using

using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using ColorLibWrapper.ColorSpace;
using SoldaTix.Utility;

#endregion

namespace SoldaTix
{
    /// <summary>
    /// Represents a color formulation database
    /// </summary>
    public class Database : IDatabase
    {
        /// <summary>
        /// A database that tells Velociti how to format her data (not really a color db)
        /// </summary>
        public const string Type803 = "803";

        /// <summary>
        /// A database of FandeckXLives
        /// </summary>
        public const string TypeFandeck = "706";

        /// <summary>
        /// A database of PCM Formulation Book
        /// </summary>
        public const string TypeFormulaBook = "705";

        /// <summary>
        /// A generic paint database
        /// </summary>
        public const string TypePaintDb = "703";

        /// <summary>
        /// A paint line database
        /// </summary>
        public const string TypePaintLine = "903";

        /// <summary>
        /// Display name of the database
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Disk path of the database
        /// </summary>
        public string Path { get; private set; }
		
		public string MDFPath { get; private set; }

        /// <summary>
        /// Part number of the database
        /// </summary>
        public string Part { get; private set; }

        /// <summary>
        /// Version number of the database
        /// </summary>
        public string Version { get; private set; }

        ///<summary>
        ///     Returns a list of the Part numbers that are linked to this database (ie does the paint database have a paint plus component)
        ///</summary>
        public List<string> LinkedDatabasePartNumbers { get; private set; }

        public IEnumerable<Guid> LinkedCapsureFandecks { get; private set; }

        /// <summary>
        /// Defaults to 0/45; a CFH part gives the sphere and a CFL part the Colorgen sphere. Reading this
        /// throws unless Type is a colour-matching database or a paint line.
        /// </summary>
        public EGeometry Geometry
        {
            get
            {
                var geometry = EGeometry.Geometry045;
                if (IsAlraLioSphereDatabase)
                {
                    geometry = EGeometry.GeometrySphereIncluded;
                }
                else
                {
                    if (IsColorgenSphereDatabase)
                    {
                        geometry = EGeometry.GeometrySphereColorgen;
                    }
                }
                return geometry;
            }
        }

        public virtual EDatabaseType Type { get; private set; }

        public Database(string name, string path, string part, string version, EDatabaseType type,
                        List<string> linkedDatabasePartNumbers, IEnumerable<Guid> capsureLinks, string mdfPath = null)
        {
            Name = name;
            Path = path;
            Part = part;
            Version = version;
            Type = type;
            LinkedDatabasePartNumbers = linkedDatabasePartNumbers;
            LinkedCapsureFandecks = capsureLinks;
            // MDFPath falls back to Path when none is given.
            MDFPath = mdfPath ?? path;
        }

        public Database(string name, string path, string part, string version, EDatabaseType type,
                        string mdfPath = null)
            : this(name, path, part, version, type, new List<string>(), new List<Guid>(), mdfPath)
        {
        }

        /// <summary>
        /// Leaves Type at its default; Database803 overrides Type, so it relies on this
        /// constructor.
        /// </summary>
        public Database(string name, string path, string part, string version, string mdfPath = null)
        {
            Name = name;
            Path = path;
            Part = part;
            Version = version;
            LinkedDatabasePartNumbers = new List<string>();
            LinkedCapsureFandecks = new List<Guid>();
            MDFPath = mdfPath ?? path;
        }

        public bool IsDatabaseTypeOfPart(string part)
        {
            // Case handling and substring matching depend on AnyFound; the part matches when it
            // contains "cf", "cfl" or "cfh" followed by the given type code.
            if (StringUtils.AnyFound(Part, "cf" + part))
            {
                return true;
            }
            if (StringUtils.AnyFound(Part, "cfl" + part))
            {
                return true;
            }
            if (StringUtils.AnyFound(Part, "cfh" + part))
            {
                return true;
            }
            return false;
        }

        public bool IsAlraLio045Database
        {
            get { return !IsAlraLioSphereDatabase && !IsColorgenSphereDatabase; }
        }

        public bool IsAlraLioSphereDatabase
        {
            get
            {
                // Sphere checks are allowed only on paint databases and paint lines; any other
                // type throws.
                if (Type != EDatabaseType.ColorMatchingDB && Type != EDatabaseType.PaintLine)
                {
                    throw new ArgumentException("Only paint databases and paint lines can be checked for Sphere/045");
                }
                return StringUtils.StartsWithIgnoreCase(Part, "CFH");
            }
        }

        public bool IsColorgenSphereDatabase
        {
            get
            {
                if (Type != EDatabaseType.ColorMatchingDB && Type != EDatabaseType.PaintLine)
                {
                    throw new ArgumentException("Only paint databases can be checked for Sphere/045");
                }
                return StringUtils.StartsWithIgnoreCase(Part, "CFL");
            }
        }

        /// <summary>
        /// True while the database folder exists on disk.
        /// </summary>
        public bool IsDatabaseInstalled
        {
            get { return Path != null && GetFileUtils().DirectoryExist(Path); }
        }

        public bool HasLinkedDatabases
        {
            get { return LinkedDatabasePartNumbers.Count > 0; }
        }

        /// <summary>
        /// Returns null when FormulaDisplay.xml is missing, and the file is read again on every
        /// call.
        /// </summary>
        private XDocument GetFormulaDisplayDoc()
        {
            IFileUtils fileUtils = GetFileUtils();
            string fdx = fileUtils.PathCombine(Path, "FormulaDisplay.xml");
            if (!fileUtils.FileExist(fdx))
            {
                return null;
            }
            return XDocument.Parse(fileUtils.ReadAllText(fdx));
        }

        /// <summary>
        /// Gives an empty string when the file, its root or the ColorantSetName element is missing.
        /// </summary>
        public string ColorantSetName
        {
            get
            {
                XDocument doc = GetFormulaDisplayDoc();
                if (doc == null || doc.Root == null)
                {
                    return "";
                }
                XElement e = doc.Root.Element("ColorantSetName");
                if (e == null)
                {
                    return "";
                }
                return e.Value.Trim();
            }
        }

        protected Database()
        {
        }

        /// <summary>
        /// Testable way of creating an IFileUtils instance.  Set this delegate to return a test implementation to mock the FileUtil dependecy.
        /// </summary>
        public static GetFileUtilsDelegate GetFileUtils = () => new FileUtils();

        /// <summary>
        /// Method signature for getting an IFileUtils instance.
        /// </summary>
        /// <returns>New IFileUtils instance.</returns>
        public delegate IFileUtils GetFileUtilsDelegate();

        #region Overrides of Object

        public override string ToString()
        {
            return string.Format("Name: {0}, Path: {1}, Part: {2}, Version: {3}, Type: {4}", Name, Path, Part, Version,
                                 Type);
        }

        #endregion

        #region Implementation of IEquatable<IDatabase>

        /// <summary>
        /// Link lists and MDFPath do not take part, so databases differing only in links are equal.
        /// </summary>
        public bool Equals(IDatabase other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            return Equals(other.Name, Name) && Equals(other.Path, Path) && Equals(other.Part, Part) &&
                   Equals(other.Version, Version) && Equals(other.Type, Type);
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
            var db = obj as IDatabase;
            return db != null && Equals(db);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var result = (Path != null ? Path.GetHashCode() : 0);
                result = (result*397) ^ (Name != null ? Name.GetHashCode() : 0);
                result = (result*397) ^ (Part != null ? Part.GetHashCode() : 0);
                result = (result*397) ^ (Version != null ? Version.GetHashCode() : 0);
                result = (result*397) ^ Type.GetHashCode();
                return result;
            }
        }

        #endregion
    }
}
