/*
 * Bundles the inputs of one formulation run: colorant file, base, illuminant, can size and target
 * reflectances. The constructor sets each one once; only Base can be reassigned later.
 */
using System;
using SoldaTix.CanSizes;
using SoldaTix.Formulation;
using SoldaTix.Paint;

namespace SoldaTix
{
    public class FormulaFormulationInfo : IFormulaFormulationInfo, ICloneable
    {
        public FormulaFormulationInfo(string colorantFile, Base baseColorant, EMelbezaIlluminant illuminant, ICanSize canSize, ReflectanceSet targetReflectances)
        {
            ColorantFile = colorantFile;
            Base = baseColorant;
            Illuminant = illuminant;
            CanSize = canSize;
            TargetReflectances = targetReflectances;
        }

        public string ColorantFile { get; private set; }

        public ReflectanceSet TargetReflectances { get; private set; }

        public Base Base { get; set; }

        public ICanSize CanSize { get; private set; }

        public EMelbezaIlluminant Illuminant { get; private set; }

        public override string ToString()
        {
            return string.Format("ColorantFile: {0}, TargetReflectances: {1}, Base: {2}, CanSize: {3}, Illuminant: {4}",
                                 ColorantFile, TargetReflectances, Base, CanSize, Illuminant);
        }

        public object Clone()
        {
            // CanSize and TargetReflectances are copied through their own Clone methods, while the
            // colorant file, Base and illuminant are passed through as they are. Null reflectances
            // stay null.
            return new FormulaFormulationInfo(ColorantFile, Base, Illuminant, (CanSize)CanSize.Clone(), (ReflectanceSet)TargetReflectances?.Clone());
        }
    }
}
