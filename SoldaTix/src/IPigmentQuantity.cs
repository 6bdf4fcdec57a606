/*
 * Extends a pigment with cloneable quantities: a double amount, original pigment and can volumes,
 * four float part levels, dispenser strings, weight and correction factor. Scaling returns bool,
 * and volume and parts convert both ways through delimiters or a FormulaScaler.
 */
namespace SoldaTix
{
    using System;
    using Formulation;

    public interface IPigmentQuantity : IPigment, ICloneable
    {
        string DispenserAmount { get; set; }

        string DispenserVolume { get; set; }

        double Amount { get; set; }

        double OriginalPigmentVolume { get; set; }

        double OriginalCanVolume { get; set; }

        float MajorAmount { get; set; }

        float MinorAmount { get; set; }

        float SubMinorAmount { get; set; }

        float SubSubMinorAmount { get; set; }

        string FormulaString { get; }

        IDelimiters Delimiters { get; set; }

        /// <summary>
        /// Three scaling forms: an int step with a lighter or darker direction, a double factor, or
        /// a target can volume.
        /// </summary>
        bool ScaleBy(int scaleFactor, ScaleDirection direction);

        bool ScaleBy(double scaleFactor);

        bool ScaleByVol(double canVol);

        bool IsUsingFormulaRounding { get; set; }

        double CalculateVolumeFromParts();

        void SetScalerUnits(float majorUnit, float minorUnit, float subMinorUnit, float subSubMinorUnit);

        void GetVolumeFromParts();

        void GetPartsFromVolume(IDelimiters delimiters);

        void SetScaler(FormulaScaler formulaScaler);

        double CorrectionFactor { get; set; }

        bool IsDispenseByWeight { get; set; }

        double Weight { get; set; }
    }
}
