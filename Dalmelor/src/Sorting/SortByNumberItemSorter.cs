/*
 * Orders color collection items by Number, then Name, then CanVolume; it matches the name sorter
 * with the first two keys swapped.
 */
using System;
using System.Collections;
using SoldaTix;

namespace Dalmelor.Sorting
{
    class SortByNumberItemSorter : IComparer
    {
        public int Compare(object x, object y)
        {
            var itemX = x as IColorCollectionItem;
            var itemY = y as IColorCollectionItem;

            // An argument that is null or of another type throws, so the list must hold only color
            // collection items.
            if (itemX == null || itemY == null)
                throw new NullReferenceException();

            var returnVal = itemX.Number.CompareTo(itemY.Number);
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
