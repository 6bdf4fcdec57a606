/*
 * Wraps a native formula record that MRFormBook.GetFormula and GetFormulas fill through its
 * pointer. Product line and base are strings reached through methods. Scalar fields such as
 * iquantity are read and written by value on each access. Colorant, shot, flag and cost fields are
 * exposed as raw native pointers, wrapped in non-owning SWIGTYPE_p_short or SWIGTYPE_p_float
 * objects that depend on this record staying alive.
 */
namespace RaimaNet {

using System;
using System.Runtime.InteropServices;

public class formula_data_wrap : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal formula_data_wrap(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(formula_data_wrap obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~formula_data_wrap() {
    Dispose();
  }

  /// <summary>
  /// The delete runs once at most because swigCMemOwn is cleared first. After that the handle is
  /// zero.
  /// </summary>
  public virtual void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          RaimaNetPINVOKE.delete_formula_data_wrap(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public string getProductLine() {
    return RaimaNetPINVOKE.formula_data_wrap_getProductLine(swigCPtr);
  }

  /// <summary>
  /// The name is passed to native code. A pending exception is thrown after the call.
  /// </summary>
  public void setProductLine(string name) {
    RaimaNetPINVOKE.formula_data_wrap_setProductLine(swigCPtr, name);
    if (RaimaNetPINVOKE.SWIGPendingException.Pending) throw RaimaNetPINVOKE.SWIGPendingException.Retrieve();
  }

  public string getBase() {
    return RaimaNetPINVOKE.formula_data_wrap_getBase(swigCPtr);
  }

  /// <summary>
  /// The base name is passed to native code. A pending exception is thrown after the call.
  /// </summary>
  public void setBase(string name) {
    RaimaNetPINVOKE.formula_data_wrap_setBase(swigCPtr, name);
    if (RaimaNetPINVOKE.SWIGPendingException.Pending) throw RaimaNetPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// The getter yields null for a zero pointer. Otherwise it returns a non-owning wrapper whose
  /// memory belongs to this record. The setter sends the given wrapper's pointer, or zero for null.
  /// </summary>
  public SWIGTYPE_p_short icolorant {
    set {
      RaimaNetPINVOKE.formula_data_wrap_icolorant_set(swigCPtr, SWIGTYPE_p_short.getCPtr(value));
    } 
    get {
      IntPtr cPtr = RaimaNetPINVOKE.formula_data_wrap_icolorant_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_short(cPtr, false);
    } 
  }

  /// <summary>
  /// ishot1, ishot2 and the two flag properties below follow the same pointer pattern as icolorant.
  /// </summary>
  public SWIGTYPE_p_short ishot1 {
    set {
      RaimaNetPINVOKE.formula_data_wrap_ishot1_set(swigCPtr, SWIGTYPE_p_short.getCPtr(value));
    } 
    get {
      IntPtr cPtr = RaimaNetPINVOKE.formula_data_wrap_ishot1_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_short(cPtr, false);
    } 
  }

  public SWIGTYPE_p_short ishot2 {
    set {
      RaimaNetPINVOKE.formula_data_wrap_ishot2_set(swigCPtr, SWIGTYPE_p_short.getCPtr(value));
    } 
    get {
      IntPtr cPtr = RaimaNetPINVOKE.formula_data_wrap_ishot2_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_short(cPtr, false);
    } 
  }

  public SWIGTYPE_p_short ihalf_shot_flag {
    set {
      RaimaNetPINVOKE.formula_data_wrap_ihalf_shot_flag_set(swigCPtr, SWIGTYPE_p_short.getCPtr(value));
    } 
    get {
      IntPtr cPtr = RaimaNetPINVOKE.formula_data_wrap_ihalf_shot_flag_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_short(cPtr, false);
    } 
  }

  public SWIGTYPE_p_short iquarter_shot_flag {
    set {
      RaimaNetPINVOKE.formula_data_wrap_iquarter_shot_flag_set(swigCPtr, SWIGTYPE_p_short.getCPtr(value));
    } 
    get {
      IntPtr cPtr = RaimaNetPINVOKE.formula_data_wrap_iquarter_shot_flag_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_short(cPtr, false);
    } 
  }

  /// <summary>
  /// This is a plain value field: each get or set is one native call and nothing is cached here.
  /// </summary>
  public short iquantity {
    set {
      RaimaNetPINVOKE.formula_data_wrap_iquantity_set(swigCPtr, value);
    } 
    get {
      return RaimaNetPINVOKE.formula_data_wrap_iquantity_get(swigCPtr);
    } 
  }

  public short imisc_flags {
    set {
      RaimaNetPINVOKE.formula_data_wrap_imisc_flags_set(swigCPtr, value);
    } 
    get {
      return RaimaNetPINVOKE.formula_data_wrap_imisc_flags_get(swigCPtr);
    } 
  }

  /// <summary>
  /// The cost is exposed as a float pointer wrapped without ownership. It is null when the native
  /// side returns zero.
  /// </summary>
  public SWIGTYPE_p_float fcost {
    set {
      RaimaNetPINVOKE.formula_data_wrap_fcost_set(swigCPtr, SWIGTYPE_p_float.getCPtr(value));
    } 
    get {
      IntPtr cPtr = RaimaNetPINVOKE.formula_data_wrap_fcost_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_float(cPtr, false);
    } 
  }

  public short imessageID {
    set {
      RaimaNetPINVOKE.formula_data_wrap_imessageID_set(swigCPtr, value);
    } 
    get {
      return RaimaNetPINVOKE.formula_data_wrap_imessageID_get(swigCPtr);
    } 
  }

  /// <summary>
  /// Creates an owned native record, ready to pass to MRFormBook.GetFormula.
  /// </summary>
  public formula_data_wrap() : this(RaimaNetPINVOKE.new_formula_data_wrap(), true) {
  }

}

}
