/*
 * Orders color collection items by DEVisible first, then DE, then DisplayedProduct, then
 * CanVolume, each in ascending order by its own CompareTo.
 */
using System;
using System.Collections;
using SoldaTix;

namespace Dalmelor.Sorting
{
    public class SortByDeltaEItemSorter : IComparer
    {
        public int Compare(object x, object y)
        {
            var itemX = x as IColorCollectionItem;
            var itemY = y as IColorCollectionItem;

            if (itemX == null || itemY == null)
                throw new NullReferenceException();

            // DEVisible is compared before DE, so items are grouped by that value first, and DE
            // only ranks items within the same group; product and can volume only separate items
            // whose DE is also equal.
            var returnVal = itemX.DEVisible.CompareTo(itemY.DEVisible);
            if (returnVal == 0)
            {
                returnVal = itemX.DE.CompareTo(itemY.DE);
                if (returnVal == 0)
                {
                    returnVal = itemX.DisplayedProduct.CompareTo(itemY.DisplayedProduct);
                    if (returnVal == 0)
                    {
                        returnVal = itemX.CanVolume.CompareTo(itemY.CanVolume);
                    }
                }
            }
            return returnVal;
        }
    }
}
