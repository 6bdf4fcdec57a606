/*
 * Declares cloneable reflectances keyed by EGeometry, with one native geometry. Arrays come as
 * doubles per geometry, in a 16 variant, with conversion, or native; other members test support,
 * presence or emptiness.
 */
namespace SoldaTix
{
    using System;
    using System.Collections.Generic;
    using ColorLibWrapper.ColorSpace;

    public interface IReflectanceSet : ICloneable
    {
        double[] GetReflectances(EGeometry reflectanceType);

        double[] GetReflectances16(EGeometry reflectanceType);

        double[] GetReflectancesWithConversion(EGeometry reflectanceType);

        double[] GetNativeReflectances();

        bool HasReflectances(EGeometry reflectanceType);

        IEnumerable<EGeometry> GetSupportedGeometries();

        bool IsGeometrySupported(EGeometry reflectanceType);

        bool IsEmpty();

        EGeometry NativeGeometry { get; }
    }
}
