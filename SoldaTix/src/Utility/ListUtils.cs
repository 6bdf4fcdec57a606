/*
 * List and string-collection helpers for building lists, adding without duplicates, detecting
 * duplicates and joining items into one string; none keeps state.
 */
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SoldaTix.Utility {
    public static class ListUtils {
        public static List<T> FirstItemAsList<T>(this List<T> input) {
            // An empty input gives an empty list, not an exception; the first element itself is
            // added, not cloned.
            var result = new List<T>(1);
            if (input.Count > 0) {
                result.Add(input[0]);
            }
            return result;
        }

        public static List<T> AsList<T>(this IEnumerable<T> input) {
            // The copy is independent: later changes to input are not seen in the result.
            return new List<T>(input);
        }

        public static void AddUniqueRange<T>(this IList<T> source, IEnumerable<T> toAdd) {
            // Where is lazy and runs inside the foreach, so each Contains check sees items added
            // earlier in the loop, and an item repeated in toAdd is added once.
            var newItems = toAdd.Where(item => !source.Contains(item));
            foreach (var item in newItems) {
                source.Add(item);
            }
        }

        public static bool ContainsDuplicates<T>(this IEnumerable<T> source) {
            // Uses default equality; an empty source has no groups and gives false.
            return !source.GroupBy(x => x).All(x => x.Count() == 1);
        }

        public static string ToCommaSeparatedString<T>(this List<T> input) {
            return ToSeparatedString(input, ',');
        }

        /// <summary>
        /// Example: 1, 2, 3 with ',' gives 1,2,3 with no spaces, unlike ToCsvString's ", ". Null
        /// items append nothing.
        /// </summary>
        public static string ToSeparatedString<T>(this List<T> input, char seperator) {
            const string emptyString = "";

            // no items
            if (input.Count < 1) {
                return emptyString;
            }

            var result = new StringBuilder();
            result.Append(input[0]);
            for (int i = 1; i < input.Count; i++) {
                result.Append(seperator).Append(input[i]);
            }
            return result.ToString();
        }

        public static List<T> AddItem<T>(this List<T> input, T addThis) {
            input.Add(addThis);
            return input;
        }

        public static List<T> ListWithItems<T>(params T[] items) {
            var result = new List<T>();
            items.AsList().ForEach(result.Add);
            return result;
        }

        public static void AddMany(this StringCollection stringCollection, IEnumerable<string> itemsToRemove) {
            foreach (var s in itemsToRemove) {
                stringCollection.Add(s);
            }
        }

        public static void RemoveMany(this StringCollection stringCollection, IEnumerable<string> itemsToRemove) {
            foreach (var s in itemsToRemove) {
                stringCollection.Remove(s);
            }
        }
    }
}
