/*
 * Plain containers for a measured reflectance curve: the measuring geometry and instrument name,
 * plus a list of wavelength and value pairs.
 */
using System.Collections.Generic;
using ColorLibWrapper.ColorSpace;

namespace SoldaTix
{
    public class ReflectanceValue
    {
        public int Wavelength { get; set; }

        public float Value { get; set; }

    }

    public class Reflectance
    {
        public EGeometry Geometry { get; set; }

        public string InstrumentName { get; set; }

        public List<ReflectanceValue> ReflectanceValues { get; set; }
    }
}
