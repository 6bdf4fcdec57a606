/*
 * Outcome codes returned by the UPC base barcode methods of IFormulaSqlAdderSchema2.
 */
namespace GalsaRio.MelbeZa
{
    public enum BarcodeSyncResult
    {
        AlreadyHasUpcSet = 0,
        NoBaseBarcodesXml = 1,
        EmptyBaseBarcodesXml = 2,
        BarcodesAdded = 3,
    }
}
