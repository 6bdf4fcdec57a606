/*
 * Exposes the list of can sizes that an implementer offers.
 */
using System.Collections.Generic;

namespace SoldaTix
{
	public interface IAvailableCanSizes
	{
		IList<CanSizes.ICanSize> AvailableCanSizes { get; }
	}
}
