/*
 * Holds one row of base-barcode data in properties that only the constructor sets: a product, four
 * menu values, a base ID and display name, a can size name, UPC codes keyed by string, and the
 * name of the default UPC set.
 */
using System.Collections.Generic;

namespace SoldaTix.BaseBarcode
{
	public class BaseBarcodeCsvData
	{
		public string Product { get; private set; }

		public string Menu1 { get; private set; }

		public string Menu2 { get; private set; }

		public string Menu3 { get; private set; }

		public string Menu4 { get; private set; }

		public string BaseID { get; private set; }

		public string BaseDisplayName { get; private set; }

		public string CanSizeName { get; private set; }

		/// <summary>
		/// The constructor stores the caller's dictionary itself, so later changes the caller makes
		/// to it show through this property.
		/// </summary>
		public Dictionary<string, string> UPC { get; private set; }

		public string DefaultUPCSetName { get; private set; }

		public BaseBarcodeCsvData(string product, string menu1, string menu2, string menu3, string menu4, string baseId, string baseDisplayName, string canSizeName, Dictionary<string, string> upc, string defaultUpcSetName)
		{
			Product = product;
			Menu1 = menu1;
			Menu2 = menu2;
			Menu3 = menu3;
			Menu4 = menu4;
			BaseID = baseId;
			BaseDisplayName = baseDisplayName;
			CanSizeName = canSizeName;
			UPC = upc;
			DefaultUPCSetName = defaultUpcSetName;
		}
	}
}
