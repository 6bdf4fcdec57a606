/*
 * Wraps a can-size unit and turns it into a localized display string through the nested utility
 * class, which maps each known unit to a resource string.
 */
using System;

namespace Dalmelor.Formula
{
    public class CustomCanSizeUnitOfMeasurement
    {
        public ECustomCanSizeUnit Unit { get; set; }

        public CustomCanSizeUnitOfMeasurement(ECustomCanSizeUnit unit)
        {
            Unit = unit;
        }

        public override string ToString()
        {
            return CustomCanSizeUnitOfMeasurementUtility.ToString(Unit);
        }

        public static class CustomCanSizeUnitOfMeasurementUtility
        {
            public static string ToString(ECustomCanSizeUnit unit)
            {
                switch (unit)
                {
                    case ECustomCanSizeUnit.Gallons:
                        return Properties.Strings.Gallons;
                    case ECustomCanSizeUnit.Liters:
                        return Properties.Strings.Liters;
                    default:
                        // Any value other than Gallons or Liters, such as an integer cast to the
                        // enum, throws here, so the wrapper's ToString throws as well.
                        throw new ApplicationException(string.Format("Can Size Unit of Measurement of type [{0}] is unknown", unit));
                }
            }
        }
    }
}
