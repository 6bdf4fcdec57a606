/*
 * Implements IPrintRequest for the paint tips view: Print creates a printer from the injected
 * factory, asks the user through its dialog, and prints the given visual under a localized job
 * title. Any exception, including one from the factory, becomes an error message instead of
 * escaping.
 */
using System;
using System.Windows.Media;
using SoldaTix;
using SoldaTix.MVVM;
using SoldaTix.MVVM.Printing;
using Dalmelor.Properties;

namespace Dalmelor.PaintTips
{
   public class PaintTipsViewModel: ViewModelBase, IPrintRequest
   {
      private readonly PrinterFactory _printerFactory;
      private readonly IMessageShower _shower;

      public PaintTipsViewModel(PrinterFactory printerFactory, IMessageShower shower)
      {
         _printerFactory = printerFactory;
         _shower = shower;
      }

      public void Print(Visual visual)
      {
         try
         {
            Printer printer = _printerFactory.CreatePrinter();
            if (printer.ShowDialog() == true)
            {
               printer.Print(visual, Strings.PrintingPaintTip);
            }
         }
         catch (Exception ex)
         {
            _shower.ShowError(Strings.ErrorPrintingPaintTip, ex.Message);
         }
      }
   }
}
