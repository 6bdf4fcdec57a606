using System.Windows.Controls;

namespace Dalmelor.Formula
{
    public partial class FormulaView : UserControl
    {
        public FormulaView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Keeps the combo from resting on the custom entry or on no selection. LastSelectedItem
        /// holds the index to fall back to.
        /// </summary>
        private void CanSizeComboSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(!(DataContext is FormulaViewModel formulaViewModel))
            {
                return;
            }

            // save for compare;
            var customString = formulaViewModel.CustomCanSizeString;
            // get the canSize the user just selected
            if (CanSizeCombo.SelectedValue != null && CanSizeCombo.SelectedValue.ToString().Equals(customString))
            {
                // They selected custom so select the last item
                // instead of the 'custom' option.
                CanSizeCombo.SelectedIndex = formulaViewModel.LastSelectedItem;
            }
            else if (CanSizeCombo.SelectedIndex != -1)
            {
                // Remember only real sizes, so the fallbacks above and below have an index to
                // return to.
                formulaViewModel.LastSelectedItem = CanSizeCombo.SelectedIndex;
            }
            else
            {
                // Selection went to -1, for example after AvailableCanSizes was cleared and
                // refilled, so restore the last index.
                CanSizeCombo.SelectedIndex = formulaViewModel.LastSelectedItem;
            }
        }
    }
}
