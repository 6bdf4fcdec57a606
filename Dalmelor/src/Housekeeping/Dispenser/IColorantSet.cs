/*
 * A settable name paired with a settable list of DisplayPigment entries.
 */
using System.Collections.Generic;
using SoldaTix;

namespace Dalmelor.Housekeeping.Dispenser
{
	public interface IColorantSet
	{
		string Name { get; set; }

		List<DisplayPigment> ColorantList { get; set; }
	}
}
