/*
 * Holds one harmony result colour for display: swatch colour, name, number, DeltaH and LCh, all
 * set in the constructor. ForegroundTextColor is computed once there from lCh.L, so assigning LCh
 * later through its public setter leaves the text colour unchanged.
 */
using System.Drawing;
using ColorLibWrapper;
using ColorLibWrapper.ColorSpace;

namespace Dalmelor.ColorHarmony
{
    public class HarmonyColor : IHarmonyColor
    {
        public HarmonyColor(Color displayColor, string name, string number, double deltaH, LCh lCh)
        {
            DisplayColor = displayColor;
            Name = name;
            Number = number;
            DeltaH = deltaH;
            LCh = lCh;

            ForegroundTextColor = ForegroundColorDeterminer.GetForegroundColor(lCh.L);
        }

        public Color DisplayColor { get; private set; }
        public string Name { get; private set; }
        public string Number { get; private set; }
        public double DeltaH { get; private set; }
        public LCh LCh { get; set; }
        public Color ForegroundTextColor { get; private set; }

        public override string ToString()
        {
            return string.Format("DisplayColor: {0}, Name: {1}, Number: {2}, DeltaH: {3}", DisplayColor, Name, Number, DeltaH);
        }
    }
}
