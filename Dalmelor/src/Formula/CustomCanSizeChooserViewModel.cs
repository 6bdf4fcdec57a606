/*
 * View model for the can size chooser. It holds the entered size text and a gallon/liter unit
 * list, and writes each unit selection straight through to the shared formula model. It reports
 * its outcome by raising CloseWindow with the entered text on apply, or with an empty string on
 * cancel or close.
 */
using System.Linq;
using System.Windows.Input;
using SoldaTix.MVVM;
using SoldaTix.Utility;

namespace Dalmelor.Formula
{
	internal class CustomCansizeChooserViewModel : ViewModelBase
	{
		private string _customCanSizeValue;

		public event GenericEventWithArgumentHandler<string> CloseWindow;

		public CustomCansizeChooserViewModel(IFormulaModel formulaModel)
		{
			_formulaModel = formulaModel;
			CustomCanSizeValue = "";
			AvailableUnitsList = new SmartObservableCollection<CustomCanSizeUnitOfMeasurement>
			{
				new CustomCanSizeUnitOfMeasurement(ECustomCanSizeUnit.Gallons),
				new CustomCanSizeUnitOfMeasurement(ECustomCanSizeUnit.Liters)
			};

			// Assigns the field rather than the property, so the model's unit is not written back
			// during construction; if no list entry matches the model's unit, SelectedUnit starts
			// out null.
			_selectedUnit = AvailableUnitsList.FirstOrDefault(customCanSizeUnitOfMeasurement =>
			                                                  customCanSizeUnitOfMeasurement.Unit == _formulaModel.CustomCanSizeUnit);
		}

		public string CustomCanSizeValue
		{
			get { return _customCanSizeValue; }
			set
			{
				_customCanSizeValue = value;
				OnPropertyChanged("CustomCanSizeValue");
			}
		}

		private ICommand _applyCanSizeCommand;

		public ICommand ApplyCanSizeCommand
		{
			// Each command is built on first read and cached, so every binding reads the same
			// instance.
			get { return _applyCanSizeCommand ?? (_applyCanSizeCommand = new RelayCommand(param => OnApplyCanSize())); }
		}

		private ICommand _cancelCommand;

		public ICommand CancelCommand
		{
			get { return _cancelCommand ?? (_cancelCommand = new RelayCommand(param => OnCancel())); }
		}

		public SmartObservableCollection<CustomCanSizeUnitOfMeasurement> AvailableUnitsList { get; private set; }

		private CustomCanSizeUnitOfMeasurement _selectedUnit;
		private readonly IFormulaModel _formulaModel;

		public CustomCanSizeUnitOfMeasurement SelectedUnit
		{
			get { return _selectedUnit; }
			set
			{
				_selectedUnit = value;
				// The incoming value must be non-null because its Unit is read to update the
				// model.
				_formulaModel.CustomCanSizeUnit = _selectedUnit.Unit;
				OnPropertyChanged("SelectedUnit");
			}
		}

		public void OnApplyCanSize()
		{
			// Listeners can tell apply from cancel only by the argument, so applying an empty size
			// is indistinguishable from cancelling.
			GenericEventWithArgumentHandlerHelper.FireEvent(CloseWindow, CustomCanSizeValue);
		}

		public void OnCancel()
		{
			GenericEventWithArgumentHandlerHelper.FireEvent(CloseWindow, "");
		}

		private ICommand _closeCommand;
		public ICommand CloseCommand
		{
			get { return _closeCommand ?? (_closeCommand = new RelayCommand(param => OnClose())); }
		}

		private void OnClose()
		{
			if (CloseWindow != null)
			{
				GenericEventWithArgumentHandlerHelper.FireEvent(CloseWindow, "");
			}
		}
	}
}
