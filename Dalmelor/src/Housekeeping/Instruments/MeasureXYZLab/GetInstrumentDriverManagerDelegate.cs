/*
 * Parameterless factory delegate returning an IInstrumentDriverManager.
 */
using InstrumentDrivers;

namespace Dalmelor.Housekeeping.Instruments.MeasureXYZLab
{
	public delegate IInstrumentDriverManager GetInstrumentDriverManagerDelegate();
}
