/*
 * Provides read-only printer and template name lists, a printer-selected flag, and a parameterless
 * RunLabelDesigner action.
 */
using System.Collections.Generic;

namespace Dalmelor.Housekeeping.Printer
{
    public interface IPrinterSetupModel
    {
        List<string> Printers { get; }

        List<string> Templates { get; }

        void RunLabelDesigner();

        bool IsPrinterSelected { get; }
    }
}
