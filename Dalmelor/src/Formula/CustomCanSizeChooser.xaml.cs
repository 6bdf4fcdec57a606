/*
 * Code-behind for a window that takes a custom can size as digits: it fills its owner window, can
 * be dragged, rejects typed text containing any non-digit, and shows the OK button only while the
 * size box holds text.
 */
using System.Windows;
using System.Windows.Input;
using System.Text.RegularExpressions;

namespace Dalmelor.Formula
{
	/// <summary>
	/// Interaction logic for CustomCanSizeChooser.xaml
	/// </summary>
	public partial class CustomCanSizeChooser
	{
		public CustomCanSizeChooser()
		{
			InitializeComponent();

			Owner = MainWindow.Instance;
			// Owner has to be assigned first because the size is read from it; the 4-unit margin
			// keeps the window just inside the owner.
			this.Width = Owner.ActualWidth - 4;
			this.Height = Owner.ActualHeight - 4;

			canSize.Focus();
		}

		private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			DragMove();
		}

		private void CanSizedChanged(object sender, TextCompositionEventArgs e)
		{
			// Marking the event handled discards the whole typed chunk, so "7" is accepted but
			// "7." is dropped entirely.
			e.Handled = !IsTextAllowed(e.Text);
		}

		private static bool IsTextAllowed(string text)
		{
			var regex = new Regex("[^0-9]+");
			return !regex.IsMatch(text);
		}

		private void OnCanSizeTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			okButton.Visibility = canSize.Text.Length > 0 ? Visibility.Visible : Visibility.Hidden;
		}
	}
}
