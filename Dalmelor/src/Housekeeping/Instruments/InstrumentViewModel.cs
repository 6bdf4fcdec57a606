/*
 * Drives a settings page for two instrument slots, a tethered one and a portable one; most private
 * methods take an isTethered flag to pick the slot. Choosing None in a slot writes it straight to
 * settings. Choosing a real instrument, or pressing the reconnect button, runs that slot's
 * BackgroundWorker, whose completion handler saves the outcome (None on error) and calls
 * ReloadConnectionStatusItems. That method rebuilds the selection from settings, asks the
 * instrument model for connection and device details, and sets the status text, panel visibility
 * and reconnect button. A single _isAutoConnectionInProgress flag, shared by both slots, blocks
 * selection changes while a real instrument is connecting. The averaging radios and auto-sheen
 * checkboxes are loaded from settings by UpdateAveragingUI and written back through
 * SaveVisibilityWrapperSettings.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using InstrumentDrivers;
using InstrumentDrivers.Utility;
using Dalmelor.Properties;
using SoldaTix;
using SoldaTix.BusyIndicator;
using SoldaTix.MVVM;

namespace Dalmelor.Housekeeping.Instruments
{
    /// <summary>
    /// Exposes bindable properties and commands for the instrument page, and keeps the chosen
    /// instruments in line with ISettingsWrapper and the connection state reported by
    /// IInstrumentModel.
    /// </summary>
    public class InstrumentViewModel : ViewModelBase
    {
        private readonly IInstrumentModel _instrumentModel;
        private readonly ISettingsWrapper _settingsWrapper;
        private IInstrumentItemTemplate _currentlySelectedInstrument;
        private IInstrumentItemTemplate _currentlySelectedPortableInstrument;
        private string _instrumentConnectionStatus;
        private string _portableInstrumentConnectionStatus;
        /// <summary>
        /// True only while InitDataBindingObjects fills the instrument lists; while set, the
        /// selection setters only store the value and the status setters raise no notification.
        /// </summary>
        private bool _isUpdatingInstrumentView;
        private readonly IBusyIndicator _busyIndicatorViewModel;
        private readonly BackgroundWorker _connectionWorker;
        private readonly BackgroundWorker _portableConnectionWorker;
        private readonly InstrumentItemTemplateFactory _instrumentTemplateFactory;
        private readonly IMessageShower _shower;
        private bool _reconnectbtnVisible;
        private bool _portableReconnectbtnVisible;

        #region Display Messages

        public IMessageShower Shower { get; set; }

        #endregion //Display Messages

        #region Constructor

        /// <summary>
        /// Convenience constructor that creates fresh workers and a new template factory, then
        /// chains to the full constructor.
        /// </summary>
        public InstrumentViewModel(IInstrumentModel instrumentModel,
                                   ISettingsWrapper settingsWrapper,
                                   IMessageShower shower,
                                   IBusyIndicator busyIndicatorViewModel)
            : this(instrumentModel, settingsWrapper, shower, busyIndicatorViewModel, new BackgroundWorker(), new BackgroundWorker(), new InstrumentItemTemplateFactory())
        {
        }

        /// <summary>
        /// Full constructor; the caller supplies the two workers and the factory, and the events
        /// are wired here, so each worker must be new or unsubscribed.
        /// </summary>
        public InstrumentViewModel(IInstrumentModel instrumentModel,
                                   ISettingsWrapper settingsWrapper,
                                   IMessageShower shower,
                                   IBusyIndicator busyIndicatorViewModel,
                                   BackgroundWorker connectionWorker,
                                   BackgroundWorker portableConnectionWorker,
                                   InstrumentItemTemplateFactory instrumentTemplateFactory)
        {
            _instrumentModel = instrumentModel;
            _settingsWrapper = settingsWrapper;
            _shower = shower;
            _busyIndicatorViewModel = busyIndicatorViewModel;
            _connectionWorker = connectionWorker;
            _portableConnectionWorker = portableConnectionWorker;
            _instrumentTemplateFactory = instrumentTemplateFactory;

            _instrumentConnectionStatus = Strings.NotConnected;
            _portableInstrumentConnectionStatus = Strings.NotConnected;

            // Both selections are rebuilt from the persisted instrument types, so the page opens
            // on the last saved choice without starting a connection.
            _currentlySelectedInstrument = _instrumentTemplateFactory.Create(_settingsWrapper.CurrentlySelectedInstrument);
            _currentlySelectedPortableInstrument = _instrumentTemplateFactory.Create(_settingsWrapper.CurrentlySelectedPortableInstrument);
            // Backing fields are set directly so the checkbox setters, which save settings, do not
            // run during construction.
            _isAutoSheenEnableChecked = _settingsWrapper.AutoSheenEnable;
            _isPortableAutoSheenEnableChecked = _settingsWrapper.PortableAutoSheenEnable;

            // Each worker's DoWork runs off the UI thread; RunWorkerCompleted is raised on the
            // thread that called RunWorkerAsync when that thread has a synchronization context, so
            // the completion handlers can touch bound properties.
            _connectionWorker.DoWork += DoAutoConnect;
            _connectionWorker.RunWorkerCompleted += OnConnectionCompleted;

            _portableConnectionWorker.DoWork += DoPortableAutoConnect;
            _portableConnectionWorker.RunWorkerCompleted += OnPortableConnectionCompleted;

            // Also resets the status and device-info fields to empty strings, so they stay ""
            // until ReloadConnectionStatusItems runs for a slot.
            InitDataBindingObjects();

            // Runs after the workers are wired and may rewrite the saved averaging setting, for
            // example Conditional becomes Off when the instrument model says it is not supported.
            UpdateAveragingUI();
        }

        #endregion //Constructor

        #region View Bound Properties

        public SmartObservableCollection<IInstrumentItemTemplate> AvailableInstruments { get; private set; }
        public SmartObservableCollection<IInstrumentItemTemplate> AvailablePortableInstruments { get; private set; }

        /// <summary>
        /// Refreshes both slots each time the page becomes visible; hiding it does nothing. The
        /// refresh only queries the model and does not start a connection.
        /// </summary>
        public void OnVisibilityChanged(bool isVisible)
        {
            if (isVisible)
            {
                ReloadConnectionStatusItems(true);
                ReloadConnectionStatusItems(false);
            }
        }

        /// <summary>
        /// The setter is the entry point for a user selection; what happens next depends on the
        /// guard flag, the list-loading flag and whether None was chosen.
        /// </summary>
        public IInstrumentItemTemplate CurrentlySelectedInstrument
        {
            get
            {
                return _currentlySelectedInstrument;
            }
            // While a connection is in progress the incoming value is dropped: the field keeps the
            // old item and no notification is raised.
            set
            {
                //We never want to update the CurrentlySelectedInstrument from the UI while a connection is attempting to be established
                if (_isAutoConnectionInProgress)
                    return;

                _currentlySelectedInstrument = value;

                // During list loading a value pushed by the binding is only stored, so filling
                // AvailableInstruments cannot save settings or start a connection.
                if (!_isUpdatingInstrumentView)
                {
                    InstrumentConnectionStatus = string.Format(Strings.NotConnected);

                    // The None choice is saved at once and then reloaded, which hides the
                    // instrument panels and the reconnect button.
                    if (_currentlySelectedInstrument.UserDeviceName == InstrumentItemTemplateFactory.NoneInstrument)
                    {
                        //Don't attempt to connect, just set it right away
                        _settingsWrapper.CurrentlySelectedInstrument = _instrumentTemplateFactory.CreateInstrumentType(_currentlySelectedInstrument);
                        _settingsWrapper.Save();
                        ReloadConnectionStatusItems(true);
                    }
                    else
                    {
                        // A real instrument is not saved here; the completion handler saves it on
                        // success or saves None on error.
                        AttemptAutoConnection(true);
                    }
                    OnPropertyChanged("CurrentlySelectedInstrument");
                }
            }
        }

        /// <summary>
        /// Mirrors CurrentlySelectedInstrument for the portable slot, using the same shared guard
        /// flag, so a tethered connection in progress also blocks portable selection changes.
        /// </summary>
        public IInstrumentItemTemplate CurrentlySelectedPortableInstrument 
        { 
            get 
            { 
                return _currentlySelectedPortableInstrument;
            } 
            set 
            { 
                //We never want to update the CurrentlySelectedInstrument from the UI while a connection is attempting to be established
                if (_isAutoConnectionInProgress)
                    return;

                _currentlySelectedPortableInstrument = value;

                if (!_isUpdatingInstrumentView)
                {
                    PortableInstrumentConnectionStatus = string.Format(Strings.NotConnected);

                    // None is saved directly; any other item goes through the portable worker.
                    if (_currentlySelectedPortableInstrument.UserDeviceName == InstrumentItemTemplateFactory.NoneInstrument)
                    {
                        //Don't attempt to connect, just set it right away
                        _settingsWrapper.CurrentlySelectedPortableInstrument = _instrumentTemplateFactory.CreateInstrumentType(_currentlySelectedPortableInstrument);
                        _settingsWrapper.Save();
                        ReloadConnectionStatusItems(false);
                    }
                    else
                    {
                        AttemptAutoConnection(false);
                    }
                    OnPropertyChanged("CurrentlySelectedPortableInstrument");
                }
            }
        }

        /// <summary>
        /// Status text for the tethered slot; during list loading it is stored without notifying
        /// the view.
        /// </summary>
        public string InstrumentConnectionStatus
        {
            get
            {
                return _instrumentConnectionStatus;
            }
            set
            {
                _instrumentConnectionStatus = value;
                if(!_isUpdatingInstrumentView)
                {
                    OnPropertyChanged("InstrumentConnectionStatus");
                }
            }
        }

        public string PortableInstrumentConnectionStatus
        {
            get
            {
                return _portableInstrumentConnectionStatus;
            }
            set
            {
                _portableInstrumentConnectionStatus = value;
                if (!_isUpdatingInstrumentView)
                {
                    OnPropertyChanged("PortableInstrumentConnectionStatus");
                }
            }
        }

        /// <summary>
        /// Shown by ReloadConnectionStatusItems when a real instrument is selected but not
        /// connected, and hidden for None and on a successful connection.
        /// </summary>
        public bool ReconnectbtnVisible
        {
            get
            {
                return _reconnectbtnVisible;
            }
            set
            {
                _reconnectbtnVisible = value;
                OnPropertyChanged("ReconnectbtnVisible");
            }
        }

        public bool PortableReconnectbtnVisible
        {
            get
            {
                return _portableReconnectbtnVisible;
            }
            set
            {
                _portableReconnectbtnVisible = value;
                OnPropertyChanged("PortableReconnectbtnVisible");
            }
        }

        /// <summary>
        /// This flag is shared by both selections. It is set only when a real instrument (not None)
        /// is about to be connected. A completion handler clears it only when the other worker is
        /// not still running.
        /// </summary>
        bool _isAutoConnectionInProgress = false;

        /// <summary>
        /// Starts the background connect for one slot. The busy indicator shown here is hidden only
        /// by that slot's completion handler. RunWorkerAsync throws InvalidOperationException if
        /// the worker is still busy, so callers must only start an idle worker.
        /// </summary>
        private void AttemptAutoConnection(bool isTethered)
        {
            if (isTethered)
            {
                // For None the shared flag is left as it is, but the worker still runs with the
                // None type.
                if (_currentlySelectedInstrument.UserDeviceName != InstrumentItemTemplateFactory.NoneInstrument)
                    _isAutoConnectionInProgress = true;

                // Notified before the work starts so the view reflects the item being connected.
                OnPropertyChanged("CurrentlySelectedInstrument");
                _busyIndicatorViewModel.SetBusyIndicatorVisible(true, Strings.Connecting, false);
                _connectionWorker.RunWorkerAsync();
            }
            else
            {
                // Same as the tethered branch, but for the portable worker and selection.
                if (_currentlySelectedPortableInstrument.UserDeviceName != InstrumentItemTemplateFactory.NoneInstrument)
                    _isAutoConnectionInProgress = true;


                OnPropertyChanged("CurrentlySelectedPortableInstrument");
                _busyIndicatorViewModel.SetBusyIndicatorVisible(true, Strings.Connecting, false);
                _portableConnectionWorker.RunWorkerAsync();
            }
        }

        #region Visibility 
        /// <summary>
        /// The visibility flags below are plain notifying properties; SetVisibilityHidden/Visible
        /// and their portable counterparts set them in groups.
        /// </summary>
        bool _isInstrumentInformationViewVisible;
        public bool InstrumentInformationVisible
        {
            get 
            {
                return _isInstrumentInformationViewVisible;
            }
            set
            {
                _isInstrumentInformationViewVisible = value;
                OnPropertyChanged("InstrumentInformationVisible");
            }
        }

        bool _isPortableInstrumentInformationViewVisible;
        public bool PortableInstrumentInformationVisible
        {
            get
            {
                return _isPortableInstrumentInformationViewVisible;
            }
            set
            {
                _isPortableInstrumentInformationViewVisible = value;
                OnPropertyChanged("PortableInstrumentInformationVisible");
            }
        }

        bool _isCalPlaqueValuesCommandVisible;
        public bool CalPlaqueValuesCommandVisible
        {
            get
            {
                return _isCalPlaqueValuesCommandVisible;
            }
            set
            {
                _isCalPlaqueValuesCommandVisible = value;
                OnPropertyChanged("CalPlaqueValuesCommandVisible");
            }
        }

        bool _isPortableCalPlaqueValuesCommandVisible;
        public bool PortableCalPlaqueValuesCommandVisible
        {
            get
            {
                return _isPortableCalPlaqueValuesCommandVisible;
            }
            set
            {
                _isPortableCalPlaqueValuesCommandVisible = value;
                OnPropertyChanged("PortableCalPlaqueValuesCommandVisible");
            }
        }

        bool _isCalPlaqueGridVisible;
        public bool CalPlaqueGridVisible
        {
            get
            {
                return _isCalPlaqueGridVisible;
            }
            set
            {
                _isCalPlaqueGridVisible = value;
                OnPropertyChanged("CalPlaqueGridVisible");
            }
        }

        bool _isPortableCalPlaqueGridVisible;
        public bool PortableCalPlaqueGridVisible
        {
            get
            {
                return _isPortableCalPlaqueGridVisible;
            }
            set
            {
                _isPortableCalPlaqueGridVisible = value;
                OnPropertyChanged("PortableCalPlaqueGridVisible");
            }
        }

        bool _isCalPlaqueBorderVisible;
        public bool CalPlaqueBorderVisible
        {
            get
            {
                return _isCalPlaqueBorderVisible;
            }
            set
            {
                _isCalPlaqueBorderVisible = value;
                OnPropertyChanged("CalPlaqueBorderVisible");
            }
        }

        bool _isPortableCalPlaqueBorderVisible;
        public bool PortableCalPlaqueBorderVisible
        {
            get
            {
                return _isPortableCalPlaqueBorderVisible;
            }
            set
            {
                _isPortableCalPlaqueBorderVisible = value;
                OnPropertyChanged("PortableCalPlaqueBorderVisible");
            }
        }

        bool _isAveragingTextBlockVisible;
        public bool AveragingTextBlockVisible
        {
            get
            {
                return _isAveragingTextBlockVisible;
            }
            set
            {
                _isAveragingTextBlockVisible = value;
                OnPropertyChanged("AveragingTextBlockVisible");
            }
        }

        bool _isAveragingOnRadioVisible;
        public bool AveragingOnRadioVisible
        {
            get
            {
                return _isAveragingOnRadioVisible;
            }
            set
            {
                _isAveragingOnRadioVisible = value;
                OnPropertyChanged("AveragingOnRadioVisible");
            }
        }

        bool _isAveragingOffRadioVisible;
        public bool AveragingOffRadioVisible
        {
            get
            {
                return _isAveragingOffRadioVisible;
            }
            set
            {
                _isAveragingOffRadioVisible = value;
                OnPropertyChanged("AveragingOffRadioVisible");
            }
        }

        bool _isConditionalAveragingRadioVisible;
        public bool ConditionalAveragingRadioVisible
        {
            get
            {
                return _isConditionalAveragingRadioVisible;
            }
            set
            {
                _isConditionalAveragingRadioVisible = value;
                OnPropertyChanged("ConditionalAveragingRadioVisible");
            }
        }

        /// <summary>
        /// Each averaging setter saves right away, using whatever mix of the three checked fields
        /// exists at that moment; SaveVisibilityWrapperSettings resolves any overlap.
        /// </summary>
        bool _isAveragingOffChecked;
        public bool AveragingOffChecked
        {
            get
            {
                return _isAveragingOffChecked;
            }
            set
            {
                _isAveragingOffChecked = value;
                SaveVisibilityWrapperSettings();
                OnPropertyChanged("AveragingOffChecked");
            }
        }

        /// <summary>
        /// Setting this to true while another radio field is still true is resolved in
        /// SaveVisibilityWrapperSettings, where Conditional wins over On, and On wins over Off.
        /// </summary>
        bool _isAveragingOnChecked;
        public bool AveragingOnChecked
        {
            get
            {
                return _isAveragingOnChecked;
            }
            set
            {
                _isAveragingOnChecked = value;
                SaveVisibilityWrapperSettings();
                OnPropertyChanged("AveragingOnChecked");
            }
        }

        bool _isConditionalAveragingChecked;
        public bool ConditionalAveragingChecked
        {
            get
            {
                return _isConditionalAveragingChecked;
            }
            set
            {
                _isConditionalAveragingChecked = value;
                SaveVisibilityWrapperSettings();
                OnPropertyChanged("ConditionalAveragingChecked");
            }
        }

        /// <summary>
        /// Saving through SaveVisibilityWrapperSettings also rewrites the averaging setting from
        /// the current radio fields.
        /// </summary>
        bool _isAutoSheenEnableChecked;
        public bool AutoSheenEnableChecked
        {
            get
            {
                return _isAutoSheenEnableChecked;
            }
            set
            {
                _isAutoSheenEnableChecked = value;
                SaveVisibilityWrapperSettings();
                OnPropertyChanged("AutoSheenEnableChecked");
            }
        }

        /// <summary>
        /// Writes only the portable auto-sheen value, straight to settings, without going through
        /// SaveVisibilityWrapperSettings; the view is notified before the save.
        /// </summary>
        bool _isPortableAutoSheenEnableChecked;
        public bool PortableAutoSheenEnableChecked
        {
            get
            {
                return _isPortableAutoSheenEnableChecked;
            }
            set
            {
                _isPortableAutoSheenEnableChecked = value;
                OnPropertyChanged("PortableAutoSheenEnableChecked");
                _settingsWrapper.PortableAutoSheenEnable = value;
                _settingsWrapper.Save();
            }
        }

        bool _isAutoSheenEnableVisible;
        public bool AutoSheenEnableVisible
        {
            get
            {
                return _isAutoSheenEnableVisible;
            }
            set
            {
                _isAutoSheenEnableVisible = value;
                OnPropertyChanged("AutoSheenEnableVisible");
            }
        }

        bool _isPortableAutoSheenEnableVisible;
        public bool PortableAutoSheenEnableVisible
        {
            get
            {
                return _isPortableAutoSheenEnableVisible;
            }
            set
            {
                _isPortableAutoSheenEnableVisible = value;
                OnPropertyChanged("PortableAutoSheenEnableVisible");
            }
        }
        #endregion //Visibility

        #region Instrument Information
        /// <summary>
        /// The device-info properties below are filled by SetInstrumentInformation and
        /// SetPortableInstrumentInformation when a connected slot is reloaded.
        /// </summary>
        private string _deviceName;
        public string DeviceName 
        { 
            get
            {
                return _deviceName;
            }
            set
            {
                _deviceName = value;
                OnPropertyChanged("DeviceName");
            }
        }

        private string _firmwareVersion;
        public string FirmwareVersion 
        { 
            get
            {
                return _firmwareVersion;
            }
            set
            {
                _firmwareVersion = value;
                OnPropertyChanged("FirmwareVersion");
            }
        }

        private string _serialNumber;
        public string SerialNumber 
        { 
            get
            {
                return _serialNumber;
            }
            set
            {
                _serialNumber = value;
                OnPropertyChanged("SerialNumber");
            }
        }

        private string _systemPartNumber;
        public string SystemPartNumber
        {
            get
            {
                return _systemPartNumber;
            }
            set
            {
                _systemPartNumber = value;
                OnPropertyChanged("SystemPartNumber");
            }
        }

        private string _portableDeviceName;
        public string PortableDeviceName
        {
            get
            {
                return _portableDeviceName;
            }
            set
            {
                _portableDeviceName = value;
                OnPropertyChanged("PortableDeviceName");
            }
        }

        private string _portableFirmwareVersion;
        public string PortableFirmwareVersion
        {
            get
            {
                return _portableFirmwareVersion;
            }
            set
            {
                _portableFirmwareVersion = value;
                OnPropertyChanged("PortableFirmwareVersion");
            }
        }

        private string _portableSerialNumber;
        public string PortableSerialNumber
        {
            get
            {
                return _portableSerialNumber;
            }
            set
            {
                _portableSerialNumber = value;
                OnPropertyChanged("PortableSerialNumber");
            }
        }

        private string _portableSystemPartNumber;
        public string PortableSystemPartNumber
        {
            get
            {
                return _portableSystemPartNumber;
            }
            set
            {
                _portableSystemPartNumber = value;
                OnPropertyChanged("PortableSystemPartNumber");
            }
        }
        #endregion //Instrument Information

        /// <summary>
        /// Created empty in InitDataBindingObjects and filled only by the cal plaque commands.
        /// </summary>
        public SmartObservableCollection<CalPlaqueItem> CalPlaqueList { get; private set; }
        public SmartObservableCollection<CalPlaqueItem> PortableCalPlaqueList { get; private set; }

        #region Commands

        #region CalPlaqueValues command

        private RelayCommand _calPlaqueValuesCommand;
        /// <summary>
        /// Created on first access and then reused, so the view always binds the same command
        /// instance.
        /// </summary>
        public ICommand CalPlaqueValuesCommand
        {
            get
            {
               return _calPlaqueValuesCommand ?? (_calPlaqueValuesCommand = new RelayCommand(OnCalPlaqueValues));
            }
        }

        private RelayCommand _portableCalPlaqueValuesCommand;
        public ICommand PortableCalPlaqueValuesCommand
        {
            get
            {
                return _portableCalPlaqueValuesCommand ?? (_portableCalPlaqueValuesCommand = new RelayCommand(OnPortableCalPlaqueValues));
            }
        }

        /// <summary>
        /// Hides the grid and border first, so they become visible again only when the whole fetch
        /// succeeds. On any exception the list may be left empty and the error is shown through the
        /// shared message shower.
        /// </summary>
        private void OnCalPlaqueValues(object param)
        {
            CalPlaqueGridVisible = false;
            CalPlaqueBorderVisible = false;
            try
            {

                CalPlaqueList.Clear();
                // SetCalPlaqueValues is called before GetCalPlaqueValues, so the values are read
                // only after the model has been asked to set them.
                _instrumentModel.SetCalPlaqueValues();
                CalPlaqueList.AddRange(_instrumentModel.GetCalPlaqueValues());

                CalPlaqueGridVisible = true;
                CalPlaqueBorderVisible = true;
            }
            catch (Exception exception)
            {
                _shower.ShowError(exception.GetInstrumentDriverMessage());
            }
        }

        /// <summary>
        /// Portable version of OnCalPlaqueValues, with the same hide, fetch, show order and the
        /// same error handling.
        /// </summary>
        private void OnPortableCalPlaqueValues(object param)
        {
            PortableCalPlaqueGridVisible = false;
            PortableCalPlaqueBorderVisible = false;
            try
            {

                PortableCalPlaqueList.Clear();
                _instrumentModel.SetPortableCalPlaqueValues();
                PortableCalPlaqueList.AddRange(_instrumentModel.GetPortableCalPlaqueValues());

                PortableCalPlaqueGridVisible = true;
                PortableCalPlaqueBorderVisible = true;
            }
            catch (Exception exception)
            {
                _shower.ShowError(exception.GetInstrumentDriverMessage());
            }
        }
        #endregion

        #region ReconnectButton command

        private RelayCommand _reconnectbtnCommand;
        public ICommand ReconnectbtnCommand
        {
            get
            {
                return _reconnectbtnCommand ?? (_reconnectbtnCommand = new RelayCommand(OnReconnectbtnCommand));
            }
        }

        private RelayCommand _portableReconnectbtnCommand;
        public ICommand PortableReconnectbtnCommand
        {
            get
            {
                return _portableReconnectbtnCommand ?? (_portableReconnectbtnCommand = new RelayCommand(OnPortableReconnectbtnCommand));
            }
        }

        /// <summary>
        /// Reconnect retries the current selection through the same worker path as a new selection,
        /// including the busy indicator and the guard flag.
        /// </summary>
        private void OnReconnectbtnCommand(object param)
        {
            AttemptAutoConnection(true);
        }
        private void OnPortableReconnectbtnCommand(object param)
        {
            AttemptAutoConnection(false);
        }
        #endregion

        #endregion Commands

        #endregion //View Bound Properties

        #region Private Functions

        /// <summary>
        /// Reads device details between the Enable and Disable calls on the model. The device name
        /// comes from the selected template, not from the instrument. An exception from any getter
        /// reaches ReloadConnectionStatusItems, which treats the slot as not connected.
        /// </summary>
        private void SetInstrumentInformation()
        {
            _instrumentModel.EnableInstrumentConnectionInformation();

            DeviceName = _currentlySelectedInstrument.UserDeviceName;
            SerialNumber = _instrumentModel.GetInstrumentSerialNumber();
            FirmwareVersion = _instrumentModel.GetInstrumentFirmwareVersion();
            SystemPartNumber = _instrumentModel.GetInstrumentPartNumber();
            
            _instrumentModel.DisableInstrumentConnectionInformation();
        }

        /// <summary>
        /// Portable version of SetInstrumentInformation.
        /// </summary>
        private void SetPortableInstrumentInformation()
        {
            _instrumentModel.EnablePortableInstrumentConnectionInformation();

            PortableDeviceName = _currentlySelectedPortableInstrument.UserDeviceName;
            PortableSerialNumber = _instrumentModel.GetPortableInstrumentSerialNumber();
            PortableFirmwareVersion = _instrumentModel.GetPortableInstrumentFirmwareVersion();
            PortableSystemPartNumber = _instrumentModel.GetPortableInstrumentPartNumber();

            _instrumentModel.DisablePortableInstrumentConnectionInformation();
        }

        /// <summary>
        /// Prepares the bound collections. The list-loading flag is raised only around the two
        /// AddRange calls, so selection writes made by the binding while the lists fill are stored
        /// without side effects.
        /// </summary>
        private void InitDataBindingObjects()
        {
            _instrumentConnectionStatus = "";
            _portableInstrumentConnectionStatus = "";

            _deviceName = "";
            _firmwareVersion = "";
            _serialNumber = "";
            _systemPartNumber = "";

            _isUpdatingInstrumentView = true;

            AvailableInstruments = new SmartObservableCollection<IInstrumentItemTemplate>();
            AvailableInstruments.AddRange(_instrumentModel.GetAvailableInstruments());

            AvailablePortableInstruments = new SmartObservableCollection<IInstrumentItemTemplate>();
            AvailablePortableInstruments.AddRange(_instrumentModel.GetAvailablePortableInstruments());

            _isUpdatingInstrumentView = false;

            CalPlaqueList = new SmartObservableCollection<CalPlaqueItem>();
            PortableCalPlaqueList = new SmartObservableCollection<CalPlaqueItem>();
        }


        /// <summary>
        /// Runs on a worker thread and reads the current selection; the setter cannot change it
        /// while the shared flag is set. An exception thrown here reaches the completion handler as
        /// e.Error.
        /// </summary>
        private void DoAutoConnect(object sender, DoWorkEventArgs e)
        {
            _instrumentModel.AttemptAutoConnection(_instrumentTemplateFactory.CreateInstrumentType(_currentlySelectedInstrument));
        }

        private void DoPortableAutoConnect(object sender, DoWorkEventArgs e)
        {
            _instrumentModel.AttemptPortableAutoConnection(_instrumentTemplateFactory.CreateInstrumentType(_currentlySelectedPortableInstrument)); 
        }

        /// <summary>
        /// Runs after the tethered connect has finished, whether it succeeded or failed.
        /// </summary>
        private void OnConnectionCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The guard is cleared first, unless the portable worker is still running, so that the
            // user can change the selection again whatever the outcome.
            _isAutoConnectionInProgress = _portableConnectionWorker.IsBusy;

            // On failure the busy indicator is hidden before the error is shown, and the saved
            // selection is reset to None so a failed instrument is not restored next time; the
            // reload then hides the panels.
            if (e.Error != null)
            {
                _busyIndicatorViewModel.SetBusyIndicatorVisible(false);
                _shower.ShowError(Strings.InstrumentConnectionError, e.Error.GetInstrumentDriverMessage());

                _settingsWrapper.CurrentlySelectedInstrument = InstrumentType.None;
                _settingsWrapper.Save();
                ReloadConnectionStatusItems(true);
            }
            else
            {
                // On success the selection is saved first, then reloaded, and the busy indicator
                // stays up while the reload queries the device.
                _settingsWrapper.CurrentlySelectedInstrument = _instrumentTemplateFactory.CreateInstrumentType(_currentlySelectedInstrument);
                _settingsWrapper.Save();
                ReloadConnectionStatusItems(true);
                _busyIndicatorViewModel.SetBusyIndicatorVisible(false);
            }
        }

        private void OnPortableConnectionCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Same rule as the tethered handler: the shared flag stays set while the tethered
            // worker is still busy. Example: the tethered and portable workers are both running;
            // the portable one finishes first and the flag stays true; the tethered one then
            // finishes, sees the portable worker idle, and clears it.
            _isAutoConnectionInProgress = _connectionWorker.IsBusy;

            // Failure resets the portable selection to None in settings, as in the tethered
            // handler.
            if (e.Error != null)
            {
                _busyIndicatorViewModel.SetBusyIndicatorVisible(false);
                _shower.ShowError(Strings.InstrumentConnectionError, e.Error.GetInstrumentDriverMessage());

                _settingsWrapper.CurrentlySelectedPortableInstrument = InstrumentType.None;
                _settingsWrapper.Save();
                ReloadConnectionStatusItems(false);
            }
            else
            {
                _settingsWrapper.CurrentlySelectedPortableInstrument = _instrumentTemplateFactory.CreateInstrumentType(_currentlySelectedPortableInstrument);
                _settingsWrapper.Save();
                ReloadConnectionStatusItems(false);
                _busyIndicatorViewModel.SetBusyIndicatorVisible(false);
            }
        }

        /// <summary>
        /// Hides every tethered panel; the averaging radios are hidden together with the instrument
        /// information.
        /// </summary>
        private void SetVisibilityHidden()
        {
            InstrumentInformationVisible = false;
            CalPlaqueValuesCommandVisible = false;
            AveragingTextBlockVisible = false;
            AveragingOnRadioVisible = false;
            AveragingOffRadioVisible = false;
            ConditionalAveragingRadioVisible = false;
            AutoSheenEnableVisible = false;
        }

        /// <summary>
        /// Shows the tethered panels. Conditional averaging and auto sheen are shown only when the
        /// model reports support for them.
        /// </summary>
        private void SetVisibilityVisible()
        {
            InstrumentInformationVisible = true;
            CalPlaqueValuesCommandVisible = true;
            AveragingTextBlockVisible = true;
            AveragingOnRadioVisible = true;
            AveragingOffRadioVisible = true;
            ConditionalAveragingRadioVisible = _instrumentModel.IsConditionalAveragingSupported();
            AutoSheenEnableVisible = _instrumentModel.IsAutoSheenSupported();
        }

        private void SetPortableVisibilityHidden()
        {
            PortableInstrumentInformationVisible = false;
            PortableCalPlaqueValuesCommandVisible = false;
            PortableAutoSheenEnableVisible = false;
        }

        /// <summary>
        /// The portable auto-sheen checkbox uses the same IsAutoSheenSupported query as the
        /// tethered slot.
        /// </summary>
        private void SetPortableVisibilityVisible()
        {
            PortableInstrumentInformationVisible = true;
            PortableCalPlaqueValuesCommandVisible = true;
            PortableAutoSheenEnableVisible = _instrumentModel.IsAutoSheenSupported();
        }

        /// <summary>
        /// Turns the three averaging radio fields into one stored setting, and also stores the
        /// tethered auto-sheen flag, then saves. It is public and is called from each tethered
        /// checkbox setter.
        /// </summary>
        public void SaveVisibilityWrapperSettings()
        {
            // With Conditional supported, the order is Conditional, then On, then Off. Example:
            // Conditional false and On true saves On; all three false saves Off.
            if (_instrumentModel.IsConditionalAveragingSupported())
            {
                //Prefer Conditional
                if (ConditionalAveragingChecked)
                {
                    _settingsWrapper.AveragingSetting = EAveragingSetting.Conditional;
                }
                else if (AveragingOnChecked)
                {
                    _settingsWrapper.AveragingSetting = EAveragingSetting.On;
                }
                else
                {
                    _settingsWrapper.AveragingSetting = EAveragingSetting.Off;
                }
            }
            else
            {
                //Just average away...
                _settingsWrapper.AveragingSetting = AveragingOnChecked ? EAveragingSetting.On : EAveragingSetting.Off;
            }

            _settingsWrapper.AutoSheenEnable = AutoSheenEnableChecked;
            _settingsWrapper.Save();
        }

        /// <summary>
        /// Resyncs one slot from settings and the live connection. The selection is replaced only
        /// when the saved instrument is found in the available list. The branch is chosen from the
        /// saved type, not from the current selection, so after a failed connect the saved None
        /// wins.
        /// </summary>
        private void ReloadConnectionStatusItems(bool isTethered)
        {
            IInstrumentItemTemplate instrumentItemTemplate;
            if (isTethered)
            {
                instrumentItemTemplate = _instrumentTemplateFactory.Create(_settingsWrapper.CurrentlySelectedInstrument);

                // Contains relies on how the template type defines equality; if the saved
                // instrument is not in the list, the current selection stays as it is.
                if (AvailableInstruments.Contains(instrumentItemTemplate))
                {
                    _currentlySelectedInstrument = instrumentItemTemplate;
                    // The backing field is set directly so the setter's connect logic does not run
                    // again.
                    OnPropertyChanged("CurrentlySelectedInstrument"); //The class does some funky stuff in the property getters and setters...
                }
            }
            else
            {
                instrumentItemTemplate = _instrumentTemplateFactory.Create(_settingsWrapper.CurrentlySelectedPortableInstrument);

                if (AvailablePortableInstruments.Contains(instrumentItemTemplate))
                {
                    _currentlySelectedPortableInstrument = instrumentItemTemplate;
                    OnPropertyChanged("CurrentlySelectedPortableInstrument"); //The class does some funky stuff in the property getters and setters...
                }
            }


            // There are three outcomes: None hides everything; a created connection is queried; no
            // connection shows the reconnect button.
            if (_instrumentTemplateFactory.CreateInstrumentType(instrumentItemTemplate) == InstrumentType.None)
            {
                //None Instrument is selected, don't bother checking...
                if (isTethered)
                {
                    SetVisibilityHidden();
                    // The field is set directly, so no status notification is raised on this path.
                    _instrumentConnectionStatus = Strings.NotConnected;
                    ReconnectbtnVisible = false;
                }
                else
                {
                    SetPortableVisibilityHidden();
                    _portableInstrumentConnectionStatus = Strings.NotConnected;
                    PortableReconnectbtnVisible = false;
                }                
            }
            else if((isTethered && _instrumentModel.IsConnectionCreated()) ||
                    (!isTethered && _instrumentModel.IsPortableConnectionCreated()))
            {
                bool isConnected = true;
                try
                {
                    if (isTethered)
                    {
                        // Device details are read before the status is set to Connected, so a
                        // failing read stops before the view reports a connection.
                        SetInstrumentInformation(); 
                        InstrumentConnectionStatus = string.Format(Strings.Connected);
                        // UpdateAveragingUI runs again on each successful reload, so the radios
                        // match the stored setting, which it may have changed.
                        UpdateAveragingUI();
                        SetVisibilityVisible();
                        ReconnectbtnVisible = false;
                    }
                    else
                    {
                        SetPortableInstrumentInformation();
                        PortableInstrumentConnectionStatus = string.Format(Strings.Connected);
                        SetPortableVisibilityVisible();
                        PortableReconnectbtnVisible = false;
                    }
                }
                catch
                {
                    isConnected = false;
                }

                if (!isConnected)
                {
                    if (isTethered)
                    {
                        InstrumentConnectionStatus = string.Format(Strings.NotConnected);
                        SetVisibilityHidden();

                        // The reconnect button stays hidden while that slot's worker is running.
                        // When this is called from the completion handler, that worker is already
                        // idle.
                        if (!_connectionWorker.IsBusy)
                        {
                            ReconnectbtnVisible = true;
                        }
                    }
                    else
                    {
                        PortableInstrumentConnectionStatus = string.Format(Strings.NotConnected);
                        SetPortableVisibilityHidden();

                        if (!_portableConnectionWorker.IsBusy)
                        {
                            PortableReconnectbtnVisible = true;
                        }
                    }
                }
            }
            else
            {
                //Not connected...
                if (isTethered)
                {
                    InstrumentConnectionStatus = string.Format(Strings.NotConnected);
                    ReconnectbtnVisible = true;
                    SetVisibilityHidden();
                }
                else
                {
                    PortableInstrumentConnectionStatus = string.Format(Strings.NotConnected);
                    PortableReconnectbtnVisible = true;
                    SetPortableVisibilityHidden();
                }
            }
        }

        /// <summary>
        /// Loads the stored averaging setting into the three radio fields directly, bypassing the
        /// setters so nothing is saved back. The three notifications are raised after any branch,
        /// including a value that matches no case.
        /// </summary>
        private void UpdateAveragingUI()
        {
            switch (_settingsWrapper.AveragingSetting)
            {
                // Conditional is kept only if the model supports it. Otherwise Off is saved and
                // the method calls itself once, which takes the Off branch; the notifications then
                // fire once from the inner call and once from this one.
                case EAveragingSetting.Conditional:
                    if (_instrumentModel.IsConditionalAveragingSupported())
                    {
                        _isAveragingOnChecked = false;
                        _isAveragingOffChecked = false;
                        _isConditionalAveragingChecked = true;
                    }
                    else
                    {
                        _settingsWrapper.AveragingSetting = EAveragingSetting.Off;
                        _settingsWrapper.Save();
                        UpdateAveragingUI();
                    }
                    break;
                case EAveragingSetting.On:
                    _isAveragingOnChecked = true;
                    _isAveragingOffChecked = false;
                    _isConditionalAveragingChecked = false;
                    break;
                case EAveragingSetting.Off:
                    _isAveragingOnChecked = false;
                    _isAveragingOffChecked = true;
                    _isConditionalAveragingChecked = false;
                    break;
            }

            // Notifications are raised together so the view reads all three fields only after they
            // agree.
            OnPropertyChanged("AveragingOnChecked");
            OnPropertyChanged("AveragingOffChecked");
            OnPropertyChanged("ConditionalAveragingChecked");
        }
        #endregion
    }
}
