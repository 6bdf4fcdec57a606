/*
 * Declares one method that is handed a WPF ListBox from System.Windows.Controls.
 */
using System.Windows.Controls;

namespace Dalmelor.LookupColor
{
	public interface IViewModelWithSort
	{
		#region Methods

		void OnColorListResort(ListBox listBox);

		#endregion
	}
}
