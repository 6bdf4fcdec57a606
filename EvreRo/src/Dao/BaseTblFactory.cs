/*
 * Builds the alternate-base-name table for a database folder by handing BASE_TBL.DAT and the can
 * sizes to BaseTblParser.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SoldaTix.CanSizes;

namespace EvreRo.Dao
{
    public class BaseTblFactory
    {
        public const string BaseTblFileName = "BASE_TBL.DAT";

        public virtual Dictionary<BaseAltNameKey, string> LoadAlternateBaseNames(string databasePath, IList<ICanSize> canSizes)
        {
            var canSizesByNumber = new List<ICanSize>(canSizes);
            // The parser maps the Nth alternate name on a line to the Nth can size in this list,
            // so the list is sorted by Number first; only the copy is sorted, not the caller's
            // list.
            canSizesByNumber.Sort((a, b) => a.Number.CompareTo(b.Number));
            return new BaseTblParser(Path.Combine(databasePath, BaseTblFileName), canSizesByNumber).AlternateBaseNames;
        }
    }
}
