/*
 * Exposes two read-only strings, UserDeviceName and ImagePath.
 */
namespace Dalmelor.Housekeeping.Instruments
{
	public interface IInstrumentItemTemplate
	{
		string UserDeviceName { get; }

		string ImagePath { get; }
	}
}
