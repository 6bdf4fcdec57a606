/*
 * Orders color collection items by Name, breaking ties by Number and then by CanVolume, each in
 * ascending order by its own CompareTo.
 */
using System;
using System.Collections;
using SoldaTix;

namespace Dalmelor.Sorting
{
    public class SortByNameItemSorter : IComparer
    {
        public int Compare(object x, object y)
        {
            var itemX = x as IColorCollectionItem;
            var itemY = y as IColorCollectionItem;

            // A null argument, or one that is not an IColorCollectionItem, throws instead of being
            // placed first or last.
            if (itemX == null || itemY == null)
                throw new NullReferenceException();

            var returnVal = itemX.Name.CompareTo(itemY.Name);
            if (returnVal == 0)
            {
                returnVal = itemX.Number.CompareTo(itemY.Number);
                if (returnVal == 0)
                {
                    returnVal = itemX.CanVolume.CompareTo(itemY.CanVolume);
                }
            }
            return returnVal;
        }
    }
}
