/*
 * Exception that holds an EyeOneProResult in its settable Error property, with or without a
 * message.
 */
using System;

namespace InstrumentDrivers.EyeOnePro
{
  public class EyeOneProDeviceException : Exception
  {
    public EyeOneProResult Error { get; set; }
    
    public EyeOneProDeviceException(EyeOneProResult error) : base()
    {
      Error = error;
    }

    public EyeOneProDeviceException(EyeOneProResult error, string message) : base(message)
    {
      Error = error;
    }
  }
}
