/*
 * Declares a set of can sizes as a list, together with the index of the default one.
 */
namespace SoldaTix.CanSizes
{
    using System.Collections.Generic;

    /// <summary>
    /// Interface ICanSizeINI
    /// </summary>
    public interface ICanSizeINI
    {
        List<ICanSize> Cans { get; }

        int DefaultCanSizeIndex { get; }
    }
}
