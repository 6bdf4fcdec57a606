/*
 * Backs one pigment row of a manual formula editor: a pigment chosen by index from a list, plus
 * four text amounts in successively smaller units. Each amount setter stores a clamped value at
 * once, then queues the same clamp on the current thread's dispatcher and raises ValueChangedEvent
 * from there. The Update and RestoreOriginal methods let the control's validation handlers push a
 * corrected number or re-show the stored one. A PigmentIndex change first asks IsPigmentAvailable;
 * a refusal rolls the index back on a background worker and shows a message when that worker
 * completes.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Dalmelor.Housekeeping.Dispenser;
using Dalmelor.Properties;
using SoldaTix;
using SoldaTix.MVVM;
using SoldaTix.Utility;

namespace Dalmelor.ManualEntry
{
	public class AllPigmentValuesViewModel : ViewModelBase
	{
		/// <summary>
		/// When null, the minor-unit limits fall back to 9999, the visibility flags report false,
		/// and PigmentIndex changes skip every pigment update.
		/// </summary>
		public IPigmentQuantity PigmentQuantity { get; set; }

		/// <summary>
		/// Raised after each queued amount change, and also through a background worker after a new
		/// pigment is picked; that second path runs handlers off the UI thread.
		/// </summary>
		public event GenericEventHandler ValueChangedEvent;

		private  string _majorAmount;
		private  string _minorAmount;
		private  string _subMinorAmount;
		private  string _subSubMinorAmount;

		private int _pigmentIndex;
		/// <summary>
		/// Index held before the latest PigmentIndex assignment; the reset worker writes it back
		/// when the new pick is refused.
		/// </summary>
		private int _lastGoodPigmentIndex;

		public delegate bool IsPigmentAvailableDelegate(int i, int j);
		/// <summary>
		/// Called with PigmentRow and the requested index; returning false rejects the pick. When
		/// unset, every index is accepted.
		/// </summary>
		public IsPigmentAvailableDelegate IsPigmentAvailable;

		public SmartObservableCollection<DisplayPigment> AvailablePigments { get; set; }

		private readonly BackgroundWorker _resetWorker;

		private readonly IMessageShower _messageBoxShower;

		/// <summary>
		/// Name of the refused pigment, captured before the reset worker starts so DisplayMessage
		/// can still show it after the index has been changed back.
		/// </summary>
		private string _duplicatedPigment;
		private readonly BackgroundWorker _updateAmountsWorker;
		private readonly IFormulaEditorModel _model;

		public AllPigmentValuesViewModel(IMessageShower mbs, IFormulaEditorModel model)
			: base()
		{
			// RunWorkerCompleted is raised on the starting thread's synchronization context, so
			// when the worker is started from the UI the message box appears on the UI thread
			// after the rollback.
			_resetWorker = new BackgroundWorker();
			_resetWorker.DoWork += ResetToLastValue;
			_resetWorker.RunWorkerCompleted += DisplayMessage;
			_updateAmountsWorker = new BackgroundWorker();
			_updateAmountsWorker.DoWork += OnValueChangedEventWork;
			_messageBoxShower = mbs;
			_model = model;
		}

		#region Async update helpers

		private void OnValueChangedEventWork(object sender, DoWorkEventArgs e)
		{
			GenericEventHandlerHelper.FireEvent(ValueChangedEvent);
		}

		private void DisplayMessage(object sender, RunWorkerCompletedEventArgs e)
		{
			_messageBoxShower.ShowMessage(String.Format(Strings.DuplicatePigment, _duplicatedPigment));
		}

		private void ResetToLastValue(object sender, DoWorkEventArgs e)
		{
			// Assigns through the PigmentIndex setter, so the restored index is checked and
			// notified again.
			PigmentIndex = _lastGoodPigmentIndex;
		}

		#endregion

		#region Amounts

		#region Major

		public String MajorAmount
		{
			get { return _majorAmount; }
			set
			{
				// Stores and notifies the clamped value right away so the binding sees it; the
				// queued block repeats the clamp and raises ValueChangedEvent only after the
				// current dispatcher work is done.
				SetMajorAmount(value);
				Dispatcher.CurrentDispatcher.BeginInvoke(new ThreadStart(() =>
				{
					_majorAmount = VerifyNumericStringValue(value, 9999);
					OnPropertyChanged("MajorAmount");
					GenericEventHandlerHelper.FireEvent(ValueChangedEvent);
				}));
			}
		}

		/// <summary>
		/// Takes a validation rule's corrected value; the assignment is queued to run after the
		/// current binding pass, then goes through the MajorAmount setter and its clamping.
		/// </summary>
		public void UpdateMajorAmount(float updatedAmount)
		{
			Dispatcher.CurrentDispatcher.BeginInvoke(new ThreadStart(() =>
			{
				MajorAmount = updatedAmount.ToString();
			}));
		}
		/// <summary>
		/// Raises only a change notification, so the bound box re-reads the last stored
		/// _majorAmount and drops the rejected text.
		/// </summary>
		public void RestoreOriginalMajorAmount()
		{
			Dispatcher.CurrentDispatcher.BeginInvoke(new ThreadStart(() =>
			{
				OnPropertyChanged("MajorAmount");
			}));
		}

		#endregion

		#region Minor

		/// <summary>
		/// Same queued path as UpdateMajorAmount, clamped to the minor unit limit.
		/// </summary>
		public void UpdateMinorAmount(float updatedAmount)
		{
			Dispatcher.CurrentDispatcher.BeginInvoke(new ThreadStart(() =>
			{
				MinorAmount = updatedAmount.ToString();
			}));
		}

		public void RestoreOriginalMinorAmount()
		{
			Dispatcher.CurrentDispatcher.BeginInvoke(new ThreadStart(() =>
			{
				OnPropertyChanged("MinorAmount");
			}));
		}
		#endregion

		#region SubMinor

		public void UpdateSubMinorAmount(float updatedAmount)
		{
			Dispatcher.CurrentDispatcher.BeginInvoke(new ThreadStart(() =>
			{
				SubMinorAmount = updatedAmount.ToString();
			}));
		}

		public void RestoreOriginalSubMinorAmount()
		{
			Dispatcher.CurrentDispatcher.BeginInvoke(new ThreadStart(() =>
			{
				OnPropertyChanged("SubMinorAmount");
			}));
		}
		#endregion
	
		#region SubSubMinor

		public void UpdateSubSubMinorAmount(float updatedAmount)
		{
			Dispatcher.CurrentDispatcher.BeginInvoke(new ThreadStart(() =>
			{
				SubSubMinorAmount = updatedAmount.ToString();
			}));
		}

		public void RestoreOriginalSubSubMinorAmount()
		{
			Dispatcher.CurrentDispatcher.BeginInvoke(new ThreadStart(() =>
			{
				OnPropertyChanged("SubSubMinorAmount");
			}));
		}
		#endregion

		#region MaxValue

		private float _maxMajorAmountValue;
		public float MaxMajorAmountValue
		{
			get { return _maxMajorAmountValue; }
			set
			{
				_maxMajorAmountValue = value;
				OnPropertyChanged("MaxMajorAmountValue");
			}
		}

		/// <summary>
		/// Example: "12000" is stored as "9998" because the limit is 9999, and "0" is stored as an
		/// empty string; the major maximum is then reset.
		/// </summary>
		public void SetMajorAmount(String value)
		{
			_majorAmount = VerifyNumericStringValue(value, 9999);
			OnPropertyChanged("MajorAmount");
			InitMaxMajorAmount();
		}

		private void InitMaxMajorAmount()
		{
			MaxMajorAmountValue = 9999;
		}

		private float _maxMinorAmountValue;
		public String MinorAmount
		{
			get { return _minorAmount; }
			set
			{
				SetMinorAmount(value);
				Dispatcher.CurrentDispatcher.BeginInvoke(new ThreadStart(() =>
				{
					// The limit is the delimiters' minor unit. For example, a unit of 16 turns
					// "20" into "15"; without PigmentQuantity the limit is 9999.
					_minorAmount = VerifyNumericStringValue(value, PigmentQuantity != null ? PigmentQuantity.Delimiters.MinorUnit : 9999);
					OnPropertyChanged("MinorAmount");
					GenericEventHandlerHelper.FireEvent(ValueChangedEvent);
				}));
			}
		}

		public float MaxMinorAmountValue
		{
			get { return _maxMinorAmountValue; }
			set
			{
				_maxMinorAmountValue = value;
				OnPropertyChanged("MaxMinorAmountValue");
			}
		}

		public void SetMinorAmount(String value)
		{
			_minorAmount = VerifyNumericStringValue(value, PigmentQuantity != null ? PigmentQuantity.Delimiters.MinorUnit : 9999);
			OnPropertyChanged("MinorAmount");
			InitMaxMinorAmount();
		}

		private void InitMaxMinorAmount()
		{
			MaxMinorAmountValue = PigmentQuantity != null ? PigmentQuantity.Delimiters.MinorUnit : 9999;
		}

		private float _maxSubMinorAmountValue;
		public String SubMinorAmount
		{
			get { return _subMinorAmount; }
			set
			{
				SetSubMinorAmount(value);
				Dispatcher.CurrentDispatcher.BeginInvoke(new ThreadStart(() =>
				{
					_subMinorAmount = VerifyNumericStringValue(value, PigmentQuantity != null ? PigmentQuantity.Delimiters.SubMinorUnit : 9999);
					OnPropertyChanged("SubMinorAmount");
					GenericEventHandlerHelper.FireEvent(ValueChangedEvent);
				}));
			}
		}

		public float MaxSubMinorAmountValue
		{
			get { return _maxSubMinorAmountValue; }
			set
			{
				_maxSubMinorAmountValue = value;
				OnPropertyChanged("MaxSubMinorAmountValue");
			}
		}

		public void SetSubMinorAmount(String value)
		{
			_subMinorAmount = VerifyNumericStringValue(value, PigmentQuantity != null ? PigmentQuantity.Delimiters.SubMinorUnit : 9999);
			OnPropertyChanged("SubMinorAmount");
			InitMaxSubMinorAmount();
		}

		private void InitMaxSubMinorAmount()
		{
			MaxSubMinorAmountValue = PigmentQuantity != null ? PigmentQuantity.Delimiters.SubMinorUnit : 9999;
		}

		private float _maxSubSubMinorAmountValue;
		public String SubSubMinorAmount
		{
			get { return _subSubMinorAmount; }
			set
			{
				SetSubSubMinorAmount(value);
				Dispatcher.CurrentDispatcher.BeginInvoke(new ThreadStart(() =>
				{
					_subSubMinorAmount = VerifyNumericStringValue(value, PigmentQuantity != null ? PigmentQuantity.Delimiters.SubSubMinorUnit : 9999);
					OnPropertyChanged("SubSubMinorAmount");
					GenericEventHandlerHelper.FireEvent(ValueChangedEvent);
				}));
			}
		}

		public float MaxSubSubMinorAmountValue
		{
			get { return _maxSubSubMinorAmountValue; }
			set
			{
				_maxSubSubMinorAmountValue = value;
				OnPropertyChanged("MaxSubSubMinorAmountValue");
			}
		}

		public void SetSubSubMinorAmount(String value)
		{
			_subSubMinorAmount = VerifyNumericStringValue(value, PigmentQuantity != null ? PigmentQuantity.Delimiters.SubSubMinorUnit : 9999);
			OnPropertyChanged("SubSubMinorAmount");
			InitMaxSubSubMinorAmount();
		}

		private void InitMaxSubSubMinorAmount()
		{
			MaxSubSubMinorAmountValue = PigmentQuantity != null ? PigmentQuantity.Delimiters.SubSubMinorUnit : 9999;
		}

		#endregion

		/// <summary>
		/// A limit of 0, or a value of exactly "0", yields an empty string. Otherwise the parsed
		/// number is capped at maxVal - 1 and turned back into text: "50" with maxVal 10 gives "9",
		/// and "5" stays "5".
		/// </summary>
		private static String VerifyNumericStringValue(String value, float maxVal)
		{
			if (maxVal == 0 || value == "0")
			{
				return "";
			}

			float currVal = value.ToFloat();

			if (currVal >= maxVal)
				currVal = maxVal - 1;

			return currVal.ToString();
		}

		#endregion



		#region Pigment ComboBox

		public int PigmentIndex
		{
			get { return _pigmentIndex; }
			set
			{
				// Saved before anything else so that a refused pick can roll back to it.
				_lastGoodPigmentIndex = _pigmentIndex;
				_pigmentIndex = value;
				OnPropertyChanged("PigmentIndex");

				if (IsPigmentAvailable != null)
				{
					// Availability is checked before PigmentQuantity, so a refusal rolls back even
					// when no quantity is attached.
					if (IsPigmentAvailable(PigmentRow, value) == false)
					{
						_duplicatedPigment = AvailablePigments[value].PigmentName;
						// The rollback runs on the worker, so this setter returns with the refused
						// index still stored and notified until the worker reassigns the old one.
						_resetWorker.RunWorkerAsync();
						return;
					}
				}

				if (PigmentQuantity != null)
				{
					if (value > 0)
					{
						PigmentName = AvailablePigments[value].PigmentName;
						ARGB = AvailablePigments[value].ARGB;
						OnPropertyChanged("PigmentName");
						OnPropertyChanged("ARGB");
						OnPropertyChanged("PigmentButtonName");
						IsColorSwatchVisible = AvailablePigments[value].IsColorSquareVisible;
						if (PigmentQuantity != null)
						{
							// Limits are recomputed from the current delimiters after the new
							// pigment is shown; listeners are then told on a background thread.
							InitMaxMajorAmount();
							InitMaxMinorAmount();
							InitMaxSubMinorAmount();
							InitMaxSubSubMinorAmount();
							_updateAmountsWorker.RunWorkerAsync();
						}
					}
					else if (value == 0)
					{
						// Index 0 clears the row: the name is emptied, the swatch hidden and each
						// amount set to "0", which VerifyNumericStringValue stores as an empty
						// string.
						PigmentQuantity.PigmentName = "";
						IsColorSwatchVisible = false;
						MajorAmount = "0";
						MinorAmount = "0";
						SubMinorAmount = "0";
						SubSubMinorAmount = "0";
						// Set on the field, bypassing the setter, so no notification is raised for
						// -1.
						_pigmentIndex = -1;
					}
					// Reached for any index while PigmentQuantity is set; negative indexes skip
					// both branches above and only re-notify this flag.
					OnPropertyChanged("IsColorSwatchVisible");
				}
			}
		}

		public string ARGB { get; set; }

		#endregion
		
		public String PigmentName { get; set; }

		public bool IsColorSwatchVisible { get; set; }

		/// <summary>
		/// Has no setter of its own, so PigmentIndex raises its change notification whenever
		/// PigmentName changes.
		/// </summary>
		public String PigmentButtonName
		{
			get
			{
				return PigmentName + " ...";
			}
		}

		#region Event will get fired when the ColorantSetCombo changes

		public event GenericEventHandler ColorantSetChangedEvent;

		#endregion

		public int PigmentRow { get; set; }

		/// <summary>
		/// False whenever PigmentQuantity or its delimiters are missing; the two properties below
		/// follow the same rule.
		/// </summary>
		public bool IsMinorVisible
		{
			get { return PigmentQuantity != null && PigmentQuantity.Delimiters != null && PigmentQuantity.Delimiters.IsMinorDefined; }

		}

		public bool IsSubMinorVisible
		{
			get { return PigmentQuantity != null && PigmentQuantity.Delimiters != null && PigmentQuantity.Delimiters.IsSubMinorDefined; }

		}

		public bool IsSubSubMinorVisible
		{
			get { return PigmentQuantity != null && PigmentQuantity.Delimiters != null && PigmentQuantity.Delimiters.IsSubSubMinorDefined; }
		}

		#region Is Visible Support for combo box


		bool _isPigmentComboVisible = false;

		/// <summary>
		/// Combo and button are shown one at a time, so both notifications are raised together.
		/// </summary>
		public bool IsPigmentComboVisible
		{
			get { return _isPigmentComboVisible; }
			set
			{
				_isPigmentComboVisible = value;
				OnPropertyChanged("IsPigmentComboVisible");
				OnPropertyChanged("IsPigmentButtonVisible");
			}
		}

		public bool IsPigmentButtonVisible
		{
			get { return !_isPigmentComboVisible; }
		}

		#endregion

		#region ChooseColorantSet command

		public ICommand ChooseColorantSet
		{
			get
			{
				// Created on first read and reused afterwards.
				return _chooseColorantSetCommand ?? (_chooseColorantSetCommand = new RelayCommand(param => OnChooseColorantSet()));
			}
		}

		/// <summary>
		/// Blocks until the chooser closes. ColorantSetChangedEvent fires whatever the dialog
		/// result, because the chooser's view model has already written any selection into the
		/// model.
		/// </summary>
		private void OnChooseColorantSet()
		{
			var win = new ColorantSetChooserWindow() { DataContext = new ColorantSetChooserWindowViewModel(ColorantSets, _model) };

			win.ShowDialog();
			GenericEventHandlerHelper.FireEvent(ColorantSetChangedEvent);
		}

		public IColorantSets ColorantSets { get; set; }

		private ICommand _chooseColorantSetCommand;
		#endregion
	}
}
