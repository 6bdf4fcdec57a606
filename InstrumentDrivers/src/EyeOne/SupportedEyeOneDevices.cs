/*
 * Lists supported EyeOne spot devices; the base list is empty, and the method is virtual.
 */
using System.Collections.Generic;

namespace InstrumentDrivers.EyeOne
{
  public class SupportedEyeOneDevices
  {
    public virtual IEnumerable<InstrumentType> GetSupportedEyeOneDevices()
    {
      return new List<InstrumentType>();
    }
  }
}
