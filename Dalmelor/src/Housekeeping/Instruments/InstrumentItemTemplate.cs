/*
 * Converts between instrument types and the name-and-image templates shown for them, in both
 * directions. InstrumentItemTemplate is a fixed value pair, and its Equals compares name and image
 * path by value, so two templates created separately for the same type are equal. Create hands out
 * a template for a given type. CreateInstrumentType reads only the display name of a template to
 * get the type back, so that name is the sole key of the round trip. The None entry uses localized
 * text, which the reverse mapping handles in its default branch.
 */
using InstrumentDrivers;
using System;

namespace Dalmelor.Housekeeping.Instruments
{
    /// <summary>
    /// Pairs a display name with an image URI; equality and hash use both values.
    /// </summary>
    public class InstrumentItemTemplate : IInstrumentItemTemplate
    {
        /// <summary>
        /// Neither argument is checked; a null name passed to CreateInstrumentType reaches its
        /// default branch, and calling Equals on it there throws NullReferenceException.
        /// </summary>
        public InstrumentItemTemplate(string deviceName, string imagePath)
        {
            UserDeviceName = deviceName;
            ImagePath = imagePath;
        }

        /// <summary>
        /// object.Equals treats two nulls as equal and a single null as unequal, so templates built
        /// from the same arguments match even when a value is null.
        /// </summary>
        public bool Equals(InstrumentItemTemplate other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return object.Equals(other.UserDeviceName, this.UserDeviceName) && object.Equals(other.ImagePath, this.ImagePath);
        }

        /// <summary>
        /// Only objects whose runtime type is exactly InstrumentItemTemplate can be equal, so a
        /// derived instance never equals one of these even with the same name and path.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != typeof(InstrumentItemTemplate)) return false;
            return Equals((InstrumentItemTemplate)obj);
        }

        public override int GetHashCode()
        {
            // Null parts hash as 0; the 397 multiplier keeps swapped name and path values from
            // colliding.
            return ((UserDeviceName != null ? UserDeviceName.GetHashCode() : 0) * 397) ^ (ImagePath != null ? ImagePath.GetHashCode() : 0);
        }

        /// <summary>
        /// With private setters the values are fixed once the constructor has run, so the hash code
        /// stays stable while a template is held in a hash set or used as a dictionary key.
        /// </summary>
        public string UserDeviceName { get; private set; }
        public string ImagePath { get; private set; }
    }

    /// <summary>
    /// Both methods are virtual, so a derived factory can change or add mappings, keeping Create
    /// and CreateInstrumentType in step.
    /// </summary>
    public class InstrumentItemTemplateFactory
    {
        /// <summary>
        /// Localized text for "no instrument"; a static field, so it keeps the language in effect
        /// when the class is first used.
        /// </summary>
        public static string NoneInstrument = global::Dalmelor.Properties.Strings.None;

        /// <summary>
        /// Each call returns a new template, and since equality is by value, repeated calls for one
        /// type give equal objects. Display names need not match enum names: VS205 is shown as
        /// "iVue", MR552 as "552" and Ci6x as "Ci61/Ci62/Ci64".
        /// </summary>
        public virtual IInstrumentItemTemplate Create(InstrumentType instrumentType)
        {
            switch (instrumentType)
            {
                case InstrumentType.CA22:
                    return new InstrumentItemTemplate("CA22", "pack://application:,,,/Dalmelor;component/Images/Calibration/CA22/CA22.png");
                case InstrumentType.CF57:
                    return new InstrumentItemTemplate("CF57", "pack://application:,,,/Dalmelor;component/Images/Calibration/CF57/CF57.png");
                case InstrumentType.CFS57:
                    return new InstrumentItemTemplate("CFS57", "pack://application:,,,/Dalmelor;component/Images/Calibration/CFS57/CFS57.png");
                case InstrumentType.Ci4x00:
                    return new InstrumentItemTemplate("Ci4100/Ci4200", "pack://application:,,,/Dalmelor;component/Images/Calibration/CI4X00/CI4X00.png");
                case InstrumentType.Ci5x:
                    return new InstrumentItemTemplate("Ci51/Ci52", "pack://application:,,,/Dalmelor;component/Images/Calibration/CI5X/CI5X.png");
                case InstrumentType.Ci6x:
                    return new InstrumentItemTemplate("Ci61/Ci62/Ci64", "pack://application:,,,/Dalmelor;component/Images/Calibration/CI6X/CI6X.png");
                case InstrumentType.MR552:
                    return new InstrumentItemTemplate("552", "pack://application:,,,/Dalmelor;component/Images/Calibration/MR552/MR552.png");
                // Unlike the other cases, the name here comes from the localized NoneInstrument
                // field rather than fixed text.
                case InstrumentType.None:
                    return new InstrumentItemTemplate(NoneInstrument, "pack://application:,,,/Dalmelor;component/Images/NONE.png");
                case InstrumentType.RM400:
                    return new InstrumentItemTemplate("RM400", "pack://application:,,,/Dalmelor;component/Images/Calibration/RM400/RM400.png");
                case InstrumentType.RM425:
                    return new InstrumentItemTemplate("RM425", "pack://application:,,,/Dalmelor;component/Images/Calibration/RM425/RM425.png");
                case InstrumentType.RM61:
                    return new InstrumentItemTemplate("RM61", "pack://application:,,,/Dalmelor;component/Images/Calibration/RM61/RM61.png");
                case InstrumentType.VS205:
                    return new InstrumentItemTemplate("iVue", "pack://application:,,,/Dalmelor;component/Images/Calibration/VS205/VS205.png");
                case InstrumentType.Virtual:
                    return new InstrumentItemTemplate("Virtual", "pack://application:,,,/Dalmelor;component/Images/Virtual.png");
                case InstrumentType.EyeOne:
                    return new InstrumentItemTemplate("EyeOne", "pack://application:,,,/Dalmelor;component/Images/i1.png");
                case InstrumentType.VirtualSP:
                    return new InstrumentItemTemplate("VirtualSP", "pack://application:,,,/Dalmelor;component/Images/VIRTUALSP-ColorMatch.png");
                case InstrumentType.SP52:
                    return new InstrumentItemTemplate("SP52", "pack://application:,,,/Dalmelor;component/Images/SP52-ColorMatch.png");
                case InstrumentType.SP6x:
                    return new InstrumentItemTemplate("SP6x", "pack://application:,,,/Dalmelor;component/Images/SP6X-ColorMatch.png");
                case InstrumentType.VS3100:
                    return new InstrumentItemTemplate("VS3100", "pack://application:,,,/Dalmelor;component/Images/VS3100-ColorMatch.png");
                case InstrumentType.MimeNex:
                    return new InstrumentItemTemplate("MimeNex", "pack://application:,,,/Dalmelor;component/Images/MIMENEX-ColorMatch.png");
                default:
                    // Instrument types without a case here throw, so a new type needs entries in
                    // both methods.
                    throw new ApplicationException(string.Format("The device [{0}] is not a known device", instrumentType));
            }
        }

        /// <summary>
        /// The image path is ignored, so ("iVue", any path) yields VS205. The order of cases
        /// differs from Create, which does not matter because a switch on strings matches by exact
        /// value.
        /// </summary>
        public virtual InstrumentType CreateInstrumentType(IInstrumentItemTemplate instrumentItem)
        {
            // Matches the display names given out by Create; each case here must match Create's
            // text exactly, or the round trip throws.
            switch (instrumentItem.UserDeviceName)
            {
                case "CA22":
                    return InstrumentType.CA22;
                case "CF57":
                    return InstrumentType.CF57;
                case "CFS57":
                    return InstrumentType.CFS57;
                case "Ci4100/Ci4200":
                    return InstrumentType.Ci4x00;
                case "Ci51/Ci52":
                    return InstrumentType.Ci5x;
                case "Ci61/Ci62/Ci64":
                    return InstrumentType.Ci6x;
                case "RM400":
                    return InstrumentType.RM400;
                case "RM425":
                    return InstrumentType.RM425;
                case "RM61":
                    return InstrumentType.RM61;
                case "iVue":
                    return InstrumentType.VS205;
                case "Virtual":
                    return InstrumentType.Virtual;
                case "EyeOne":
                    return InstrumentType.EyeOne;
                case "552":
                    return InstrumentType.MR552;
                case "VirtualSP":
                    return InstrumentType.VirtualSP;
                case "SP52":
                    return InstrumentType.SP52;
                case "SP6x":
                    return InstrumentType.SP6x;
                case "VS3100":
                    return InstrumentType.VS3100;
                case "MimeNex":
                    return InstrumentType.MimeNex;
                default:
                    // Accepts both the literal "None" and the localized text, so a name saved
                    // under another language still maps to NONE.
                    if (instrumentItem.UserDeviceName.Equals("None") || instrumentItem.UserDeviceName.Equals(NoneInstrument))
                    {
                        return InstrumentType.None;
                    }
                    // Matching is ordinal and case-sensitive, so a name such as "ca22" or "Ci4100"
                    // on its own is not recognized and ends here.
                    throw new ApplicationException(string.Format("The device [{0}] is not a known device", instrumentItem.UserDeviceName));
            }
        }
    }
}
