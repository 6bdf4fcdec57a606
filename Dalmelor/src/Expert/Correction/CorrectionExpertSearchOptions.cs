/*
 * Holds the inputs for a correction search: the mistint and target measurements with their colors,
 * the chosen base, and, for each of paint line, product and can size, either an "all" flag or one
 * selected value. The measurements, colors and base are fixed by the public constructor. The three
 * filter pairs are set afterwards through paired methods, and each method writes the flag and its
 * matching value together. All properties are virtual with private setters, so after construction
 * only these methods change them.
 */
using System.Drawing;
using SoldaTix;
using SoldaTix.CanSizes;
using SoldaTix.Paint;
using InstrumentDrivers.Measurement;

namespace Dalmelor.Expert.Correction
{
    public class CorrectionExpertSearchOptions
    {
        /// <summary>
        /// Leaves every property at its default: null references, false flags and default colors.
        /// Only derived types can call it.
        /// </summary>
        protected CorrectionExpertSearchOptions()
        {
        }

        public CorrectionExpertSearchOptions(IMeasurement mistintMeasurement, Color mistintColor, IMeasurement targetMeasurement, Color targetColor, IBase selectedBase)
        {
            MistintMeasurement = mistintMeasurement;
            MistintColor = mistintColor;
            TargetMeasurement = targetMeasurement;
            TargetColor = targetColor;
            SelectedBase = selectedBase;
        }

        public void SetAllPaintLines()
        {
            // Clearing the selection along with setting the flag means a reader never sees "all"
            // together with a leftover paint line.
            AllPaintLines = true;
            SelectedPaintLine = null;
        }

        public void SetSelectedPaintLine(IDatabase paintDatabase)
        {
            AllPaintLines = false;
            SelectedPaintLine = paintDatabase;
        }

        public void SetAllProductLines()
        {
            AllProducts = true;
            // The product is reset to an empty string, not null as in the paint line and can size
            // pairs, so code reading SelectedProduct sees "" rather than null when all products
            // are chosen.
            SelectedProduct = "";
        }

        public void SetSelectedProductLine(string productLine)
        {
            AllProducts = false;
            SelectedProduct = productLine;
        }

        public void SetAllCanSizes()
        {
            AllCanSizes = true;
            SelectedCanSize = null;
        }

        public void SetSelectedCanSize(ICanSize canSize)
        {
            AllCanSizes = false;
            SelectedCanSize = canSize;
        }

        /// <summary>
        /// Until one of the Set methods runs, each flag is false and its selected value is null or
        /// default, which matches neither the "all" state nor a real selection.
        /// </summary>
        public virtual bool AllPaintLines { get; private set; }
        public virtual IDatabase SelectedPaintLine { get; private set; }

        public virtual bool AllProducts { get; private set; }
        public virtual string SelectedProduct { get; private set; }

        public virtual bool AllCanSizes { get; private set; }
        public virtual ICanSize SelectedCanSize { get; private set; }


        public virtual IBase SelectedBase { get; private set; }

        public virtual IMeasurement MistintMeasurement { get; private set; }
        public virtual IMeasurement TargetMeasurement { get; private set; }

        public virtual Color MistintColor { get; private set; }
        public virtual Color TargetColor { get; private set; }
    }
}
