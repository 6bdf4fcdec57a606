/*
 * Pairs a color item with its DE value and the database it came from, and rejects a null item or
 * database at construction. Instances order by DE alone, so sorting a list of results puts the
 * smallest DE first.
 */
using System;
using SoldaTix;

namespace Dalmelor.PaletteSearch
{
    internal class ColorItemDEResult : IComparable<ColorItemDEResult>
    {
        private readonly IColorItem _colorItem;
        private readonly double _de;
        private readonly IDatabase _database;

        public ColorItemDEResult(IColorItem colorItem, double de, IDatabase database)
        {
            if(colorItem == null)
            {
                throw new ArgumentNullException("colorItem");
            }

            if(database == null)
            {
                throw new ArgumentNullException("database");
            }

            _colorItem = colorItem;
            _de = de;
            _database = database;
        }

        public IColorItem ColorItem
        {
            get { return _colorItem; }
        }

        public double DE
        {
            get { return _de; }
        }

        public IDatabase Database
        {
            get { return _database; }
        }

        /// <summary>
        /// Only DE is compared; the item and the database play no part. For example, 1.2 against
        /// 3.4 gives -1, 3.4 against 1.2 gives 1, and two equal values give 0.
        /// </summary>
        public int CompareTo(ColorItemDEResult other)
        {
            if (DE == other.DE)
                return 0;

            if (DE > other.DE)
                return 1;

            return -1;
        }

        public override string ToString()
        {
            return string.Format("ColorItem: {0}, DE: {1}", _colorItem, _de);
        }
    }
}
