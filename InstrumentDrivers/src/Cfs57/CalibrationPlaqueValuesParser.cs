/*
 * Converts the calibration plaque's raw hexadecimal reply into reflectance numbers, and expands a
 * reflectance array to 31 points. ParsePlaqueValues cuts the text into eight-character hex fields
 * and divides each by 100. SynthesizeCalPlaqueValuesTo31Point fills the gaps between source points
 * by averaging neighbours.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace InstrumentDrivers.Cfs57
{
    class CalibrationPlaqueValuesParser
    {
        private const int RequiredSize = 84;
        private const int TileValLength = 8;

        public static double[] ParsePlaqueValues(string rawData)
        {
            // Input shorter than 84 characters is rejected before any parsing.
            if (rawData.Length < RequiredSize)
            {
                throw new Exception("The size of the data is less than 84 characters");
            }

            var tileValsAsDouble = new List<double>();
            for (var i = 0; i < rawData.Length; i += TileValLength)
            {
                int result;
                // Spaces inside each eight-character field are removed before hex parsing. For
                // example, "0000 1F4" becomes "00001F4", which is 500, and 500 / 100 gives 5.0.
                if (int.TryParse(rawData.Substring(i, TileValLength).Replace(" ", ""), NumberStyles.HexNumber, null, out result))
                {
                    tileValsAsDouble.Add((double)result/100);
                    continue;
                }

                // Any field that is not valid hex aborts the whole parse, and no partial array is
                // returned.
                throw new Exception("The Calibration Tile Values returned from device are not formatted correctly");
            }

            return tileValsAsDouble.ToArray();
        }

        /// <summary>
        /// Needs at least 20 input values; input index 0 is not used.
        /// </summary>
        public static double[] SynthesizeCalPlaqueValuesTo31Point(double[] calPlaqueRefls)
        {
            double[] cp31 = new double[31];
            // Source values 1 through 7 fill output slots 0 to 6 unchanged.
            Array.Copy(calPlaqueRefls, 1, cp31, 0, 7);
            // From here on, even slots copy source values 8 through 19 and odd slots hold the mean
            // of neighbouring source values. For example, source 7 = 40.0 and source 8 = 42.0 give
            // cp31[7] = 41.0.
            cp31[7] = (calPlaqueRefls[7] + calPlaqueRefls[8]) / 2;
            cp31[8] = calPlaqueRefls[8];
            cp31[9] = (calPlaqueRefls[8] + calPlaqueRefls[9]) / 2;
            cp31[10] = calPlaqueRefls[9];
            cp31[11] = (calPlaqueRefls[9] + calPlaqueRefls[10]) / 2;
            cp31[12] = calPlaqueRefls[10];
            cp31[13] = (calPlaqueRefls[10] + calPlaqueRefls[11]) / 2;
            cp31[14] = calPlaqueRefls[11];
            cp31[15] = (calPlaqueRefls[11] + calPlaqueRefls[12]) / 2;
            cp31[16] = calPlaqueRefls[12];
            cp31[17] = (calPlaqueRefls[12] + calPlaqueRefls[13]) / 2;
            cp31[18] = calPlaqueRefls[13];
            cp31[19] = (calPlaqueRefls[13] + calPlaqueRefls[14]) / 2;
            cp31[20] = calPlaqueRefls[14];
            cp31[21] = (calPlaqueRefls[14] + calPlaqueRefls[15]) / 2;
            cp31[22] = calPlaqueRefls[15];
            cp31[23] = (calPlaqueRefls[15] + calPlaqueRefls[16]) / 2;
            cp31[24] = calPlaqueRefls[16];
            cp31[25] = (calPlaqueRefls[16] + calPlaqueRefls[17]) / 2;
            cp31[26] = calPlaqueRefls[17];
            cp31[27] = (calPlaqueRefls[17] + calPlaqueRefls[18]) / 2;
            cp31[28] = calPlaqueRefls[18];
            cp31[29] = (calPlaqueRefls[18] + calPlaqueRefls[19]) / 2;
            cp31[30] = calPlaqueRefls[19];
            return cp31;
        }
    }
}
