/*
 * Builds an XML description of a label (a paint formula, a color harmony, a printer test page or
 * free custom text) and sends it to a Dymo label printer. Each public print method puts together a
 * root element from a Strings block of captions, display data and a PrintOptions block. It then
 * calls PrintUsingStrings, which loads a label template file through the static Dymo.Printer API
 * and passes the XML string to a new DymoEL60. The template path comes from the printer settings.
 * Lookups against the customer file go through ICustomerFileInfo and are skipped for an empty
 * Guid.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using log4net;
using Dymo;
using MR_PRINTERLib;
using SoldaTix;
using SoldaTix.Formulation;
using SoldaTix.Utility;
using EvreRo.Properties;

namespace EvreRo.Printer
{
    /// <summary>
    /// Turns formula and color data into the XML that the Dymo printer component prints. It holds
    /// no per-call state beyond its three injected helpers, so each print call builds its document
    /// from scratch.
    /// </summary>
    public class Printer
    {
        /// <summary>
        /// Answers customer, job, color, formula code and notes lookups by Guid. It is consulted
        /// only when the Guid is not Guid.Empty.
        /// </summary>
        private readonly ICustomerFileInfo _customerFileInfo;
        /// <summary>
        /// Supplies the LabelFormat value written into both PrintOptions variants.
        /// </summary>
        private readonly ILabelTemplateUtility _labelTemplateUtility;
        /// <summary>
        /// Supplies the label templates directory and the path joining used by LoadCurrentTemplate.
        /// </summary>
        private readonly IFileUtils _fileUtils;

        /// <summary>
        /// Stores the collaborators as given; no null checks are made here, so a null helper fails
        /// only when a print path first uses it.
        /// </summary>
        public Printer(ICustomerFileInfo customerFileInfo, ILabelTemplateUtility labelTemplateUtility,
            IFileUtils fileUtils)
        {
            _customerFileInfo = customerFileInfo;
            _labelTemplateUtility = labelTemplateUtility;
            _fileUtils = fileUtils;
        }

        /// <summary>
        /// Uses new LabelTemplateUtility and FileUtils instances, so only the customer file source
        /// has to be supplied.
        /// </summary>
        public Printer(ICustomerFileInfo customerFileInfo)
            : this(customerFileInfo, new LabelTemplateUtility(), new FileUtils())
        {
        }

        /// <summary>
        /// Leaves all three fields null. A subclass using this constructor can replace only the two
        /// virtual print methods; PrintTestLabel and PrintCustomLabel still go through
        /// LoadCurrentTemplate and _fileUtils.
        /// </summary>
        protected Printer()
        {
        }

        /// <summary>
        /// Unlike PrintLabel, the root element is DisplayData rather than FormulaInfo, and the
        /// Strings block is appended last instead of first. Printing forces the landscape variant
        /// of the template. An empty accentColors sequence yields an empty ColorHarmony element
        /// rather than an error.
        /// </summary>
        public virtual void PrintColorHarmonyLabel(IColorCollectionItem referenceColor, string accentFandeckName,
            string accentDescription, IEnumerable<AccentColor> accentColors, short numLabels,
            IPrinterSettings printerSettings)
        {
            var printerXml = new XDocument();
            // Starts from a DisplayData whose color fields come from the reference color, while
            // the product, base, barcode, can size and illuminant slots are left empty.
            var displayData = GetColorHarmonyDisplayData(referenceColor);
            var colorHarmony = new XElement("ColorHarmony");

            foreach (var accentColor in accentColors)
            {
                colorHarmony.Add(CreateAccentColorElement(accentColor));
            }

            displayData.Add(colorHarmony);
            // SetElementValue removes the child when given null, so a null description or fandeck
            // name leaves that element out instead of writing an empty one.
            displayData.SetElementValue("AccentDescription", accentDescription);
            displayData.SetElementValue("AccentFandeck", accentFandeckName);
            // Building these options already loads the landscape template once to measure it,
            // before PrintUsingStrings loads it again.
            displayData.Add(GetColorHarmonyPrintOptions(printerSettings, numLabels));
            displayData.Add(CreateStringsElement());
            printerXml.Add(displayData);
            PrintUsingStrings(printerXml.ToString(), printerSettings, true);
        }

        /// <summary>
        /// Produces a FormulaInfo root holding one Formula with ID 0, which carries the can size
        /// with its pigments and the display data. The delimiters, print options and three
        /// customer-file text fields follow. Printing uses the template without forcing landscape.
        /// </summary>
        public virtual void PrintLabel(IFormulaColorItem formulaColorItem, short numLabels, IPrinterSettings printerSettings)
        {
            var printerXml = new XDocument();
            var formulaInfo = new XElement("FormulaInfo");
            formulaInfo.Add(CreateStringsElement());
            // Edit is set to the fixed value "f" on every formula label.
            formulaInfo.SetAttributeValue("Edit", "f");
            var formula = new XElement("Formula");
            formula.SetAttributeValue("ID", "0");
            formulaInfo.Add(formula);
            formula.Add(
                GetCanSizes(formulaColorItem));
            formula.Add(GetDisplayData(formulaColorItem));
            // Delimiters describe the four amount levels (major to sub-sub-minor) that match the
            // MajorAmount to SubSubMinorAmount values written for each pigment.
            formulaInfo.Add(GetDelimiters(formulaColorItem.Delimiters));
            formulaInfo.Add(
                GetPrintOptions(printerSettings, numLabels, formulaColorItem.CustomerFileCustomerID));
            // JobID, ColorID and Notes each become an empty element when the formula has no
            // customer-file ID, because the lookups return "" rather than null.
            formulaInfo.SetElementValue("JobID", GetJobDescription(formulaColorItem.CustomerFileFormulaID));
            formulaInfo.SetElementValue("ColorID", GetColorDescription(formulaColorItem.CustomerFileFormulaID));
            formulaInfo.SetElementValue("Notes", GetFormulaNotes(formulaColorItem.CustomerFileFormulaID));
            printerXml.Add(formulaInfo);
            PrintUsingStrings(printerXml.ToString(), printerSettings, false);
        }

        /// <summary>
        /// Writes fixed LabelSize HK_Rounded and LabelFormat Custom instead of measuring the loaded
        /// template, and marks the options with a Test attribute and the version string. It is
        /// printed with the landscape variant forced.
        /// </summary>
        public void PrintTestLabel(IPrinterSettings printerSettings, string version, string printer,
            string printerTestPage)
        {
            var printerXml = new XDocument();
            var formulaInfo = new XElement("FormulaInfo");
            formulaInfo.Add(CreateStringsElement());
            var printOptions = new XElement("PrintOptions");
            printOptions.AddAttribute("Test", "True");
            printOptions.AddAttribute("SWV", version);
            printOptions.AddChildValue("Printer", printer);
            printOptions.AddChildValue("LabelSize", "HK_Rounded");
            printOptions.AddChildValue("LabelFormat", "Custom");
            printOptions.AddChildValue("Text", printerTestPage);
            formulaInfo.Add(printOptions);
            printerXml.Add(formulaInfo);
            PrintUsingStrings(printerXml.ToString(), printerSettings, true);
        }

        /// <summary>
        /// The only print method that validates its arguments: null text or settings throws
        /// ArgumentNullException, and a quantity below 1 throws ArgumentException. The language is
        /// fixed to English rather than taken from the settings.
        /// </summary>
        public void PrintCustomLabel(string customLabelText, short numLabels, IPrinterSettings printerSettings)
        {
            if (customLabelText == null) throw new ArgumentNullException("customLabelText");
            if (printerSettings == null) throw new ArgumentNullException("printerSettings");
            if (numLabels < 1) throw new ArgumentException("numLabels");
            var printerXml = new XDocument();
            var formulaInfo = new XElement("FormulaInfo");
            printerXml.Add(formulaInfo);
            formulaInfo.Add(CreateStringsElement());
            var printOptions = new XElement("PrintOptions");
            // GetTemplateSize loads the non-landscape template to measure it, while the later
            // PrintUsingStrings call loads the landscape-forced template; for a Custom template
            // type both resolve to the same description.
            printOptions.SetElementValue("LabelSize", GetTemplateSize(printerSettings));
            printOptions.SetElementValue("CustomTitle", printerSettings.CustomLabelTitle);
            printOptions.SetElementValue("Language", "English");
            printOptions.SetElementValue("LabelFormat", "Custom");
            printOptions.SetElementValue("Printer", printerSettings.Printer);
            printOptions.SetElementValue("Quantity", numLabels);
            // Unlike GetPrintOptions, this writes the path with the "en\\" folder prefix (or the
            // raw custom description) as the LabelTemplate value.
            var labelTemplate = GetLabelTemplateCultureSpecificLocation(printerSettings, false);
            Log.Info(string.Format("culture Label template = {0}", labelTemplate));
            printOptions.SetElementValue("LabelTemplate", labelTemplate);
            formulaInfo.Add(printOptions);
            formulaInfo.SetElementValue("Text", customLabelText);
            var dymoInstance = new DymoEL60();
            dymoInstance.GetSupportedFormats();
            PrintUsingStrings(printerXml.ToString(), printerSettings, true);
        }

        /// <summary>
        /// The template must be loaded first: LoadCurrentTemplate throws if the file cannot be
        /// read, so nothing is sent to the printer in that case.
        /// </summary>
        private void PrintUsingStrings(string printerXML, IPrinterSettings printerSettings, bool forceLandscape)
        {
            LoadCurrentTemplate(printerSettings, forceLandscape);
            DymoEL60 dymoPrinter = new DymoEL60();
            dymoPrinter.PrintUsingStrings(printerXML);
        }

        /// <summary>
        /// Resolves the template relative to the configured templates directory. For example, a
        /// non-custom template named N becomes LabelTemplatesDirectory combined with "en\\N". A
        /// custom template becomes LabelTemplatesDirectory combined with its description. A
        /// BOOL.False result from ReadLabelFile is turned into an Exception that names the full
        /// path.
        /// </summary>
        private void LoadCurrentTemplate(IPrinterSettings printerSettings, bool forceLandscape)
        {
            var labelTemplate = _fileUtils.PathCombine(_fileUtils.LabelTemplatesDirectory,
                GetLabelTemplateCultureSpecificLocation(printerSettings, forceLandscape));
            Log.Info(string.Format("Current Template = {0}", labelTemplate));

            if (Dymo.Printer.ReadLabelFile(labelTemplate) == Dymo.Printer.BOOL.False)
            {
                throw new Exception(string.Format("The label template [{0}] could not be loaded", labelTemplate));
            }
        }

        /// <summary>
        /// For Custom templates the user's description is itself the relative path, and
        /// forceLandscape is ignored. For every other type the folder is always "en", whatever the
        /// current culture.
        /// </summary>
        private static string GetLabelTemplateCultureSpecificLocation(IPrinterSettings printerSettings, bool forceLandscape)
        {
            if (printerSettings.LabelTemplateType == ELabelTemplateType.Custom)
            {
                Log.Info(string.Format("Using custom label with description: {0}", printerSettings.LabelTemplateDescription));
                return printerSettings.LabelTemplateDescription;
            }
            return "en\\" + GetLabelTemplate(printerSettings, forceLandscape);
        }

        private static string GetLabelTemplate(IPrinterSettings printerSettings, bool forceLandscape)
        {
            // forceLandscape selects the landscape counterpart of the configured type instead of
            // the type itself.
            return forceLandscape ? GetLabelTemplateForceToLandscape(printerSettings) : GetEnglishLabelTemplateName(printerSettings);
        }

        private static string GetEnglishLabelTemplateName(IPrinterSettings printerSettings)
        {
            return LabelTemplateTypeFactory.GetEnglishLabelTemplateName(printerSettings.LabelTemplateType, printerSettings.LabelTemplateDescription);
        }

        private static string GetLabelTemplateForceToLandscape(IPrinterSettings printerSettings)
        {
            // The description is passed as null here, so the landscape variant is resolved from
            // the mapped type alone and any custom description is dropped.
            return LabelTemplateTypeFactory.GetEnglishLabelTemplateName(LabelTemplateTypeFactory.GetLabelTemplateForceToLandscape(printerSettings.LabelTemplateType), null);
        }

        /// <summary>
        /// Emits a single CanSize marked default="TRUE" with one Pigment child per entry in
        /// PigmentQuantityList; an empty list gives a CanSize with no pigments. AmountString and
        /// VolumeString both carry the same FormulaString value.
        /// </summary>
        private static XElement GetCanSizes(IFormulaColorItem formulaColorItem)
        {
            var canSize = new XElement("CanSize");
            canSize.SetAttributeValue("default", "TRUE");
            canSize.SetElementValue("Name", formulaColorItem.CanSize);
            canSize.SetElementValue("Volume", formulaColorItem.CanVolume);
            canSize.SetElementValue("Base", formulaColorItem.BaseDisplayName);
            canSize.SetElementValue("FormulaCost", formulaColorItem.FormulaCost);
            foreach (var pigmentQuantity in formulaColorItem.PigmentQuantityList)
            {
                var pigment = new XElement("Pigment");
                pigment.SetAttributeValue("ID", pigmentQuantity.PigmentName);
                pigment.SetElementValue("RGB", pigmentQuantity.ARGB);
                pigment.SetElementValue("AmountString", pigmentQuantity.FormulaString);
                pigment.SetElementValue("VolumeString", pigmentQuantity.FormulaString);
                pigment.SetElementValue("Amount", pigmentQuantity.Amount);
                pigment.SetElementValue("MajorAmount", pigmentQuantity.MajorAmount);
                pigment.SetElementValue("MinorAmount", pigmentQuantity.MinorAmount);
                pigment.SetElementValue("SubMinorAmount", pigmentQuantity.SubMinorAmount);
                pigment.SetElementValue("SubSubMinorAmount", pigmentQuantity.SubSubMinorAmount);
                canSize.Add(pigment);
            }
            return canSize;
        }

        /// <summary>
        /// The first Product joins options 1 to 3 with slashes using the current culture. A null
        /// option formats as an empty string, so options "A", null, "C" give "A//C".
        /// </summary>
        private XElement GetDisplayData(IFormulaColorItem formulaColorItem)
        {
            var displayData = new XElement("DisplayData");
            displayData.SetElementValue("ColorName",
                formulaColorItem.ColorCollectionItem.Name);
            displayData.SetElementValue("ColorNumber", formulaColorItem.ColorCollectionItem.Number);
            displayData.SetElementValue("ColorSource",
                formulaColorItem.ColorCollectionItem.ColorCollection);
            displayData.SetElementValue("PurchaseCode", GetFormulaCode(formulaColorItem.CustomerFileFormulaID));
            // PaintSource falls back to the color collection when the color has no paint database.
            displayData.SetElementValue("PaintSource",
                formulaColorItem.ColorCollectionItem.PaintDatabase ??
                formulaColorItem.ColorCollectionItem.ColorCollection);
            var product = new XElement("Product");
            product.SetAttributeValue("ID", "0");
            product.SetValue(string.Format(CultureInfo.CurrentCulture, "{0}/{1}/{2}",
                formulaColorItem.Option1Value,
                formulaColorItem.Option2Value, formulaColorItem.Option3Value));
            displayData.Add(product);
            // Product ID 1 appears only when Option4Value is non-null, while products 0 and 2 are
            // always written, ID 2 with empty text.
            if (formulaColorItem.Option4Value != null)
            {
                product = new XElement("Product");
                product.SetAttributeValue("ID", "1");
                product.SetValue(formulaColorItem.Option4Value);
                displayData.Add(product);
            }
            product = new XElement("Product");
            product.SetAttributeValue("ID", "2");
            product.SetValue("");
            displayData.Add(product);
            displayData.SetElementValue("BaseName", formulaColorItem.BaseDisplayName);
            displayData.SetElementValue("CanSize", formulaColorItem.CanSize);
            displayData.SetElementValue("Illuminant", GetIlluminantForFormula(formulaColorItem));
            return displayData;
        }

        /// <summary>
        /// Returns "" when there is no formulation info or when ColorantFile is exactly the empty
        /// string. A null ColorantFile still reaches the switch. Illuminant A maps to Incandescent,
        /// CWF to Fluorescent and TL83 to Daylight, and any other value gives "".
        /// </summary>
        private static string GetIlluminantForFormula(IFormulaColorItem formulaColorItem)
        {
            if (formulaColorItem.FormulaFormulationInfo == null)
                return "";
            else if (formulaColorItem.FormulaFormulationInfo.ColorantFile != "")
            {
                switch (formulaColorItem.FormulaFormulationInfo.Illuminant)
                {
                    case EMelbezaIlluminant.A:
                        return Incandescent;
                    case EMelbezaIlluminant.CWF:
                        return Fluorescent;
                    case EMelbezaIlluminant.TL83:
                        return Daylight;
                }
            }
            return "";
        }

        /// <summary>
        /// When the thread culture's two-letter language is "zh", the English resource text is
        /// returned instead of the current-culture one, the same rule CreateStringsElement applies
        /// to label captions.
        /// </summary>
        private static string Daylight
        {
            get
            {
                return Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName == "zh"
                    ? Strings.ResourceManager.GetString("Daylight", new CultureInfo("en"))
                    : Strings.Daylight;
            }
        }

        private static string Fluorescent
        {
            get
            {
                return Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName == "zh"
                    ? Strings.ResourceManager.GetString("Fluorescent", new CultureInfo("en"))
                    : Strings.Fluorescent;
            }
        }

        private static string Incandescent
        {
            get
            {
                return Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName == "zh"
                    ? Strings.ResourceManager.GetString("Incandescent", new CultureInfo("en"))
                    : Strings.Incandescent;
            }
        }

        /// <summary>
        /// Writes four levels of the same shape (Title, unit, prefix, suffix). Each title passes
        /// through StringUtils.StringIfStartsWith with "none" before it is written.
        /// </summary>
        private static XElement GetDelimiters(IDelimiters delims)
        {
            var delimiters = new XElement("Delimiters");
            var major = new XElement("Major");
            major.SetElementValue("Title", StringUtils.StringIfStartsWith(delims.MajorTitle, "none", ""));
            major.SetElementValue("unit", delims.MajorUnit);
            major.SetElementValue("prefix", delims.MajorPrefix);
            major.SetElementValue("suffix", delims.MajorSuffix);
            delimiters.Add(major);

            var minor = new XElement("Minor");
            minor.SetElementValue("Title", StringUtils.StringIfStartsWith(delims.MinorTitle, "none", ""));
            minor.SetElementValue("unit", delims.MinorUnit);
            minor.SetElementValue("prefix", delims.MinorPrefix);
            minor.SetElementValue("suffix", delims.MinorSuffix);
            delimiters.Add(minor);

            var subMinor = new XElement("SubMinor");
            subMinor.SetElementValue("Title", StringUtils.StringIfStartsWith(delims.SubMinorTitle, "none", ""));
            subMinor.SetElementValue("unit", delims.SubMinorUnit);
            subMinor.SetElementValue("prefix", delims.SubMinorPrefix);
            subMinor.SetElementValue("suffix", delims.SubMinorSuffix);
            delimiters.Add(subMinor);

            var subSubMinor = new XElement("SubSubMinor");
            subSubMinor.SetElementValue("Title", StringUtils.StringIfStartsWith(delims.SubSubMinorTitle, "none", ""));
            subSubMinor.SetElementValue("unit", delims.SubSubMinorUnit);
            subSubMinor.SetElementValue("prefix", delims.SubSubMinorPrefix);
            subSubMinor.SetElementValue("suffix", delims.SubSubMinorSuffix);
            delimiters.Add(subSubMinor);
            // An empty string, unlike null, keeps the element present, so TerminationString is
            // always written as an empty element.
            delimiters.SetElementValue("TerminationString", "");
            return delimiters;
        }

        /// <summary>
        /// Loads the template, then asks Dymo.Printer for its label size and maps it to a label
        /// size name. The load sits outside the try block, so a template that cannot be read still
        /// throws. Only a failure in GetLabelInfo or the mapping falls back to HK_Narrow.
        /// </summary>
        private string GetTemplateSize(IPrinterSettings printerSettings, bool forceLandscape = false)
        {
            LoadCurrentTemplate(printerSettings, forceLandscape);
            string retVal;
            Dymo.Printer.LabelInfo labelInfo = new Dymo.Printer.LabelInfo();
            try
            {
                Dymo.Printer.GetLabelInfo(ref labelInfo);
                // The key is x followed by y as text. For example, x 4750 and y 3350 give
                // "47503350", which selects HK_Rounded. Each pair of cases holds the same two
                // halves in either order, so swapping x and y yields the same name. Any unmatched
                // size gives HK_Narrow.
                switch (string.Concat(labelInfo.LabelSize.x, labelInfo.LabelSize.y.ToString(CultureInfo.InvariantCulture)))
                {
                    case "39603060":
                    case "30603960":
                        retVal = "HK_Wide";
                        break;
                    case "47503350":
                    case "33504750":
                        retVal = "HK_Rounded";
                        break;
                    default:
                        retVal = "HK_Narrow";
                        break;
                }
            }
            catch
            {
                retVal = "HK_Narrow";
            }
            return retVal;
        }

        /// <summary>
        /// Used only by PrintLabel. Measuring LabelSize loads the non-landscape template as a side
        /// effect. CustomerName is "" when the formula has no customer.
        /// </summary>
        private XElement GetPrintOptions(IPrinterSettings printerSettings, short numLabels,
            Guid customerID)
        {
            var printOptions = new XElement("PrintOptions");
            printOptions.SetElementValue("LabelSize", GetTemplateSize(printerSettings));
            printOptions.SetElementValue("CustomTitle", printerSettings.CustomLabelTitle);
            printOptions.SetElementValue("Language", printerSettings.LabelPrinterLanguage);

            printOptions.SetElementValue("LabelFormat",
                _labelTemplateUtility.GetLabelFormat(printerSettings));
            printOptions.SetElementValue("CustomerName", GetCustomerName(customerID));
            printOptions.SetElementValue("Printer", printerSettings.Printer);
            printOptions.SetElementValue("Quantity", numLabels);
            // This writes the bare template name without the "en\\" prefix that
            // GetLabelTemplateCultureSpecificLocation adds, and for a Custom type it goes through
            // the factory rather than returning the description directly.
            var labelTemplate = GetLabelTemplate(printerSettings, false);
            Log.Info(string.Format("Label template = {0}", labelTemplate));
            printOptions.SetElementValue("LabelTemplate", labelTemplate);
            // ColorTracking is written as the lowercase text "true" or "false".
            printOptions.SetElementValue("ColorTracking", GetColorTrackingStatus(printerSettings));
            return printOptions;
        }

        /// <summary>
        /// Every print path embeds this block. Under a "zh" culture the captions come from the
        /// English resources, and only 11 keys are written, because CH_9, CH_10 and CH_11 are left
        /// out. Every other culture gets all 14 keys in its own language.
        /// </summary>
        private static XElement CreateStringsElement()
        {
            var stringsElement = new XElement("Strings");
            if (Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName == "zh")
            {
                var english = new CultureInfo("en");
                stringsElement.AddChildValue("CH_17", 
                    Strings.ResourceManager.GetString("CH_17", english)); 
                stringsElement.AddChildValue("PO_7",
                    Strings.ResourceManager.GetString("PO_7", english)); 
                stringsElement.AddChildValue("HK_Cansize_Title_Label", 
                    Strings.ResourceManager.GetString("HK_Cansize_Title_Label", english));
                stringsElement.AddChildValue("CH_Amount", 
                    Strings.ResourceManager.GetString("CH_Amount", english));
                stringsElement.AddChildValue("CH_AccentFD", 
                    Strings.ResourceManager.GetString("CH_AccentFD", english));
                stringsElement.AddChildValue("CH_PurchaseCode", 
                    Strings.ResourceManager.GetString("CH_PurchaseCode", english));
                stringsElement.AddChildValue("HK_PrinterTest_Title", 
                    Strings.ResourceManager.GetString("HK_PrinterTest_Title", english));
                stringsElement.AddChildValue("HK_PrinterTest_CDVersion", 
                    Strings.ResourceManager.GetString("HK_PrinterTest_CDVersion", english));
                stringsElement.AddChildValue("HK_PrinterTest_Name", 
                    Strings.ResourceManager.GetString("HK_PrinterTest_Name", english));
                stringsElement.AddChildValue("HK_PrinterTest_LSize", 
                    Strings.ResourceManager.GetString("HK_PrinterTest_LSize", english));
                stringsElement.AddChildValue("HK_PrinterTest_Port", 
                    Strings.ResourceManager.GetString("HK_PrinterTest_Port", english));
            }
            else
            {
                stringsElement.AddChildValue("CH_17", Strings.CH_17); 
                stringsElement.AddChildValue("PO_7", Strings.PO_7); 
                stringsElement.AddChildValue("HK_Cansize_Title_Label", Strings.HK_Cansize_Title_Label);
                stringsElement.AddChildValue("CH_Amount", Strings.CH_Amount);
                stringsElement.AddChildValue("CH_9", Strings.CH_9);
                stringsElement.AddChildValue("CH_10", Strings.CH_10);
                stringsElement.AddChildValue("CH_11", Strings.CH_11);
                stringsElement.AddChildValue("CH_AccentFD", Strings.CH_AccentFD);
                stringsElement.AddChildValue("CH_PurchaseCode", Strings.CH_PurchaseCode);
                stringsElement.AddChildValue("HK_PrinterTest_Title", Strings.HK_PrinterTest_Title);
                stringsElement.AddChildValue("HK_PrinterTest_CDVersion", Strings.HK_PrinterTest_CDVersion);
                stringsElement.AddChildValue("HK_PrinterTest_Name", Strings.HK_PrinterTest_Name);
                stringsElement.AddChildValue("HK_PrinterTest_LSize", Strings.HK_PrinterTest_LSize);
                stringsElement.AddChildValue("HK_PrinterTest_Port", Strings.HK_PrinterTest_Port);
            }
            return stringsElement;
        }

        /// <summary>
        /// Mirrors the slots of the formula DisplayData as empty elements, so color harmony and
        /// formula labels share one document layout. It adds an empty Barcode and marks Mode as
        /// ColorHarmony. All three Product IDs are present and empty.
        /// </summary>
        private static XElement GetColorHarmonyDisplayData(IColorCollectionItem referenceColor)
        {
            var displayData = new XElement("DisplayData");
            displayData.SetElementValue("ColorName", referenceColor.Name);
            displayData.SetElementValue("ColorNumber", referenceColor.Number);
            displayData.SetElementValue("ColorSource", referenceColor.ColorCollection);
            displayData.Add(new XElement("PaintSource"));

            var product = new XElement("Product");
            product.SetAttributeValue("ID", "0");
            displayData.Add(product);

            product = new XElement("Product");
            product.SetAttributeValue("ID", "1");
            displayData.Add(product);

            product = new XElement("Product");
            product.SetAttributeValue("ID", "2");
            displayData.Add(product);

            displayData.Add(new XElement("BaseName"));

            displayData.Add(new XElement("Barcode"));

            displayData.Add(new XElement("CanSize"));

            displayData.Add(new XElement("Illuminant"));

            displayData.SetElementValue("Mode", "ColorHarmony");
            return displayData;
        }

        /// <summary>
        /// LabelSize is measured on the landscape-forced template, while LabelTemplate names the
        /// non-landscape, "en"-prefixed path. CustomTitle, CustomerName and ColorTracking are not
        /// written for this label type.
        /// </summary>
        private XElement GetColorHarmonyPrintOptions(IPrinterSettings printerSettings, short numLabels)
        {
            var printOptions = new XElement("PrintOptions");
            printOptions.SetElementValue("LabelSize", GetTemplateSize(printerSettings, forceLandscape: true));
            printOptions.SetElementValue("LabelFormat",
                _labelTemplateUtility.GetLabelFormat(printerSettings));
            printOptions.SetElementValue("Language", printerSettings.LabelPrinterLanguage);
            printOptions.SetElementValue("Printer", printerSettings.Printer);
            printOptions.SetElementValue("Quantity", numLabels);
            printOptions.SetElementValue("LabelTemplate", GetLabelTemplateCultureSpecificLocation(printerSettings, false));
            return printOptions;
        }

        /// <summary>
        /// Each accent contributes only its name and number; SetElementValue drops either one if it
        /// is null.
        /// </summary>
        private static XElement CreateAccentColorElement(AccentColor accentColor)
        {
            var colorElement = new XElement("Color");
            colorElement.SetElementValue("Name", accentColor.Name);
            colorElement.SetElementValue("Number", accentColor.Number);
            return colorElement;
        }

        /// <summary>
        /// Guid.Empty means no customer is attached; "" is returned without consulting the customer
        /// file. The four lookups below follow the same guard.
        /// </summary>
        private string GetCustomerName(Guid customerFileCustomerID)
        {
            return customerFileCustomerID != Guid.Empty
                ? _customerFileInfo.GetCustomerName(customerFileCustomerID)
                : "";
        }

        private string GetJobDescription(Guid customerFileFormulaID)
        {
            return customerFileFormulaID != Guid.Empty
                ? _customerFileInfo.GetJobDescription(customerFileFormulaID)
                : "";
        }

        private string GetFormulaCode(Guid customerFileFormulaID)
        {
            return customerFileFormulaID != Guid.Empty
                ? _customerFileInfo.GetFormulaCode(customerFileFormulaID)
                : "";
        }

        private string GetColorDescription(Guid customerFileFormulaID)
        {
            return customerFileFormulaID != Guid.Empty
                ? _customerFileInfo.GetColorDescription(customerFileFormulaID)
                : "";
        }

        private string GetFormulaNotes(Guid customerFileFormulaID)
        {
            return customerFileFormulaID != Guid.Empty
                ? _customerFileInfo.GetFormulaNotes(customerFileFormulaID)
                : "";
        }

        /// <summary>
        /// Checks dispenser slots 0 to 3 in order and stops at the first one that is enabled and
        /// has a brand configured. A slot's brand is read only when the slot is enabled. For
        /// example, with slot 1 enabled and branded, the result is "true" even if slots 0, 2 and 3
        /// are disabled.
        /// </summary>
        private static string GetColorTrackingStatus(IPrinterSettings printerSettings)
        {
            bool result =
                (printerSettings.GetDispenserEnabledAt(0) && IsDispenserBrandConfigured(0, printerSettings))
                ||
                (printerSettings.GetDispenserEnabledAt(1) && IsDispenserBrandConfigured(1, printerSettings))
                ||
                (printerSettings.GetDispenserEnabledAt(2) && IsDispenserBrandConfigured(2, printerSettings))
                ||
                (printerSettings.GetDispenserEnabledAt(3) && IsDispenserBrandConfigured(3, printerSettings));
            return result ? "true" : "false";
        }

        /// <summary>
        /// A null, empty or "none" brand, matched in any letter case, counts as not configured; any
        /// other text counts as configured.
        /// </summary>
        private static bool IsDispenserBrandConfigured(int dispenserIndex, IPrinterSettings printerSettings)
        {
            var brand = printerSettings.GetDispenserBrandAt(dispenserIndex);
            return (!string.IsNullOrEmpty(brand) && !brand.ToLower().Equals("none"));
        }

        /// <summary>
        /// A single static logger shared by all instances, used to trace which template path each
        /// print resolved.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(Printer));
    }
}
