using System.Windows.Controls;

namespace Dalmelor.ManualEntry
{
	/// <summary>
	/// Interaction logic for ManualEntryView.xaml
	/// </summary>
	public partial class ManualEntryView : UserControl
	{
		/// <summary>
		/// The view has no logic of its own; it only lays out its child views.
		/// </summary>
		public ManualEntryView()
		{
			InitializeComponent();
		}
	}
}
