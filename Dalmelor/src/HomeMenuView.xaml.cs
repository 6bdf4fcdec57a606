/*
 * Code-behind for the home menu that forwards the Loaded and visibility-change events to
 * HomeMenuViewModel, doing nothing when the DataContext is null or of another type.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dalmelor
{
    public partial class HomeMenuView : UserControl
    {
        public HomeMenuView()
        {
            InitializeComponent();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            var dataContext = DataContext as HomeMenuViewModel;
            if (dataContext != null) dataContext.OnHomeMenuLoaded();
        }

        private void Grid_IsVisibleChanged( object sender, DependencyPropertyChangedEventArgs e )
        {
            // NewValue is a boxed bool, so only a change to visible triggers the call, not hiding.
            if (e.NewValue as bool? == true)
            {
                var dataContext = DataContext as HomeMenuViewModel;
                if (dataContext == null)
                    return;

                dataContext.OnHomeMenuVisible();
            }
        }
    }
}
