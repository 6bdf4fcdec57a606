/*
 * Read-only harmony color: display and text colors, name, number, LCh and the hue difference
 * DeltaH.
 */
using System.Drawing;
using ColorLibWrapper.ColorSpace;

namespace Dalmelor.ColorHarmony
{
public interface IHarmonyColor
    {
    Color DisplayColor { get; }
    string Name { get; }
    string Number { get; }
    double DeltaH { get; }
    LCh LCh { get; }
    Color ForegroundTextColor { get; }
    }
}
