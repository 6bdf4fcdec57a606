#pragma warning disable 1591

namespace InstrumentDrivers {
    internal partial class InstrumentErrors {
        
        internal static string INSTRUMENT_ERROR_CFS57_DRIVER_SEND_ASYNC_COMMAND_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CFS57_DRIVER_SEND_ASYNC_COMMAND_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CFS57_DRIVER_WAIT_FOR_CALIBRATION_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CFS57_DRIVER_WAIT_FOR_CALIBRATION_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CFS57_DRIVER_WAIT_FOR_MEASUREMENT_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CFS57_DRIVER_WAIT_FOR_MEASUREMENT_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CFS57_ENABLE_OPERATION_REQUIRED {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CFS57_ENABLE_OPERATION_REQUIRED", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CFS57_FACTORY_TEST_CONNECTION_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CFS57_FACTORY_TEST_CONNECTION_ERROR", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CFS57_FACTORY_TEST_LAMP_INHIBIT_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CFS57_FACTORY_TEST_LAMP_INHIBIT_ERROR", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CFS57_FILTER_MOTOR_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CFS57_FILTER_MOTOR_ERROR", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CFS57_FILTER_MOTOR_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CFS57_FILTER_MOTOR_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CFS57_FILTER_POSITION_SENSOR_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CFS57_FILTER_POSITION_SENSOR_ERROR", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CFS57_FIRMWARE_UPDATE_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CFS57_FIRMWARE_UPDATE_ERROR", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CFS57_GRAY_CALIBRATION_FAILED {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CFS57_GRAY_CALIBRATION_FAILED", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CFS57_INSTRUMENT_BUSY {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CFS57_INSTRUMENT_BUSY", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CFS57_INSTRUMENT_EVENT_TIMEOUT {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CFS57_INSTRUMENT_EVENT_TIMEOUT", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CFS57_INSTRUMENT_IN_BOOT_MODE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CFS57_INSTRUMENT_IN_BOOT_MODE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CFS57_INVALID_BAUDRATE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CFS57_INVALID_BAUDRATE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CFS57_INVALID_COMMAND_ARGUMENT {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CFS57_INVALID_COMMAND_ARGUMENT", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CFS57_INVALID_MEMORY_READ {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CFS57_INVALID_MEMORY_READ", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CFS57_INVALID_MEMORY_WRITE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CFS57_INVALID_MEMORY_WRITE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CFS57_LAMP_FAILED {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CFS57_LAMP_FAILED", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CFS57_LAMP_POSITION_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CFS57_LAMP_POSITION_ERROR", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CFS57_LAMP_WEAK {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CFS57_LAMP_WEAK", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CFS57_MEASUREMENT_SET_GAINS_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CFS57_MEASUREMENT_SET_GAINS_ERROR", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CFS57_MEMORY_WRITE_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CFS57_MEMORY_WRITE_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CFS57_NO_EXISTING_CONNECTION {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CFS57_NO_EXISTING_CONNECTION", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CFS57_PARSE_CALIBRATION_PLAQUE_VALUES_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CFS57_PARSE_CALIBRATION_PLAQUE_VALUES_ERROR", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CFS57_PARSE_CALIBRATION_STATUS_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CFS57_PARSE_CALIBRATION_STATUS_ERROR", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CFS57_PARSE_MEASUREMENT_RESULT_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CFS57_PARSE_MEASUREMENT_RESULT_ERROR", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CFS57_PERMISSIONS_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CFS57_PERMISSIONS_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CFS57_POWER_INTERRUPTION_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CFS57_POWER_INTERRUPTION_ERROR", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CFS57_RECONNECT_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CFS57_RECONNECT_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CFS57_REFLECTANCE_VALUES_EXCEEDED_LIMIT {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CFS57_REFLECTANCE_VALUES_EXCEEDED_LIMIT", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CFS57_RESOURCE_LOAD_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CFS57_RESOURCE_LOAD_ERROR", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CFS57_SENSING_CELL_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CFS57_SENSING_CELL_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CFS57_SIGNAL_OFFSETS_EXCEEDED_LIMIT {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CFS57_SIGNAL_OFFSETS_EXCEEDED_LIMIT", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CFS57_TEMPERATURE_HIGH {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CFS57_TEMPERATURE_HIGH", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CFS57_UNRECOGNIZED_COMMAND {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CFS57_UNRECOGNIZED_COMMAND", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CFS57_UNRECOGNIZED_STATUS_CODE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CFS57_UNRECOGNIZED_STATUS_CODE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CFS57_VOLTAGE_LOW {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CFS57_VOLTAGE_LOW", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CFS57_WHITE_CALIBRATION_FAILED {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CFS57_WHITE_CALIBRATION_FAILED", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CI5X_BAD_CMD {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CI5X_BAD_CMD", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CI5X_BAD_CMD_ARG {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CI5X_BAD_CMD_ARG", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CI5X_BAD_CMD_FORMAT {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CI5X_BAD_CMD_FORMAT", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CI5X_BAD_RESULT_PARAMS {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CI5X_BAD_RESULT_PARAMS", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CI5X_CAL_EXPIRED {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CI5X_CAL_EXPIRED", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CI5X_CAL_NEEDS_BLACK {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CI5X_CAL_NEEDS_BLACK", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CI5X_CAL_NEEDS_WHITE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CI5X_CAL_NEEDS_WHITE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CI5X_CAL_PLAQUE_DIRTY {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CI5X_CAL_PLAQUE_DIRTY", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CI5X_CAL_PLAQUE_WRONG_BLACK {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CI5X_CAL_PLAQUE_WRONG_BLACK", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CI5X_CAL_PLAQUE_WRONG_WHITE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CI5X_CAL_PLAQUE_WRONG_WHITE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CI5X_CLOCK_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CI5X_CLOCK_ERROR", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CI5X_INVALID_RESPONSE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CI5X_INVALID_RESPONSE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CI5X_OP_INVALID_OPERATION {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CI5X_OP_INVALID_OPERATION", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CI5X_OP_NONE_YET {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CI5X_OP_NONE_YET", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CI5X_OP_PENDING {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CI5X_OP_PENDING", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CI5X_OP_TIMEOUT {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CI5X_OP_TIMEOUT", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CI5X_OP_WRONG_MODE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CI5X_OP_WRONG_MODE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CI5X_OP_WRONG_OPERATION {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CI5X_OP_WRONG_OPERATION", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CI5X_PARAM_BAD_NAME {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CI5X_PARAM_BAD_NAME", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CI5X_PARAM_BAD_RANGE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CI5X_PARAM_BAD_RANGE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CI5X_SCP_INVALID_PAYLOAD_LEN {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CI5X_SCP_INVALID_PAYLOAD_LEN", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CI5X_SCP_INVALID_START_BYTE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CI5X_SCP_INVALID_START_BYTE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CI5X_SCP_INVALID_STOP_BYTE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CI5X_SCP_INVALID_STOP_BYTE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CI5X_SCP_PACKET_TOO_BIG {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CI5X_SCP_PACKET_TOO_BIG", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CI5X_SCP_PACKET_TOO_SMALL {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CI5X_SCP_PACKET_TOO_SMALL", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CI5X_TEMP_DELTA_OUT_OF_RANGE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CI5X_TEMP_DELTA_OUT_OF_RANGE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CI5X_TEMP_OUT_OF_RANGE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CI5X_TEMP_OUT_OF_RANGE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CI5X_TIMEOUT {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CI5X_TIMEOUT", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CI5X_TRIGGER_RELEASED {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CI5X_TRIGGER_RELEASED", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CI5X_UNKNOWN {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CI5X_UNKNOWN", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_CI5X_UNLOCK_FAILED {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_CI5X_UNLOCK_FAILED", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_COMMUNICATIONS_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_COMMUNICATIONS_ERROR", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_DESTROY_CONNECTION_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_DESTROY_CONNECTION_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_DIAGNOSTICS_NOT_SUPPORTED {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_DIAGNOSTICS_NOT_SUPPORTED", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_DRIVER_ADD_ERROR_LISTENER_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_DRIVER_ADD_ERROR_LISTENER_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_DRIVER_ADD_MESSAGE_RECEIVED_LISTENER_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_DRIVER_ADD_MESSAGE_RECEIVED_LISTENER_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_DRIVER_CALIBRATION_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_DRIVER_CALIBRATION_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_DRIVER_CLEAR_INSTRUMENT_ERRORS_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_DRIVER_CLEAR_INSTRUMENT_ERRORS_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_DRIVER_CREATE_AUTO_CONNECTION_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_DRIVER_CREATE_AUTO_CONNECTION_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_DRIVER_CREATE_CONNECTION_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_DRIVER_CREATE_CONNECTION_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_DRIVER_CREATE_CONNECTION_FAILURE_PORT_BUSY {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_DRIVER_CREATE_CONNECTION_FAILURE_PORT_BUSY", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_DRIVER_DESTROY_CONNECTION_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_DRIVER_DESTROY_CONNECTION_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_DRIVER_DISCONNECT_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_DRIVER_DISCONNECT_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_DRIVER_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_DRIVER_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_DRIVER_GET_BOOT_FIRMWARE_VERSION_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_DRIVER_GET_BOOT_FIRMWARE_VERSION_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_DRIVER_GET_CALIBRATION_PLAQUE_SERIAL_NUMBER_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_DRIVER_GET_CALIBRATION_PLAQUE_SERIAL_NUMBER_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_DRIVER_GET_CALIBRATION_PLAQUE_VALUES_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_DRIVER_GET_CALIBRATION_PLAQUE_VALUES_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_DRIVER_GET_INSTRUMENT_SERIAL_NUMBER_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_DRIVER_GET_INSTRUMENT_SERIAL_NUMBER_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_DRIVER_GET_MAIN_FIRMWARE_VERSION_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_DRIVER_GET_MAIN_FIRMWARE_VERSION_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_DRIVER_INSTRUMENT_CONNECTION_EXCEPTION {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_DRIVER_INSTRUMENT_CONNECTION_EXCEPTION", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_DRIVER_INSTRUMENT_DATA_FORMATTING_EXCEPTION {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_DRIVER_INSTRUMENT_DATA_FORMATTING_EXCEPTION", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_DRIVER_INSTRUMENT_SEND_AND_RECEIVE_EXCEPTION {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_DRIVER_INSTRUMENT_SEND_AND_RECEIVE_EXCEPTION", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_DRIVER_INSTRUMENT_SILENCE_TIMEOUT {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_DRIVER_INSTRUMENT_SILENCE_TIMEOUT", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_DRIVER_INSTRUMENT_TIMEOUT_EXCEPTION {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_DRIVER_INSTRUMENT_TIMEOUT_EXCEPTION", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_DRIVER_MEASUREMENT_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_DRIVER_MEASUREMENT_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_DRIVER_MESSAGE_RECEIVED_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_DRIVER_MESSAGE_RECEIVED_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_DRIVER_NOT_SUPPORTED {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_DRIVER_NOT_SUPPORTED", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_DRIVER_PORT_NOT_AVAILABLE_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_DRIVER_PORT_NOT_AVAILABLE_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_DRIVER_RECONNECT_CONNECTION_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_DRIVER_RECONNECT_CONNECTION_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_DRIVER_REMOVE_MESSAGE_RECEIVED_LISTENER_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_DRIVER_REMOVE_MESSAGE_RECEIVED_LISTENER_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_DRIVER_RESOURCE_LOAD_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_DRIVER_RESOURCE_LOAD_ERROR", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_DRIVER_SEND_ASYNC_COMMAND_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_DRIVER_SEND_ASYNC_COMMAND_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_DRIVER_WAIT_FOR_CALIBRATION_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_DRIVER_WAIT_FOR_CALIBRATION_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_DRIVER_WAIT_FOR_MEASUREMENT_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_DRIVER_WAIT_FOR_MEASUREMENT_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_EARLY_READ_SWITCH_RELEASE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_EARLY_READ_SWITCH_RELEASE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_ENABLE_OPERATION_REQUIRED {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_ENABLE_OPERATION_REQUIRED", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_FACTORY_TEST_CONNECTION_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_FACTORY_TEST_CONNECTION_ERROR", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_FACTORY_TEST_LAMP_INHIBIT_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_FACTORY_TEST_LAMP_INHIBIT_ERROR", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_FILTER_MOTOR_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_FILTER_MOTOR_ERROR", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_FILTER_MOTOR_FAILURE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_FILTER_MOTOR_FAILURE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_FILTER_POSITION_SENSOR_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_FILTER_POSITION_SENSOR_ERROR", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_FIRMWARE_UPDATE_ERROR {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_FIRMWARE_UPDATE_ERROR", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_GRAY_CALIBRATION_FAILED {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_GRAY_CALIBRATION_FAILED", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_INSTRUMENT_BUSY {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_INSTRUMENT_BUSY", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_INSTRUMENT_EVENT_TIMEOUT {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_INSTRUMENT_EVENT_TIMEOUT", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_INSTRUMENT_IN_BOOT_MODE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_INSTRUMENT_IN_BOOT_MODE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_INVALID_BAUDRATE {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_INVALID_BAUDRATE", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_INVALID_COMMAND_ARGUMENT {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_INVALID_COMMAND_ARGUMENT", resourceCulture);
            }
        }
        
        internal static string INSTRUMENT_ERROR_INVALID_MEMORY_READ {
            get {
                return ResourceManager.GetString("INSTRUMENT_ERROR_INVALID_MEMORY_READ", resourceCulture);
            }
        }
    }
}

#pragma warning restore 1591
