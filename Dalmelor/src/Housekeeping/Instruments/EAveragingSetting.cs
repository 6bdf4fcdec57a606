/*
 * Three averaging states; On is declared first, so it is the zero value and the default.
 */
namespace Dalmelor.Housekeeping.Instruments
{
	public enum EAveragingSetting
	{
		On,
		Off,
		Conditional
	}
}
