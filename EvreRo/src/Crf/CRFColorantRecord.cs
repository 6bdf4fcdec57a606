/*
 * Holds one colorant's name and four amount fields as unparsed strings, with a constructor that
 * stores its five arguments unchanged.
 */
namespace EvreRo.Crf
{
    public class CRFColorantRecord
    {
        /// <summary>
        /// Arguments map to properties by position: ounces to MajorAmount, shots to MinorAmount,
        /// halfshots to SubMinorAmount, quartershots to SubSubMinorAmount.
        /// </summary>
        public CRFColorantRecord(string name, string ounces, string shots, string halfshots, string quartershots)
        {
            ColorantName = name;
            MajorAmount = ounces;
            MinorAmount = shots;
            SubMinorAmount = halfshots;
            SubSubMinorAmount = quartershots;
        }
        public string ColorantName { get; set; }
        public string MajorAmount { get; set; }
        public string MinorAmount { get; set; }
        public string SubMinorAmount { get; set; }
        public string SubSubMinorAmount { get; set; }
    }
}
