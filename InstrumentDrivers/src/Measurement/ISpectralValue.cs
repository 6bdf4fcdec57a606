namespace InstrumentDrivers.Measurement
{
    /// <summary>
    /// The reflectance at one wavelength (nm).
    /// </summary>
    public interface ISpectralValue
    {
        int WaveLength { get; }
        float Value { get; }
    }
}
