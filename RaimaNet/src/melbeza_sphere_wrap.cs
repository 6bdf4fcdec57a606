/*
 * Wraps a native record pairing a fandeck card string with two float pointers, fsphere_in and
 * fsphere_ex. The card string is copied through get/set methods that rethrow native errors. The
 * float fields come back as non-owning SWIGTYPE_p_float wrappers that point into this record, so
 * they are valid only while it stays alive.
 */
namespace RaimaNet {

using System;
using System.Runtime.InteropServices;

public class melbeza_sphere_wrap : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal melbeza_sphere_wrap(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(melbeza_sphere_wrap obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~melbeza_sphere_wrap() {
    Dispose();
  }

  /// <summary>
  /// The native record is deleted only when it is owned. The handle is then zeroed, so later calls
  /// do nothing.
  /// </summary>
  public virtual void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          RaimaNetPINVOKE.delete_melbeza_sphere_wrap(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public string getFandeckCard() {
    return RaimaNetPINVOKE.melbeza_sphere_wrap_getFandeckCard(swigCPtr);
  }

  /// <summary>
  /// The card name is passed to native code. A pending exception is thrown after the call.
  /// </summary>
  public void setFandeckCard(string name) {
    RaimaNetPINVOKE.melbeza_sphere_wrap_setFandeckCard(swigCPtr, name);
    if (RaimaNetPINVOKE.SWIGPendingException.Pending) throw RaimaNetPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// The getter returns null for a zero pointer. Otherwise it returns a non-owning wrapper. The
  /// setter passes the given wrapper's pointer, or zero for null.
  /// </summary>
  public SWIGTYPE_p_float fsphere_in {
    set {
      RaimaNetPINVOKE.melbeza_sphere_wrap_fsphere_in_set(swigCPtr, SWIGTYPE_p_float.getCPtr(value));
    } 
    get {
      IntPtr cPtr = RaimaNetPINVOKE.melbeza_sphere_wrap_fsphere_in_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_float(cPtr, false);
    } 
  }

  /// <summary>
  /// This property follows the same pointer handling as fsphere_in.
  /// </summary>
  public SWIGTYPE_p_float fsphere_ex {
    set {
      RaimaNetPINVOKE.melbeza_sphere_wrap_fsphere_ex_set(swigCPtr, SWIGTYPE_p_float.getCPtr(value));
    } 
    get {
      IntPtr cPtr = RaimaNetPINVOKE.melbeza_sphere_wrap_fsphere_ex_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_float(cPtr, false);
    } 
  }

  /// <summary>
  /// Allocates a native record owned by this wrapper.
  /// </summary>
  public melbeza_sphere_wrap() : this(RaimaNetPINVOKE.new_melbeza_sphere_wrap(), true) {
  }

}

}
