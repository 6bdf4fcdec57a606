/*
 * P/Invoke declarations for the native instrument library. Every entry returns a status code
 * except the option getter, which returns a raw native pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace InstrumentDrivers.EyeOne
{
    /// <summary>
    /// Imports of the EyeOne library that EyeOneWrapper calls.
    /// </summary>
    internal static class EyeOneInstrument
    {
        /// <summary>
        /// The library is located by the normal native DLL search on the first call, not when this
        /// class loads, so a missing DLL fails at that first call with DllNotFoundException.
        /// </summary>
        private const string DllName = "EyeOne.dll";

        /// <summary>
        /// Cdecl must match how the library exports these functions, or the stack is left
        /// unbalanced after each call.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern EyeOneErrorType I1_IsConnected();

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern EyeOneErrorType I1_KeyPressed();

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern EyeOneErrorType I1_Calibrate();

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern EyeOneErrorType I1_TriggerMeasurement();

        /// <summary>
        /// [Out] means the caller allocates the array and native code writes into it, so it must be
        /// long enough for the spectrum the library writes.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern EyeOneErrorType I1_GetSpectrum([Out] float[] spectrum, int index);

        /// <summary>
        /// Both strings are marshalled with the DllImport default character set, ANSI.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern EyeOneErrorType I1_SetOption(string key, string value);

        /// <summary>
        /// The pointer refers to native memory, and the caller turns it into a string with a
        /// Marshal method.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr I1_GetOption(string key);
    }
}
