using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Formulation.FensaRel;
using InstrumentDrivers;
using SoldaTix;
using SoldaTix.Utility;
using GalsaRio.CustomerFiles;
using EvreRo.Formulation;
using EvreRo.Printer;
using Dalmelor.Housekeeping.Instruments;
using Dalmelor.Formula;

namespace Dalmelor
{
/// <summary>
/// An interface to wrap settings in MyColorDesigner.
/// </summary>
public interface ISettingsWrapper
    : IPrinterSettings
    , IPaintLines
    , IGMFormulationSettings
    , IBaseSelectionMethod
    , IFormulaRoundingSettings
    , IInstrumentDriverSettings
    {
    /// <summary>
    /// Each Dispenser collection holds one string per dispenser, and the same index picks the same
    /// dispenser across all of them and in the At methods. Inserting or removing an entry in only
    /// one list shifts every later dispenser.
    /// </summary>
    System.Collections.Specialized.StringCollection DispenserBrand { get; set; }
    System.Collections.Specialized.StringCollection DispenserProtocol { get; set; }
    System.Collections.Specialized.StringCollection DispenserPath { get; set; }
    System.Collections.Specialized.StringCollection DispenserFile { get; set; }
    /// <summary>
    /// Enabled state is kept as text, and SetDispenserEnabled takes a string as well.
    /// </summary>
    System.Collections.Specialized.StringCollection DispenserEnabled { get; set; }
    System.Collections.Specialized.StringCollection DispenserName { get; set; }
    System.Collections.Specialized.StringCollection DispenserPort { get; set; }
    System.Collections.Specialized.StringCollection DispenserCanisterUnit { get; set; }
    System.Collections.Specialized.StringCollection DispenserPurgeInterval { get; set; }
    System.Collections.Specialized.StringCollection EnabledColorCollectionColors { get; set; }
    System.Collections.Specialized.StringCollection DisabledColorCollectionColors { get; set; }
    System.Collections.Specialized.StringCollection DisabledPaintLines { get; set; }
    /// <summary>
    /// This is get-only, so change dispenser enabled state instead of setting a count.
    /// </summary>
    int NumberOfEnabledTinters { get; }
    string DisplayDispenserConfirmation { get; set; }
    string HousekeepingPassword { get; set; }
    /// <summary>
    /// The index is a zero-based position in the dispenser collections above.
    /// </summary>
    string GetDispenserComportAt(int index);
    string GetDispenserProtocolAt(int index);
    string GetDispenserFileAt(int index);
    string GetDispenserPathAt(int index);
    /// <summary>
    /// This persists the current values, so call it after a batch of setter changes.
    /// </summary>
    void Save();
    /// <summary>
    /// The value comes first and the index second, as in the other At setters except
    /// SetDispenserEnabled.
    /// </summary>
    void SetDispenserBrandAt(string brand, int index);
    void SetDispenserProtocolAt(string protocol, int index);
    void SetDispenserPathAt(string filePath, int index);
    void SetDispenserFileAt(string fileName, int index);
    /// <summary>
    /// This is looked up by database part number, not by a display name.
    /// </summary>
    bool IsDatabaseEnabled(string databasePartNumber);
    bool GetDisplayDispenserConfirmation { get; }
    bool EnableColorCardBarcodeScanning { get; set; }
    bool RequireBarcodeScanningWhenTinting { get; set; }
    bool SendBarcodeToDispenser { get; set; }
    /// <summary>
    /// The main and portable instruments are tracked separately, each with its own changed event.
    /// </summary>
    InstrumentType CurrentlySelectedInstrument { get; set; }
    InstrumentType CurrentlySelectedPortableInstrument { get; set; }
    bool UseAutoIlluminantSelection { get; set; }
    bool UseAutoBaseSelection { get; set; }
    string GetDispenserNameAt(int i);

    #region INSTRUMENT SETTINGS
    bool MenuShowMoreFormulas { get; set; }
    bool MenuShowMoreFormulasAutomatically { get; set; }
    EAveragingSetting AveragingSetting { get; set; }
    bool AutoSheenEnable { get; set; }
    bool PortableAutoSheenEnable { get; set; }
    #endregion

    #region PRINTING
    bool AutoPrintWhenTinting { get; set; }
    #endregion

    #region HOME SCREEN OPTIONS SETTINGS
    bool KioskMode { get; set; }
    #endregion

    #region INGRADIENT ADJUSTMENT SETTINGS
    bool ColorHarmony { get; set; }
    #endregion

    #region CUSTOMER FILES
    bool CustomerFiles { get; set; }
    #endregion

    #region MEASURE COLOR
    bool MeasureColor { get; set; }
    bool FormulaCorrection { get; set; }
    bool ManualEntryEditing { get; set; }
    #endregion

    #region EXPERT MODE
    bool ToolsTips { get; set; }
    bool PaletteSearch { get; set; }
    bool ColorLookup { get; set; }
    #endregion

    #region GENERAL SETTINGS
    bool LanguageSelection { get; set; }
    string CustomTitleText { get; set; }
    EFormulaViewFormat FormulaViewFormat { get; set; }
    EFormulaSearchOptions FormulaSearchOption { get; set; }
    /// <summary>
    /// Gets or sets a value indicating whether customers can edit formulas.
    /// </summary>
    bool AllowEditFormulas { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether customers can correction formulas.
    /// </summary>
    bool AllowCorrectFormulas { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether customers can edit or create new custom can sizes.
    /// </summary>
    bool AllowCustomCanSizes { get; set; }
    #endregion

    /// <summary>
    /// This interface does not inherit INotifyPropertyChanged, so WPF binding sees this event only
    /// if the implementing class declares that interface.
    /// </summary>
    event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    event GenericEventHandler DispenserChanged;
    event GenericEventHandler InstrumentChanged;
    event GenericEventHandler PortableInstrumentChanged;
    event Action ColorCollectionListChanged;
    event Action PaintLineListChanged;
    /// <summary>
    /// The index comes first here and the enabled flag, as text, second.
    /// </summary>
    void SetDispenserEnabled(int whichDispenser, string enabled);
    string RestoreCustomerDbPath { get; set; }
    string BackupCustomerDbPath { get; set; }
    string AutoBackupCustomerDbPathNew { get; set; }
    string ExportCustomerDbPath { get; set; }
    string ExportCustomerDbFile { get; set; }
    string ImportCustomerDbFile { get; set; }
    string ConnectedServer { get; set; }

    /// <summary>
    /// Gets or case PaletteSearch day light illuminant.
    /// </summary>
    int PaletteSearchDaylightIlluminantObserver { get; set; }

    /// <summary>
    /// Gets or cases PaletteSearch incantecent Illuminant.
    /// </summary>
    int PaletteSearchIncandecentIlluminantObserver { get; set; }

    /// <summary>
    /// Gets or cases PaletteSearch florescent Illuminant.
    /// </summary>
    int PaletteSearchFlorescentIlluminantObserver { get; set; }

    /// <summary>
    /// Gets or cases PaletteSearch illuminant.
    /// </summary>
    int PaletteSearchIlluminant { get; set; }

    /// <summary>
    /// Gets or cases PaletteSearch search quality Excellent.
    /// </summary>
    float PaletteSearchSearchQualityExcellent { get; set; }

    /// <summary>
    /// Gets or cases PaletteSearch search quality Good.
    /// </summary>
    float PaletteSearchSearchQualityGood { get; set; }

    /// <summary>
    /// Gets or cases PaletteSearch search quality Acceptable.
    /// </summary>
    float PaletteSearchSearchQualityAcceptable { get; set; }

    /// <summary>
    /// Gets or cases PaletteSearch show lighting selection.
    /// </summary>
    bool PaletteSearchShowLightingSelection { get; set; }

    /// <summary>
    /// Gets or cases PaletteSearch difference function.
    /// </summary>
    int PaletteSearchDifferenceFunction { get; set; }

    /// <summary>
    /// This is held as text, and the code that reads it decides the unit and format.
    /// </summary>
    string AutoBackupInterval { get; set; }

    bool AutoGenFormulaCodes { get; set; }

    /// <summary>
    /// There is one string per dispenser, indexed like the other dispenser collections.
    /// </summary>
    System.Collections.Specialized.StringCollection IsCanisterUnitLiters { get; set; }

    System.Collections.Specialized.StringCollection LastDispenserPurgeReminderTime { get; set; }
    /// <summary>
    /// This takes the value first and the index second.
    /// </summary>
    void SetLastDispenserPurgeReminderAt(string brand, int index);

    System.Collections.Specialized.StringCollection NumberOfCanistersForDispenser { get; set; }
    /// <summary>
    /// The canister count is passed as text to match its StringCollection storage.
    /// </summary>
    void SetNumberOfCanistersForDispenser(string numCanisters, int index);

    /// <summary>
    /// There are three fixed button slots, and path, name and checked entries with the same number
    /// belong together.
    /// </summary>
    string CustomButton1Path { get; set; }
    string CustomButton2Path { get; set; }
    string CustomButton3Path { get; set; }
    string CustomButton1Name { get; set; }
    string CustomButton2Name { get; set; }
    string CustomButton3Name { get; set; }
    bool ExternalButton1Checked { get; set; }
    bool ExternalButton2Checked { get; set; }
    bool ExternalButton3Checked { get; set; }
    bool CapsureSyncChecked { get; set; }

    /// <summary>
    /// get: List of all 3 letter currency codes available
    /// </summary>
    System.Collections.Generic.List<string> CurrencyCodes { get; }

    string SelectedFormulaCostColorantSetName { get; set; }

    string SelectedPriceBandUnit { get; set; }

    /// <summary>
    /// Gets the current culture code of the user selected language in the form of two letters then a dash and then 
    /// two upper case letters. This is the current user language at the start of application execution.
    /// </summary>
    string CurrentCulture { get; }

    /// <summary>
    /// Gets the current culture code of the user selected language in the form of two letters. 
    /// This is the current user language two letter string at the start of application execution.
    /// </summary>
    string CurrentCultureTwoLetterName { get; }

    /// <summary>
    /// Gets or sets the default fandeck part number to use when doing color harmonies.
    /// </summary>
    string DefaultColorHarmonySourcePartNumber { get; set; }

    /// <summary>
    /// Gets or sets a value determining whether cross paintline searches should take place.
    /// </summary>
    bool IsCrossPaintLinesLookup { get; set; }

    /// <summary>
    /// Gets or sets the paint data for FTIS UPC capability
    /// </summary>
    string UPCSetName { get; set; }

    /// <summary>
    /// Gets ot sets the barcode set selection for the databases
    /// </summary>
    System.Collections.Specialized.StringCollection SelectedBarCodeSetForDatabase { get; set; }

    /// <summary>
    /// Gets or sets the value determining the ECustomCanSizeUnit used for custom can sizes.
    /// </summary>
    ECustomCanSizeUnit CustomCanSizeUnit { get; set; }

    /// <summary>
    /// Gets the URL of the auto-update web service.
    /// </summary>
    string AutoUpdateWebService { get; }

    /// <summary>
    /// Gets the URL of the auto-update key web service.
    /// </summary>
    string AutoUpdateKeyWebService { get; }

    /// <summary>
    /// This lets outside code raise PaintLineListChanged, since C# lets only the declaring class
    /// invoke an event.
    /// </summary>
    void FirePaintLineListChanged();
    }
}
