namespace InstrumentDrivers
{
    /// <summary>
    /// Class allowing setting instrument spot size
    /// </summary>
    public class SpotSizeModel
    {
        private readonly InstrumentDriverManager _instrumentDriverManager;
        private ESpotSize _lastKnownSpotSize;
        /// <summary>
        /// Large is the assumed state until the instrument is read or set. It is also the value
        /// IsSpotSizeStillDefaultSize compares against.
        /// </summary>
        private const ESpotSize DefaultSpotSize = ESpotSize.Large;

        /// <summary>
        /// Initializes a new instance of the <see cref="SpotSizeModel"/> class.
        /// </summary>
        /// <param name="instrumentDriverManager">The instrument driver manager to use.</param>
        public SpotSizeModel(InstrumentDriverManager instrumentDriverManager)
        {
            _instrumentDriverManager = instrumentDriverManager;
            _lastKnownSpotSize = DefaultSpotSize;
        }

        /// <summary>
        /// This constructor leaves the manager null, so a derived class must override every virtual
        /// method that uses it.
        /// </summary>
        protected SpotSizeModel() { }

        /// <summary>
        /// Determines whether or not setting spot size is supported for this instrument driver
        /// </summary>
        /// <returns></returns>
        public virtual bool IsChangeSpotSizeSupported()
        {
            // The connection check comes first, so the driver is asked about spot-size support
            // only when a connection exists.
            return _instrumentDriverManager.IsConnectionCreated() && _instrumentDriverManager.IsChangeSpotSizeSupported();
        }

        /// <summary>
        /// Returns instrument's current SpotSize
        /// </summary>
        /// <returns></returns>
        public virtual ESpotSize GetCurrentSpotSize()
        {
            ESpotSize spotSize = _instrumentDriverManager.GetCurrentSpotSize();
            // The cached value is refreshed whenever the real size is read, and is used later by
            // IsSpotSizeStillDefaultSize.
            _lastKnownSpotSize = spotSize;
            return spotSize;
        }
        
        /// <summary>
        /// Sets the instruments spot size
        /// </summary>
        /// <param name="spotSize"></param>
        public virtual void SetSpotSize(ESpotSize spotSize)
        {
            // Any value other than Small, including an undefined enum value, is treated as Large.
            if (spotSize == ESpotSize.Small)
            {
                _instrumentDriverManager.SetSmallSpotSize();
                // The cache is updated only after the driver call returns. If the setter throws,
                // the previous value is kept.
                _lastKnownSpotSize = ESpotSize.Small;
                return;
            }

            _instrumentDriverManager.SetLargeSpotSize();
            _lastKnownSpotSize = ESpotSize.Large;
        }

        /// <summary>
        /// Determines whether or not the spotsize is still at a size that was set
        /// by an internal method.  This will drive what happens when the instrument
        /// goes to disconnect.  Currently this can only go from small to large
        /// </summary>
        /// <returns></returns>
        public virtual bool IsSpotSizeStillDefaultSize()
        {
            // This relies only on the cached value, with no driver call, so it can be checked at
            // disconnect time.
            return _lastKnownSpotSize == DefaultSpotSize;
        }

        /// <summary>
        /// Sets the spot size to large if supported
        /// </summary>
        public virtual void SetSpotSizeToDefaultLargeSize()
        {
            if (IsChangeSpotSizeSupported())
            {
                // Setting the spot needs a spot-measurement connection. The connection is opened
                // and closed around the setter.
                _instrumentDriverManager.ConnectForSpotMeasurement();
                SetSpotSize(ESpotSize.Large);
                // If SetSpotSize throws, this disconnect is skipped and the connection stays open.
                _instrumentDriverManager.DisconnectSpotMeasurement();
            }
        }

        /// <summary>
        /// Sets the spot size back to the default spot size.  This means if the normal position
        /// is portrait, then set the default to large.  If it is connected in a landscape or
        /// commonly used position that large spot will be the spot size.
        /// </summary>
        public virtual void SetDefaultSpotSize()
        {
            if (IsChangeSpotSizeSupported())
            {
                _instrumentDriverManager.ConnectForSpotMeasurement();

                // Set spot to large if in the normal "portrait" position
                ESpotSize spotSize = _instrumentDriverManager.IsInstrumentPositionNormal() ? ESpotSize.Large : ESpotSize.Small;
                SetSpotSize(spotSize);
                _instrumentDriverManager.DisconnectSpotMeasurement();
            }
        }
    }
}
