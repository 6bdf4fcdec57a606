/*
 * Builds the lookup view and puts keyboard focus in its search box.
 */
using System.Windows.Controls;

namespace Dalmelor.LookupColor
{
	public partial class LookupColorView
	{
		public LookupColorView()
		{
			InitializeComponent();
            // Follows InitializeComponent, which creates SearchColorView.
            SearchColorView.SetSearchTextBoxFocus();
		}
	}
}
