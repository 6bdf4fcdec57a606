/*
 * Serialises base barcode items into BaseBarcodes.xml in the given directory, overwriting any
 * existing file there. The names match what BaseBarcodeReader queries: a Bases root, one
 * BaseSelect per item carrying UseType, Sheen, Product and Base, and one Barcode child per can
 * size with its index in Cansize and the code as text.
 */
using System.IO;
using System.Xml.Linq;
using SoldaTix.Utility;

namespace EvreRo.BaseBarcode
{
    public class BaseBarcodeWriter : IBaseBarcodeWriter
    {
        private const string BaseBarcodesXmlFile = "BaseBarcodes.xml";

        public void WriteFile(System.Collections.Generic.IEnumerable<BaseBarcodeItem> items, string directory)
        {
            var basesElement = new XElement("Bases");

            foreach (var item in items)
            {
                var baseSelectElement = new XElement("BaseSelect");
                baseSelectElement.SetAttributeValue("UseType", item.UseType.EmptyStringIfNull());
                baseSelectElement.SetAttributeValue("Sheen", item.Sheen.EmptyStringIfNull());
                baseSelectElement.SetAttributeValue("Product", item.Product.EmptyStringIfNull());
                baseSelectElement.SetAttributeValue("Base", item.Base.EmptyStringIfNull());

                foreach (var canSizeBarcode in item.CanSizeBarcodes)
                {
                    var barcodeElement = new XElement("Barcode");
                    barcodeElement.SetAttributeValue("Cansize", canSizeBarcode.CanSizeIndex);
                    barcodeElement.SetValue(canSizeBarcode.Barcode);
                    baseSelectElement.Add(barcodeElement);
                }

                basesElement.Add(baseSelectElement);
            }

            // The declaration gives version 1.0 and UTF-8 and leaves out standalone.
            var doc = new XDocument(new XDeclaration("1.0", "utf-8", null));

            doc.Add(basesElement);
            doc.Save(Path.Combine(directory, BaseBarcodesXmlFile));
        }
    }
}
