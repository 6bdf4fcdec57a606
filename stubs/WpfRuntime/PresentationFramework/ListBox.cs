// Stand-in for WPF's types under Mono (which has no PresentationFramework): the list box that the novice search
// views hand to their view models' ISearchColorViewModel.OnColorListResort, so that those view-model classes
// (LookupColor, PaletteSearch, HarmonySearchColor) load with their members. Nothing is shown.
namespace System.Windows.Controls
{
    public class ListBox
    {
    }
}
