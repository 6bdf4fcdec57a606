/*
 * Pairs a list of can names with a list of colorants, both set once in the constructor.
 */
using System.Collections.Generic;

namespace EvreRo.iMatch
{
	public class CansAndColorants
	{
		public List<string> Cans { get; private set; }
		public List<IFSColorant> Colorants { get; private set; }

		public CansAndColorants(List<string> cans, List<IFSColorant> colorants)
		{
			Cans = cans;
			Colorants = colorants;
		}
	}
}
