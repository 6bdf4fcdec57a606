/*
 * Holds one formulation result in a sequential layout for exchange with unmanaged code, with
 * fixed-length arrays matching their SizeConst values. Create allocates those arrays, and
 * CompareTo lets a collection of results be sorted by dDE.
 */
using System;
using System.Runtime.InteropServices;

namespace Formulation.FensaRel
{
    [StructLayout(LayoutKind.Sequential)]
    public struct RecipeOut : IComparable<RecipeOut>
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public int[] nPigmentIDs;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public double[] dPigmentQty;

        public double dContrastRatio;

        public double dCost;
        public double dM1;
        public double dM2;
        public double dDE;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 62)]
        public double[] dSynthesizedSpectralData;

        public int nNumberOfComponents;

        public double dThickness;

        public double dFormulaScore;

        public double dLValue;

        public int nListIndex;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public double[] _dDE;

        /// <summary>
        /// A default struct leaves all four arrays null; Create sizes them to 62, 10, 10 and 3
        /// elements to match the SizeConst declarations the marshaler expects.
        /// </summary>
        public static RecipeOut Create()
        {
            return new RecipeOut
            {
                dSynthesizedSpectralData = new double[62],
                nPigmentIDs = new int[10],
                dPigmentQty = new double[10],
                _dDE = new double[3]
            };
        }

        /// <summary>
        /// Orders ascending by dDE, so a result with 1.2 sorts before one with 3.4; a NaN compares
        /// equal to everything because both tests are false.
        /// </summary>
        public int CompareTo(RecipeOut other)
        {
            if (dDE < other.dDE)
            {
                return -1;
            }
            if (dDE > other.dDE)
            {
                return 1;
            }
            return 0;
        }
    }
}
