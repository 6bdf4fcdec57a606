/*
 * Binds the native Xdbmgr library's registration-code and Register entry points and exposes them
 * through virtual instance methods, so a derived class can replace the native calls.
 */
using System;
using System.Runtime.InteropServices;
using Activation;

namespace ActivationLauncher {
    public class ElevatedXdbmgrWrapper : XdbmgrWrapper {
        private const string RegistrationCodeBuffer = "        ";

        /// <summary>
        /// Values returned by the native Register call; ActivationModel treats Licensed, Extended
        /// and AlreadyUsed as success and the rest as errors.
        /// </summary>
        public enum ERegistrationResult {
            // ReSharper disable InconsistentNaming
            OcxNotRegistered = -1,
            TransferCodeError = 4,
            InvalidLicenseKey = 5,
            Licensed = 8,
            Extended = 9,
            BadUpgrade = 11,
            AlreadyUsed = 12
            // ReSharper restore InconsistentNaming
        }
        
        [DllImport("Xdbmgr", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "GetRegistrationCode")]
        public static extern void GetRegistrationCode([MarshalAs(UnmanagedType.LPWStr)] String pProdCode, [MarshalAs(UnmanagedType.LPWStr), Out] String pRegistrationCodeOut, int iBufferSize);

        /// <summary>
        /// Passes the product code and license key as wide strings with the cdecl convention and
        /// returns the library's result code as this enum.
        /// </summary>
        [DllImport("Xdbmgr", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "Register")]
        public static extern ERegistrationResult Register([MarshalAs(UnmanagedType.LPWStr)] String pProdCode, [MarshalAs(UnmanagedType.LPWStr)] String pLicenseKey);

        public virtual string GetRegistrationCode(string productCode) {
            GetRegistrationCode(productCode, RegistrationCodeBuffer, 8);
            return RegistrationCodeBuffer;
        }

        public virtual ERegistrationResult ActivateProduct(string productCode, string licenseKey) {
            return Register(productCode, licenseKey);
        }
    }
}
