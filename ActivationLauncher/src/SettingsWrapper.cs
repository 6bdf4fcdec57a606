/*
 * Adapts the application's saved settings to the settings interfaces used by the launcher and by
 * the instrument drivers. Every setter writes its value and then saves the whole settings store,
 * so each assignment is persisted at once.
 */
using ActivationLauncher.Properties;
using InstrumentDrivers;

namespace ActivationLauncher {
    public class SettingsWrapper : ISettingsWrapper, IInstrumentDriverSettings {
        /// <summary>
        /// Holds Settings.Default, so the properties that use Settings.Default directly and the
        /// saves through this field act on the same store.
        /// </summary>
        private readonly Properties.Settings _settings;

        public SettingsWrapper() {
            _settings = Properties.Settings.Default;
        }

        /// <summary>
        /// Read-only here; the culture name comes straight from the CURRENT_CULTURE setting.
        /// </summary>
        public string CurrentCulture {
            get { return _settings.CURRENT_CULTURE; }
        }
        
        public bool RegisterReminderEnabled {
            get { return _settings.RegisterReminderEnabled;}
            set {
                _settings.RegisterReminderEnabled = !value;
                _settings.Save();
            }
        }

        public bool HideRegisterReminder {
            get { return _settings.HideRegisterReminder; } 
            // Also passes the same value to the RegisterReminderEnabled setter, so two settings
            // change and the store is saved twice.
            set {
                _settings.HideRegisterReminder = value;
                RegisterReminderEnabled = value;
                _settings.Save();
            }
        }

        /// <summary>
        /// The connection methods for each instrument model are kept as plain strings, and this
        /// wrapper doesn't check their content.
        /// </summary>
        public string ConnectionMethod552 {
            get { return Settings.Default.ConnectionMethod552; }
            set {
                Settings.Default.ConnectionMethod552 = value;
                _settings.Save();
            }
        }
        public string ConnectionMethodSP52 {
            get { return Settings.Default.ConnectionMethodSP52; }
            set {
                Settings.Default.ConnectionMethodSP52 = value;
                _settings.Save();
            }
        }
        public string ConnectionMethodSp6x {
            get { return Settings.Default.ConnectionMethodSp6x; }
            set {
                Settings.Default.ConnectionMethodSp6x = value;
                _settings.Save();
            }
        }
        public string ConnectionMethodCfs57 {
            get { return Settings.Default.ConnectionMethodCfs57; }
            set {
                Settings.Default.ConnectionMethodCfs57 = value;
                _settings.Save();
            }
        }
        public string ConnectionMethodCf57 {
            get { return Settings.Default.ConnectionMethodCf57; }
            set {
                Settings.Default.ConnectionMethodCf57 = value;
                _settings.Save();
            }
        }

        public string ConnectionMethodRM400 {
            get { return Settings.Default.ConnectionMethodRM400; }
            set {
                Settings.Default.ConnectionMethodRM400 = value;
                _settings.Save();
            }
        }

        public string ConnectionMethodRM425 {
            get { return Settings.Default.ConnectionMethodRM425; }
            set {
                Settings.Default.ConnectionMethodRM425 = value;
                _settings.Save();
            }
        }

        public string ConnectionMethodRM61 {
            get { return Settings.Default.ConnectionMethodRM61; }
            set {
                Settings.Default.ConnectionMethodRM61 = value;
                _settings.Save();
            }
        }

        public string Sp6xInstrumentType {
            get { return Settings.Default.Sp6xInstrumentType; }
            set {
                Settings.Default.Sp6xInstrumentType = value;
                _settings.Save();
            }
        }

        /// <summary>
        /// Saves through Save, which has the same effect as the direct calls in the other setters.
        /// </summary>
        public string ConnectionMethod96x
        {
            get { return Settings.Default.ConnectionMethod96x; }
            set
            {
                Settings.Default.ConnectionMethod96x = value;
                Save();
            }
        }

        /// <summary>
        /// Persists every setting held in memory, including ones changed elsewhere in the process
        /// without saving.
        /// </summary>
        public void Save() {
            _settings.Save();
        }
    }
}
