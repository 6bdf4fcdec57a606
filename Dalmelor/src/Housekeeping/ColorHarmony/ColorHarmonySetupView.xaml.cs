using System.Windows.Controls;

namespace Dalmelor.Housekeeping.ColorHarmony
{
	/// <summary>
	/// Interaction logic for ColorHarmonySetupView.xaml
	/// </summary>
	public partial class ColorHarmonySetupView : UserControl
	{
        /// <summary>
        /// Code-behind only loads the XAML. Bindings come from the assigned DataContext.
        /// </summary>
        public ColorHarmonySetupView()
		{
			InitializeComponent();
		}
	}
}
