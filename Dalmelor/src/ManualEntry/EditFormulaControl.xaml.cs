/*
 * Code-behind for the formula editing control. It limits typed amount input to digits and selects
 * all text whenever any TextBox gains focus. It turns validation errors on the four amount boxes
 * into either a corrected value pushed through the pigment row's view model or a re-display of the
 * last stored amount.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SoldaTix;
using SoldaTix.Utility;

namespace Dalmelor.ManualEntry
{

	/// <summary>
	/// Interaction logic for EditFormulaControl.xaml
	/// </summary>
	public partial class EditFormulaControl : UserControl
	{
		static EditFormulaControl()
		{
			// Registered once, as a class handler for every TextBox in the application, not only
			// those in this control.
			EventManager.RegisterClassHandler(typeof(TextBox), GotFocusEvent, new RoutedEventHandler(TextBox_GotFocus));
		}

		public EditFormulaControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Selecting the whole text on focus lets a new number replace the old one rather than
		/// being added to it.
		/// </summary>
		private static void TextBox_GotFocus(object sender, RoutedEventArgs e)
		{
			if (sender != null)
				((TextBox)sender).SelectAll();
		}

		/// <summary>
		/// Setting Handled stops the typed text from reaching the box, so any input that contains a
		/// non-digit is dropped.
		/// </summary>
		private void PercentageTextChanged(object sender, TextCompositionEventArgs e)
		{
			e.Handled = !IsTextAllowed(e.Text);
		}

		#region Amounts

		/// <summary>
		/// Only digits pass: "42" passes, while "4.2", "-1" and " " fail. An empty string has no
		/// match and passes.
		/// </summary>
		private static Boolean IsTextAllowed(String text)
		{
			var regex = new Regex("[^0-9]+"); //regex that matches disallowed text
			return !regex.IsMatch(text);
		}

		/// <summary>
		/// The box's DataContext is expected to be a pigment row. A rule offering a CorrectedValue
		/// of zero or more replaces the input and marks the error handled; any other error only
		/// re-shows the stored amount and stays unhandled.
		/// </summary>
		private void OnMajorAmountValidationError(object sender, ValidationErrorEventArgs e)
		{
			if (sender != null)
			{
				var pigmentViewModel = ((TextBox)sender).DataContext as AllPigmentValuesViewModel;
				if (pigmentViewModel != null)
				{
					var rule = e.Error.RuleInError as PigmentAmountsValidationRule;
					if (rule != null && rule.CorrectedValue >= 0)
					{
						pigmentViewModel.UpdateMajorAmount(rule.CorrectedValue);
						e.Handled = true;
					}
					else
					{
						pigmentViewModel.RestoreOriginalMajorAmount();
					}
				}
			}
		}

		/// <summary>
		/// Same flow as the major handler, routed to the minor amount.
		/// </summary>
		private void OnMinorAmountValidationError(object sender, ValidationErrorEventArgs e)
		{
			if (sender != null)
			{
				var pigmentViewModel = ((TextBox)sender).DataContext as AllPigmentValuesViewModel;
				if (pigmentViewModel != null)
				{
					var rule = e.Error.RuleInError as PigmentAmountsValidationRule;
					if (rule != null && rule.CorrectedValue >= 0)
					{
						pigmentViewModel.UpdateMinorAmount(rule.CorrectedValue);
						e.Handled = true;
					}
					else
					{
						pigmentViewModel.RestoreOriginalMinorAmount();
					}
				}
			}
		}

		/// <summary>
		/// Same flow, routed to the sub-minor amount.
		/// </summary>
		private void OnSubMinorAmountValidationError(object sender, ValidationErrorEventArgs e)
		{
			if (sender != null)
			{
				var pigmentViewModel = ((TextBox)sender).DataContext as AllPigmentValuesViewModel;
				if (pigmentViewModel != null)
				{
					var rule = e.Error.RuleInError as PigmentAmountsValidationRule;
					if (rule != null && rule.CorrectedValue >= 0)
					{
						pigmentViewModel.UpdateSubMinorAmount(rule.CorrectedValue);
						e.Handled = true;
					}
					else
					{
						pigmentViewModel.RestoreOriginalSubMinorAmount();
					}
				}
			}
		}

		/// <summary>
		/// Same flow, routed to the sub-sub-minor amount.
		/// </summary>
		private void OnSubSubMinorAmountValidationError(object sender, ValidationErrorEventArgs e)
		{
			if (sender != null)
			{
				var pigmentViewModel = ((TextBox)sender).DataContext as AllPigmentValuesViewModel;
				if (pigmentViewModel != null)
				{
					var rule = e.Error.RuleInError as PigmentAmountsValidationRule;
					if (rule != null && rule.CorrectedValue >= 0)
					{
						pigmentViewModel.UpdateSubSubMinorAmount(rule.CorrectedValue);
						e.Handled = true;
					}
					else
					{
						pigmentViewModel.RestoreOriginalSubSubMinorAmount();
					}
				}
			}
		}

		#endregion
	}
}
