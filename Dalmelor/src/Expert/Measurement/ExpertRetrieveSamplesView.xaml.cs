/*
 * Forwards the view's visibility changes, as the new IsVisible value, to its
 * ExpertRetrieveSamplesViewModel.
 */
using System.Windows;
using System.Windows.Controls;
using SoldaTix.MVVM;
using UserControl = System.Windows.Controls.UserControl;

namespace Dalmelor.Expert.Measurement
{
    /// <summary>
    /// Interaction logic for ExpertRetrieveSamplesView.xaml
    /// </summary>
    public partial class ExpertRetrieveSamplesView : UserControl
    {
        public ExpertRetrieveSamplesView()
        {
            InitializeComponent();
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var expertRetrieveSampleViewModel = DataContext as ExpertRetrieveSamplesViewModel;
            if (expertRetrieveSampleViewModel == null)
                return;

            // The new value arrives boxed, hence the cast; if the DataContext is not that view
            // model, the change is ignored.
            expertRetrieveSampleViewModel.OnVisibilityChanged((bool)e.NewValue);
        }
    }
}
