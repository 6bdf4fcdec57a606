namespace InstrumentDrivers {
    internal partial class InstrumentErrors {
        
        /// <summary>
        ///   No existing Connection to an instrument
        /// </summary>
        internal static string INSTRUMENT_ERROR_VS205_NO_EXISTING_CONNECTION {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_VS205_NO_EXISTING_CONNECTION", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Calibration plaque values could not be parsed.
        /// </summary>
        internal static string INSTRUMENT_ERROR_VS205_PARSE_CALIBRATION_PLAQUE_VALUES_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_VS205_PARSE_CALIBRATION_PLAQUE_VALUES_ERROR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Calibration status could not be parsed.
        /// </summary>
        internal static string INSTRUMENT_ERROR_VS205_PARSE_CALIBRATION_STATUS_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_VS205_PARSE_CALIBRATION_STATUS_ERROR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Measurement results could not be parsed.
        /// </summary>
        internal static string INSTRUMENT_ERROR_VS205_PARSE_MEASUREMENT_RESULT_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_VS205_PARSE_MEASUREMENT_RESULT_ERROR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Write Access Permission to FW File Folder is required
        /// </summary>
        internal static string INSTRUMENT_ERROR_VS205_PERMISSIONS_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_VS205_PERMISSIONS_FAILURE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Connection to instrument was lost.
        /// </summary>
        internal static string INSTRUMENT_ERROR_VS205_POWER_INTERRUPTION_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_VS205_POWER_INTERRUPTION_ERROR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Disconnected before successfully reconnecting
        /// </summary>
        internal static string INSTRUMENT_ERROR_VS205_RECONNECT_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_VS205_RECONNECT_FAILURE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Error loading application resources
        /// </summary>
        internal static string INSTRUMENT_ERROR_VS205_RESOURCE_LOAD_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_VS205_RESOURCE_LOAD_ERROR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   The instrument does not recognize the issued command.
        /// </summary>
        internal static string INSTRUMENT_ERROR_VS205_UNRECOGNIZED_COMMAND {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_VS205_UNRECOGNIZED_COMMAND", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Instrument returned unrecognized status code.
        /// </summary>
        internal static string INSTRUMENT_ERROR_VS205_UNRECOGNIZED_STATUS_CODE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_VS205_UNRECOGNIZED_STATUS_CODE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Calibration of white cal tile has failed.
        /// </summary>
        internal static string INSTRUMENT_ERROR_VS205_WHITE_CALIBRATION_FAILED {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_VS205_WHITE_CALIBRATION_FAILED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   VS205 is uncalibrated.  White calibration has failed.
        /// </summary>
        internal static string INSTRUMENT_ERROR_WHITE_CALIBRATION_FAILED {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_WHITE_CALIBRATION_FAILED", resourceCulture);
            }
        }
    }
}
