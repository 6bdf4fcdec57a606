/*
 * Turns a ProgressBar bound as a whole object into a Visibility. Anything that is not a bar is
 * collapsed, and an indeterminate bar is shown. A determinate bar is collapsed when its value is
 * zero and shown otherwise, and ConvertBack returns null.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace AutoUpdates
{
	public class ProgressBarValueVisibilityConverter : IValueConverter
	{
		#region IValueConverter Members

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var control = value as ProgressBar;
			if (control == null)
				return Visibility.Collapsed;

			if (control.IsIndeterminate)
				return Visibility.Visible;

			if (Math.Abs(control.Value) <= 0)
				return Visibility.Collapsed;

			return Visibility.Visible;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return null;
		}

		#endregion IValueConverter Members
	}
}
