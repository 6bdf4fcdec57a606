/*
 * Code-behind for a user control that passes each change of its visibility on to the view model
 * held in its DataContext.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dalmelor.Expert.Measurement
{
    public partial class ExpertMeasurementView : UserControl
    {
        public ExpertMeasurementView()
        {
            InitializeComponent();
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A DataContext of any other type, or none at all, makes the handler do nothing.
            var viewModel = DataContext as ExpertMeasurementViewModel;
            if (viewModel == null)
            {
                return;
            }
            viewModel.OnVisibilityChanged((bool)e.NewValue);
        }
    }
}
