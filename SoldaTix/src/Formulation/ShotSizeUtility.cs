/*
 * Counts the smallest dispensible units in one volume unit: the reciprocal of MajorUnit times each
 * positive finer unit, rounded half up to an int. Major 1, minor 32, sub 2 and subsub 2 give 128.
 */
namespace SoldaTix.Formulation
{
	public static class ShotSizeUtility
	{
		public static int CalculateSmallestDispensibleUnit(IDelimiters delimiters)
		{
			var smallestDispensibleUnit = 1f / delimiters.MajorUnit;
			var minorUnit = delimiters.MinorUnit;
			if(minorUnit > 0)
			{
				smallestDispensibleUnit *= minorUnit;
			}

			var submin = delimiters.SubMinorUnit;
			if(submin > 0)
			{
				smallestDispensibleUnit *= submin;
			}

			var subsubmin = delimiters.SubSubMinorUnit;
			if(subsubmin > 0)
			{
				smallestDispensibleUnit *= subsubmin;
			}

			return (int) (smallestDispensibleUnit + .5);
		}
	}
}
