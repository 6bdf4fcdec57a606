/*
 * Represents one colorant line of a formula as a total Amount, the same quantity split into major,
 * minor, sub-minor and sub-sub-minor parts, and the color used to draw it. Assigning Delimiters
 * copies its four unit sizes into a private FormulaScaler, creating it on first use. The
 * conversion and scaling methods hand this item to that scaler, and they do nothing or return
 * false when none exists. CalculateVolumeFromParts sums the parts itself instead. Equality and
 * hashing use the parts and the name but not Amount.
 */
using System;
using System.Drawing;
using Newtonsoft.Json;
using SoldaTix.Formulation;

namespace SoldaTix
{
    public class PigmentQuantity : IPigmentQuantity, IPigment, ICloneable
    {
        private string _argb;
        private double _mFAmount;
        private FormulaScaler _formulaScaler;
        private IDelimiters _delimiters;

        public string PigmentName { get; set; }

        public Color RGB { get; set; }

        public string ARGB
        {
            // Returns "White" whenever no color text is stored or the swatch is hidden. The stored
            // text is kept and comes back once IsColorSquareVisible is true.
            get 
            {
                if (!string.IsNullOrEmpty(_argb) && IsColorSquareVisible)
                {return _argb;}
                return "White";
            }
                            
            set
            {
                _argb = value;
                // Parsing keeps RGB in step with the text. The raw text is stored first, so it
                // stays set even if ColorTranslator.FromHtml throws on text it cannot read.
                RGB = ColorTranslator.FromHtml(value);
            }
        }

        public bool IsColorSquareVisible { get; set; }

        public string DispenserAmount { get; set; }
        public string DispenserVolume { get; set; }
        public double OriginalPigmentVolume { get; set; }
        public double OriginalCanVolume { get; set; }
        public float MajorAmount { get; set; }
        public float MinorAmount { get; set; }
        public float SubMinorAmount { get; set; }
        public float SubSubMinorAmount { get; set; }
        

        public virtual double Amount
        {
            get { return _mFAmount; }
            set { _mFAmount = value; }
        }

        public double CorrectionFactor { get; set; }
        
        /// <summary>
        /// Rebuilt on each read from the current parts and delimiters; JsonIgnore keeps Json.NET
        /// from writing this derived text.
        /// </summary>
        [JsonIgnore]
        public string FormulaString
        {
            get { return ColorantStringCreator.CreateString(this, Delimiters); }
        }

        public IDelimiters Delimiters
        {
            get { return _delimiters; }
            // A non-null value pushes its units into the scaler, while null keeps any existing
            // scaler with its old units. On a fresh item, Delimiters, SetScaler or
            // GetPartsFromVolume must run before the scaling methods do anything.
            set
            {
                _delimiters = value;
                if (value != null)
                {
                    SetScalerUnits(_delimiters.MajorUnit, _delimiters.MinorUnit, _delimiters.SubMinorUnit, _delimiters.SubSubMinorUnit);
                }
            }
        }

        /// <summary>
        /// Replaces the scaler outright. A later Delimiters assignment rewrites this instance's
        /// units in place, and any other holder of the same scaler sees that change.
        /// </summary>
        public void SetScaler(FormulaScaler formulaScaler)
        {
            _formulaScaler = formulaScaler;
        }

        public void SetScalerUnits(float majorUnit, float minorUnit, float subMinorUnit, float subSubMinorUnit)
        {
            if (_formulaScaler == null)
            {
                _formulaScaler = new FormulaScaler(majorUnit, minorUnit, subMinorUnit, subSubMinorUnit);
            }
            else
            {
                _formulaScaler.MajorUnit = majorUnit;
                _formulaScaler.MinorUnit = minorUnit;
                _formulaScaler.SubMinorUnit = subMinorUnit;
                _formulaScaler.SubSubMinorUnit = subSubMinorUnit;
            }
        }

        public void GetVolumeFromParts()
        {
            if (_formulaScaler != null)
            {
                _formulaScaler.GetVolumeFromParts(this);
            }
        }

        public void GetPartsFromVolume(IDelimiters delimiters)
        {
            // Units come from the argument, and the Delimiters property is left unchanged. This
            // step always leaves a scaler in place, so the parts are always recomputed.
            SetScalerUnits(delimiters.MajorUnit, delimiters.MinorUnit, delimiters.SubMinorUnit, delimiters.SubSubMinorUnit);
            if (_formulaScaler != null)
            {
                _formulaScaler.GetPartsFromVolume(this);
            }
        }

        public override string ToString()
        {
            return string.Format("MajorAmount: {0}, MinorAmount: {1}, SubMinorAmount: {2}, SubSubMinorAmount: {3}, Amount: {4}, PigmentName: {5}",
                               MajorAmount,
                               MinorAmount,
                               SubMinorAmount,
                               SubSubMinorAmount,
                               Amount,
                               PigmentName);
        }

        public virtual object Clone()
        {
            // Delimiters is set first so the copy builds its own scaler with the same units, or
            // none when Delimiters is null. ARGB goes through its getter, so a hidden or empty
            // color is stored as "White", while RGB, assigned later, still comes from the source.
            var toReturn = new PigmentQuantity
            {
                Delimiters = Delimiters,
                Amount = Amount, 
                ARGB = ARGB,
                DispenserAmount = DispenserAmount, 
                DispenserVolume = DispenserVolume,
                MajorAmount = MajorAmount, 
                MinorAmount = MinorAmount, 
                PigmentName = PigmentName,
                RGB = RGB,
                SubMinorAmount = SubMinorAmount, 
                SubSubMinorAmount = SubSubMinorAmount,
                IsUsingFormulaRounding = IsUsingFormulaRounding,
                IsColorSquareVisible = IsColorSquareVisible,
                IsDispenseByWeight = IsDispenseByWeight,
                Weight = Weight
            };
            return toReturn;
        }

        /// <summary>
        /// Overwrites amounts, parts, dispenser text and the swatch flag in place, leaving the
        /// name, colors, delimiters, scaler and rounding flag as they were.
        /// </summary>
        public void CopyFrom(PigmentQuantity pigmentQuantity)
        {
            Amount = pigmentQuantity.Amount;
            DispenserAmount = pigmentQuantity.DispenserAmount;
            DispenserVolume = pigmentQuantity.DispenserVolume;
            MajorAmount = pigmentQuantity.MajorAmount;
            MinorAmount = pigmentQuantity.MinorAmount;
            SubMinorAmount = pigmentQuantity.SubMinorAmount;
            SubSubMinorAmount = pigmentQuantity.SubSubMinorAmount;
            IsColorSquareVisible = pigmentQuantity.IsColorSquareVisible;
        }

        /// <summary>
        /// Reads Delimiters directly, so it throws when no delimiters are set.
        /// </summary>
        private bool MinorDefined
        {
            get { return Delimiters.MinorUnit != 0; }
        }

        /// <summary>
        /// Accepts 0 to 100 inclusive. Lighter maps f to (100 - f) / 100 and Darker maps it to (100
        /// + f) / 100. With f = 20 that gives 0.8 or 1.2, f = 0 gives 1.0 either way, and Lighter
        /// with f = 100 gives 0.
        /// </summary>
        public bool ScaleBy(int scaleFactor, ScaleDirection direction)
        {
            if (scaleFactor < 0 || scaleFactor > 100)
            { throw new ArgumentException("ScaleFactor should be between 1 and 100"); }

            double scaleBy;

            switch (direction)
            {
                case ScaleDirection.Lighter:
                    scaleBy = (Math.Abs(scaleFactor - 100) / 100.0);
                    break;
                case ScaleDirection.Darker:
                    scaleBy = (scaleFactor + 100) / 100.0;
                    break;
                default:
                    throw new NotImplementedException("ScaleDirection not implemented");
            }
            return ScaleBy(scaleBy);
        }

        /// <summary>
        /// Copies this item's rounding flag into the scaler before each call, because
        /// ScaleByWithRounding may have left it true. The factor is narrowed to float.
        /// </summary>
        public virtual bool ScaleBy(double scaleBy)
        {
            if (_formulaScaler != null)
            {
                _formulaScaler.IsUsingFormulaRounding = IsUsingFormulaRounding;
                return _formulaScaler.ScaleBy((float)scaleBy, this);
            }
            return false;
        }

        public bool ScaleByWithRounding(double scaleBy)
        {
            if (_formulaScaler != null)
            {
                // Forces rounding on the scaler, where the flag stays true until the next ScaleBy
                // or ScaleByVol resets it from IsUsingFormulaRounding.
                _formulaScaler.IsUsingFormulaRounding = true;
                return _formulaScaler.ScaleBy((float)scaleBy, this);
            }
            return false;
        }

        public bool ScaleByVol(double canVol)
        {
            if (_formulaScaler != null)
            {
                _formulaScaler.IsUsingFormulaRounding = IsUsingFormulaRounding;
                return _formulaScaler.ScaleByVol((float) canVol, this);
            }
            return false;
        }

        /// <summary>
        /// Needs Delimiters set. Each lower part is worth the major unit divided by the product of
        /// the unit counts above it. For example, units 1, 48, 2 and 0 (0 counts as 1) with parts
        /// 2, 12, 1, 0 give 2 + 12/48 + 1/96, about 2.2604.
        /// </summary>
        public double CalculateVolumeFromParts()
        {
            // A major unit below 0.00001, including zero or a negative value, is treated as 1 so
            // the sum does not collapse to zero.
            double majorUnit = Delimiters.MajorUnit*100000 < 1
                ? 1
                : Delimiters.MajorUnit;

            // Without a minor unit, the minor and smaller parts are ignored.
            if (!MinorDefined)
            { return MajorAmount * majorUnit; }

            var minor = Delimiters.MinorUnit == 0 ? 1 : Delimiters.MinorUnit;
            var subMinor = Delimiters.SubMinorUnit == 0 ? 1 : Delimiters.SubMinorUnit;
            var subSubMinor = Delimiters.SubSubMinorUnit == 0 ? 1 : Delimiters.SubSubMinorUnit;

            return (MajorAmount * majorUnit) +
                   ((MinorAmount * majorUnit) / (minor)) +
                   ((SubMinorAmount * majorUnit) / (minor * subMinor)) +
                   ((SubSubMinorAmount * majorUnit) / (minor * subSubMinor * subMinor));

        }

        public virtual bool IsUsingFormulaRounding { get; set; }

        public bool Equals(PigmentQuantity other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;

            // Amount is not compared, so items with equal parts and name but different totals are
            // equal.
            return other.MajorAmount.Equals(MajorAmount) &&
                   other.MinorAmount.Equals(MinorAmount) &&
                   other.SubMinorAmount.Equals(SubMinorAmount) &&
                   other.SubSubMinorAmount.Equals(SubSubMinorAmount) &&
                   other.PigmentName.Equals(PigmentName);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != typeof(PigmentQuantity)) return false;
            return Equals((PigmentQuantity)obj);
        }

        /// <summary>
        /// Hashes the parts and name that Equals compares; avoid changing them while an item is
        /// used as a dictionary key.
        /// </summary>
        public override int GetHashCode()
        {
            // unchecked lets the multiply-and-xor steps wrap on overflow instead of throwing in a
            // checked build; the repeated multiply makes field order affect the result.
            unchecked
            {
                int hash = MajorAmount.GetHashCode();
                hash = (hash * 397) ^ MinorAmount.GetHashCode();
                hash = (hash * 397) ^ SubMinorAmount.GetHashCode();
                hash = (hash * 397) ^ SubSubMinorAmount.GetHashCode();
                hash = (hash * 397) ^ (PigmentName != null ? PigmentName.GetHashCode() : 0);
                return hash;
            }
        }

        public virtual bool IsDispenseByWeight { get; set; }
        public virtual double Weight { get; set; }
    }
}
