// Stand-in for WPF's types under Mono (which has no PresentationFramework): the window type of the owner
// parameters and fields (ApplicationLoader, SoldaTix's MessageBoxShower, the launchers), which hold null here.
// No window opens.
namespace System.Windows
{
    public class Window
    {
    }
}
