/*
 * Declares a cloneable can size with two names, a float volume and an integer number; only the
 * base barcode can be set.
 */
namespace SoldaTix.CanSizes
{
    using System;

    /// <summary>
    /// Interface ICanSize
    /// </summary>
    public interface ICanSize : ICloneable
    {
        string Name { get; }

        string ShortName { get; }

        float Volume { get; }

        int Number { get; }

        string BaseBarCode { get; set; }
    }
}
