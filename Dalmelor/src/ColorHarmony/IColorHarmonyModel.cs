/*
 * Model behind the color harmony view. It exposes the chosen source collection and the source
 * color's swatch, LCh, name and number, and runs Harmonize to fill the safe, statement and bold
 * accent lists. Lighten, darken and reset each act on the one accent named by ESelectedAccent, and
 * each has a matching availability query the view can check first. Reload tells the view to
 * refresh.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using ColorLibWrapper.ColorSpace;
using SoldaTix;

namespace Dalmelor.ColorHarmony
{
public interface IColorHarmonyModel
    {
    event Action Reload;
    IEnumerable<ColorCollectionListItem> GetAvailableHarmonySources();
    ColorCollectionListItem SelectedHarmonyColorCollection { get; set; }
    bool IsCloseVisible { get; }
    bool IsPrintVisible { get; }
    bool IsWindowedMode();
    Color SourceColorSwatch { get; }
    LCh SourceLCh { get; }
    string SourceColorName { get; }
    string SourceColorNumber { get; }
    IColorCollectionItem GetReferenceColorItem();

    bool IsLighterAvailable(ESelectedAccent selectedAccent);
    bool IsDarkerAvailable(ESelectedAccent selectedAccent);
    bool IsResetAvailable(ESelectedAccent selectedAccent);

    void Harmonize();
    IEnumerable<IHarmonyColor> GetSafeAccents();
    IEnumerable<IHarmonyColor> GetStatementAccents();
    IEnumerable<IHarmonyColor> GetBoldAccents();

    void LightenSelectedAccent(ESelectedAccent selectedAccent);
    void ResetLighterDarkerForSelectedAccent(ESelectedAccent selectedAccent);
    void DarkenSelectedAccent(ESelectedAccent selectedAccent);
    }
}
