/*
 * Wraps an instrument driver manager for two kinds of device, spot and portable, mostly by
 * forwarding calls one to one. Selection lists always begin with a None entry, and choosing None
 * tears a connection down instead of building one. Calibration plaque readings are kept in two
 * observable collections that are cleared and refilled in place from the driver's parallel arrays.
 * Because the Get...Values methods return those same instances, a caller bound to one sees later
 * refills, unless the property setters swap the collection out. Call SetCalPlaqueValues or
 * SetPortableCalPlaqueValues after connecting to load the current readings.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using InstrumentDrivers;


namespace Dalmelor.Housekeeping.Instruments
{
    public class InstrumentModel : IInstrumentModel
    {
        private readonly IInstrumentDriverManager _instrumentDriverManager;
        private readonly InstrumentItemTemplateFactory _instrumentItemFactory;
        /// <summary>
        /// Spot readings; the same instance is handed out by GetCalPlaqueValues and refilled by
        /// SetPlaqueListItems.
        /// </summary>
        private ObservableCollection<CalPlaqueItem> _calPlaqueList;
        /// <summary>
        /// Portable counterpart of the spot list, handled the same way by the Portable methods.
        /// </summary>
        private ObservableCollection<CalPlaqueItem> _portableCalPlaqueList;

        public InstrumentModel(IInstrumentDriverManager instrumentDriverManager,
                               InstrumentItemTemplateFactory instrumentItemFactory)
        {
            _instrumentDriverManager = instrumentDriverManager;
            _instrumentItemFactory = instrumentItemFactory;
            // Both collections start empty, so the getters never return null unless a property
            // setter assigns null.
            _calPlaqueList = new ObservableCollection<CalPlaqueItem>();
            _portableCalPlaqueList = new ObservableCollection<CalPlaqueItem>();
        }

        /// <summary>
        /// Uses a default item factory when none is injected.
        /// </summary>
        public InstrumentModel(IInstrumentDriverManager instrumentDriverManager) 
            : this(instrumentDriverManager, new InstrumentItemTemplateFactory())
        {
        }

        public IEnumerable<IInstrumentItemTemplate> GetAvailableInstruments()
        {
            // The None entry is placed first, ahead of any driver device. For example, two
            // supported spot devices yield three items, None followed by the two devices in driver
            // order.
            var list = new List<IInstrumentItemTemplate>{_instrumentItemFactory.Create(InstrumentType.None)};

            // Each device type reported by the driver becomes one template, in the driver's order.
            list.AddRange(_instrumentDriverManager.GetSupportedSpotDevices().
                                                   Select(instrumentType => _instrumentItemFactory.Create(instrumentType)));
            return list;
        }

        public IEnumerable<IInstrumentItemTemplate> GetAvailablePortableInstruments()
        {
            // Same shape as the spot list: None first, then the driver's portable devices.
            var list = new List<IInstrumentItemTemplate> { _instrumentItemFactory.Create(InstrumentType.None) };

            list.AddRange(_instrumentDriverManager.GetSupportedPortableDevices().
                                                   Select(instrumentType => _instrumentItemFactory.Create(instrumentType)));

            return list;
        }

        public void AttemptAutoConnection(InstrumentType instrumentValue)
        {
            // None means no instrument is selected, so the existing connection is destroyed
            // instead of a new one being attempted.
            if (instrumentValue != InstrumentType.None)
                _instrumentDriverManager.GetSpotDeviceAutoConnection(instrumentValue);
            else
                _instrumentDriverManager.DestroyConnection();
        }

        public void AttemptPortableAutoConnection(InstrumentType instrumentType)
        {
            // Mirrors AttemptAutoConnection for the portable device, again treating None as a
            // request to disconnect.
            if (instrumentType != InstrumentType.None)
                _instrumentDriverManager.CreatePortableDeviceConnection(instrumentType);
            else
                _instrumentDriverManager.DestroyPortableConnection();
        }

        public ObservableCollection<CalPlaqueItem> GetCalPlaqueValues()
        {
            // Returns the live collection, not a copy, so callers see later refills.
            return CalPlaqueList;
        }

        public ObservableCollection<CalPlaqueItem> GetPortableCalPlaqueValues()
        {
            return PortableCalPlaqueList;
        }

        public void SetCalPlaqueValues()
        {
            // Thin wrapper that refills the spot list from the driver.
            SetPlaqueListItems();
        }

        public void SetPortableCalPlaqueValues()
        {
            SetPortablePlaqueListItems();
        }

        public string GetPortableInstrumentSerialNumber()
        {
            // These getters pass straight through to the driver manager.
            return _instrumentDriverManager.GetPortableInstrumentInformationSerialNumber();
        }

        public string GetPortableInstrumentFirmwareVersion()
        {
            return _instrumentDriverManager.GetPortableInstrumentFirmwareVersion();
        }

        public string GetPortableInstrumentPartNumber()
        {
            return _instrumentDriverManager.GetPortableInstrumentPartNumber();
        }

        public void EnablePortableInstrumentConnectionInformation()
        {
            _instrumentDriverManager.EnablePortableInstrumentConnectionInformation();
        }

        public void DisablePortableInstrumentConnectionInformation()
        {
            _instrumentDriverManager.DisablePortableInstrumentConnectionInformation();
        }

        public void EnableInstrumentConnectionInformation()
        {
            _instrumentDriverManager.EnableInstrumentConnectionInformation();
        }

        public void DisableInstrumentConnectionInformation()
        {
            _instrumentDriverManager.DisableInstrumentConnectionInformation();
        }

        public string GetInstrumentSerialNumber()
        {
            return _instrumentDriverManager.GetInstrumentInformationSerialNumber();
        }

        public string GetInstrumentFirmwareVersion()
        {
            return _instrumentDriverManager.GetInstrumentFirmwareVersion();
        }

        public string GetInstrumentPartNumber()
        {
            return _instrumentDriverManager.GetInstrumentPartNumber();
        }

        /// <summary>
        /// Forwards the selected type unchanged; the None case is left to the driver manager.
        /// </summary>
        public void RecreateInstrumentConnection(InstrumentType instrumentSelected)
        {
            _instrumentDriverManager.RecreateInstrumentConnection(instrumentSelected);
        }

        #region Properties
        public ObservableCollection<CalPlaqueItem> CalPlaqueList
        {
            get { return _calPlaqueList; }
            // Replacing the collection means later refills go to the new instance, and holders of
            // the old one stop seeing updates.
            set { _calPlaqueList = value; }
        }

        public ObservableCollection<CalPlaqueItem> PortableCalPlaqueList
        {
            get { return _portableCalPlaqueList; }
            set { _portableCalPlaqueList = value; }
        }
        #endregion

        public void SetPlaqueListItems()
        {
            // Cleared first so a refill replaces the old readings rather than appending to them.
            _calPlaqueList.Clear();

            string[] wavelenReference = _instrumentDriverManager.GetCalWavelengths();
            double[] calValueReference = _instrumentDriverManager.GetCalPlaqueValues();

            // The wavelength array sets the item count, and each value is paired by index. The
            // values array must be at least as long, because a shorter one throws partway through
            // and leaves the list partly filled. Extra values are ignored: three wavelengths with
            // four values give three items.
            for (var iCount = 0; iCount < wavelenReference.Length; iCount++)
            {
                _calPlaqueList.Add(new CalPlaqueItem
                                       {
                                           Wavelength = wavelenReference[iCount],
                                           Value = calValueReference[iCount]
                                       });
            }
        }

        public void SetPortablePlaqueListItems()
        {
            // Same clear-then-refill as the spot list, using the driver's portable arrays.
            _portableCalPlaqueList.Clear();

            string[] wavelenReference = _instrumentDriverManager.GetPortableCalWavelengths();
            double[] calValueReference = _instrumentDriverManager.GetPortableCalPlaqueValues();

            // Same index pairing as the spot loop: the portable values array must be at least as
            // long as the wavelengths.
            for (var iCount = 0; iCount < wavelenReference.Length; iCount++)
            {
                _portableCalPlaqueList.Add(new CalPlaqueItem
                                       {
                                           Wavelength = wavelenReference[iCount],
                                           Value = calValueReference[iCount]
                                       });
            }
        }

        public bool IsConnectionCreated()
        {
            return _instrumentDriverManager.IsConnectionCreated();
        }

        public bool IsPortableConnectionCreated()
        {
            return _instrumentDriverManager.IsPortableConnectionCreated();
        }

        public bool IsConditionalAveragingSupported()
        {
            return _instrumentDriverManager.IsConditionalAveragingSupported();
        }

        public bool IsAutoSheenSupported()
        {
            return _instrumentDriverManager.IsAutoSheenSupported();
        }

        /// <summary>
        /// Forwards to the driver's IsConnected, which is a separate call from IsConnectionCreated
        /// above.
        /// </summary>
        public bool IsInstrumentConnected()
        {
            return _instrumentDriverManager.IsConnected();
        }
    }

    /// <summary>
    /// One row of the plaque display, pairing a wavelength label with its calibration value.
    /// </summary>
    public class CalPlaqueItem
    {
        public string Wavelength { get; set; }
        public double Value { get; set; }
    }
}
