/*
 * Names the resin units that iMatch shot formats accept (fluid ounces and millilitres) and
 * converts shot amounts into fluid ounces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SoldaTix;
using SoldaTix.Paint;

namespace EvreRo.iMatch
{
    public class ResinUnitUtility
    {
        /// <summary>
        /// Litres in one fluid ounce; dividing litres by it gives fluid ounces.
        /// </summary>
        const double LITERS_IN_OUNCE = 0.02957352953125;

        public static IEnumerable<EResinUnit> GetSupportedResinUnits()
        {
            // A new list is built on each call, so callers may change it without affecting later
            // results.
            return new List<EResinUnit> { EResinUnit.FlOz, EResinUnit.Milliliters };
        }

        public static bool IsResinUnitSupported(EResinUnit resinUnit)
        {
            return GetSupportedResinUnits().Contains(resinUnit);
        }

        /// <summary>
        /// Fluid ounces pass through unchanged, millilitres are taken to litres and divided by the
        /// constant, and any other unit throws.
        /// </summary>
        public static double ConvertAmountToFluidOunces(EUnitOfMeasurement unitOfMeasurement, double amount)
        {
            switch (unitOfMeasurement)
            {
                case EUnitOfMeasurement.Ounces:
                    return amount;

                case EUnitOfMeasurement.Milliliters:
                    // Example: 29.5735 mL becomes 0.0295735 L, and dividing by the constant gives
                    // about 1.0 fluid ounce.
                    return amount / 1000 / LITERS_IN_OUNCE;

                default:
                    // Any unit other than ounces or millilitres ends the conversion with an
                    // exception.
                    throw new Exception($"The units of {unitOfMeasurement} is not supported.  iMatch shot formats must be either fluid ounces or milliliters.");
            }
        }
    }
}
