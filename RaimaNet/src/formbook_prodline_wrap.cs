/*
 * Wraps a native product-line record holding a product-line name and two option strings, each read
 * and written through paired methods. MRFormBook.GetFormula and GetFormulas take it as input,
 * passing its native pointer. The public constructor owns the record and Dispose deletes it.
 */
namespace RaimaNet {

using System;
using System.Runtime.InteropServices;

public class formbook_prodline_wrap : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal formbook_prodline_wrap(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(formbook_prodline_wrap obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~formbook_prodline_wrap() {
    Dispose();
  }

  /// <summary>
  /// Deletes the native record only when it is owned. Zeroing the handle afterwards makes repeat
  /// calls do nothing.
  /// </summary>
  public virtual void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          RaimaNetPINVOKE.delete_formbook_prodline_wrap(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public string getProductLine() {
    return RaimaNetPINVOKE.formbook_prodline_wrap_getProductLine(swigCPtr);
  }

  /// <summary>
  /// The string is copied into the native record. Any native exception recorded during the call is
  /// thrown here.
  /// </summary>
  public void setProductLine(string name) {
    RaimaNetPINVOKE.formbook_prodline_wrap_setProductLine(swigCPtr, name);
    if (RaimaNetPINVOKE.SWIGPendingException.Pending) throw RaimaNetPINVOKE.SWIGPendingException.Retrieve();
  }

  public string getOption2() {
    return RaimaNetPINVOKE.formbook_prodline_wrap_getOption2(swigCPtr);
  }

  /// <summary>
  /// This follows the same pattern as setProductLine, with the pending-exception check after the
  /// native call.
  /// </summary>
  public void setOption2(string value) {
    RaimaNetPINVOKE.formbook_prodline_wrap_setOption2(swigCPtr, value);
    if (RaimaNetPINVOKE.SWIGPendingException.Pending) throw RaimaNetPINVOKE.SWIGPendingException.Retrieve();
  }

  public string getOption3() {
    return RaimaNetPINVOKE.formbook_prodline_wrap_getOption3(swigCPtr);
  }

  public void setOption3(string value) {
    RaimaNetPINVOKE.formbook_prodline_wrap_setOption3(swigCPtr, value);
    if (RaimaNetPINVOKE.SWIGPendingException.Pending) throw RaimaNetPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Allocates a new native record that this wrapper owns.
  /// </summary>
  public formbook_prodline_wrap() : this(RaimaNetPINVOKE.new_formbook_prodline_wrap(), true) {
  }

}

}
