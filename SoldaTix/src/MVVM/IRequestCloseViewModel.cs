using SoldaTix.Utility;

namespace SoldaTix.MVVM
{
    using Utility;

    /// <summary>
    /// Interface IRequestCloseViewModel
    /// </summary>
    public interface IRequestCloseViewModel
    {
        /// <summary>
        /// Occurs when [request close].
        /// </summary>
        event GenericEventHandler RequestClose;

        /// <summary>
        /// Fires the request close.
        /// </summary>
        void FireRequestClose();
    }
}
