using System;
using System.Drawing;

namespace InstrumentDrivers.Ci6x
{
    /// <summary>
    /// A sample stored on a portable instrument, as listed before it is read back in full.
    /// </summary>
    public interface IStoredSample
    {
        Color Color { get; set; }
        DateTime DateOfMeasurement { get; set; }
        int SampleIndex { get; set; }
        string SampleName { get; set; }
        string ReadableDateTime { get; }
        string HexColor { get; }
    }
}
