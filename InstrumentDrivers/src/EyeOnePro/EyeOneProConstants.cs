/*
 * Holds the i1 Pro reply delimiter, spectrum length and first wavelength.
 */
namespace InstrumentDrivers.EyeOnePro
{
  public static class EyeOneProConstants
  {
    public static readonly char Delimiter = ';';

    public static readonly int SpectrumSize = 36;

    public static readonly int StartingWaveLength = 380;
  }
}
