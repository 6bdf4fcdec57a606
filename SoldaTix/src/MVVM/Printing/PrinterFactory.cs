/*
 * Wraps a WPF PrintDialog behind virtual members so callers, or subclasses that replace those
 * members, can show the dialog and print a Visual. Each Printer reuses one dialog, so Print uses
 * the settings chosen in ShowDialog.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace SoldaTix.MVVM.Printing
{
    public class PrinterFactory
    {
        public virtual Printer CreatePrinter()
        {
            return new Printer();
        }
    }

    public class Printer
    {
        private readonly PrintDialog _printer;

        public Printer()
        {
            _printer = new PrintDialog();
        }

        public virtual bool? ShowDialog()
        {
            return _printer.ShowDialog();
        }

        public virtual void Print(Visual visual, string description)
        {
            _printer.PrintVisual(visual, description);
        }
    }
}
