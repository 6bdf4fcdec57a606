/*
 * An IDatabase extension that builds a can-size INI reader for the given database through
 * CanSizeIniFactory and returns the cans it lists.
 */
using System.Collections.Generic;
using SoldaTix;
using SoldaTix.CanSizes;

namespace RaimaNet.Dao
{
    public static class FormulaBookCanSizes
    {
        public static IList<ICanSize> GetCansizesForDatabase(this IDatabase instance)
        {
            var canSizeFactory = new CanSizeIniFactory();
            var canSizeIni = canSizeFactory.CreateCanSizeIni(instance);

            return canSizeIni.Cans;
        }
    }
}
