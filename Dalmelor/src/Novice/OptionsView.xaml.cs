/*
 * Vetoes a change of the selected options category when the view model's ValidateCategorySelection
 * rejects the newly selected category, and puts the previous selection back.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;


namespace Dalmelor.Novice
{
    /// <summary>
    /// Interaction logic for OptionsView.xaml
    /// </summary>
    public partial class OptionsView : UserControl
    {
        public OptionsView()
        {
            InitializeComponent();
        }

        private void OnCategorySelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var listBox = sender as ListBox;
            if (listBox != null)
            {
                var options = listBox.DataContext as IOptionsViewModel;
                if (options != null)
                {
                    // Validation runs only when one item replaced another; on a first selection or
                    // a plain deselection, RemovedItems or AddedItems is empty and the change is
                    // accepted.
                    if (!_saved && !_canceled && e.RemovedItems.Count != 0 && e.AddedItems.Count != 0 && 
                        !options.ValidateCategorySelection((string)e.AddedItems[0]))
                    {
                        // Setting SelectedItem raises this handler again; the flag makes that
                        // second call skip validation and only clear the flag below.
                        _canceled = true;
                        OptionList.SelectedItem = e.RemovedItems[0];
                        return;
                    }
                    if (_canceled)
                    {
                        _canceled = false;
                        return;
                    }
                    _saved = false;
                }
            }
        }

        #region private data

        private bool _canceled;
        private bool _saved;
        #endregion
    }
}
