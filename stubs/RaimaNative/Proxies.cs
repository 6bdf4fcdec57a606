// Stand-in for the SWIG proxy classes of the native formula-book library that the shipped files lack
// (pointer types, the record wrappers and the std::vector proxies). They talk to the managed
// replacement in RaimaNetPINVOKE.cs the way generated proxies talk to the native DLL.
namespace RaimaNet {

using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_int {
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_int(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_int obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

public class SWIGTYPE_p_double {
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_double(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_double obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

/// <summary>Common handle and ownership code of the proxies below.</summary>
public abstract class SwigProxy : IDisposable {
  internal HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal SwigProxy(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(SwigProxy obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~SwigProxy() {
    Dispose();
  }

  public virtual void Dispose() {
    lock (this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          RaimaNetPINVOKE.delete_object(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }
}

public class formbook_color_wrap : SwigProxy {
  internal formbook_color_wrap(IntPtr cPtr, bool cMemoryOwn) : base(cPtr, cMemoryOwn) { }
  public formbook_color_wrap() : this(RaimaNetPINVOKE.new_formbook_color_wrap(), true) { }
  public string getName() { return RaimaNetPINVOKE.formbook_color_wrap_getName(swigCPtr); }
  public string getNumber() { return RaimaNetPINVOKE.formbook_color_wrap_getNumber(swigCPtr); }

  /// <summary>The formulas of this colour; the records stay owned by the colour.</summary>
  public IEnumerable<formula_data_wrap> getFormulaData() {
    var formulas = new List<formula_data_wrap>();
    for (int i = 0, count = RaimaNetPINVOKE.formbook_color_wrap_getFormulaCount(swigCPtr); i < count; ++i) {
      formulas.Add(new formula_data_wrap(RaimaNetPINVOKE.formbook_color_wrap_getFormulaData(swigCPtr, i), false));
    }
    return formulas;
  }
}

public class fandeck_color_wrap : SwigProxy {
  internal fandeck_color_wrap(IntPtr cPtr, bool cMemoryOwn) : base(cPtr, cMemoryOwn) { }
  public fandeck_color_wrap() : this(RaimaNetPINVOKE.new_fandeck_color_wrap(), true) { }
  public string getName() { return RaimaNetPINVOKE.fandeck_color_wrap_getName(swigCPtr); }
  public void setName(string name) { RaimaNetPINVOKE.fandeck_color_wrap_setName(swigCPtr, name); RaimaNetPINVOKE.ThrowPending(); }
  public string getNumber() { return RaimaNetPINVOKE.fandeck_color_wrap_getNumber(swigCPtr); }
  public void setNumber(string number) { RaimaNetPINVOKE.fandeck_color_wrap_setNumber(swigCPtr, number); RaimaNetPINVOKE.ThrowPending(); }
  public int getIndex() { return RaimaNetPINVOKE.fandeck_color_wrap_getIndex(swigCPtr); }
  public int getNativeReflsGeometry() { return RaimaNetPINVOKE.fandeck_color_wrap_getNativeReflsGeometry(swigCPtr); }
  public void setNativeReflsGeometry(int geometry) { RaimaNetPINVOKE.fandeck_color_wrap_setNativeReflsGeometry(swigCPtr, geometry); }
  public SWIGTYPE_p_float refls_0_45 { get { return new SWIGTYPE_p_float(RaimaNetPINVOKE.fandeck_color_wrap_refls_get(swigCPtr, 0), false); } }
  public SWIGTYPE_p_float refls_xriteIncluded { get { return new SWIGTYPE_p_float(RaimaNetPINVOKE.fandeck_color_wrap_refls_get(swigCPtr, 1), false); } }
  public SWIGTYPE_p_float refls_colorgenIncluded { get { return new SWIGTYPE_p_float(RaimaNetPINVOKE.fandeck_color_wrap_refls_get(swigCPtr, 2), false); } }
}

/// <summary>One installed database as the configuration lists it.</summary>
public class dbwrap : SwigProxy {
  internal dbwrap(IntPtr cPtr, bool cMemoryOwn) : base(cPtr, cMemoryOwn) { }
  public string getName() { return RaimaNetPINVOKE.dbwrap_get(swigCPtr, 0); }
  public string getPath() { return RaimaNetPINVOKE.dbwrap_get(swigCPtr, 1); }
  public string getPart() { return RaimaNetPINVOKE.dbwrap_get(swigCPtr, 2); }
  public string getVersion() { return RaimaNetPINVOKE.dbwrap_get(swigCPtr, 3); }
}

/// <summary>One can of a formula book.</summary>
public class formulabookcan_wrap : SwigProxy {
  internal formulabookcan_wrap(IntPtr cPtr, bool cMemoryOwn) : base(cPtr, cMemoryOwn) { }
  public string getName() { return RaimaNetPINVOKE.formulabookcan_wrap_getName(swigCPtr); }
  public string getShortName() { return RaimaNetPINVOKE.formulabookcan_wrap_getShortName(swigCPtr); }
  public float getVolume() { return RaimaNetPINVOKE.formulabookcan_wrap_getVolume(swigCPtr); }
}

/// <summary>std::vector proxy: the vector holds copies; the items it hands out stay owned by it.</summary>
public abstract class SwigVector<T> : SwigProxy, IEnumerable<T> where T : class {
  private readonly Func<IntPtr, T> _createItem;

  internal SwigVector(Func<IntPtr, T> createItem) : base(RaimaNetPINVOKE.new_vector(), true) {
    _createItem = createItem;
  }

  public int Count { get { return RaimaNetPINVOKE.vector_size(swigCPtr); } }

  public T this[int index] { get { return _createItem(RaimaNetPINVOKE.vector_getitem(swigCPtr, index)); } }

  public void Add(T item) { RaimaNetPINVOKE.vector_Add(swigCPtr, ItemCPtr(item)); RaimaNetPINVOKE.ThrowPending(); }

  public void Clear() { RaimaNetPINVOKE.vector_Clear(swigCPtr); }

  internal virtual HandleRef ItemCPtr(T item) { return getCPtr(item as SwigProxy); }

  /// <summary>
  /// Reads Count afresh on each step and never checks whether the vector changed, unlike the
  /// enumerator of SWIG's std::vector proxies, which throws InvalidOperationException when the size
  /// differs from the one it started with.
  /// </summary>
  public IEnumerator<T> GetEnumerator() {
    for (int i = 0; i < Count; ++i) {
      yield return this[i];
    }
  }

  IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
}

public class vectordbwrap : SwigVector<dbwrap> {
  public vectordbwrap() : base(p => new dbwrap(p, false)) { }
}

public class vectorfbname : SwigVector<formbook_color_wrap> {
  public vectorfbname() : base(p => new formbook_color_wrap(p, false)) { }
}

public class vectorfandeckdata : SwigVector<fandeck_color_wrap> {
  public vectorfandeckdata() : base(p => new fandeck_color_wrap(p, false)) { }
}

public class vectorformulabookcans : SwigVector<formulabookcan_wrap> {
  public vectorformulabookcans() : base(p => new formulabookcan_wrap(p, false)) { }
}

public class vectorformulabookproductline : SwigVector<formbook_prodline_wrap> {
  public vectorformulabookproductline() : base(p => new formbook_prodline_wrap(p, false)) { }
  internal override HandleRef ItemCPtr(formbook_prodline_wrap item) { return formbook_prodline_wrap.getCPtr(item); }
}

public class vectorstr : SwigProxy {
  public vectorstr() : base(RaimaNetPINVOKE.new_vectorstr(), true) { }
  public int Count { get { return RaimaNetPINVOKE.vectorstr_size(swigCPtr); } }
  public string this[int index] { get { return RaimaNetPINVOKE.vectorstr_getitem(swigCPtr, index); } }
}

}
