/*
 * Extension helpers that turn instrument failures and enums into what the driver layer needs: a
 * user-facing message, an error number string, an auto-sheen capability flag and a ColorLib
 * geometry. The message helper looks up the raw exception message in InstrumentDriverManager's
 * error table. The error-number helper reads SOAP fault detail or an inner exception. The two enum
 * helpers are fixed mappings with a fallback.
 */
using System;
using System.Web.Services.Protocols;
using ColorLibWrapper.ColorSpace;
using InstrumentDrivers.Measurement;
using SoldaTix.Utility;

namespace InstrumentDrivers.Utility
{
    public static class Extensions
    {
        public static string GetInstrumentDriverMessage(this Exception exception)
        {
            // A null or empty message skips the lookup and is returned as is. A message with no
            // table entry is also returned unchanged.
            if (!string.IsNullOrEmpty(exception.Message) && InstrumentDriverManager.HasErrorMessageForInstrumentError(exception.Message))
            {
                return InstrumentDriverManager.GetErrorMessageForInstrumentError(exception.Message);
            }

            return exception.Message;
        }

        /// <summary>
        /// Always yields a string and falls back to "0x00" when nothing usable is found. A
        /// SoapException is checked first, so its inner exception is never consulted. Otherwise, an
        /// inner message like "0x2A timeout" is returned whole, while "timeout" gives "0x00". A
        /// null Detail throws inside the try and ends in the catch, which also returns "0x00".
        /// </summary>
        public static string GetInstrumentErrorNumber(this Exception exception)
        {
            try
            {
                var soapException = exception as SoapException;
                if (soapException != null)
                {
                    return !string.IsNullOrEmpty(soapException.Detail.InnerText)
                               ? soapException.Detail.InnerText
                               : "0x00";
                }

                if (exception.InnerException != null && !StringUtils.IsEmpty(exception.InnerException.Message))
                {
                    return exception.InnerException.Message.StartsWith("0x")
                               ? exception.InnerException.Message
                               : "0x00";
                }

                return "0x00";
            }
            catch (Exception)
            {
                return "0x00";
            }
        }

        public static bool SupportsAutoSheen(this InstrumentType instrumentType)
        {
            // Exactly these five instrument types report auto-sheen support; every other
            // InstrumentType value returns false.
            if (instrumentType == InstrumentType.VS205 ||
                instrumentType == InstrumentType.Ci4x00 ||
                instrumentType == InstrumentType.Ci6x ||
                instrumentType == InstrumentType.SP6x ||
                instrumentType == InstrumentType.VS3100)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Included maps to GeometrySphereIncluded; Zero45, and anything unlisted, falls through to Geometry045.
        /// </summary>
        public static EGeometry ToEGeometry(this SpectralGeometry spectralGeometry)
        {
            // ColorgenIncluded maps to GeometrySphereColorgen, whose name carries no Included
            // suffix.
            if (spectralGeometry == SpectralGeometry.Excluded)
            {
                return EGeometry.GeometrySphereExcluded;
            }

            if (spectralGeometry == SpectralGeometry.Included)
            {
                return EGeometry.GeometrySphereIncluded;
            }

            if (spectralGeometry == SpectralGeometry.ColorgenExcluded)
            {
                return EGeometry.GeometrySphereColorgenExcluded;
            }

            if (spectralGeometry == SpectralGeometry.ColorgenIncluded)
            {
                return EGeometry.GeometrySphereColorgen;
            }

            return EGeometry.Geometry045;
        }
    }
}
