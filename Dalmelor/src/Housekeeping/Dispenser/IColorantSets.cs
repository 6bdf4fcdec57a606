/*
 * One method that returns a List of ColorantSet objects.
 */
using System.Collections.Generic;

namespace Dalmelor.Housekeeping.Dispenser
{
	public interface IColorantSets
	{
		List<ColorantSet> LoadColorantSets();
	}
}
