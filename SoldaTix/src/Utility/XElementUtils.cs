/*
 * Extension methods that read and write LINQ to XML elements. The Child* readers find the first
 * direct child with the given name through GetChildValue and pass its text to a StringUtils
 * converter. The *Value readers convert the element's own text the same way. The Add* methods
 * append a new attribute or child element.
 */
using System.Xml.Linq;

namespace SoldaTix.Utility
{
    /// <summary>
    /// XElement readers, callable as XElementUtils.X(element, ...) or element.X(...). A missing
    /// child or attribute reads as null; numbers go through StringUtils, so text that does not
    /// parse throws InvalidCastException.
    /// </summary>
    public static class XElementUtils
    {
        public static string GetChildValue(this XElement element, XName childName)
        {
            // Element returns only the first direct child of that name and never searches deeper
            // descendants.
            XElement child = element.Element(childName);
            // Value joins the text of the child and all its descendants, so a child with nested
            // elements reads as their combined text.
            return child == null ? null : child.Value;
        }

        public static string GetAttributeValue(this XElement element, XName attributeName)
        {
            XAttribute attribute = element.Attribute(attributeName);
            return attribute == null ? null : attribute.Value;
        }

        public static double ChildDoubleEnglish(this XElement element, XName childName)
        {
            // The English readers differ from ChildDouble, IntValue and the like only in which
            // StringUtils converter they call.
            return StringUtils.ToDoubleEnglish(element.GetChildValue(childName));
        }

        public static float ChildFloatEnglish(this XElement element, XName childName)
        {
            return StringUtils.ToFloatEnglish(element.GetChildValue(childName));
        }

        public static double ChildDouble(this XElement element, XName childName)
        {
            return StringUtils.ToDouble(element.GetChildValue(childName));
        }

        public static void AddAttribute(this XElement element, XName attributeName, object value)
        {
            // XAttribute's constructor throws on a null value, and Add throws
            // InvalidOperationException when the element already has an attribute of this name.
            element.Add(new XAttribute(attributeName, value));
        }

        public static void AddChildValue(this XElement element, XName childName, object value)
        {
            // Unlike AddAttribute, a second child of the same name is added beside the first, and
            // a null value gives an empty element.
            element.Add(new XElement(childName, value));
        }

        public static int ChildInt(this XElement element, XName childName)
        {
            return StringUtils.ToInt(element.GetChildValue(childName));
        }

        public static double DoubleValue(this XElement element)
        {
            return StringUtils.ToDouble(element.Value);
        }

        public static int IntValue(this XElement element)
        {
            return StringUtils.ToInt(element.Value);
        }

        public static double DoubleValueEnglish(this XElement element)
        {
            return StringUtils.ToDoubleEnglish(element.Value);
        }

        public static float FloatValueEnglish(this XElement element)
        {
            return StringUtils.ToFloatEnglish(element.Value);
        }
    }
}
