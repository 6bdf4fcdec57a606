/*
 * Model for the step-by-step harmony flow: NoviceHarmonyStep holds the current step,
 * ColorSourceChoice and the category and source lists drive selection, and Reload and
 * ColorSelected notify the view.
 */
using System;
using System.Collections.Generic;

namespace Dalmelor.ColorHarmony
{
public interface INoviceColorHarmonyModel
    {
    event Action Reload;
    event Action ColorSelected;
    ENoviceHarmonyStep NoviceHarmonyStep { get; set; }
    bool IsColorSourceMeasurement();
    string ColorSourceChoice { get; set; }
    IEnumerable<string> GetAvailableCategories();
    IEnumerable<string> GetAvailableColorSources();
    }
}
