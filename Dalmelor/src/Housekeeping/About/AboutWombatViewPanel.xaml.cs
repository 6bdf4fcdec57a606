using System.Threading;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dalmelor.Housekeeping.About
{
    /// <summary>
    /// Interaction logic for AboutWombatViewPanel.xaml
    /// </summary>
    public partial class AboutWombatViewPanel : UserControl
    {
        public AboutWombatViewPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Focus is set on a pool thread after a 100 ms delay and marshalled back through the
        /// Dispatcher, because the control can only be touched on its UI thread.
        /// </summary>
        private void SelectItemsControlAsFocused(object sender, MouseButtonEventArgs e)
        {
            // SelectItemsControlAsFocused only gets called AFTER e.Handled has already been (incorrectly) called
            //  by another routed event. so, queue this item in the thread queue to run 100ms afterwards.
            var itemsControl = sender as ItemsControl;
            if (itemsControl != null)
            {
                ThreadPool.QueueUserWorkItem(a =>
                    {
                        Thread.Sleep(100);
                        itemsControl.Dispatcher.Invoke(
                            new System.Action(
                                () => {
                                      itemsControl.Focus();
                                }));
                    });
             }
        }
    }
}
