using ColorLibWrapper.ColorSpace;

namespace SoldaTix.Utility
{
    /// <summary>
    /// Colour values as tab-separated columns, as the search-and-correct log writes them.
    /// </summary>
    public static class TabDelimitedExtensions
    {
        public static string ToTabDelimitedLab(this Lab lab)
        {
            return string.Join("\t", lab.L, lab.A, lab.B);
        }

        public static string ToTabDelimitedReflectances(this double[] reflectances)
        {
            return string.Join("\t", reflectances);
        }
    }
}
