/*
 * Whenever the measurement grid's visibility changes, scrolls its first nested ScrollViewer back
 * to the top and passes the new visibility to the MeasurementViewModel held in DataContext. It can
 * optionally ignore changes raised while the parent window is still loading.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Dalmelor.Measurement
{
    public partial class MeasurementView : UserControl
    {
        /// <summary>
        /// When set, visibility changes seen before the parent window has loaded are dropped.
        /// </summary>
        public bool IgnoreVisibleChangedWhenInitializingWindow { private get; set; }

        public MeasurementView()
        {
            InitializeComponent ();
        }

        private void Grid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            MeasurementViewModel viewModel = DataContext as MeasurementViewModel;

            bool isViewVisible = (bool)e.NewValue;

            if (viewModel == null)
            {
                return;
            }

            if (IgnoreVisibleChangedWhenInitializingWindow && IsParentWindowInitializing(isViewVisible))
            {
                return;
            }

            ScrollToTop();

            viewModel.OnVisibilityChanged(isViewVisible);
        }

        private bool IsParentWindowInitializing(bool isViewVisible)
        {
            Window parentWindow = Window.GetWindow(this);

            // True when no window contains the view, whatever the visibility, or when the window
            // has not loaded yet and the view is becoming visible; becoming hidden before load
            // still passes through.
            return (parentWindow == null || (parentWindow.IsLoaded == false) && isViewVisible);
        }

        private void ScrollToTop()
        {
            ScrollViewer scrollViewer = FindVisualChild<ScrollViewer>(MainMeasurementGrid);

            if (scrollViewer != null)
            {
                scrollViewer.ScrollToHome();
            }
        }

        /// <summary>
        /// Depth-first search that returns the first TChildItem in pre-order, checking each child
        /// before its descendants; returns null when none exists.
        /// </summary>
        private static TChildItem FindVisualChild<TChildItem>(DependencyObject obj) where TChildItem : DependencyObject
        {
            for (int idx = 0; idx < VisualTreeHelper.GetChildrenCount(obj); idx++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, idx);

                if (child != null && child is TChildItem)
                {
                    return (TChildItem) child;
                }

                TChildItem childOfChild = FindVisualChild<TChildItem>(child);
                if (childOfChild != null)
                {
                    return childOfChild;
                }
            }
            return null;
        }
    }
}
