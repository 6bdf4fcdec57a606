namespace SoldaTix.MVVM
{
    using System.Windows;

    /// <summary>
    /// Interface ITreeViewModel
    /// </summary>
    public interface ITreeViewModel
    {
        /// <summary>
        /// Selections the item changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedPropertyChangedEventArgs{Object}" /> instance containing the event data.</param>
        void SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e);
    }
}
