namespace Dalmelor.Housekeeping.Dispenser
{
    using System.Collections.Generic;
    using SoldaTix;
    using GalsaRio.MelbeZa;

    /// <summary>
    /// ColorantSet object to house the colorant set values including the colorant values
    /// </summary>
    public class ColorantSet : IColorantSet
    {
        public string Name { get; set; }
        /// <summary>
        /// The first entry may be the deselect placeholder, which UpdateColorants removes from this
        /// list.
        /// </summary>
        public List<DisplayPigment> ColorantList { get; set; }
    }
}
