namespace Dalmelor.Measurement
{
    /// <summary>
    /// Interaction logic for RetrieveSampleView.xaml
    /// </summary>
    public partial class RetrieveSampleView
    {
        /// <summary>
        /// Code-behind only loads the XAML; the view has no logic of its own here.
        /// </summary>
        public RetrieveSampleView()
        {
            InitializeComponent();
        }
    }
}
