/*
 * Builds the XML "MenuOption" element (ID "6", Name "Base") that tells formulation which base to
 * use. When automatic base selection is off, UserSelected is "true" and the element holds one
 * Option for the chosen base. When it is on, UserSelected is "false" and the element holds one
 * Option per available base. Each Option carries the base's name, display name, calibration set
 * ID, prefill and overfill percentages, and white and top-off colorant IDs. Only Base803 instances
 * are accepted; a base of any other type ends the call with an ArgumentException.
 */
using System;
using System.Xml.Linq;
using SoldaTix.Formulation;
using SoldaTix.Paint;
using System.Collections.Generic;

namespace EvreRo.Formulation
{
    public class FormulatorHelper803 : IFormulatorHelper803
    {
        public XElement CreateBaseElement(IBaseSelection baseSelection, IEnumerable<IBase> availableBases)
        {
            // The AutoBaseSelect flag alone decides between describing the single selected base
            // and listing every available base.
            if (!baseSelection.AutoBaseSelect)
            {
                return CreateSpecifiedBaseElement(baseSelection);
            }
            else
            {
                return Create803AutoBaseSelectElement(availableBases);
            }
        }

        private static XElement Create803AutoBaseSelectElement(IEnumerable<IBase> availableBases)
        {
            var menuOption = new XElement("MenuOption");
            menuOption.SetAttributeValue("ID", "6");
            menuOption.SetAttributeValue("UserSelected", "false");

            var menuName = new XElement("Name") {Value = "Base"};
            menuOption.Add(menuName);

            // An empty sequence yields a menu holding only its Name child. The first base that is
            // not a Base803 throws, and the partly built element is dropped with it.
            foreach (var base803Raw in availableBases)
            {
                var base803 = base803Raw as Base803;
                if (base803 == null)
                {
                    throw new ArgumentException("All available bases must be of Base803 type");
                }

                var option = Create803BaseOptionElement(base803);
                menuOption.Add(option);
            }

            return menuOption;
        }

        private static XElement CreateSpecifiedBaseElement(IBaseSelection baseSelection)
        {
            // CreateBaseElement only calls this with AutoBaseSelect false; the check keeps any
            // other caller from passing an automatic selection.
            if (baseSelection.AutoBaseSelect)
            {
                throw new ArgumentException("AutoBase select not supported");
            }

            var menuOption = new XElement("MenuOption");
            menuOption.SetAttributeValue("ID", "6");

            // The as cast yields null both for a missing base and for a base of another type, and
            // both reach the ArgumentException below.
            var base803 = baseSelection.Base as Base803;

            if (base803 != null)
            {
                menuOption.SetAttributeValue("UserSelected", "true");
                menuOption.Add(new XElement("Name") {Value = "Base"});
                menuOption.Add(Create803BaseOptionElement(base803));
            }
            else
            {
                throw new ArgumentException("The Base Selection must be a Base803 type");
            }

            return menuOption;
        }

        private static XElement Create803BaseOptionElement(Base803 base803)
        {
            var option = new XElement("Option");
            // XElement.SetElementValue adds no child element when the value is null, so a base
            // property that is null simply leaves its element out of the Option.
            option.SetElementValue("value", base803.Name);
            option.SetElementValue("RetailName", base803.DisplayName);
            option.SetElementValue("CalSetID", base803.CalsetID);
            option.SetElementValue("PrefillPercent", base803.PrefillPct);
            option.SetElementValue("OverfillPercent", base803.CanOverfillPct);
            option.SetElementValue("WhiteColorantID", base803.WhiteColorantID);
            option.SetElementValue("TopoffColorantID", base803.TopoffColorantID);

            return option;
        }
    }
}
