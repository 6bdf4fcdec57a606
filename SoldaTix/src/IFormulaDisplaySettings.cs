/*
 * Declares formula display settings as strings: four levels, major, minor, sub-minor and
 * sub-sub-minor, each with a title, value, prefix and suffix.
 */
namespace SoldaTix
{
    public interface IFormulaDisplaySettings
    {
        string MajorTitle { get; set; }

        string MajorValue { get; set; }

        string MajorPrefix { get; set; }

        string MajorSuffix { get; set; }

        string MinorTitle { get; set; }

        string MinorValue { get; set; }

        string MinorPrefix { get; set; }

        string MinorSuffix { get; set; }

        string SubMinorTitle { get; set; }

        string SubMinorValue { get; set; }

        string SubMinorPrefix { get; set; }

        string SubMinorSuffix { get; set; }

        string SubSubMinorTitle { get; set; }

        string SubSubMinorValue { get; set; }

        string SubSubMinorPrefix { get; set; }

        string SubSubMinorSuffix { get; set; }

        /// <summary>
        /// Not tied to any one level; shared by all four.
        /// </summary>
        string TerminationString { get; set; }

        string Units { get; set; }
    }
}
