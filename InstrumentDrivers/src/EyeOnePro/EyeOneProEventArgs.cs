/*
 * Event arguments carrying the EyeOneProWrapper that raised or concerns the event.
 */
using System;

namespace InstrumentDrivers.EyeOnePro
{
  public class EyeOneProEventArgs : EventArgs
  {
    public EyeOneProWrapper Device { get; }

    public EyeOneProEventArgs(EyeOneProWrapper wrapper)
    {
      Device = wrapper;
    }
  }
}
