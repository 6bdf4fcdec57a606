/*
 * Reads per-database data through an IDatabase: delimiters, a base-barcode reader for a chosen
 * barcode set, bases, colorants, and lookups between a product name and its list of selections in
 * both directions.
 */
using System.Collections.Generic;
using SoldaTix.Paint;

namespace SoldaTix
{
	public interface IDaoCommon
	{
		IDelimiters GetDelimiters(IDatabase database);

		SoldaTix.BaseBarcode.IBaseBarcodeReader GetBaseBarcodeReader(IDatabase database, string selectedBarCodeSet);

		string GetProductNameForSelections(IDatabase database, IList<string> selections);

		IList<string> GetSelectionsForProductName(IDatabase database, string productName);

		List<IBase> GetBasesForDatabase(IDatabase database);

		List<IColorant> GetColorantsForDatabase(IDatabase database);
	}
}
