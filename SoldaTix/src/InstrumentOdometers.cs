#region Using

#endregion

namespace SoldaTix
{
    /// <summary>
    /// Hold the Odometer values for instrument usage
    /// </summary>
    public class InstrumentOdometers
    {
        /// <summary>
        /// Count of the number of measurements
        /// </summary>
        public long Measurements { get; set; }

        /// <summary>
        /// Count of the number of calibrations
        /// </summary>
        public long Calibrations { get; set; }

        /// <summary>
        /// Count of the number of seconds used by the filter wheel
        /// </summary>
        public long FilterWheelSeconds { get; set; }

        /// <summary>
        /// Count of the number of seconds used by the incadesent lamp
        /// </summary>
        public long Illum1Seconds { get; set; }

        /// <summary>
        /// Count of the number of seconds used by the second illuminant
        /// </summary>
        public long Illum2Seconds { get; set; }

        /// <summary>
        /// Count of the number of seconds used by the LED Lamp
        /// </summary>
        public long Illum3Seconds { get; set; }

        /// <summary>
        /// -1 marks a counter that has not been read from the instrument, as against a real count
        /// of zero.
        /// </summary>
        public InstrumentOdometers()
        {
            Measurements = -1;
            Calibrations = -1;
            FilterWheelSeconds = -1;
            Illum1Seconds = -1;
            Illum2Seconds = -1;
            Illum3Seconds = -1;
        }
    }
}
