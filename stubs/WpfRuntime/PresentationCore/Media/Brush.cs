// Stand-in for WPF's types under Mono (which has no PresentationCore): the brush types of GalsaRio's
// CustomerFormulaItem.FillColor, made by SoldaTix.Utility.ColorUtils.ToSolidColorBrush for the customer-file
// formula list. They only carry the colour; nothing is painted.
namespace System.Windows.Media
{
    public abstract class Brush
    {
    }

    public sealed class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; }
    }
}
