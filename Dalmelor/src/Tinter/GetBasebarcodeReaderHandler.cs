/*
 * Factory signature returning an IBaseBarcodeReader for a given IGalsaRio and database.
 */
using SoldaTix.BaseBarcode;
using GalsaRio;
using SoldaTix;

namespace Dalmelor.Tinter
{
    public delegate IBaseBarcodeReader GetBasebarcodeReaderHandler(IGalsaRio galsaRio, IDatabase database);
}
