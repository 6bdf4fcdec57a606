/*
 * Copies spectral data into a sequentially laid-out struct whose 62-element array is marshaled by
 * value; only the first 31 columns of rows 0 and 1 are taken, and a smaller input throws
 * IndexOutOfRangeException.
 */
using System.Runtime.InteropServices;

namespace Formulation.FensaRel
{
    /// <summary>
    /// Used by unmanaged code
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SpectralDataStruct
    {

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2 * 31)]
        public double[,] dArray;

        public SpectralDataStruct(double[,] spectralData) : this()
        {
            dArray = new double[2, 31];

            for (int a = 0; a < 31; a++)
            {
                dArray[0, a] = spectralData[0, a];
                dArray[1, a] = spectralData[1, a];
            }

        }
    }
}
