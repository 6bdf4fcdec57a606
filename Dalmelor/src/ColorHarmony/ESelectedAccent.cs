namespace Dalmelor.ColorHarmony
{
/// <summary>
/// An enum for which of the three chosen accent colors is selected.
/// </summary>
public enum ESelectedAccent
    {
    /// <summary>
    /// This chooses which accent IColorHarmonyModel lightens, darkens or resets.
    /// </summary>
    Safe,
    Statement,
    Bold
    }
}
