/*
 * Exposes the program's settings as typed properties over the string-keyed store of
 * ApplicationSettingsBase, each reading and writing the entry named exactly like the property.
 * Default hands every caller one shared instance. User-scoped entries have setters and start from
 * the value in their DefaultSettingValue attribute. The two web-service addresses have only
 * getters and fall back to their attribute default when the config file gives none.
 */
using System.Configuration;

namespace ActivationLauncher.Properties {
    /// <summary>
    /// The program's settings (user settings are saved per user; the web service addresses are
    /// application settings in the program's .config file).
    /// </summary>
    internal sealed partial class Settings : ApplicationSettingsBase {
        /// <summary>
        /// Synchronized marks this same instance as synchronized and returns it, so access from
        /// several threads locks around the store and the cast back to Settings holds.
        /// </summary>
        private static readonly Settings DefaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default {
            get { return DefaultInstance; }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string CURRENT_CULTURE {
            // The indexer key must match the property name; the settings system finds no property
            // under any other key and throws.
            get { return (string)this["CURRENT_CULTURE"]; }
            set { this["CURRENT_CULTURE"] = value; }
        }

        /// <summary>
        /// The settings system converts the text "True" to a bool, so a user with no saved value
        /// gets true.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool RegisterReminderEnabled {
            get { return (bool)this["RegisterReminderEnabled"]; }
            // A new value lives only in memory until Save is called on the settings.
            set { this["RegisterReminderEnabled"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool HideRegisterReminder {
            get { return (bool)this["HideRegisterReminder"]; }
            set { this["HideRegisterReminder"] = value; }
        }

        /// <summary>
        /// Each connection-method string here starts empty for a user who has never saved one.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string ConnectionMethod552 {
            get { return (string)this["ConnectionMethod552"]; }
            set { this["ConnectionMethod552"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string ConnectionMethodSP52 {
            get { return (string)this["ConnectionMethodSP52"]; }
            set { this["ConnectionMethodSP52"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string ConnectionMethodSp6x {
            get { return (string)this["ConnectionMethodSp6x"]; }
            set { this["ConnectionMethodSp6x"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string ConnectionMethodCfs57 {
            get { return (string)this["ConnectionMethodCfs57"]; }
            set { this["ConnectionMethodCfs57"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string ConnectionMethodCf57 {
            get { return (string)this["ConnectionMethodCf57"]; }
            set { this["ConnectionMethodCf57"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string ConnectionMethodRM400 {
            get { return (string)this["ConnectionMethodRM400"]; }
            set { this["ConnectionMethodRM400"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string ConnectionMethodRM425 {
            get { return (string)this["ConnectionMethodRM425"]; }
            set { this["ConnectionMethodRM425"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string ConnectionMethodRM61 {
            get { return (string)this["ConnectionMethodRM61"]; }
            set { this["ConnectionMethodRM61"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string ConnectionMethod96x {
            get { return (string)this["ConnectionMethod96x"]; }
            set { this["ConnectionMethod96x"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string Sp6xInstrumentType {
            get { return (string)this["Sp6xInstrumentType"]; }
            set { this["Sp6xInstrumentType"] = value; }
        }

        /// <summary>
        /// Being application-scoped, this address cannot be set from code; a value in the config
        /// file overrides the default given here.
        /// </summary>
        [ApplicationScopedSetting, SpecialSetting(SpecialSetting.WebServiceUrl), DefaultSettingValue("http://127.0.0.1:47011/activate.asmx")]
        public string Activate_ProductRegistrationStatus_activate {
            get { return (string)this["Activate_ProductRegistrationStatus_activate"]; }
        }

        [ApplicationScopedSetting, SpecialSetting(SpecialSetting.WebServiceUrl), DefaultSettingValue("http://127.0.0.1:47011/ProdRegister.asmx")]
        public string Activate_ProductRegister_ProdRegister {
            get { return (string)this["Activate_ProductRegister_ProdRegister"]; }
        }
    }
}
