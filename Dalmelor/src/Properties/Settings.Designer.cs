//------------------------------------------------------------------------------
// Settings of the main program (user scope): every key that Dalmelor, SettingsWrapper and
// VALNEVIK_AutoDBUpdater read. Defaults let the program start on this machine; servers are local.
//------------------------------------------------------------------------------

namespace Dalmelor.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.0.0.0")]
    public sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsUpgraded {
            get {
                return ((bool)(this["IsUpgraded"]));
            }
            set {
                this["IsUpgraded"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CURRENT_CULTURE {
            get {
                return ((string)(this["CURRENT_CULTURE"]));
            }
            set {
                this["CURRENT_CULTURE"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CUSTOM_TITLE_TEXT {
            get {
                return ((string)(this["CUSTOM_TITLE_TEXT"]));
            }
            set {
                this["CUSTOM_TITLE_TEXT"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DEFAULT_COLORHARMONY_SOURCE_PARTNUMBER {
            get {
                return ((string)(this["DEFAULT_COLORHARMONY_SOURCE_PARTNUMBER"]));
            }
            set {
                this["DEFAULT_COLORHARMONY_SOURCE_PARTNUMBER"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsCrossPaintLinesLookup {
            get {
                return ((bool)(this["IsCrossPaintLinesLookup"]));
            }
            set {
                this["IsCrossPaintLinesLookup"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string UPCSetName {
            get {
                return ((string)(this["UPCSetName"]));
            }
            set {
                this["UPCSetName"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int FormulaViewFormat {
            get {
                return ((int)(this["FormulaViewFormat"]));
            }
            set {
                this["FormulaViewFormat"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int FormulaSearchOption {
            get {
                return ((int)(this["FormulaSearchOption"]));
            }
            set {
                this["FormulaSearchOption"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ALLOW_CUSTOM_CAN_SIZES {
            get {
                return ((bool)(this["ALLOW_CUSTOM_CAN_SIZES"]));
            }
            set {
                this["ALLOW_CUSTOM_CAN_SIZES"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Gallons")]
        public string CustomCanSizeUnit {
            get {
                return ((string)(this["CustomCanSizeUnit"]));
            }
            set {
                this["CustomCanSizeUnit"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" />")]
        public global::System.Collections.Specialized.StringCollection ENABLED_COLOR_COLLECTION_COLORS {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["ENABLED_COLOR_COLLECTION_COLORS"]));
            }
            set {
                this["ENABLED_COLOR_COLLECTION_COLORS"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" />")]
        public global::System.Collections.Specialized.StringCollection DISABLED_COLOR_COLLECTION_COLORS {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["DISABLED_COLOR_COLLECTION_COLORS"]));
            }
            set {
                this["DISABLED_COLOR_COLLECTION_COLORS"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" />")]
        public global::System.Collections.Specialized.StringCollection ENABLED_PAINT_LINES {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["ENABLED_PAINT_LINES"]));
            }
            set {
                this["ENABLED_PAINT_LINES"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" />")]
        public global::System.Collections.Specialized.StringCollection DISABLED_PAINT_LINES {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["DISABLED_PAINT_LINES"]));
            }
            set {
                this["DISABLED_PAINT_LINES"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" />")]
        public global::System.Collections.Specialized.StringCollection SelectedBarCodeSetForDatabase {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["SelectedBarCodeSetForDatabase"]));
            }
            set {
                this["SelectedBarCodeSetForDatabase"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AutoGenFormulaCodes {
            get {
                return ((bool)(this["AutoGenFormulaCodes"]));
            }
            set {
                this["AutoGenFormulaCodes"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool KioskMode {
            get {
                return ((bool)(this["KioskMode"]));
            }
            set {
                this["KioskMode"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool FormulaRounding {
            get {
                return ((bool)(this["FormulaRounding"]));
            }
            set {
                this["FormulaRounding"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ColorHarmony {
            get {
                return ((bool)(this["ColorHarmony"]));
            }
            set {
                this["ColorHarmony"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool CustomerFiles {
            get {
                return ((bool)(this["CustomerFiles"]));
            }
            set {
                this["CustomerFiles"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool MeasureColor {
            get {
                return ((bool)(this["MeasureColor"]));
            }
            set {
                this["MeasureColor"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool FormulaCorrection {
            get {
                return ((bool)(this["FormulaCorrection"]));
            }
            set {
                this["FormulaCorrection"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ManualEntryEditing {
            get {
                return ((bool)(this["ManualEntryEditing"]));
            }
            set {
                this["ManualEntryEditing"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ToolsTips {
            get {
                return ((bool)(this["ToolsTips"]));
            }
            set {
                this["ToolsTips"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool PaletteSearch {
            get {
                return ((bool)(this["PaletteSearch"]));
            }
            set {
                this["PaletteSearch"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ColorLookup {
            get {
                return ((bool)(this["ColorLookup"]));
            }
            set {
                this["ColorLookup"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool LanguageSelection {
            get {
                return ((bool)(this["LanguageSelection"]));
            }
            set {
                this["LanguageSelection"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool MENU_SHOW_MORE_FORMULAS {
            get {
                return ((bool)(this["MENU_SHOW_MORE_FORMULAS"]));
            }
            set {
                this["MENU_SHOW_MORE_FORMULAS"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool MENU_SHOW_MORE_FORMULAS_AUTOMATICALLY {
            get {
                return ((bool)(this["MENU_SHOW_MORE_FORMULAS_AUTOMATICALLY"]));
            }
            set {
                this["MENU_SHOW_MORE_FORMULAS_AUTOMATICALLY"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ALLOW_EDIT_FORMULAS {
            get {
                return ((bool)(this["ALLOW_EDIT_FORMULAS"]));
            }
            set {
                this["ALLOW_EDIT_FORMULAS"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ALLOW_CORRECTION_FORMULAS {
            get {
                return ((bool)(this["ALLOW_CORRECTION_FORMULAS"]));
            }
            set {
                this["ALLOW_CORRECTION_FORMULAS"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Data Source=localhost\\MELBEZA;Initial Catalog=CUSTOMER;Persist Security Info=True;User ID=sa;Password=YOUR_PASSWORD")]
        public string ConnectionString {
            get {
                return ((string)(this["ConnectionString"]));
            }
            set {
                this["ConnectionString"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("IQ/etZLXtKFA+0miFEWiR20Pv9KVrFZXjMtrQr01ABOUYAg/QNYBZkHe+TGqwmbB")]
        public string ConnectionCredentials {
            get {
                return ((string)(this["ConnectionCredentials"]));
            }
            set {
                this["ConnectionCredentials"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public string SqlMaxRows {
            get {
                return ((string)(this["SqlMaxRows"]));
            }
            set {
                this["SqlMaxRows"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("30")]
        public string SqlConnectionTimeout {
            get {
                return ((string)(this["SqlConnectionTimeout"]));
            }
            set {
                this["SqlConnectionTimeout"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ConnectedServer {
            get {
                return ((string)(this["ConnectedServer"]));
            }
            set {
                this["ConnectedServer"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string RESTORE_CUSTOMER_DB_PATH {
            get {
                return ((string)(this["RESTORE_CUSTOMER_DB_PATH"]));
            }
            set {
                this["RESTORE_CUSTOMER_DB_PATH"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string BACKUP_CUSTOMER_DB_PATH {
            get {
                return ((string)(this["BACKUP_CUSTOMER_DB_PATH"]));
            }
            set {
                this["BACKUP_CUSTOMER_DB_PATH"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AUTO_BACKUP_CUSTOMER_DB_PATH {
            get {
                return ((string)(this["AUTO_BACKUP_CUSTOMER_DB_PATH"]));
            }
            set {
                this["AUTO_BACKUP_CUSTOMER_DB_PATH"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AUTO_BACKUP_CUSTOMER_DB_PATH_NEW {
            get {
                return ((string)(this["AUTO_BACKUP_CUSTOMER_DB_PATH_NEW"]));
            }
            set {
                this["AUTO_BACKUP_CUSTOMER_DB_PATH_NEW"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("7")]
        public string AUTO_BACKUP_INTERVAL {
            get {
                return ((string)(this["AUTO_BACKUP_INTERVAL"]));
            }
            set {
                this["AUTO_BACKUP_INTERVAL"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string EXPORT_CUSTOMER_DB_PATH {
            get {
                return ((string)(this["EXPORT_CUSTOMER_DB_PATH"]));
            }
            set {
                this["EXPORT_CUSTOMER_DB_PATH"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string EXPORT_CUSTOMER_DB_FILE {
            get {
                return ((string)(this["EXPORT_CUSTOMER_DB_FILE"]));
            }
            set {
                this["EXPORT_CUSTOMER_DB_FILE"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string IMPORT_CUSTOMER_DB_FILE {
            get {
                return ((string)(this["IMPORT_CUSTOMER_DB_FILE"]));
            }
            set {
                this["IMPORT_CUSTOMER_DB_FILE"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string HOUSEKEEPING_PASSWORD {
            get {
                return ((string)(this["HOUSEKEEPING_PASSWORD"]));
            }
            set {
                this["HOUSEKEEPING_PASSWORD"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Printer {
            get {
                return ((string)(this["Printer"]));
            }
            set {
                this["Printer"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int LabelTemplateType {
            get {
                return ((int)(this["LabelTemplateType"]));
            }
            set {
                this["LabelTemplateType"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LabelTemplate {
            get {
                return ((string)(this["LabelTemplate"]));
            }
            set {
                this["LabelTemplate"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CustomLabelTitle {
            get {
                return ((string)(this["CustomLabelTitle"]));
            }
            set {
                this["CustomLabelTitle"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool PrintWhenTinting {
            get {
                return ((bool)(this["PrintWhenTinting"]));
            }
            set {
                this["PrintWhenTinting"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public string DISPLAY_DISPENSER_CONFIRMATION {
            get {
                return ((string)(this["DISPLAY_DISPENSER_CONFIRMATION"]));
            }
            set {
                this["DISPLAY_DISPENSER_CONFIRMATION"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ENABLE_BARCODE_SCANNING {
            get {
                return ((bool)(this["ENABLE_BARCODE_SCANNING"]));
            }
            set {
                this["ENABLE_BARCODE_SCANNING"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool REQUIRE_BARCODE_SCANNING_WHEN_TINTING {
            get {
                return ((bool)(this["REQUIRE_BARCODE_SCANNING_WHEN_TINTING"]));
            }
            set {
                this["REQUIRE_BARCODE_SCANNING_WHEN_TINTING"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SendBarcodeToDispenser {
            get {
                return ((bool)(this["SendBarcodeToDispenser"]));
            }
            set {
                this["SendBarcodeToDispenser"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\r\n  <string>False</string>\r\n  <string>False</string>\r\n  <string>False</string>\r\n  <string>False</string>\r\n</ArrayOfString>")]
        public global::System.Collections.Specialized.StringCollection DISPENSER_ENABLED {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["DISPENSER_ENABLED"]));
            }
            set {
                this["DISPENSER_ENABLED"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\r\n  <string />\r\n  <string />\r\n  <string />\r\n  <string />\r\n</ArrayOfString>")]
        public global::System.Collections.Specialized.StringCollection DISPENSER_NAME {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["DISPENSER_NAME"]));
            }
            set {
                this["DISPENSER_NAME"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\r\n  <string />\r\n  <string />\r\n  <string />\r\n  <string />\r\n</ArrayOfString>")]
        public global::System.Collections.Specialized.StringCollection DISPENSER_PORT {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["DISPENSER_PORT"]));
            }
            set {
                this["DISPENSER_PORT"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\r\n  <string />\r\n  <string />\r\n  <string />\r\n  <string />\r\n</ArrayOfString>")]
        public global::System.Collections.Specialized.StringCollection DISPENSER_BRAND {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["DISPENSER_BRAND"]));
            }
            set {
                this["DISPENSER_BRAND"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\r\n  <string />\r\n  <string />\r\n  <string />\r\n  <string />\r\n</ArrayOfString>")]
        public global::System.Collections.Specialized.StringCollection DISPENSER_PROTOCOL {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["DISPENSER_PROTOCOL"]));
            }
            set {
                this["DISPENSER_PROTOCOL"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\r\n  <string />\r\n  <string />\r\n  <string />\r\n  <string />\r\n</ArrayOfString>")]
        public global::System.Collections.Specialized.StringCollection DISPENSER_PATH {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["DISPENSER_PATH"]));
            }
            set {
                this["DISPENSER_PATH"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\r\n  <string />\r\n  <string />\r\n  <string />\r\n  <string />\r\n</ArrayOfString>")]
        public global::System.Collections.Specialized.StringCollection DISPENSER_FILE {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["DISPENSER_FILE"]));
            }
            set {
                this["DISPENSER_FILE"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\r\n  <string />\r\n  <string />\r\n  <string />\r\n  <string />\r\n</ArrayOfString>")]
        public global::System.Collections.Specialized.StringCollection DISPENSER_CANISTER_UNIT {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["DISPENSER_CANISTER_UNIT"]));
            }
            set {
                this["DISPENSER_CANISTER_UNIT"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\r\n  <string />\r\n  <string />\r\n  <string />\r\n  <string />\r\n</ArrayOfString>")]
        public global::System.Collections.Specialized.StringCollection DISPENSER_PURGE_INTERVAL {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["DISPENSER_PURGE_INTERVAL"]));
            }
            set {
                this["DISPENSER_PURGE_INTERVAL"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\r\n  <string />\r\n  <string />\r\n  <string />\r\n  <string />\r\n</ArrayOfString>")]
        public global::System.Collections.Specialized.StringCollection LastDispenserPurgeReminderTimes {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["LastDispenserPurgeReminderTimes"]));
            }
            set {
                this["LastDispenserPurgeReminderTimes"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\r\n  <string />\r\n  <string />\r\n  <string />\r\n  <string />\r\n</ArrayOfString>")]
        public global::System.Collections.Specialized.StringCollection NumberOfCanistersForDispenser {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["NumberOfCanistersForDispenser"]));
            }
            set {
                this["NumberOfCanistersForDispenser"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\r\n  <string />\r\n  <string />\r\n  <string />\r\n  <string />\r\n</ArrayOfString>")]
        public global::System.Collections.Specialized.StringCollection IsCanisterUnitLiters {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["IsCanisterUnitLiters"]));
            }
            set {
                this["IsCanisterUnitLiters"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("None")]
        public string CURRENTLY_SELECTED_INSTRUMENT {
            get {
                return ((string)(this["CURRENTLY_SELECTED_INSTRUMENT"]));
            }
            set {
                this["CURRENTLY_SELECTED_INSTRUMENT"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("None")]
        public string CURRENTLY_SELECTED_PORTABLE_INSTRUMENT {
            get {
                return ((string)(this["CURRENTLY_SELECTED_PORTABLE_INSTRUMENT"]));
            }
            set {
                this["CURRENTLY_SELECTED_PORTABLE_INSTRUMENT"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool USE_AUTO_ILLUMINANT_SELECTION {
            get {
                return ((bool)(this["USE_AUTO_ILLUMINANT_SELECTION"]));
            }
            set {
                this["USE_AUTO_ILLUMINANT_SELECTION"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool USE_AUTO_BASE_SELECTION {
            get {
                return ((bool)(this["USE_AUTO_BASE_SELECTION"]));
            }
            set {
                this["USE_AUTO_BASE_SELECTION"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Off")]
        public string MEASUREMENT_AVERAGING {
            get {
                return ((string)(this["MEASUREMENT_AVERAGING"]));
            }
            set {
                this["MEASUREMENT_AVERAGING"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string BASE_SELECTION_METHOD {
            get {
                return ((string)(this["BASE_SELECTION_METHOD"]));
            }
            set {
                this["BASE_SELECTION_METHOD"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AUTO_SHEEN_ENABLE {
            get {
                return ((bool)(this["AUTO_SHEEN_ENABLE"]));
            }
            set {
                this["AUTO_SHEEN_ENABLE"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool PORTABLE_AUTO_SHEEN_ENABLE {
            get {
                return ((bool)(this["PORTABLE_AUTO_SHEEN_ENABLE"]));
            }
            set {
                this["PORTABLE_AUTO_SHEEN_ENABLE"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ConnectionMethod552 {
            get {
                return ((string)(this["ConnectionMethod552"]));
            }
            set {
                this["ConnectionMethod552"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ConnectionMethodSP52 {
            get {
                return ((string)(this["ConnectionMethodSP52"]));
            }
            set {
                this["ConnectionMethodSP52"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ConnectionMethodSp6x {
            get {
                return ((string)(this["ConnectionMethodSp6x"]));
            }
            set {
                this["ConnectionMethodSp6x"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ConnectionMethodCfs57 {
            get {
                return ((string)(this["ConnectionMethodCfs57"]));
            }
            set {
                this["ConnectionMethodCfs57"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ConnectionMethodCf57 {
            get {
                return ((string)(this["ConnectionMethodCf57"]));
            }
            set {
                this["ConnectionMethodCf57"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ConnectionMethodRM400 {
            get {
                return ((string)(this["ConnectionMethodRM400"]));
            }
            set {
                this["ConnectionMethodRM400"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ConnectionMethodRM425 {
            get {
                return ((string)(this["ConnectionMethodRM425"]));
            }
            set {
                this["ConnectionMethodRM425"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ConnectionMethodRM61 {
            get {
                return ((string)(this["ConnectionMethodRM61"]));
            }
            set {
                this["ConnectionMethodRM61"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ConnectionMethod96x {
            get {
                return ((string)(this["ConnectionMethod96x"]));
            }
            set {
                this["ConnectionMethod96x"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Sp6xInstrumentType {
            get {
                return ((string)(this["Sp6xInstrumentType"]));
            }
            set {
                this["Sp6xInstrumentType"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int PaletteSearchDaylightIlluminantObserver {
            get {
                return ((int)(this["PaletteSearchDaylightIlluminantObserver"]));
            }
            set {
                this["PaletteSearchDaylightIlluminantObserver"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int PaletteSearchIncandecentIlluminantObserver {
            get {
                return ((int)(this["PaletteSearchIncandecentIlluminantObserver"]));
            }
            set {
                this["PaletteSearchIncandecentIlluminantObserver"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int PaletteSearchFlorescentIlluminantObserver {
            get {
                return ((int)(this["PaletteSearchFlorescentIlluminantObserver"]));
            }
            set {
                this["PaletteSearchFlorescentIlluminantObserver"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int PaletteSearchIlluminant {
            get {
                return ((int)(this["PaletteSearchIlluminant"]));
            }
            set {
                this["PaletteSearchIlluminant"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public float PaletteSearchSearchQualityExcellent {
            get {
                return ((float)(this["PaletteSearchSearchQualityExcellent"]));
            }
            set {
                this["PaletteSearchSearchQualityExcellent"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        public float PaletteSearchSearchQualityGood {
            get {
                return ((float)(this["PaletteSearchSearchQualityGood"]));
            }
            set {
                this["PaletteSearchSearchQualityGood"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3")]
        public float PaletteSearchSearchQualityAcceptable {
            get {
                return ((float)(this["PaletteSearchSearchQualityAcceptable"]));
            }
            set {
                this["PaletteSearchSearchQualityAcceptable"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool PaletteSearchShowLightingSelection {
            get {
                return ((bool)(this["PaletteSearchShowLightingSelection"]));
            }
            set {
                this["PaletteSearchShowLightingSelection"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int PaletteSearchDifferenceFunction {
            get {
                return ((int)(this["PaletteSearchDifferenceFunction"]));
            }
            set {
                this["PaletteSearchDifferenceFunction"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CustomButton1Path {
            get {
                return ((string)(this["CustomButton1Path"]));
            }
            set {
                this["CustomButton1Path"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CustomButton2Path {
            get {
                return ((string)(this["CustomButton2Path"]));
            }
            set {
                this["CustomButton2Path"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CustomButton3Path {
            get {
                return ((string)(this["CustomButton3Path"]));
            }
            set {
                this["CustomButton3Path"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CustomButton1Name {
            get {
                return ((string)(this["CustomButton1Name"]));
            }
            set {
                this["CustomButton1Name"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CustomButton2Name {
            get {
                return ((string)(this["CustomButton2Name"]));
            }
            set {
                this["CustomButton2Name"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CustomButton3Name {
            get {
                return ((string)(this["CustomButton3Name"]));
            }
            set {
                this["CustomButton3Name"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ExternalButton1Checked {
            get {
                return ((bool)(this["ExternalButton1Checked"]));
            }
            set {
                this["ExternalButton1Checked"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ExternalButton2Checked {
            get {
                return ((bool)(this["ExternalButton2Checked"]));
            }
            set {
                this["ExternalButton2Checked"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ExternalButton3Checked {
            get {
                return ((bool)(this["ExternalButton3Checked"]));
            }
            set {
                this["ExternalButton3Checked"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool CAPSURE_SYNC_CHECKED {
            get {
                return ((bool)(this["CAPSURE_SYNC_CHECKED"]));
            }
            set {
                this["CAPSURE_SYNC_CHECKED"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SelectedFormulaCostColorantSetName {
            get {
                return ((string)(this["SelectedFormulaCostColorantSetName"]));
            }
            set {
                this["SelectedFormulaCostColorantSetName"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SelectedPriceBandUnit {
            get {
                return ((string)(this["SelectedPriceBandUnit"]));
            }
            set {
                this["SelectedPriceBandUnit"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string iMatchOpacityControl {
            get {
                return ((string)(this["iMatchOpacityControl"]));
            }
            set {
                this["iMatchOpacityControl"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double iMatchFormulationContrastRatio {
            get {
                return ((double)(this["iMatchFormulationContrastRatio"]));
            }
            set {
                this["iMatchFormulationContrastRatio"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool iMatchUseIFSDefaults {
            get {
                return ((bool)(this["iMatchUseIFSDefaults"]));
            }
            set {
                this["iMatchUseIFSDefaults"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string iMatchFormulationInputMode {
            get {
                return ((string)(this["iMatchFormulationInputMode"]));
            }
            set {
                this["iMatchFormulationInputMode"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double iMatchFormulationThickness {
            get {
                return ((double)(this["iMatchFormulationThickness"]));
            }
            set {
                this["iMatchFormulationThickness"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool iMatchFormulationFullCombinatorial {
            get {
                return ((bool)(this["iMatchFormulationFullCombinatorial"]));
            }
            set {
                this["iMatchFormulationFullCombinatorial"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("4")]
        public int iMatchFormulationMaxNumberOfComponents {
            get {
                return ((int)(this["iMatchFormulationMaxNumberOfComponents"]));
            }
            set {
                this["iMatchFormulationMaxNumberOfComponents"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string iMatchFormulationColorEquation {
            get {
                return ((string)(this["iMatchFormulationColorEquation"]));
            }
            set {
                this["iMatchFormulationColorEquation"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public double iMatchLWeight {
            get {
                return ((double)(this["iMatchLWeight"]));
            }
            set {
                this["iMatchLWeight"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public double iMatchCWeight {
            get {
                return ((double)(this["iMatchCWeight"]));
            }
            set {
                this["iMatchCWeight"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public double iMatchHWeight {
            get {
                return ((double)(this["iMatchHWeight"]));
            }
            set {
                this["iMatchHWeight"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("D65,TL84,A")]
        public string iMatchIlluminantSelections {
            get {
                return ((string)(this["iMatchIlluminantSelections"]));
            }
            set {
                this["iMatchIlluminantSelections"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string iMatchFormulationObserver {
            get {
                return ((string)(this["iMatchFormulationObserver"]));
            }
            set {
                this["iMatchFormulationObserver"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public double iMatchFormulationTraditionalDETarget {
            get {
                return ((double)(this["iMatchFormulationTraditionalDETarget"]));
            }
            set {
                this["iMatchFormulationTraditionalDETarget"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public double iMatchFormulationTraditionalM2Target {
            get {
                return ((double)(this["iMatchFormulationTraditionalM2Target"]));
            }
            set {
                this["iMatchFormulationTraditionalM2Target"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:8765/AutoUpdate/")]
        public string AutoUpdateWebService {
            get {
                return ((string)(this["AutoUpdateWebService"]));
            }
            set {
                this["AutoUpdateWebService"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:8765/AutoUpdateKey/")]
        public string AutoUpdateKeyWebService {
            get {
                return ((string)(this["AutoUpdateKeyWebService"]));
            }
            set {
                this["AutoUpdateKeyWebService"] = value;
            }
        }
    }
}
