/*
 * Extension methods for collections, for comparing doubles after cutting them to a fixed number of
 * decimals, for XML lookups that must succeed, and for string output. Each XML helper fetches one
 * fixed child element or attribute. Where LINQ to XML would return null, it throws
 * ApplicationException, so a missing node fails at the lookup instead of later. The methods are
 * independent and keep no state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SoldaTix.MVVM;

namespace SoldaTix.Utility
{
    public static class Extensions
    {
        //Seems like I should be able to use a IEnumerable<T> instead of the ICollection<T>, but then we could not call Add()
        //many times - only call GetEnumerator() and cycle over the items.
        public static void AddMany<T>(this ICollection<T> source, IEnumerable<T> items)
        {
            foreach (var item in items) {
                source.Add(item);
            }
        }

        /// <summary>
        /// Because the method uses yield, even the null and negative checks run only when the
        /// result is first enumerated, not at the call.
        /// </summary>
        public static IEnumerable<T> TakeLast<T>(this IEnumerable<T> source, int takeCount)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            if (takeCount < 0)
                throw new ArgumentOutOfRangeException("takeCount");

            if (takeCount == 0)
                yield break;
            // A ring buffer of takeCount slots where each new item overwrites the oldest, so
            // memory stays at takeCount items however long the source is.
            var result = new T[takeCount];
            int count = 0;
            int resultIndex = 0;

            // iterate through whole source, not only up to takeCount
            foreach (var item in source) {
                result[resultIndex] = item;
                // After the loop, resultIndex points at the oldest kept item. Example: source 1 to
                // 5 with takeCount 3 leaves the slots as [4, 5, 3] with resultIndex 2, so the
                // output is 3, 4, 5.
                resultIndex = (resultIndex + 1) % takeCount;
                ++count;
            }
            // if less items available, take only the number available
            if (count < takeCount) {
                // With fewer items than slots the buffer never wrapped, so reading starts at slot
                // 0. Example: source 1, 2 with takeCount 3 yields 1, 2.
                takeCount = count;
                resultIndex = 0;
            }
            for (int i = 0; i < takeCount; ++i)
                yield return result[(resultIndex + i) % takeCount];
        }
		
		 /// <summary>
		 /// Each element is cloned through ICloneable and the copies go into a new List; how deep a
		 /// copy goes depends on each type's Clone.
		 /// </summary>
		 public static IList<T> Clone<T>(this IList<T> listToClone) where T : ICloneable {
            return listToClone.Select(item => (T)item.Clone()).ToList();
        }

        /// <summary>
        /// Same element cloning, but the copies are added with one AddRange call into a new
        /// SmartObservableCollection.
        /// </summary>
        public static SmartObservableCollection<T> Clone<T>(this SmartObservableCollection<T> listToClone) where T : ICloneable {
            var result = new SmartObservableCollection<T>();
            result.AddRange(listToClone.Select(item => (T)item.Clone()));
            return result;
        }

		public static IEnumerable<T> Distinct<T>(   this IEnumerable<T> source,
                                                    Func<T, T, bool> comparer
) {        
            // Without a hash function, the comparer gives every item the same hash code, so the
            // delegate alone decides which items are equal.
            return source.Distinct(new DelegateComparer<T>(comparer));
        }

        /// <summary>
        /// Items the comparer calls equal must get equal values from hashMethod. Otherwise they
        /// land in different buckets, are never compared, and both are kept.
        /// </summary>
        public static IEnumerable<T> Distinct<T>(   this IEnumerable<T> source,
										Func<T, T, bool> comparer  , Func<T , int> hashMethod
) {        
            return source.Distinct(new DelegateComparer<T>(comparer, hashMethod));
        }

        //Test for equality of two doubles to N significant digits past decimal
        public static bool EqualsSigDigits(this double source, double otherGuy, int significantDigitsPastDecimalPoint) {
            // Any count below 1, including negatives, compares whole-number parts only. The int
            // cast truncates toward zero, so -0.5 and 0.4 both become 0 and count as equal.
            if (significantDigitsPastDecimalPoint < 1) {
                return ((int)source == (int)otherGuy);
            }
            // Both values are scaled and truncated, not rounded. Example with 2 digits: 1.234 and
            // 1.239 both become 123 and are equal, while 1.999 and 2.0 become 199 and 200 and are
            // not.
            double shift = Math.Pow(10, significantDigitsPastDecimalPoint);
            return ((int)(source * shift) == (int)(otherGuy * shift));
        }

        /// <summary>
        /// The ordering variants follow the same rule: both values are truncated at the given
        /// decimals and the integers compared. So at 2 decimals, 2.019 is not greater than 2.011.
        /// </summary>
        public static bool GreaterThanEqualToSigDigits(this double source, double otherGuy, int significantDigitsPastDecimalPoint) {
            if (significantDigitsPastDecimalPoint < 1) {
                return ((int)source >= (int)otherGuy);
            }
            double shift = Math.Pow(10, significantDigitsPastDecimalPoint);
            return ((int)(source * shift) >= (int)(otherGuy * shift));
        }

        public static bool GreaterThanSigDigits(this double source, double otherGuy, int significantDigitsPastDecimalPoint) {
            if (significantDigitsPastDecimalPoint < 1) {
                return ((int)source > (int)otherGuy);
            }
            double shift = Math.Pow(10, significantDigitsPastDecimalPoint);
            return ((int)(source * shift) > (int)(otherGuy * shift));
        }

        public static bool LessThanEqualToSigDigits(this double source, double otherGuy, int significantDigitsPastDecimalPoint) {
            if (significantDigitsPastDecimalPoint < 1) {
                return ((int)source <= (int)otherGuy);
            }
            double shift = Math.Pow(10, significantDigitsPastDecimalPoint);
            return ((int)(source * shift) <= (int)(otherGuy * shift));
        }

        public static bool LessThanSigDigits(this double source, double otherGuy, int significantDigitsPastDecimalPoint) {
            if (significantDigitsPastDecimalPoint < 1) {
                return ((int)source < (int)otherGuy);
            }
            double shift = Math.Pow(10, significantDigitsPastDecimalPoint);
            return ((int)(source * shift) < (int)(otherGuy * shift));
        }

        /// <summary>
        /// Checks only direct children by exact name; a name given as a string carries no XML
        /// namespace, so namespaced children are not found.
        /// </summary>
        public static bool HasChildElement(this XElement source, string childElementName) {
            if ((source.Element(childElementName) == null)) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Attribute names match case-sensitively, so an attribute spelled id or Id is not found
        /// and this throws.
        /// </summary>
        public static XAttribute IDAttribute(this XElement source) {
            const string idAttributeName = "ID";
            var result = source.Attribute(idAttributeName);
            if (result == null) {
                throw new ApplicationException(string.Format("The source XElement does not contain an attribute called '{0}'.", idAttributeName));
            }
            return result;
        }

        /// <summary>
        /// The candidates arrive as a params array, so a call reads value.In(a, b, c); the
        /// membership test itself is ArrayUtils.Contains.
        /// </summary>
        public static bool In<T>(this T thing, params T[] things) {
            return ArrayUtils.Contains(things, thing);
        }

        public static XElement MenuOptionElement(this XElement source) {
            const string menuOptionElementName = "MenuOption";
            var result = source.Element(menuOptionElementName);
            if (result == null) {
                throw new ApplicationException(string.Format("The source XElement does not contain an element called '{0}'.", menuOptionElementName));
            }
            return result;
        }

        public static XAttribute NameAttribute(this XElement source) {
            const string nameAttributeName = "Name";
            var result = source.Attribute(nameAttributeName);
            if (result == null) {
                throw new ApplicationException(string.Format("The source XElement does not contain an attribute called '{0}'.", nameAttributeName));
            }
            return result;
        }

        public static XElement NameElement(this XElement source) {
            const string nameElementName = "Name";
            var result = source.Element(nameElementName);
            if (result == null) {
                throw new ApplicationException(string.Format("The source XElement does not contain an element called '{0}'.", nameElementName));
            }
            return result;
        }

        public static XElement OptionElement(this XElement source) {
            const string optionElementName = "Option";
            var result = source.Element(optionElementName);
            if (result == null) {
                throw new ApplicationException(string.Format("The source XElement does not contain an element called '{0}'.", optionElementName));
            }
            return result;
        }

        public static XElement PaintDatabaseElement(this XElement source) {
            const string paintDatabaseElementName = "PaintDatabase";
            var result = source.Element(paintDatabaseElementName);
            if (result == null) {
                throw new ApplicationException(string.Format("The source XElement does not contain an element called '{0}'.", paintDatabaseElementName));
            }
            return result;
        }

        public static XElement RetailNameElement(this XElement source) {
            const string retailNameElementName = "RetailName";
            var result = source.Element(retailNameElementName);
            if (result == null) {
                throw new ApplicationException(string.Format("The source XElement does not contain an element called '{0}'.", retailNameElementName));
            }
            return result;
        }

        public static XElement ValueElement(this XElement source) {
            // Unlike the other helpers this name is lower case, and XML names are case-sensitive,
            // so a Value element does not match.
            const string valueElementName = "value";
            var result = source.Element(valueElementName);
            if (result == null) {
                throw new ApplicationException(string.Format("The source XElement does not contain an element called '{0}'.", valueElementName));
            }
            return result;
        }

        /// <summary>
        /// Named like the XDocument.Root property but called with parentheses; it returns that
        /// property's element, or throws when the document has none, as in an XDocument built
        /// empty.
        /// </summary>
        public static XElement Root(this XDocument source) {
            XElement result = source.Root;
            if (result == null) {
                throw new ApplicationException("The source XDocument does not contain a Root.");
            }
            return result;
        }

        public static string NameWithoutExtension(this FileInfo fileInfo) {
            return Path.GetFileNameWithoutExtension(fileInfo.FullName);
        }

        /// <summary>
        /// ICollection.Remove removes one matching occurrence per call, so an item listed twice in
        /// items removes two occurrences; items not present are ignored.
        /// </summary>
        public static void RemoveMany<T>(this ICollection<T> source, IEnumerable<T> items) {
            foreach (var item in items) {
                source.Remove(item);
            }
        }

        public static string[] Split(this string ToSplit, char seperator) {
            return ToSplit.Split(new[] { seperator });
        }

        public static string ToCsvString(this IEnumerable<string> stringCollection) {
            // Appends ", " after every item, then drops the last two characters. Example: a, b
            // gives "a, b, " and then "a, b"; an empty input stays an empty string.
            var result = stringCollection.Aggregate(string.Empty, (current, s) => current + s + ", ");
            if (result.Length >= 2) {
                result = result.Substring(0, result.Length - 2);
            }
            return result;
        }

        /// <summary>
        /// Formats with two decimals in the current culture, so 2.5 becomes 2.50 and an int 3
        /// becomes 3.00; under some cultures the separator is a comma.
        /// </summary>
        public static string ToDeltaEString(this double source) {
            return string.Format("{0:0.00}", source);
        }

        public static string ToDeltaEString(this float source) {
            return string.Format("{0:0.00}", source);
        }

        public static string ToDeltaEString(this int source) {
            return string.Format("{0:0.00}", source);
        }
    }
}
