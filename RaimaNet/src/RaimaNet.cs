/*
 * Static helpers that allocate native short, float, double and int arrays, read and write single
 * elements by index, and release the arrays; it also exposes native constants read through
 * RaimaNetPINVOKE. Each new call returns null when the native side returns a zero pointer;
 * otherwise it returns a wrapper built with false as its second argument, which the caller passes
 * to the matching delete call. Element access passes the index unchecked.
 */
namespace RaimaNet {
using System;

public class RaimaNet {
  public static SWIGTYPE_p_short new_shortArray(int nelements) {
    IntPtr cPtr = RaimaNetPINVOKE.new_shortArray(nelements);
    // A zero pointer becomes null rather than a wrapper, so callers must check the result before
    // passing it to the element or delete calls.
    return (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_short(cPtr, false);
  }

  /// <summary>
  /// Nothing in this method clears ary, so the caller must not pass it to the element calls or to
  /// delete again afterwards.
  /// </summary>
  public static void delete_shortArray(SWIGTYPE_p_short ary) {
    RaimaNetPINVOKE.delete_shortArray(SWIGTYPE_p_short.getCPtr(ary));
  }

  /// <summary>
  /// The index is forwarded as given. The range the array was allocated with, such as 0 to 2 after
  /// new_shortArray(3), is not checked in managed code.
  /// </summary>
  public static short shortArray_getitem(SWIGTYPE_p_short ary, int index) {
    short ret = RaimaNetPINVOKE.shortArray_getitem(SWIGTYPE_p_short.getCPtr(ary), index);
    return ret;
  }

  public static void shortArray_setitem(SWIGTYPE_p_short ary, int index, short value) {
    RaimaNetPINVOKE.shortArray_setitem(SWIGTYPE_p_short.getCPtr(ary), index, value);
  }

  public static SWIGTYPE_p_float new_floatArray(int nelements) {
    IntPtr cPtr = RaimaNetPINVOKE.new_floatArray(nelements);
    return (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_float(cPtr, false);
  }

  public static void delete_floatArray(SWIGTYPE_p_float ary) {
    RaimaNetPINVOKE.delete_floatArray(SWIGTYPE_p_float.getCPtr(ary));
  }

  public static float floatArray_getitem(SWIGTYPE_p_float ary, int index) {
    float ret = RaimaNetPINVOKE.floatArray_getitem(SWIGTYPE_p_float.getCPtr(ary), index);
    return ret;
  }

  public static void floatArray_setitem(SWIGTYPE_p_float ary, int index, float value) {
    RaimaNetPINVOKE.floatArray_setitem(SWIGTYPE_p_float.getCPtr(ary), index, value);
  }

  public static SWIGTYPE_p_double new_doubleArray(int nelements) {
    IntPtr cPtr = RaimaNetPINVOKE.new_doubleArray(nelements);
    return (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_double(cPtr, false);
  }

  public static void delete_doubleArray(SWIGTYPE_p_double ary) {
    RaimaNetPINVOKE.delete_doubleArray(SWIGTYPE_p_double.getCPtr(ary));
  }

  public static double doubleArray_getitem(SWIGTYPE_p_double ary, int index) {
    double ret = RaimaNetPINVOKE.doubleArray_getitem(SWIGTYPE_p_double.getCPtr(ary), index);
    return ret;
  }

  public static void doubleArray_setitem(SWIGTYPE_p_double ary, int index, double value) {
    RaimaNetPINVOKE.doubleArray_setitem(SWIGTYPE_p_double.getCPtr(ary), index, value);
  }

  public static SWIGTYPE_p_int new_intArray(int nelements) {
    IntPtr cPtr = RaimaNetPINVOKE.new_intArray(nelements);
    return (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_int(cPtr, false);
  }

  public static void delete_intArray(SWIGTYPE_p_int ary) {
    RaimaNetPINVOKE.delete_intArray(SWIGTYPE_p_int.getCPtr(ary));
  }

  public static int intArray_getitem(SWIGTYPE_p_int ary, int index) {
    int ret = RaimaNetPINVOKE.intArray_getitem(SWIGTYPE_p_int.getCPtr(ary), index);
    return ret;
  }

  public static void intArray_setitem(SWIGTYPE_p_int ary, int index, int value) {
    RaimaNetPINVOKE.intArray_setitem(SWIGTYPE_p_int.getCPtr(ary), index, value);
  }

  /// <summary>
  /// Read once, when the class is first initialized, and kept from then on. MaxColorants and
  /// MAXCANSIZES below instead call their native getter on every access.
  /// </summary>
  public static readonly string FORMBOOK_DATABASE_32 = RaimaNetPINVOKE.FORMBOOK_DATABASE_32_get();
  public static int MaxColorants {
    get {
      return RaimaNetPINVOKE.MaxColorants_get();
    } 
  }

  public static int MAXCANSIZES {
    get {
      return RaimaNetPINVOKE.MAXCANSIZES_get();
    } 
  }

}

}
