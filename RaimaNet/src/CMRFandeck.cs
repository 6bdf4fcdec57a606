/*
 * Wraps one native object through a handle and forwards the database open, close and create calls,
 * plus the fandeck color read and add calls, to RaimaNetPINVOKE, passing the stored handle first.
 * The public constructor creates the native object and marks it owned. Dispose or the finalizer
 * then hands it to delete_CMRFandeck once, and any call after that passes a zero pointer. Only
 * OpenDatabase and CreateNewDatabase, which both take a path string, check for a pending native
 * exception after the call.
 */
namespace RaimaNet {

using System;
using System.Runtime.InteropServices;

public class CMRFandeck : IDisposable {
  /// <summary>
  /// HandleRef pairs the pointer with this wrapper, so the wrapper stays alive while a native call
  /// that uses it is still running.
  /// </summary>
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal CMRFandeck(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(CMRFandeck obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~CMRFandeck() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        // The flag is cleared and the handle zeroed inside the lock. A second Dispose, such as one
        // from the finalizer after an explicit call, therefore finds a zero handle and skips the
        // delete.
        if (swigCMemOwn) {
          swigCMemOwn = false;
          RaimaNetPINVOKE.delete_CMRFandeck(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public CMRFandeck() : this(RaimaNetPINVOKE.new_CMRFandeck(), true) {
  }

  public int OpenDatabase(string strDBPath) {
    int ret = RaimaNetPINVOKE.CMRFandeck_OpenDatabase(swigCPtr, strDBPath);
    if (RaimaNetPINVOKE.SWIGPendingException.Pending) throw RaimaNetPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public bool CloseDatabase() {
    bool ret = RaimaNetPINVOKE.CMRFandeck_CloseDatabase(swigCPtr);
    return ret;
  }

  public bool CreateNewDatabase(string strDBPath) {
    bool ret = RaimaNetPINVOKE.CMRFandeck_CreateNewDatabase(swigCPtr, strDBPath);
    if (RaimaNetPINVOKE.SWIGPendingException.Pending) throw RaimaNetPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public int GetFandeckColors(vectorfandeckdata results) {
    int ret = RaimaNetPINVOKE.CMRFandeck_GetFandeckColors(swigCPtr, vectorfandeckdata.getCPtr(results));
    return ret;
  }

  public bool AddFandeckColor(fandeck_color_wrap fandeckColor) {
    bool ret = RaimaNetPINVOKE.CMRFandeck_AddFandeckColor(swigCPtr, fandeck_color_wrap.getCPtr(fandeckColor));
    return ret;
  }

  public bool AddFandeckColors(vectorfandeckdata fandeckColors) {
    bool ret = RaimaNetPINVOKE.CMRFandeck_AddFandeckColors(swigCPtr, vectorfandeckdata.getCPtr(fandeckColors));
    return ret;
  }
}
}
