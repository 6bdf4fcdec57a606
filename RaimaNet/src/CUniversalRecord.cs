/*
 * Holds one native record and exposes its fields as get/set pairs, each forwarding to a same-named
 * RaimaNetPINVOKE call with the stored handle. No field value is kept in managed code, so every
 * getter reads from the native side. The fields cover titles, units, prefixes and suffixes for
 * four unit tiers, several color descriptors, per-index colorant names, can availability, four
 * tiers of per-index quantities and a few integer flags. Setters that take a string check for a
 * pending native exception and throw it; numeric and bool setters and all getters return without
 * that check. FormulaBookDatabase.AddRecord takes an instance and passes its handle through
 * getCPtr.
 */
namespace RaimaNet {

using System;
using System.Runtime.InteropServices;

public class CUniversalRecord : IDisposable {
  /// <summary>
  /// Handle to the native record. Once Dispose zeroes it, every accessor passes a zero pointer to
  /// its native call.
  /// </summary>
  private HandleRef swigCPtr;
  /// <summary>
  /// True when this wrapper must delete the native record. The public constructor sets it to true;
  /// the internal constructor takes it from the caller.
  /// </summary>
  protected bool swigCMemOwn;

  /// <summary>
  /// Wraps an existing pointer from inside the assembly. Passing false as cMemoryOwn means Dispose
  /// zeroes the handle without calling delete_CUniversalRecord.
  /// </summary>
  internal CUniversalRecord(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// Lets other wrappers pass a record to native calls. A null record becomes a zero handle instead
  /// of throwing here, so AddRecord(null) hands IntPtr.Zero on to its native call.
  /// </summary>
  internal static HandleRef getCPtr(CUniversalRecord obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Runs Dispose so that an owned native record is still deleted when the caller never disposes
  /// the wrapper.
  /// </summary>
  ~CUniversalRecord() {
    Dispose();
  }

  /// <summary>
  /// Trace for an owned record disposed explicitly: swigCMemOwn becomes false,
  /// delete_CUniversalRecord runs, the handle becomes zero and finalization is suppressed. Any
  /// later Dispose sees the zero handle and only suppresses finalization again.
  /// </summary>
  public virtual void Dispose() {
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          RaimaNetPINVOKE.delete_CUniversalRecord(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      // This runs even when the handle was already zero, so a wrapper built over a zero pointer is
      // also taken off the finalization queue.
      GC.SuppressFinalize(this);
    }
  }

  /// <summary>
  /// Asks the native side for a new record and takes ownership of it, so disposing this wrapper
  /// deletes it.
  /// </summary>
  public CUniversalRecord() : this(RaimaNetPINVOKE.new_CUniversalRecord(), true) {
  }

  /// <summary>
  /// ClearAll, ClearHeaderRecord and ClearDataRecord each forward to a separate native call. Which
  /// fields each one resets is decided by that call, not here.
  /// </summary>
  public void ClearAll() {
    RaimaNetPINVOKE.CUniversalRecord_ClearAll(swigCPtr);
  }

  public void ClearHeaderRecord() {
    RaimaNetPINVOKE.CUniversalRecord_ClearHeaderRecord(swigCPtr);
  }

  public void ClearDataRecord() {
    RaimaNetPINVOKE.CUniversalRecord_ClearDataRecord(swigCPtr);
  }

  /// <summary>
  /// Every string setter follows this pattern: pass the string to the native call, then retrieve
  /// and throw any exception the call left pending. A native failure therefore surfaces at the
  /// setter itself rather than at some later call.
  /// </summary>
  public void SetFormulaBookName(string strFormulaBookName) {
    RaimaNetPINVOKE.CUniversalRecord_SetFormulaBookName(swigCPtr, strFormulaBookName);
    if (RaimaNetPINVOKE.SWIGPendingException.Pending) throw RaimaNetPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// String getters return whatever string the native call marshals back. They make no
  /// pending-exception check, so this wrapper rethrows nothing from them.
  /// </summary>
  public string GetFormulaBookName() {
    string ret = RaimaNetPINVOKE.CUniversalRecord_GetFormulaBookName(swigCPtr);
    return ret;
  }

  /// <summary>
  /// The date is taken as a plain string, so no parsing or format check happens in managed code;
  /// the text reaches the native call as given.
  /// </summary>
  public void SetDateCreated(string strDateCreated) {
    RaimaNetPINVOKE.CUniversalRecord_SetDateCreated(swigCPtr, strDateCreated);
    if (RaimaNetPINVOKE.SWIGPendingException.Pending) throw RaimaNetPINVOKE.SWIGPendingException.Retrieve();
  }

  public string GetDateCreated() {
    string ret = RaimaNetPINVOKE.CUniversalRecord_GetDateCreated(swigCPtr);
    return ret;
  }

  public void SetMajorTitle(string strMajorTitle) {
    RaimaNetPINVOKE.CUniversalRecord_SetMajorTitle(swigCPtr, strMajorTitle);
    if (RaimaNetPINVOKE.SWIGPendingException.Pending) throw RaimaNetPINVOKE.SWIGPendingException.Retrieve();
  }

  public string GetMajorTitle() {
    string ret = RaimaNetPINVOKE.CUniversalRecord_GetMajorTitle(swigCPtr);
    return ret;
  }

  /// <summary>
  /// The major unit is a float, while the minor, sub-minor and sub-sub-minor units are ints. Only
  /// this tier's signature accepts a fraction: SetMajorUnit(0.5f) compiles, but SetMinorUnit(0.5)
  /// does not without a cast.
  /// </summary>
  public void SetMajorUnit(float fMajorUnit) {
    RaimaNetPINVOKE.CUniversalRecord_SetMajorUnit(swigCPtr, fMajorUnit);
  }

  public float GetMajorUnit() {
    float ret = RaimaNetPINVOKE.CUniversalRecord_GetMajorUnit(swigCPtr);
    return ret;
  }

  /// <summary>
  /// No length or content check is made on the prefix in managed code; the string goes to the
  /// native call as given.
  /// </summary>
  public void SetMajorPrefix(string strMajorPrefix) {
    RaimaNetPINVOKE.CUniversalRecord_SetMajorPrefix(swigCPtr, strMajorPrefix);
    if (RaimaNetPINVOKE.SWIGPendingException.Pending) throw RaimaNetPINVOKE.SWIGPendingException.Retrieve();
  }

  public string GetMajorPrefix() {
    string ret = RaimaNetPINVOKE.CUniversalRecord_GetMajorPrefix(swigCPtr);
    return ret;
  }

  public void SetMajorSuffix(string strMajorSuffix) {
    RaimaNetPINVOKE.CUniversalRecord_SetMajorSuffix(swigCPtr, strMajorSuffix);
    if (RaimaNetPINVOKE.SWIGPendingException.Pending) throw RaimaNetPINVOKE.SWIGPendingException.Retrieve();
  }

  public string GetMajorSuffix() {
    string ret = RaimaNetPINVOKE.CUniversalRecord_GetMajorSuffix(swigCPtr);
    return ret;
  }

  /// <summary>
  /// The minor, sub-minor and sub-sub-minor tiers each repeat the major tier's title, unit, prefix
  /// and suffix accessors, with the same exception check on their string setters.
  /// </summary>
  public void SetMinorTitle(string strMinorTitle) {
    RaimaNetPINVOKE.CUniversalRecord_SetMinorTitle(swigCPtr, strMinorTitle);
    if (RaimaNetPINVOKE.SWIGPendingException.Pending) throw RaimaNetPINVOKE.SWIGPendingException.Retrieve();
  }

  public string GetMinorTitle() {
    string ret = RaimaNetPINVOKE.CUniversalRecord_GetMinorTitle(swigCPtr);
    return ret;
  }

  /// <summary>
  /// Unlike the string setters, numeric setters like this one make no pending-exception check after
  /// the native call.
  /// </summary>
  public void SetMinorUnit(int iMinorUnit) {
    RaimaNetPINVOKE.CUniversalRecord_SetMinorUnit(swigCPtr, iMinorUnit);
  }

  public int GetMinorUnit() {
    int ret = RaimaNetPINVOKE.CUniversalRecord_GetMinorUnit(swigCPtr);
    return ret;
  }

  public void SetMinorPrefix(string strMinorPrefix) {
    RaimaNetPINVOKE.CUniversalRecord_SetMinorPrefix(swigCPtr, strMinorPrefix);
    if (RaimaNetPINVOKE.SWIGPendingException.Pending) throw RaimaNetPINVOKE.SWIGPendingException.Retrieve();
  }

  public string GetMinorPrefix() {
    string ret = RaimaNetPINVOKE.CUniversalRecord_GetMinorPrefix(swigCPtr);
    return ret;
  }

  public void SetMinorSuffix(string strMinorSuffix) {
    RaimaNetPINVOKE.CUniversalRecord_SetMinorSuffix(swigCPtr, strMinorSuffix);
    if (RaimaNetPINVOKE.SWIGPendingException.Pending) throw RaimaNetPINVOKE.SWIGPendingException.Retrieve();
  }

  public string GetMinorSuffix() {
    string ret = RaimaNetPINVOKE.CUniversalRecord_GetMinorSuffix(swigCPtr);
    return ret;
  }

  public void SetSubMinorTitle(string strSubMinorTitle) {
    RaimaNetPINVOKE.CUniversalRecord_SetSubMinorTitle(swigCPtr, strSubMinorTitle);
    if (RaimaNetPINVOKE.SWIGPendingException.Pending) throw RaimaNetPINVOKE.SWIGPendingException.Retrieve();
  }

  public string GetSubMinorTitle() {
    string ret = RaimaNetPINVOKE.CUniversalRecord_GetSubMinorTitle(swigCPtr);
    return ret;
  }

  public void SetSubMinorUnit(int iSubMinorUnit) {
    RaimaNetPINVOKE.CUniversalRecord_SetSubMinorUnit(swigCPtr, iSubMinorUnit);
  }

  public int GetSubMinorUnit() {
    int ret = RaimaNetPINVOKE.CUniversalRecord_GetSubMinorUnit(swigCPtr);
    return ret;
  }

  public void SetSubMinorPrefix(string strSubMinorPrefix) {
    RaimaNetPINVOKE.CUniversalRecord_SetSubMinorPrefix(swigCPtr, strSubMinorPrefix);
    if (RaimaNetPINVOKE.SWIGPendingException.Pending) throw RaimaNetPINVOKE.SWIGPendingException.Retrieve();
  }

  public string GetSubMinorPrefix() {
    string ret = RaimaNetPINVOKE.CUniversalRecord_GetSubMinorPrefix(swigCPtr);
    return ret;
  }

  public void SetSubMinorSuffix(string strSubMinorSuffix) {
    RaimaNetPINVOKE.CUniversalRecord_SetSubMinorSuffix(swigCPtr, strSubMinorSuffix);
    if (RaimaNetPINVOKE.SWIGPendingException.Pending) throw RaimaNetPINVOKE.SWIGPendingException.Retrieve();
  }

  public string GetSubMinorSuffix() {
    string ret = RaimaNetPINVOKE.CUniversalRecord_GetSubMinorSuffix(swigCPtr);
    return ret;
  }

  public void SetSubSubMinorTitle(string strSubSubMinorTitle) {
    RaimaNetPINVOKE.CUniversalRecord_SetSubSubMinorTitle(swigCPtr, strSubSubMinorTitle);
    if (RaimaNetPINVOKE.SWIGPendingException.Pending) throw RaimaNetPINVOKE.SWIGPendingException.Retrieve();
  }

  public string GetSubSubMinorTitle() {
    string ret = RaimaNetPINVOKE.CUniversalRecord_GetSubSubMinorTitle(swigCPtr);
    return ret;
  }

  public void SetSubSubMinorUnit(int iSubSubMinorUnit) {
    RaimaNetPINVOKE.CUniversalRecord_SetSubSubMinorUnit(swigCPtr, iSubSubMinorUnit);
  }

  public int GetSubSubMinorUnit() {
    int ret = RaimaNetPINVOKE.CUniversalRecord_GetSubSubMinorUnit(swigCPtr);
    return ret;
  }

  public void SetSubSubMinorPrefix(string strSubSubMinorPrefix) {
    RaimaNetPINVOKE.CUniversalRecord_SetSubSubMinorPrefix(swigCPtr, strSubSubMinorPrefix);
    if (RaimaNetPINVOKE.SWIGPendingException.Pending) throw RaimaNetPINVOKE.SWIGPendingException.Retrieve();
  }

  public string GetSubSubMinorPrefix() {
    string ret = RaimaNetPINVOKE.CUniversalRecord_GetSubSubMinorPrefix(swigCPtr);
    return ret;
  }

  public void SetSubSubMinorSuffix(string strSubSubMinorSuffix) {
    RaimaNetPINVOKE.CUniversalRecord_SetSubSubMinorSuffix(swigCPtr, strSubSubMinorSuffix);
    if (RaimaNetPINVOKE.SWIGPendingException.Pending) throw RaimaNetPINVOKE.SWIGPendingException.Retrieve();
  }

  public string GetSubSubMinorSuffix() {
    string ret = RaimaNetPINVOKE.CUniversalRecord_GetSubSubMinorSuffix(swigCPtr);
    return ret;
  }

  public void SetTerminationString(string strTerminationString) {
    RaimaNetPINVOKE.CUniversalRecord_SetTerminationString(swigCPtr, strTerminationString);
    if (RaimaNetPINVOKE.SWIGPendingException.Pending) throw RaimaNetPINVOKE.SWIGPendingException.Retrieve();
  }

  public string GetTerminationString() {
    string ret = RaimaNetPINVOKE.CUniversalRecord_GetTerminationString(swigCPtr);
    return ret;
  }

  public int GetConfigSpare() {
    int ret = RaimaNetPINVOKE.CUniversalRecord_GetConfigSpare(swigCPtr);
    return ret;
  }

  public void SetConfigSpare(int iConfigSpare) {
    RaimaNetPINVOKE.CUniversalRecord_SetConfigSpare(swigCPtr, iConfigSpare);
  }

  /// <summary>
  /// The bool is passed to and from the native side as is. No method in this class ties it to
  /// CanSize or to the per-index availability calls.
  /// </summary>
  public bool GetUsesDistinctCansizes() {
    bool ret = RaimaNetPINVOKE.CUniversalRecord_GetUsesDistinctCansizes(swigCPtr);
    return ret;
  }

  public void SetUsesDistinctCansizes(bool bUsesDistinctCansizes) {
    RaimaNetPINVOKE.CUniversalRecord_SetUsesDistinctCansizes(swigCPtr, bUsesDistinctCansizes);
  }

  public void SetColorName(string strColorName) {
    RaimaNetPINVOKE.CUniversalRecord_SetColorName(swigCPtr, strColorName);
    if (RaimaNetPINVOKE.SWIGPendingException.Pending) throw RaimaNetPINVOKE.SWIGPendingException.Retrieve();
  }

  public string GetColorName() {
    string ret = RaimaNetPINVOKE.CUniversalRecord_GetColorName(swigCPtr);
    return ret;
  }

  public void SetColorNumber(string strColorNumber) {
    RaimaNetPINVOKE.CUniversalRecord_SetColorNumber(swigCPtr, strColorNumber);
    if (RaimaNetPINVOKE.SWIGPendingException.Pending) throw RaimaNetPINVOKE.SWIGPendingException.Retrieve();
  }

  public string GetColorNumber() {
    string ret = RaimaNetPINVOKE.CUniversalRecord_GetColorNumber(swigCPtr);
    return ret;
  }

  public void SetUse(string strUse) {
    RaimaNetPINVOKE.CUniversalRecord_SetUse(swigCPtr, strUse);
    if (RaimaNetPINVOKE.SWIGPendingException.Pending) throw RaimaNetPINVOKE.SWIGPendingException.Retrieve();
  }

  public string GetUse() {
    string ret = RaimaNetPINVOKE.CUniversalRecord_GetUse(swigCPtr);
    return ret;
  }

  public void SetType(string strType) {
    RaimaNetPINVOKE.CUniversalRecord_SetType(swigCPtr, strType);
    if (RaimaNetPINVOKE.SWIGPendingException.Pending) throw RaimaNetPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// This method hides object.GetType. Through a CUniversalRecord reference it returns the native
  /// string field, but through an object-typed variable it returns the runtime Type, so code that
  /// inspects types must be careful which reference it calls through.
  /// </summary>
  public string GetType() {
    string ret = RaimaNetPINVOKE.CUniversalRecord_GetType(swigCPtr);
    return ret;
  }

  public void SetSheen(string strSheen) {
    RaimaNetPINVOKE.CUniversalRecord_SetSheen(swigCPtr, strSheen);
    if (RaimaNetPINVOKE.SWIGPendingException.Pending) throw RaimaNetPINVOKE.SWIGPendingException.Retrieve();
  }

  public string GetSheen() {
    string ret = RaimaNetPINVOKE.CUniversalRecord_GetSheen(swigCPtr);
    return ret;
  }

  public void SetQuality(string strQuality) {
    RaimaNetPINVOKE.CUniversalRecord_SetQuality(swigCPtr, strQuality);
    if (RaimaNetPINVOKE.SWIGPendingException.Pending) throw RaimaNetPINVOKE.SWIGPendingException.Retrieve();
  }

  public string GetQuality() {
    string ret = RaimaNetPINVOKE.CUniversalRecord_GetQuality(swigCPtr);
    return ret;
  }

  /// <summary>
  /// Stores a single int, separate from the per-index availability flags read and written by
  /// GetCanAvailability and SetCanAvailability.
  /// </summary>
  public void SetCanSize(int iCanSize) {
    RaimaNetPINVOKE.CUniversalRecord_SetCanSize(swigCPtr, iCanSize);
  }

  public int GetCanSize() {
    int ret = RaimaNetPINVOKE.CUniversalRecord_GetCanSize(swigCPtr);
    return ret;
  }

  /// <summary>
  /// The index goes to the native call unchecked; a negative or large value is not rejected in
  /// managed code.
  /// </summary>
  public void SetCanAvailability(int iIndex, bool bValue) {
    RaimaNetPINVOKE.CUniversalRecord_SetCanAvailability(swigCPtr, iIndex, bValue);
  }

  /// <summary>
  /// Returns the native bool for the index as is, with no pending-exception check and no index
  /// check here.
  /// </summary>
  public bool GetCanAvailability(int iIndex) {
    bool ret = RaimaNetPINVOKE.CUniversalRecord_GetCanAvailability(swigCPtr, iIndex);
    return ret;
  }

  public void SetBaseName(string strBaseName) {
    RaimaNetPINVOKE.CUniversalRecord_SetBaseName(swigCPtr, strBaseName);
    if (RaimaNetPINVOKE.SWIGPendingException.Pending) throw RaimaNetPINVOKE.SWIGPendingException.Retrieve();
  }

  public string GetBaseName() {
    string ret = RaimaNetPINVOKE.CUniversalRecord_GetBaseName(swigCPtr);
    return ret;
  }

  public void SetColorBarcode(string strColorBarcode) {
    RaimaNetPINVOKE.CUniversalRecord_SetColorBarcode(swigCPtr, strColorBarcode);
    if (RaimaNetPINVOKE.SWIGPendingException.Pending) throw RaimaNetPINVOKE.SWIGPendingException.Retrieve();
  }

  public string GetColorBarcode() {
    string ret = RaimaNetPINVOKE.CUniversalRecord_GetColorBarcode(swigCPtr);
    return ret;
  }

  /// <summary>
  /// Of the index-taking setters, only this one checks for a pending native exception, because it
  /// is the only one that also takes a string. The index itself is not range-checked here.
  /// </summary>
  public void SetColorantName(int iIndex, string strColorantName) {
    RaimaNetPINVOKE.CUniversalRecord_SetColorantName(swigCPtr, iIndex, strColorantName);
    if (RaimaNetPINVOKE.SWIGPendingException.Pending) throw RaimaNetPINVOKE.SWIGPendingException.Retrieve();
  }

  public string GetColorantName(int iIndex) {
    string ret = RaimaNetPINVOKE.CUniversalRecord_GetColorantName(swigCPtr, iIndex);
    return ret;
  }

  /// <summary>
  /// Each of the four quantity tiers has set, increment and get by index. The increment is done by
  /// its own native call, not as a managed Get followed by Set.
  /// </summary>
  public void SetMajorQuantity(int iIndex, int iMajorQuantity) {
    RaimaNetPINVOKE.CUniversalRecord_SetMajorQuantity(swigCPtr, iIndex, iMajorQuantity);
  }

  public void IncrementMajorQuantity(int iIndex) {
    RaimaNetPINVOKE.CUniversalRecord_IncrementMajorQuantity(swigCPtr, iIndex);
  }

  /// <summary>
  /// Reads the stored quantity for the index straight from the native record; nothing is cached, so
  /// a preceding increment is reflected only through the native side.
  /// </summary>
  public int GetMajorQuantity(int iIndex) {
    int ret = RaimaNetPINVOKE.CUniversalRecord_GetMajorQuantity(swigCPtr, iIndex);
    return ret;
  }

  public void SetMinorQuantity(int iIndex, int iMinorQuantity) {
    RaimaNetPINVOKE.CUniversalRecord_SetMinorQuantity(swigCPtr, iIndex, iMinorQuantity);
  }

  public void IncrementMinorQuantity(int iIndex) {
    RaimaNetPINVOKE.CUniversalRecord_IncrementMinorQuantity(swigCPtr, iIndex);
  }

  public int GetMinorQuantity(int iIndex) {
    int ret = RaimaNetPINVOKE.CUniversalRecord_GetMinorQuantity(swigCPtr, iIndex);
    return ret;
  }

  public void SetSubMinorQuantity(int iIndex, int iSubMinorQuantity) {
    RaimaNetPINVOKE.CUniversalRecord_SetSubMinorQuantity(swigCPtr, iIndex, iSubMinorQuantity);
  }

  public void IncrementSubMinorQuantity(int iIndex) {
    RaimaNetPINVOKE.CUniversalRecord_IncrementSubMinorQuantity(swigCPtr, iIndex);
  }

  public int GetSubMinorQuantity(int iIndex) {
    int ret = RaimaNetPINVOKE.CUniversalRecord_GetSubMinorQuantity(swigCPtr, iIndex);
    return ret;
  }

  public void SetSubSubMinorQuantity(int iIndex, int iSubSubMinorQuantity) {
    RaimaNetPINVOKE.CUniversalRecord_SetSubSubMinorQuantity(swigCPtr, iIndex, iSubSubMinorQuantity);
  }

  public void IncrementSubSubMinorQuantity(int iIndex) {
    RaimaNetPINVOKE.CUniversalRecord_IncrementSubSubMinorQuantity(swigCPtr, iIndex);
  }

  public int GetSubSubMinorQuantity(int iIndex) {
    int ret = RaimaNetPINVOKE.CUniversalRecord_GetSubSubMinorQuantity(swigCPtr, iIndex);
    return ret;
  }

  /// <summary>
  /// Spare, MiscFlag and MessageID are plain ints passed through unchanged; this wrapper gives them
  /// no meaning and makes no checks.
  /// </summary>
  public void SetSpare(int iSpare) {
    RaimaNetPINVOKE.CUniversalRecord_SetSpare(swigCPtr, iSpare);
  }

  public int GetSpare() {
    int ret = RaimaNetPINVOKE.CUniversalRecord_GetSpare(swigCPtr);
    return ret;
  }

  public void SetMiscFlag(int iMiscFlag) {
    RaimaNetPINVOKE.CUniversalRecord_SetMiscFlag(swigCPtr, iMiscFlag);
  }

  public int GetMiscFlag() {
    int ret = RaimaNetPINVOKE.CUniversalRecord_GetMiscFlag(swigCPtr);
    return ret;
  }

  public void SetMessageID(int iSpare) {
    RaimaNetPINVOKE.CUniversalRecord_SetMessageID(swigCPtr, iSpare);
  }

  public int GetMessageID() {
    int ret = RaimaNetPINVOKE.CUniversalRecord_GetMessageID(swigCPtr);
    return ret;
  }
}
}
