namespace SoldaTix.MVVM
{
    using System.ComponentModel;

    /// <summary>
    /// Interface IViewModelBase
    /// </summary>
    public interface IViewModelBase : IRequestCloseViewModel
    {
        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called when [property changed].
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        void OnPropertyChanged(string propertyName);
    }
}
