/*
 * Exposes a tinter through string setters for job fields, indexed setters for per-colorant values,
 * query methods, and Tint, which returns an int. The members parallel ITinter's setters, and
 * ITinter documents that its clariant methods return the results of Mix_Clariant and
 * Purge_Clariant. Two events report low colorant and dispenser warnings through the library's
 * delegate types.
 */
using MR_TINTERLib;

namespace EvreRo.Tinters
{
    public interface ITinterComWrapper
    {
        string GetSupportedTinters();

        void SetFileName(string fileName);

        void SetTinterName(string value);

        int Tint();

        /// <summary>
        /// This overload names an application; the parameterless overload below takes none.
        /// </summary>
        void BringDispenserSoftwareToTop(string application);

        void BringDispenserSoftwareToTop();

        void SetDE(string value);

        int Purge_Clariant();

        int Mix_Clariant();

        void CancelEvent();

        void Continue();

        void Pause(int lTimeout);

        /// <summary>
        /// Typed as object, so callers must supply and read whatever shape the library uses.
        /// </summary>
        object GetLowColorantsClariant();

        void SetColorantsOutOfStock(object pOutOfStock);

        void ClosePort();

        string GetSupportedTinterBrandsAsString();

        void TrackDispense(object pDispXml);

        void LogErrorText(string message);

        void SetTinterNumber(string tinterNo);

        void SetFilePath(string value);

        void SetColorTrackerMode(string value);

        void SetPort(string value);

        /// <summary>
        /// A separate member from SetBaseId, differing only in letter case.
        /// </summary>
        void SetBaseID(string value);

        /// <summary>
        /// A separate member from SetTinterNumber.
        /// </summary>
        void SetTinterNum(string value);

        void SetProduct0(string value);

        void SetProduct1(string value);

        void SetProduct2(string value);

        void SetFormulaName(string value);

        void SetFormulaNumber(string value);

        void SetPaintSource(string value);

        void SetColorSource(string value);

        void SetTransactionId(string value);

        void SetDisplayDataMode(string value);

        void SetStrDe1(string value);

        void SetCanVolume(string value);

        void SetCanCount(string value);

        void SetCanSize(string value);

        void SetBaseName(string value);

        void SetBaseId(string value);

        void SetBarcode(string value);

        void SetFormulaCode(string value);

        void SetFormulaToDispenser(string value);

        void SetConfigMajor(string value);

        void SetConfigMinor(string value);

        void SetConfigSubMinor(string value);

        void SetConfigSubSubMinor(string value);

        void SetMajorTitle(string value);

        void SetCustomerFirstName(string value);

        void SetCustomerLastName(string value);

        void SetRgb(string value);

        void SetEffectiveShotSize(string value);

        /// <summary>
        /// atLocation picks the slot, matching the index parameter of ITinter's same-named setters.
        /// </summary>
        void SetMajorUnit(string value, int atLocation);

        void SetMinorUnit(string value, int atLocation);

        void SetSubMinorUnit(string value, int atLocation);

        void SetSubSubMinorUnit(string value, int atLocation);

        void SetColorantName(string value, int atLocation);

        /// <summary>
        /// A separate member from SetCustomerFirstName.
        /// </summary>
        void SetCustomerFirstSetFirstName(string value);

        void SetCustomerLastSetLastName(string value);

        void SetColorantOzAmount(string value, int atLocation);

        /// <summary>
        /// LowColorant handlers receive no arguments, so only the firing itself carries
        /// information.
        /// </summary>
        event _IXRite_MR_TinterEvents_LowColorantEventHandler LowColorant;

        event _IXRite_MR_TinterEvents_DispenserWarningEventHandler DispenserWarning;

        void SetProductLine(string value);

        void SetDatabasePath(string value);

        int MaxNumberOfPigments { get; }

        void SetPath(string value);

        void SetGDataID(string value);

        void SetOverrideCorobUnits(bool value);

        /// <summary>
        /// True means dispense in weight units, as ITinter's SetDispenseByWeight documents; gram
        /// amounts go through SetColorantGramAmount, ounce amounts through SetColorantOzAmount.
        /// </summary>
        void SetDispenseByWeight(bool value);

        void SetColorantGramAmount(string value, int atLocation);
    }
}
