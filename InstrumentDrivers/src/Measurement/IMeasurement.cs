using System;
using System.Collections.Generic;
using System.Drawing;
using ColorLibWrapper.ColorSpace;
using SoldaTix.ProductOptions;

namespace InstrumentDrivers.Measurement
{
    /// <summary>
    /// One measurement as an instrument returns it: the spectral curves with the colour values
    /// computed from them and the instrument that took it.
    /// </summary>
    public interface IMeasurement
    {
        IList<ISpectralCurve> SpectralCurves { get; }
        DateTime DateOfMeasurement { get; }
        GlossValue Gloss { get; }
        float TextureDE { get; }
        EIllumObs IlluminantObserver { get; }
        Lab Lab { get; }
        XYZ Xyz { get; }
        string InstrumentType { get; }
        string SerialNumber { get; }
        string CalPlaqueSerialNumber { get; }
        string BootVersion { get; }
        string SoftwareVersion { get; }
        bool IsFromPortable { get; }
        byte[] SampleImage { get; }
        byte[] ColorAccurateImage { get; }
        Color Color { get; }
        string ReadableDateTime { get; }
        string HexColor { get; }
    }
}
