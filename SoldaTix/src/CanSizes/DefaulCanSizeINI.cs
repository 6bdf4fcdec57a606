/*
 * Fallback can-size source that the factory uses when no INI file exists. It supplies ten fixed
 * sizes and no default index.
 */
using System.Collections.Generic;

namespace SoldaTix.CanSizes
{
    class DefaulCanSizeINI : ICanSizeINI
    {
        public List<ICanSize> Cans
        {
            get 
            {
                // A new list of new CanSize objects is built on every get, so changes a caller
                // makes never reach later reads. Unlike CanSizeINI, the entries are not sorted by
                // volume: Pint (16) follows 5 Gallon (640).
                return new List<ICanSize>
                {
                    new CanSize("Quart", "", 32f, 0), 
                    new CanSize("Gallon", "", 128f, 1),
                    new CanSize("5 Gallon", "", 640f, 2),
                    new CanSize("Pint", "", 16f, 3),
                    new CanSize("1/2 Pint", "", 8f, 4),
                    new CanSize("250 ml", "", 8.4535f, 5),
                    new CanSize("500 ml", "", 16.907f, 6),
                    new CanSize("1 Liter", "", 33.814f, 7),
                    new CanSize("2 Liter", "", 67.628f, 8),
                    new CanSize("4 Liter", "", 135.256f, 9)
                };
            }
        }

        /// <summary>
        /// Returns -1 to match functionality in the CanSizeINI class.
        /// </summary>
        public int DefaultCanSizeIndex
        {
            get
            {
                return -1;
            }
        }
    }
}
