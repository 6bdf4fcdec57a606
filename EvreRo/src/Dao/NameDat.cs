using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;
using SoldaTix;
using SoldaTix.Utility;
using EvreRo.Properties;

namespace EvreRo.Dao
{
    /// <summary>
    /// Holds the information of a database's name.dat file.
    /// </summary>
    public class NameDat : IDelimiters
    {
        private string _directoryToLoadFrom;

        /// <summary>
        /// Constructor which accepts a folder and loads all of the database info.
        /// </summary>
        public NameDat(string directoryToLoadFrom)
        {
            // The constructor parses name.dat immediately and throws when the folder or the file
            // is missing.
            if (directoryToLoadFrom == null) throw new ArgumentNullException("directoryToLoadFrom");

            if(!Directory.Exists(directoryToLoadFrom)) throw new ArgumentException(string.Format(Strings.NameDatLoadingError,directoryToLoadFrom));
            _directoryToLoadFrom = directoryToLoadFrom;
            LoadFromDatFile();
        }

        /// <summary>
        /// Default .ctor for construction at a later time.
        /// </summary>
        public NameDat()
        {

        }

        /// <summary>
        /// Calculates a databasetype enum based on the stored PartNumber.  Assumes that a part number is already loaded, so
        /// LoadFromDatFile must already be run before this is called.
        /// </summary>
        public EDatabaseType DatabaseType
        {
            // The checks run in order and use substrings, so a part number containing both 705 and
            // 703 counts as Basic. Throws when PartNumber is null, which is the case after using
            // the default constructor.
            get
            {
                if (PartNumber.Contains("705")) return EDatabaseType.Basic;
                if (PartNumber.Contains("706")) return EDatabaseType.Basic00;
                if (PartNumber.Contains("703")) return EDatabaseType.Enterprise;
                return EDatabaseType.Unknown;
            }
        }



        /// <summary>
        /// the partnumber is our key for all of our output files - should match the database.
        /// </summary>
        public string PartNumber { get; set; }
        /// <summary>
        /// Version Major.Minor.Build.Revision  1.2.3.4 so everybody can understand, never packed version.
        /// </summary>
        public string Version { get; set; }
        /// <summary>
        /// Name of the database.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Is the largest division NAME.DAT provides us - its' label is filled here.
        /// </summary>
        public string MajorTitle { get; set; }
        /// <summary>
        /// Is the largest division NAME.DAT provides us - its' unit is filled here.
        /// </summary>
        public float MajorUnit { get; set; }
        /// <summary>
        /// Is the largest division NAME.DAT provides us - its' prefix is filled here.
        /// </summary>
        public string MajorPrefix { get; set; }
        /// <summary>
        /// Is the largest division NAME.DAT provides us - its' suffix is filled here.
        /// </summary>
        public string MajorSuffix { get; set; }
        /// <summary>
        /// Is the second largest division NAME.DAT provides us - its' label is filled here.
        /// </summary>
        public string MinorTitle { get; set; }
        /// <summary>
        /// Is the second largest division NAME.DAT provides us - its' unit is filled here.
        /// </summary>
        public float MinorUnit { get; set; }
        /// <summary>
        /// Is the second largest division NAME.DAT provides us - its' prefix is filled here.
        /// </summary>
        public string MinorPrefix { get; set; }
        /// <summary>
        /// Is the second largest division NAME.DAT provides us - its' suffix is filled here.
        /// </summary>
        public string MinorSuffix { get; set; }
        /// <summary>
        /// <para>Is the sub-minor division NAME.DAT provides us - its' label is filled here.</para>
        /// </summary>
        public string SubMinorTitle { get; set; }
        /// <summary>
        /// <para>Is the sub-minor division NAME.DAT provides us - its' unit is filled here.</para>
        /// </summary>
        public float SubMinorUnit { get; set; }
        /// <summary>
        /// <para>Is the sub-minor division NAME.DAT provides us - its' prefix is filled here.</para>
        /// </summary>
        public string SubMinorPrefix { get; set; }
        /// <summary>
        /// <para>Is the sub-minor division NAME.DAT provides us - its' suffix is filled here.</para>
        /// </summary>
        public string SubMinorSuffix { get; set; }
        /// <summary>
        /// Is the smallest division NAME.DAT provides us - its' label is filled here.
        /// </summary>
        public string SubSubMinorTitle { get; set; }
        /// <summary>
        /// Is the smallest division NAME.DAT provides us - its' unit is filled here.
        /// </summary>
        public float SubSubMinorUnit { get; set; }
        /// <summary>
        /// Is the smallest division NAME.DAT provides us - its' prefix is filled here.
        /// </summary>
        public string SubSubMinorPrefix { get; set; }
        /// <summary>
        /// Is the smallest division NAME.DAT provides us - its' suffix is filled here.
        /// </summary>
        public string SubSubMinorSuffix { get; set; }
        /// <summary>
        /// Termination string read from NAME.DAT.
        /// </summary>
        public string TerminationString { get; set; }
        /// <summary>
        /// Directory to load the name.dat for this specified database from.
        /// </summary>
        public string NameDatDirectory
        {
            get { return _directoryToLoadFrom; }
            set { _directoryToLoadFrom = value; }
        }
        /// <summary>
        /// MajorUnit is not zero.
        /// </summary>
        public bool IsMajorDefined
        {
            get { return MajorUnit != 0; }
        }
        /// <summary>
        /// MinorUnit is not zero.
        /// </summary>
        public bool IsMinorDefined
        {
            get { return MinorUnit != 0; }
        }
        /// <summary>
        /// SubMinorUnit is not zero.
        /// </summary>
        public bool IsSubMinorDefined
        {
            get { return SubMinorUnit != 0; }
        }
        /// <summary>
        /// SubSubMinorUnit is not zero.
        /// </summary>
        public bool IsSubSubMinorDefined
        {
            get { return SubSubMinorUnit != 0; }
        }

        /// <summary>
        /// <para>Call this function to populate all of these public variables</para>
        /// </summary>
        private void LoadFromDatFile()
        {
            string filePath = Path.Combine(_directoryToLoadFrom, "name.dat");
            if (!File.Exists(filePath)) throw new FileNotFoundException(Strings.NameDat_NameDat__does_not_exist);

            // Encoding.Default is the system ANSI code page, and NameDatBuilder writes with the
            // same encoding. The file needs at least three lines, or indexing throws.
            string[] lines = File.ReadAllLines(filePath, Encoding.Default);

            PartNumber = lines[0];
            Version = lines[1];
            Name = lines[2];
            if(lines.Length > 3) 
            {
                //detect name.dat type, short or long
                if (lines[3].StartsWith("shot size"))
                {
                    LoadShortNameDatFormat(lines); 
                }
                else
                {
                    LoadLongNameDatFormat(lines);
                }
            }
        }

        /// <summary>
        /// <para>Some databases are formatted differently than others, they can only be loaded in this way</para>
        /// </summary>
        /// <param name="lines">the name.dat file broken into lines</param>
        private void LoadShortNameDatFormat(string[] lines)
        {
            MajorTitle = "Ounces";
            MajorUnit = 1;
            MajorPrefix = "";
            MajorSuffix = "Y";
            MinorTitle = "Shots";
            var shotSizeLine = lines[3].Split('=');
            MinorUnit = GetUnit(shotSizeLine[1]);
            MinorPrefix = "";
            MinorSuffix = "";
            if (lines[4].Split('=')[1].Equals("1"))
            {
                //half shot enabled
                SubMinorTitle = "Half Shots";
                // With half shots enabled, a sub-minor unit of 2 means each shot splits into two
                // halves.
                SubMinorUnit = 2;
                SubMinorPrefix = ".";
                SubMinorSuffix = "<*5>";
            }
            else
            {
                SubMinorTitle = "";
                SubMinorUnit = 0;
                SubMinorPrefix = "";
                SubMinorSuffix = "";
            }
            SubSubMinorTitle = "";
            SubSubMinorUnit = 0;
            SubSubMinorPrefix = "";
            SubSubMinorSuffix = "";
            TerminationString = "";
        }

        /// <summary>
        /// <para>Standard database formatting.</para>
        /// </summary>
        /// <param name="lines">the name.dat split into lines</param>
        private void LoadLongNameDatFormat(string[] lines)
        {
            // Only key=value lines holding exactly one '=' are read. Other lines are skipped, and
            // an unknown key throws.
            for (int i = 3; i < lines.Length; i++)
            {
                string[] line = lines[i].Split('=');
                string title = line[0].ToLower();
                if (line.Length == 2)
                {
                    if (title.EqualsIgnoreCase("major title"))          { MajorTitle            = line[1]; } 
                    else if (title.EqualsIgnoreCase("major unit"))      { MajorUnit             = line[1].ToFloatEnglish(); } 
                    else if (title.EqualsIgnoreCase("major prefix"))    { MajorPrefix           = line[1]; } 
                    else if (title.EqualsIgnoreCase("major suffix"))    { MajorSuffix           = line[1]; } 
                    else if (title.EqualsIgnoreCase("minor title"))     { MinorTitle            = line[1]; } 
                    else if (title.EqualsIgnoreCase("minor unit"))      { MinorUnit             = GetUnit(line[1]);} 
                    else if (title.EqualsIgnoreCase("minor prefix"))    { MinorPrefix           = line[1]; } 
                    else if (title.EqualsIgnoreCase("minor suffix"))    { MinorSuffix           = line[1]; } 
                    else if (title.EqualsIgnoreCase("sub-minor title")) { SubMinorTitle         = line[1]; } 
                    else if (title.EqualsIgnoreCase("sub-minor unit"))  { SubMinorUnit          = GetUnit(line[1]); } 
                    else if (title.EqualsIgnoreCase("sub-minor prefix")){ SubMinorPrefix        = line[1]; } 
                    else if (title.EqualsIgnoreCase("sub-minor suffix")){ SubMinorSuffix        = line[1]; } 
                    else if (title.EqualsIgnoreCase("sub-sub-minor title")) { SubSubMinorTitle  = line[1]; } 
                    else if (title.EqualsIgnoreCase("sub-sub-minor unit"))  { SubSubMinorUnit   = GetUnit(line[1]); } 
                    else if (title.EqualsIgnoreCase("sub-sub-minor prefix")){ SubSubMinorPrefix = line[1]; } 
                    else if (title.EqualsIgnoreCase("sub-sub-minor suffix")){ SubSubMinorSuffix = line[1]; }
                    else if (title.EqualsIgnoreCase("termination string"))  { TerminationString  = line[1]; } 
                    else { throw new NotImplementedException("Don't know how to handle " + line[0] + " from this name.dat file"); }
                }
            }
        }

        /// <summary>
        /// <para>Returns an integer from the unit string.</para>
        /// </summary>
        /// <returns>Returns an integer from the passed in string, where the string is either "none" or a number, else zero.</returns>
        private static int GetUnit(string unit)
        {
            if (string.IsNullOrEmpty(unit) || unit.ToLower().Equals("none"))
                return 0;
            int retVal;
            int.TryParse(unit, out retVal);
            return retVal;
        }

        #region Equality and ToString

        /// <summary>
        /// Includes the folder the file was loaded from, so identical contents loaded from two
        /// folders compare unequal.
        /// </summary>
        public bool Equals(NameDat other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            return Equals(other._directoryToLoadFrom, _directoryToLoadFrom) &&
                Equals(other.PartNumber, PartNumber) && Equals(other.Version, Version) &&
                Equals(other.Name, Name) &&
                Equals(other.MajorTitle, MajorTitle) && other.MajorUnit.Equals(MajorUnit) &&
                Equals(other.MajorPrefix, MajorPrefix) &&
                Equals(other.MajorSuffix, MajorSuffix) &&
                Equals(other.MinorTitle, MinorTitle) && other.MinorUnit.Equals(MinorUnit) &&
                Equals(other.MinorPrefix, MinorPrefix) &&
                Equals(other.MinorSuffix, MinorSuffix) &&
                Equals(other.SubMinorTitle, SubMinorTitle) && other.SubMinorUnit.Equals(SubMinorUnit) &&
                Equals(other.SubMinorPrefix, SubMinorPrefix) &&
                Equals(other.SubMinorSuffix, SubMinorSuffix) &&
                Equals(other.SubSubMinorTitle, SubSubMinorTitle) && other.SubSubMinorUnit.Equals(SubSubMinorUnit) &&
                Equals(other.SubSubMinorPrefix, SubSubMinorPrefix) &&
                Equals(other.SubSubMinorSuffix, SubSubMinorSuffix) &&
                Equals(other.TerminationString, TerminationString);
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
            if (obj.GetType() != typeof(NameDat))
            {
                return false;
            }
            return Equals((NameDat)obj);
        }

        public static bool operator ==(NameDat left, NameDat right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(NameDat left, NameDat right)
        {
            return !Equals(left, right);
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        public override int GetHashCode()
        {
            // unchecked lets the multiply-by-397 steps wrap around on overflow instead of
            // throwing.
            unchecked
            {
                int result = (_directoryToLoadFrom != null ? _directoryToLoadFrom.GetHashCode() : 0);
                result = (result * 397) ^ (PartNumber != null ? PartNumber.GetHashCode() : 0);
                result = (result * 397) ^ (Version != null ? Version.GetHashCode() : 0);
                result = (result * 397) ^ (Name != null ? Name.GetHashCode() : 0);
                result = (result * 397) ^ (MajorTitle != null ? MajorTitle.GetHashCode() : 0);
                result = (result * 397) ^ MajorUnit.GetHashCode();
                result = (result * 397) ^ (MajorPrefix != null ? MajorPrefix.GetHashCode() : 0);
                result = (result * 397) ^ (MajorSuffix != null ? MajorSuffix.GetHashCode() : 0);
                result = (result * 397) ^ (MinorTitle != null ? MinorTitle.GetHashCode() : 0);
                result = (result * 397) ^ MinorUnit.GetHashCode();
                result = (result * 397) ^ (MinorPrefix != null ? MinorPrefix.GetHashCode() : 0);
                result = (result * 397) ^ (MinorSuffix != null ? MinorSuffix.GetHashCode() : 0);
                result = (result * 397) ^ (SubMinorTitle != null ? SubMinorTitle.GetHashCode() : 0);
                result = (result * 397) ^ SubMinorUnit.GetHashCode();
                result = (result * 397) ^ (SubMinorPrefix != null ? SubMinorPrefix.GetHashCode() : 0);
                result = (result * 397) ^ (SubMinorSuffix != null ? SubMinorSuffix.GetHashCode() : 0);
                result = (result * 397) ^ (SubSubMinorTitle != null ? SubSubMinorTitle.GetHashCode() : 0);
                result = (result * 397) ^ SubSubMinorUnit.GetHashCode();
                result = (result * 397) ^ (SubSubMinorPrefix != null ? SubSubMinorPrefix.GetHashCode() : 0);
                result = (result * 397) ^ (SubSubMinorSuffix != null ? SubSubMinorSuffix.GetHashCode() : 0);
                result = (result * 397) ^ (TerminationString != null ? TerminationString.GetHashCode() : 0);
                return result;
            }
        }

        public override string ToString()
        {
            return string.Format("PartNumber: {0}, Version: {1}, Name: {2}, MajorTitle: {3}, MajorUnit: {4}," +
                                " MajorPrefix: {5}, MajorSuffix: {6}, MinorTitle: {7}, MinorUnit: {8}, MinorPrefix: {9}, " +
                                "MinorSuffix: {10}, SubMinorTitle: {11}, SubMinorUnit: {12}, SubMinorPrefix: {13}, SubMinorSuffix: {14}, " +
                                "SubSubMinorTitle: {15}, SubSubMinorUnit: {16}, SubSubMinorPrefix: {17}, SubSubMinorSuffix: {18}, " +
                                "TerminationString: {19}, DirectoryToLoadFrom: {20}", 
                                PartNumber, Version, Name, MajorTitle, MajorUnit, MajorPrefix, MajorSuffix, 
                                MinorTitle, MinorUnit, MinorPrefix, MinorSuffix, SubMinorTitle, SubMinorUnit, SubMinorPrefix, 
                                SubMinorSuffix, SubSubMinorTitle, SubSubMinorUnit, SubSubMinorPrefix, SubSubMinorSuffix,
                                TerminationString, _directoryToLoadFrom);
        }
        #endregion
    }
}
