/*
 * Code-behind for a WPF user control that passes its grid's visibility changes to a
 * FlyinMenusViewModel data context.
 */
using System.Windows.Controls;
using System.Windows;

namespace Dalmelor.FlyinMenus
{
    public partial class FlyInMenusView : UserControl
    {
        public FlyInMenusView()
        {
            InitializeComponent();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// With any other DataContext, or none, the change is ignored; IsVisible is boolean, so the
        /// cast holds.
        /// </summary>
        private void Grid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            (DataContext as FlyinMenusViewModel)?.OnVisibilityChanged((bool)e.NewValue);
        }
    }
}
