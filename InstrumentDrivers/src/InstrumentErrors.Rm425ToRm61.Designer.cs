namespace InstrumentDrivers {
    internal partial class InstrumentErrors {
        
        internal static string INSTRUMENT_ERROR_RM425_DIAGNOSTICS_NOT_SUPPORTED {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_DIAGNOSTICS_NOT_SUPPORTED", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM425_DRIVER_ADD_ERROR_LISTENER_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_DRIVER_ADD_ERROR_LISTENER_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM425_DRIVER_ADD_MESSAGE_RECEIVED_LISTENER_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_DRIVER_ADD_MESSAGE_RECEIVED_LISTENER_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM425_DRIVER_CALIBRATION_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_DRIVER_CALIBRATION_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM425_DRIVER_CLEAR_INSTRUMENT_ERRORS_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_DRIVER_CLEAR_INSTRUMENT_ERRORS_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM425_DRIVER_CREATE_AUTO_CONNECTION_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_DRIVER_CREATE_AUTO_CONNECTION_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM425_DRIVER_CREATE_CONNECTION_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_DRIVER_CREATE_CONNECTION_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM425_DRIVER_CREATE_CONNECTION_FAILURE_PORT_BUSY {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_DRIVER_CREATE_CONNECTION_FAILURE_PORT_BUSY", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM425_DRIVER_DESTROY_CONNECTION_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_DRIVER_DESTROY_CONNECTION_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM425_DRIVER_DISCONNECT_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_DRIVER_DISCONNECT_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM425_DRIVER_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_DRIVER_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM425_DRIVER_GET_BOOT_FIRMWARE_VERSION_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_DRIVER_GET_BOOT_FIRMWARE_VERSION_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM425_DRIVER_GET_CALIBRATION_PLAQUE_SERIAL_NUMBER_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_DRIVER_GET_CALIBRATION_PLAQUE_SERIAL_NUMBER_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM425_DRIVER_GET_CALIBRATION_PLAQUE_VALUES_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_DRIVER_GET_CALIBRATION_PLAQUE_VALUES_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM425_DRIVER_GET_INSTRUMENT_SERIAL_NUMBER_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_DRIVER_GET_INSTRUMENT_SERIAL_NUMBER_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM425_DRIVER_GET_MAIN_FIRMWARE_VERSION_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_DRIVER_GET_MAIN_FIRMWARE_VERSION_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM425_DRIVER_INSTRUMENT_CONNECTION_EXCEPTION {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_DRIVER_INSTRUMENT_CONNECTION_EXCEPTION", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM425_DRIVER_INSTRUMENT_DATA_FORMATTING_EXCEPTION {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_DRIVER_INSTRUMENT_DATA_FORMATTING_EXCEPTION", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM425_DRIVER_INSTRUMENT_SEND_AND_RECEIVE_EXCEPTION {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_DRIVER_INSTRUMENT_SEND_AND_RECEIVE_EXCEPTION", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM425_DRIVER_INSTRUMENT_SILENCE_TIMEOUT {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_DRIVER_INSTRUMENT_SILENCE_TIMEOUT", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM425_DRIVER_INSTRUMENT_TIMEOUT_EXCEPTION {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_DRIVER_INSTRUMENT_TIMEOUT_EXCEPTION", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM425_DRIVER_MEASUREMENT_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_DRIVER_MEASUREMENT_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM425_DRIVER_MESSAGE_RECEIVED_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_DRIVER_MESSAGE_RECEIVED_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM425_DRIVER_NOT_SUPPORTED {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_DRIVER_NOT_SUPPORTED", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM425_DRIVER_PORT_NOT_AVAILABLE_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_DRIVER_PORT_NOT_AVAILABLE_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM425_DRIVER_RECONNECT_CONNECTION_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_DRIVER_RECONNECT_CONNECTION_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM425_DRIVER_REMOVE_MESSAGE_RECEIVED_LISTENER_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_DRIVER_REMOVE_MESSAGE_RECEIVED_LISTENER_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM425_DRIVER_RESOURCE_LOAD_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_DRIVER_RESOURCE_LOAD_ERROR", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM425_DRIVER_SEND_ASYNC_COMMAND_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_DRIVER_SEND_ASYNC_COMMAND_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM425_DRIVER_WAIT_FOR_CALIBRATION_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_DRIVER_WAIT_FOR_CALIBRATION_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM425_DRIVER_WAIT_FOR_MEASUREMENT_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_DRIVER_WAIT_FOR_MEASUREMENT_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM425_EARLY_READ_SWITCH_RELEASE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_EARLY_READ_SWITCH_RELEASE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM425_ENABLE_OPERATION_REQUIRED {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_ENABLE_OPERATION_REQUIRED", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM425_FACTORY_TEST_CONNECTION_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_FACTORY_TEST_CONNECTION_ERROR", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM425_FACTORY_TEST_LAMP_INHIBIT_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_FACTORY_TEST_LAMP_INHIBIT_ERROR", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM425_FILTER_MOTOR_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_FILTER_MOTOR_ERROR", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM425_FILTER_MOTOR_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_FILTER_MOTOR_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM425_FILTER_POSITION_SENSOR_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_FILTER_POSITION_SENSOR_ERROR", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM425_FIRMWARE_UPDATE_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_FIRMWARE_UPDATE_ERROR", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM425_INSTRUMENT_BUSY {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_INSTRUMENT_BUSY", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM425_INSTRUMENT_EVENT_TIMEOUT {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_INSTRUMENT_EVENT_TIMEOUT", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM425_INSTRUMENT_IN_BOOT_MODE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_INSTRUMENT_IN_BOOT_MODE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM425_INVALID_BAUDRATE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_INVALID_BAUDRATE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM425_INVALID_COMMAND_ARGUMENT {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_INVALID_COMMAND_ARGUMENT", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM425_INVALID_MEMORY_READ {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_INVALID_MEMORY_READ", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM425_INVALID_MEMORY_WRITE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_INVALID_MEMORY_WRITE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM425_LAMP_FAILED {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_LAMP_FAILED", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM425_LAMP_POSITION_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_LAMP_POSITION_ERROR", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM425_LAMP_WEAK {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_LAMP_WEAK", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM425_MEASUREMENT_SET_GAINS_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_MEASUREMENT_SET_GAINS_ERROR", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM425_MEMORY_WRITE_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_MEMORY_WRITE_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM425_NO_BATTERY {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_NO_BATTERY", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM425_NO_EXISTING_CONNECTION {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_NO_EXISTING_CONNECTION", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM425_PARSE_CALIBRATION_PLAQUE_VALUES_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_PARSE_CALIBRATION_PLAQUE_VALUES_ERROR", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM425_PARSE_CALIBRATION_STATUS_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_PARSE_CALIBRATION_STATUS_ERROR", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM425_PARSE_MEASUREMENT_RESULT_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_PARSE_MEASUREMENT_RESULT_ERROR", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM425_PERMISSIONS_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_PERMISSIONS_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM425_POWER_INTERRUPTION_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_POWER_INTERRUPTION_ERROR", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM425_RECONNECT_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_RECONNECT_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM425_REFLECTANCE_VALUES_EXCEEDED_LIMIT {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_REFLECTANCE_VALUES_EXCEEDED_LIMIT", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM425_RESOURCE_LOAD_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_RESOURCE_LOAD_ERROR", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM425_SENSING_CELL_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_SENSING_CELL_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM425_SIGNAL_OFFSETS_EXCEEDED_LIMIT {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_SIGNAL_OFFSETS_EXCEEDED_LIMIT", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM425_TEMPERATURE_HIGH {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_TEMPERATURE_HIGH", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM425_UNRECOGNIZED_COMMAND {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_UNRECOGNIZED_COMMAND", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM425_UNRECOGNIZED_STATUS_CODE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_UNRECOGNIZED_STATUS_CODE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM425_VOLTAGE_LOW {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_VOLTAGE_LOW", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM425_WHITE_CALIBRATION_FAILED {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM425_WHITE_CALIBRATION_FAILED", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM61_ABORT_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM61_ABORT_ERROR", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM61_AUTO_CONNECTION_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM61_AUTO_CONNECTION_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM61_AUTO_CONNECTION_FAILURE_INVALID_FIRMWARE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM61_AUTO_CONNECTION_FAILURE_INVALID_FIRMWARE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM61_BAD_FILTER_RESPONSE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM61_BAD_FILTER_RESPONSE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM61_BATTERY_CUTOFF_TEMPERATURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM61_BATTERY_CUTOFF_TEMPERATURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM61_BATTERY_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM61_BATTERY_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM61_BATTERY_LOW {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM61_BATTERY_LOW", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM61_BLACK_CALIBRATION_FAILED {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM61_BLACK_CALIBRATION_FAILED", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM61_BLACK_CALIBRATION_VALUES_TOO_HIGH {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM61_BLACK_CALIBRATION_VALUES_TOO_HIGH", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM61_BLACK_CALIBRATION_VALUES_UNSTABLE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM61_BLACK_CALIBRATION_VALUES_UNSTABLE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM61_CALIBRATION_MEMORY_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM61_CALIBRATION_MEMORY_ERROR", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM61_CALIBRATION_REQUIRED {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM61_CALIBRATION_REQUIRED", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM61_CALIBRATION_SET_GAINS_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM61_CALIBRATION_SET_GAINS_ERROR", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM61_CALIBRATION_SUGGESTED {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM61_CALIBRATION_SUGGESTED", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM61_CALIBRATION_UNSTABLE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM61_CALIBRATION_UNSTABLE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM61_COMMUNICATIONS_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM61_COMMUNICATIONS_ERROR", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM61_DESTROY_CONNECTION_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM61_DESTROY_CONNECTION_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM61_DIAGNOSTICS_NOT_SUPPORTED {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM61_DIAGNOSTICS_NOT_SUPPORTED", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM61_DRIVER_ADD_ERROR_LISTENER_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM61_DRIVER_ADD_ERROR_LISTENER_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM61_DRIVER_ADD_MESSAGE_RECEIVED_LISTENER_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM61_DRIVER_ADD_MESSAGE_RECEIVED_LISTENER_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM61_DRIVER_CALIBRATION_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM61_DRIVER_CALIBRATION_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM61_DRIVER_CLEAR_INSTRUMENT_ERRORS_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM61_DRIVER_CLEAR_INSTRUMENT_ERRORS_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM61_DRIVER_CREATE_AUTO_CONNECTION_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM61_DRIVER_CREATE_AUTO_CONNECTION_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM61_DRIVER_CREATE_CONNECTION_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM61_DRIVER_CREATE_CONNECTION_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM61_DRIVER_CREATE_CONNECTION_FAILURE_PORT_BUSY {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM61_DRIVER_CREATE_CONNECTION_FAILURE_PORT_BUSY", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM61_DRIVER_DESTROY_CONNECTION_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM61_DRIVER_DESTROY_CONNECTION_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM61_DRIVER_DISCONNECT_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM61_DRIVER_DISCONNECT_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM61_DRIVER_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM61_DRIVER_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM61_DRIVER_GET_BOOT_FIRMWARE_VERSION_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM61_DRIVER_GET_BOOT_FIRMWARE_VERSION_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM61_DRIVER_GET_CALIBRATION_PLAQUE_SERIAL_NUMBER_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM61_DRIVER_GET_CALIBRATION_PLAQUE_SERIAL_NUMBER_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM61_DRIVER_GET_CALIBRATION_PLAQUE_VALUES_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM61_DRIVER_GET_CALIBRATION_PLAQUE_VALUES_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM61_DRIVER_GET_INSTRUMENT_SERIAL_NUMBER_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM61_DRIVER_GET_INSTRUMENT_SERIAL_NUMBER_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM61_DRIVER_GET_MAIN_FIRMWARE_VERSION_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM61_DRIVER_GET_MAIN_FIRMWARE_VERSION_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM61_DRIVER_INSTRUMENT_CONNECTION_EXCEPTION {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM61_DRIVER_INSTRUMENT_CONNECTION_EXCEPTION", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM61_DRIVER_INSTRUMENT_DATA_FORMATTING_EXCEPTION {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM61_DRIVER_INSTRUMENT_DATA_FORMATTING_EXCEPTION", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM61_DRIVER_INSTRUMENT_SEND_AND_RECEIVE_EXCEPTION {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM61_DRIVER_INSTRUMENT_SEND_AND_RECEIVE_EXCEPTION", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM61_DRIVER_INSTRUMENT_SILENCE_TIMEOUT {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM61_DRIVER_INSTRUMENT_SILENCE_TIMEOUT", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM61_DRIVER_INSTRUMENT_TIMEOUT_EXCEPTION {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM61_DRIVER_INSTRUMENT_TIMEOUT_EXCEPTION", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM61_DRIVER_MEASUREMENT_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM61_DRIVER_MEASUREMENT_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM61_DRIVER_MESSAGE_RECEIVED_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM61_DRIVER_MESSAGE_RECEIVED_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_RM61_DRIVER_NOT_SUPPORTED {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_RM61_DRIVER_NOT_SUPPORTED", resourceCulture);
            }
        }
    }
}
