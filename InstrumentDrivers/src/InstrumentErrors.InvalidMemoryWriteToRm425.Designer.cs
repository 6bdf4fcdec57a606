namespace InstrumentDrivers {
    using System;
    
    
    internal partial class InstrumentErrors {
        
        /// <summary>
        ///   Looks up a localized string similar to Could not write to memory on the instrument..
        /// </summary>
        internal static string INSTRUMENT_ERROR_INVALID_MEMORY_WRITE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_INVALID_MEMORY_WRITE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lamp has failed and measurements are no longer available..
        /// </summary>
        internal static string INSTRUMENT_ERROR_LAMP_FAILED {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_LAMP_FAILED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The lamp position is invalid, measurements are not available..
        /// </summary>
        internal static string INSTRUMENT_ERROR_LAMP_POSITION_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_LAMP_POSITION_ERROR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lamp is weak and measurements may be inaccurate..
        /// </summary>
        internal static string INSTRUMENT_ERROR_LAMP_WEAK {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_LAMP_WEAK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The measurement set gains operation failed.
        /// </summary>
        internal static string INSTRUMENT_ERROR_MEASUREMENT_SET_GAINS_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_MEASUREMENT_SET_GAINS_ERROR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Memory write failure error..
        /// </summary>
        internal static string INSTRUMENT_ERROR_MEMORY_WRITE_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_MEMORY_WRITE_FAILURE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Measurements are not available without a battery..
        /// </summary>
        internal static string INSTRUMENT_ERROR_NO_BATTERY {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_NO_BATTERY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No existing connection to the instrument is available..
        /// </summary>
        internal static string INSTRUMENT_ERROR_NO_EXISTING_CONNECTION {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_NO_EXISTING_CONNECTION", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parsing the calibration plaque values failed.
        /// </summary>
        internal static string INSTRUMENT_ERROR_PARSE_CALIBRATION_PLAQUE_VALUES_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_PARSE_CALIBRATION_PLAQUE_VALUES_ERROR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parsing the calibration status failed..
        /// </summary>
        internal static string INSTRUMENT_ERROR_PARSE_CALIBRATION_STATUS_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_PARSE_CALIBRATION_STATUS_ERROR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parsing the qualified measurement reflectance result failed.
        /// </summary>
        internal static string INSTRUMENT_ERROR_PARSE_MEASUREMENT_RESULT_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_PARSE_MEASUREMENT_RESULT_ERROR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Access to the path is denied..
        /// </summary>
        internal static string INSTRUMENT_ERROR_PERMISSIONS_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_PERMISSIONS_FAILURE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The measurement was interrupted..
        /// </summary>
        internal static string INSTRUMENT_ERROR_POWER_INTERRUPTION_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_POWER_INTERRUPTION_ERROR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The driver could not determine what instrument it was connected to..
        /// </summary>
        internal static string INSTRUMENT_ERROR_RECONNECT_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RECONNECT_FAILURE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Values were beyond an expected range..
        /// </summary>
        internal static string INSTRUMENT_ERROR_REFLECTANCE_VALUES_EXCEEDED_LIMIT {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_REFLECTANCE_VALUES_EXCEEDED_LIMIT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Could not load the instrument resource file, check file and try again later..
        /// </summary>
        internal static string INSTRUMENT_ERROR_RESOURCE_LOAD_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RESOURCE_LOAD_ERROR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The Abort function call failed.
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_ABORT_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_ABORT_ERROR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Auto determine failed..
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_AUTO_CONNECTION_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_AUTO_CONNECTION_FAILURE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The driver could not determine what instrument it was connected to.  Please check that you are connected to an approved color qualification product. If so, please contact your representative..
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_AUTO_CONNECTION_FAILURE_INVALID_FIRMWARE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_AUTO_CONNECTION_FAILURE_INVALID_FIRMWARE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Bad response was received from the set filter command.
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_BAD_FILTER_RESPONSE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_BAD_FILTER_RESPONSE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The maximum allowed temperature inside the instrument has been reached. Measurements can not be collected. Remove and replace battery to turn the instrument back on. Let the instrument cool off before turning it back on if cutoff was due to temperature..
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_BATTERY_CUTOFF_TEMPERATURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_BATTERY_CUTOFF_TEMPERATURE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Battery is missing or broken and the instrument cannot measure..
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_BATTERY_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_BATTERY_FAILURE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Battery is low, please replace it..
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_BATTERY_LOW {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_BATTERY_LOW", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Calibration values remain unstable after retry..
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_BLACK_CALIBRATION_VALUES_UNSTABLE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_BLACK_CALIBRATION_VALUES_UNSTABLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Calibration memory error..
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_CALIBRATION_MEMORY_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_CALIBRATION_MEMORY_ERROR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Calibration is required..
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_CALIBRATION_REQUIRED {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_CALIBRATION_REQUIRED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Calibration set gain failed..
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_CALIBRATION_SET_GAINS_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_CALIBRATION_SET_GAINS_ERROR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Calibration is recommended..
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_CALIBRATION_SUGGESTED {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_CALIBRATION_SUGGESTED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The calibration values were unstable. The instrument cover must be closed during warmup..
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_CALIBRATION_UNSTABLE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_CALIBRATION_UNSTABLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Communications error..
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_COMMUNICATIONS_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_COMMUNICATIONS_ERROR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Destroy connection failed.
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_DESTROY_CONNECTION_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_DESTROY_CONNECTION_FAILURE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Diagnostics are not supported.
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_DIAGNOSTICS_NOT_SUPPORTED {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_DIAGNOSTICS_NOT_SUPPORTED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Adding an error listener failed..
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_DRIVER_ADD_ERROR_LISTENER_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_DRIVER_ADD_ERROR_LISTENER_FAILURE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Adding a message listener failed..
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_DRIVER_ADD_MESSAGE_RECEIVED_LISTENER_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_DRIVER_ADD_MESSAGE_RECEIVED_LISTENER_FAILURE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The driver calibration status has a failure..
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_DRIVER_CALIBRATION_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_DRIVER_CALIBRATION_FAILURE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Clear instrument errors failed..
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_DRIVER_CLEAR_INSTRUMENT_ERRORS_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_DRIVER_CLEAR_INSTRUMENT_ERRORS_FAILURE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Create auto connection failed.
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_DRIVER_CREATE_AUTO_CONNECTION_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_DRIVER_CREATE_AUTO_CONNECTION_FAILURE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Create connection failed.
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_DRIVER_CREATE_CONNECTION_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_DRIVER_CREATE_CONNECTION_FAILURE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Create connection failed.
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_DRIVER_CREATE_CONNECTION_FAILURE_PORT_BUSY {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_DRIVER_CREATE_CONNECTION_FAILURE_PORT_BUSY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Destroy connection failed.
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_DRIVER_DESTROY_CONNECTION_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_DRIVER_DESTROY_CONNECTION_FAILURE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disconnect failed.
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_DRIVER_DISCONNECT_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_DRIVER_DISCONNECT_FAILURE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The instrument has failed, please contact customer support..
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_DRIVER_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_DRIVER_FAILURE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Getting boot firmware version failed.
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_DRIVER_GET_BOOT_FIRMWARE_VERSION_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_DRIVER_GET_BOOT_FIRMWARE_VERSION_FAILURE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Getting calibration plaque serial number failed..
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_DRIVER_GET_CALIBRATION_PLAQUE_SERIAL_NUMBER_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_DRIVER_GET_CALIBRATION_PLAQUE_SERIAL_NUMBER_FAILURE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Getting calibration plaque values failed..
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_DRIVER_GET_CALIBRATION_PLAQUE_VALUES_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_DRIVER_GET_CALIBRATION_PLAQUE_VALUES_FAILURE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Getting instrument serial number failed.
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_DRIVER_GET_INSTRUMENT_SERIAL_NUMBER_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_DRIVER_GET_INSTRUMENT_SERIAL_NUMBER_FAILURE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Getting main firmware version failed.
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_DRIVER_GET_MAIN_FIRMWARE_VERSION_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_DRIVER_GET_MAIN_FIRMWARE_VERSION_FAILURE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Instrument connection exception.
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_DRIVER_INSTRUMENT_CONNECTION_EXCEPTION {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_DRIVER_INSTRUMENT_CONNECTION_EXCEPTION", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Instrument data formatting exception.
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_DRIVER_INSTRUMENT_DATA_FORMATTING_EXCEPTION {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_DRIVER_INSTRUMENT_DATA_FORMATTING_EXCEPTION", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Instrument send and receive exception.
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_DRIVER_INSTRUMENT_SEND_AND_RECEIVE_EXCEPTION {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_DRIVER_INSTRUMENT_SEND_AND_RECEIVE_EXCEPTION", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Instrument silence timeout.
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_DRIVER_INSTRUMENT_SILENCE_TIMEOUT {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_DRIVER_INSTRUMENT_SILENCE_TIMEOUT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Instrument timeout exception.
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_DRIVER_INSTRUMENT_TIMEOUT_EXCEPTION {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_DRIVER_INSTRUMENT_TIMEOUT_EXCEPTION", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The driver measurement status has a failure..
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_DRIVER_MEASUREMENT_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_DRIVER_MEASUREMENT_FAILURE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Received message NULL or empty..
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_DRIVER_MESSAGE_RECEIVED_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_DRIVER_MESSAGE_RECEIVED_FAILURE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Not supported .
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_DRIVER_NOT_SUPPORTED {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_DRIVER_NOT_SUPPORTED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Port not available .
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_DRIVER_PORT_NOT_AVAILABLE_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_DRIVER_PORT_NOT_AVAILABLE_FAILURE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reconnection connection failed.
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_DRIVER_RECONNECT_CONNECTION_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_DRIVER_RECONNECT_CONNECTION_FAILURE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Removing a message listener failed..
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_DRIVER_REMOVE_MESSAGE_RECEIVED_LISTENER_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_DRIVER_REMOVE_MESSAGE_RECEIVED_LISTENER_FAILURE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A resource load error occurred..
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_DRIVER_RESOURCE_LOAD_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_DRIVER_RESOURCE_LOAD_ERROR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Send asynchronous command.
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_DRIVER_SEND_ASYNC_COMMAND_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_DRIVER_SEND_ASYNC_COMMAND_FAILURE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Calibration wait status failed..
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_DRIVER_WAIT_FOR_CALIBRATION_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_DRIVER_WAIT_FOR_CALIBRATION_FAILURE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Measurment wait status failed..
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_DRIVER_WAIT_FOR_MEASUREMENT_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_DRIVER_WAIT_FOR_MEASUREMENT_FAILURE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Was the measure button released early? Please try again..
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_EARLY_READ_SWITCH_RELEASE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_EARLY_READ_SWITCH_RELEASE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enable operation is required.
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_ENABLE_OPERATION_REQUIRED {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_ENABLE_OPERATION_REQUIRED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Establishing factory test connection failed.
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_FACTORY_TEST_CONNECTION_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_FACTORY_TEST_CONNECTION_ERROR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Establishing factory test lamp inhibit failed.
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_FACTORY_TEST_LAMP_INHIBIT_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_FACTORY_TEST_LAMP_INHIBIT_ERROR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Filter motor error..
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_FILTER_MOTOR_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_FILTER_MOTOR_ERROR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Filter motor failure..
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_FILTER_MOTOR_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_FILTER_MOTOR_FAILURE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Filter position sensor error, measurements not available..
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_FILTER_POSITION_SENSOR_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_FILTER_POSITION_SENSOR_ERROR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to There was an error updating the firmware..
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_FIRMWARE_UPDATE_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_FIRMWARE_UPDATE_ERROR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The instrument is busy..
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_INSTRUMENT_BUSY {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_INSTRUMENT_BUSY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The driver did not receive an expected event within the expected time range..
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_INSTRUMENT_EVENT_TIMEOUT {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_INSTRUMENT_EVENT_TIMEOUT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The instrument is in boot mode, a power cycle is required..
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_INSTRUMENT_IN_BOOT_MODE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_INSTRUMENT_IN_BOOT_MODE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Baudrate unsupported.
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_INVALID_BAUDRATE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_INVALID_BAUDRATE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to False calibration command argument provided.
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_INVALID_COMMAND_ARGUMENT {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_INVALID_COMMAND_ARGUMENT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Could not read the instrument&apos;s memory while attempting to write to it. If problem persists, reset the instrument and try again..
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_INVALID_MEMORY_READ {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_INVALID_MEMORY_READ", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Could not write to memory on the instrument..
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_INVALID_MEMORY_WRITE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_INVALID_MEMORY_WRITE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lamp has failed and measurements are no longer available..
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_LAMP_FAILED {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_LAMP_FAILED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lamp position error, measurements not available..
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_LAMP_POSITION_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_LAMP_POSITION_ERROR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lamp is weak and measurements may be inaccurate..
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_LAMP_WEAK {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_LAMP_WEAK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The measurement set gains operation failed.
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_MEASUREMENT_SET_GAINS_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_MEASUREMENT_SET_GAINS_ERROR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The error reported after writing data to the instrument’s memory indicated a failure..
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_MEMORY_WRITE_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_MEMORY_WRITE_FAILURE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Establish connection to the instrument before using this method.
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_NO_EXISTING_CONNECTION {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_NO_EXISTING_CONNECTION", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parsing the calibration plaque values failed.
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_PARSE_CALIBRATION_PLAQUE_VALUES_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_PARSE_CALIBRATION_PLAQUE_VALUES_ERROR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parsing the calibration status failed.
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_PARSE_CALIBRATION_STATUS_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_PARSE_CALIBRATION_STATUS_ERROR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parsing the qualified measurement reflectance result failed.
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_PARSE_MEASUREMENT_RESULT_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_PARSE_MEASUREMENT_RESULT_ERROR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Access to the path is denied..
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_PERMISSIONS_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_PERMISSIONS_FAILURE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The measurement was interrupted..
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_POWER_INTERRUPTION_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_POWER_INTERRUPTION_ERROR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reconnect failed.
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_RECONNECT_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_RECONNECT_FAILURE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Values were beyond an expected range..
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_REFLECTANCE_VALUES_EXCEEDED_LIMIT {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_REFLECTANCE_VALUES_EXCEEDED_LIMIT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Could not load the instrument resource file, check file and try again later..
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_RESOURCE_LOAD_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_RESOURCE_LOAD_ERROR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sensing cell failure, measurements not available..
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_SENSING_CELL_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_SENSING_CELL_FAILURE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to One of the accepted mror and white values was exceeded..
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_SIGNAL_OFFSETS_EXCEEDED_LIMIT {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_SIGNAL_OFFSETS_EXCEEDED_LIMIT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Instrument is too hot, please allow the instrument to cool down before taking another measurement..
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_TEMPERATURE_HIGH {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_TEMPERATURE_HIGH", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The driver received an unrecognized command response..
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_UNRECOGNIZED_COMMAND {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_UNRECOGNIZED_COMMAND", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The driver received an unrecognized status code..
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_UNRECOGNIZED_STATUS_CODE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_UNRECOGNIZED_STATUS_CODE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Battery is too low, please replace or recharge it..
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_VOLTAGE_LOW {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_VOLTAGE_LOW", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to White calibration failed..
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM400_WHITE_CALIBRATION_FAILED {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM400_WHITE_CALIBRATION_FAILED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Abort failed.
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM425_ABORT_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_ABORT_ERROR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Auto create connection failed, check device and try again..
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM425_AUTO_CONNECTION_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_AUTO_CONNECTION_FAILURE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No valid RM400/RM425 instrument found..
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM425_AUTO_CONNECTION_FAILURE_INVALID_FIRMWARE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_AUTO_CONNECTION_FAILURE_INVALID_FIRMWARE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Did not receive acknowledge to filter position command..
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM425_BAD_FILTER_RESPONSE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_BAD_FILTER_RESPONSE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The maximum allowed temperature inside the instrument has been reached. Measurements can not be collected. Remove and replace battery to turn the instrument back on. Let the instrument cool off before turning it back on if cutoff was due to temperature..
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM425_BATTERY_CUTOFF_TEMPERATURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_BATTERY_CUTOFF_TEMPERATURE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Battery is missing or broken and the instrument cannot measure..
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM425_BATTERY_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_BATTERY_FAILURE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Battery is low, please replace it..
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM425_BATTERY_LOW {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_BATTERY_LOW", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Black calibration failed.
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM425_BLACK_CALIBRATION_FAILED {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_BLACK_CALIBRATION_FAILED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Black calibration values were too high at retry.
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM425_BLACK_CALIBRATION_VALUES_TOO_HIGH {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_BLACK_CALIBRATION_VALUES_TOO_HIGH", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Black calibration values were unstable after warmup attempts..
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM425_BLACK_CALIBRATION_VALUES_UNSTABLE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_BLACK_CALIBRATION_VALUES_UNSTABLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Calibration memory error..
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM425_CALIBRATION_MEMORY_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_CALIBRATION_MEMORY_ERROR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Calibration is required..
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM425_CALIBRATION_REQUIRED {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_CALIBRATION_REQUIRED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Calibration set gain failed..
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM425_CALIBRATION_SET_GAINS_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_CALIBRATION_SET_GAINS_ERROR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Calibration is recommended..
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM425_CALIBRATION_SUGGESTED {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_CALIBRATION_SUGGESTED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Calibration is unstable..
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM425_CALIBRATION_UNSTABLE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_CALIBRATION_UNSTABLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Communications exception..
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM425_COMMUNICATIONS_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_COMMUNICATIONS_ERROR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Destroy connection failed.
        /// </summary>
        internal static string INSTRUMENT_ERROR_RM425_DESTROY_CONNECTION_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_DESTROY_CONNECTION_FAILURE", resourceCulture);
            }
        }
    }
}
