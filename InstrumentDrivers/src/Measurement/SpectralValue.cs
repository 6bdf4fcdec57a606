/*
 * Holds one spectral reading, a wavelength and its value, fixed at construction; ToString prints
 * it as "wavelength: value".
 */
namespace InstrumentDrivers.Measurement
{
    public class SpectralValue : ISpectralValue
    {
        public int WaveLength { get; private set; }
        public float Value { get; private set; }

        public SpectralValue(int waveLength, float value)
        {
            WaveLength = waveLength;
            Value = value;
        }

        public override string ToString()
        {
            return string.Format("{0}: {1}", WaveLength, Value);
        }
    }
}
