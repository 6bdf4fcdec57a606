/*
 * Looks up sheen and gloss data in an XML menu document by walking a list of selections down from
 * the first Path element under the root. Each selection chooses the first child element whose name
 * attribute equals it exactly. Sheen lookups take all children of the node the full walk reaches
 * and compare the Gloss values in their SpecialData. Gloss lookups stop at the first node along
 * the walk that has its own SpecialData/Gloss and pick the Gloss whose Angle attribute matches.
 * Numbers are parsed with en-US rules whatever the machine culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using SoldaTix.Utility;

namespace SoldaTix.Paint
{
    public class SpecialMenuData
    {
        private readonly XDocument _xDocument;
        private static readonly CultureInfo ParseCulture = new CultureInfo("en-US");

        public SpecialMenuData(XDocument xDocument)
        {
            _xDocument = xDocument;
        }

        /// <summary>
        /// Leaves the document null; PathElement dereferences it, so the lookups defined here need
        /// the public constructor.
        /// </summary>
        protected SpecialMenuData()
        { }

        /// <summary>
        /// Looks only at the first child of the resolved node and returns true when that child's
        /// first SpecialData has at least one Gloss element. Returns false when the walk fails or
        /// any of these steps finds nothing.
        /// </summary>
        public virtual bool IsGlossDataAvailableForSelections(List<string> selections)
        {
            var optionElements = GetSheenNodes(selections);
            if (optionElements == null)
                return false;

            List<XElement> sheens = optionElements.ToList();
            if (!sheens.Any())
            {
                return false;
            }

            var firstSheen = sheens.First();

            if (firstSheen != null)
            {
                var sheenDataElements = (from sheenElement in firstSheen.Elements("SpecialData") select sheenElement).ToList();
                if (!sheenDataElements.Any())
                {
                    return false;
                }

                var firstSpecialDataElement = sheenDataElements.First();
                return (firstSpecialDataElement != null && (from sheenElement in firstSpecialDataElement.Elements("Gloss") select sheenElement).FirstOrDefault() != null);
            }
            return false;
        }

        public virtual string GetSheenSelection(List<string> selections, double measuredGloss)
        {
            var highSheenName = "";
            var highDeltaSheen = double.MaxValue;
            var sheenOptions = GetSheenNodes(selections);
            if (sheenOptions == null)
                return null;
            foreach (var currentResult in sheenOptions)
            {
                var specialData = (from element in currentResult.Elements("SpecialData") select element).FirstOrDefault();

                if (specialData != null)
                {
                    var sheenValue =
                        (from element in specialData.Elements("Gloss")
                         select element).FirstOrDefault();

                    if (sheenValue != null
                        && !string.IsNullOrEmpty(sheenValue.Value)
                        && !sheenValue.Value.ToLower().Equals("none"))
                    {
                        var currentDelta = Math.Abs(Convert.ToDouble(sheenValue.Value, ParseCulture) - measuredGloss);
                        if (currentDelta < highDeltaSheen)
                        {
                            highDeltaSheen = currentDelta;
                            highSheenName = (string)currentResult.Attribute("name");
                        }
                    }
                }

            }
            return highSheenName;
        }

        /// <summary>
        /// Checks for gloss data after each step, so it answers from the shallowest matching node
        /// even if selections remain. The Path element itself is never checked, and an empty
        /// selection list yields null.
        /// </summary>
        public virtual string GetGlossSelection(IList<string> selections, float instrumentAngle)
        {
            var nextOption = PathElement.FirstOrDefault();
            if (nextOption == null)
            {
                return null;
            }
            foreach (var selection in selections)
            {
                nextOption = GetOptionElementFor(nextOption, selection);
                if (nextOption == null)
                {
                    return null;
                }
                if (HasDirectChildGlossElement(nextOption))
                {
                    return GetGlossValueFor(nextOption, instrumentAngle);
                }
            }
            return null;
        }

        private static string GetGlossValueFor(XContainer currentElement, float angle)
        {
            var glossElement = GetGlossElementFor(currentElement, angle);
            return glossElement != null ? glossElement.Value : null;
        }

        private static bool HasDirectChildGlossElement(XElement currentElement)
        {
            if (currentElement.HasChildElement("SpecialData") && currentElement.Element("SpecialData").HasChildElement("Gloss"))
            {
                return true;
            }
            return false;
        }

        private static XElement GetGlossElementFor(XContainer currentElement, float angle)
        {
            var glossSpecialDataElement = currentElement.Element("SpecialData");
            if (glossSpecialDataElement != null)
            {
                var glossElements = glossSpecialDataElement.Elements("Gloss").ToList();
                if (glossElements.Any())
                {
                    return glossElements.FirstOrDefault(g => HasMatchingAngleAttribute(g, angle));
                }
            }
            return null;
        }

        /// <summary>
        /// Accepts an Angle within 0.01 of the requested one, so 60.005 matches 60 but 60.5 does
        /// not; a missing or unparsable attribute never matches.
        /// </summary>
        private static bool HasMatchingAngleAttribute(XElement glossElement, float desiredAngle)
        {
            var angleAttribute = glossElement.Attribute("Angle");
            float actualAngle;
            return (angleAttribute != null
                 && float.TryParse(angleAttribute.Value, NumberStyles.Float | NumberStyles.AllowThousands, ParseCulture, out actualAngle)
                 && (Math.Abs(desiredAngle - actualAngle) < 0.01));
        }

        private static XElement GetOptionElementFor(XContainer currentOption, string selection)
        {
            return currentOption
                .Elements()
                .FirstOrDefault(a =>
                {
                    var nameAttribute = a.Attribute("name");
                    return nameAttribute != null && nameAttribute.Value == selection;
                });
        }

        /// <summary>
        /// Throws ApplicationException when the document has no root; callers use only the first
        /// Path element.
        /// </summary>
        private IEnumerable<XElement> PathElement
        {
            get
            {
                var rootElement = _xDocument.Root;
                if (rootElement != null)
                {
                    return from element in rootElement.Elements("Path") select element;
                }
                throw new ApplicationException("MenuSpecialData.xml is not in a valid format");
            }
        }

        /// <summary>
        /// With an empty selection list this returns the Path element's own children, and the
        /// result includes every child element whatever its name.
        /// </summary>
        private IEnumerable<XElement> GetSheenNodes(ICollection<string> selections)
        {
            var nextOption = PathElement.FirstOrDefault();

            if (nextOption == null)
            {
                return null;
            }

            foreach (var selection in selections)
            {
                nextOption = GetOptionElementFor(nextOption, selection);
                if (nextOption == null)
                {
                    return null;
                }
            }

            return nextOption.Elements();
        }
    }
}
