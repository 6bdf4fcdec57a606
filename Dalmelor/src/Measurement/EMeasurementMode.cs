/*
 * Measurement modes; None is declared first, so it is the zero value and the default.
 */
namespace Dalmelor.Measurement
{
	public enum EMeasurementMode
	{
		None,
		CustomMatch,
		Mistint,
		Target
	}
}
