namespace SoldaTix.MVVM
{
    /// <summary>
    /// Interface ILoadable
    /// </summary>
    public interface ILoadable
    {
        /// <summary>
        /// Called when [loaded].
        /// </summary>
        void OnLoaded();
    }
}
