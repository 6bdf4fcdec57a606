namespace SoldaTix.MVVM
{
    using System.Windows;
    using Utility;

    /// <summary>
    /// Interface ISetFocus
    /// </summary>
    public interface ISetFocus
    {
        /// <summary>
        /// Sets the control focus.
        /// </summary>
        void SetFocusToDefaultControl();
    }
}
