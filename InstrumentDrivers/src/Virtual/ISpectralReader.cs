/*
 * Supplies spectral curves one after another, the last gloss value, and portable curves by index.
 */
using InstrumentDrivers.Measurement;
using SoldaTix.ProductOptions;

namespace InstrumentDrivers.Virtual
{
    public interface ISpectralReader
    {
        ISpectralCurve GetNextSpectralCurve();
        GlossValue GetLastGlossValue();
        ISpectralCurve GetPortableSpectralCurve(int index);
    }
}
