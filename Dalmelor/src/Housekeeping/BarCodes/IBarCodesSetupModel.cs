/*
 * Barcode setup: two scanning switches that are read from properties but stored through Store
 * methods, a dispenser send flag, and a barcode set chosen per paint line database, with an event
 * when paint lines change.
 */
using System;
using System.Collections.Generic;
using SoldaTix;

namespace Dalmelor.Housekeeping.BarCodes
{
	public interface IBarCodesSetupModel
	{
		bool EnableColorCardBarcodeScanning { get; }
		bool RequireBarCodeScanningWhenTinting { get; }

        bool SendBarcodeToDispenser { get; set; }

		event Action AvailablePaintLinesChanged;

		void StoreEnableColorCardBarcodeScanning(bool requireScanning);
		void StoreRequireBarCodeScanningWhenTinting(bool requireScanning);

		IEnumerable<IDatabase> GetPaintLines();
		IEnumerable<string> GetBarCodeSetsForPaintLine(IDatabase paintLineDb);

		void SetBarCodeSelection(IDatabase paintLine, string value);
		string GetSelectedBarCodeSetForPaintDatabase(IDatabase paintLineDb);
	}
}
