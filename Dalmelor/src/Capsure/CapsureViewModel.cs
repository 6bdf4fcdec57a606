/*
 * Backs the Capsure measurement browser. It copies the model's measurements into an observable
 * list, keeps that list sorted by the chosen key, and tracks the selected measurement. Button
 * enablement and display values are derived from that selection. Choosing Get Formula or Find
 * Close Colors stores the selection in a result property and raises CloseWindow; the caller reads
 * those properties afterwards to learn what was picked. Audio tags play through one shared
 * SoundPlayer, which is stopped before each new play and after the audio dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using SoldaTix;
using SoldaTix.MVVM;
using SoldaTix.Utility;
using log4net;
using Properties = Dalmelor.Properties;

namespace Dalmelor.Capsure
{
    internal class CapsureViewModel : ViewModelBase, ICapsureViewModel
    {
        private readonly ICapsureModel _capsureModel;
        private readonly SmartObservableCollection<CapsureMeasurement> _capsureMeasurements;
        private int _selectedMeasurementIndex;
        private CapsureMeasurement _selectedMeasurementItem;
        private string _selectedSortBy;
        private ICommand _viewTextTag;
        private ICommand _playAudioTag;
        private readonly IMessageShower _messageShower;
        private System.Media.SoundPlayer _soundPlayer;
        /// <summary>
        /// The logger is keyed to CapsureModel's type, so entries from this view model appear under
        /// that logger.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(CapsureModel));
        private ICommand _playCommand;
        private ICommand _stopCommand;
        private ICommand _getFormulaCommand;
        private ICommand _getClosestMatchCommand;

        /// <summary>
        /// Raised only after a null check, so the result commands work even with no subscriber.
        /// </summary>
        public event GenericEventHandler CloseWindow;

        public CapsureMeasurement GetFormulasCapsureMeasurement { get; private set; }
        public CapsureMeasurement GetClosestColorsCapsureMeasurement { get; private set; }
        public bool FindCloseColorsAvailable { get; private set; }

        public CapsureViewModel(ICapsureModel capsureModel, IMessageShower messageShower)
        {
            _capsureModel = capsureModel;
            _messageShower = messageShower;
            _capsureMeasurements = new SmartObservableCollection<CapsureMeasurement>();
            // Items are copied into a separate collection here, so this list is not tied to the
            // model's collection afterwards.
            _capsureMeasurements.AddRange(_capsureModel.CapsureMeasurements);
            // Going through the property sorts the list and selects its first item immediately, so
            // the initial order is newest MeasureDate first.
            SelectedSortBy = Properties.Strings.DateTime;
            FindCloseColorsAvailable = _capsureModel.IsFindCloseColorsAvailable();
            // Both results start null; after the window closes, a null in both means neither
            // action was chosen.
            GetFormulasCapsureMeasurement = null;
            GetClosestColorsCapsureMeasurement = null;
        }

        public bool HasMeasurements
        {
            get { return _capsureModel.HasMeasurements; }
        }

        public SmartObservableCollection<CapsureMeasurement> CapsureMeasurements
        {
            get { return _capsureMeasurements; }
        }

        /// <summary>
        /// Only stored and reported; the selection logic in this class uses SelectedMeasurementItem
        /// instead.
        /// </summary>
        public int SelectedMeasurementIndex
        {
            get { return _selectedMeasurementIndex; }
            set
            {
                _selectedMeasurementIndex = value;
                OnPropertyChanged("SelectedMeasurementIndex");
            }
        }

        public CapsureMeasurement SelectedMeasurementItem
        {
            get { return _selectedMeasurementItem; }
            set
            {
                _selectedMeasurementItem = value;
                OnPropertyChanged("SelectedMeasurementItem");
                // The four enablement properties are computed from the selection, so they are
                // re-announced on every change.
                UpdateButtonProperties();
            }
        }

        private void UpdateButtonProperties()
        {
            OnPropertyChanged("ListenAudioEnabled");
            OnPropertyChanged("ViewTextTagEnabled");
            OnPropertyChanged("GetFormulaEnabled");
            OnPropertyChanged("FindCloseColorsEnabled");
        }

        public bool ListenAudioEnabled
        {
            get
            {
                // Needs both a selection and a non-empty audio file name.
                bool enabled = _selectedMeasurementItem != null && !String.IsNullOrEmpty(_selectedMeasurementItem.AudioFile);
                return enabled;
            }
        }

        public bool ViewTextTagEnabled
        {
            get
            {
                // Needs a selection with a non-empty text tag; formula and close-colour buttons
                // below need only a selection.
                bool enabled = _selectedMeasurementItem != null && !String.IsNullOrEmpty(_selectedMeasurementItem.TextTag);
                return enabled;
            }
        }

        public bool GetFormulaEnabled
        {
            get
            {
                bool enabled = _selectedMeasurementItem != null;
                return enabled;
            }
        }

        public bool FindCloseColorsEnabled
        {
            get
            {
                bool enabled = _selectedMeasurementItem != null;
                return enabled;
            }
        }

        #region Sort By Combo Box


        /// <summary>
        /// A new list is built on every read, in a fixed order; its strings are the same ones
        /// compared in ResortTheMeasurements.
        /// </summary>
        public SmartObservableCollection<string> SortByList
        {
            get
            {
                var list = new SmartObservableCollection<string>();
                list.Add(Properties.Strings.DateTime);
                list.Add(Properties.Strings.ColorId);
                list.Add(Properties.Strings.FandeckName);
                list.Add(Properties.Strings.TextTag);

                return list;
            }
        }

        public string SelectedSortBy
        {
            get { return _selectedSortBy; }
            set
            {
                _selectedSortBy = value;
                // Sorting runs before the notification, so the list and its selection are already
                // updated when bindings see the new key.
                ResortTheMeasurements();
                OnPropertyChanged("SelectedSortBy");
            }
        }
        #endregion
        #region Measurements

        private void ResortTheMeasurements()
        {
            List<CapsureMeasurement> sortedList;
            // ColorId sorts ascending by ColorName, TextTag by TextTag and FandeckName by
            // FandeckName; any other key, DateTime included, sorts by MeasureDate descending. A
            // null key throws here because Equals is called on it.
            if (_selectedSortBy.Equals(Properties.Strings.ColorId))
                sortedList = _capsureMeasurements.OrderBy(x => x.ColorName).ToList();
            else if (_selectedSortBy.Equals(Properties.Strings.TextTag))
                sortedList = _capsureMeasurements.OrderBy(x => x.TextTag).ToList();
            else if (_selectedSortBy.Equals(Properties.Strings.FandeckName))
                sortedList = _capsureMeasurements.OrderBy(x => x.FandeckName).ToList();
            else
                sortedList = _capsureMeasurements.OrderByDescending(x => x.MeasureDate).ToList();
            // The collection is cleared and refilled in place, so the view keeps binding to the
            // same instance; the sorted copy must be taken first.
            _capsureMeasurements.Clear();
            _capsureMeasurements.AddRange(sortedList);

            // After each sort, the first item is selected and the default collection view is moved
            // to it; an empty list leaves the previous selection as it was.
            if (_capsureMeasurements != null && _capsureMeasurements.Count > 0)
            {
                SelectedMeasurementItem = _capsureMeasurements[0];
                CollectionViewSource.GetDefaultView(_capsureMeasurements).MoveCurrentTo(SelectedMeasurementItem);
            }
        }

        #region Command for 'BTN_GET_FORMULA'
        public ICommand GetFormulaCommand
        {
            get { return _getFormulaCommand ?? (_getFormulaCommand = new RelayCommand(param => OnGetFormulaCommand())); }
        }

        public void OnGetFormulaCommand()
        {
            // Records the current selection, which is null when nothing is selected.
            GetFormulasCapsureMeasurement = _selectedMeasurementItem;
            if (CloseWindow != null) CloseWindow();
        }
        #endregion Command for 'BTN_GET_FORMULA'

        #region Command for 'BTN_FIND_CLOSE_COLORS'

        public ICommand GetClosestMatchCommand
        {
            get { return _getClosestMatchCommand ?? (_getClosestMatchCommand = new RelayCommand(param => OnGetClosestMatchCommand())); }
        }

        public void OnGetClosestMatchCommand()
        {
            GetClosestColorsCapsureMeasurement = _selectedMeasurementItem;
            if (CloseWindow != null) CloseWindow();
        }
        #endregion Command for 'BTN_FIND_CLOSE_COLORS'

        #region Command for 'viewTextTags'
        public ICommand ViewTextTagCommand
        {
            get { return _viewTextTag ?? (_viewTextTag = new RelayCommand(param => OnViewTextTag())); }
        }
        private void OnViewTextTag()
        {
            // Dereferences the selection, so an item must be selected before this command runs.
            string message = string.Format("Text Tag for Color ID {0}:\n\n{1}", _selectedMeasurementItem.ColorName, _selectedMeasurementItem.TextTag);
            _messageShower.ShowMessage(message);
        }
        #endregion Command for 'viewTextTags'
        #region Command for 'PlayAudioTag'

        public ICommand PlayAudioTagCommand
        {
            get
            {
                return _playAudioTag ?? (_playAudioTag = new RelayCommand(param => OnPlayAudioTag()));
            }
        }

        private void OnPlayAudioTag()
        {
            // The audio dialog opens only if playback started. It is modal and uses this view
            // model as DataContext, so its Play and Stop buttons reach the same SoundPlayer.
            if (OnPlayButton())
            {
                var audioPlayer = new AudioPlayer();
                audioPlayer.DataContext = this;
                audioPlayer.ShowDialog();
                // Not null here, because OnPlayButton returns true only after creating the player;
                // stopping ends the sound once the dialog closes.
                _soundPlayer.Stop();
            }
        }

        #endregion Command for 'PlayAudioTag'

        #region Command for 'Play'

        public ICommand PlayCommand
        {
            get
            {
                return _playCommand ?? (_playCommand = new RelayCommand(param => OnPlayButton()));
            }
        }

        public bool OnPlayButton()
        {
            // Joins the app data folder and the AudioFile name with a backslash, for example
            // folder X and file y.wav give X\y.wav; a selection is required.
            string audioFilePath = string.Format("{0}\\{1}", _capsureModel.CapsureAppDataPath, SelectedMeasurementItem.AudioFile);

            // A missing file is logged and a warning is shown; returning false keeps the audio
            // dialog closed.
            if (!File.Exists(audioFilePath))
            {
                Log.Error(string.Format("Audio file [{0}] is missing", audioFilePath));
                _messageShower.ShowWarning(Properties.Strings.UnableToPlayAudio, Properties.Strings.TheAudioFileIsMissing);
                return false;
            }

            try
            {
                // The player is created on first use and reused afterwards; stopping first ends
                // any sound still playing before the location changes.
                if (_soundPlayer == null)
                {
                    _soundPlayer = new System.Media.SoundPlayer();
                }
                else
                {
                    _soundPlayer.Stop();
                }

                _soundPlayer.SoundLocation = audioFilePath;

                // SoundPlayer.Play does not block, so true is returned as soon as playback begins.
                _soundPlayer.Play();
            }
            catch (Exception exception)
            {
                Log.Error(Properties.Strings.UnableToPlayAudio + ": " + audioFilePath, exception);
                // The error shows the stack trace as its detail; false keeps the audio dialog from
                // opening.
                _messageShower.ShowError(Properties.Strings.UnableToPlayAudio, exception.StackTrace);
                return false;
            }
            return true;
        }

        #endregion Command for 'Play'

        #region Command for 'Stop'

        public ICommand StopCommand
        {
            get
            {
                return _stopCommand ?? (_stopCommand = new RelayCommand(param => OnStopButton()));
            }
        }

        public void OnStopButton()
        {
            // Does nothing when no playback has been attempted yet.
            if (_soundPlayer != null)
            {
                _soundPlayer.Stop();
            }
        }


        #endregion Command for 'Stop'

        #endregion Measurements
        public string ARGB
        {
            get
            {
                // Falls back to the colour name "Black" when nothing is selected or the ARGB text
                // is empty.
                if (SelectedMeasurementItem == null || string.IsNullOrEmpty(SelectedMeasurementItem.ARGB))
                {
                    return "Black";
                }
                return SelectedMeasurementItem.ARGB;
            }
        }

        public string ColorID
        {
            get
            {
                if (SelectedMeasurementItem == null)
                {
                    // Empty text when nothing is selected; otherwise the selected measurement's
                    // ColorName.
                    return "";
                }
                return SelectedMeasurementItem.ColorName;
            }
        }
    }
}
