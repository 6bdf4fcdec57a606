/*
 * Stores and reads setup options as pairs: each bool-taking Store method has a matching Is method
 * returning bool. These pairs cover kiosk mode, color harmony, customer files and the other
 * feature switches, three external button flags and Capsure sync. Each of the three custom buttons
 * has a path string and a name string, each with its own Store and Get method. It also reports the
 * purchased package level as EInstalledPackageLevel and whether Capsure support was purchased.
 */
using Activation;

namespace Dalmelor.Housekeeping.SetupOptions
{
	public interface ISetupOptionsModel
	{
		string CustomTitleText { get; set; }

		void StoreKioskMode(bool value);

		void StoreColorHarmony(bool value);

		void StoreCustomerFiles(bool value);

		void StoreMeasureColor(bool value);

		void StoreFormulaCorrection(bool value);

		void StoreManualEntryEditing(bool value);

		void StoreToolsTips(bool value);

		void StorePaletteSearch(bool value);

		void StoreColorLookup(bool value);

		void StoreLanguageSelection(bool value);

		bool IsKioskMode();

		bool IsColorHarmony();

		bool IsCustomerFiles();

		bool IsMeasureColor();

		bool IsFormulaCorrection();

		bool IsManualEntryEditing();

		bool IsToolTips();

		bool IsPaletteSearch();

		bool IsColorLookup();

		bool IsLanguageSelection();

		EInstalledPackageLevel GetPurchasedPackageLevel();

		void StoreCustomButton1Path(string value);

		void StoreCustomButton2Path(string value);

		void StoreCustomButton3Path(string value);

		void StoreCustomButton1Name(string value);

		void StoreCustomButton2Name(string value);

		void StoreCustomButton3Name(string value);

		string GetCustomButton1Path();

		string GetCustomButton2Path();

		string GetCustomButton3Path();

		string GetCustomButton1Name();

		string GetCustomButton2Name();

		string GetCustomButton3Name();

		void StoreExternalButton1Checked(bool value);

		void StoreExternalButton2Checked(bool value);

		void StoreExternalButton3Checked(bool value);

		bool IsExternalButton1Checked();

		bool IsExternalButton2Checked();

		bool IsExternalButton3Checked();

		bool IsCapsureSupportPurchased();

		void StoreCapsureSync(bool isRetrieveMeasurementsEnabled);

		bool IsCapsureSyncEnabled();
	}
}
