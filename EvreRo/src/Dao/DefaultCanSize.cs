/*
 * Supplies the default list of can sizes. It reads CANSIZES.INI from a given directory (the
 * process's current directory for the parameterless constructor) when that file exists. Otherwise
 * it falls back to a fixed list of twenty named sizes.
 */
using System.Collections.Generic;
using System.IO;
using SoldaTix.CanSizes;

namespace EvreRo.Dao
{
    public class DefaultCanSize
    {
        private readonly CanSizeIniFactory _canSizeIniFactory;
        private readonly string _defaultCanSizeFilePath;

        private const string DefaultCanSizeFile = "CANSIZES.INI";

        public DefaultCanSize(string currentDirectory, CanSizeIniFactory canSizeIniFactory)
        {
            _canSizeIniFactory = canSizeIniFactory;
            // The path is fixed at construction, so a later change of the current directory has no
            // effect.
            _defaultCanSizeFilePath = Path.Combine(currentDirectory, DefaultCanSizeFile);
        }

        public DefaultCanSize() : this(Directory.GetCurrentDirectory(), new CanSizeIniFactory()) { }

        public virtual List<ICanSize> LoadDefaultCanSizes()
        {
            // Existence is checked on every call, so an INI created later is picked up, and the
            // file is read again each time.
            if (File.Exists(_defaultCanSizeFilePath))
            {
                return _canSizeIniFactory.CreateCanSizeIni(_defaultCanSizeFilePath).Cans;
            }
            // A new list is built on each call. The last argument runs from 0 to 19 in list order,
            // and the list is not ordered by capacity. "1 Liter" and "1 Litro" share a capacity
            // but are separate entries.
            return new List<ICanSize> {
                new CanSize("Quart", "Quart", 32, 0),
                new CanSize("Gallon", "Gallon", 128, 1),
                new CanSize("5 Gallon", "5 Gallon", 640, 2),
                new CanSize("Pint", "Pint", 16, 3),
                new CanSize("1/2 Pint", "1/2 Pint", 8, 4),
                new CanSize("250 ml", "250 ml", 8.4535f, 5),
                new CanSize("500 ml", "500 ml", 16.907f, 6),
                new CanSize("1 Liter", "1 Liter", 33.814f, 7),
                new CanSize("2 Liter", "2 Liter", 67.628f, 8),
                new CanSize("4 Liter", "4 Liter", 135.256f, 9),
                new CanSize("10 Liter", "10 Liter", 338.14f, 10),
                new CanSize("20 Liter", "20 Liter", 676.28f, 11),
                new CanSize("2.5 Liter", "2.5 Liter", 84.535f, 12),
                new CanSize("5 Liter", "5 Liter", 169.07f, 13),
                new CanSize("6 Liter", "6 Liter", 202.884f, 14),
                new CanSize("15 Liter", "15 Liter", 507.21f, 15),
                new CanSize("3 Liter", "3 Liter", 101.442f, 16),
                new CanSize("1 Litro", "1 Litro", 33.814f, 17),
                new CanSize("4 Litri", "4 Litri", 135.256f, 18),
                new CanSize("14 Litri", "14 Litri", 473.396f, 19)
            };
        }
    }
}
