namespace SoldaTix.Formulation
{
    using Paint;

    /// <summary>
    /// Interface IBaseSelection
    /// </summary>
    public interface IBaseSelection
    {
        /// <summary>
        /// Gets a value indicating whether [automatic base select].
        /// </summary>
        /// <value><c>true</c> if [automatic base select]; otherwise, <c>false</c>.</value>
        bool AutoBaseSelect { get; }

        /// <summary>
        /// Gets the base.
        /// </summary>
        /// <value>The base.</value>
        IBase Base { get; }
    }
}
