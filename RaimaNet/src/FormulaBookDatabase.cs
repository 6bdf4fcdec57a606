/*
 * Wraps a native database created on a path given at construction, with open, close, initialize
 * and add-record calls that pass the stored handle to RaimaNetPINVOKE. Records go in as
 * CUniversalRecord instances, whose handles are obtained through CUniversalRecord.getCPtr.
 * Disposal follows the same owned-pointer pattern as the other wrappers.
 */
namespace RaimaNet {

using System;
using System.Runtime.InteropServices;

public class FormulaBookDatabase : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal FormulaBookDatabase(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(FormulaBookDatabase obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~FormulaBookDatabase() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          RaimaNetPINVOKE.delete_FormulaBookDatabase(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  /// <summary>
  /// The internal constructor wraps the returned pointer before the pending-exception check runs.
  /// If the check throws, the partly built wrapper still owns that pointer, and its finalizer
  /// disposes it.
  /// </summary>
  public FormulaBookDatabase(string strDatabasePath) : this(RaimaNetPINVOKE.new_FormulaBookDatabase(strDatabasePath), true) {
    if (RaimaNetPINVOKE.SWIGPendingException.Pending) throw RaimaNetPINVOKE.SWIGPendingException.Retrieve();
  }

  public bool OpenDatabase() {
    bool ret = RaimaNetPINVOKE.FormulaBookDatabase_OpenDatabase(swigCPtr);
    return ret;
  }

  public bool CloseDatabase() {
    bool ret = RaimaNetPINVOKE.FormulaBookDatabase_CloseDatabase(swigCPtr);
    return ret;
  }

  public bool Initialize() {
    bool ret = RaimaNetPINVOKE.FormulaBookDatabase_Initialize(swigCPtr);
    return ret;
  }

  /// <summary>
  /// Unlike the other methods in this class, AddRecord checks for a pending exception even though
  /// it takes no string. A null record reaches the native call as a zero handle.
  /// </summary>
  public bool AddRecord(CUniversalRecord oUniversalRecord) {
    bool ret = RaimaNetPINVOKE.FormulaBookDatabase_AddRecord(swigCPtr, CUniversalRecord.getCPtr(oUniversalRecord));
    if (RaimaNetPINVOKE.SWIGPendingException.Pending) throw RaimaNetPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }
}
}
