/*
 * Tests membership with Array.IndexOf, which uses the element type's default equality comparer.
 */
using System;

namespace SoldaTix.Utility
{
    public static class ArrayUtils
    {
        public static bool Contains<T>(T[] array, T item)
        {
            return Array.IndexOf(array, item) >= 0;
        }
    }
}
