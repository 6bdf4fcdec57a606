/*
 * Orders color collection items by DisplayedProduct, then Name, then CanVolume, each in ascending
 * order by its own CompareTo.
 */
using System;
using System.Collections;
using SoldaTix;

namespace Dalmelor.Sorting
{
    class SortByProductLineItemSorter : IComparer
    {
        public int Compare(object x, object y)
        {
            var itemX = x as IColorCollectionItem;
            var itemY = y as IColorCollectionItem;

            if (itemX == null || itemY == null)
                throw new NullReferenceException();

            // Items of the same displayed product end up next to each other, listed by name; items
            // with equal names differ only by CanVolume.
            var returnVal = itemX.DisplayedProduct.CompareTo(itemY.DisplayedProduct);
            if (returnVal == 0)
            {
                returnVal = itemX.Name.CompareTo(itemY.Name);
                if (returnVal == 0)
                {
                    returnVal = itemX.CanVolume.CompareTo(itemY.CanVolume);
                }
            }
            return returnVal;
        }
    }
}
