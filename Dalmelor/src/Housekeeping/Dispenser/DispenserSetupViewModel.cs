/*
 * Backs a setup screen for dispensers, reading and writing each dispenser's brand, protocol,
 * folder, file, port, canister unit, purge interval, name and enabled flag through the settings
 * wrapper. DispenserSettingsCommand picks the dispenser by setting the model's
 * CurrentDispenserIndex, and every per-dispenser property then reads and writes the settings slot
 * at that index. Choosing a brand rebuilds the protocol list and selects a protocol. Choosing a
 * protocol raises the visibility properties and may reset the file to the model's default. Brand
 * and protocol reach settings only through DoneCommand, while path, file, port, canister unit,
 * name and purge setters save at once.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Windows.Input;
using log4net;
using SoldaTix;
using SoldaTix.MVVM;
using SoldaTix.Utility;
using EvreRo;
using EvreRo.Tinters;

namespace Dalmelor.Housekeeping.Dispenser
{
    public class DispenserSetupViewModel : ViewModelBase
    {
        private readonly IDispenserSetupModel _dispenserSetupModel;

        private readonly IMessageShower _msgBoxShower;

        private RelayCommand _dispenserSettingsCommand;

        /// <summary>
        /// Zero-based index of the dispenser picked through DispenserSettingsCommand; it mirrors
        /// the model's CurrentDispenserIndex and also picks the log file number, so index 0 reads
        /// TinterLog_1.txt.
        /// </summary>
        private int _currentDispenser;

        private readonly ISettingsWrapper _settings;

        private RelayCommand _doneCommand;

        /// <summary>
        /// Factory that OnIDDConfig calls to get the helper joining folder and file; as a public
        /// field it can be replaced with any other delegate of this type.
        /// </summary>
        public CreateFileUtilsHandler CreateFileUtils = () => new FileUtils();

        /// <summary>
        /// Raised by OnDone with the zero-based index of the dispenser whose settings were just
        /// written.
        /// </summary>
        public event GenericEventWithArgumentHandler<int> UpdateDispenserPurgeInterval;

        private string _selectedDispenserBrand;

        private string _selectedDispenserProtocol;

        /// <summary>
        /// Set while DispenserBrandList or DispenserProtocolList is being cleared and refilled; if
        /// SelectedDispenserBrand is assigned during that time, it does not rebuild the protocol
        /// list.
        /// </summary>
        private bool _isUpdating;

        private RelayCommand _canisterSetupCommand;
        private RelayCommand _iddConfigCommand;
        private RelayCommand _viewDispenserLogCommand;
        private static readonly ILog Log = LogManager.GetLogger(typeof(DispenserSetupViewModel));

        /// <summary>
        /// Only stores the dependencies and creates empty lists; the lists are filled once a
        /// dispenser is picked through DispenserSettingsCommand.
        /// </summary>
        public DispenserSetupViewModel(IDispenserSetupModel dispenserSetupModel, IMessageShower msgboxShower , ISettingsWrapper settings)
        {
            _settings = settings;
            _dispenserSetupModel = dispenserSetupModel;
            _msgBoxShower = msgboxShower;

            DispenserProtocolList = new ObservableCollection<String>();
            DispenserBrandList = new ObservableCollection<String>();
        }

        public ObservableCollection<string> DispenserBrandList { set; get; }

        public string SelectedDispenserBrand 
        {
            get
            {
                return this._selectedDispenserBrand;
            }
            set
            {
                // The default file is reset only when the brand changes from one non-null value to
                // another, so the first assignment from null keeps a stored file; it uses the
                // protocol still selected, before the protocol list is rebuilt below.
                if (this._selectedDispenserBrand != null && value != null && !_selectedDispenserBrand.Equals(value))
                {
                    UpdateDefaultFilename(value);
                }
                this._selectedDispenserBrand = value;
                // The model gets the brand before UpdateProtocolList runs, since that method asks
                // the model for protocols without passing a brand.
                this._dispenserSetupModel.CurrentDispenserBrand = this._selectedDispenserBrand;

                if (!_isUpdating)
                {
                    // Refilling the protocol list selects a protocol, which runs the
                    // SelectedDispenserProtocol setter and, if the protocol changes, resets the
                    // file a second time.
                    this.UpdateProtocolList();
                }

                OnPropertyChanged("SelectedDispenserBrand");
                OnPropertyChanged("FastAndFluidDirect");
            }
        }

        private void UpdateDefaultFilename(string selectedBrand)
        {
            // Goes through the SelectedDispenserFile setter, so the default for this brand and the
            // current protocol is saved to settings at once and replaces any file entered before.
            SelectedDispenserFile = this._dispenserSetupModel.GetDefaultFile(selectedBrand, this._selectedDispenserProtocol);
        }

        public ObservableCollection<string> DispenserProtocolList { set; get; }

        public string SelectedDispenserProtocol 
        {
            get
            {
                return this._selectedDispenserProtocol;
            }
            set
            {
                // The change is noted before the field is overwritten; as with the brand, a move
                // from null does not reset the file.
                bool traceChange = false;
                if (this._selectedDispenserProtocol != null && value != null && !_selectedDispenserProtocol.Equals(value))
                {
                    traceChange = true;
                }
                this._selectedDispenserProtocol = value;
                OnPropertyChanged("SelectedDispenserProtocol");
                OnPropertyChanged("FastAndFluidDirect");
                // Visibility properties depend on both brand and protocol, so they are raised on
                // every assignment, even one that keeps the same value.
                this.UpdateProtocolDependencies();
                if (traceChange)
                {
                    // Example: switching protocol from A to B with brand X stores
                    // GetDefaultFile(X, B) as the dispenser file.
                    UpdateDefaultFilename(this._selectedDispenserBrand);
                }
            }
        }

        public string SelectedDispenserPath
        {
            get
            {
                string path = this._settings.GetDispenserPathAt(this._dispenserSetupModel.CurrentDispenserIndex);
                // An empty or missing stored folder falls back to the model's DefaultPath, so the
                // screen shows that folder when nothing is stored and OnDone can persist it.
                if (string.IsNullOrEmpty(path))
                {
                    path = this._dispenserSetupModel.DefaultPath;
                }
                return path;
            }
            set
            {
                // The value is stored only after validation, so an invalid folder is neither kept
                // nor saved and no change is raised.
                if(!IsValidPath(value))
                {
                    this._msgBoxShower.ShowError(Properties.Strings.InvalidPath);
                    return;
                }
                // Null or empty also passes IsValidPath; storing it makes the getter show
                // DefaultPath again.
                this._settings.DispenserPath[this._dispenserSetupModel.CurrentDispenserIndex] = value;
                this._settings.Save();
                this.OnPropertyChanged("SelectedDispenserPath");
            }
        }

        public string SelectedDispenserFile
        {
            get
            {
                string file = this._settings.GetDispenserFileAt(this._dispenserSetupModel.CurrentDispenserIndex);
                // An empty stored file falls back to the model's default for the selected brand
                // and protocol; the default is not written back here.
                if(string.IsNullOrEmpty(file))
                {
                    file = this._dispenserSetupModel.GetDefaultFile(this._selectedDispenserBrand, this._selectedDispenserProtocol);
                }
                return file;
            }
            set
            {
                // The file name is stored as given, with no check.
                this._settings.DispenserFile[this._dispenserSetupModel.CurrentDispenserIndex] = value;
                this._settings.Save();
                this.OnPropertyChanged("SelectedDispenserFile");
            }
        }

        public bool DisplayDispenserConfirmation
        {
            get
            {
                // bool.ToString writes "True" or "False", so the stored text is compared in lower
                // case.
                return this._settings.DisplayDispenserConfirmation.ToLower().Equals("true");
            }
            set
            {
                this._settings.DisplayDispenserConfirmation = value.ToString();
                this._settings.Save();
                this.OnPropertyChanged("DisplayDispenserConfirmation");
            }
        }

        private void SaveDispenserEnabled(int whichDispenser, string value)
        {
            this._settings.SetDispenserEnabled(whichDispenser, value);
        }

        public bool Dispenser1Enabled 
        {
            get
            {
                // The Count check makes a missing entry read as false instead of indexing past the
                // list; dispensers 2 to 4 follow the same pattern.
                return this._settings.DispenserEnabled.Count >= 1 && this._settings.DispenserEnabled[0].ToLower().Equals("true");
            }
            set
            {
                // Writes "True" or "False", which the getter reads back case-insensitively.
                SaveDispenserEnabled(0, value.ToString());
            }
        }

        public bool Dispenser2Enabled
        {
            get
            {
                return this._settings.DispenserEnabled.Count >= 2 && this._settings.DispenserEnabled[1].ToLower().Equals("true");
            }
            set
            {
                SaveDispenserEnabled(1, value.ToString());
            }
        }

        public bool Dispenser3Enabled
        {
            get
            {
                return this._settings.DispenserEnabled.Count >= 3 && this._settings.DispenserEnabled[2].ToLower().Equals("true");
            }
            set
            {
                SaveDispenserEnabled(2, value.ToString());
            }
        }

        public bool Dispenser4Enabled
        {
            get
            {
                return this._settings.DispenserEnabled.Count >= 4 && this._settings.DispenserEnabled[3].ToLower().Equals("true");
            }
            set
            {
                SaveDispenserEnabled(3, value.ToString());
            }
        }

        private void SaveDispenserName(int whichDispenser, string value)
        {
            // Names are indexed with no count check, so DispenserName needs an entry at each index
            // from 0 to 3 that is read or written.
            this._settings.DispenserName[whichDispenser] = value;
            this._settings.Save();
        }

        public string Dispenser1Name
        {
            get
            {
                return this._settings.DispenserName[0];
            }
            set
            {
                SaveDispenserName(0, value);
            }
        }

        public string Dispenser2Name
        {
            get
            {
                return this._settings.DispenserName[1];
            }
            set
            {
                SaveDispenserName(1, value);
            }
        }

        public string Dispenser3Name
        {
            get
            {
                return this._settings.DispenserName[2];
            }
            set
            {
                SaveDispenserName(2, value);
            }
        }

        public string Dispenser4Name
        {
            get
            {
                return this._settings.DispenserName[3];
            }
            set
            {
                SaveDispenserName(3, value);
            }
        }

        public ObservableCollection<string> DispenserPortList 
        {
            get
            {
                // The model is asked on every read; no list is cached here.
                return this._dispenserSetupModel.GetDispenserPortList();
            }
        }

        public string SelectedDispenserPort 
        {
            get
            {
                return this._settings.DispenserPort[this._dispenserSetupModel.CurrentDispenserIndex];
            }
            set
            {
                this._settings.DispenserPort[this._dispenserSetupModel.CurrentDispenserIndex] = value;
                this._settings.Save();
                this.OnPropertyChanged("SelectedDispenserPort");
            }
        }

        /// <summary>
        /// Replaced by InitCollections from the model each time a dispenser is picked.
        /// </summary>
        public ObservableCollection<string> DispenserCanisterUnitList { private set; get; }
        public string SelectedDispenserCanisterUnit 
        {
            get
            {
                return this._settings.DispenserCanisterUnit[this._dispenserSetupModel.CurrentDispenserIndex];
            }
            set
            {
                this._settings.DispenserCanisterUnit[this._dispenserSetupModel.CurrentDispenserIndex] = value;
                this._settings.Save();
                this.OnPropertyChanged("SelectedDispenserCanisterUnit");
            }
        }

        public bool CanisterSetupVisible
        {
            get
            {
                return this._dispenserSetupModel.CanisterSetupVisible(this._selectedDispenserBrand, this._selectedDispenserProtocol);
            }
        }

        /// <summary>
        /// Returns WPF Visibility names: FAST&amp;Fluid with Direct (IDD) always shows file info,
        /// otherwise the model decides for the Integrated protocol type; "Hidden" keeps the
        /// element's layout space, while FileInfoCollapsed answers the same question with
        /// "Collapsed", which gives the space up.
        /// </summary>
        public string FileInfoVisible 
        {
            get
            {
                if(this.FastAndFluidDirect)
                {
                    return "Visible";
                }
                if(!this._dispenserSetupModel.InfoVisible(ProtocolType.Integrated, this._selectedDispenserBrand, this._selectedDispenserProtocol))
                {
                    return "Hidden";
                }
                return "Visible";
            }
        }

        public string FileInfoCollapsed
        {
            get
            {
                if (this.FastAndFluidDirect)
                {
                    return "Visible";
                }
                if (!this._dispenserSetupModel.InfoVisible(ProtocolType.Integrated, this._selectedDispenserBrand, this._selectedDispenserProtocol))
                {
                    return "Collapsed";
                }
                return "Visible";
            }
        }

        public bool FastAndFluidDirect
        {
            get
            {
                // Both values must match exactly, case included; EmptyStringIfNull lets a null
                // selection compare unequal without throwing.
                return StringUtils.EmptyStringIfNull(this._selectedDispenserBrand).Equals("FAST&Fluid") && StringUtils.EmptyStringIfNull(this._selectedDispenserProtocol).Equals("Direct (IDD)");
            }
        }

        public string RemoteInfoVisible 
        {
            get
            {
                // Remote info follows the model alone, with no FAST&Fluid override.
                if (!this._dispenserSetupModel.InfoVisible(ProtocolType.Remote, this._selectedDispenserBrand, this._selectedDispenserProtocol))
                {
                    return "Hidden";
                }
                return "Visible";
            }
        }

        public string RemoteInfoCollapsed
        {
            get
            {
                if (!this._dispenserSetupModel.InfoVisible(ProtocolType.Remote, this._selectedDispenserBrand, this._selectedDispenserProtocol))
                {
                    return "Collapsed";
                }
                return "Visible";
            }
        }

        public string CanisterUnitPurgeInfoVisible
        {
            get
            {
                if (!this._dispenserSetupModel.InfoVisible(ProtocolType.Direct, this._selectedDispenserBrand, this._selectedDispenserProtocol))
                {
                    return "Hidden";
                }
                return "Visible";
            }
        }

        public string CanisterUnitInfoVisible
        {
            get
            {
                // Brands whose name contains "Ital" hide the canister unit field even when direct
                // info is shown, while CanisterUnitPurgeInfoVisible still shows the purge field
                // for them.
                if (!this._dispenserSetupModel.InfoVisible(ProtocolType.Direct, this._selectedDispenserBrand, this._selectedDispenserProtocol) || this._selectedDispenserBrand.Contains("Ital"))
                {
                    return "Hidden";
                }
                return "Visible";
            }
        }

        public string CanisterUnitInfoCollapsed
        {
            get
            {
                if (!this._dispenserSetupModel.InfoVisible(ProtocolType.Direct, this._selectedDispenserBrand, this._selectedDispenserProtocol))
                {
                    return "Collapsed";
                }
                return "Visible";
            }
        }

        public string PurgeReminderIntervalValue 
        {
            get
            {
                string interval = this._settings.DispenserPurgeInterval[this._dispenserSetupModel.CurrentDispenserIndex];
                // Empty or below-one stored values read as the 24-hour default.
                if(string.IsNullOrEmpty(interval) || int.Parse(interval) < 1)
                {
                    interval = "24";
                }
                return interval;
            }
            set
            {
                try
                {
                    // Accepted values are whole hours from 1 to 168; for example "200" or "abc"
                    // shows the error and puts "24" in the slot, while "48" is stored and saved.
                    int hours = int.Parse(value);
                    if(hours < 1 || hours > 168)
                    {
                        this._msgBoxShower.ShowError(Properties.Strings.CanisterUnitPurgeIntervalError);
                        this._settings.DispenserPurgeInterval[this._dispenserSetupModel.CurrentDispenserIndex] = "24";
                        return;
                    }
                }
                catch(Exception)
                {
                    this._msgBoxShower.ShowError(Properties.Strings.CanisterUnitPurgeIntervalError);
                    this._settings.DispenserPurgeInterval[this._dispenserSetupModel.CurrentDispenserIndex] = "24";
                    return;
                }

                // Only a value inside the range reaches Save and the change notification.
                this._settings.DispenserPurgeInterval[this._dispenserSetupModel.CurrentDispenserIndex] = value;
                this._settings.Save();
                this.OnPropertyChanged("PurgeReminderIntervalValue");
            }
        }

        public ICommand DoneCommand 
        {
            get
            {
                // Commands are created on first read and cached, so bindings get the same instance
                // each time.
                return this._doneCommand ?? (this._doneCommand = new RelayCommand(param => this.OnDone()));
            }
        }

        public ICommand IddConfigCommand
        {
            get
            {
                return this._iddConfigCommand ?? (this._iddConfigCommand = new RelayCommand(param => this.OnIDDConfig()));
            }
        }

        private void OnIDDConfig()
        {
            try
            {
                // An empty stored folder or file is first filled from the displayed values, which
                // include the model's defaults, so the dialog receives a full path even before
                // anything was saved.
                if (StringUtils.IsEmpty(this._settings.DispenserPath[this._dispenserSetupModel.CurrentDispenserIndex]))
                {
                    this._settings.DispenserPath[this._dispenserSetupModel.CurrentDispenserIndex] = this.SelectedDispenserPath;
                }
                if (StringUtils.IsEmpty(this._settings.DispenserFile[this._dispenserSetupModel.CurrentDispenserIndex]))
                {
                    this._settings.DispenserFile[this._dispenserSetupModel.CurrentDispenserIndex] = this.SelectedDispenserFile;
                }
                this._settings.Save();
                string configurationFile = this.CreateFileUtils().PathCombine(this._settings.DispenserPath[this._dispenserSetupModel.CurrentDispenserIndex], this._settings.DispenserFile[this._dispenserSetupModel.CurrentDispenserIndex]);
                this._dispenserSetupModel.ShowIDDConfigDialog(configurationFile);
            }
            catch (Exception ex)
            {
                // Any failure, from saving, combining or the dialog, is shown to the user as its
                // message.
                this._msgBoxShower.ShowError(ex.Message);
            }
        }

        private void OnDone()
        {
            // Brand and protocol reach settings only here; path and file go through their getters,
            // so displayed defaults are stored too.
            this._settings.SetDispenserBrandAt(this._selectedDispenserBrand, this._dispenserSetupModel.CurrentDispenserIndex);
            this._settings.SetDispenserProtocolAt(this._selectedDispenserProtocol, this._dispenserSetupModel.CurrentDispenserIndex);
            this._settings.SetDispenserPathAt(this.SelectedDispenserPath, this._dispenserSetupModel.CurrentDispenserIndex);
            this._settings.SetDispenserFileAt(this.SelectedDispenserFile, this._dispenserSetupModel.CurrentDispenserIndex);
            this._settings.Save();
            // Raised after Save, with the index of the dispenser just edited.
            this.UpdateDispenserPurgeInterval.FireEvent(this._dispenserSetupModel.CurrentDispenserIndex);
        }

        public bool IsValidPath(string value)
        {
            // Null or empty counts as valid so the folder can be cleared back to the model's
            // default.
            return string.IsNullOrEmpty(value) || Directory.Exists(value);
        }

        /// <summary>
        /// Raises every visibility property that depends on brand or protocol; call it after either
        /// changes so bound views re-read them.
        /// </summary>
        public void UpdateProtocolDependencies()
        {
            this.OnPropertyChanged("FileInfoVisible");
            this.OnPropertyChanged("RemoteInfoVisible");
            this.OnPropertyChanged("CanisterUnitInfoVisible");
            this.OnPropertyChanged("CanisterUnitPurgeInfoVisible");

            this.OnPropertyChanged("FileInfoCollapsed");
            this.OnPropertyChanged("RemoteInfoCollapsed");
            this.OnPropertyChanged("CanisterUnitInfoCollapsed");

            this.OnPropertyChanged("CanisterSetupVisible");
        }

        public void UpdateEnabledProperty(int i, bool? isChecked)
        {
            // A nullable bool prints "True", "False", or an empty string when null, and an empty
            // entry reads as disabled in the DispenserNEnabled getters.
            this._settings.DispenserEnabled[i] = isChecked.ToString();
            this._settings.Save();
        }

        private void InitCollections()
        {
            // The brand list is rebuilt under _isUpdating; the brand stored for the current index
            // is assigned only after the flag is cleared, so that assignment does rebuild the
            // protocol list and select a protocol.
            this._isUpdating = true;
            DispenserBrandList.Clear();
            foreach (string brand in this._dispenserSetupModel.GetDispenserBrandList())
            {
                this.DispenserBrandList.Add(brand);
            }
            this._isUpdating = false;
            OnPropertyChanged("DispenserBrandList");
            this.SelectedDispenserBrand = this._settings.GetDispenserBrandAt(this._dispenserSetupModel.CurrentDispenserIndex);

            // Canister units are replaced as a whole list rather than refilled, so the change
            // notification below is what lets bindings see the new list.
            this.DispenserCanisterUnitList = this._dispenserSetupModel.GetDispenserCanisterUnitList();
            this.OnPropertyChanged("DispenserCanisterUnitList");
        }

        public ICommand DispenserSettingsCommand 
        {
            get 
            { 
                return this._dispenserSettingsCommand ?? (this._dispenserSettingsCommand = new RelayCommand(param => this.OnDispenserSettings(param))); 
            }
        }

        public ICommand CanisterSetupCommand
        {
            get
            {
                return this._canisterSetupCommand ?? (this._canisterSetupCommand = new RelayCommand(param => this.OnCanisterSetup()));
            }
        }
        private void OnCanisterSetup()
        {
            // The shared model, message shower and settings go to the canister dialog; CloseWindow
            // is wired to the window's Close so the view model can end the modal ShowDialog call.
            var vm = new ItaltintoCanisterSetupViewModel(this._dispenserSetupModel, this._msgBoxShower, this._settings);
            var window = new ItaltintoCanisterSetupView
            {
                DataContext = vm
            };
            vm.CloseWindow += window.Close;
            window.ShowDialog();
        }

        public ICommand ViewDispenserLogCommand
        {
            get
            {
                return this._viewDispenserLogCommand ?? (this._viewDispenserLogCommand = new RelayCommand(param => this.OnViewDispenserLog()));
            }
        }

        private void OnViewDispenserLog()
        {
            try
            {
                // The log path is the install folder plus Persist\TinterLog_n.txt, where n is the
                // one-based dispenser number; LogFileReady builds the same path.
                string persistDirectory = string.Format(@"{0}Persist\", WombatConfig.GetInstallDirectory());
                string filename = string.Format("TinterLog_{0}.txt",  _currentDispenser+1);
                string pathToLog = persistDirectory + filename;

                if(File.Exists(pathToLog))
                {
                    // Opens the file with its associated program; a missing file does nothing.
                    Process.Start(pathToLog);
                }

            }
            catch(Exception ex)
            {
                // Failures are only logged as a warning, not shown to the user.
                Log.Warn("Unable to open the dispenser log: ", ex);
            }
        }

        private void OnDispenserSettings(object whichDispenser)
        {
            // The command parameter is the one-based dispenser number as a string, so "2" gives
            // index 1; it is set on the model before InitCollections, since every settings read
            // that follows uses that index.
            this._currentDispenser = int.Parse((string)whichDispenser) - 1;
            this._dispenserSetupModel.CurrentDispenserIndex = this._currentDispenser;
            this.InitCollections();

            // A dispenser with no canister unit stored gets the first unit in the list, which the
            // setter saves.
            if (StringUtils.IsEmpty(this.SelectedDispenserCanisterUnit) && this.DispenserCanisterUnitList.Count > 0)
            {
                this.SelectedDispenserCanisterUnit = this.DispenserCanisterUnitList[0];
            }

            // Per-dispenser properties now read from the new settings slot, so each is raised for
            // the view to refresh.
            this.OnPropertyChanged("SelectedDispenserPath");
            this.OnPropertyChanged("SelectedDispenserFile");
            this.OnPropertyChanged("SelectedDispenserCanisterUnit");
            this.OnPropertyChanged("SelectedDispenserPort");
            this.OnPropertyChanged("PurgeReminderIntervalValue");
            this.OnPropertyChanged("LogFileReady");
            this.UpdateProtocolDependencies();
        }

        private void UpdateProtocolList()
        {
            this._isUpdating = true;
            DispenserProtocolList.Clear();
            foreach (String protocol in this._dispenserSetupModel.GetDispenserProtocolList())
            {
                this.DispenserProtocolList.Add(protocol);
            }
            this._isUpdating = false;
            OnPropertyChanged("DispenserProtocolList");

            // The stored protocol is kept only if the new list contains it; otherwise, and when
            // nothing is stored, the first entry is chosen. Example: stored "B" with list
            // ["A","B"] keeps "B", while with ["A","C"] it selects "A". An empty list leaves the
            // stored value as is.
            string protocolSelection = this._settings.GetDispenserProtocolAt(this._dispenserSetupModel.CurrentDispenserIndex);
            if (this.DispenserProtocolList.Count > 0)
            {
                if (string.IsNullOrEmpty(protocolSelection))
                {
                    protocolSelection = this.DispenserProtocolList[0];
                }
                else if (!this.DispenserProtocolList.Contains(protocolSelection))
                {
                    protocolSelection = this.DispenserProtocolList[0];
                }
            }
            this.SelectedDispenserProtocol = protocolSelection;
            this.OnPropertyChanged("SelectedDispenserProtocol");
        }

        public bool LogFileReady
        {
            get
            {
                string persistDirectory = string.Format(@"{0}Persist\", WombatConfig.GetInstallDirectory());
                string filename = string.Format("TinterLog_{0}.txt", _currentDispenser+1);
                string pathToLog = persistDirectory + filename;

                // Checked on each read; OnDispenserSettings raises this after switching dispenser
                // so a bound control re-checks the new file.
                return new FileInfo(pathToLog).Exists;
            }
        }
    }
}
