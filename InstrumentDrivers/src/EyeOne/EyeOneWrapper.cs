/*
 * Turns the EyeOneErrorType results of the native EyeOneInstrument calls into booleans, float
 * arrays, strings or exceptions. Command methods pass their result through CheckResult, which logs
 * any code other than NoError and then throws EyeOneDeviceErrorException with that code.
 * GetMeasurementResults returns whatever the native spectrum call writes into a freshly allocated
 * array.
 */
using System.Runtime.InteropServices;
using log4net;

namespace InstrumentDrivers.EyeOne
{
    internal class EyeOneWrapper : IEyeOneWrapper
    {
        // 36 elements, starting with 380nm, ending with 730nm at 10nm increments
        public static int SpectrumSize = 36;
        public static int StartingWavelength = 380;

        private static readonly ILog Log = LogManager.GetLogger(typeof (EyeOneWrapper));

        public bool IsConnected()
        {
            return EyeOneInstrument.I1_IsConnected() == EyeOneErrorType.NoError;
        }

        public bool IsKeyPressed()
        {
            // KeyNotPressed is an expected answer here rather than a failure. Any code other than
            // it or NoError is thrown directly, without the logging that CheckResult does.
            var result = EyeOneInstrument.I1_KeyPressed();

            switch(result)
            {
                case EyeOneErrorType.KeyNotPressed:
                    return false;
                case EyeOneErrorType.NoError:
                    return true;
                default:
                    throw new EyeOneDeviceErrorException(result);
            }
        }

        public void Calibrate()
        {
            CheckResult("Calibrate", EyeOneInstrument.I1_Calibrate());
        }

        public void TriggerMeasurement()
        {
            CheckResult("TriggerMeasurement", EyeOneInstrument.I1_TriggerMeasurement());
        }

        public float[] GetMeasurementResults()
        {
            // The native call writes into this preallocated buffer, so the buffer's length is
            // fixed by SpectrumSize rather than by the device.
            var spectrumValues = new float[SpectrumSize];
            CheckResult("GetSpectrum", EyeOneInstrument.I1_GetSpectrum(spectrumValues, 0));
            return spectrumValues;
        }

        public void SetOption(EyeOneSetOption option, string value)
        {
            // The enum member's name is sent as the option key text, and the log description
            // includes both the key and the value.
            CheckResult(string.Format("SetOption({0},{1})", option, value), EyeOneInstrument.I1_SetOption(option.ToString(), value));
        }

        public string GetOption(EyeOneOption option)
        {
            // The native call returns a pointer to ANSI text, which is copied into a managed
            // string. A zero pointer yields null.
            var stringPtr = EyeOneInstrument.I1_GetOption(option.ToString());
            return Marshal.PtrToStringAnsi(stringPtr);
        }

        private static void CheckResult(string commandDescription, EyeOneErrorType result)
        {
            if(result != EyeOneErrorType.NoError)
            {
                Log.Error(string.Format("EyeOne command '{0}' resulted in Error '{1}'", commandDescription, result));
                throw new EyeOneDeviceErrorException(result);
            }
        }
    }
}
