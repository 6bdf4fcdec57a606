/*
 * Holds one stored measurement's color, time, index and name, plus display strings derived from
 * them.
 */
using System;
using System.Drawing;

namespace InstrumentDrivers.Ci6x
{
    public class StoredSample : IStoredSample
    {
        public Color Color { get; set; }
        public DateTime DateOfMeasurement { get; set;  }
        public int SampleIndex { get; set; }
        public string SampleName { get; set; }
        public string ReadableDateTime
        {
            // The "g" format gives short date and short time in the current culture.
            get { return DateOfMeasurement.ToString("g"); }
        }

        private string _hexColor;
        public string HexColor
        {
            // Computed on first read and cached, so it keeps the Color current at that first read.
            get { return _hexColor ?? (_hexColor = (ColorTranslator.ToHtml(Color))); }
        }
    }
}
