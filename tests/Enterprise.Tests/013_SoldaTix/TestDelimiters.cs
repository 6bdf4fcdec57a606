using SoldaTix;

namespace Enterprise.Tests.SoldaTix
{
    /// <summary>
    /// Delimiters as a paint database defines them: units plus the prefix and suffix of each part.
    /// </summary>
    public class TestDelimiters : IDelimiters
    {
        public TestDelimiters(float majorUnit, float minorUnit, float subMinorUnit, float subSubMinorUnit)
        {
            MajorUnit = majorUnit;
            MinorUnit = minorUnit;
            SubMinorUnit = subMinorUnit;
            SubSubMinorUnit = subSubMinorUnit;
        }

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
        public string TerminationString { get; set; }
        public bool IsMajorDefined => MajorUnit > 0;
        public bool IsMinorDefined => MinorUnit > 0;
        public bool IsSubMinorDefined => SubMinorUnit > 0;
        public bool IsSubSubMinorDefined => SubSubMinorUnit > 0;
        public string PartNumber { get; set; }
        public string Version { get; set; }
    }
}
