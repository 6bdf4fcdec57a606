using System.Collections.Generic;

namespace InstrumentDrivers.EyeOnePro
{
    public class SupportedEyeOneDevices
    {
        /// <summary>
        /// Virtual so subclasses can widen the list; the base class returns only
        /// InstrumentType.EyeOne.
        /// </summary>
        public virtual IEnumerable<InstrumentType> GetSupportedEyeOneDevices()
        {
            var supportedDevices = new List<InstrumentType>
            {
                InstrumentType.EyeOne
            };
            // A new list is returned on every call, so callers may modify it freely.
            return supportedDevices;
        }
    }
}
