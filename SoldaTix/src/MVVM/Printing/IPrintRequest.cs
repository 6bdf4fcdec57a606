/*
 * Declares printing of one WPF Visual passed in by the caller.
 */
namespace SoldaTix.MVVM.Printing
{
    using System.Windows.Media;

    public interface IPrintRequest
    {
        void Print(Visual visual);
    }
}
