/*
 * Lists the names of printers installed on this machine and builds a fresh list on every read.
 */
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;

namespace SoldaTix
{
    public class PrinterInfo  : IPrinterInfo
    {

        public List<string> InstalledPrinters
        {
            get
            {
                return PrinterSettings.InstalledPrinters.Cast<string>().ToList();
            }
        }
    }
}
