/*
 * Prices a formula from its pigment quantities and turns the cost into display text. Calculate
 * converts each pigment's parts to a volume, passes the list to the DAO for colorant costs, and
 * sums cost times volume with a unit factor. GetCostString shows either a price band, when the DAO
 * supplies bands, or the amount with a currency symbol or code. Colorant set settings are looked
 * up by colorant set name, or by database name and part when that name is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SoldaTix;

namespace GalsaRio.MelbeZa
{
    public class FormulaCostCalc : IFormulaCostCalc
    {
        private readonly IMelbeZaDao _melbeZaDao;

        public FormulaCostCalc(IMelbeZaDao melbeZaDao)
        {
            _melbeZaDao = melbeZaDao;
        }

        /// <summary>
        /// Returns 0 for a null database. Each pigment contributes PigmentCost × volume × factor ×
        /// scaleFactor, and the sum is divided by 32. The factor is 1 when the units are quarts or
        /// no settings exist, and 0.946352946 otherwise. Example: cost 2, volume 16 and scale 1 in
        /// quarts gives 2 × 16 / 32 = 1.0.
        /// </summary>
        public double Calculate(IDatabase db, List<IPigmentQuantity> pigmentQtyList, string stringForQuart, double scaleFactor)
        {
            if (db == null)
            {
                return 0.0;
            }

            var pigmentQties = pigmentQtyList.Select(pigment => new DisplayPigment
            {
                ColorantSetName = db.ColorantSetName,
                DatabasePart = db.Part,
                DatabaseVersion = db.Version,
                PigmentName = pigment.PigmentName,
                PigmentVolume = pigment.CalculateVolumeFromParts(),
                IsColorSquareVisible = pigment.IsColorSquareVisible
            }).ToList();
            // PigmentCost is read from these same objects in the sum below, so this call must come
            // first.
            _melbeZaDao.GetColorantCosts(pigmentQties);

            ColorantSetSettings settings = GetColorantSetSettings(db);

            bool isQuarts = settings == null || settings.CanVolumeUnit.Equals(stringForQuart);

            return pigmentQties.Sum(colorantToCost => (colorantToCost.PigmentCost * (colorantToCost.PigmentVolume * (isQuarts ? 1.0f : 0.946352946)) * scaleFactor)) / 32;
        }

        private ColorantSetSettings GetColorantSetSettings(IDatabase db)
        {
            var colorantSetName = db.ColorantSetName;
            if (string.IsNullOrEmpty(colorantSetName))
            {
                // An empty set name falls back to a key such as "Interior (2)", built from the
                // database name and part.
                colorantSetName = $"{db.Name} ({db.Part})";
            }
            return _melbeZaDao.GetColorantSetSettings(colorantSetName);
        }


        /// <summary>
        /// Starts from "$", which is also the result for a null database or missing settings. A
        /// code longer than two characters is cut to its first three and trimmed, so "USD - Dollar"
        /// becomes "USD".
        /// </summary>
        public string GetCurrencyCode(IDatabase db)
        {
            var currency = "$";

            if (db == null)
            {
                return currency;
            }

            var settings = GetColorantSetSettings(db);
            if (settings != null)
            {
                currency = settings.CurrencyCode;
            }
            if (currency.Count() > 2)
            {
                currency = currency.Substring(0, 3).Trim();
            }
            return currency;
        }

        public string GetCostString(IDatabase db, List<IPigmentQuantity> pigmentList, double unitsPerCan,
            string qStr, string costStr, string priceBandStr,
            double scaleFactor)
        {
            if (db == null)
            {
                return "";
            }

            var cost = Calculate(db, pigmentList, qStr, scaleFactor);
            return GetCostString(db, cost, unitsPerCan, costStr, priceBandStr);
        }

        /// <summary>
        /// An empty band unit counts as quarts. In quarts a can volume of 128 gives 128 / 32 = 4
        /// units. Any other unit divides by 33.8140226 instead, which gives about 3.785.
        /// </summary>
        public double GetUnitsPerCan(float canVolume, string selectedPriceBandUnit, string quart)
        {

            var currentUnit = selectedPriceBandUnit;

            if (string.IsNullOrEmpty(currentUnit))
            {
                currentUnit = quart;
            }
            return !currentUnit.Equals(quart) ? canVolume / 33.8140226 : (canVolume / 32f);
        }

        /// <summary>
        /// A price band, when one applies, replaces the amount. Otherwise a one-character currency
        /// is a prefix ("$12.50") and a longer code follows the amount ("12.50 EUR"). A zero cost
        /// gives an empty string either way.
        /// </summary>
        public string GetCostString(IDatabase db, double cost, double unitsPerCan, string costStr, string priceBandStr)
        {
            var priceBand = GetPriceBand(cost, unitsPerCan, priceBandStr);
            if (!string.IsNullOrEmpty(priceBand))
            {
                return priceBand;
            }

            string currency = GetCurrencyCode(db);

            if (currency.Length <= 1)
            {
                return cost != 0.0 ? $"{costStr} {currency}{cost:0.00}" : "";
            }
            return cost != 0.0 ? $"{costStr} {cost:0.00} {currency}" : string.Empty;
        }

        private string GetPriceBand(double cost, double unitsPerCan, string priceBandStr)
        {
            var priceBand = "";
            var priceBands = _melbeZaDao.GetPriceBands();

            if (priceBands == null || priceBands.Count == 0)
            {
                return priceBand;
            }

            // Scans from the last band to the first and takes the first one with a positive
            // maximum whose limit times unitsPerCan exceeds the cost. With bands [A 10, B 20] and
            // 2 units per can, B is checked first, so any cost below 40 returns B.
            for (var i = priceBands.Count - 1; i >= 0; i--)
            {
                var band = priceBands[i];

                if (band.MaximumPrice > 0.0 && cost < (band.MaximumPrice * unitsPerCan))
                {
                    priceBand = band.BandId;
                    break;
                }
            }

            // When no band matches, band 0's id is used if it has one.
            if (string.IsNullOrEmpty(priceBand) && !string.IsNullOrEmpty(priceBands[0].BandId))
            {
                priceBand = priceBands[0].BandId;
            }
            // A found band is prefixed with the caller's label, and no band gives an empty string.
            return string.IsNullOrEmpty(priceBand) ? priceBand : ($"{priceBandStr} {priceBand}");
        }
    }
}
