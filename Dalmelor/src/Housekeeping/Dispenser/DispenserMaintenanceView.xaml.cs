/*
 * Code-behind for the modal maintenance window. It sizes the window to the main window, shows the
 * view model's busy state as a wait cursor, and lets only digits and dots be typed into volumes.
 * It also tells the view model to clean up when closing. The view model is held through a
 * WeakReference, and the OnBusy handler is detached on DataContext change and on close.
 */
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dalmelor.Properties;
using SoldaTix;

namespace Dalmelor.Housekeeping.Dispenser
{
	/// <summary>
	/// Interaction logic for DispenserMaintenanceView.xaml
	/// </summary>
	public partial class DispenserMaintenanceView
	{
		private WeakReference _viewModelReference;

		public DispenserMaintenanceView()
		{
			InitializeComponent();
			Owner = MainWindow.Instance;
			// Owner must be set first, because its ActualWidth and ActualHeight size this window
			// four pixels smaller each way.
			Width = Owner.ActualWidth - 4.0;
			Height = Owner.ActualHeight - 4.0;
			DataContextChanged += ViewDataContextChanged;
		}

		private void ViewDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			var viewModel = e.NewValue as DispenserMaintenanceViewModel;
			var currentViewModel = CurrentViewModel;

			if (viewModel != null)
			{
				if (currentViewModel != null)
				{
					currentViewModel.OnBusy -= ViewBusy;
				}

				// Applies the current busy state before subscribing, so the cursor is right even
				// if no OnBusy event follows.
				ViewBusy(viewModel.Busy);
				viewModel.OnBusy += ViewBusy;
				// Through the weak reference the view alone does not keep the view model alive;
				// CurrentViewModel returns null once it is collected.
				_viewModelReference = new WeakReference(viewModel);
			}
		}

		protected override void OnClosed(EventArgs e)
		{
			var dispenserMaintenanceViewModel = CurrentViewModel;
			if (dispenserMaintenanceViewModel != null)
			{
				dispenserMaintenanceViewModel.OnBusy -= ViewBusy;
			}
		}

		private DispenserMaintenanceViewModel CurrentViewModel
		{
			get
			{
				if (_viewModelReference == null)
				{
					return null;
				}

				if (!_viewModelReference.IsAlive)
				{
					return null;
				}

				return ((DispenserMaintenanceViewModel)_viewModelReference.Target);
			}
		}

		private void ViewBusy(bool isViewBusy)
		{
			var cursor = isViewBusy ? Cursors.Wait : Cursors.Arrow;

			CanisterList.Cursor = cursor;
			// OverrideCursor applies across the whole application, not just this window, until it
			// is set again.
			Mouse.OverrideCursor = cursor;
		}

		private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			DragMove();
		}

		private void CanisterVolumeTextBoxGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			// Focusing a volume box selects that box's row in CanisterList.
			CanisterList.SelectedItem = ((TextBox)sender).DataContext;
		}

		private void VolumeChanged(object sender, TextCompositionEventArgs e)
		{
			// Marking the event handled drops the typed text, so "1.5" passes while "1,5" or "a"
			// is rejected.
			e.Handled = !IsTextAllowed(e.Text);
		}

		private static bool IsTextAllowed(string text)
		{
			var regex = new Regex("[^0-9.]+"); 
			return !regex.IsMatch(text);
		}

		private void WindowClosing(object sender, CancelEventArgs e)
		{
			// Closing the window triggers the view model's cleanup, which reaches
			// DispenserMaintenanceModel.CleanUp.
			CurrentViewModel.CleanUp();
		}
	}
}
