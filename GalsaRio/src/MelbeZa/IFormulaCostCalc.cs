using System.Collections.Generic;
using System.Linq;
using SoldaTix;
using SoldaTix.Utility;

namespace GalsaRio.MelbeZa
{
    public interface IFormulaCostCalc
    {
        /// <summary>
        /// scaleFactor multiplies the quantities; stringForQuart names the quart unit.
        /// </summary>
        double Calculate(IDatabase db, List<IPigmentQuantity> pigmentQtyList, string stringForQuart, double scaleFactor);

        /// <summary>
        /// Gets the ISO currency code as defined by the ISO 4217 standard, from the Product table.
        /// Intended for SQL databases but may work for Raima ones too.
        /// </summary>
        string GetCurrencyCode(IDatabase db);

        string GetCostString(
            IDatabase db, 
            List<IPigmentQuantity> pigmentList, 
            double unitsPerCan, 
            string qStr, string costStr, string priceBandStr, double scaleFactor);

        /// <summary>
        /// Converts a can volume into price band units, with quart marking which unit string means
        /// quarts.
        /// </summary>
        double GetUnitsPerCan(float canVolume, string selectedPriceBandUnit, string quart);
    }
}
