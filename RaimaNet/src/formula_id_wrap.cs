/*
 * Wraps a native formula identifier made of a name, a number string and an unsigned iindex field.
 * The strings go through get/set methods that rethrow native errors, and iindex is read and
 * written directly on each access. The public constructor owns the record, and Dispose or the
 * finalizer deletes it once.
 */
namespace RaimaNet {

using System;
using System.Runtime.InteropServices;

public class formula_id_wrap : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal formula_id_wrap(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(formula_id_wrap obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~formula_id_wrap() {
    Dispose();
  }

  /// <summary>
  /// The owner flag is cleared before the delete and the handle zeroed after, so a second call does
  /// nothing.
  /// </summary>
  public virtual void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          RaimaNetPINVOKE.delete_formula_id_wrap(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public string getName() {
    return RaimaNetPINVOKE.formula_id_wrap_getName(swigCPtr);
  }

  public void setName(string name) {
    RaimaNetPINVOKE.formula_id_wrap_setName(swigCPtr, name);
    if (RaimaNetPINVOKE.SWIGPendingException.Pending) throw RaimaNetPINVOKE.SWIGPendingException.Retrieve();
  }

  public string getNumber() {
    return RaimaNetPINVOKE.formula_id_wrap_getNumber(swigCPtr);
  }

  /// <summary>
  /// The number is sent as a string. A pending native exception is thrown afterwards.
  /// </summary>
  public void setNumber(string name) {
    RaimaNetPINVOKE.formula_id_wrap_setNumber(swigCPtr, name);
    if (RaimaNetPINVOKE.SWIGPendingException.Pending) throw RaimaNetPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// ushort keeps the managed value in 0 to 65535. The write goes straight to the native field.
  /// </summary>
  public ushort iindex {
    set {
      RaimaNetPINVOKE.formula_id_wrap_iindex_set(swigCPtr, value);
    } 
    get {
      return RaimaNetPINVOKE.formula_id_wrap_iindex_get(swigCPtr);
    } 
  }

  public formula_id_wrap() : this(RaimaNetPINVOKE.new_formula_id_wrap(), true) {
  }

}

}
