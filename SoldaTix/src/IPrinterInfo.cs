/*
 * Exposes the installed printer names as a read-only list property.
 */
namespace SoldaTix
{
    using System.Collections.Generic;

    public interface IPrinterInfo
    {
        List<string> InstalledPrinters { get; }
    }
}
