/*
 * Backs the correction window. It forwards measurement commands and display properties to the
 * wrapped MeasurementViewModel, holds the flags that switch between the measurement panel and the
 * formula results list, and serves as the busy indicator. Setting CorrectionResults refills
 * GeneratedFormulaItems, and setting SelectedFormulaItem raises SelectedFormulaChanged, which the
 * launcher uses to finish the dialog. Most pass-through properties raise no change notification of
 * their own; the spot-size commands re-notify the spot-size properties after running.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Dalmelor.Measurement;
using SoldaTix;
using SoldaTix.BusyIndicator;
using SoldaTix.MVVM;

namespace Dalmelor.CustomerFiles.CustomerFilesCorrection
{
    public class CustomerFilesCorrectionViewModel : ViewModelBase, IBusyIndicator
    {
        private readonly MeasurementViewModel _measurementViewModel;
        private bool _formulaResultsVisible;
        private bool _measurementVisible;
        private IGeneratedFormulaItem _selectedFormulaItem;
        private ICommand _setLargeSpotSizeCommand;
        private ICommand _setSmallSpotSizeCommand;

        /// <summary>
        /// Throws ArgumentNullException for a null measurement view model; starts with measurement
        /// shown, results hidden, an empty list and the busy indicator hidden.
        /// </summary>
        public CustomerFilesCorrectionViewModel(MeasurementViewModel measurementViewModel)
        {
            if (measurementViewModel == null)
            {
                throw new ArgumentNullException("measurementViewModel");
            }

            _measurementViewModel = measurementViewModel;
            MeasurementVisible = true;
            FormulaResultsVisible = false;
            GeneratedFormulaItems = new SmartObservableCollection<IGeneratedFormulaItem>();
            SetBusyIndicatorVisible(false);
        }

        public bool IsBusy { get; private set; }

        public event SelectedFormulaItemHandler SelectedFormulaChanged;

        public void SetBusyIndicatorVisible(bool isVisible)
        {
            SetBusyIndicatorVisible(isVisible, "");
        }

        public void SetBusyIndicatorVisible(bool isVisible, string description, bool isCancelable = false)
        {
            IsBusy = isVisible;
            // Kept as the text "Visible" or "Hidden" rather than a bool; the three notifications
            // let bindings refresh all busy state together.
            BusyIndicatorVisible = isVisible ? "Visible" : "Hidden";
            Description = description;
            OnPropertyChanged("IsBusy");
            OnPropertyChanged("BusyIndicatorVisible");
            OnPropertyChanged("Description");
        }

        public event CancelCommandEventHandler CancelClicked;

        /// <summary>
        /// Forwards to the measurement view model; the launcher passes true after a failed
        /// correction and false after a successful one.
        /// </summary>
        public void OnMeasureVisibilityChanged(bool isVisible)
        {
            _measurementViewModel.OnVisibilityChanged(isVisible);
        }

        public bool FormulaResultsVisible
        {
            get { return _formulaResultsVisible; }
            set
            {
                _formulaResultsVisible = value;
                OnPropertyChanged("FormulaResultsVisible");
            }
        }

        public bool MeasurementVisible
        {
            get { return _measurementVisible; }
            set
            {
                _measurementVisible = value;
                OnPropertyChanged("MeasurementVisible");
            }
        }

        public SmartObservableCollection<IGeneratedFormulaItem> GeneratedFormulaItems { get; private set; }

        public void SetBusyIndicator(IBusyIndicator busyIndicator)
        {
            _measurementViewModel.SetBusyIndicator(busyIndicator);
        }

        public void InitializeOnFirstVisibility()
        {
            _measurementViewModel.InitializeOnFirstVisibility();
        }

        public Cursor CurrentCursor { get; set; }

        public ICommand MeasureCommand
        {
            get { return _measurementViewModel.MeasureCommand; }
        }

        public ICommand CalibrateCommand
        {
            get { return _measurementViewModel.CalibrateCommand; }
        }

        public ICommand LargeSpotSizeCommand
        {
            // Created on first read and cached, so every binding gets the same command instance.
            get { return _setLargeSpotSizeCommand ?? (_setLargeSpotSizeCommand = new RelayCommand(param => OnLargeSpotSizeCommand())); }
        }

        public ICommand SmallSpotSizeCommand
        {
            get { return _setSmallSpotSizeCommand ?? (_setSmallSpotSizeCommand = new RelayCommand(param => OnSmallSpotSizeCommand())); }
        }

        public ICommand AcceptAveragedMeasurementsCommand
        {
            get { return _measurementViewModel.AcceptAveragedMeasurementsCommand; }
        }

        public string MeasurementButtonText
        {
            get { return _measurementViewModel.MeasurementButtonText; }
        }

        public bool MeasurementButtonVisible
        {
            get { return _measurementViewModel.MeasurementButtonVisible; }
        }

        public bool CalibrateButtonVisible
        {
            get { return _measurementViewModel.CalibrateButtonVisible; }
        }

        public string MeasurementInstructions
        {
            get { return _measurementViewModel.MeasurementInstructions; }
        }

        public string MeasurementTitle
        {
            get { return _measurementViewModel.MeasurementTitle; }
        }

        public bool ChangeSpotSizeVisible
        {
            get { return _measurementViewModel.ChangeSpotSizeVisible; }
        }

        public bool LargeSpotSizeActive
        {
            get { return _measurementViewModel.LargeSpotSizeActive; }
            // Writes straight through to the measurement view model and raises no PropertyChanged
            // here.
            set { _measurementViewModel.LargeSpotSizeActive = value; }
        }

        public bool SmallSpotSizeActive
        {
            get { return _measurementViewModel.SmallSpotSizeActive; }
            set { _measurementViewModel.SmallSpotSizeActive = value; }
        }

        public bool AcceptMeasurementsVisible
        {
            get { return _measurementViewModel.AcceptMeasurementsVisible; }
        }

        public string AcceptMeasurementsButtonText
        {
            get { return _measurementViewModel.AcceptMeasurementsButtonText; }
        }

        public string AcceptMeasurementsInstructions
        {
            get { return _measurementViewModel.AcceptMeasurementsInstructions; }
        }

        public string Description { get; private set; }
        public string BusyIndicatorVisible { get; private set; }

        public IGeneratedFormulaItem SelectedFormulaItem
        {
            get { return _selectedFormulaItem; }
            // Every assignment, including null or the same item again, notifies and raises
            // SelectedFormulaChanged with the new value.
            set
            {
                _selectedFormulaItem = value;
                OnPropertyChanged("SelectedFormulaItem");
                if (SelectedFormulaChanged != null)
                {
                    SelectedFormulaChanged(_selectedFormulaItem);
                }
            }
        }

        /// <summary>
        /// Write-only; clearing then appending keeps the same collection instance that the view is
        /// bound to.
        /// </summary>
        public List<IGeneratedFormulaItem> CorrectionResults
        {
            set
            {
                GeneratedFormulaItems.Clear();
                GeneratedFormulaItems.AddRange(value);
            }
        }

        private void OnLargeSpotSizeCommand()
        {
            // Runs the measurement view model's command with a placeholder parameter, then
            // re-notifies the three spot-size properties because their pass-through getters cannot
            // signal the change.
            _measurementViewModel.LargeSpotSizeCommand.Execute(new object());
            OnPropertyChanged("LargeSpotSizeActive");
            OnPropertyChanged("SmallSpotSizeActive");
            OnPropertyChanged("ChangeSpotSizeVisible");
        }

        private void OnSmallSpotSizeCommand()
        {
            _measurementViewModel.SmallSpotSizeCommand.Execute(new object());
            OnPropertyChanged("LargeSpotSizeActive");
            OnPropertyChanged("SmallSpotSizeActive");
            OnPropertyChanged("ChangeSpotSizeVisible");
        }
    }
}
