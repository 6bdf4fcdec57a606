// Stand-in for WPF's types under Mono (which has no PresentationCore): the visual that SoldaTix's
// IPrintRequest.Print takes, so that the view models printing one (PaintTipsViewModel) load with their members.
// Nothing is drawn.
namespace System.Windows.Media
{
    public class Visual
    {
    }
}
