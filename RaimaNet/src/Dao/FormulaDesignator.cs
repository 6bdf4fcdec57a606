/*
 * Holds one formula selection: its name, number, display color, the color collection and paint
 * line databases, the product line text, the can size and the usable bases. The two constructors
 * differ only in the palette-search delta E: one leaves it at 0 and marks it hidden, the other
 * stores it and marks it visible. Equals and GetHashCode give value semantics over most fields.
 * EqualsIgnoreDisplayedProductLine is a second comparison that skips the displayed product line
 * text but adds the collection's database type.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using SoldaTix;
using SoldaTix.CanSizes;
using SoldaTix.Paint;

namespace RaimaNet.Dao
{
    public class FormulaDesignator  
    {
        public string Name { get; private set; }

        public string Number { get; private set; }

        /// <summary>
        /// Color and ColorCollectionName are the only members that can be set after construction;
        /// because Color feeds GetHashCode, changing it while the object sits in a hash-based
        /// collection leaves it filed under a stale hash.
        /// </summary>
        public Color Color { get; set; }

        public IDatabase ColorCollection { get; private set; }

        public EDatabaseType ColorCollectionDatabaseType { get; private set; }

        public IDatabase PaintLine { get; private set; }

        public string ProductLine { get; private set; }

        public string DisplayedProductLine { get; private set; }

        public ICanSize CanSize { get; private set; }

        public double PaletteSearchDeltaE { get; private set; }

        public bool IsPaletteSearchDeltaEVisible { get; private set; }

        public IList<IBase> AvailableBases { get; private set; }

        public string ColorCollectionName { get; set; }

        public FormulaDesignator(string name, string number, Color color, IDatabase colorCollection, string productLine, ICanSize canSize, EDatabaseType colorCollectionDatabaseType, IDatabase paintLine, string displayedProductLine, IList<IBase> availableBases, string colorCollectionName) {
            Name = name;
            Number = number;
            Color = color;

            ColorCollection = colorCollection;

            ProductLine = productLine;

            CanSize = canSize;

            ColorCollectionDatabaseType = colorCollectionDatabaseType;
            PaintLine = paintLine;

            // PaletteSearchDeltaE keeps its default of 0 here.
            IsPaletteSearchDeltaEVisible = false;

            DisplayedProductLine = displayedProductLine;

            AvailableBases = availableBases;
            ColorCollectionName = colorCollectionName;
        }

        public FormulaDesignator(string name, string number, Color color, IDatabase colorCollection, string productLine, ICanSize canSize, EDatabaseType colorCollectionDatabaseType, IDatabase paintLine, double paletteSearchDeltaE, string displayedProductLine, IList<IBase> availableBases, string colorCollectionName) {
            Name = name;
            Number = number;
            Color = color;

            ColorCollection = colorCollection;

            ProductLine = productLine;

            CanSize = canSize;

            ColorCollectionDatabaseType = colorCollectionDatabaseType;
            PaintLine = paintLine;

            PaletteSearchDeltaE = paletteSearchDeltaE;
            IsPaletteSearchDeltaEVisible = true;

            DisplayedProductLine = displayedProductLine;

            AvailableBases = availableBases;
            ColorCollectionName = colorCollectionName;
        }

        public override string ToString() {
            return $"Name: {Name}, Number: {Number}, Color Collection: {ColorCollection}, Product Line: {ProductLine}, CanSize: {CanSize}";
        }

        /// <summary>
        /// Compares the strings, color, databases and can size with object.Equals, and the base
        /// lists with ListEquals. ColorCollectionDatabaseType, PaletteSearchDeltaE, its visibility
        /// flag and ColorCollectionName play no part in the comparison.
        /// </summary>
        public bool Equals(FormulaDesignator other) {
            if (other == null) {
                return false;
            }

            if (ReferenceEquals(this, other)) {
                return true;
            }

            return Equals(other.Name, Name) && Equals(other.Number, Number) && Equals(other.Color, Color) &&
                   Equals(other.ColorCollection, ColorCollection) && Equals(other.ProductLine, ProductLine) &&
                   Equals(other.DisplayedProductLine, DisplayedProductLine) && Equals(other.CanSize, CanSize) &&
                   Equals(other.PaintLine, PaintLine) && ListEquals(other.AvailableBases, AvailableBases);
        }

        /// <summary>
        /// Both arguments must be non-null, since their properties are read directly. Unlike
        /// Equals, it checks ColorCollectionDatabaseType and skips DisplayedProductLine.
        /// </summary>
        public static bool EqualsIgnoreDisplayedProductLine(FormulaDesignator designator1,
            FormulaDesignator designator2) {
            return Equals(designator1.Name, designator2.Name) && Equals(designator1.Number, designator2.Number) &&
                   Equals(designator1.Color, designator2.Color) &&
                   Equals(designator1.ColorCollectionDatabaseType, designator2.ColorCollectionDatabaseType) &&
                   Equals(designator1.ColorCollection, designator2.ColorCollection) &&
                   Equals(designator1.ProductLine, designator2.ProductLine) &&
                   Equals(designator1.CanSize, designator2.CanSize) &&
                   Equals(designator1.PaintLine, designator2.PaintLine) &&
                   ListEquals(designator1.AvailableBases, designator2.AvailableBases);
        }

        /// <summary>
        /// The exact-type check means an instance of a derived class never equals a
        /// FormulaDesignator.
        /// </summary>
        public override bool Equals(object obj) {
            if (obj == null) {
                return false;
            }

            if (ReferenceEquals(this, obj)) {
                return true;
            }

            return obj.GetType() == typeof (FormulaDesignator) && Equals((FormulaDesignator) obj);
        }

        /// <summary>
        /// Folds each field in as hash*397 ^ fieldHash, with nulls counting as 0, inside unchecked
        /// so the multiplication may wrap. Only the count of bases goes in; this stays consistent
        /// with ListEquals, because lists it calls equal always have the same count.
        /// </summary>
        public override int GetHashCode() {
            unchecked
            {
                var hash = Name != null ? Name.GetHashCode() : 0;
                hash = (hash*397) ^ (Number != null ? Number.GetHashCode() : 0);
                hash = (hash*397) ^ (ColorCollection != null ? ColorCollection.GetHashCode() : 0);
                hash = (hash*397) ^ (ProductLine != null ? ProductLine.GetHashCode() : 0);
                hash = (hash*397) ^ (DisplayedProductLine != null ? DisplayedProductLine.GetHashCode() : 0);
                hash = (hash*397) ^ (CanSize != null ? CanSize.GetHashCode() : 0);
                hash = (hash*397) ^ (PaintLine != null ? PaintLine.GetHashCode() : 0);
                hash = (hash*397) ^ (AvailableBases != null ? AvailableBases.Count : 0);
                return (hash*397) ^ Color.GetHashCode();
            }
        }

        /// <summary>
        /// Two lists match when both are null, or when both are non-null, have the same length and
        /// hold the very same IBase instance at each index. Lists holding equal but distinct
        /// objects do not match.
        /// </summary>
        private static bool ListEquals(IList<IBase> availableBases, IList<IBase> otherBases) {
            if (availableBases == null) {
                return otherBases == null;
            }

            if (otherBases == null) {
                return false;
            }

            if (availableBases.Count != otherBases.Count) {
                return false;
            }

            return !availableBases.Where((t, i) => !ReferenceEquals(t, otherBases[i])).Any();
        }
    }
}
