/*
 * Orders color collection items by ColorCollection, then Name, then CanVolume, each in ascending
 * order by that key's own CompareTo.
 */
using System;
using System.Collections;
using SoldaTix;

namespace Dalmelor.Sorting
{
    public class SortByColorCollectionItemSorter : IComparer
    {
        public int Compare(object x, object y)
        {
            var itemX = x as IColorCollectionItem;
            var itemY = y as IColorCollectionItem;

            // Throws if either argument is null or is not an IColorCollectionItem, so any list
            // sorted with this must hold only such items.
            if (itemX == null || itemY == null)
                throw new NullReferenceException();

            var returnVal = itemX.ColorCollection.CompareTo(itemY.ColorCollection);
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
