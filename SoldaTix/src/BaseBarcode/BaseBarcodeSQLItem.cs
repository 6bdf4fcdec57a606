/*
 * Carries one row of base-barcode data as six flat strings (use type, sheen, product, base, can
 * size and UPC code), each set once by the constructor and read-only afterwards.
 */
namespace SoldaTix.BaseBarcode
{
	public class BaseBarcodeSQLItem
	{
		public BaseBarcodeSQLItem(string useType, string sheen, string product, string baseVal, string canSize, string upcCode)
		{
			UseType = useType;
			Sheen = sheen;
			Product = product;
			BaseVal = baseVal;
			CanSize = canSize;
			UpcCode = upcCode;
		}

		public string UseType { get; private set; }
		public string Sheen { get; private set; }
		public string Product { get; private set; }
		public string BaseVal { get; private set; }
		public string CanSize { get; private set; }
		public string UpcCode { get; private set; }
	}
}
