/*
 * Stores a custom can volume as an amount plus a gallon or liter unit, and converts it into the
 * unit that formula amounts use, either ounces or milliliters. A nested switch picks one fixed
 * multiplier for each unit pair and throws ApplicationException for any other pair. ToString
 * prints the amount followed by the unit's display text.
 */
using System;

namespace Dalmelor.Formula
{
	public class CustomCanSizeVolume
	{
		public ECustomCanSizeUnit Unit { get; set; }

		public double Amount { get; set; }

		public CustomCanSizeVolume(double amount, ECustomCanSizeUnit unit)
		{
			Amount = amount;
			Unit = unit;
		}

		public double GetVolumeForCustomCanSizeUnit(SoldaTix.EUnitOfMeasurement originalFormulaAmountUnits)
		{
			return ConvertAmountToDifferentUnit(Unit, Amount, originalFormulaAmountUnits);
		}

		public override string ToString()
		{
			return string.Format("{0} {1}", Amount, CustomCanSizeUnitOfMeasurement.CustomCanSizeUnitOfMeasurementUtility.ToString(Unit));
		}

		private double ConvertAmountToDifferentUnit(ECustomCanSizeUnit customCanUnits, double customCanAmount, SoldaTix.EUnitOfMeasurement originalFormulaAmountUnits)
		{
			// The outer switch selects the target unit and the inner switch the source; for
			// example, 2 gallons with an Ounces target reaches ConvertGallonsToOunces and returns
			// 2 * 128 = 256.
			switch (originalFormulaAmountUnits)
			{
				case SoldaTix.EUnitOfMeasurement.Ounces:
					switch (customCanUnits)
					{
						case ECustomCanSizeUnit.Gallons:
							return ConvertGallonsToOunces(customCanAmount);

						case ECustomCanSizeUnit.Liters:
							return ConvertLitersToOunces(customCanAmount);

						default:
							throw new ApplicationException(string.Format("The volume unit {0} is not a supported unit", customCanUnits));
					}

				case SoldaTix.EUnitOfMeasurement.Milliliters:
					switch (customCanUnits)
					{
						case ECustomCanSizeUnit.Gallons:
							return ConvertGallonsToMilliliters(customCanAmount);

						case ECustomCanSizeUnit.Liters:
							return ConvertLitersToMilliliters(customCanAmount);

						default:
							throw new ApplicationException(string.Format("The volume unit {0} is not a supported unit", customCanUnits));
					}

				default:
					throw new ApplicationException(string.Format("The volume unit {0} is not a supported unit", originalFormulaAmountUnits));
			}
		}

		private double ConvertLitersToMilliliters(double amountLiters)
		{
			return amountLiters * 1000;
		}

		private double ConvertLitersToOunces(double amountLiters)
		{
			// For example, 0.5 liter gives 0.5 * 33.814 = 16.907 ounces.
			return amountLiters * 33.814;
		}

		private double ConvertGallonsToMilliliters(double amountGallons)
		{
			// For example, 2 gallons gives 2 * 3785.41 = 7570.82 milliliters.
			return amountGallons * 3785.41;
		}

		private double ConvertGallonsToOunces(double amountGallons)
		{
			return amountGallons * 128;
		}
	}
}
