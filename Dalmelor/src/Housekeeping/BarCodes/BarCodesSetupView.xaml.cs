using System.Windows.Controls;

namespace Dalmelor.Housekeeping.BarCodes
{
	/// <summary>
	/// Interaction logic for BarCodesSetupView.xaml
	/// </summary>
	public partial class BarCodesSetupView : UserControl
	{
        public BarCodesSetupView()
		{
			InitializeComponent();
		}
	}
}
