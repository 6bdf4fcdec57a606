// Stand-in for WPF's types under Mono (which has no PresentationCore): SoldaTix.MVVM.RelayCommand hands its
// CanExecuteChanged handlers to CommandManager.RequerySuggested. With no input system nothing raises it.
namespace System.Windows.Input
{
    public static class CommandManager
    {
        public static event EventHandler RequerySuggested;
    }
}
