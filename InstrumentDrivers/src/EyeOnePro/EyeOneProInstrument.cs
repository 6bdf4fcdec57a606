/*
 * Wraps the device's native C API behind static methods that take a raw device handle and turn
 * every status code into either a normal return or an EyeOneProDeviceException. GetDevices
 * supplies the handle, and most per-device calls first check IsConnectionOpen and call OpenDevice
 * themselves when it reports false, so callers rarely need to open explicitly. Error results pass
 * through ThrowExceptionOnError, which logs a readable message to the shared static logger before
 * throwing. Option reads use fixed 250-character buffers, and a few queries (button status, sample
 * count, connection status) return raw values that are never checked for errors.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;

namespace InstrumentDrivers.EyeOnePro
{
    public static class EyeOneProInstrument
    {
        #region Imports

        /// <summary>
        /// All imports use Cdecl, and their strings are marshalled as ANSI by default. The device
        /// array is passed by reference, so the caller's array length must match the count sent in.
        /// </summary>
        [DllImport("i1Pro.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern EyeOneProResult I1_GetDevices([MarshalAs(UnmanagedType.LPArray)] ref IntPtr[] devices, ref UInt64 count);

        [DllImport("i1Pro.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern EyeOneProResult I1_OpenDevice(IntPtr handle);

        [DllImport("i1Pro.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern EyeOneProResult I1_CloseDevice(IntPtr handle);

        /// <summary>
        /// The StringBuilder is the output buffer, and bufferSize passes its capacity so the native
        /// side knows how much room it has.
        /// </summary>
        [DllImport("i1Pro.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern EyeOneProResult I1_GetGlobalOption(string key, StringBuilder buffer, ref UInt32 bufferSize);

        [DllImport("i1Pro.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern EyeOneProResult I1_SetGlobalOption(string key, string value);

        [DllImport("i1Pro.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern EyeOneProResult I1_SetOption(IntPtr handle, string key, string value);

        [DllImport("i1Pro.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern EyeOneProResult I1_GetOption(IntPtr handle, string key, StringBuilder buffer, ref UInt32 bufferSize);

        [DllImport("i1Pro.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern EyeOneProResult I1_Calibrate(IntPtr handle);

        [DllImport("i1Pro.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern EyeOneProResult I1_TriggerMeasurement(IntPtr handle);

        /// <summary>
        /// Unlike the other imports, these return raw values instead of a result code, so their
        /// wrappers cannot route failures through ThrowExceptionOnError.
        /// </summary>
        [DllImport("i1Pro.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern Int32 I1_GetNumberOfAvailableSamples(IntPtr handle);

        [DllImport("i1Pro.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern EyeOneProResult I1_GetSpectrum(IntPtr handle, Single[] spectrum, Int32 index);

        [DllImport("i1Pro.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern EyeOneProButtonStatus I1_GetButtonStatusD(IntPtr handle);

        [DllImport("i1Pro.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern Int32 I1_GetConnectionStatus(IntPtr handle);

        #endregion Imports
        /// <summary>
        /// One logger is shared by all static methods and is used only when an error is about to be
        /// thrown.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(typeof(EyeOneProInstrument));

        /// <summary>
        /// CallerMemberName fills methodName with the calling wrapper's name, such as "Calibrate",
        /// unless the caller passes a name. That value is used only in the default message.
        /// </summary>
        private static void ThrowExceptionOnError(EyeOneProResult result, [CallerMemberName] string methodName = "")
        {
            string msg;
            switch (result)
            {
                // Success is the only case that returns normally. Every other enum value,
                // including any not listed below, ends in a logged exception.
                case EyeOneProResult.eNoError:
                    return;
                case EyeOneProResult.eException:
                    msg = "Internal exception.";
                    break;
                case EyeOneProResult.eBadBuffer:
                    msg = "Size of the buffer is not large enough for the data.";
                    break;
                case EyeOneProResult.eInvalidHandle:
                    msg = "I1_DeviceHandle is no longer valid. No device associated to this handle (device unplugged).";
                    break;
                case EyeOneProResult.eInvalidArgument:
                    msg = "A passed method argument is invalid (e.g. NULL).";
                    break;
                case EyeOneProResult.eDeviceNotOpen:
                    msg = "The device is not open. Open device first.";
                    break;
                case EyeOneProResult.eDeviceNotConnected:
                    msg = "The device is not physically attached to the computer.";
                    break;
                case EyeOneProResult.eDeviceNotCalibrated:
                    msg = "The device has not been calibrated or the calibration has expired.";
                    break;
                case EyeOneProResult.eNoDataAvailable:
                    msg = "Measurement not triggered, index out of range (in scan mode).";
                    break;
                case EyeOneProResult.eNoMeasureModeSet:
                    msg = "No measure mode has been set.";
                    break;
                case EyeOneProResult.eNoReferenceChartLine:
                    msg = "No reference chart line for correlation set.";
                    break;
                case EyeOneProResult.eNoSubstrateWhite:
                    msg = "No substrate white reference set.";
                    break;
                case EyeOneProResult.eNotLicensed:
                    msg = "Function not licensed (available) for this device.";
                    break;
                case EyeOneProResult.eDeviceAlreadyOpen:
                    msg = "The device has been opened already.";
                    break;
                case EyeOneProResult.eDeviceAlreadyInUse:
                    msg = "The device is already in use by another application.";
                    break;
                case EyeOneProResult.eDeviceCommunicationError:
                    msg = "A USB communication error occurred, try to disconnect and reconnect the device.";
                    break;
                case EyeOneProResult.eUsbPowerProblem:
                    msg = "A USB power problem was detected. If you run the instrument on a self-powered USB hub, check the hub's power supply. If you run the instrument on a bus-powered USB hub, reduce the number of devices on the hub or switch to a self-powered USB hub.";
                    break;
                case EyeOneProResult.eNotOnWhiteTile:
                    msg = "Calibration failed because the device might not be on its white tile or the protective white tile slider is closed.";
                    break;
                case EyeOneProResult.eStripRecognitionFailed:
                    msg = "Recognition is enabled and failed. Scan again.";
                    break;
                case EyeOneProResult.eChartCorrelationFailed:
                    msg = "Could not map scanned data to the reference chart. Scan again.";
                    break;
                case EyeOneProResult.eInsufficientMovement:
                    msg = "Distance of movement too short on the i1Pro2 ruler during scan. The device didn't move. Scan again.";
                    break;
                case EyeOneProResult.eExcessiveMovement:
                    msg = "Distance of movement exceeds licensed i1Pro2 ruler length. Print shorter patch lines.";
                    break;
                case EyeOneProResult.eEarlyScanStart:
                    msg = "Missed patches at the beginning of a scan. The user must wait at least 500 milliseconds between pressing the button and starting to move the device.";
                    break;
                case EyeOneProResult.eUserTimeout:
                    msg = "The user action took too long, try again quicker.";
                    break;
                case EyeOneProResult.eIncompleteScan:
                    msg = "The user did not scan over all patches.";
                    break;
                case EyeOneProResult.eDeviceNotMoved:
                    msg = "The user did not move during scan measurement (no Zebra Ruler data received). May be the user lifted the device.";
                    break;
                case EyeOneProResult.eDeviceCorrupt:
                    msg = "An internal diagnostic detected a problem with the instruments data. Please check using i1Diagnostics to obtain more information.";
                    break;
                case EyeOneProResult.eWavelengthShift:
                    msg = "An internal diagnostic of wavelength shift detected a problem with spectral sensor. Please check with i1Diagnostics to obtain more information.";
                    break;
                default:
                    // For an unlisted code the message names the calling method and the enum
                    // value's name, for example "... command TriggerMeasurement resulted in error
                    // <name>."
                    msg = string.Format("i1Pro2 command {0} resulted in error {1}.", methodName, result);
                    break;
            }
            _log.Error(msg);
            // The exception keeps the original result, so callers can branch on the code rather
            // than parse the message.
            throw new EyeOneProDeviceException(result, msg);
        }

        public static void Calibrate(IntPtr handle)
        {
            // The open check comes before the native call because the library reports a not-open
            // device as an error. Opening on demand lets callers skip an explicit OpenDevice. The
            // same guard appears in most per-device methods below.
            if (!IsConnectionOpen(handle))
            {
                OpenDevice(handle);
            }
            EyeOneProResult eyeOneProResult = I1_Calibrate(handle);
            ThrowExceptionOnError(eyeOneProResult);
        }

        /// <summary>
        /// This method closes without checking IsConnectionOpen, so the native close result decides
        /// whether closing an unopened handle throws.
        /// </summary>
        public static void CloseDevice(IntPtr handle)
        {
            EyeOneProResult eyeOneProResult = I1_CloseDevice(handle);
            ThrowExceptionOnError(eyeOneProResult);
        }

        public static EyeOneProButtonStatus GetButtonStatus(IntPtr handle)
        {
            if (!IsConnectionOpen(handle))
            {
                OpenDevice(handle);
            }
            // The button status comes straight from the native call with no result-code check.
            return I1_GetButtonStatusD(handle);
        }

        public static bool IsConnectionOpen(IntPtr handle)
        {
            int status = I1_GetConnectionStatus(handle);
            // Only status value 3 counts as open. Every other value, including error values, reads
            // as not open and makes callers try OpenDevice.
            return status == 3;
        }

        /// <summary>
        /// Asks the native library for at most one device; the returned array is trimmed to the
        /// reported count, so an empty result shows up as an empty sequence.
        /// </summary>
        public static IEnumerable<IntPtr> GetDevices()
        {
            // The single-slot array and the count of 1 go in together, so the native side cannot
            // be told it has room for more than one handle.
            var deviceHandles = new IntPtr[1];
            ulong numberOfDevices = 1; // more than one is not supported
            EyeOneProResult eyeOneProResult = I1_GetDevices(ref deviceHandles, ref numberOfDevices);
            ThrowExceptionOnError(eyeOneProResult);
            // The resize clamps to the smaller of the reported count and the array length. A count
            // of 0 gives an empty array, and a count of 3 still leaves one handle. The cast to int
            // cannot overflow because the value is at most 1.
            Array.Resize(ref deviceHandles, (int)Math.Min(numberOfDevices, (ulong)deviceHandles.Length));
            return deviceHandles;
        }

        public static string GetGlobalOption(string key)
        {
            // The 250-character capacity is sent as the buffer size. A value that does not fit
            // comes back as eBadBuffer and is thrown as an exception, not truncated.
            var sb = new StringBuilder(250);
            uint bufferSize = (uint)sb.Capacity;
            EyeOneProResult eyeOneProResult = I1_GetGlobalOption(key, sb, ref bufferSize);
            ThrowExceptionOnError(eyeOneProResult);
            return sb.ToString();
        }

        public static int GetNumberOfAvailableSamples(IntPtr handle)
        {
            if (!IsConnectionOpen(handle))
            {
                OpenDevice(handle);
            }
            // The sample count is returned as the native call gives it, with no error translation.
            return I1_GetNumberOfAvailableSamples(handle);
        }

        public static string GetOption(IntPtr handle, EyeOneProGetOption option)
        {
            if (!IsConnectionOpen(handle))
            {
                OpenDevice(handle);
            }
            var sb = new StringBuilder(250);
            uint bufferSize = (uint)sb.Capacity;
            // The enum member's name is sent as the option key, so renaming an EyeOneProGetOption
            // member changes the key the library receives.
            EyeOneProResult eyeOneProResult = I1_GetOption(handle, option.ToString(), sb, ref bufferSize);
            ThrowExceptionOnError(eyeOneProResult);
            return sb.ToString();
        }

        /// <summary>
        /// spectrum is allocated and sized by the caller, and the native call fills it in place;
        /// this method returns nothing.
        /// </summary>
        public static void GetMeasurement(IntPtr handle, Single[] spectrum, int index)
        {
            if (!IsConnectionOpen(handle))
            {
                OpenDevice(handle);
            }
            EyeOneProResult eyeOneProResult = I1_GetSpectrum(handle, spectrum, index);
            // The name is passed explicitly so that error messages name the native spectrum call
            // instead of GetMeasurement.
            ThrowExceptionOnError(eyeOneProResult, "GetSpectrum");
        }

        /// <summary>
        /// This method makes no connection check of its own. Opening a device that is already open
        /// returns a result code, which is thrown like any other error.
        /// </summary>
        public static void OpenDevice(IntPtr handle)
        {
            EyeOneProResult eyeOneProResult = I1_OpenDevice(handle);
            ThrowExceptionOnError(eyeOneProResult);
        }

        /// <summary>
        /// Global options take no handle and need no open device, so this method has no open guard.
        /// </summary>
        public static void SetGlobalOption(EyeOneProSetOption option, string value)
        {
            EyeOneProResult eyeOneProResult = I1_SetGlobalOption(option.ToString(), value);
            ThrowExceptionOnError(eyeOneProResult);
        }

        /// <summary>
        /// As with GetOption, the enum member's name becomes the native key string.
        /// </summary>
        public static void SetOption(IntPtr handle, EyeOneProSetOption option, string value)
        {
            if (!IsConnectionOpen(handle))
            {
                OpenDevice(handle);
            }
            EyeOneProResult eyeOneProResult = I1_SetOption(handle, option.ToString(), value);
            ThrowExceptionOnError(eyeOneProResult);
        }

        /// <summary>
        /// The measurement is only started here. Its samples are read afterwards with
        /// GetNumberOfAvailableSamples and GetMeasurement.
        /// </summary>
        public static void TriggerMeasurement(IntPtr handle)
        {
            if (!IsConnectionOpen(handle))
            {
                OpenDevice(handle);
            }
            EyeOneProResult eyeOneProResult = I1_TriggerMeasurement(handle);
            ThrowExceptionOnError(eyeOneProResult);
        }
    }
}
