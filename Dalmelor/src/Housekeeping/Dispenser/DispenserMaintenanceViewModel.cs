/*
 * Drives the dispenser maintenance screen for one dispenser index. On construction it asks the
 * maintenance model for the saved canister settings. In the callback it wraps each setting in a
 * CanisterColumn, computes a shared volume scale and sorts the list. The fill, purge, clean,
 * reset, agitate and recirculate commands call into the model. The callback-based commands set
 * Busy first; when the model's completion callback reports its error code (non-zero means
 * failure), they queue the message and the Busy reset on the dispatcher captured at construction.
 * Sorting, selection and the resort button share the selected sort name and the selected canister
 * index. CleanUp shuts the dispenser down when supported and cleans up the model only after a
 * successful shutdown.
 */
namespace Dalmelor.Housekeeping.Dispenser
{
    using Dalmelor.Dispensers;
    using SoldaTix;
    using SoldaTix.MVVM;
    using SoldaTix.Utility;
    using log4net;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Input;
    using System.Windows.Threading;

    internal class DispenserMaintenanceViewModel : ViewModelBase
    {
        public event Action<bool> OnBusy;

        private readonly DispenserMaintenanceModel _dispenserMainteanceModel;
        private readonly IMessageShower _msgBoxShower;
        private ICommand _fillToMaxCommand;
        private ICommand _fillAllToMaxCommand;
        /// <summary>
        /// Index into _canisterList of the focused column. The setter moves HasTheFocus from the
        /// old index to the new one.
        /// </summary>
        private int _selectedCanisterIndex;
        private ICommand _agitateCommandCommand;
        private ICommand _purgeCommandCommand;
        private ICommand _purgeAllCommandCommand;
        private ICommand _smartPurgeCommandCommand;
        private ICommand _cleanNozzlesCommandCommand;
        private ICommand _recirculateCommandCommand;
        private ICommand _resetCommandCommand;
        private ICommand _resortCommand;
        private readonly int _selectedDispenser;
        /// <summary>
        /// Dispatcher of the thread that built this view model. Work from the model's callbacks is
        /// posted to it.
        /// </summary>
        private readonly Dispatcher _dispatcher;
        private bool _busy;
        private ISettingsWrapper _settingsWrapper;
        private SmartObservableCollection<CanisterColumn> _canisterList;
        private string _selectedSortBy;
        private string _lastSelectedSortBy;
        private bool _resortButtonEnabled;

        private static readonly ILog Log = LogManager.GetLogger(typeof (DispenserMaintenanceViewModel));

        public DispenserMaintenanceViewModel(DispenserMaintenanceModel dispenserMainteanceModel, ISettingsWrapper settingsWrapper, IMessageShower msgboxShower, int dispenserIndex)
        {
            _dispatcher = Dispatcher.CurrentDispatcher;
            _dispenserMainteanceModel = dispenserMainteanceModel;
            _settingsWrapper = settingsWrapper;
            _msgBoxShower = msgboxShower;
            _selectedDispenser = dispenserIndex;
            // Loading starts at once, so CanisterList is null and HaveCanisters is false until the
            // model calls back.
            SetupCanisters();
        }

        private void SetupCanisters()
        {
            Busy = true;
            _dispenserMainteanceModel.GetCurrentCanisterSettings((short)_selectedDispenser,UpdateViewModelForCanisters);
        }

        private void UpdateViewModelForCanisters(List<CanisterSettingsItem> savedCanisterSettings)
        {
            // A new collection replaces any earlier one. CanisterList has no setter, so the
            // notification below is what lets bindings pick it up.
            _canisterList = new SmartObservableCollection<CanisterColumn>();
            int numCanistersForDispenser;
            // A missing or unparsable count parses to 0, and any count of 1 or less falls back to
            // 32 canisters.
            int.TryParse(_settingsWrapper.NumberOfCanistersForDispenser[_selectedDispenser],out numCanistersForDispenser);
            if (numCanistersForDispenser <= 1)
            {
               numCanistersForDispenser = 32; 
            }
            // The largest saved CanVolume becomes the common scale passed to every column. Because
            // the search starts at 0, a list with no positive volume gives 0. Volumes 2.5 and 5
            // give MaxVolume "5.0" and MidVolume "2.5".
            var maxVolume = 0f;
            foreach (var canisterSetting in savedCanisterSettings.Select(canisterSetting => canisterSetting))
            {
                if (canisterSetting.CanVolume > maxVolume)
                {
                    maxVolume = canisterSetting.CanVolume;
                }
            }
            MaxVolume = string.Format("{0:0.0}",maxVolume);
            MidVolume = string.Format("{0:0.0}",maxVolume/2);
            // A setting is kept when its canister number minus one lies in 0..31 and does not
            // exceed the configured count. With a count of 16, numbers 1 to 17 pass, while 0 and
            // 33 are dropped.
            foreach (var savedCanisterSetting in savedCanisterSettings.Select(canisterSetting => new {canisterSetting, canNum = canisterSetting.CanisterNum - 1}).Where(a => (a.canNum < 32 && a.canNum >=0) && (a.canNum <= numCanistersForDispenser)).Select(a => a.canisterSetting))
            {
                var aCanisterColumn = new CanisterColumn(_dispenserMainteanceModel, savedCanisterSetting,maxVolume);
                // Each column reports volume changes, so the resort button can be enabled while
                // the list is ordered by level.
                aCanisterColumn.VolumeChangedEvent += EnableResortIfSortingByVolume;
                _canisterList.Add(aCanisterColumn);
            }

            OnPropertyChanged("CanisterList");
            // Index 15 is applied only when the list has at least 16 columns; otherwise the setter
            // keeps the current index.
            SelectedCanisterIndex = 15;
            // Queued on the captured dispatcher, so the initial sort by canister number and the
            // Busy reset run after this callback returns, on that dispatcher's thread.
            InvokeOnEdt(() =>
            {
                SelectedSortBy = Dalmelor.Properties.Strings.CanisterNumber;
                Busy = false;
            });
            OnPropertyChanged("HaveCanisters");
        }

        private void EnableResortIfSortingByVolume()
        {
            // Only an ordering by current level goes stale when a volume changes, so under the
            // other sorts the button stays off.
            if (!_selectedSortBy.Equals(Dalmelor.Properties.Strings.CurrentLevel)) return;

            ResortButtonEnabled = true;
        }


        private void InvokeOnEdt(Action invokeThis)
        {
            // BeginInvoke queues the action at Normal priority and returns at once; the action
            // runs later on the captured dispatcher's thread.
            _dispatcher.BeginInvoke(DispatcherPriority.Normal, invokeThis);
        }

        public SmartObservableCollection<CanisterColumn> CanisterList
        {
            get { return _canisterList; }
        }

        public SmartObservableCollection<string> SortByList
        {
            get
            {
                // A new collection is built on every read. It lists the three sort names that the
                // other methods compare against.
                return new SmartObservableCollection<string>
                {
                    Dalmelor.Properties.Strings.CanisterNumber,
                    Dalmelor.Properties.Strings.ColorantID,
                    Dalmelor.Properties.Strings.CurrentLevel
                };
            }
        }
        public string SelectedSortBy
        {
            get { return _selectedSortBy; }
            set 
            { 
                _selectedSortBy = value;
                // Any sort other than current level turns manual resorting off. Choosing current
                // level leaves the button state as it was, and the list is sorted immediately in
                // either case.
                if (!_selectedSortBy.Equals(Dalmelor.Properties.Strings.CurrentLevel))
                {
                    ResortButtonEnabled = false;
                }
                ReSortTheCanisters();
            }
        }

        public bool ResortButtonEnabled
        {
            get { return _resortButtonEnabled; }
            set
            {
                _resortButtonEnabled = value;
                OnPropertyChanged("ResortButtonEnabled");
            }
        }

        public bool HaveCanisters
        {
            get
            {
                return CanisterList == null ? false :  CanisterList.Count > 0;
            }
        }

        private void ReSortTheCanisters()
        {
            SelectedCanisterIndex = 15;
            // The colorant and level sorts order the whole list, then place columns with a
            // colorant first and deselect columns last. Each group keeps its sorted order.
            if (!_selectedSortBy.Equals(Dalmelor.Properties.Strings.CanisterNumber))
            {
                var canisterList = _selectedSortBy.Equals(Dalmelor.Properties.Strings.ColorantID) ? _canisterList.OrderBy(x => x.ColorantName).ToList() : _canisterList.OrderBy(x => x.CurrentVolume.ToFloat()).ToList();
                _canisterList.Clear();
                _canisterList.AddRange(canisterList.Where(canister => !canister.ColorantName.Equals(Dalmelor.Properties.Strings.PigmentDeselect)));
                _canisterList.AddRange(canisterList.Where(canister => canister.ColorantName.Equals(Dalmelor.Properties.Strings.PigmentDeselect)));
            }
            else
            {
                // A numeric sort, so canister 10 follows 9 rather than 1.
                var canisterList = _canisterList.OrderBy(x => x.CanisterNumber.ToInt()).ToList();
                _canisterList.Clear();
                _canisterList.AddRange(canisterList);
            }

            // Selects the first assigned column when unassigned ones lead the list. After a number
            // sort with canisters 1 and 2 unassigned, the index becomes 2. If every column is
            // unassigned, the count equals the list length and the setter ignores it.
            SelectedCanisterIndex = GetIndexOfFirstCanister();
            OnPropertyChanged("CanisterList");
            OnPropertyChanged("SelectedSortBy");
            _lastSelectedSortBy = _selectedSortBy;
            ResortButtonEnabled = false;
        }

        private int GetIndexOfFirstCanister()
        {
            return _canisterList.TakeWhile(c => c.ColorantName.Equals(Dalmelor.Properties.Strings.PigmentDeselect)).Count();
        }

        public ICommand ResortCommand
        {
            get
            {
                return _resortCommand ?? (_resortCommand = new RelayCommand(param => ReSortTheCanisters()));
            }
        }

        public ICommand FillToMaxCommand
        {
            get
            {
                return _fillToMaxCommand ?? (_fillToMaxCommand = new RelayCommand(param => OnFillToMax()));
            }
        }

        private void OnFillToMax()
        {
            Busy = true;           
            // Runs synchronously, so the two Busy notifications bracket the whole fill. The
            // selected index has to point inside the list.
            CanisterList[SelectedCanisterIndex].FillToMax();
            Busy = false;
        }

        public ICommand FillAllToMaxCommand
        {
            get { return _fillAllToMaxCommand ?? (_fillAllToMaxCommand = new RelayCommand(param => OnFillAllToMax())); }
        }

        private void OnFillAllToMax()
        {
            Busy = true;
            // Collection change notification is suspended around the loop and resumed once every
            // column has been handled.
            CanisterList.SuspendCollectionChangeNotification();
            
            foreach(var canisterColumn in CanisterList.AsList())
            {
                // Unassigned columns, named by the deselect entry or "-1", are not filled.
                if (!canisterColumn.ColorantName.Equals(Dalmelor.Properties.Strings.PigmentDeselect) && !canisterColumn.ColorantName.Equals("-1"))
                {
                    canisterColumn.FillToMax();                    
                }   
            }
            CanisterList.ResumeCollectionChangeNotification();
            Busy = false;
        }

        public int SelectedCanisterIndex
        {
            get
            {
                return _selectedCanisterIndex;
            }
            set
            {
                // Out-of-range values, including -1, leave the selection untouched. The
                // notification is still raised, so a bound control re-reads the unchanged index.
                if (CanisterList.Count > 0 && value < CanisterList.Count && value > -1)
                {
                    CanisterList[_selectedCanisterIndex].HasTheFocus = false;
                    _selectedCanisterIndex = value;
                    CanisterList[_selectedCanisterIndex].HasTheFocus = true;
                }
                OnPropertyChanged("SelectedCanisterIndex");
            }
        }

        public ICommand AgitateCommand
        {
            get
            {
                return _agitateCommandCommand ?? (_agitateCommandCommand = new RelayCommand(param => OnAgitateCommand()));
            }
        }

        private void OnAgitateCommand()
        {
            try
            {
                Log.Debug("Starting Agitate");
                // The same StartStopAgitate call is made before and after the message, so
                // agitation runs while the message is open. If an earlier step throws, the stop
                // call is skipped and the error is logged and shown.
                _dispenserMainteanceModel.StartStopAgitate(_selectedDispenser);
                _msgBoxShower.ShowMessage(Dalmelor.Properties.Strings.StopAgitation);
                Log.Debug("Stopping Agitation");
                _dispenserMainteanceModel.StartStopAgitate(_selectedDispenser);
            }
            catch (Exception ex)
            {
                Log.Error("Exception agitating", ex);
                _msgBoxShower.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Follows the same start, wait, stop pattern as agitation, using the recirculate call of
        /// the model.
        /// </summary>
        private void OnRecirculateCommand()
        {
            try
            {
                Log.Debug("Starting Recirculate");
                _dispenserMainteanceModel.StartStopRecirculate(_selectedDispenser);
                // Show message that will block the UI until we say we want to stop recirculation
                _msgBoxShower.ShowMessage(Dalmelor.Properties.Strings.StopRecirculation);
                Log.Debug("Stopping Recirculation");
                _dispenserMainteanceModel.StartStopRecirculate(_selectedDispenser);
            }
            catch (Exception ex)
            {
                Log.Error("Exception Recirculation", ex);
                _msgBoxShower.ShowError(ex.Message);
            }
        }

        public ICommand PurgeCommand
        {
            get
            {
                return _purgeCommandCommand ?? (_purgeCommandCommand = new RelayCommand(param => OnPurgeCommand()));
            }
        }

        private void OnPurgeCommand()
        {
            Busy = true;
            // Purges only the selected column, identified by its CanisterNumber text.
            var aCanister = CanisterList[SelectedCanisterIndex];
            _dispenserMainteanceModel.Purge(_selectedDispenser, aCanister.CanisterNumber, (errorCode, errorMessage) =>
            {
                // The messages are posted through the dispatcher rather than shown inline,
                // whichever thread the model calls back on.
                if (errorCode != 0)
                {
                    ShowErrorMessage(errorMessage);
                }
                else
                {
                    ShowMessage(Dalmelor.Properties.Strings.DispenserPurged);
                }
                // Busy stays true until the model invokes this callback.
                InvokeOnEdt(() => Busy = false);
            });
        }

        public ICommand PurgeAllCommand
        {
            get
            {
                return _purgeAllCommandCommand ?? (_purgeAllCommandCommand = new RelayCommand(param => OnPurgeAllCommand()));
            }
        }

        private void OnPurgeAllCommand()
        {
            Busy = true;
            // Of the callback-based commands, only this one catches an exception from the model
            // call itself. Such an exception clears Busy at once and shows the error directly.
            try
            {
                _dispenserMainteanceModel.PurgeAll(_selectedDispenser, (errorCode, message) =>
                {
                    if (errorCode != 0)
                    {
                        ShowErrorMessage(message);
                    }
                    else
                    {
                        ShowMessage(Dalmelor.Properties.Strings.DispenserPurged);
                    }
                    InvokeOnEdt(() => Busy = false);
                });

            }
            catch (Exception ex)
            {
                Log.Error("Exception Purge All", ex);
                Busy = false;
                _msgBoxShower.ShowError(ex.Message);
            }
        }

        private void ShowErrorMessage(string message)
        {
            // BeginInvoke queues the dialog for the captured dispatcher and returns immediately.
            _dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => _msgBoxShower.ShowError(message)));
        }

        private void ShowMessage(string message)
        {
            _dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => _msgBoxShower.ShowMessage(message)));
        }

        public ICommand SmartPurgeCommand
        {
            get
            {
                return _smartPurgeCommandCommand ?? (_smartPurgeCommandCommand = new RelayCommand(param => OnSmartPurgeCommand()));
            }
        }

        private void OnSmartPurgeCommand()
        {
            Busy = true;
            _dispenserMainteanceModel.SmartPurge(_selectedDispenser, (errorCode, message) =>
            {
                if (errorCode != 0)
                {
                    ShowErrorMessage(message);
                }
                else
                {
                    ShowMessage(Dalmelor.Properties.Strings.DispenserPurged);
                }

                InvokeOnEdt(() => Busy = false);
            });
        }

        public ICommand CleanNozzlesCommand
        {
            get
            {
                return _cleanNozzlesCommandCommand ?? (_cleanNozzlesCommandCommand = new RelayCommand(param => OnCleanNozzlesCommand()));
            }
        }

        private void OnCleanNozzlesCommand()
        {
            Busy = true;
            _dispenserMainteanceModel.CleanNozzles(_selectedDispenser, (errorCode, message) =>
             {
                 if (errorCode != 0)
                 {
                     ShowErrorMessage(message);
                 }
                 else
                 {
                     ShowMessage(Dalmelor.Properties.Strings.CleanNozzlesComplete);
                 }
                 InvokeOnEdt(() => Busy = false);
             });
        }

        public ICommand RecirculateCommand
        {
            get
            {
                return _recirculateCommandCommand ?? (_recirculateCommandCommand = new RelayCommand(param => OnRecirculateCommand()));
            }
        }

        public ICommand ResetCommand
        {
            get
            {
                return _resetCommandCommand ?? (_resetCommandCommand = new RelayCommand(param => OnResetCommand()));
            }
        }
        
        private void OnResetCommand()
        {
            Busy = true;
            _dispenserMainteanceModel.Reset(_selectedDispenser,(errorCode, message) =>
            {
                if (errorCode !=0)
                {
                    ShowErrorMessage(message);
                }
                else
                {
                    ShowMessage(Dalmelor.Properties.Strings.ResetComplete);
                }
                InvokeOnEdt(() => Busy = false);                 
            });
        }

        public string UnitOfMeasure
        {
            // Read from the model on every access, with no change notification.
            get{ return _dispenserMainteanceModel.GetUnits(_selectedDispenser);}
        }

        public string MaxVolume { get; set; }
        public string MidVolume { get; set; }

        public bool PurgeVisible
        {
            // Each visibility flag asks the model, on every read, whether this dispenser supports
            // the operation.
            get{ return _dispenserMainteanceModel.DoesCurrentDispenserSupportsPurge(_selectedDispenser);}
        }

        public bool PurgeAllVisible
        {
            get{ return _dispenserMainteanceModel.DoesCurrentDispenserSupportsPurgeAll(_selectedDispenser);}
        }

        public bool SmartPurgeVisible
        {
            get{ return _dispenserMainteanceModel.DoesCurrentDispenserSupportSmartPurge(_selectedDispenser);}
        }

        public bool CleanNozzleVisible
        {
            get{ return _dispenserMainteanceModel.DoesCurrentDispenserSupportCleanNozzles(_selectedDispenser);}
        }

        public bool RecirculateVisible
        {
            get{ return _dispenserMainteanceModel.DoesCurrentDispenserSupportRecirculate(_selectedDispenser);}
        }

        public bool ResetVisible
        {
            get{ return _dispenserMainteanceModel.DoesCurrentDispenserSupportReset(_selectedDispenser);}
        }

        public bool Busy
        {
            get { return _busy; }
            set
            {
                // NotBusy and MouseCursor are derived from Busy, so they are announced with it.
                // OnBusy subscribers receive the new value.
                _busy = value;
                OnPropertyChanged("Busy");
                OnPropertyChanged("MouseCursor");
                OnPropertyChanged("NotBusy");
                if (OnBusy != null)
                    OnBusy(value);
            }
        }

        public bool NotBusy
        {
            get { return !Busy; }
        }

        public string MouseCursor
        {
          // Returns cursor names as text: "Wait" while busy and "None" otherwise.
          get { return Busy ? "Wait" : "None"; }
        }
        public void CleanUp()
        {
            // Without shutdown support, no shutdown is requested and the model's CleanUp is not
            // called from here.
            if (_dispenserMainteanceModel.DoesCurrentDispenserSupportShutdown(_selectedDispenser))
            {
                _dispenserMainteanceModel.Shutdown(_selectedDispenser, CompleteShutdown);                
            }
        }

        private void CompleteShutdown(int errorNumber, string errorMessage)
        {
            Log.InfoFormat("Shutdown complete with number: {0} desc: {1}", errorNumber,errorMessage);
            // The model's CleanUp runs only when the shutdown reports number 0. Any other number
            // shows the message and skips it.
            if (errorNumber != 0)
            {
                _msgBoxShower.ShowError(errorMessage);
            }
            else
            {
                _dispenserMainteanceModel.CleanUp();
            }
        }
    }
}
