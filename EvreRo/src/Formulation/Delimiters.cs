/*
 * Carries a mutable set of four delimiter levels (major, minor, sub-minor, sub-sub-minor), each
 * with a title, unit, prefix and suffix. It also holds a directory, a part number, a version and a
 * termination string. The eight-argument constructor copies each DelimiterUnit's values into the
 * matching level. The Is...Defined properties decide from the unit alone whether a level is in
 * use.
 */
using System;
using SoldaTix;

namespace EvreRo.Formulation
{
    public class Delimiters : IDelimiters
    {
        #region accessors
        public string MajorTitle { get; set; }
        public float MajorUnit { get; set; }
        public string MajorPrefix { get; set; }
        public string MajorSuffix { get; set; }

        public string MinorTitle { get; set; }
        public float MinorUnit { get; set; }
        public string MinorPrefix { get; set; }
        public string MinorSuffix { get; set; }

        public string SubMinorTitle { get; set; }
        public float SubMinorUnit { get; set; }
        public string SubMinorPrefix { get; set; }
        public string SubMinorSuffix { get; set; }

        public string SubSubMinorTitle { get; set; }
        public float SubSubMinorUnit { get; set; }
        public string SubSubMinorPrefix { get; set; }
        public string SubSubMinorSuffix { get; set; }

        public string NameDatDirectory { get; set; }

        public string PartNumber { get; set; }

        public string Version { get; set; }

        public string TerminationString { get; set; }

        /// <summary>
        /// The major level counts as defined for any unit other than zero, negatives included.
        /// </summary>
        public bool IsMajorDefined
        {
            get { return MajorUnit != .0f; }
        }

        /// <summary>
        /// The lower levels use a stricter test: a unit of 1 or less, such as 1.0 or 0.5, counts as
        /// undefined, while 1.5 counts as defined.
        /// </summary>
        public bool IsMinorDefined
        {
            get { return MinorUnit > 1.0f; }
        }

        public bool IsSubMinorDefined
        {
            get { return SubMinorUnit > 1.0f; }
        }

        public bool IsSubSubMinorDefined
        {
            get { return SubSubMinorUnit > 1.0f; }
        }
        #endregion accessors

        #region constructors

        /// <summary>
        /// Leaves every unit at 0, so no level is defined until its unit is set.
        /// </summary>
        public Delimiters()
        {
        }

        /// <summary>
        /// A null DelimiterUnit leaves that level's strings null and its unit 0, which makes the
        /// matching Is...Defined property false.
        /// </summary>
        public Delimiters(DelimiterUnit majorUnit,
                          DelimiterUnit minorUnit,
                          DelimiterUnit subMinorUnit,
                          DelimiterUnit subSubMinorUnit,
                          string nameDatDirectory,
                          string terminationString,
                          string partNumber,
                          string version)
        {
            // These three are assigned whether or not any unit is given.
            TerminationString = terminationString;
            PartNumber = partNumber;
            Version = version;

            if (majorUnit != null)
            {
                MajorTitle = majorUnit.Title;
                MajorUnit = majorUnit.Unit;
                MajorPrefix = majorUnit.Prefix;
                MajorSuffix = majorUnit.Suffix;
            }

            if (minorUnit != null)
            {
                MinorTitle = minorUnit.Title;
                MinorUnit = minorUnit.Unit;
                MinorPrefix = minorUnit.Prefix;
                MinorSuffix = minorUnit.Suffix;
            }

            if (subMinorUnit != null)
            {
                SubMinorTitle = subMinorUnit.Title;
                SubMinorUnit = subMinorUnit.Unit;
                SubMinorPrefix = subMinorUnit.Prefix;
                SubMinorSuffix = subMinorUnit.Suffix;
            }

            if (subSubMinorUnit != null)
            {
                SubSubMinorTitle = subSubMinorUnit.Title;
                SubSubMinorUnit = subSubMinorUnit.Unit;
                SubSubMinorPrefix = subSubMinorUnit.Prefix;
                SubSubMinorSuffix = subSubMinorUnit.Suffix;
            }
            NameDatDirectory = nameDatDirectory;
        }

        /// <summary>
        /// Lists the four levels and NameDatDirectory. PartNumber, Version and TerminationString
        /// are not included.
        /// </summary>
        public override string ToString()
        {
            return $"MajorTitle: {MajorTitle}, MajorUnit: {MajorUnit}, MajorPrefix: {MajorPrefix}, MajorSuffix: {MajorSuffix}, MinorTitle: {MinorTitle}, MinorUnit: {MinorUnit}, MinorPrefix: {MinorPrefix}, " +
                $"MinorSuffix: {MinorSuffix}, SubMinorTitle: {SubMinorTitle}, SubMinorUnit: {SubMinorUnit}, SubMinorPrefix: {SubMinorPrefix}, SubMinorSuffix: {SubMinorSuffix}, SubSubMinorTitle: {SubSubMinorTitle}, SubSubMinorUnit: {SubSubMinorUnit}" +
                $", SubSubMinorPrefix: {SubSubMinorPrefix}, SubSubMinorSuffix: {SubSubMinorSuffix}, NameDatDirectory: {NameDatDirectory}";
        }
        #endregion constructors
    }
}
