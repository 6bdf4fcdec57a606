/*
 * Wraps the native Form32 library through P/Invoke, using cdecl calls and ANSI strings, and
 * exposes three of its entry points as instance methods so callers can work through IForm32.
 */
using System.Runtime.InteropServices;

namespace Formulation.Formulation703
{
    public class Form32 : IForm32
    {
        [DllImport("Form32", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int Formulate(string fpsFormulationPath, int mode);

        [DllImport("Form32", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int Explode(string sourcePath, string destinationPath);

        [DllImport("Form32", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern float GetDensity(string xcFile, string component);

        [DllImport("Form32", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern float GetPrefill(string xcFile, int baseNumber);

        /// <summary>
        /// Always runs the engine in mode 0 on the files prepared in formulationPath and returns
        /// its raw status code without checking it; Form32Engine turns that code into exceptions.
        /// </summary>
        public int Formulate32(string formulationPath)
        {
            return Formulate(formulationPath, 0);
        }

        /// <summary>
        /// Form32Factory treats a return value of 1 from Explode as success and anything else as
        /// failure.
        /// </summary>
        public int DecompressColorantXCCFile(string sourcePath, string destinationPath)
        {
            return Explode(sourcePath, destinationPath);
        }

        public float GetBasePrefill(string xcFile, int baseNumber)
        {
            return GetPrefill(xcFile, baseNumber);
        }
    }
}
