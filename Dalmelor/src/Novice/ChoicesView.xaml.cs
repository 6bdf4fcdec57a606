/*
 * Forwards a choice selection from the list to the view model on mouse-up or on releasing Return;
 * if the DataContext is not an IChoicesViewModel, nothing happens.
 */
using System.Windows.Controls;
using System.Windows.Input;
using Dalmelor.LookupColor;

namespace Dalmelor.Novice
{
    /// <summary>
    /// Interaction logic for ChoicesView.xaml
    /// </summary>
    public partial class ChoicesView
    {
        public ChoicesView()
        {
            InitializeComponent();
        }

        private void ChoiceList_MouseUp(object sender, MouseButtonEventArgs e)
        {
            SelectChoice();
        }

        /// <summary>
        /// Both input handlers go through here, so mouse and keyboard selection behave the same
        /// way.
        /// </summary>
        private void SelectChoice()
        {
            var vm = DataContext as IChoicesViewModel;
            if (vm == null) return;

            vm.OnSelectedChoiceChanged();
        }

        private void ChoiceList_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                SelectChoice();
            }
        }
    }
}
