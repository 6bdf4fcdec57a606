/*
 * Builds a dispense job for the currently selected formula and hands it to a dispenser, either
 * through a tinter object made by a replaceable factory delegate or, for the IDD route, through
 * the shared IDDDispenser. Tint checks brand and protocol, resolves the tinter's protocol id, then
 * copies file and port settings, formula identity, product options, unit configuration, barcode,
 * delta E and per-pigment amounts onto the tinter before calling its Tint, and afterwards logs the
 * formulation when the color has paint database data. Every formula value is read through
 * FormulaColorItem, which returns the helper's current item at the moment of each read. The other
 * members answer availability and per-dispenser questions by delegating to the tinter utility,
 * settings wrapper and helper, and re-raise the helper's selection changes as
 * UpdateTinterVisibility.
 */
#region using directives
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SoldaTix;
using SoldaTix.ProductOptions;
using SoldaTix.Utility;
using Dalmelor.Dispensers;
using Dalmelor.Formula;
using EvreRo;
using log4net;
using EvreRo.Formulation;
using EvreRo.Printer;
using EvreRo.Tinters;
using GalsaRio;

#endregion

// ReSharper disable once CheckNamespace
namespace Dalmelor.Tinter
{
    /// <summary>
    /// Dispenser and tinter indexes taken by these members are 0-based; TinterNumber, the default
    /// dispenser name and GetFirstEnabledTinterNumber add one to give a 1-based number.
    /// </summary>
    public class DispenseModel : IDispenseModel
    {
        /// <summary>
        /// Public delegate fields, so a different factory, transaction id source or formulation
        /// logger can be assigned to an instance; Tint invokes the factory and the id source once
        /// per call.
        /// </summary>
        public GetTinterFactory GetTinterFactory = () => new TinterFactory();
        /// <summary>
        /// The id is only the millisecond component of the current UTC time, so it is a number from
        /// 0 to 999 in invariant-culture text, e.g. "437".
        /// </summary>
        public GetTransactionId GetTransactionId = () => DateTime.UtcNow.Millisecond.ToString(CultureInfo.InvariantCulture);
        public GetFormulaBookFormulationDelegate GetFormulaBookFormulation = (formulaColorItem) => new FormulaBookFormulation(formulaColorItem);
        /// <summary>
        /// Static, so assigning it replaces the barcode reader source for every DispenseModel
        /// instance at once.
        /// </summary>
        public static GetBasebarcodeReaderHandler GetBaseBarcodeReader = (galsaRio, database) => galsaRio.GetBaseBarcodeReader(database);
        private static readonly ILog Log = LogManager.GetLogger(typeof(DispenseModel));
        private readonly TinterUtility _tinterUtility;
        private readonly ISettingsWrapper _settingsWrapper;
        private readonly IDispenseModelHelper _dispenseModelHelper;
        public event Action UpdateTinterVisibility;

        public DispenseModel(TinterUtility tinterUtility, ISettingsWrapper settingsWrapper, IDispenseModelHelper dispenseModelHelper)
        {
            _tinterUtility = tinterUtility;
            _settingsWrapper = settingsWrapper;
            _dispenseModelHelper = dispenseModelHelper;
            // Re-raises the helper's color selection change as UpdateTinterVisibility, which the
            // view model turns into property-changed notifications for the tint command and
            // dispense visibility.
            _dispenseModelHelper.SelectedColorChanged += () => { ActionHelper.FireAction(UpdateTinterVisibility); };
        }

        public bool AreTintersAvailable()
        {
            return _tinterUtility.AreTintersAvailable();
        }

        public bool RequireBarcodeScanningWhenTinting
        {
            get { return _settingsWrapper.RequireBarcodeScanningWhenTinting; }
        }

        public int NumberOfEnabledTinters
        {
            get { return _tinterUtility.GetNumberOfEnabledTinters(); }
        }

        public IFormulaColorItem FormulaColorItem
        {
            get { return _dispenseModelHelper.FormulaColorItem; }
        }

        public bool FormulaHasBarcode
        {
            get { return _dispenseModelHelper.FormulaHasBarcode; }
        }

        public string BaseBarcode
        {
            get { return _dispenseModelHelper.BaseBarcode; }
        }
        
        public List<CanisterSettingsItem> GetDispenserCanisterInfo(int selectedTinterIndex)
        {
            return _tinterUtility.GetDispenserCanisterInfo(selectedTinterIndex);
        }

        public string GetDispenserProtocolAt(int tinterIndex)
        {
            return _settingsWrapper.GetDispenserProtocolAt(tinterIndex);
        }

        /// <summary>
        /// The dispenser brand is read through the IPrinterSettings view of the same settings
        /// object.
        /// </summary>
        public string GetDispenserBrandAt(int tinterIndex)
        {
            return _settingsWrapper.GetDispenserBrandAt(tinterIndex);
        }

        public string GetDispenserNameAt(int tinterIndex)
        {
            var dispenserName = _settingsWrapper.GetDispenserNameAt(tinterIndex);

            // A null or empty configured name falls back to the localized default, formatted with
            // the 1-based number: index 2 yields the default text filled with 3.
            if (string.IsNullOrEmpty(dispenserName))
            {
                dispenserName = string.Format(Properties.Strings.DefaultDispenserName, tinterIndex + 1);
            }

            return dispenserName;
        }

        public bool IsAutoPrintWhenTintingEnabled
        {
            get { return _settingsWrapper.AutoPrintWhenTinting; }
        }

        public bool DisplayDispenserConfirmation
        {
            get { return _settingsWrapper.GetDisplayDispenserConfirmation; }
        }

        public void TintFluidIDD(int tinterIndex, Action<int, string, string> tintDone, Action<string> canisterEmpty, Action<string> canisterWarning, IMessageShower messageShower)
        {
            // Reuses IDDDispenser.Instance when one exists, in which case the tinterIndex and
            // messageShower passed here are not given to it; a new dispenser is built only when
            // there is no instance. The view model relies on the completion and canister callbacks
            // handed to Tint to re-enable its command.
            var dispenser = IDDDispenser.Instance ?? new IDDDispenser(tinterIndex, messageShower);

            dispenser.Tint(FormulaColorItem, tintDone, canisterEmpty, canisterWarning);
        }

        /// <summary>
        /// Synchronous tint through a freshly created tinter; the 0-based dispenserIndex selects
        /// the port, file name and file path from the settings. Exceptions from the tinter
        /// propagate to the caller, which maps them to user messages.
        /// </summary>
        public List<CanisterSettingsItem> Tint(string brand, string protocol, int dispenserIndex)
        {
            // Both checks run before any tinter is created, so an empty brand or protocol fails
            // without touching the dispenser.
            if (StringUtils.IsEmpty(brand)) { throw new ArgumentNullException("brand"); }
            if (StringUtils.IsEmpty(protocol)) { throw new ArgumentNullException("protocol"); }

            var settings = _settingsWrapper;

            var tinter = this.GetTinterFactory().CreateTinter();
            string tintId;
            try
            {
                // The protocol name resolved here is later passed to tinter.Tint and also picks
                // the product option format in SetTinterProductOptions.
                tintId = tinter.GetProtocolNameFor(brand, protocol);
            }
            catch(ArgumentOutOfRangeException)
            {
                // An unknown brand and protocol pair is rethrown as ArgumentException naming both
                // values, so the caller sees which combination was missing.
                throw new ArgumentException("Could not find the protocol string for brand " + brand + " and protocol " + protocol);
            }

            // File name and path are empty unless the tinter reports file information for this
            // brand and protocol; see GetFileName and GetFilePath.
            tinter.FileName = GetFileName(brand, protocol, tinter, dispenserIndex, settings);
            tinter.FilePath = GetFilePath(brand, protocol, tinter, dispenserIndex, settings);
            // Converts the 0-based index to the 1-based tinter number, e.g. index 0 becomes "1".
            tinter.TinterNumber = (dispenserIndex + 1).ToString(CultureInfo.InvariantCulture);

            tinter.DatabasePath = FormulaColorItem.Delimiters.NameDatDirectory;
            tinter.Path = FormulaColorItem.Delimiters.NameDatDirectory;
            tinter.Port = settings.GetDispenserComportAt(dispenserIndex);
            tinter.TransactionId = GetTransactionId();
            tinter.ColorTrackerMode = GetColorTrackerMode();
            tinter.DisplayDataMode = GetDisplayDataMode();

            tinter.FormulaName = FormulaColorItem.ColorCollectionItem.Name;
            tinter.FormulaNumber = FormulaColorItem.ColorCollectionItem.Number;
            tinter.RGB = FormulaColorItem.ColorCollectionItem.HexColor;
            tinter.BaseName = FormulaColorItem.ColorCollectionItem.Base;
            tinter.BaseID = FormulaColorItem.BaseIdentifierName;
            tinter.PaintSource = StringUtils.EmptyStringIfNull(FormulaColorItem.ColorCollectionItem.PaintDatabase);
            
            tinter.ColorSource = FormulaColorItem.ColorCollectionItem.ColorCollection;
            // Must run after tintId is resolved, because the product option format depends on
            // whether the protocol name starts with Tint-A-Color.
            SetTinterProductOptions(tinter, tintId);

            tinter.CanSize = FormulaColorItem.CanSize;
            tinter.CanVolume = FormulaColorItem.CanVolume.ToString(CultureInfo.InvariantCulture);
            // BaseName is assigned a second time here, so the tinter ends up with the base display
            // name rather than the color collection's base set above.
            tinter.BaseName = FormulaColorItem.BaseDisplayName;
            tinter.ConfigMajor = FormulaColorItem.Delimiters.MajorUnit.ToString(CultureInfo.InvariantCulture);
            
            Log.Info(string.Format("Major unit: {0}", FormulaColorItem.Delimiters.MajorUnit.ToString(CultureInfo.InvariantCulture)));

            tinter.ConfigMinor = FormulaColorItem.Delimiters.MinorUnit.ToString(CultureInfo.InvariantCulture);
            tinter.ConfigSubMinor = FormulaColorItem.Delimiters.SubMinorUnit.ToString(CultureInfo.InvariantCulture);
            tinter.ConfigSubSubMinor = FormulaColorItem.Delimiters.SubSubMinorUnit.ToString(CultureInfo.InvariantCulture);
            tinter.MajorTitle = FormulaColorItem.Delimiters.MajorTitle;
            // The helper verifies the auto formula code before the barcode and formula code are
            // copied below.
            VerifyAutoFormulaCode();
            tinter.BarCode = GetBaseBarcodeIfEnabled(FormulaColorItem, _settingsWrapper);
            tinter.DE = GetDeltaE(FormulaColorItem);
            tinter.FormulaCode = StringUtils.EmptyStringIfNull(FormulaColorItem.FormulaCode);

            tinter.CustomerFirstName = "";
            tinter.CustomerLastName = "";

            var pigmentList = FormulaColorItem.PigmentQuantityList;
            var shortagedPigments = new List<CanisterSettingsItem>();

            // ReSharper disable once RedundantAssignment
            LoadPigments(tinter, pigmentList);

            // Every tinter property and pigment slot is set before this call, which performs the
            // dispense with the resolved protocol name.
            tinter.Tint(tintId);

            // The formulation is logged only after tinting, and only when the color has both a
            // paint database and its part number.
            var logFormulation = !StringUtils.IsEmpty(FormulaColorItem.ColorCollectionItem.PaintDatabasePartNumber)
                                 && !StringUtils.IsEmpty(FormulaColorItem.ColorCollectionItem.PaintDatabase);
            if (logFormulation)
            {
                var formulaBookFormulation = GetFormulaBookFormulation(FormulaColorItem);
                formulaBookFormulation.LogFormulation();
            }

            return shortagedPigments;
        }

        /// <summary>
        /// A null barcode becomes an empty string, and the choice is logged either way, so the log
        /// shows what the dispenser received.
        /// </summary>
        private static string GetBaseBarcodeIfEnabled(IFormulaColorItem formulaColorItem, ISettingsWrapper settingsWrapper)
        {
            if(settingsWrapper.SendBarcodeToDispenser)
            {
                var baseBarcode = StringUtils.EmptyStringIfNull(formulaColorItem.BaseBarcode);
                Log.InfoFormat("SendBarcodeToDispenser enabled, sending barcode '{0}' to dispenser.", baseBarcode);
                return baseBarcode;
            }

            Log.Info("SendBarcodeToDispenser disabled, sending empty string to dispenser.");
            return string.Empty;
        }

        /// <summary>
        /// Returns the configured dispenser path for the 0-based index, passed through
        /// AppendToEndIfNotLastCharacter with a backslash, or an empty string when the tinter has
        /// no file information for the brand and protocol.
        /// </summary>
        private static string GetFilePath(string brand, string protocol, ITinter tinter, int dispenserIndex, ISettingsWrapper settings)
        {
            if (!tinter.HasFileInformation(brand, protocol))
            {
                return "";
            }

            return StringUtils.AppendToEndIfNotLastCharacter(settings.DispenserPath[dispenserIndex], @"\");
        }

        /// <summary>
        /// Same gate as GetFilePath; when it passes, the file name comes straight from the settings
        /// entry at the 0-based index.
        /// </summary>
        private static string GetFileName(string brand, string protocol, ITinter tinter, int dispenserIndex, ISettingsWrapper settings)
        {
            if (!tinter.HasFileInformation(brand, protocol))
            {
                return "";
            }

            return settings.DispenserFile[dispenserIndex];
        }

        /// <summary>
        /// No formulation info gives "FormulaBook", and any formulation info gives "Paint";
        /// GetDeltaE uses the same null test.
        /// </summary>
        private string GetDisplayDataMode()
        {
            return FormulaColorItem.FormulaFormulationInfo == null ? "FormulaBook" : "Paint";
        }

        /// <summary>
        /// Maps the generated formula type to the color tracker mode string; a Formulation is split
        /// further into Fandeck or ColorMatch by IsFandeckColorCollection.
        /// </summary>
        private string GetColorTrackerMode()
        {
            switch (FormulaColorItem.GeneratedFormulaType)
            {
                case EGeneratedFormulaType.Correction:
                    return "Correction";
                case EGeneratedFormulaType.ManualEntry:
                    return "ManualEntry";
                case EGeneratedFormulaType.Formulation:
                    {
                        return IsFandeckColorCollection() ? "Fandeck" : "ColorMatch";
                    }
                case EGeneratedFormulaType.Lookup:
                    return "FormulaBook";
                // Any other formula type sends an empty mode.
                default:
                    return "";
            }
        }

        private bool IsFandeckColorCollection()
        {
            // True only for a color collection item of the Wombat database type with a non-empty
            // collection and a part number starting with "CF706". The null check comes first, so
            // the later tests never read a missing item.
            return FormulaColorItem.ColorCollectionItem != null &&
                FormulaColorItem.ColorCollectionItem.ColorCollectionDatabaseType == EDatabaseType.Wombat &&
                !StringUtils.IsEmpty(FormulaColorItem.ColorCollectionItem.ColorCollection) &&
                !StringUtils.IsEmpty(FormulaColorItem.ColorCollectionItem.ColorCollectionPartNumber) &&
                FormulaColorItem.ColorCollectionItem.ColorCollectionPartNumber.StartsWith("CF706");
        }

        /// <summary>
        /// Fills Product0, Product1, Product2 and ProductLine. Legacy databases send the first
        /// three options as they are; other databases build a slash-separated product string in
        /// Product0 and send the collection's Product as both Product1 and ProductLine.
        /// </summary>
        private void SetTinterProductOptions(ITinter tinter, string tintId)
        {
            if (FormulaColorItem.ColorCollectionItem.ColorCollectionDatabaseType == EDatabaseType.Legacy)
            {
                tinter.Product0 = StringUtils.EmptyStringIfNull(FormulaColorItem.Option1Value);
                tinter.Product1 = StringUtils.EmptyStringIfNull(FormulaColorItem.Option2Value);
                tinter.Product2 = StringUtils.EmptyStringIfNull(FormulaColorItem.Option3Value);
                tinter.ProductLine = "";
            }
            else
            {
                // This starting value survives only in the fallback branch at the end, which
                // appends to Option1; the other branches replace it.
                var product = StringUtils.EmptyStringIfNull(FormulaColorItem.Option1Value);

                // Tint-A-Color protocols get every non-special option joined by slashes, with no
                // limit on how many.
                if (tintId.StartsWith("Tint-A-Color"))
                {
                    product = BuildTintAColorUseTypeSheenOptions(FormulaColorItem);
                }
                else
                {
                    // Categories for the paint database part number; the code pairs category i
                    // with Option i+1, and a SpecialCode category drops the option in that
                    // position.
                    var paintProductOptionsList = _dispenseModelHelper.GetCategories(FormulaColorItem.ColorCollectionItem.PaintDatabasePartNumber);
                    // ReSharper disable once SimplifyConditionalTernaryExpression
                    var hasCustomOptions = FormulaColorItem.CustomerFileFormulaID.Equals(Guid.Empty) ? false : true;
                    // The collection's Product acts as the special code: when custom options are
                    // present, any option equal to it is left out.
                    var specialCode = FormulaColorItem.ColorCollectionItem.Product ?? "";

                    // Custom options are the case where CustomerFileFormulaID is not Guid.Empty.
                    // In the non-custom branch below, this condition guarantees the category list
                    // is non-null and non-empty, so only the per-position Count checks are needed.
                    if ((paintProductOptionsList != null && paintProductOptionsList.Count > 0) || hasCustomOptions)
                    {
                        var optionList = new List<string>();
                        if (hasCustomOptions)
                        {
                            if (!string.IsNullOrEmpty(FormulaColorItem.Option1Value)
                                && !FormulaColorItem.Option1Value.Equals(specialCode))
                            {
                                optionList.Add(FormulaColorItem.Option1Value);
                            }

                            if (!string.IsNullOrEmpty(FormulaColorItem.Option2Value)
                                && !FormulaColorItem.Option2Value.Equals(specialCode))
                            {
                                optionList.Add(FormulaColorItem.Option2Value);
                            }

                            if (!string.IsNullOrEmpty(FormulaColorItem.Option3Value)
                                && !FormulaColorItem.Option3Value.Equals(specialCode))
                            {
                                optionList.Add(FormulaColorItem.Option3Value);
                            }

                            if (!string.IsNullOrEmpty(FormulaColorItem.Option4Value)
                                && !FormulaColorItem.Option4Value.Equals(specialCode))
                            {
                                optionList.Add(FormulaColorItem.Option4Value);
                            }
                        }
                        else
                        {
                            // Each option is kept when it is non-empty, a category exists at its
                            // position and that category is not SpecialCode; e.g. with two
                            // categories, Option3 and Option4 are always dropped.
                            if (!string.IsNullOrEmpty(FormulaColorItem.Option1Value)
                                && paintProductOptionsList.Count > 0
                                && paintProductOptionsList[0].Type != ECategoryType.SpecialCode)
                            {
                                optionList.Add(FormulaColorItem.Option1Value);
                            }

                            if (!string.IsNullOrEmpty(FormulaColorItem.Option2Value)
                                && paintProductOptionsList.Count > 1
                                && paintProductOptionsList[1].Type != ECategoryType.SpecialCode)
                            {
                                optionList.Add(FormulaColorItem.Option2Value);
                            }

                            if (!string.IsNullOrEmpty(FormulaColorItem.Option3Value)
                                && paintProductOptionsList.Count > 2
                                && paintProductOptionsList[2].Type != ECategoryType.SpecialCode)
                            {
                                optionList.Add(FormulaColorItem.Option3Value);
                            }

                            if (!string.IsNullOrEmpty(FormulaColorItem.Option4Value)
                                && paintProductOptionsList.Count > 3
                                && paintProductOptionsList[3].Type != ECategoryType.SpecialCode)
                            {
                                optionList.Add(FormulaColorItem.Option4Value);
                            }
                        }

                        // Only the first three kept options reach the product string: kept options
                        // "Interior", "Flat", "Gallon", "Tint" give "Interior/Flat/Gallon", and no
                        // kept options give an empty string.
                        product = optionList.Count > 0 ? optionList[0] : "";
                        if (optionList.Count > 1)
                        {
                            product += "/" + optionList[1];
                        }

                        if (optionList.Count > 2)
                        {
                            product += "/" + optionList[2];
                        }
                    }
                    else
                    {
                        // Fallback with no categories and no custom options: Option1 is the base,
                        // Option2 is appended when present, and Option3 is appended only when
                        // Option4 is also present. Option1 "A", Option2 "B", Option3 "C" and an
                        // empty Option4 give "A/B".
                        if (!string.IsNullOrEmpty(FormulaColorItem.Option2Value))
                        {
                            product += "/" + FormulaColorItem.Option2Value;
                        }

                        if (!string.IsNullOrEmpty(FormulaColorItem.Option3Value) && !string.IsNullOrEmpty(FormulaColorItem.Option4Value))
                        {
                            product += "/" + FormulaColorItem.Option3Value;
                        }
                    }
                }

                tinter.Product0 = product;
                tinter.Product1 = FormulaColorItem.ColorCollectionItem.Product;
                tinter.Product2 = "";
                tinter.ProductLine = FormulaColorItem.ColorCollectionItem.Product;
            }
        }

        /// <summary>
        /// Unlike the three-option limit in SetTinterProductOptions, this joins all four options
        /// whenever they are non-empty and differ from the collection's Product.
        /// </summary>
        private string BuildTintAColorUseTypeSheenOptions(IFormulaColorItem formulaColorItem)
        {
            var optionsList = new List<string>();
            var specialCode = StringUtils.IsEmpty(formulaColorItem.ColorCollectionItem.Product) ? "" : formulaColorItem.ColorCollectionItem.Product;

            if (!StringUtils.IsEmpty(formulaColorItem.Option1Value) 
                && !formulaColorItem.Option1Value.Equals(specialCode))
            {
                optionsList.Add(formulaColorItem.Option1Value);
            }

            if (!StringUtils.IsEmpty(formulaColorItem.Option2Value)
                && !formulaColorItem.Option2Value.Equals(specialCode))
            {
                optionsList.Add(formulaColorItem.Option2Value);
            }

            if (!StringUtils.IsEmpty(formulaColorItem.Option3Value)
                && !formulaColorItem.Option3Value.Equals(specialCode))
            {
                optionsList.Add(formulaColorItem.Option3Value);
            }

            if (!StringUtils.IsEmpty(formulaColorItem.Option4Value)
                && !formulaColorItem.Option4Value.Equals(specialCode))
            {
                optionsList.Add(formulaColorItem.Option4Value);
            }

            // Slashes go only between entries: "Exterior" and "Satin" give "Exterior/Satin", a
            // single option gets no slash, and no options give an empty string.
            var builtOptions = new System.Text.StringBuilder();
            for (int i = 0; i < optionsList.Count; i++)
            {
                builtOptions.Append(optionsList[i]);
                if ((i + 1) < optionsList.Count)
                {
                    builtOptions.Append("/");
                }
            }

            return builtOptions.ToString();
        }

        /// <summary>
        /// Delta E is sent only when formulation info exists, in invariant culture so the decimal
        /// separator is a point; otherwise the tinter gets an empty string.
        /// </summary>
        private static string GetDeltaE(IFormulaColorItem formulaColorItem)
        {
            if (formulaColorItem.FormulaFormulationInfo == null)
            {
                return "";
            }
            return formulaColorItem.DeltaE.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Writes each pigment into the tinter slot matching its list position, after blanking all
        /// slots so no amount from an earlier formula remains. An empty list writes blank values to
        /// slot 0 again.
        /// </summary>
        private static void LoadPigments(ITinter tinter, IList<IPigmentQuantity> pigmentList)
        {
            ClearPigmentAmounts(tinter);

            if (pigmentList.Count < 1)
            {
                tinter.SetColorantName("", 0);
                tinter.SetColorantOzAmount("", 0);
                tinter.SetMajorUnit("", 0);
                tinter.SetMinorUnit("", 0);
                tinter.SetSubMinorUnit("", 0);
                tinter.SetSubSubMinorUnit("", 0);
            }
            else
            {
                for (var i = 0; i < pigmentList.Count; i++)
                {
                    var pigmentQuantity = pigmentList[i];

                    // Empty or null pigments are skipped without shifting later ones: a list of A,
                    // an empty entry and C fills slots 0 and 2 and leaves slot 1 blank.
                    if (IsPigmentEmpty(pigmentQuantity))
                    {
                        continue;
                    }

                    tinter.SetColorantName(pigmentQuantity.PigmentName, i);
                    
                    // Amounts at or below 0.000001 go through ScaleBy(1.0) before Amount is read
                    // for the ounce value.
                    if (pigmentQuantity.Amount <= 0.000001)
                    {
                        pigmentQuantity.ScaleBy(1.0);
                    }

                    // The ounce amount is rounded to six decimals, e.g. 1.23456789 becomes
                    // "1.234568"; the four unit amounts are sent unrounded.
                    tinter.SetColorantOzAmount(Math.Round(pigmentQuantity.Amount, 6).ToString(CultureInfo.InvariantCulture), i);
                    tinter.SetMajorUnit(pigmentQuantity.MajorAmount.ToString(CultureInfo.InvariantCulture), i);
                    tinter.SetMinorUnit(pigmentQuantity.MinorAmount.ToString(CultureInfo.InvariantCulture), i);
                    tinter.SetSubMinorUnit(pigmentQuantity.SubMinorAmount.ToString(CultureInfo.InvariantCulture), i);
                    tinter.SetSubSubMinorUnit(pigmentQuantity.SubSubMinorAmount.ToString(CultureInfo.InvariantCulture), i);
                }
            }
        }

        private static void ClearPigmentAmounts(ITinter tinter)
        {
            // Number of tinter slots blanked before loading, covering slots 0 to 9.
            const int maxPigmentsPerFormula = 10;

            for (var i = 0; i < maxPigmentsPerFormula; i++)
            {
                tinter.SetColorantName("", i);
                tinter.SetColorantOzAmount("", i);
                tinter.SetMajorUnit("", i);
                tinter.SetMinorUnit("", i);
                tinter.SetSubMinorUnit("", i);
                tinter.SetSubSubMinorUnit("", i);
            }
        }

        private static bool IsPigmentEmpty(IPigmentQuantity pigmentQuantity)
        {
            // A pigment counts as empty when it is null or when its major, minor, sub-minor and
            // sub-sub-minor amounts sum to zero or less; the ounce Amount is not part of the test.
            return pigmentQuantity == null ||
                ((pigmentQuantity.MajorAmount +
                pigmentQuantity.MinorAmount +
                pigmentQuantity.SubMinorAmount +
                pigmentQuantity.SubSubMinorAmount) <= 0);
        }

        public string GetTinterName(int dispenserIndex)
        {
            return _tinterUtility.GetTinterName(dispenserIndex);
        }

        public int GetFirstEnabledTinterNumber()
        {
            // Turns the utility's 0-based index into the 1-based number the view model uses for
            // selection, e.g. index 0 gives 1.
            return _tinterUtility.GetIndexOfFirstEnabledTinter() + 1;
        }

        public bool IsTintingEnabled()
        {
            // Drives both DispenseVisible and TintCommandEnabled in the view model; tinters must
            // be available and the helper must allow tinting.
            return AreTintersAvailable() && _dispenseModelHelper.IsTintingEnabled();
        }

        public void VerifyAutoFormulaCode()
        {
            _dispenseModelHelper.VerifyAutoFormulaCode();
        }
    }
}
