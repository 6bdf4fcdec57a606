// Stand-in for WPF's types under Mono (which has no PresentationCore): the cursor that the view-models keep
// in their CurrentCursor property (Cursors.Wait while busy, Cursors.Arrow otherwise). Nothing is shown.
namespace System.Windows.Input
{
    public sealed class Cursor
    {
        internal Cursor()
        {
        }
    }

    public static class Cursors
    {
        public static Cursor Arrow { get; } = new Cursor();

        public static Cursor Wait { get; } = new Cursor();
    }
}
