using System.Collections.Generic;
using SoldaTix;
using SoldaTix.CanSizes;

namespace GalsaRio.CustomerFiles
{
    /// <summary>
    /// The can sizes a saved formula was stored with, offered again for a formula copied from it.
    /// </summary>
    internal class AvailableCansizes : IAvailableCanSizes
    {
        public IList<ICanSize> AvailableCanSizes { get; } = new List<ICanSize>();

        public void Add(ICanSize canSize) => AvailableCanSizes.Add(canSize);
    }
}
