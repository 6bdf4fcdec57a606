/*
 * Gives one measuring device an instance-level API over the static EyeOneProInstrument calls by
 * holding its handle and caching the type, driver version and serial number read when it opens. A
 * constructor fixes the handle, either from device enumeration or from the caller. OpenDevice
 * fills the cache and sets IsOpen. CloseDevice and Dispose clear that state, and the pass-through
 * methods forward to the static class with the stored handle. IsOpen changes only through this
 * class's own OpenDevice, CloseDevice and Dispose, not through the static class's on-demand
 * opening.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace InstrumentDrivers.EyeOnePro
{
    public class EyeOneProWrapper : IEyeOneProWrapper, IDisposable
    {
        /// <summary>
        /// This flag makes Dispose run its clean-up only once. Later calls do nothing.
        /// </summary>
        private Boolean _disposedValue; // To detect redundant calls

        #region Properties

        /// <summary>
        /// Handle of the EyeOne device
        /// </summary>
        public IntPtr Handle { get; private set; }

        /// <summary>
        /// Device Type of the EyeOne device
        /// </summary>
        public String DeviceType { get; private set; }

        /// <summary>
        /// Driver version installed on the machine.
        /// </summary>
        public String DriverVersion { get; private set; }

        /// <summary>
        /// Checks if the device is open
        /// </summary>
        public Boolean IsOpen { get; private set; }

        /// <summary>
        /// Name property
        /// </summary>
        public String Name
        {
            get
            {
                // Name joins the cached type and serial with " - ", for example "Pro2 - 1234".
                // With only a serial it is "1234". When both are empty it falls back to the
                // handle's numeric value, which is "0" for IntPtr.Zero.
                var returnString = new StringBuilder();
                returnString.Append(DeviceType);

                if (!String.IsNullOrWhiteSpace(SerialNumber))
                {
                    if (returnString.Length > 0)
                    {
                        returnString.Append(" - ");
                    }

                    returnString.Append(SerialNumber);
                }

                if (returnString.Length == 0)
                {
                    returnString.Append(Handle);
                }

                return returnString.ToString();
            }
        }

        /// <summary>
        /// SerialNumber of the EyeOne device.
        /// </summary>
        public String SerialNumber { get; private set; }

        #endregion Properties

        #region Events

        /// <summary>
        /// Button Pressed event
        /// </summary>
        public event EventHandler<EyeOneProEventArgs> DeviceButtonPressed;

        /// <summary>
        /// Device Connected event
        /// </summary>
        public event EventHandler<EyeOneProEventArgs> DeviceConnected;

        /// <summary>
        /// Device Disconnected event
        /// </summary>
        public event EventHandler<EyeOneProEventArgs> DeviceDisconnected;

        /// <summary>
        /// Device Lamp Restored event
        /// </summary>
        public event EventHandler<EyeOneProEventArgs> DeviceLampRestored;

        /// <summary>
        /// Device Scan Ready event
        /// </summary>
        public event EventHandler<EyeOneProEventArgs> DeviceScanReady;

        /// <summary>
        /// Driver Log event
        /// </summary>
        public event EventHandler<EyeOneProLogTypeEventArgs> LogEvent;

        #endregion Events

        /// <summary>
        /// Main constructor
        /// </summary>
        public EyeOneProWrapper()
        {
            // ReSharper disable once PossibleMultipleEnumeration
            IEnumerable<IntPtr> eyeOneProDevices = EyeOneProInstrument.GetDevices();
            // ReSharper disable once PossibleMultipleEnumeration
            Handle = eyeOneProDevices.FirstOrDefault();
        }

        /// <summary>
        /// Secondary constructor
        /// </summary>
        /// <param name="handle">The device handle for the initial device.</param>
        public EyeOneProWrapper(IntPtr handle)
        {
            // This constructor stores the handle without validating it and without opening the
            // device.
            Handle = handle;
        }

        /// <summary>
        /// Only the disposing path clears state. It drops event subscribers and cached values, but
        /// it does not call CloseDevice, so a device opened natively is not closed here. Call
        /// CloseDevice first when the device must be released.
        /// </summary>
        private void Dispose(Boolean disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    DeviceConnected = null;
                    DeviceButtonPressed = null;
                    DeviceDisconnected = null;
                    DeviceLampRestored = null;
                    DeviceScanReady = null;
                    LogEvent = null;
                    DeviceType = null;
                    // A zeroed handle makes a later OpenDevice enumerate devices again instead of
                    // reusing the old handle.
                    Handle = IntPtr.Zero;
                    IsOpen = false;
                    SerialNumber = null;
                }

                _disposedValue = true;
            }
        }

        /// <summary>
        /// Opening on demand happens inside the static call, so Calibrate works before OpenDevice,
        /// but IsOpen and the cached details stay unset.
        /// </summary>
        public void Calibrate()
        {
            EyeOneProInstrument.Calibrate(Handle);
        }

        public void CloseDevice()
        {
            // Closing is skipped unless this wrapper opened the device. Handle is kept so that
            // OpenDevice can reopen the same device.
            if (IsOpen)
            {
                EyeOneProInstrument.CloseDevice(Handle);
                DeviceType = null;
                DriverVersion = null;
                IsOpen = false;
                SerialNumber = null;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        #region I1Pro Methods (Simple Pass Thru's)

        public EyeOneProButtonStatus GetButtonStatus()
        {
            return EyeOneProInstrument.GetButtonStatus(Handle);
        }

        public string GetGlobalOption(string key)
        {
            return EyeOneProInstrument.GetGlobalOption(key);
        }

        public int GetNumberOfAvailableSamples()
        {
            return EyeOneProInstrument.GetNumberOfAvailableSamples(Handle);
        }

        public string GetOption(EyeOneProGetOption option)
        {
            return EyeOneProInstrument.GetOption(Handle, option);
        }

        public void GetMeasurement(float[] spectrum, int index)
        {
            EyeOneProInstrument.GetMeasurement(Handle, spectrum, index);
        }

        public bool IsConnectionOpen()
        {
            return EyeOneProInstrument.IsConnectionOpen(Handle);
        }

        public void OpenDevice()
        {
            // An early return leaves the cached details as they are when this instance already
            // opened the device.
            if (IsOpen)
            {
                return;
            }
            // A zero handle means no device was found at construction or Dispose cleared it, so
            // enumeration is tried again here.
            if (Handle == IntPtr.Zero)
            {
                try
                {
                    // ReSharper disable once PossibleMultipleEnumeration
                    IEnumerable<IntPtr> eyeOneProDevices = EyeOneProInstrument.GetDevices();
                    // ReSharper disable once PossibleMultipleEnumeration

                    Handle = eyeOneProDevices.FirstOrDefault();
                }
                catch
                {
                    // If enumeration throws, the cache is cleared and execution still reaches the
                    // native open below with the current Handle value. That open's result code
                    // then decides whether an exception reaches the caller.
                    DeviceType = null;
                    DriverVersion = null;
                    IsOpen = false;
                    SerialNumber = null;
                }
            }

            EyeOneProInstrument.OpenDevice(Handle);

            // DeviceType and DriverVersion are read before IsOpen is set. If either read throws,
            // IsOpen stays false. If the serial-number read fails, IsOpen is already true.
            DeviceType = EyeOneProInstrument.GetOption(Handle, EyeOneProGetOption.DeviceTypeKey);
            DriverVersion = EyeOneProInstrument.GetOption(Handle, EyeOneProGetOption.SDKVersion);
            IsOpen = true;
            SerialNumber = EyeOneProInstrument.GetOption(Handle, EyeOneProGetOption.SerialNumber);
        }

        /// <summary>
        /// Global options are not tied to Handle and can be set before any device is opened.
        /// </summary>
        public void SetGlobalOption(EyeOneProSetOption option, string value)
        {
            EyeOneProInstrument.SetGlobalOption(option, value);
        }

        public void SetOption(EyeOneProSetOption option, string value)
        {
            EyeOneProInstrument.SetOption(Handle, option, value);
        }

        public void TriggerMeasurement()
        {
            EyeOneProInstrument.TriggerMeasurement(Handle);
        }

        #endregion I1Pro Methods (Simple Pass Thru's)
    }
}
