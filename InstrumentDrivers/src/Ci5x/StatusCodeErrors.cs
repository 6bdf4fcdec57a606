/*
 * Turns a back end's hex status code string into a localized error message for the driver's
 * exceptions. Before each lookup it points the shared InstrumentErrors resource culture at the
 * configured culture, if one is set. The code is matched as an exact string: "0x00" yields an
 * empty message, listed codes yield their resource text, and any other code is formatted into the
 * unknown-error template.
 */
using System.Globalization;
using InstrumentDrivers.Properties;

namespace InstrumentDrivers.Ci5x
{
    public class StatusCodeErrors
    {
        /// <summary>
        /// Sets the culture on every call, and InstrumentErrors.Culture is static, so the change
        /// affects all later lookups of these resources, not just this one.
        /// </summary>
        public static string GetMessageForStatusCode (string statusCode)
        {
            if (Settings.Default.CurrentCulture != null)
            {
                InstrumentErrors.Culture = new CultureInfo(Settings.Default.CurrentCulture);
            }
                // String comparison is exact and case-sensitive, so "0x1a" does not match "0x1A"
                // and falls through to the default branch.
                switch (statusCode)
            {
                // Status 0x00 means success, so no message text is produced.
                case "0x00":
                    return "";
                case "0x01":
                    return 
                    InstrumentErrors.INSTRUMENT_ERROR_CI5X_BAD_CMD;
                case "0x02":
                    return InstrumentErrors.INSTRUMENT_ERROR_CI5X_BAD_CMD_ARG;
                case "0x03":
                    return InstrumentErrors.INSTRUMENT_ERROR_CI5X_BAD_CMD_FORMAT; 
                case "0x04":
                    return InstrumentErrors.INSTRUMENT_ERROR_CI5X_OP_TIMEOUT;
                case "0x05":
                    return InstrumentErrors.INSTRUMENT_ERROR_CI5X_OP_PENDING;
                case "0x06":
                    return InstrumentErrors.INSTRUMENT_ERROR_CI5X_OP_WRONG_MODE;
                case "0x07":
                    return InstrumentErrors.INSTRUMENT_ERROR_CI5X_OP_NONE_YET;
                case "0x08":
                    return InstrumentErrors.INSTRUMENT_ERROR_CI5X_OP_WRONG_OPERATION;
                case "0x09":
                    return InstrumentErrors.INSTRUMENT_ERROR_CI5X_OP_INVALID_OPERATION;
                case "0x0B":
                    return InstrumentErrors.INSTRUMENT_ERROR_CI5X_SCP_PACKET_TOO_BIG;
                case "0x0C":
                    return InstrumentErrors.INSTRUMENT_ERROR_CI5X_SCP_PACKET_TOO_SMALL;
                case "0x0D":
                    return InstrumentErrors.INSTRUMENT_ERROR_CI5X_SCP_INVALID_START_BYTE;
                case "0x0E":
                    return InstrumentErrors.INSTRUMENT_ERROR_CI5X_SCP_INVALID_STOP_BYTE;
                case "0x0F":
                    return InstrumentErrors.INSTRUMENT_ERROR_CI5X_SCP_INVALID_PAYLOAD_LEN;
                case "0x18":
                    return InstrumentErrors.INSTRUMENT_ERROR_CI5X_PARAM_BAD_NAME;
                case "0x1A":
                    return InstrumentErrors.INSTRUMENT_ERROR_CI5X_PARAM_BAD_RANGE;
                case "0x3E":
                    return InstrumentErrors.INSTRUMENT_ERROR_CI5X_CLOCK_ERROR;
                case "0x6A":
                    return InstrumentErrors.INSTRUMENT_ERROR_CI5X_TEMP_OUT_OF_RANGE;
                case "0x6B":
                    return InstrumentErrors.INSTRUMENT_ERROR_CI5X_TRIGGER_RELEASED;
                case "0x6C":
                    return InstrumentErrors.INSTRUMENT_ERROR_CI5X_TEMP_DELTA_OUT_OF_RANGE;
                case "0x84":
                    return InstrumentErrors.INSTRUMENT_ERROR_CI5X_CAL_NEEDS_BLACK;
                case "0x85":
                    return InstrumentErrors.INSTRUMENT_ERROR_CI5X_CAL_NEEDS_WHITE;
                case "0x8B":
                    return InstrumentErrors.INSTRUMENT_ERROR_CI5X_CAL_PLAQUE_WRONG_BLACK;
                case "0x8C":
                    return InstrumentErrors.INSTRUMENT_ERROR_CI5X_CAL_PLAQUE_WRONG_WHITE;
                case "0x8D":
                    return InstrumentErrors.INSTRUMENT_ERROR_CI5X_CAL_PLAQUE_DIRTY;
                case "0x8E":
                    return InstrumentErrors.INSTRUMENT_ERROR_CI5X_CAL_EXPIRED;
                // An unlisted code is inserted into the unknown-error template; for example,
                // "0x99" is placed into the resource string's format slot.
                default:
                    return string.Format(InstrumentErrors.INSTRUMENT_ERROR_CI5X_UNKNOWN, statusCode);
            }
        }
    }
}
