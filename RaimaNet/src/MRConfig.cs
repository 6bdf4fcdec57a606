/*
 * Wraps a native configuration object and forwards every query to a RaimaNetPINVOKE function along
 * with that object's pointer. The public constructor creates the native object and owns it, so
 * Dispose or the finalizer deletes it. Each database-listing method fills a vectordbwrap that the
 * caller passes in and returns nothing.
 */
namespace RaimaNet {

using System;
using System.Runtime.InteropServices;

public class MRConfig : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  /// <summary>
  /// cMemoryOwn decides whether Dispose deletes the native object. HandleRef keeps this wrapper
  /// reachable while its pointer is in use by a native call.
  /// </summary>
  internal MRConfig(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// A null wrapper maps to a zero handle, so null can be passed on to native code.
  /// </summary>
  internal static HandleRef getCPtr(MRConfig obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~MRConfig() {
    Dispose();
  }

  /// <summary>
  /// swigCMemOwn is cleared before the delete and the handle is zeroed after it, so a second call
  /// skips both steps. lock(this) keeps two Dispose calls from deleting the same pointer.
  /// </summary>
  public virtual void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          RaimaNetPINVOKE.delete_MRConfig(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public MRConfig() : this(RaimaNetPINVOKE.new_MRConfig(), true) {
  }

  public string GetInstallDirectory() {
    return RaimaNetPINVOKE.MRConfig_GetInstallDirectory(swigCPtr);
  }

  /// <summary>
  /// The results are written into the native vector behind databases. A disposed vector would pass
  /// a zero pointer here.
  /// </summary>
  public void GetInstalledFormulaBookDatabases(vectordbwrap databases) {
    RaimaNetPINVOKE.MRConfig_GetInstalledFormulaBookDatabases(swigCPtr, vectordbwrap.getCPtr(databases));
  }

  public void GetInstalledFandeckDatabases(vectordbwrap databases) {
    RaimaNetPINVOKE.MRConfig_GetInstalledFandeckDatabases(swigCPtr, vectordbwrap.getCPtr(databases));
  }

  public void GetInstalledPaintDatabases(vectordbwrap databases) {
    RaimaNetPINVOKE.MRConfig_GetInstalledPaintDatabases(swigCPtr, vectordbwrap.getCPtr(databases));
  }

  public void GetInstalledScreenSaverDatabases(vectordbwrap databases) {
    RaimaNetPINVOKE.MRConfig_GetInstalledScreenSaverDatabases(swigCPtr, vectordbwrap.getCPtr(databases));
  }

  public void GetInstalledLogoDatabases(vectordbwrap databases) {
    RaimaNetPINVOKE.MRConfig_GetInstalledLogoDatabases(swigCPtr, vectordbwrap.getCPtr(databases));
  }

  public void GetInstalledPaintLineDatabases(vectordbwrap databases) {
    RaimaNetPINVOKE.MRConfig_GetInstalledPaintLineDatabases(swigCPtr, vectordbwrap.getCPtr(databases));
  }

  /// <summary>
  /// The value comes straight from native code with no conversion.
  /// </summary>
  public uint GetCBO() {
    return RaimaNetPINVOKE.MRConfig_GetCBO(swigCPtr);
  }

}

}
