/*
 * Immutable holder, set once in the constructor, that pairs a product line with a quantity and a
 * flags value for one formula entry.
 */
namespace RaimaNet.Dao
{
    internal class FormulaBookFormulaData
    {
        internal FormulaBookFormulaData(string productLine, short quantity, short miscFlags)
        {
            this.ProductLine = productLine;
            this.Quantity = quantity;
            this.MiscFlags = miscFlags;
        }

        internal string ProductLine { get; private set; }

        internal short Quantity { get; private set; }

        internal short MiscFlags { get; private set; }
    }
}
