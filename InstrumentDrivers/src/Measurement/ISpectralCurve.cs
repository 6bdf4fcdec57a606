using System.Collections.Generic;

namespace InstrumentDrivers.Measurement
{
    /// <summary>
    /// Reflectances of one geometry, one value per wavelength.
    /// </summary>
    public interface ISpectralCurve
    {
        SpectralGeometry SpectralType { get; }
        IList<ISpectralValue> Values { get; }
        int ReflectanceValuesCount { get; }
        ISpectralValue GetSpectralValueAt(int index);
        double[] Reflectance { get; }
    }

    /// <summary>
    /// Measuring geometry of a spectral curve ("XRite Included" is Included, and so on). The
    /// multi-angle (Geometry..) and backing/white-calibration sets are the ones the application's
    /// averaging and colour-matching code sorts curves by.
    /// </summary>
    public enum SpectralGeometry
    {
        Zero45, Included, Excluded, ColorgenIncluded, ColorgenExcluded,
        Geometry45As, Geometry45Ts, Geometry45Ps, Geometry0Ds, Geometry20Ds,
        IncludeWhiteCal, BackingWhiteRegular, BackingWhiteExcUV, BackingWhiteExcBlue, BackingWhiteExcUVBlue
    }
}
