/*
 * Orders color collection items by DisplayedProduct, then DEVisible, then DE, then CanVolume, so
 * each product's items form one block ranked by DE inside it.
 */
using System;
using System.Collections;
using SoldaTix;

namespace Dalmelor.Sorting
{
    public class SortByProductLineThenDeltaEItemSorter : IComparer
    {
        public int Compare(object x, object y)
        {
            var itemX = x as IColorCollectionItem;
            var itemY = y as IColorCollectionItem;

            if (itemX == null || itemY == null)
                throw new NullReferenceException();

            var returnVal = itemX.DisplayedProduct.CompareTo(itemY.DisplayedProduct);
            if (returnVal == 0)
            {
                // Here DisplayedProduct comes first instead of serving as a later tie-breaker, so
                // two items with equal product, DEVisible and DE are separated only by CanVolume.
                returnVal = itemX.DEVisible.CompareTo(itemY.DEVisible);
                if (returnVal == 0)
                {
                    returnVal = itemX.DE.CompareTo(itemY.DE);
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
