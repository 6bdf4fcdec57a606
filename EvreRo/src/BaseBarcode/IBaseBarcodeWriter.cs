using System.Collections.Generic;

namespace EvreRo.BaseBarcode
{
    /// <summary>
    /// Writes base barcode items to a directory.
    /// </summary>
    public interface IBaseBarcodeWriter
    {
        /// <summary>
        /// Writes the given items into the directory.
        /// </summary>
        void WriteFile(IEnumerable<BaseBarcodeItem> items, string directory);
    }
}
