/*
 * Holds a native short pointer without owning it: there is no Dispose, so the memory stays with
 * whoever created it, and getCPtr turns null into a zero handle.
 */
namespace RaimaNet {

using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_short {
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_short(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_short() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_short obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
