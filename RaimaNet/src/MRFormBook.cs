/*
 * Wraps a native formula-book object and forwards each call to RaimaNetPINVOKE with its pointer.
 * Lookups write their results into vectors and wrapper objects that the caller supplies, and the
 * int each returns comes straight from native code. Calls that take strings or wrapper records
 * check SWIGPendingException afterwards, so a native-side error surfaces as a managed exception.
 */
namespace RaimaNet {

using System;
using System.Runtime.InteropServices;

public class MRFormBook : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  /// <summary>
  /// Wrappers built here with cMemoryOwn false never delete the native object they point to.
  /// </summary>
  internal MRFormBook(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(MRFormBook obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~MRFormBook() {
    Dispose();
  }

  /// <summary>
  /// The null check and owner flag make repeat calls harmless. The finalizer runs this same path.
  /// </summary>
  public virtual void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          RaimaNetPINVOKE.delete_MRFormBook(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public MRFormBook() : this(RaimaNetPINVOKE.new_MRFormBook(), true) {
  }

  /// <summary>
  /// strDBPath is passed to native code as is. Any exception recorded during the call is thrown
  /// before ret is returned.
  /// </summary>
  public int OpenDataBase(string strDBPath) {
    int ret = RaimaNetPINVOKE.MRFormBook_OpenDataBase(swigCPtr, strDBPath);
    if (RaimaNetPINVOKE.SWIGPendingException.Pending) throw RaimaNetPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public bool CloseFB() {
    return RaimaNetPINVOKE.MRFormBook_CloseFB(swigCPtr);
  }

  /// <summary>
  /// Names are appended to the native vector behind results. The return value is passed through
  /// unchanged.
  /// </summary>
  public int GetColorsNames(vectorfbname results) {
    return RaimaNetPINVOKE.MRFormBook_GetColorsNames(swigCPtr, vectorfbname.getCPtr(results));
  }

  public int GetProductLines(vectorformulabookproductline results) {
    return RaimaNetPINVOKE.MRFormBook_GetProductLines(swigCPtr, vectorformulabookproductline.getCPtr(results));
  }

  /// <summary>
  /// colorIndex and productLine select the formula. The data is written through formulaData's
  /// pointer, so both wrappers must still hold live pointers.
  /// </summary>
  public int GetFormula(short colorIndex, formbook_prodline_wrap productLine, formula_data_wrap formulaData) {
    int ret = RaimaNetPINVOKE.MRFormBook_GetFormula(swigCPtr, colorIndex, formbook_prodline_wrap.getCPtr(productLine), formula_data_wrap.getCPtr(formulaData));
    if (RaimaNetPINVOKE.SWIGPendingException.Pending) throw RaimaNetPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// This is like GetFormula but takes no colour index.
  /// </summary>
  public int GetFormulas(formbook_prodline_wrap productLine, formula_data_wrap formulaData) {
    int ret = RaimaNetPINVOKE.MRFormBook_GetFormulas(swigCPtr, formbook_prodline_wrap.getCPtr(productLine), formula_data_wrap.getCPtr(formulaData));
    if (RaimaNetPINVOKE.SWIGPendingException.Pending) throw RaimaNetPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public int GetCans(vectorformulabookcans cans) {
    return RaimaNetPINVOKE.MRFormBook_GetCans(swigCPtr, vectorformulabookcans.getCPtr(cans));
  }

  public void GetColorantNames(vectorstr colorantNames) {
    RaimaNetPINVOKE.MRFormBook_GetColorantNames(swigCPtr, vectorstr.getCPtr(colorantNames));
  }

  /// <summary>
  /// The result owns its native object. Disposing it, or letting it be finalised, deletes that
  /// object.
  /// </summary>
  public formbook_config_wrap GetFormulaBookConfig() {
    return new formbook_config_wrap(RaimaNetPINVOKE.MRFormBook_GetFormulaBookConfig(swigCPtr), true);
  }

  /// <summary>
  /// colorName and colorNumber go in as strings next to the colour record's pointer. A pending
  /// native exception is rethrown before the result is returned.
  /// </summary>
  public int GetColorsName(formbook_color_wrap colorwRap, string colorName, string colorNumber) {
    int ret = RaimaNetPINVOKE.MRFormBook_GetColorsName(swigCPtr, formbook_color_wrap.getCPtr(colorwRap), colorName, colorNumber);
    if (RaimaNetPINVOKE.SWIGPendingException.Pending) throw RaimaNetPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

}

}
