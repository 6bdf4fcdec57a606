/*
 * Color search: a write-only filter string, a search trigger, a selection change notice and a WPF
 * ListBox resort.
 */
using System.Windows.Controls;

namespace Dalmelor.Novice
{
	public interface ISearchColorViewModel
	{
		void OnSelectedColorItemChanged();

		string SearchFilter { set; }

		void OnSearch();

		void OnColorListResort(ListBox listBox);
	}
}
