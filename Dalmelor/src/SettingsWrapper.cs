/*
 * Typed, interface-facing access to one persisted application settings object. Each property reads
 * or writes a field of _settings, converting where needed: enum names are parsed with a fallback
 * member, ints are cast to enums, and the per-dispenser values are parallel StringCollections
 * indexed by dispenser slot. Some setters call Save at once. Others only change the in-memory
 * value, which is written out the next time any member calls Save. Change notification is split:
 * PropertyChanged is forwarded to the settings object, while the dispenser, instrument, color
 * collection and paint line events fire only from the specific members that raise them.
 */
#region

 using System;
 using System.Collections.Generic;
 using System.Collections.Specialized;
 using System.ComponentModel;
 using System.Globalization;
 using System.IO;
 using System.Linq;
 using System.Threading;
 using Formulation;
 using Formulation.FensaRel;
 using InstrumentDrivers;
 using Dalmelor.Formula;
 using Dalmelor.Housekeeping.Instruments;
 using SoldaTix;
 using SoldaTix.Utility;
 using GalsaRio.CustomerFiles;
 using EvreRo;
 using EvreRo.Formulation;
 using EvreRo.Printer;

 #endregion

namespace Dalmelor
{
    /// <summary>
    /// Implements several settings interfaces over one backing object. Because every member goes
    /// through _settings, two views of the same setting can never disagree. Whether a write is
    /// persisted depends on the member: check its setter for Save before relying on a value
    /// surviving a restart.
    /// </summary>
    public class SettingsWrapper : ISettingsWrapper, IPrinterSettings, IPaintLines, IGMFormulationSettings, IBaseSelectionMethod, IFormulaRoundingSettings, IInstrumentDriverSettings
    {
        /// <summary>
        /// Captured once at construction. Its Save writes every pending change at once, including
        /// changes made through setters that do not save themselves.
        /// </summary>
        private readonly Properties.Settings _settings = Properties.Settings.Default;

        /// <summary>
        /// NumberOfEnabledTinters checks exactly slots 0 to 3. DISPENSER_ENABLED must therefore
        /// hold at least four entries, or the StringCollection indexer throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public const int NumberOfTinters = 4;

        #region Printer Settings

        /// <summary>
        /// The setter only changes the in-memory value; it is persisted when Save is next called.
        /// </summary>
        public string CustomTitleText
        {
            get { return _settings.CUSTOM_TITLE_TEXT; }
            set { _settings.CUSTOM_TITLE_TEXT = value; }
        }

        #endregion

        #region Localization

     

        /// <summary>
        /// Static, so it reads Properties.Settings.Default directly instead of an instance field.
        /// With no stored culture it falls back to the parent of the thread culture: en-US gives
        /// en. A stored name that .NET does not recognise makes the CultureInfo constructor throw.
        /// </summary>
        public static CultureInfo ApplicationCulture
        {
            get
            {
                if (StringUtils.IsEmpty(Properties.Settings.Default.CURRENT_CULTURE))
                    return Thread.CurrentThread.CurrentCulture.Parent;
                return new CultureInfo(Properties.Settings.Default.CURRENT_CULTURE);
            }
        }
        /// <summary>
        /// Comes from the thread culture, not the stored setting, so it can differ from
        /// CurrentCulture. For example, the stored value may be empty while this returns "en".
        /// </summary>
        public string CurrentCultureTwoLetterName
        {
            get { return Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName; }
        }

        /// <summary>
        /// The raw stored culture name, possibly empty. LabelPrinterLanguage matches against this
        /// exact text.
        /// </summary>
        public string CurrentCulture
        {
            get { return _settings.CURRENT_CULTURE; }
        }

        #endregion

        public string DefaultColorHarmonySourcePartNumber
        {
            get { return _settings.DEFAULT_COLORHARMONY_SOURCE_PARTNUMBER; }
            // Saves at once, so the chosen part number survives a restart even if nothing else
            // calls Save.
            set
            {
                _settings.DEFAULT_COLORHARMONY_SOURCE_PARTNUMBER = value;
                _settings.Save();
            }
        }

   
        /// <summary>
        /// No save here; the flag persists only when some other member later calls Save.
        /// </summary>
        public bool IsCrossPaintLinesLookup
        {
            get { return _settings.IsCrossPaintLinesLookup; }
            set { _settings.IsCrossPaintLinesLookup = value; }
        }

        public string UPCSetName
        {
            get { return _settings.UPCSetName; }
            set { _settings.UPCSetName = value; }
        }

        #region Format Settings

        public EFormulaViewFormat FormulaViewFormat
        {
            // The stored int is cast without a range check. An int that matches no member is
            // returned as that raw value, not as a default.
            get { return (EFormulaViewFormat)_settings.FormulaViewFormat; }
            set
            {
                _settings.FormulaViewFormat = (int)value;
                _settings.Save();
            }
        }

        /// <summary>
        /// True only for the Strings view format; every other value, including an undefined cast
        /// int, gives false.
        /// </summary>
        public bool IsLabelFormatStrings()
        {
            return FormulaViewFormat == EFormulaViewFormat.Strings;
        }
       
        public EFormulaSearchOptions FormulaSearchOption
        {
            get { return (EFormulaSearchOptions)_settings.FormulaSearchOption; }
            // Unlike FormulaViewFormat, this setter does not save, so the search option is lost on
            // restart unless Save runs afterwards.
            set
            {
                _settings.FormulaSearchOption = (int)value;
            }
        }

        public bool AllowCustomCanSizes
        {
            get { return _settings.ALLOW_CUSTOM_CAN_SIZES; }
            set { _settings.ALLOW_CUSTOM_CAN_SIZES = value; }
        }
        #endregion

       #region INotifyPropertyChange
        /// <summary>
        /// Note that we are just exposing an event of a contained object here.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            // Handlers are attached directly to the settings object. They are notified for every
            // setting changed through _settings, including those written by members outside this
            // region.
            add { _settings.PropertyChanged += value; }
            remove { _settings.PropertyChanged -= value; }
        }
        #endregion
        #region IDispenserSettings

        /// <summary>
        /// Raised by SetDispenserEnabled, the DispenserEnabled setter and the four SetDispenser*At
        /// methods for brand, protocol, path and file. Changing a dispenser's name, port, canister
        /// unit or purge interval does not raise it.
        /// </summary>
        public event GenericEventHandler DispenserChanged;
        /// <summary>
        /// Writes into the existing collection in place, so the DispenserEnabled setter and its
        /// event are bypassed. This method saves and raises DispenserChanged itself. Stored text is
        /// read back by GetDispenserEnabledAt with bool.TryParse, so "True" or "true" mean enabled,
        /// and anything else means disabled. An index beyond the collection throws before anything
        /// is saved.
        /// </summary>
        public void SetDispenserEnabled(int whichDispenser, string enabled)
        {
            DispenserEnabled[whichDispenser] = enabled;
            _settings.Save();
            GenericEventHandlerHelper.FireEvent(DispenserChanged);
        }

        #endregion

        /// <summary>
        /// ColorCollectionListChanged fires only from the EnabledColorCollectionColors setter.
        /// PaintLineListChanged fires only from FirePaintLineListChanged.
        /// </summary>
        public event Action ColorCollectionListChanged;
        public event Action PaintLineListChanged;

        public StringCollection EnabledColorCollectionColors
        {
            get { return _settings.ENABLED_COLOR_COLLECTION_COLORS; }
            // Assigning a whole collection raises ColorCollectionListChanged but does not save.
            // Editing the returned collection in place raises nothing.
            set
            {
                _settings.ENABLED_COLOR_COLLECTION_COLORS = value;
                ActionHelper.FireAction(ColorCollectionListChanged);
            }
        }

        public StringCollection SelectedBarCodeSetForDatabase
        {
            get { return _settings.SelectedBarCodeSetForDatabase; }
            // Replacing the collection saves at once; in-place edits to the returned collection
            // are not saved here.
            set
            {
                _settings.SelectedBarCodeSetForDatabase = value;
                Save();
            }
        }

        public ECustomCanSizeUnit CustomCanSizeUnit
        {
            // Enum.TryParse accepts a member name or a numeric string; a numeric string is
            // returned even when no member has that value. Empty, null or unknown text falls back
            // to Gallons.
            get
            {
                ECustomCanSizeUnit eCustomCanSizeUnit;
                if (Enum.TryParse(_settings.CustomCanSizeUnit, out eCustomCanSizeUnit))
                    return eCustomCanSizeUnit;
                return ECustomCanSizeUnit.Gallons;
            }
            set
            {
                // Stored as the member name, so reading it back returns the same member.
                _settings.CustomCanSizeUnit = value.ToString();
                Save();
            }
        }

        /// <summary>
        /// No save and no event, unlike the enabled list above.
        /// </summary>
        public StringCollection DisabledColorCollectionColors
        {
            get { return _settings.DISABLED_COLOR_COLLECTION_COLORS; }
            set { _settings.DISABLED_COLOR_COLLECTION_COLORS = value; }
        }

        public StringCollection IsCanisterUnitLiters
        {
            get { return _settings.IsCanisterUnitLiters; }
            // Saves whenever the whole collection is replaced.
            set
            {
                _settings.IsCanisterUnitLiters = value;
                Save();
            }
        }

        public StringCollection LastDispenserPurgeReminderTime
        {
            // Per-dispenser strings, indexed like the other dispenser collections.
            // SetLastDispenserPurgeReminderAt edits one entry in place and saves.
            get { return _settings.LastDispenserPurgeReminderTimes; }
            set
            {
                _settings.LastDispenserPurgeReminderTimes = value;
                Save();
            }
        }      

        public StringCollection NumberOfCanistersForDispenser
        {
            // SetNumberOfCanistersForDispenser edits one entry in place and then saves.
            get { return _settings.NumberOfCanistersForDispenser; }
            set
            {
                _settings.NumberOfCanistersForDispenser = value;
                Save();
            }
        }

        #region Mix Instructions Settings

        public bool AutoGenFormulaCodes
        {
            // Saves at once.
            get { return _settings.AutoGenFormulaCodes; }
            set
            {
                _settings.AutoGenFormulaCodes = value;
                Save();
            }
        }
        #endregion

        public bool KioskMode
        {
            get { return _settings.KioskMode; }
            set { _settings.KioskMode = value; }
        }

        #region Menu Settings

        /// <summary>
        /// This flag and the other menu and feature flags below only change the in-memory value;
        /// they are written out when Save next runs.
        /// </summary>
        public bool FormulaRounding
        {
            get { return _settings.FormulaRounding; }
            set { _settings.FormulaRounding = value; }
        }

        public bool ColorHarmony
        {
            get { return _settings.ColorHarmony; }
            set { _settings.ColorHarmony = value; }
        }

        public bool CustomerFiles
        {
            get { return _settings.CustomerFiles; }
            set { _settings.CustomerFiles = value; }
        }

        public bool MeasureColor
        {
            get { return _settings.MeasureColor; }
            set { _settings.MeasureColor = value; }
        }

        public bool FormulaCorrection
        {
            get { return _settings.FormulaCorrection; }
            set { _settings.FormulaCorrection = value; }
        }

        public bool ManualEntryEditing
        {
            get { return _settings.ManualEntryEditing; }
            set { _settings.ManualEntryEditing = value; }
        }
        #endregion

        public bool ToolsTips
        {
            get { return _settings.ToolsTips; }
            set { _settings.ToolsTips = value; }
        }

        public bool PaletteSearch
        {
            get { return _settings.PaletteSearch; }
            set { _settings.PaletteSearch = value; }
        }

        public bool ColorLookup
        {
            get { return _settings.ColorLookup; }
            set { _settings.ColorLookup = value; }
        }

        public bool LanguageSelection
        {
            get { return _settings.LanguageSelection; }
            set { _settings.LanguageSelection = value; }
        }

        /// <summary>
        /// Replacing this list does not raise PaintLineListChanged; callers must call
        /// FirePaintLineListChanged after updating the enabled or disabled paint lines.
        /// </summary>
        public StringCollection EnabledPaintLines
        {
            get { return _settings.ENABLED_PAINT_LINES; }
            set { _settings.ENABLED_PAINT_LINES = value; }
        }

        /// <summary>
        /// The only place PaintLineListChanged is raised.
        /// </summary>
        public void FirePaintLineListChanged()
        {
            ActionHelper.FireAction(PaintLineListChanged);
        }

        public StringCollection DisabledPaintLines
        {
            get { return _settings.DISABLED_PAINT_LINES; }
            set { _settings.DISABLED_PAINT_LINES = value; }
        }

        public string RestoreCustomerDbPath
        {
            get { return _settings.RESTORE_CUSTOMER_DB_PATH; }
            // This setter and the backup, auto-backup, export and import path setters that follow
            // each save at once.
            set
            {
                _settings.RESTORE_CUSTOMER_DB_PATH = value;
                Save();
            }
        }

        public string BackupCustomerDbPath
        {
            get { return _settings.BACKUP_CUSTOMER_DB_PATH; }
            set
            {
                _settings.BACKUP_CUSTOMER_DB_PATH = value;
                Save();
            }
        }

        public string AutoBackupCustomerDbPathNew
        {
            get { return _settings.AUTO_BACKUP_CUSTOMER_DB_PATH_NEW; }
            set
            {
                _settings.AUTO_BACKUP_CUSTOMER_DB_PATH_NEW = value;
                Save();
            }
        }

        public string AutoBackupInterval
        {
            // Kept as text; nothing here parses or checks the interval.
            get { return _settings.AUTO_BACKUP_INTERVAL; }
            set
            {
                _settings.AUTO_BACKUP_INTERVAL = value;
                Save();
            }
        }

        public string ExportCustomerDbPath
        {
            get { return _settings.EXPORT_CUSTOMER_DB_PATH; }
            set
            {
                _settings.EXPORT_CUSTOMER_DB_PATH = value;
                Save();
            }
        }

        public string ExportCustomerDbFile
        {
            get { return _settings.EXPORT_CUSTOMER_DB_FILE; }
            set
            {
                _settings.EXPORT_CUSTOMER_DB_FILE = value;
                Save();
            }
        }

        public string ImportCustomerDbFile
        {
            get { return _settings.IMPORT_CUSTOMER_DB_FILE; }
            set
            {
                _settings.IMPORT_CUSTOMER_DB_FILE = value;
                Save();
            }
        }

        #region Printer Settings
        public string Printer
        {
            get { return _settings.Printer; }
            // Saves at once, as do the label template setters below.
            set
            {
                _settings.Printer = value;
                Save();
            }
        }

        public ELabelTemplateType LabelTemplateType
        {
            // The stored int is cast without validation, as with FormulaViewFormat.
            get { return (ELabelTemplateType)_settings.LabelTemplateType; }
            set
            {
                _settings.LabelTemplateType = (int)value;
                Save();
            }
        }

        public string LabelTemplateDescription
        {
            // Backed by the LabelTemplate setting, not a field named after the description.
            get { return _settings.LabelTemplate; }
            set
            {
                _settings.LabelTemplate = value;
                Save();
            }
        }

        public String LabelPrinterLanguage
        {
            get
            {
                // Exact, case-sensitive match on the stored culture name, not the thread culture.
                // "zh-CN" gives ChineseSimp, and "ja" or "ja-JP" give Japanese. Anything else
                // gives English: empty, null, "zh-TW" and "ja-jp" all fall through to English.
                switch (CurrentCulture)
                {
                    case "zh-CN":
                        return "ChineseSimp";
                    case "ja":
                    case "ja-JP":
                        return "Japanese";
                    default:
                        return "English";
                }
            }
        }

        #endregion
        #region Database Settings


        public string ConnectedServer
        {
            get { return _settings.ConnectedServer; }
            // Saves at once.
            set
            {
                _settings.ConnectedServer = value;
                Save();
            }
        }


        public String DisplayDispenserConfirmation

        {

            // Stored as text; GetDisplayDispenserConfirmation turns it into a bool through
            // StringUtils.ToBool. The setter does not save.
            get { return _settings.DISPLAY_DISPENSER_CONFIRMATION; }

            set { _settings.DISPLAY_DISPENSER_CONFIRMATION = value; }

        }
        #endregion
        public string HousekeepingPassword
        {
            // Returned and stored exactly as held in settings, with no conversion here. The setter
            // does not save.
            get { return _settings.HOUSEKEEPING_PASSWORD; }
            set { _settings.HOUSEKEEPING_PASSWORD = value; }
        }

        public bool IsDatabaseEnabled(string databasePartNumber)
        {
            // Each entry of EnabledColorCollectionColors is split on '\n', and only the text
            // before the first newline is compared, ordinally, with the part number. "ABC\nName"
            // therefore matches "ABC". An entry with no newline is compared whole. The search
            // stops at the first match.
            return (from string colorCollection in EnabledColorCollectionColors select colorCollection.Split('\n')[0]).Any(partNumber => partNumber == databasePartNumber);
        }

        #region Dispenser properties

        /// <summary>
        /// This is a read only property that needs to always take the current value
        /// so no caching
        /// </summary>
        public bool GetDispenserEnabledAt(int index)
        {
            bool retVal;
            // True only when the entry parses as a boolean and is true; "False", empty or
            // unparsable text all read as disabled. The value is read from the live collection on
            // every call. An index past the end of DispenserEnabled throws.
            bool boolVal = bool.TryParse(DispenserEnabled[index], out retVal) && retVal;
            return boolVal;
        }

        public bool GetDisplayDispenserConfirmation

        {

            // The conversion runs on each read, so a change to DisplayDispenserConfirmation takes
            // effect immediately.
            get { return StringUtils.ToBool(DisplayDispenserConfirmation); }

        }


        public bool EnableColorCardBarcodeScanning

        {

            // This barcode flag and the two that follow do not save on assignment.
            get { return _settings.ENABLE_BARCODE_SCANNING; }

            set { _settings.ENABLE_BARCODE_SCANNING = value; }

        }
        public bool RequireBarcodeScanningWhenTinting

        {

            get { return _settings.REQUIRE_BARCODE_SCANNING_WHEN_TINTING; }

            set { _settings.REQUIRE_BARCODE_SCANNING_WHEN_TINTING = value; }

        }

        public bool SendBarcodeToDispenser

        {

            get { return _settings.SendBarcodeToDispenser; }

            set { _settings.SendBarcodeToDispenser = value; }

        }

        #endregion
        #region IFormulationLightingSettings

        /// <summary>
        /// Raised by the CurrentlySelectedInstrument setter on every assignment, including one that
        /// repeats the current value.
        /// </summary>
        public event GenericEventHandler InstrumentChanged;
        public virtual InstrumentType CurrentlySelectedInstrument
        {
            get
            {
                // The instrument is stored as its member name. Unknown or empty text reads as
                // InstrumentType.None. The setter raises InstrumentChanged but does not save.
                InstrumentType instrumentType;
                if (Enum.TryParse(_settings.CURRENTLY_SELECTED_INSTRUMENT, out instrumentType))
                    return instrumentType;
                return InstrumentType.None;
            }
            set
            {
                _settings.CURRENTLY_SELECTED_INSTRUMENT = value.ToString();
                GenericEventHandlerHelper.FireEvent(InstrumentChanged);
            }
        }

        /// <summary>
        /// Raised on every assignment to CurrentlySelectedPortableInstrument.
        /// </summary>
        public event GenericEventHandler PortableInstrumentChanged;
        public virtual InstrumentType CurrentlySelectedPortableInstrument
        {
            get
            {
                // Same parsing and fallback as the main instrument, but backed by a separate
                // setting. The setter does not save.
                InstrumentType instrumentType;
                if (Enum.TryParse(_settings.CURRENTLY_SELECTED_PORTABLE_INSTRUMENT, out instrumentType))
                    return instrumentType;
                return InstrumentType.None;
            }
            set
            {
                _settings.CURRENTLY_SELECTED_PORTABLE_INSTRUMENT = value.ToString();
                GenericEventHandlerHelper.FireEvent(PortableInstrumentChanged);
            }
        }

        #endregion
        #region IFormulationSettings
        public bool UseAutoIlluminantSelection
        {
            // Neither auto-selection flag saves on assignment.
            get { return _settings.USE_AUTO_ILLUMINANT_SELECTION; }
            set { _settings.USE_AUTO_ILLUMINANT_SELECTION = value; }
        }

        public bool UseAutoBaseSelection
        {
            get { return _settings.USE_AUTO_BASE_SELECTION; }
            set { _settings.USE_AUTO_BASE_SELECTION = value; }
        }
        #endregion
        public string GetDispenserNameAt(int i)
        {
            // No range check; an index past the end of DispenserName throws.
            return DispenserName[i];
        }

        public int NumberOfEnabledTinters
        {
            get
            {
                // Counts slots 0 to 3 using GetDispenserEnabledAt. For example, DispenserEnabled
                // of {"True", "false", "", "True"} gives 2. Entries beyond the fourth are never
                // counted.
                int numberOfEnabled = 0;

                for (int i = 0; i < NumberOfTinters; i++)
                {
                    if (GetDispenserEnabledAt(i))
                    {
                        numberOfEnabled++;
                    }
                }

                return numberOfEnabled;
            }
        }

        public string GetDispenserComportAt(int index)
        {
            // This getter and the brand, protocol, file and path getters below index their
            // collections directly, so every collection needs an entry for the slot.
            return DispenserPort[index];
        }

        public string GetDispenserBrandAt(int index)
        {
            return DispenserBrand[index];
        }

        public string GetDispenserProtocolAt(int index)
        {
            return DispenserProtocol[index];
        }

        public string GetDispenserFileAt(int index)
        {
            return DispenserFile[index];
        }

        public string GetDispenserPathAt(int index)
        {
            return DispenserPath[index];
        }

        /// <summary>
        /// Force a setting save
        /// </summary>
        public void Save()
        {
            // Writes every pending in-memory change at once, including values set through setters
            // that did not save.
            _settings.Save();
        }

        /// <summary>
        /// Note the argument order, value first and index second, unlike SetDispenserEnabled. It
        /// edits one entry in place and saves, but does not raise DispenserChanged.
        /// </summary>
        public void SetLastDispenserPurgeReminderAt(string lastReminder, int index)
        {
            LastDispenserPurgeReminderTime[index] = lastReminder;
            Save();
        }

        /// <summary>
        /// Same order and behavior as the purge reminder setter: edits in place, saves, raises no
        /// event.
        /// </summary>
        public void SetNumberOfCanistersForDispenser(string numberOfCanisters, int index)
        {
            NumberOfCanistersForDispenser[index] = numberOfCanisters;
            Save();
        }


        /// <summary>
        /// Raises DispenserChanged but does not save, as do the protocol, path and file setters
        /// below. Listeners see the new value at once, but it persists only after a later Save.
        /// </summary>
        public void SetDispenserBrandAt(string brand, int index)
        {
            DispenserBrand[index] = brand;
            GenericEventHandlerHelper.FireEvent(DispenserChanged);
        }

        public void SetDispenserProtocolAt(string protocol, int index)
        {
            DispenserProtocol[index] = protocol;
            GenericEventHandlerHelper.FireEvent(DispenserChanged);
        }

        public void SetDispenserPathAt(string filePath, int index)
        {
            DispenserPath[index] = filePath;
            GenericEventHandlerHelper.FireEvent(DispenserChanged);
        }

        public void SetDispenserFileAt(string fileName, int index)
        {
            DispenserFile[index] = fileName;
            GenericEventHandlerHelper.FireEvent(DispenserChanged);
        }

        #region Dispenser settings
        /// <summary>
        /// The dispenser collections are parallel, with one entry per slot at the same index. Their
        /// setters replace the whole collection without saving.
        /// </summary>
        public StringCollection DispenserBrand
        {
            get { return _settings.DISPENSER_BRAND; }
            set { _settings.DISPENSER_BRAND = value; }
        }

        public StringCollection DispenserProtocol
        {
            get { return _settings.DISPENSER_PROTOCOL; }
            set { _settings.DISPENSER_PROTOCOL = value; }
        }

        public StringCollection DispenserPath
        {
            get { return _settings.DISPENSER_PATH; }
            set { _settings.DISPENSER_PATH = value; }
        }

        public StringCollection DispenserFile
        {
            get { return _settings.DISPENSER_FILE; }
            set { _settings.DISPENSER_FILE = value; }
        }

        public StringCollection DispenserEnabled
        {
            get { return _settings.DISPENSER_ENABLED; }
            // The only collection setter that raises DispenserChanged. Like the others it does not
            // save.
            set
            {
                _settings.DISPENSER_ENABLED = value;
                GenericEventHandlerHelper.FireEvent(DispenserChanged);
            }
        }

        public StringCollection DispenserName
        {
            get { return _settings.DISPENSER_NAME; }
            set { _settings.DISPENSER_NAME = value; }
        }

        public StringCollection DispenserPort
        {
            get { return _settings.DISPENSER_PORT; }
            set { _settings.DISPENSER_PORT = value; }
        }

        /// <summary>
        /// There is no per-index accessor for canister units or purge intervals here; callers index
        /// the collections themselves.
        /// </summary>
        public StringCollection DispenserCanisterUnit
        {
            get { return _settings.DISPENSER_CANISTER_UNIT; }
            set { _settings.DISPENSER_CANISTER_UNIT = value; }
        }

        public StringCollection DispenserPurgeInterval
        {
            get { return _settings.DISPENSER_PURGE_INTERVAL; }
            set { _settings.DISPENSER_PURGE_INTERVAL = value; }
        }

        public bool MenuShowMoreFormulas
        {
            // The menu and formula-editing flags below do not save on assignment.
            get { return _settings.MENU_SHOW_MORE_FORMULAS; }
            set { _settings.MENU_SHOW_MORE_FORMULAS = value; }
        }

        public bool MenuShowMoreFormulasAutomatically
        {
            get { return _settings.MENU_SHOW_MORE_FORMULAS_AUTOMATICALLY; }
            set { _settings.MENU_SHOW_MORE_FORMULAS_AUTOMATICALLY = value; }
        }

        public bool AllowEditFormulas
        {
            get { return _settings.ALLOW_EDIT_FORMULAS; }
            set { _settings.ALLOW_EDIT_FORMULAS = value; }
        }

        public bool AllowCorrectFormulas
        {
            get { return _settings.ALLOW_CORRECTION_FORMULAS; }
            set { _settings.ALLOW_CORRECTION_FORMULAS = value; }
        }

        public EAveragingSetting AveragingSetting
        {
            // Unknown or empty text reads as Off. Unlike BaseSelectionMethod, the setter does not
            // save.
            get
            {
                EAveragingSetting averagingSettings;
                if (Enum.TryParse(_settings.MEASUREMENT_AVERAGING, out averagingSettings))
                    return averagingSettings;
                return EAveragingSetting.Off;
            }
            set { _settings.MEASUREMENT_AVERAGING = value.ToString(); }
        }

        /// <summary>
        /// An unparsable stored value reads as Traditional. The setter saves immediately.
        /// </summary>
        public EBaseSelectionMethod BaseSelectionMethod
        {
            get
            {
                EBaseSelectionMethod selectionMethod;
                if (Enum.TryParse(_settings.BASE_SELECTION_METHOD, out selectionMethod))
                    return selectionMethod;
                return EBaseSelectionMethod.Traditional;
            }
            set
            {
                _settings.BASE_SELECTION_METHOD = value.ToString();
                _settings.Save();
            }
        }

        /// <summary>
        /// Neither auto-sheen flag saves on assignment.
        /// </summary>
        public bool AutoSheenEnable
        {
            get { return _settings.AUTO_SHEEN_ENABLE; }
            set { _settings.AUTO_SHEEN_ENABLE = value; }
        }

        public bool PortableAutoSheenEnable
        {
            get { return _settings.PORTABLE_AUTO_SHEEN_ENABLE; }
            set { _settings.PORTABLE_AUTO_SHEEN_ENABLE = value; }
        }

        public bool AutoPrintWhenTinting
        {
            // Backed by the PrintWhenTinting setting, and saved at once.
            get { return _settings.PrintWhenTinting; }
            set
            {
                _settings.PrintWhenTinting = value;
                Save();
            }
        }

        public string CustomLabelTitle
        {
            get { return _settings.CustomLabelTitle; }
            // Saves at once.
            set
            {
                _settings.CustomLabelTitle = value;
                Save();
            }
        }
        #endregion

        #region Palette Search Settings

        /// <summary>
        /// Light source to use in palette search
        /// </summary>
        public int PaletteSearchDaylightIlluminantObserver
        {
            // The palette search values in this region are each saved as soon as they are set.
            get { return _settings.PaletteSearchDaylightIlluminantObserver; }
            set
            {
                _settings.PaletteSearchDaylightIlluminantObserver = value;
                Save();
            }
        }

        /// <summary>
        /// Light source to use in palette search
        /// </summary>
        public int PaletteSearchIncandecentIlluminantObserver
        {
            get { return _settings.PaletteSearchIncandecentIlluminantObserver; }
            set
            {
                _settings.PaletteSearchIncandecentIlluminantObserver = value;
                Save();
            }
        }

        /// <summary>
        /// Light source to use in palette search
        /// </summary>
        public int PaletteSearchFlorescentIlluminantObserver
        {
            get { return _settings.PaletteSearchFlorescentIlluminantObserver; }
            set
            {
                _settings.PaletteSearchFlorescentIlluminantObserver = value;
                Save();
            }
        }

        /// <summary>
        /// Light source to use in palette search
        /// </summary>
        public int PaletteSearchIlluminant
        {
            // A negative stored value reads as 0, so a stored -1 gives 0. The setter stores
            // whatever it is given, so a negative value stays in settings and is clamped only on
            // read.
            get { return _settings.PaletteSearchIlluminant >= 0 ? _settings.PaletteSearchIlluminant : 0; }
            set
            {
                _settings.PaletteSearchIlluminant = value;
                Save();
            }
        }

        /// <summary>
        /// Is ranking Excellent to use for search
        /// </summary>
        public float PaletteSearchSearchQualityExcellent
        {
            // No range check; the stored float is returned as is.
            get { return _settings.PaletteSearchSearchQualityExcellent; }
            set
            {
                _settings.PaletteSearchSearchQualityExcellent = value;
                Save();
            }
        }

        /// <summary>
        /// Is ranking Good to use for search
        /// </summary>
        public float PaletteSearchSearchQualityGood
        {
            get { return _settings.PaletteSearchSearchQualityGood; }
            set
            {
                _settings.PaletteSearchSearchQualityGood = value;
                Save();
            }
        }

        /// <summary>
        /// Is ranking Acceptable to use for search
        /// </summary>
        public float PaletteSearchSearchQualityAcceptable
        {
            get { return _settings.PaletteSearchSearchQualityAcceptable; }
            set
            {
                _settings.PaletteSearchSearchQualityAcceptable = value;
                Save();
            }
        }

        public bool PaletteSearchShowLightingSelection
        {
            get { return _settings.PaletteSearchShowLightingSelection; }
            set
            {
                _settings.PaletteSearchShowLightingSelection = value;
                Save();
            }
        }

        public int PaletteSearchDifferenceFunction
        {
            // An int code, passed through without validation.
            get { return _settings.PaletteSearchDifferenceFunction; }
            set
            {
                _settings.PaletteSearchDifferenceFunction = value;
                Save();
            }
        }

        #endregion

        #region External Button 

        public string CustomButton1Path
        {
            // The custom button paths and names do not save on assignment.
            get { return _settings.CustomButton1Path; }
            set { _settings.CustomButton1Path = value; }
        }
        public string CustomButton2Path
        {
            get { return _settings.CustomButton2Path; }
            set { _settings.CustomButton2Path = value; }
        }
        public string CustomButton3Path
        {
            get { return _settings.CustomButton3Path; }
            set { _settings.CustomButton3Path = value; }
        }

        public string CustomButton1Name

        {

            get { return _settings.CustomButton1Name; }

            set { _settings.CustomButton1Name = value; }

        }

        public string CustomButton2Name

        {

            get { return _settings.CustomButton2Name; }

            set { _settings.CustomButton2Name = value; }

        }

        public string CustomButton3Name

        {

            get { return _settings.CustomButton3Name; }

            set { _settings.CustomButton3Name = value; }

        }
        public bool ExternalButton1Checked

        {

            get { return _settings.ExternalButton1Checked; }

            // Each external-button flag saves at once, unlike the button paths and names.
            set
            {
                _settings.ExternalButton1Checked = value;
                Save();
            }

        }
        public bool ExternalButton2Checked

        {

            get { return _settings.ExternalButton2Checked; }

            set
            {
                _settings.ExternalButton2Checked = value;
                Save();
            }

        }
        public bool ExternalButton3Checked

        {

            get { return _settings.ExternalButton3Checked; }

            set
            {
                _settings.ExternalButton3Checked = value;
                Save();
            }

        }
        #endregion
        public bool CapsureSyncChecked
        {
            // Does not save on assignment.
            get { return _settings.CAPSURE_SYNC_CHECKED; }
            set { _settings.CAPSURE_SYNC_CHECKED = value; }
        }

        #region Formulation Costing Settings
        public List<string> CurrencyCodes
        {
            // Reads the cached file fresh on every access and returns a new list each time. The
            // install directory is joined directly to "Cache\\currencycodelist.txt", so a
            // directory of C:\App\ gives C:\App\Cache\currencycodelist.txt. If the file is missing
            // the list is empty.
            get
            {
                var ret = new List<string>();
                string fileName = string.Format("{0}Cache\\currencycodelist.txt", WombatConfig.GetInstallDirectory());
                if (File.Exists(fileName))
                {
                    using (StreamReader SW = File.OpenText(fileName))
                    {
                        String line = SW.ReadLine();
                        // Reading stops at the first empty line as well as at end of file, so
                        // codes after a blank line are not returned.
                        while (!String.IsNullOrEmpty(line))
                        {
                            ret.Add(line);
                            line = SW.ReadLine();
                        }
                    };
                }
                return ret;
            }
        }


        public string SelectedFormulaCostColorantSetName
        {
            get { return _settings.SelectedFormulaCostColorantSetName; }
            // This setter and SelectedPriceBandUnit both save at once.
            set
            {
                _settings.SelectedFormulaCostColorantSetName = value;
                Save();
            }
        }

        public string SelectedPriceBandUnit
        {
            get { return _settings.SelectedPriceBandUnit; }
            set { _settings.SelectedPriceBandUnit = value; Save(); }
        } 
        #endregion
        #region iMatch FormulationSettings

        /// <summary>
        /// An unparsable stored value reads as OpacityControlNone.
        /// </summary>
        public EOpacityControl OpacityControl
        {
            get
            {
                EOpacityControl eOpacityControl;
                if (Enum.TryParse(_settings.iMatchOpacityControl, out eOpacityControl))
                    return eOpacityControl;
                return EOpacityControl.OpacityControlNone;
            }
            set
            {
                _settings.iMatchOpacityControl = value.ToString();
                _settings.Save();
            }
        }

        /// <summary>
        /// Saves at once, as do the other formulation settings below, except LchWeights and
        /// Illuminants.
        /// </summary>
        public double ContrastRatio
        {
            get { return _settings.iMatchFormulationContrastRatio; }
            set
            {
                _settings.iMatchFormulationContrastRatio = value;
                _settings.Save();
            }
        }

        public bool UseIFSDefaults
        {
            get { return _settings.iMatchUseIFSDefaults; }
            set
            {
                _settings.iMatchUseIFSDefaults = value;
                _settings.Save();
            }
        }

        /// <summary>
        /// An unparsable stored value reads as InputModeWeight.
        /// </summary>
        public EInputMode InputMode
        {
            get
            {
                EInputMode eInputMode;
                if (Enum.TryParse(_settings.iMatchFormulationInputMode, out eInputMode))
                    return eInputMode;
                return EInputMode.InputModeWeight; ;
            }
            set
            {
                _settings.iMatchFormulationInputMode = value.ToString();
                _settings.Save();
            }
        }


            public double[] Thickness
            {
                // Returns a new two-element array: the stored thickness followed by 0. Setting
                // {12.5, 3} reads back as {12.5, 0}. Only value[0] is saved, and an empty array
                // throws.
                get { return new[] {_settings.iMatchFormulationThickness, 0D}; }
                set
                {
                    _settings.iMatchFormulationThickness = value[0];
                    _settings.Save();
                }
            }
     
        public bool FullCombinatorial
        {
            get { return _settings.iMatchFormulationFullCombinatorial; }
            set
            {
                _settings.iMatchFormulationFullCombinatorial = value;
                _settings.Save();
            }
        }

        /// <summary>
        /// No bounds are applied to the component count here.
        /// </summary>
        public int MaxNumberOfComponents
        {
            get { return _settings.iMatchFormulationMaxNumberOfComponents; }
            set
            {
                _settings.iMatchFormulationMaxNumberOfComponents = value;
                _settings.Save();
            }
        }

        /// <summary>
        /// An unparsable stored value reads as CIELAB.
        /// </summary>
        public EColorEquation ColorEquation
        {
            get
            {
                EColorEquation eColorEquation;
                if (Enum.TryParse(_settings.iMatchFormulationColorEquation, out eColorEquation))
                    return eColorEquation;
                return EColorEquation.CIELAB;
            }
            set
            {
                _settings.iMatchFormulationColorEquation = value.ToString();
                _settings.Save();
            }
        }

        public double[] LchWeights
        {
            // Returns a new array of L, C and H weights, so editing the returned array does not
            // change settings.
            get { return new[] { _settings.iMatchLWeight, _settings.iMatchCWeight, _settings.iMatchHWeight }; }
            // Needs at least three elements, and any beyond the third are ignored. Unlike the
            // neighbouring settings, this does not save.
            set
            {
                _settings.iMatchLWeight = value[0];
                _settings.iMatchCWeight = value[1];
                _settings.iMatchHWeight = value[2];
            }
        }

        public EIlluminantID[] Illuminants
        {
            get
            {
                try
                {
                    // Stored as comma-separated member names. Only the first three parts are
                    // examined; more parts are ignored.
                    string[] savedIlluminants = _settings.iMatchIlluminantSelections.Split(',');
                    var illuminants = new List<EIlluminantID>();
                    EIlluminantID illuminantID;
                    if (Enum.TryParse(savedIlluminants[0], out illuminantID))
                        illuminants.Add(illuminantID);
                    if (Enum.TryParse(savedIlluminants[1], out illuminantID))
                        illuminants.Add(illuminantID);
                    if (Enum.TryParse(savedIlluminants[2], out illuminantID))
                        illuminants.Add(illuminantID);
                    // If any of the three fails to parse, the whole selection is replaced by the
                    // defaults rather than partly kept. Fewer than three parts or a null setting
                    // also throw into the same fallback.
                    if (illuminants.Count != 3)
                        throw new Exception();
                    return illuminants.ToArray();
                }
                catch (Exception)
                {
                    // The fallback order is D65, TL84, A.
                    return new[] { EIlluminantID.ILLUMINANT_ID_D65, EIlluminantID.ILLUMINANT_ID_TL84, EIlluminantID.ILLUMINANT_ID_A };
                }
            }
            set
            {
                // Writes the member names of the first three elements, so the getter can parse
                // them back. Fewer than three elements throws. This does not save.
                _settings.iMatchIlluminantSelections = string.Format("{0},{1},{2}", value[0], value[1], value[2]);
            }
        }

        /// <summary>
        /// An unparsable stored value reads as TenDegree.
        /// </summary>
        public EObserver Observer
        {
            get
            {
                EObserver eObserver;
                if (Enum.TryParse(_settings.iMatchFormulationObserver, out eObserver))
                    return eObserver;
                return EObserver.TenDegree;
            }
            set
            {
                _settings.iMatchFormulationObserver = value.ToString();
                _settings.Save();
            }
        }

        public double TraditionalDETarget
        {
            // This DE target and the M2 target below are saved at once.
            get { return _settings.iMatchFormulationTraditionalDETarget; }
            set
            {
                _settings.iMatchFormulationTraditionalDETarget = value;
                _settings.Save();
            }
        }

        public double TraditionalM2Target
        {
            get { return _settings.iMatchFormulationTraditionalM2Target; }
            set
            {
                _settings.iMatchFormulationTraditionalM2Target = value;
                _settings.Save();
            }
        }
        #endregion
        public string ConnectionMethod552
        {
            // Each connection method below is kept as text with no validation and saved at once.
            get { return _settings.ConnectionMethod552; }
            set
            {
                _settings.ConnectionMethod552 = value;
                _settings.Save();
            }
        }
        public string ConnectionMethodSP52
        {
            get { return _settings.ConnectionMethodSP52; }
            set
            {
                _settings.ConnectionMethodSP52 = value;
                _settings.Save();
            }
        }
        public string ConnectionMethodSp6x
        {
            get { return _settings.ConnectionMethodSp6x; }
            set
            {
                _settings.ConnectionMethodSp6x = value;
                _settings.Save();
            }
        }
        public string ConnectionMethodCfs57
        {
            get { return _settings.ConnectionMethodCfs57; }
            set
            {
                _settings.ConnectionMethodCfs57 = value;
                _settings.Save();
            }
        }
        public string ConnectionMethodCf57
        {
            get { return _settings.ConnectionMethodCf57; }
            set
            {
                _settings.ConnectionMethodCf57 = value;
                _settings.Save();
            }
        }
        public string ConnectionMethodRM400
        {
            get { return _settings.ConnectionMethodRM400; }
            set
            {
                _settings.ConnectionMethodRM400 = value;
                _settings.Save();
            }
        }
        public string ConnectionMethodRM425
        {
            get { return _settings.ConnectionMethodRM425; }
            set
            {
                _settings.ConnectionMethodRM425 = value;
                _settings.Save();
            }
        }
        public string ConnectionMethodRM61
        {
            get { return _settings.ConnectionMethodRM61; }
            set
            {
                _settings.ConnectionMethodRM61 = value;
                _settings.Save();
            }
        }
        public string ConnectionMethod96x
        {
            get { return _settings.ConnectionMethod96x; }
            set
            {
                _settings.ConnectionMethod96x = value;
                _settings.Save();
            }
        }
        public string Sp6xInstrumentType
        {
            get { return _settings.Sp6xInstrumentType; }
            // Saves at once.
            set
            {
                _settings.Sp6xInstrumentType = value;
                _settings.Save();
            }
        }
        /// <summary>
        /// Read-only here; this and AutoUpdateKeyWebService can only be changed in the settings
        /// store itself.
        /// </summary>
        public string AutoUpdateWebService
        {
            get { return _settings.AutoUpdateWebService; }
        }
        public string AutoUpdateKeyWebService
        {
            get { return _settings.AutoUpdateKeyWebService; }
        }
    }
}
