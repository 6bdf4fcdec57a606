namespace SoldaTix.MVVM
{
    using System.Windows;

    /// <summary>
    /// Interface IDropViewModel
    /// </summary>
    public interface IDropViewModel
    {
        /// <summary>
        /// Called when a drag enters the target.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The drag event data.</param>
        void DragEnter(object sender, DragEventArgs e);

        /// <summary>
        /// Called while a drag moves over the target.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The drag event data.</param>
        void DragOver(object sender, DragEventArgs e);

        /// <summary>
        /// Called when data is dropped on the target.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The drag event data.</param>
        void Drop(object sender, DragEventArgs e);

        /// <summary>
        /// Called when a drag leaves the target.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The drag event data.</param>
        void DragLeave(object sender, DragEventArgs e);
    }
}
