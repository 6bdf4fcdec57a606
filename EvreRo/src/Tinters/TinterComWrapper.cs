/*
 * Adapts a COM tinter object to the ITinterComWrapper interface. Almost every member is a one-line
 * pass-through: setters hand a string, sometimes with a position index, to the matching COM set
 * method, and events attach handlers directly to the COM object's events. Tint is the one method
 * with logic: it runs the tint call, treats a result of 99 as failure and otherwise returns the
 * result code. MaxNumberOfPigments is a fixed value, not read from the tinter.
 */
using MR_TINTERLib;
using System;

namespace EvreRo.Tinters
{
    public class TinterComWrapper : ITinterComWrapper
    {
        /// <summary>
        /// Used only by Tint, to log a failed tint.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(TinterComWrapper));

        /// <summary>
        /// The COM object supplied by the caller; this class neither creates nor releases it.
        /// </summary>
        private readonly XRite_MR_Tinter _tinter;

        public TinterComWrapper(XRite_MR_Tinter tinter)
        {
            _tinter = tinter;
        }

        public string GetSupportedTinters()
        {
            return _tinter.GetSupportedTinters();
        }

        public void SetFileName(string fileName)
        {
            _tinter.setFileName(fileName);
        }

        public void SetTinterName(string value)
        {
            _tinter.setTinterName(value);
        }

        public int Tint()
        {
            // Starts at 1, and WombatTint may overwrite it through the ref parameter; if the call
            // ends in an AccessViolationException, whatever value it holds at that point is
            // returned.
            var tintResult = 1;
            try
            {
                _tinter.WombatTint(ref tintResult);
                // A result of 99 is logged and turned into a plain Exception. The catch below
                // handles only AccessViolationException, so this exception reaches the caller and
                // no code is returned.
                if (tintResult == 99)
                {
                    Log.Error("Tinting not successful.");
                    throw new Exception();
                }
            }
            catch (AccessViolationException ex)
            {
                // An access violation from the COM call is only written to the console, not to the
                // log, and the method still returns tintResult.
                Console.WriteLine(ex);
            }

            return tintResult;
        }

        public void BringDispenserSoftwareToTop(string application)
        {
            _tinter.BringWindowToTopWombat(application);
        }

        public void BringDispenserSoftwareToTop()
        {
            // Same COM call as the overload above, with a null application argument.
            _tinter.BringWindowToTopWombat(null);
        }

        /// <summary>
        /// SetDE and SetStrDe1 both call setStrDE1, so either one sets the same value.
        /// </summary>
        public void SetDE(string value)
        {
            _tinter.setStrDE1(value);
        }

        public int Purge_Clariant()
        {
            return _tinter.Purge_Clariant();
        }

        public int Mix_Clariant()
        {
            return _tinter.Mix_Clariant();
        }

        public void CancelEvent()
        {
            _tinter.CancelEvent();
        }

        public void Continue()
        {
            _tinter.Continue();
        }

        public void Pause(int lTimeout)
        {
            _tinter.Pause(lTimeout);
        }

        /// <summary>
        /// The COM result is returned untyped, so callers must know its runtime shape.
        /// </summary>
        public object GetLowColorantsClariant()
        {
            return _tinter.GetLowColorantsClariant();
        }

        /// <summary>
        /// The object is passed straight to the COM method without conversion.
        /// </summary>
        public void SetColorantsOutOfStock(object pOutOfStock)
        {
            _tinter.SetColorantsOutOfStock(pOutOfStock);
        }

        public void ClosePort()
        {
            _tinter.ClosePort();
        }

        public string GetSupportedTinterBrandsAsString()
        {
            return _tinter.GetSupportedTinterBrandsAsString();
        }

        public void TrackDispense(object pDispXml)
        {
            _tinter.TrackDispense(pDispXml);
        }

        public void LogErrorText(string message)
        {
            _tinter.LogErrorText(message);
        }

        public void SetTinterNumber(string tinterNo)
        {
            _tinter.setTinterNumber(tinterNo);
        }

        public void SetFilePath(string value)
        {
            _tinter.setFilePath(value);
        }

        public void SetColorTrackerMode(string value)
        {
            _tinter.setColorTrackerMode(value);
        }

        public void SetPort(string value)
        {
            _tinter.setPort(value);
        }

        public void SetBaseID(string value)
        {
            _tinter.setBaseID(value);
        }

        /// <summary>
        /// Calls setTinterNum, a different COM method from the setTinterNumber used by
        /// SetTinterNumber.
        /// </summary>
        public void SetTinterNum(string value)
        {
            _tinter.setTinterNum(value);
        }

        public void SetProduct0(string value)
        {
            _tinter.setProduct0(value);
        }

        public void SetProduct1(string value)
        {
            _tinter.setProduct1(value);
        }

        public void SetProduct2(string value)
        {
            _tinter.setProduct2(value);
        }

        public void SetFormulaName(string value)
        {
            _tinter.setFormulaName(value);
        }

        public void SetFormulaNumber(string value)
        {
            _tinter.setFormulaNumber(value);
        }

        public void SetPaintSource(string value)
        {
            _tinter.setPaintSource(value);
        }

        public void SetColorSource(string value)
        {
            _tinter.setColorSource(value);
        }

        public void SetTransactionId(string value)
        {
            _tinter.setTransactionID(value);
        }

        public void SetDisplayDataMode(string value)
        {
            _tinter.setDisplayDataMode(value);
        }

        public void SetStrDe1(string value)
        {
            _tinter.setStrDE1(value);
        }

        public void SetCanVolume(string value)
        {
            _tinter.setCanVolume(value);
        }

        public void SetCanCount(string value)
        {
            _tinter.setCanCount(value);
        }

        public void SetCanSize(string value)
        {
            _tinter.setCanSize(value);
        }

        public void SetBaseName(string value)
        {
            _tinter.setBaseName(value);
        }

        /// <summary>
        /// SetBaseID and SetBaseId both forward to setBaseID.
        /// </summary>
        public void SetBaseId(string value)
        {
            _tinter.setBaseID(value);
        }

        public void SetBarcode(string value)
        {
            _tinter.setBarcode(value);
        }

        public void SetFormulaCode(string value)
        {
            _tinter.setFormulaCode(value);
        }

        public void SetFormulaToDispenser(string value)
        {
            _tinter.setFormulaToDispenser(value);
        }

        public void SetConfigMajor(string value)
        {
            _tinter.setConfigMajor(value);
        }

        public void SetConfigMinor(string value)
        {
            _tinter.setConfigMinor(value);
        }

        public void SetConfigSubMinor(string value)
        {
            _tinter.setConfigSubMinor(value);
        }

        public void SetConfigSubSubMinor(string value)
        {
            _tinter.setConfigSubSubMinor(value);
        }

        public void SetMajorTitle(string value)
        {
            _tinter.setMajorTitle(value);
        }

        public void SetCustomerFirstName(string value)
        {
            _tinter.setCustomerFirstName(value);
        }

        public void SetCustomerLastName(string value)
        {
            _tinter.setCustomerLastName(value);
        }

        public void SetRgb(string value)
        {
            _tinter.setRgb(value);
        }

        public void SetEffectiveShotSize(string value)
        {
            _tinter.setEffectiveShotSize(value);
        }

        /// <summary>
        /// The atLocation argument is passed unchanged, so the COM object decides how positions are
        /// numbered and which are valid; the other location-taking setters below work the same way.
        /// </summary>
        public void SetMajorUnit(string value, int atLocation)
        {
            _tinter.setMajorUnit(value, atLocation);
        }

        public void SetMinorUnit(string value, int atLocation)
        {
            _tinter.setMinorUnit(value, atLocation);
        }

        public void SetSubMinorUnit(string value, int atLocation)
        {
            _tinter.setSubMinorUnit(value, atLocation);
        }

        public void SetSubSubMinorUnit(string value, int atLocation)
        {
            _tinter.setSubSubMinorUnit(value, atLocation);
        }

        public void SetColorantName(string value, int atLocation)
        {
            _tinter.setColorantName(value, atLocation);
        }

        /// <summary>
        /// Same call as SetCustomerFirstName; the next method likewise repeats SetCustomerLastName.
        /// </summary>
        public void SetCustomerFirstSetFirstName(string value)
        {
            _tinter.setCustomerFirstName(value);
        }

        public void SetCustomerLastSetLastName(string value)
        {
            _tinter.setCustomerLastName(value);
        }

        public void SetColorantOzAmount(string value, int atLocation)
        {
            _tinter.setColorantOzAmount(value, atLocation);
        }

        /// <summary>
        /// Handlers attach directly to the COM object's event, so they are raised by it and must be
        /// removed with an equal delegate.
        /// </summary>
        public event _IXRite_MR_TinterEvents_LowColorantEventHandler LowColorant
        {
            add => _tinter.LowColorant += value;
            remove => _tinter.LowColorant -= value;
        }

        public event _IXRite_MR_TinterEvents_DispenserWarningEventHandler DispenserWarning
        {
            add => _tinter.DispenserWarning += value;
            remove => _tinter.DispenserWarning -= value;
        }

        public void SetProductLine(string value)
        {
            _tinter.setProductLine(value);
        }

        public void SetDatabasePath(string value)
        {
            _tinter.setDatabasePath(value);
        }

        /// <summary>
        /// Fixed at 10 in this class rather than queried from the tinter.
        /// </summary>
        public int MaxNumberOfPigments => 10;

        public void SetPath(string value)
        {
            _tinter.setPath(value);
        }

        public void SetGDataID(string value)
        {
            _tinter.setGDataID(value);
        }

        public void SetOverrideCorobUnits(bool value)
        {
            // The COM method takes an integer flag, so true becomes 1 and false becomes 0.
            _tinter.setOverrideCorobUnits(value ? 1 : 0);
        }

        public void SetDispenseByWeight(bool value)
        {
            // Same true-to-1, false-to-0 conversion as SetOverrideCorobUnits.
            _tinter.setDispenseByWeight(value ? 1 : 0);
        }

        /// <summary>
        /// Like SetColorantOzAmount, this passes the amount as text together with its position
        /// index.
        /// </summary>
        public void SetColorantGramAmount(string value, int atLocation)
        {
            _tinter.setColorantGramAmount(value, atLocation);
        }
    }
}
