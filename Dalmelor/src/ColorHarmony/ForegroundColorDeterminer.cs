using System.Drawing;

namespace Dalmelor.ColorHarmony
{
    /// <summary>
    /// Picks the text colour that stays readable on a colour swatch: black on light colours, white
    /// on dark ones.
    /// </summary>
    public static class ForegroundColorDeterminer
    {
        /// <summary>
        /// Lightness at or above which a swatch counts as light (CIE L*, 0 to 100).
        /// </summary>
        private const double LightnessThreshold = 50.0;

        public static Color GetForegroundColor(double lightness)
        {
            return lightness >= LightnessThreshold ? Color.Black : Color.White;
        }
    }
}
