// Stand-in for WPF's types under Mono (which has no PresentationCore): the enum with WPF's values, so that
// classes holding a Visibility member load and run.
namespace System.Windows
{
    public enum Visibility : byte
    {
        Visible = 0,
        Hidden = 1,
        Collapsed = 2
    }
}
