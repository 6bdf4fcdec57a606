/*
 * Checks the color match configuration for an InstrumentType, either as a void verification or as
 * a bool query.
 */
using InstrumentDrivers;

namespace Dalmelor.MeasureColor
{
	public interface IMeasurementConditionsValidator
	{
		void VerifyValidColorMatchConfiguration(InstrumentType instrumentType);

		bool IsColorMatchConfigurationValid(InstrumentType instrumentType);
	}
}
