/*
 * Produces copies of a formula scaled to other can sizes from a fixed can list. A can's position
 * in that list is the bit index checked against the formula's MisFlags. Every scaled copy gets the
 * converter's NameDat as its delimiters. ScaleFormula does the work for both Convert overloads and
 * returns null when ScalingUtility reports that the pigments will not scale.
 */
using System;
using System.Collections.Generic;
using SoldaTix;
using SoldaTix.CanSizes;
using EvreRo.Dao;

namespace RaimaNet.Dao
{
    class FormulaAmountConverter
    {
        readonly IList<ICanSize> _canList;
        readonly NameDat _nameDat;
        private readonly bool _formulaRounding;

        public FormulaAmountConverter(IList<ICanSize> canList, NameDat nameDat, bool formulaRounding)
        {
            _canList = canList;
            _nameDat = nameDat;
            _formulaRounding = formulaRounding;
        }

        public NameDat NameDat
        {
            get { return _nameDat; }
        }

        /// <summary>
        /// Finds the first can whose name equals requiredCanSize. Returns the given instance itself
        /// when the volumes match. Returns null when the name is absent, the size is not allowed,
        /// or scaling fails.
        /// </summary>
        public Formula Convert(Formula defaultFormula, string requiredCanSize)
        {
            for (int i = 0; i < _canList.Count; i++)
            {
                var size = _canList[i];
                if (size.Name.Equals(requiredCanSize))
                {
                    // same as default
                    if (size.Volume.Equals(defaultFormula.CanSize.Volume))
                    {
                        return defaultFormula;
                    }
                    // check if can size is valid
                    if (!FormulaBookCanSizeValidator.IsCanSizeAllowed(i, defaultFormula.MisFlags))
                    {
                        return null;
                    }
                    return ScaleFormula(defaultFormula, size);
                }
            }
            return null;
        }
        
        public List<Formula> Convert(Formula formula)
        {
            var allFormulaSizes = new List<Formula>();
            for (int i = 0; i < _canList.Count; i++)
            {
                var can = _canList[i];
                // Collects every allowed can except those with the same volume as the formula's
                // own can, and skips sizes that fail to scale. The result may be empty.
                if (FormulaBookCanSizeValidator.IsCanSizeAllowed(i, formula.MisFlags) && !IsCanSizeSameAsFormulaCanSize(can, formula))
                {
                    Formula f = ScaleFormula(formula, can);
                    if (f != null)
                    {
                        allFormulaSizes.Add(f);
                    }
                }
            }
            return allFormulaSizes;
        }


        Formula ScaleFormula(Formula defaultFormula, ICanSize canSize)
        {
            if (!ScalingUtility.WillCanSizeScale(defaultFormula.PigmentQuantities, defaultFormula.CanSize.Volume, canSize.Volume, _formulaRounding))
            {
                return null;
            }
            var scaledPigments = ScalingUtility.ScalePigmentList(defaultFormula.PigmentQuantities,
                defaultFormula.CanSize.Volume, canSize.Volume, _formulaRounding);

            // The cost array is copied so the scaled formula does not share it with the default
            // one.
            var clonedSizes = new float[defaultFormula.Cost.Length];
            for (int i = 0; i < clonedSizes.Length; i++)
            {
                clonedSizes[i] = defaultFormula.Cost[i];
            }
            // Delimiters come from the converter's NameDat, not from the default formula.
            return new Formula(defaultFormula.ProductLine, clonedSizes, defaultFormula.MisFlags,
                scaledPigments, canSize, defaultFormula.BaseName, _nameDat,
                defaultFormula.MessageID, defaultFormula.Option1, defaultFormula.Option2, defaultFormula.Option3);
        }

        static bool IsCanSizeSameAsFormulaCanSize(ICanSize canSize, Formula formula)
        {
            return CanSize.IsSameVolume(canSize.Volume, formula.CanSize.Volume);
        }
    }
}
