/*
 * Wraps a native formula-book configuration record. Strings are read and written through methods,
 * and numeric fields through properties that reach the native fields on every access, with nothing
 * cached. Both the public constructor and MRFormBook.GetFormulaBookConfig produce owning
 * instances. ican_multiplier is exposed as a raw pointer, so reading it yields a non-owning
 * SWIGTYPE_p_short tied to this record's memory.
 */
namespace RaimaNet {

using System;
using System.Runtime.InteropServices;

public class formbook_config_wrap : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal formbook_config_wrap(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(formbook_config_wrap obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~formbook_config_wrap() {
    Dispose();
  }

  /// <summary>
  /// Deletes the native record only when this wrapper owns it. It then zeroes the handle, so later
  /// calls do nothing.
  /// </summary>
  public virtual void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          RaimaNetPINVOKE.delete_formbook_config_wrap(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public string getName() {
    return RaimaNetPINVOKE.formbook_config_wrap_getName(swigCPtr);
  }

  /// <summary>
  /// Setters check for a pending native exception and throw it here. Getters skip that check.
  /// </summary>
  public void setName(string name) {
    RaimaNetPINVOKE.formbook_config_wrap_setName(swigCPtr, name);
    if (RaimaNetPINVOKE.SWIGPendingException.Pending) throw RaimaNetPINVOKE.SWIGPendingException.Retrieve();
  }

  public string getVersion() {
    return RaimaNetPINVOKE.formbook_config_wrap_getVersion(swigCPtr);
  }

  public void setVersion(string version) {
    RaimaNetPINVOKE.formbook_config_wrap_setVersion(swigCPtr, version);
    if (RaimaNetPINVOKE.SWIGPendingException.Pending) throw RaimaNetPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// index picks which can name to read. No range check is made on the managed side.
  /// </summary>
  public string getCanName(int index) {
    return RaimaNetPINVOKE.formbook_config_wrap_getCanName(swigCPtr, index);
  }

  /// <summary>
  /// index picks the slot to write, with no managed-side range check. A pending native exception is
  /// thrown after the call.
  /// </summary>
  public void setCanName(int index, string can_name) {
    RaimaNetPINVOKE.formbook_config_wrap_setCanName(swigCPtr, index, can_name);
    if (RaimaNetPINVOKE.SWIGPendingException.Pending) throw RaimaNetPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// The getter returns null for a zero pointer. Otherwise it returns a wrapper that does not own
  /// the memory and depends on this record staying alive. The setter passes the given wrapper's
  /// pointer, or zero for null.
  /// </summary>
  public SWIGTYPE_p_short ican_multiplier {
    set {
      RaimaNetPINVOKE.formbook_config_wrap_ican_multiplier_set(swigCPtr, SWIGTYPE_p_short.getCPtr(value));
    } 
    get {
      IntPtr cPtr = RaimaNetPINVOKE.formbook_config_wrap_ican_multiplier_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_short(cPtr, false);
    } 
  }

  /// <summary>
  /// Each access is a separate native call, so two reads can differ if native code changes the
  /// field in between.
  /// </summary>
  public short ishot_size2 {
    set {
      RaimaNetPINVOKE.formbook_config_wrap_ishot_size2_set(swigCPtr, value);
    } 
    get {
      return RaimaNetPINVOKE.formbook_config_wrap_ishot_size2_get(swigCPtr);
    } 
  }

  public short ihalf_shot_flag {
    set {
      RaimaNetPINVOKE.formbook_config_wrap_ihalf_shot_flag_set(swigCPtr, value);
    } 
    get {
      return RaimaNetPINVOKE.formbook_config_wrap_ihalf_shot_flag_get(swigCPtr);
    } 
  }

  public short iquarter_shot_flag {
    set {
      RaimaNetPINVOKE.formbook_config_wrap_iquarter_shot_flag_set(swigCPtr, value);
    } 
    get {
      return RaimaNetPINVOKE.formbook_config_wrap_iquarter_shot_flag_get(swigCPtr);
    } 
  }

  public short iunit_type {
    set {
      RaimaNetPINVOKE.formbook_config_wrap_iunit_type_set(swigCPtr, value);
    } 
    get {
      return RaimaNetPINVOKE.formbook_config_wrap_iunit_type_get(swigCPtr);
    } 
  }

  /// <summary>
  /// Creates a fresh native record and takes ownership of it.
  /// </summary>
  public formbook_config_wrap() : this(RaimaNetPINVOKE.new_formbook_config_wrap(), true) {
  }

}

}
