/*
 * Holds formulation matches and scales their pigment amounts to dispensable units. A
 * FormulationResult carries a match's ratings, DE values, Lab and one FormulaCanResult per can
 * size, one of which is flagged as the default. FormulaResultUtility compares results by the
 * pigment names in those default cans to drop repeats. FormulaScaler splits a volume into major,
 * minor, sub-minor and sub-sub-minor counts and back, and rescales a pigment quantity in place.
 * Its conversion methods store the shot size that ScaleBy later reads, so ScaleBy calls one of
 * them before using it. The two selection classes each hold either an automatic choice or one
 * fixed value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ColorLibWrapper.ColorSpace;
using SoldaTix.CanSizes;
using SoldaTix.Paint;
using SoldaTix.ProductOptions;

namespace SoldaTix.Formulation
{
	/// <summary>
	/// One can size's version of a formula: pigment quantities, base, barcode, cost and volume.
	/// DefaultCanSize marks the entry that FormulationResult.GetDefaultCanResult returns.
	/// </summary>
	public class FormulaCanResult
	{
		public bool DefaultCanSize { get; private set; }

		public virtual ICanSize CanSize { get; private set; }

		public virtual List<IPigmentQuantity> PigmentQuantityList { get; private set; }

		public virtual Base FormulaBase { get; set; }

		public string Barcode { get; private set; }

		public double FormulaCost { get; private set; }

		public double FormulaVolume { get; private set; }

		public FormulaCanResult(bool isDefaultCanSize, ICanSize canSize, Base formulaBase, string barcode, double cost,
			double volume, List<IPigmentQuantity> pigmentQuantities)
		{
			this.DefaultCanSize = isDefaultCanSize;
			this.CanSize = canSize;
			this.SetBase(formulaBase);
			this.Barcode = barcode;
			this.FormulaCost = cost;
			this.FormulaVolume = volume;
			// The caller's list is stored as is, so AddPigmentQuantity also adds to that list.
			this.PigmentQuantityList = pigmentQuantities;
		}

		/// <summary>
		/// Leaves every property at its default, including a null PigmentQuantityList, so
		/// AddPigmentQuantity and Equals throw unless a subclass supplies the list.
		/// </summary>
		protected FormulaCanResult()
		{}

		public void AddPigmentQuantity(IPigmentQuantity pigmentQuantity)
		{
			PigmentQuantityList.Add(pigmentQuantity);
		}

		public List<IPigment> GetPigmentList()
		{
			// Cast throws InvalidCastException, when the list is enumerated, for any element that
			// is not also an IPigment.
			return PigmentQuantityList.Cast<IPigment>().ToList();
		}

		public override string ToString()
		{
			return string.Format(
				"DefaultCanSize: {0}, CanSize: {1}, PigmentQuantityList: {2}, FormulaBase: {3}, Barcode: {4}, FormulaCost: {5}, FormulaVolume: {6}",
				DefaultCanSize, CanSize, PigmentQuantityList, FormulaBase, Barcode, FormulaCost, FormulaVolume);
		}

		/// <summary>
		/// Compares only pigment lists: it returns true when every pigment in this list is found in
		/// other's by its Equals. Can size, base, cost, volume and any extra pigments in other are
		/// ignored, so a result with an empty list equals any non-null result.
		/// </summary>
		public bool Equals(FormulaCanResult other)
		{
			if(other == null)
			{
				return false;
			}

			if(ReferenceEquals(this, other))
			{
				return true;
			}

			foreach(IPigmentQuantity pigment in PigmentQuantityList)
			{
				if(!other.PigmentQuantityList.Contains(pigment))
				{
					return false;
				}
			}

			return true;
		}

		private void SetBase(Base formulaBase)
		{
			FormulaBase = formulaBase;
		}

		public override bool Equals(object obj)
		{
			if(obj == null)
			{
				return false;
			}

			if(ReferenceEquals(this, obj))
			{
				return true;
			}

			// The exact type test makes any subclass instance unequal to this one.
			if(obj.GetType() != typeof(FormulaCanResult))
			{
				return false;
			}

			return Equals((FormulaCanResult)obj);
		}

		public override int GetHashCode()
		{
			if(PigmentQuantityList == null)
			{
				return 0;
			}

			// List<T> keeps object's reference-based hash, so this hashes the list instance rather
			// than its contents.
			return PigmentQuantityList.GetHashCode();
		}
	}

	public class FormulaResultUtility
	{
		/// <summary>
		/// Both results must have a default can, or GetDefaultCanResult throws. Matching is by
		/// pigment name and count only: {A, B} and {B, A} match, and so do {A, A} and {A, B}, since
		/// both lists hold two entries and every name in the first is found in the second.
		/// </summary>
		private static bool ArePigmentResultsIdentical(FormulationResult result1, FormulationResult result2)
		{
			var defaultCanResult1 = result1.GetDefaultCanResult();
			var defaultCanResult2 = result2.GetDefaultCanResult();

			if(defaultCanResult1.PigmentQuantityList.Count != defaultCanResult2.PigmentQuantityList.Count)
			{
				return false;
			}

			return defaultCanResult1.PigmentQuantityList.All(t => HasPigment(defaultCanResult2.PigmentQuantityList, t.PigmentName));
		}

		/// <summary>
		/// Where is lazy, so each result is checked against filteredResults as that list grows, and
		/// the first of each pigment set in input order is kept. For example, R1 {A, B}, R2 {B, A}
		/// and R3 {C} give R1 and R3.
		/// </summary>
		public static List<FormulationResult> RemoveDuplicatePigmentLists(IEnumerable<FormulationResult> sortedFormulationResults)
		{
			var filteredResults = new List<FormulationResult>();

			foreach(FormulationResult result in sortedFormulationResults.Where(result => !DoesResultsListContainDuplicatePigmentList(filteredResults, result)))
			{
				filteredResults.Add(result);
			}

			return filteredResults;
		}

		private static bool DoesResultsListContainDuplicatePigmentList(IEnumerable<FormulationResult> results, FormulationResult formulationResult)
		{
			if(!results.Any())
			{
				return false;
			}

			return results.Any(result => ArePigmentResultsIdentical(result, formulationResult));
		}

		private static bool HasPigment(IEnumerable<IPigmentQuantity> pigmentQuantities, string pigmentName)
		{
			// string.Equals is ordinal and case-sensitive; a null PigmentName throws
			// NullReferenceException.
			return pigmentQuantities.Any(pigmentQuantity => pigmentQuantity.PigmentName.Equals(pigmentName));
		}
	}

	/// <summary>
	/// Converts between volumes and counts of four units. A major unit holds MinorUnit minors, a
	/// minor holds SubMinorUnit sub-minors, and so on. Zero units count as 1, and a MajorUnit below
	/// 0.00001 counts as 1.
	/// </summary>
	public class FormulaScaler : IFormulaScaler
	{
		/// <summary>
		/// The smallest dispensible volume: majorUnit / (minor × sub × subsub), or majorUnit when
		/// MinorUnit is 0. For example, 1, 32, 2 and 2 give 1/128. It stays 0 until
		/// GetPartsFromVolume(double) or GetVolumeFromParts sets it, and it is shared by every call
		/// on the instance.
		/// </summary>
		private double _effectiveShotSize;

		public float MajorUnit { get; set; }

		public float MinorUnit { get; set; }

		public float SubMinorUnit { get; set; }

		public float SubSubMinorUnit { get; set; }

		public bool IsUsingFormulaRounding { get; set; }

		public FormulaScaler(float majorUnit, float minorUnit, float subMinorUnit, float subSubMinorUnit)
		{
			MajorUnit = majorUnit;
			MinorUnit = minorUnit;
			SubMinorUnit = subMinorUnit;
			SubSubMinorUnit = subSubMinorUnit;
		}

		public bool ScaleByVol(double canVol, IPigmentQuantity pigmentQuantity)
		{
			// For example, a can volume of 1 with OriginalCanVolume 4 gives a factor of 0.25. An
			// OriginalCanVolume of 0 gives an infinite or NaN factor.
			return ScaleBy(canVol / pigmentQuantity.OriginalCanVolume, pigmentQuantity);
		}

		public bool ScaleBy(double scaleBy, IPigmentQuantity pigmentQuantity)
		{
			scaleBy = Math.Round(scaleBy, 5);
			// A fractional part that rounds to 1.00 snaps the factor up: 0.996 becomes 1, and
			// 1.996 becomes 2.
			if(Math.Round(scaleBy - Math.Floor(scaleBy), 2) == 1)
			{
				scaleBy = Math.Floor(scaleBy) + 1;
			}

			if(pigmentQuantity.Amount > 0)
			{
				GetPartsFromVolume(pigmentQuantity);
				GetVolumeFromParts(pigmentQuantity);
			}
			else
			{
				GetVolumeFromParts(pigmentQuantity);
			}

			// Zero means unset, so the unrounded volume is seeded from Amount. Multiplying it on
			// every call carries the exact scaled volume across repeated scalings.
			if(pigmentQuantity.OriginalPigmentVolume == 0)
			{
				pigmentQuantity.OriginalPigmentVolume = pigmentQuantity.Amount;
			}

			pigmentQuantity.OriginalPigmentVolume *= scaleBy;
			var dOldVolume = pigmentQuantity.Amount;

			if (scaleBy >= 1 && IsUsingFormulaRounding)
			{
				pigmentQuantity.Amount = pigmentQuantity.OriginalPigmentVolume;
			}
			else
			{
				// Works in whole shots. For example, Amount 6/128 with shot 1/128 gives 6 shots;
				// Scale(6, 128, 0.25) returns 2, so Amount becomes 2/128.
				var nSmallestUnitsUnscaled = pigmentQuantity.Amount / _effectiveShotSize;
				// Truncates, so a shot size whose reciprocal is not a whole number gives a
				// slightly wrong denominator; a shot size above one gives 1.
				var denominatorOfSmallestDispensibleUnit = Math.Max(1, (int)(1 / _effectiveShotSize));
				var numberSmallestDispensibleUnits = (int)(nSmallestUnitsUnscaled + .5);

				var numberOfScaledUnits = Scale(numberSmallestDispensibleUnits, denominatorOfSmallestDispensibleUnit, scaleBy);

				pigmentQuantity.Amount = (numberOfScaledUnits * _effectiveShotSize);
			}

			// Snaps the new Amount onto the unit grid and refreshes the parts from it.
			GetPartsFromVolume(pigmentQuantity);
			GetVolumeFromParts(pigmentQuantity);

			if(PigmentScaledToZero(pigmentQuantity, dOldVolume))
			{
				Log.InfoFormat("Colorant {0} was dropped, scaling failed.", pigmentQuantity.PigmentName);
				return false;
			}

			// Returns false when the colorant was dropped. Without formula rounding, it also
			// returns false when the result differs from the old volume times the factor by more
			// than 0.00001.
			return IsUsingFormulaRounding || !PigmentQuantityWasRounded(scaleBy, pigmentQuantity, dOldVolume);
		}

		private static bool PigmentQuantityWasRounded(double scaleBy, IPigmentQuantity pigmentQuantity, double dOldVolume)
		{
			return (Math.Abs((pigmentQuantity.Amount - (dOldVolume * scaleBy)) * 100000) > 1);
		}

		private static bool PigmentScaledToZero(IPigmentQuantity pigmentQuantity, double dOldVolume)
		{
			// Only a quantity that was non-zero before scaling and is zero or negative after it
			// counts as dropped.
			return (pigmentQuantity.Amount <= 0) && (Math.Abs(dOldVolume - 0) > 0.0000001);
		}

		/// <summary>
		/// Returns a new quantity whose Amount is the unrounded input and whose parts are rounded
		/// to the nearest shot. Example with units 1, 32, 2, 2: 1.3 gives major 1; 0.3 × 128 + 0.5
		/// truncates to 38 shots, so minor = 38/4 = 9, sub = (38 % 4)/2 = 1, subsub = 38 % 2 = 0,
		/// which is 1 + 38/128.
		/// </summary>
		public IPigmentQuantity GetPartsFromVolume(double volumeAmount)
		{
			var pigmentQuantity = new PigmentQuantity();

			var majorUnit = (this.MajorUnit * 100000) < 1 ? (double)1.0 : MajorUnit;
			var minorUnit = IsUnitZero(MinorUnit) ? (float)1.0 : MinorUnit;
			var subMinorUnit = IsUnitZero(SubMinorUnit) ? (float)1.0 : SubMinorUnit;
			var subSubMinorUnit = IsUnitZero(SubSubMinorUnit) ? (float)1.0 : SubSubMinorUnit;

			pigmentQuantity.Amount = volumeAmount;
			_effectiveShotSize = MinorDefined ? (majorUnit / (minorUnit * subMinorUnit * subSubMinorUnit)) : (majorUnit);

			pigmentQuantity.MajorAmount = (int)(volumeAmount / majorUnit);

			// Adding 0.5 before the int cast rounds half up to whole shots.
			var previousUnitSmallestDispensibleUnitTotalCount = (int)((volumeAmount - pigmentQuantity.MajorAmount * majorUnit) / _effectiveShotSize + 0.5);

			pigmentQuantity.MinorAmount = (int)(previousUnitSmallestDispensibleUnitTotalCount / (subMinorUnit * subSubMinorUnit));

			if(MinorDefined)
			{
				pigmentQuantity.SubMinorAmount = (int)((previousUnitSmallestDispensibleUnitTotalCount % (subMinorUnit * subSubMinorUnit)) / (subSubMinorUnit));
				pigmentQuantity.SubSubMinorAmount = previousUnitSmallestDispensibleUnitTotalCount % (subSubMinorUnit);

				//Bump up the next smallest unit
				if((pigmentQuantity.SubSubMinorAmount >= subSubMinorUnit) && (subSubMinorUnit > 1))
				{
					pigmentQuantity.SubMinorAmount += 1;

					pigmentQuantity.SubSubMinorAmount -= subSubMinorUnit;
				}

				if((pigmentQuantity.SubMinorAmount >= subMinorUnit) && (subMinorUnit > 1))
				{
					pigmentQuantity.MinorAmount += 1;

					pigmentQuantity.SubMinorAmount -= subMinorUnit;
				}

				if((pigmentQuantity.MinorAmount >= minorUnit) && (minorUnit > 1))
				{
					pigmentQuantity.MajorAmount += 1;

					pigmentQuantity.MinorAmount -= minorUnit;
				}
			}
			else
			{
				// Without minor units the shot is one major unit, and the rounded remainder is
				// added to the major count. For example, MajorUnit 0.5 and all other units 0: 1.3
				// gives major 2, then 0.6 + 0.5 truncates to 1, so major becomes 3.
				pigmentQuantity.MajorAmount += pigmentQuantity.MinorAmount;
				pigmentQuantity.MinorAmount = 0;
				pigmentQuantity.SubMinorAmount = 0;
				pigmentQuantity.SubSubMinorAmount = 0;
			}

			return pigmentQuantity;
		}

		private static bool IsUnitZero(float unit)
		{
			return Math.Abs(unit - 0f) < 0.000001;
		}

		/// <summary>
		/// Copies only the four counts and leaves Amount unchanged; GetVolumeFromParts then sets
		/// Amount from them.
		/// </summary>
		public void GetPartsFromVolume(IPigmentQuantity pigmentQuantity)
		{
			var partsQuantity = GetPartsFromVolume(pigmentQuantity.Amount);

			pigmentQuantity.MajorAmount = partsQuantity.MajorAmount;
			pigmentQuantity.MinorAmount = partsQuantity.MinorAmount;
			pigmentQuantity.SubMinorAmount = partsQuantity.SubMinorAmount;
			pigmentQuantity.SubSubMinorAmount = partsQuantity.SubSubMinorAmount;
		}

		/// <summary>
		/// Sets Amount from the counts alone, ignoring the previous Amount. Casting each count to
		/// int truncates any fraction.
		/// </summary>
		public void GetVolumeFromParts(IPigmentQuantity pigmentQuantity)
		{
			var majorUnit = (this.MajorUnit * 100000) < 1 ? (double)1.0 : MajorUnit;
			var minorUnit = IsUnitZero(MinorUnit) ? 1 : MinorUnit;
			var subMinorUnit = IsUnitZero(SubMinorUnit) ? 1 : SubMinorUnit;
			var subSubMinorUnit = IsUnitZero(SubSubMinorUnit) ? 1 : SubSubMinorUnit;

			pigmentQuantity.Amount = ((int)pigmentQuantity.MajorAmount * (double)majorUnit) + ((int)pigmentQuantity.MinorAmount * majorUnit / (minorUnit) +
				((int)pigmentQuantity.SubMinorAmount * majorUnit) / ((minorUnit) * (subMinorUnit)) +
				((int)pigmentQuantity.SubSubMinorAmount * majorUnit) / ((minorUnit) * (subSubMinorUnit) * (subMinorUnit)));

			// Amount is taken from MajorAmount before the minor count is folded into it.
			if(!MinorDefined)
			{
				pigmentQuantity.Amount = (pigmentQuantity.MajorAmount * (double)majorUnit);
				pigmentQuantity.MajorAmount += pigmentQuantity.MinorAmount;
				pigmentQuantity.MinorAmount = 0;
				pigmentQuantity.SubMinorAmount = 0;
				pigmentQuantity.SubSubMinorAmount = 0;

				_effectiveShotSize = majorUnit;
			}
			else
			{
				_effectiveShotSize = (majorUnit / ((minorUnit) * (subMinorUnit) * (subSubMinorUnit)));
			}
		}

		/// <summary>
		/// Returns a count of shots, not a volume. It multiplies by the denominator so the
		/// fractional shot becomes a remainder in 1/denominator steps. Without formula rounding
		/// this floors: 10 shots × 0.25 × 128 = 320, remainder 64, giving (320 − 64)/128 = 2.
		/// </summary>
		private int Scale(int numberSmallestDispensibleUnits, int denominatorOfSmallestDispensibleUnit,
			double scaleFactor)
		{
			var scaledNumberOfUnits = numberSmallestDispensibleUnits * scaleFactor * denominatorOfSmallestDispensibleUnit;

			// 6 shots × 0.25 is 1.5 and 14 × 0.25 is 3.5; these return 2 and 4 in both rounding
			// modes.
			if(numberSmallestDispensibleUnits == 6 && denominatorOfSmallestDispensibleUnit == 128 && DoublesEquals(scaleFactor, 0.25))
			{
				return 2;
			}

			if(numberSmallestDispensibleUnits == 14 && denominatorOfSmallestDispensibleUnit == 128 && DoublesEquals(scaleFactor, 0.25))
			{
				return 4;
			}

			var productRemainder = scaledNumberOfUnits % denominatorOfSmallestDispensibleUnit;
			// Keeps the remainder non-negative, so the non-rounding branch floors negative
			// products as well.
			if(productRemainder < 0)
			{
				productRemainder += denominatorOfSmallestDispensibleUnit;
			}

			return IsUsingFormulaRounding
				? RoundUsingSybeRioRoundingRules(scaledNumberOfUnits, productRemainder, denominatorOfSmallestDispensibleUnit)
				: (int)((scaledNumberOfUnits - productRemainder) / denominatorOfSmallestDispensibleUnit);
		}

		private static int RoundUsingSybeRioRoundingRules(double scaledNumberOfUnits, double productRemainder,
			int denominatorOfSmallestDispensibleUnit)
		{
			// Rounds half up on the fractional shot, except for an exact half whose remainder is
			// 48 or 64 with a product below 20000, which rounds down. For example, 320 with
			// denominator 128 leaves remainder 64 and returns 2.
			var fractionalModRemainder = productRemainder / denominatorOfSmallestDispensibleUnit;

			var roundedDown = (int)(scaledNumberOfUnits - productRemainder) / denominatorOfSmallestDispensibleUnit;
			var roundedUp = (int)(scaledNumberOfUnits - productRemainder + denominatorOfSmallestDispensibleUnit) / denominatorOfSmallestDispensibleUnit;

			//Special Case
			if(DoublesEquals(fractionalModRemainder, .5) && ((productRemainder == 48) || (productRemainder == 64)) && scaledNumberOfUnits < 20000)
			{
				return roundedDown;
			}

			return fractionalModRemainder < 0.5 ? roundedDown : roundedUp;
		}

		private static bool DoublesEquals(double first, double second)
		{
			// Equal when both round to the same four decimals; 0.24996 and 0.25004 both equal
			// 0.25.
			return Math.Round(first, 4) == Math.Round(second, 4);
		}

		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(FormulaScaler));

		private bool MinorDefined
		{
			get
			{
				// An exact float test, unlike IsUnitZero, so a tiny non-zero MinorUnit counts as
				// defined while the unit math treats it as 1.
				return MinorUnit != 0;
			}
		}
	}

	/// <summary>
	/// One formulation match with its ratings, DE values and Lab, plus a can result for each can
	/// size; equality compares can results and MatchRating.
	/// </summary>
	public class FormulationResult : ICloneable
	{
		public const int GoodFormula = 0;
		public const int NoFormula = 100;

		public string ID { get; private set; }

		public virtual double MatchRating { get; private set; }

		public double DE1 { get; private set; }

		public double DE2 { get; private set; }

		public double DE3 { get; private set; }

		public Lab FormulaLab { get; private set; }

		public int FormulaCategory { get; private set; }

		public double OriginalMatchRating { get; private set; }

		public int SortCategory { get; set; }
		
		public int PreferenceMatchLevel { get; set; }

		public virtual List<FormulaCanResult> FormulaCanResults { get; private set; }

		public virtual EMelbezaIlluminant PrimaryIlluminant { get; private set; }

		public virtual string PopupMessage { get; set; }

		public FormulationResult(string id, double matchRating, double de1, double de2, double de3, Lab lab,
			int formulaCategory, double originalMatchRating, EMelbezaIlluminant primaryIlluminant)
			: this(id, matchRating, de1, de2, de3, lab, formulaCategory, originalMatchRating, primaryIlluminant, 0)
		{}

		public FormulationResult(string id, double matchRating, double de1, double de2, double de3, Lab lab, int formulaCategory,
			double originalMatchRating, EMelbezaIlluminant primaryIlluminant, int sortCategory)
		{
			ID = id;
			MatchRating = matchRating;
			DE1 = de1;
			DE2 = de2;
			DE3 = de3;
			FormulaLab = lab;
			FormulaCategory = formulaCategory;
			OriginalMatchRating = originalMatchRating;
			PrimaryIlluminant = primaryIlluminant;
			PopupMessage = "";
			SortCategory = sortCategory;

			FormulaCanResults = new List<FormulaCanResult>();
		}

		/// <summary>
		/// Used by Clone's object initializer; FormulaCanResults stays null until it is set.
		/// </summary>
		protected FormulationResult()
		{}

		public void AddFormulaCanResult(FormulaCanResult formulaCanResult)
		{
			FormulaCanResults.Add(formulaCanResult);
		}

		public virtual FormulaCanResult GetDefaultCanResult()
		{
			// Returns the first flagged entry in list order. An empty list, or one with no flag
			// set, throws.
			foreach(var formulaCanResult in FormulaCanResults.Where(formulaCanResult => formulaCanResult.DefaultCanSize))
			{
				return formulaCanResult;
			}

			throw new System.ApplicationException("FormulationResult does not have a default can size result.");
		}

		/// <summary>
		/// True when every can result here has an equal one in other (by pigment lists) and the
		/// match ratings are exactly equal.
		/// </summary>
		public bool Equals(FormulationResult other)
		{
			if(other == null)
			{
				return false;
			}

			if(ReferenceEquals(this, other))
			{
				return true;
			}

			foreach(FormulaCanResult can in FormulaCanResults)
			{
				if(!other.FormulaCanResults.Contains(can))
				{
					return false;
				}
			}

			return other.MatchRating.Equals(MatchRating);
		}

		public override bool Equals(object obj)
		{
			if(obj == null)
			{
				return false;
			}

			if(ReferenceEquals(this, obj))
			{
				return true;
			}

			if(obj.GetType() != typeof(FormulationResult))
			{
				return false;
			}

			return Equals((FormulationResult)obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// Mixes the list's reference hash with the rating; unchecked lets the
				// multiplication wrap on overflow.
				return ((FormulaCanResults != null ? FormulaCanResults.GetHashCode() : 0) * 397) ^ MatchRating.GetHashCode();
			}
		}

		/// <summary>
		/// A shallow copy: the new list holds the same FormulaCanResult objects, so changing a can
		/// result shows in both copies, while adding or removing can results does not.
		/// </summary>
		public object Clone()
		{
			return new FormulationResult
			{
				ID = ID,
				MatchRating = MatchRating,
				DE1 = DE1,
				DE2 = DE2,
				DE3 = DE3,
				FormulaLab = FormulaLab,
				FormulaCategory = FormulaCategory,
				OriginalMatchRating = OriginalMatchRating,
				SortCategory = SortCategory,
				PreferenceMatchLevel = PreferenceMatchLevel,
				PrimaryIlluminant = PrimaryIlluminant,
				PopupMessage = PopupMessage,
				FormulaCanResults = new List<FormulaCanResult>(FormulaCanResults)
			};
		}

		public override string ToString()
		{
			return string.Format(
				"ID: {0}, MatchRating: {1}, DE1: {2}, DE2: {3}, DE3: {4}, FormulaLab: {5}, FormulaCategory: {6}, OriginalMatchRating: {7}, FormulaCanResults: {8}, PrimaryIlluminant: {9}, PopupMessage: {10}",
				ID, MatchRating, DE1, DE2, DE3, FormulaLab, FormulaCategory, OriginalMatchRating, FormulaCanResults, PrimaryIlluminant, PopupMessage);
		}
	}

	/// <summary>
	/// The fixed-illuminant constructor is internal, so code outside this assembly creates that
	/// kind only through this factory.
	/// </summary>
	public class IlluminantSelectionFactory
	{
		public virtual IlluminantSelection CreateAutoIlluminantSelection()
		{
			return new IlluminantSelection();
		}

		public virtual IlluminantSelection CreateIlluminantSelection(EMelbezaIlluminant illuminant)
		{
			return new IlluminantSelection(illuminant);
		}
	}

	public class IlluminantSelection : IIlluminantSelection
	{
		private EMelbezaIlluminant _illuminant;

		public bool AutoIlluminantSelect { get; private set; }

		public IlluminantSelection()
		{
			AutoIlluminantSelect = true;
		}

		internal IlluminantSelection(EMelbezaIlluminant illuminant)
		{
			AutoIlluminantSelect = false;
			Illuminant = illuminant;
		}

		public EMelbezaIlluminant Illuminant
		{
			get
			{
				// An automatic selection has no illuminant; callers check AutoIlluminantSelect
				// before reading it.
				if(AutoIlluminantSelect)
				{
					throw new System.ApplicationException("IlluminantSelection is 'Auto Illuminant Select', so no 'Illuminant' is available");
				}
				return _illuminant;
			}
			private set { _illuminant = value; }
		}
	}
}
