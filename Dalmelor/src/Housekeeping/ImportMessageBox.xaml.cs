/*
 * Code-behind for the import message window; it only loads the XAML-defined layout when
 * constructed.
 */
using System.Windows;

namespace Dalmelor.Housekeeping
{
	/// <summary>
	/// Interaction logic for ImportMessageBox.xaml
	/// </summary>
	public partial class ImportMessageBox : Window
	{
		#region Constructors

		public ImportMessageBox()
		{
			InitializeComponent();
		}

		#endregion
	}
}
