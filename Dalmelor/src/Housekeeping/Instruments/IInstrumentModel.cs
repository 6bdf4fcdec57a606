/*
 * Handles instrument selection and connection in two parallel groups, a main set and a set whose
 * names carry Portable. Each group lists IInstrumentItemTemplate entries and attempts
 * auto-connection by InstrumentType. Each also reports firmware, serial and part number strings,
 * enables or disables connection information, and exposes calibration plaque values as an
 * ObservableCollection of CalPlaqueItem. Only the main group has connection recreation and the
 * conditional averaging and auto sheen capability checks.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using InstrumentDrivers;

namespace Dalmelor.Housekeeping.Instruments
{
	public interface IInstrumentModel
	{
		IEnumerable<IInstrumentItemTemplate> GetAvailableInstruments();

		IEnumerable<IInstrumentItemTemplate> GetAvailablePortableInstruments();

		void AttemptAutoConnection(InstrumentType instrumentValue);

		void AttemptPortableAutoConnection(InstrumentType instrumentType);

		bool IsInstrumentConnected();

		string GetInstrumentFirmwareVersion();

		string GetInstrumentSerialNumber();

		string GetInstrumentPartNumber();

		void EnableInstrumentConnectionInformation();

		void DisableInstrumentConnectionInformation();

		void RecreateInstrumentConnection(InstrumentType instrumentSelected);

		ObservableCollection<CalPlaqueItem> GetCalPlaqueValues();

		/// <summary>
		/// Takes no arguments, so whatever it applies has to come from state the implementation
		/// already holds.
		/// </summary>
		void SetCalPlaqueValues();

		bool IsConnectionCreated();

		bool IsConditionalAveragingSupported();

		bool IsAutoSheenSupported();

		void SetPortableCalPlaqueValues();

		string GetPortableInstrumentSerialNumber();

		string GetPortableInstrumentFirmwareVersion();

		string GetPortableInstrumentPartNumber();

		void EnablePortableInstrumentConnectionInformation();

		void DisablePortableInstrumentConnectionInformation();

		bool IsPortableConnectionCreated();

		ObservableCollection<CalPlaqueItem> GetPortableCalPlaqueValues();
	}
}
