/*
 * Supplies the fixed step indexes, category counts and feature flags that palette search exposes
 * through IFormulateOptionsModelConstants; manual entry is turned off.
 */
using Dalmelor.LookupColor;

namespace Dalmelor.PaletteSearch
{
  public class PaletteSearchModelConstants : IFormulateOptionsModelConstants
  {
      public int LastSelectColorStepIndex => 1;

      public int PaintDatabaseStepIndex => 1;

      public int SelectFirstPaintOptionStepIndex => 2;

      public int NumberPrePaintLineCategories => 2;

      public int NumberCanBaseLightCategories => 3;

      public bool AutoBaseSelectAvailable => true;

      public bool ManualEntry { get { return false; } }
  }
}
