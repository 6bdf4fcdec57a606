/*
 * Immutable record of one formula-book colour: its name, number and swatch colour, plus the
 * formula entries for that colour. The list reference is stored as passed, so later changes the
 * caller makes to it show through.
 */
namespace RaimaNet.Dao
{
    using System.Collections.Generic;
    using System.Drawing;

    internal class FormulaBookItem
    {
        internal FormulaBookItem(string name, string number, Color color, IList<FormulaBookFormulaData> formulaDatas)
        {
            FormulaDatas = formulaDatas;
            ColorName = name;
            ColorNumber = number;
            ColorSwatch = color;
        }

        internal string ColorName { get; private set; }

        internal string ColorNumber { get; private set; }

        internal Color ColorSwatch { get; private set; }

        internal IList<FormulaBookFormulaData> FormulaDatas { get; private set; }
    }
}
