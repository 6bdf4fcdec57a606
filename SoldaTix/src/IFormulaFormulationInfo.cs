/*
 * Declares cloneable formulation inputs: colorant file, target reflectances, can size and
 * illuminant are read-only, while the base can be replaced.
 */
namespace SoldaTix
{
    using System;
    using Paint;
    using SoldaTix.CanSizes;
    using SoldaTix.Formulation;

    public interface IFormulaFormulationInfo : ICloneable
    {
        string ColorantFile { get; }

        ReflectanceSet TargetReflectances { get; }

        Base Base { get; set; }

        ICanSize CanSize { get; }

        EMelbezaIlluminant Illuminant { get; }
    }
}
