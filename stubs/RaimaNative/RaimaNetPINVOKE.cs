// Stand-in for RaimaNetPINVOKE, the SWIG glue to the native formula-book and fandeck library (not
// available here). Every entry point the proxies call is answered by managed code over the objects
// and the database files of NativeData.cs, with the same return codes: 0 from an open that found
// its database, -1 from one that did not, false from a write to a database that is not open.
// MRConfig lists the installed databases as CD.DAT in the database folder (MTCHRITE) lists them.
namespace RaimaNet {

using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using SoldaTix;
using SoldaTix.Utility;

internal static class RaimaNetPINVOKE {
  internal const int MaxColorantsValue = 7;
  internal const int MaxCanSizesValue = 16;

  /// <summary>An error a call leaves behind for the proxy to throw once the call has returned.</summary>
  internal static class SWIGPendingException {
    [ThreadStatic] private static Exception _pending;

    internal static bool Pending { get { return _pending != null; } }

    /// <summary>
    /// Overwrites any exception already pending, unlike SWIG's glue, whose Set throws an
    /// ApplicationException rather than lose an earlier pending exception.
    /// </summary>
    internal static void Set(Exception exception) { _pending = exception; }

    internal static Exception Retrieve() {
      var pending = _pending;
      _pending = null;
      return pending;
    }
  }

  internal static void ThrowPending() {
    if (SWIGPendingException.Pending) throw SWIGPendingException.Retrieve();
  }

  /// <summary>A null .NET string cannot become a native string: the call is refused as the SWIG glue does.</summary>
  private static bool Refused(string value) {
    if (value != null) return false;
    // The text "null string" lands in ArgumentNullException's parameter name here, whereas SWIG's
    // glue passes it as the message and leaves the parameter name null.
    SWIGPendingException.Set(new ArgumentNullException("null string"));
    return true;
  }

  private static T Get<T>(HandleRef handle) where T : class { return NativeHeap.Get<T>(handle); }

  // Arrays
  internal static IntPtr new_shortArray(int nelements) { return NativeHeap.Alloc(new short[nelements]); }
  internal static void delete_shortArray(HandleRef ary) { NativeHeap.Free(ary.Handle); }
  /// <summary>
  /// An index outside the array throws IndexOutOfRangeException in these helpers, unlike SWIG's
  /// carrays functions, which index the native buffer with no bounds check.
  /// </summary>
  internal static short shortArray_getitem(HandleRef ary, int index) { return Get<short[]>(ary)[index]; }
  internal static void shortArray_setitem(HandleRef ary, int index, short value) { Get<short[]>(ary)[index] = value; }
  internal static IntPtr new_floatArray(int nelements) { return NativeHeap.Alloc(new float[nelements]); }
  internal static void delete_floatArray(HandleRef ary) { NativeHeap.Free(ary.Handle); }
  internal static float floatArray_getitem(HandleRef ary, int index) { return Get<float[]>(ary)[index]; }
  internal static void floatArray_setitem(HandleRef ary, int index, float value) { Get<float[]>(ary)[index] = value; }
  internal static IntPtr new_doubleArray(int nelements) { return NativeHeap.Alloc(new double[nelements]); }
  internal static void delete_doubleArray(HandleRef ary) { NativeHeap.Free(ary.Handle); }
  internal static double doubleArray_getitem(HandleRef ary, int index) { return Get<double[]>(ary)[index]; }
  internal static void doubleArray_setitem(HandleRef ary, int index, double value) { Get<double[]>(ary)[index] = value; }
  internal static IntPtr new_intArray(int nelements) { return NativeHeap.Alloc(new int[nelements]); }
  internal static void delete_intArray(HandleRef ary) { NativeHeap.Free(ary.Handle); }
  internal static int intArray_getitem(HandleRef ary, int index) { return Get<int[]>(ary)[index]; }
  internal static void intArray_setitem(HandleRef ary, int index, int value) { Get<int[]>(ary)[index] = value; }

  /// <summary>Copies an array member in from a pointer, as a fixed-size array member is assigned.</summary>
  private static void CopyInto<T>(HandleRef source, T[] target) {
    var values = Get<T[]>(source);
    Array.Copy(values, target, Math.Min(values.Length, target.Length));
  }

  // Constants
  internal static string FORMBOOK_DATABASE_32_get() { return "formbook32"; }
  internal static int MaxColorants_get() { return MaxColorantsValue; }
  internal static int MAXCANSIZES_get() { return MaxCanSizesValue; }

  // Objects
  internal static void delete_object(HandleRef handle) { NativeHeap.Free(handle.Handle); }
  internal static void delete_CMRFandeck(HandleRef handle) { NativeHeap.Free(handle.Handle); }
  internal static void delete_CUniversalRecord(HandleRef handle) { NativeHeap.Free(handle.Handle); }
  internal static void delete_FormulaBookDatabase(HandleRef handle) { NativeHeap.Free(handle.Handle); }
  internal static void delete_MRConfig(HandleRef handle) { NativeHeap.Free(handle.Handle); }
  internal static void delete_MRFormBook(HandleRef handle) { NativeHeap.Free(handle.Handle); }
  internal static void delete_formbook_config_wrap(HandleRef handle) { NativeHeap.Free(handle.Handle); }
  internal static void delete_formbook_prodline_wrap(HandleRef handle) { NativeHeap.Free(handle.Handle); }
  internal static void delete_formula_data_wrap(HandleRef handle) { NativeHeap.Free(handle.Handle); }
  internal static void delete_formula_id_wrap(HandleRef handle) { NativeHeap.Free(handle.Handle); }
  internal static void delete_melbeza_sphere_wrap(HandleRef handle) { NativeHeap.Free(handle.Handle); }
  internal static IntPtr new_CMRFandeck() { return NativeHeap.Alloc(new FormBookSession()); }
  internal static IntPtr new_MRFormBook() { return NativeHeap.Alloc(new FormBookSession()); }
  internal static IntPtr new_MRConfig() { return NativeHeap.Alloc(new object()); }
  internal static IntPtr new_CUniversalRecord() { return NativeHeap.Alloc(new UniversalRecordData()); }
  internal static IntPtr new_formbook_config_wrap() { return NativeHeap.Alloc(new ConfigData()); }
  internal static IntPtr new_formbook_prodline_wrap() { return NativeHeap.Alloc(new ProductLineData()); }
  internal static IntPtr new_formula_data_wrap() { return NativeHeap.Alloc(new FormulaData()); }
  internal static IntPtr new_formula_id_wrap() { return NativeHeap.Alloc(new FormulaIdData()); }
  internal static IntPtr new_melbeza_sphere_wrap() { return NativeHeap.Alloc(new SphereData()); }
  internal static IntPtr new_formbook_color_wrap() { return NativeHeap.Alloc(new ColorData()); }
  internal static IntPtr new_fandeck_color_wrap() { return NativeHeap.Alloc(new FandeckColorData()); }

  internal static IntPtr new_FormulaBookDatabase(string strDatabasePath) {
    // The result of Refused is ignored, so a null path still allocates a session whose Path is
    // null. SWIG's glue instead returns a null pointer at once, and the proxy constructor then
    // throws the pending exception.
    Refused(strDatabasePath);
    return NativeHeap.Alloc(new FormulaBookDatabaseSession { Path = strDatabasePath });
  }

  // Vectors
  internal static IntPtr new_vector() { return NativeHeap.Alloc(new VectorData()); }
  internal static int vector_size(HandleRef vector) { return Get<VectorData>(vector).Items.Count; }
  internal static IntPtr vector_getitem(HandleRef vector, int index) { return Get<VectorData>(vector).Items[index]; }
  internal static void vector_Add(HandleRef vector, HandleRef item) { Get<VectorData>(vector).Add(Get<NativeObject>(item)); }
  internal static void vector_Clear(HandleRef vector) { Get<VectorData>(vector).Release(); }
  internal static IntPtr new_vectorstr() { return NativeHeap.Alloc(new System.Collections.Generic.List<string>()); }
  internal static int vectorstr_size(HandleRef vector) { return Get<System.Collections.Generic.List<string>>(vector).Count; }
  internal static string vectorstr_getitem(HandleRef vector, int index) { return Get<System.Collections.Generic.List<string>>(vector)[index]; }

  // Fandeck database
  internal static bool CMRFandeck_CreateNewDatabase(HandleRef self, string strDBPath) {
    return !Refused(strDBPath) && NativeDatabase.Create(strDBPath, true) != null;
  }

  internal static int CMRFandeck_OpenDatabase(HandleRef self, string strDBPath) {
    if (Refused(strDBPath)) return -1;
    var session = Get<FormBookSession>(self);
    session.Open = NativeDatabase.Open(strDBPath, true);
    return session.Open != null ? 0 : -1;
  }

  internal static bool CMRFandeck_CloseDatabase(HandleRef self) {
    Get<FormBookSession>(self).Open = null;
    return true;
  }

  internal static int CMRFandeck_GetFandeckColors(HandleRef self, HandleRef results) {
    var database = Get<FormBookSession>(self).Open;
    if (database == null) return 0;
    var vector = Get<VectorData>(results);
    database.FandeckColors.ForEach(vector.Add);
    return database.FandeckColors.Count;
  }

  internal static bool CMRFandeck_AddFandeckColor(HandleRef self, HandleRef fandeckColor) {
    var database = Get<FormBookSession>(self).Open;
    if (database == null) return false;
    database.AddFandeckColor((FandeckColorData)Get<FandeckColorData>(fandeckColor).Copy());
    return true;
  }

  internal static bool CMRFandeck_AddFandeckColors(HandleRef self, HandleRef fandeckColors) {
    var items = Get<VectorData>(fandeckColors).Items;
    return items.All(item => CMRFandeck_AddFandeckColor(self, new HandleRef(null, item))) && Get<FormBookSession>(self).Open != null;
  }

  internal static string fandeck_color_wrap_getName(HandleRef self) { return Get<FandeckColorData>(self).Name; }
  internal static void fandeck_color_wrap_setName(HandleRef self, string name) { if (!Refused(name)) Get<FandeckColorData>(self).Name = name; }
  internal static string fandeck_color_wrap_getNumber(HandleRef self) { return Get<FandeckColorData>(self).Number; }
  internal static void fandeck_color_wrap_setNumber(HandleRef self, string number) { if (!Refused(number)) Get<FandeckColorData>(self).Number = number; }
  internal static int fandeck_color_wrap_getIndex(HandleRef self) { return Get<FandeckColorData>(self).Index; }
  internal static int fandeck_color_wrap_getNativeReflsGeometry(HandleRef self) { return Get<FandeckColorData>(self).NativeGeometry; }
  internal static void fandeck_color_wrap_setNativeReflsGeometry(HandleRef self, int geometry) { Get<FandeckColorData>(self).NativeGeometry = geometry; }

  internal static IntPtr fandeck_color_wrap_refls_get(HandleRef self, int geometry) {
    var color = Get<FandeckColorData>(self);
    return color.Pointer(color.Reflectances[geometry]);
  }

  // Formula book, reading
  internal static int MRFormBook_OpenDataBase(HandleRef self, string strDBPath) {
    if (Refused(strDBPath)) return -1;
    var session = Get<FormBookSession>(self);
    session.Open = NativeDatabase.Open(strDBPath, false);
    return session.Open != null ? 0 : -1;
  }

  internal static bool MRFormBook_CloseFB(HandleRef self) {
    Get<FormBookSession>(self).Open = null;
    return true;
  }

  private static NativeDatabase OpenBook(HandleRef self) { return Get<FormBookSession>(self).Open; }

  internal static int MRFormBook_GetColorsNames(HandleRef self, HandleRef results) {
    var database = OpenBook(self);
    if (database == null) return 0;
    var vector = Get<VectorData>(results);
    database.Colors.ForEach(vector.Add);
    return database.Colors.Count;
  }

  internal static int MRFormBook_GetColorsName(HandleRef self, HandleRef colorwRap, string colorName, string colorNumber) {
    if (Refused(colorName) || Refused(colorNumber)) return -1;
    var database = OpenBook(self);
    var found = database?.Colors.FirstOrDefault(c => c.Name.Equals(colorName, StringComparison.OrdinalIgnoreCase) && c.Number.Equals(colorNumber, StringComparison.OrdinalIgnoreCase));
    if (found == null) return -1;
    var target = Get<ColorData>(colorwRap);
    var copy = (ColorData)found.Copy();
    target.Release();
    target.Name = copy.Name;
    target.Number = copy.Number;
    target.Formulas = copy.Formulas;
    return 0;
  }

  internal static int MRFormBook_GetProductLines(HandleRef self, HandleRef results) {
    var database = OpenBook(self);
    if (database == null) return 0;
    var vector = Get<VectorData>(results);
    var productLines = database.ProductLines().ToList();
    productLines.ForEach(vector.Add);
    return productLines.Count;
  }

  /// <summary>Fills formulaData with the formula of the colour at colorIndex for the product; 0 when found.</summary>
  internal static int MRFormBook_GetFormula(HandleRef self, short colorIndex, HandleRef productLine, HandleRef formulaData) {
    var database = OpenBook(self);
    if (database == null || colorIndex < 0 || colorIndex >= database.Colors.Count) return -1;
    return CopyFormula(database.Colors[colorIndex].Formulas, Get<ProductLineData>(productLine), Get<FormulaData>(formulaData));
  }

  /// <summary>Fills formulaData with the first formula of the book for the product; 0 when found.</summary>
  internal static int MRFormBook_GetFormulas(HandleRef self, HandleRef productLine, HandleRef formulaData) {
    var database = OpenBook(self);
    if (database == null) return -1;
    return CopyFormula(database.Colors.SelectMany(c => c.Formulas), Get<ProductLineData>(productLine), Get<FormulaData>(formulaData));
  }

  private static int CopyFormula(System.Collections.Generic.IEnumerable<FormulaData> formulas, ProductLineData productLine, FormulaData target) {
    var found = formulas.FirstOrDefault(f => {
      var options = NativeDatabase.ProductLineOf(f.ProductLine);
      return options.ProductLine == productLine.ProductLine && options.Option2 == productLine.Option2 && options.Option3 == productLine.Option3;
    });
    if (found == null) return -1;
    var copy = (FormulaData)found.Copy();
    target.ProductLine = copy.ProductLine;
    target.Base = copy.Base;
    Array.Copy(copy.Colorant, target.Colorant, copy.Colorant.Length);
    Array.Copy(copy.Shot1, target.Shot1, copy.Shot1.Length);
    Array.Copy(copy.Shot2, target.Shot2, copy.Shot2.Length);
    Array.Copy(copy.HalfShot, target.HalfShot, copy.HalfShot.Length);
    Array.Copy(copy.QuarterShot, target.QuarterShot, copy.QuarterShot.Length);
    Array.Copy(copy.Cost, target.Cost, copy.Cost.Length);
    target.Quantity = copy.Quantity;
    target.MiscFlags = copy.MiscFlags;
    target.MessageID = copy.MessageID;
    return 0;
  }

  internal static int MRFormBook_GetCans(HandleRef self, HandleRef cans) {
    var database = OpenBook(self);
    if (database == null) return 0;
    var vector = Get<VectorData>(cans);
    database.Cans.ForEach(vector.Add);
    return database.Cans.Count;
  }

  internal static void MRFormBook_GetColorantNames(HandleRef self, HandleRef colorantNames) {
    var database = OpenBook(self);
    if (database != null) Get<System.Collections.Generic.List<string>>(colorantNames).AddRange(database.Colorants);
  }

  internal static IntPtr MRFormBook_GetFormulaBookConfig(HandleRef self) {
    var database = OpenBook(self);
    return NativeHeap.Alloc(database != null ? database.Config.Copy() : new ConfigData());
  }

  internal static string formbook_color_wrap_getName(HandleRef self) { return Get<ColorData>(self).Name; }
  internal static string formbook_color_wrap_getNumber(HandleRef self) { return Get<ColorData>(self).Number; }
  internal static int formbook_color_wrap_getFormulaCount(HandleRef self) { return Get<ColorData>(self).Formulas.Count; }
  internal static IntPtr formbook_color_wrap_getFormulaData(HandleRef self, int index) { return Get<ColorData>(self).FormulaHandle(index); }
  internal static string formulabookcan_wrap_getName(HandleRef self) { return Get<TextData>(self).Values[0]; }
  internal static string formulabookcan_wrap_getShortName(HandleRef self) { return Get<TextData>(self).Values[1]; }
  internal static float formulabookcan_wrap_getVolume(HandleRef self) { return Get<TextData>(self).Volume; }

  // Formula book, writing
  internal static bool FormulaBookDatabase_Initialize(HandleRef self) {
    var session = Get<FormulaBookDatabaseSession>(self);
    return session.Path != null && NativeDatabase.Create(session.Path, false) != null;
  }

  internal static bool FormulaBookDatabase_OpenDatabase(HandleRef self) {
    var session = Get<FormulaBookDatabaseSession>(self);
    session.Open = NativeDatabase.Open(session.Path, false);
    return session.Open != null;
  }

  internal static bool FormulaBookDatabase_CloseDatabase(HandleRef self) {
    Get<FormulaBookDatabaseSession>(self).Open = null;
    return true;
  }

  internal static bool FormulaBookDatabase_AddRecord(HandleRef self, HandleRef oUniversalRecord) {
    var database = Get<FormulaBookDatabaseSession>(self).Open;
    return database != null && database.WriteRecord(Get<UniversalRecordData>(oUniversalRecord));
  }

  // Configuration: the installed databases as the updater lists them in CD.DAT, in the database
  // folder (MrUpdate.BuildNewCdDatFile): the CBO number on the first line, then one line per
  // database, type|part number|version|name|folder relative to the ColorDesigner data folder. The
  // type is an EDatabaseType name; a line of another kind, or none at all, lists nothing.
  private static string[] CdDat() {
    var file = Path.Combine(new FileUtils().ColorDesignerDatabaseDirectory, "CD.DAT");
    return File.Exists(file) ? File.ReadAllLines(file) : new string[0];
  }

  private static void Installed(HandleRef databases, EDatabaseType kind) {
    var vector = Get<VectorData>(databases);
    foreach (var fields in CdDat().Skip(1).Select(line => line.Split('|'))) {
      EDatabaseType type;
      if (fields.Length < 5 || !Enum.TryParse(fields[0], out type) || type != kind) continue;
      var folder = fields[fields.Length - 1].Replace('\\', Path.DirectorySeparatorChar);
      vector.Add(new TextData { Values = new[] { string.Join("|", fields, 3, fields.Length - 4), Path.Combine(new FileUtils().ColorDesignerDataDirectory, folder), fields[1], fields[2] } });
    }
  }

  internal static string MRConfig_GetInstallDirectory(HandleRef self) {
    using (var key = Registry.LocalMachine.OpenSubKey(@"Software\AlraLio\MelbeZa ColorDesigner")) {
      return key?.GetValue("InstallPath") as string ?? "";
    }
  }

  internal static void MRConfig_GetInstalledFormulaBookDatabases(HandleRef self, HandleRef databases) { Installed(databases, EDatabaseType.FormulaBook); }
  internal static void MRConfig_GetInstalledFandeckDatabases(HandleRef self, HandleRef databases) { Installed(databases, EDatabaseType.Fandeck); }
  internal static void MRConfig_GetInstalledPaintDatabases(HandleRef self, HandleRef databases) { Installed(databases, EDatabaseType.ColorMatchingDB); }
  internal static void MRConfig_GetInstalledScreenSaverDatabases(HandleRef self, HandleRef databases) { Installed(databases, EDatabaseType.ScreenSaver); }
  internal static void MRConfig_GetInstalledLogoDatabases(HandleRef self, HandleRef databases) { Installed(databases, EDatabaseType.Logo); }
  internal static void MRConfig_GetInstalledPaintLineDatabases(HandleRef self, HandleRef databases) { Installed(databases, EDatabaseType.PaintLine); }
  internal static uint MRConfig_GetCBO(HandleRef self) { uint cbo; return uint.TryParse(CdDat().FirstOrDefault(), out cbo) ? cbo : 0; }
  internal static string dbwrap_get(HandleRef self, int field) { return Get<TextData>(self).Values[field]; }

  // Record wrappers
  internal static string formbook_config_wrap_getName(HandleRef self) { return Get<ConfigData>(self).Name; }
  internal static void formbook_config_wrap_setName(HandleRef self, string name) { if (!Refused(name)) Get<ConfigData>(self).Name = name; }
  internal static string formbook_config_wrap_getVersion(HandleRef self) { return Get<ConfigData>(self).Version; }
  internal static void formbook_config_wrap_setVersion(HandleRef self, string version) { if (!Refused(version)) Get<ConfigData>(self).Version = version; }
  internal static string formbook_config_wrap_getCanName(HandleRef self, int index) { return Get<ConfigData>(self).CanNames[index]; }
  internal static void formbook_config_wrap_setCanName(HandleRef self, int index, string can_name) { if (!Refused(can_name)) Get<ConfigData>(self).CanNames[index] = can_name; }
  internal static IntPtr formbook_config_wrap_ican_multiplier_get(HandleRef self) { var c = Get<ConfigData>(self); return c.Pointer(c.CanMultiplier); }
  internal static void formbook_config_wrap_ican_multiplier_set(HandleRef self, HandleRef value) { CopyInto(value, Get<ConfigData>(self).CanMultiplier); }
  internal static short formbook_config_wrap_ishot_size2_get(HandleRef self) { return Get<ConfigData>(self).ShotSize2; }
  internal static void formbook_config_wrap_ishot_size2_set(HandleRef self, short value) { Get<ConfigData>(self).ShotSize2 = value; }
  internal static short formbook_config_wrap_ihalf_shot_flag_get(HandleRef self) { return Get<ConfigData>(self).HalfShotFlag; }
  internal static void formbook_config_wrap_ihalf_shot_flag_set(HandleRef self, short value) { Get<ConfigData>(self).HalfShotFlag = value; }
  internal static short formbook_config_wrap_iquarter_shot_flag_get(HandleRef self) { return Get<ConfigData>(self).QuarterShotFlag; }
  internal static void formbook_config_wrap_iquarter_shot_flag_set(HandleRef self, short value) { Get<ConfigData>(self).QuarterShotFlag = value; }
  internal static short formbook_config_wrap_iunit_type_get(HandleRef self) { return Get<ConfigData>(self).UnitType; }
  internal static void formbook_config_wrap_iunit_type_set(HandleRef self, short value) { Get<ConfigData>(self).UnitType = value; }

  internal static string formbook_prodline_wrap_getProductLine(HandleRef self) { return Get<ProductLineData>(self).ProductLine; }
  internal static void formbook_prodline_wrap_setProductLine(HandleRef self, string name) { if (!Refused(name)) Get<ProductLineData>(self).ProductLine = name; }
  internal static string formbook_prodline_wrap_getOption2(HandleRef self) { return Get<ProductLineData>(self).Option2; }
  internal static void formbook_prodline_wrap_setOption2(HandleRef self, string value) { if (!Refused(value)) Get<ProductLineData>(self).Option2 = value; }
  internal static string formbook_prodline_wrap_getOption3(HandleRef self) { return Get<ProductLineData>(self).Option3; }
  internal static void formbook_prodline_wrap_setOption3(HandleRef self, string value) { if (!Refused(value)) Get<ProductLineData>(self).Option3 = value; }

  private static FormulaData Formula(HandleRef self) { return Get<FormulaData>(self); }
  internal static string formula_data_wrap_getProductLine(HandleRef self) { return Formula(self).ProductLine; }
  internal static void formula_data_wrap_setProductLine(HandleRef self, string name) { if (!Refused(name)) Formula(self).ProductLine = name; }
  internal static string formula_data_wrap_getBase(HandleRef self) { return Formula(self).Base; }
  internal static void formula_data_wrap_setBase(HandleRef self, string name) { if (!Refused(name)) Formula(self).Base = name; }
  internal static IntPtr formula_data_wrap_icolorant_get(HandleRef self) { return Formula(self).Pointer(Formula(self).Colorant); }
  internal static void formula_data_wrap_icolorant_set(HandleRef self, HandleRef value) { CopyInto(value, Formula(self).Colorant); }
  internal static IntPtr formula_data_wrap_ishot1_get(HandleRef self) { return Formula(self).Pointer(Formula(self).Shot1); }
  internal static void formula_data_wrap_ishot1_set(HandleRef self, HandleRef value) { CopyInto(value, Formula(self).Shot1); }
  internal static IntPtr formula_data_wrap_ishot2_get(HandleRef self) { return Formula(self).Pointer(Formula(self).Shot2); }
  internal static void formula_data_wrap_ishot2_set(HandleRef self, HandleRef value) { CopyInto(value, Formula(self).Shot2); }
  internal static IntPtr formula_data_wrap_ihalf_shot_flag_get(HandleRef self) { return Formula(self).Pointer(Formula(self).HalfShot); }
  internal static void formula_data_wrap_ihalf_shot_flag_set(HandleRef self, HandleRef value) { CopyInto(value, Formula(self).HalfShot); }
  internal static IntPtr formula_data_wrap_iquarter_shot_flag_get(HandleRef self) { return Formula(self).Pointer(Formula(self).QuarterShot); }
  internal static void formula_data_wrap_iquarter_shot_flag_set(HandleRef self, HandleRef value) { CopyInto(value, Formula(self).QuarterShot); }
  internal static IntPtr formula_data_wrap_fcost_get(HandleRef self) { return Formula(self).Pointer(Formula(self).Cost); }
  internal static void formula_data_wrap_fcost_set(HandleRef self, HandleRef value) { CopyInto(value, Formula(self).Cost); }
  internal static short formula_data_wrap_iquantity_get(HandleRef self) { return Formula(self).Quantity; }
  internal static void formula_data_wrap_iquantity_set(HandleRef self, short value) { Formula(self).Quantity = value; }
  internal static short formula_data_wrap_imisc_flags_get(HandleRef self) { return Formula(self).MiscFlags; }
  internal static void formula_data_wrap_imisc_flags_set(HandleRef self, short value) { Formula(self).MiscFlags = value; }
  internal static short formula_data_wrap_imessageID_get(HandleRef self) { return Formula(self).MessageID; }
  internal static void formula_data_wrap_imessageID_set(HandleRef self, short value) { Formula(self).MessageID = value; }

  internal static string formula_id_wrap_getName(HandleRef self) { return Get<FormulaIdData>(self).Name; }
  internal static void formula_id_wrap_setName(HandleRef self, string name) { if (!Refused(name)) Get<FormulaIdData>(self).Name = name; }
  internal static string formula_id_wrap_getNumber(HandleRef self) { return Get<FormulaIdData>(self).Number; }
  internal static void formula_id_wrap_setNumber(HandleRef self, string name) { if (!Refused(name)) Get<FormulaIdData>(self).Number = name; }
  internal static ushort formula_id_wrap_iindex_get(HandleRef self) { return Get<FormulaIdData>(self).Index; }
  internal static void formula_id_wrap_iindex_set(HandleRef self, ushort value) { Get<FormulaIdData>(self).Index = value; }

  internal static string melbeza_sphere_wrap_getFandeckCard(HandleRef self) { return Get<SphereData>(self).FandeckCard; }
  internal static void melbeza_sphere_wrap_setFandeckCard(HandleRef self, string name) { if (!Refused(name)) Get<SphereData>(self).FandeckCard = name; }
  internal static IntPtr melbeza_sphere_wrap_fsphere_in_get(HandleRef self) { var s = Get<SphereData>(self); return s.Pointer(s.SphereIn); }
  internal static void melbeza_sphere_wrap_fsphere_in_set(HandleRef self, HandleRef value) { CopyInto(value, Get<SphereData>(self).SphereIn); }
  internal static IntPtr melbeza_sphere_wrap_fsphere_ex_get(HandleRef self) { var s = Get<SphereData>(self); return s.Pointer(s.SphereEx); }
  internal static void melbeza_sphere_wrap_fsphere_ex_set(HandleRef self, HandleRef value) { CopyInto(value, Get<SphereData>(self).SphereEx); }

  // The flat formula-book record
  private static UniversalRecordData Record(HandleRef self) { return Get<UniversalRecordData>(self); }
  private static void SetText(HandleRef self, string field, string value) { if (!Refused(value)) Record(self).Fields[field] = value; }

  internal static void CUniversalRecord_ClearAll(HandleRef self) { Record(self).ClearHeader(); Record(self).ClearData(); }
  internal static void CUniversalRecord_ClearHeaderRecord(HandleRef self) { Record(self).ClearHeader(); }
  internal static void CUniversalRecord_ClearDataRecord(HandleRef self) { Record(self).ClearData(); }
  internal static void CUniversalRecord_SetFormulaBookName(HandleRef self, string value) { SetText(self, "FormulaBookName", value); }
  internal static string CUniversalRecord_GetFormulaBookName(HandleRef self) { return Record(self).Get<string>("FormulaBookName"); }
  internal static void CUniversalRecord_SetDateCreated(HandleRef self, string value) { SetText(self, "DateCreated", value); }
  internal static string CUniversalRecord_GetDateCreated(HandleRef self) { return Record(self).Get<string>("DateCreated"); }
  internal static void CUniversalRecord_SetMajorTitle(HandleRef self, string value) { SetText(self, "MajorTitle", value); }
  internal static string CUniversalRecord_GetMajorTitle(HandleRef self) { return Record(self).Get<string>("MajorTitle"); }
  internal static void CUniversalRecord_SetMajorUnit(HandleRef self, float value) { Record(self).Fields["MajorUnit"] = value; }
  internal static float CUniversalRecord_GetMajorUnit(HandleRef self) { return Record(self).Get<float>("MajorUnit"); }
  internal static void CUniversalRecord_SetMajorPrefix(HandleRef self, string value) { SetText(self, "MajorPrefix", value); }
  internal static string CUniversalRecord_GetMajorPrefix(HandleRef self) { return Record(self).Get<string>("MajorPrefix"); }
  internal static void CUniversalRecord_SetMajorSuffix(HandleRef self, string value) { SetText(self, "MajorSuffix", value); }
  internal static string CUniversalRecord_GetMajorSuffix(HandleRef self) { return Record(self).Get<string>("MajorSuffix"); }
  internal static void CUniversalRecord_SetMinorTitle(HandleRef self, string value) { SetText(self, "MinorTitle", value); }
  internal static string CUniversalRecord_GetMinorTitle(HandleRef self) { return Record(self).Get<string>("MinorTitle"); }
  internal static void CUniversalRecord_SetMinorUnit(HandleRef self, int value) { Record(self).Fields["MinorUnit"] = value; }
  internal static int CUniversalRecord_GetMinorUnit(HandleRef self) { return Record(self).Get<int>("MinorUnit"); }
  internal static void CUniversalRecord_SetMinorPrefix(HandleRef self, string value) { SetText(self, "MinorPrefix", value); }
  internal static string CUniversalRecord_GetMinorPrefix(HandleRef self) { return Record(self).Get<string>("MinorPrefix"); }
  internal static void CUniversalRecord_SetMinorSuffix(HandleRef self, string value) { SetText(self, "MinorSuffix", value); }
  internal static string CUniversalRecord_GetMinorSuffix(HandleRef self) { return Record(self).Get<string>("MinorSuffix"); }
  internal static void CUniversalRecord_SetSubMinorTitle(HandleRef self, string value) { SetText(self, "SubMinorTitle", value); }
  internal static string CUniversalRecord_GetSubMinorTitle(HandleRef self) { return Record(self).Get<string>("SubMinorTitle"); }
  internal static void CUniversalRecord_SetSubMinorUnit(HandleRef self, int value) { Record(self).Fields["SubMinorUnit"] = value; }
  internal static int CUniversalRecord_GetSubMinorUnit(HandleRef self) { return Record(self).Get<int>("SubMinorUnit"); }
  internal static void CUniversalRecord_SetSubMinorPrefix(HandleRef self, string value) { SetText(self, "SubMinorPrefix", value); }
  internal static string CUniversalRecord_GetSubMinorPrefix(HandleRef self) { return Record(self).Get<string>("SubMinorPrefix"); }
  internal static void CUniversalRecord_SetSubMinorSuffix(HandleRef self, string value) { SetText(self, "SubMinorSuffix", value); }
  internal static string CUniversalRecord_GetSubMinorSuffix(HandleRef self) { return Record(self).Get<string>("SubMinorSuffix"); }
  internal static void CUniversalRecord_SetSubSubMinorTitle(HandleRef self, string value) { SetText(self, "SubSubMinorTitle", value); }
  internal static string CUniversalRecord_GetSubSubMinorTitle(HandleRef self) { return Record(self).Get<string>("SubSubMinorTitle"); }
  internal static void CUniversalRecord_SetSubSubMinorUnit(HandleRef self, int value) { Record(self).Fields["SubSubMinorUnit"] = value; }
  internal static int CUniversalRecord_GetSubSubMinorUnit(HandleRef self) { return Record(self).Get<int>("SubSubMinorUnit"); }
  internal static void CUniversalRecord_SetSubSubMinorPrefix(HandleRef self, string value) { SetText(self, "SubSubMinorPrefix", value); }
  internal static string CUniversalRecord_GetSubSubMinorPrefix(HandleRef self) { return Record(self).Get<string>("SubSubMinorPrefix"); }
  internal static void CUniversalRecord_SetSubSubMinorSuffix(HandleRef self, string value) { SetText(self, "SubSubMinorSuffix", value); }
  internal static string CUniversalRecord_GetSubSubMinorSuffix(HandleRef self) { return Record(self).Get<string>("SubSubMinorSuffix"); }
  internal static void CUniversalRecord_SetTerminationString(HandleRef self, string value) { SetText(self, "TerminationString", value); }
  internal static string CUniversalRecord_GetTerminationString(HandleRef self) { return Record(self).Get<string>("TerminationString"); }
  internal static int CUniversalRecord_GetConfigSpare(HandleRef self) { return Record(self).Get<int>("ConfigSpare"); }
  internal static void CUniversalRecord_SetConfigSpare(HandleRef self, int value) { Record(self).Fields["ConfigSpare"] = value; }
  internal static bool CUniversalRecord_GetUsesDistinctCansizes(HandleRef self) { return Record(self).Get<bool>("UsesDistinctCansizes"); }
  internal static void CUniversalRecord_SetUsesDistinctCansizes(HandleRef self, bool value) { Record(self).Fields["UsesDistinctCansizes"] = value; }
  internal static void CUniversalRecord_SetColorName(HandleRef self, string value) { SetText(self, "ColorName", value); }
  internal static string CUniversalRecord_GetColorName(HandleRef self) { return Record(self).Get<string>("ColorName"); }
  internal static void CUniversalRecord_SetColorNumber(HandleRef self, string value) { SetText(self, "ColorNumber", value); }
  internal static string CUniversalRecord_GetColorNumber(HandleRef self) { return Record(self).Get<string>("ColorNumber"); }
  internal static void CUniversalRecord_SetUse(HandleRef self, string value) { SetText(self, "Use", value); }
  internal static string CUniversalRecord_GetUse(HandleRef self) { return Record(self).Get<string>("Use"); }
  internal static void CUniversalRecord_SetType(HandleRef self, string value) { SetText(self, "Type", value); }
  internal static string CUniversalRecord_GetType(HandleRef self) { return Record(self).Get<string>("Type"); }
  internal static void CUniversalRecord_SetSheen(HandleRef self, string value) { SetText(self, "Sheen", value); }
  internal static string CUniversalRecord_GetSheen(HandleRef self) { return Record(self).Get<string>("Sheen"); }
  internal static void CUniversalRecord_SetQuality(HandleRef self, string value) { SetText(self, "Quality", value); }
  internal static string CUniversalRecord_GetQuality(HandleRef self) { return Record(self).Get<string>("Quality"); }
  internal static void CUniversalRecord_SetCanSize(HandleRef self, int value) { Record(self).Fields["CanSize"] = value; }
  internal static int CUniversalRecord_GetCanSize(HandleRef self) { return Record(self).Get<int>("CanSize"); }
  internal static void CUniversalRecord_SetCanAvailability(HandleRef self, int iIndex, bool bValue) { Record(self).CanAvailability[iIndex] = bValue; }
  internal static bool CUniversalRecord_GetCanAvailability(HandleRef self, int iIndex) { return Record(self).CanAvailability[iIndex]; }
  internal static void CUniversalRecord_SetBaseName(HandleRef self, string value) { SetText(self, "BaseName", value); }
  internal static string CUniversalRecord_GetBaseName(HandleRef self) { return Record(self).Get<string>("BaseName"); }
  internal static void CUniversalRecord_SetColorBarcode(HandleRef self, string value) { SetText(self, "ColorBarcode", value); }
  internal static string CUniversalRecord_GetColorBarcode(HandleRef self) { return Record(self).Get<string>("ColorBarcode"); }
  internal static void CUniversalRecord_SetColorantName(HandleRef self, int iIndex, string value) { if (!Refused(value)) Record(self).ColorantNames[iIndex] = value; }
  internal static string CUniversalRecord_GetColorantName(HandleRef self, int iIndex) { return Record(self).ColorantNames[iIndex]; }
  internal static void CUniversalRecord_SetMajorQuantity(HandleRef self, int iIndex, int value) { Record(self).Quantities[0][iIndex] = value; }
  internal static void CUniversalRecord_IncrementMajorQuantity(HandleRef self, int iIndex) { Record(self).Quantities[0][iIndex]++; }
  internal static int CUniversalRecord_GetMajorQuantity(HandleRef self, int iIndex) { return Record(self).Quantities[0][iIndex]; }
  internal static void CUniversalRecord_SetMinorQuantity(HandleRef self, int iIndex, int value) { Record(self).Quantities[1][iIndex] = value; }
  internal static void CUniversalRecord_IncrementMinorQuantity(HandleRef self, int iIndex) { Record(self).Quantities[1][iIndex]++; }
  internal static int CUniversalRecord_GetMinorQuantity(HandleRef self, int iIndex) { return Record(self).Quantities[1][iIndex]; }
  internal static void CUniversalRecord_SetSubMinorQuantity(HandleRef self, int iIndex, int value) { Record(self).Quantities[2][iIndex] = value; }
  internal static void CUniversalRecord_IncrementSubMinorQuantity(HandleRef self, int iIndex) { Record(self).Quantities[2][iIndex]++; }
  internal static int CUniversalRecord_GetSubMinorQuantity(HandleRef self, int iIndex) { return Record(self).Quantities[2][iIndex]; }
  internal static void CUniversalRecord_SetSubSubMinorQuantity(HandleRef self, int iIndex, int value) { Record(self).Quantities[3][iIndex] = value; }
  internal static void CUniversalRecord_IncrementSubSubMinorQuantity(HandleRef self, int iIndex) { Record(self).Quantities[3][iIndex]++; }
  internal static int CUniversalRecord_GetSubSubMinorQuantity(HandleRef self, int iIndex) { return Record(self).Quantities[3][iIndex]; }
  /// <summary>The record's spare field is where the formula's message id is kept; both names reach it.</summary>
  internal static void CUniversalRecord_SetSpare(HandleRef self, int value) { Record(self).Fields["Spare"] = value; }
  internal static int CUniversalRecord_GetSpare(HandleRef self) { return Record(self).Get<int>("Spare"); }
  internal static void CUniversalRecord_SetMessageID(HandleRef self, int value) { Record(self).Fields["Spare"] = value; }
  internal static int CUniversalRecord_GetMessageID(HandleRef self) { return Record(self).Get<int>("Spare"); }
  internal static void CUniversalRecord_SetMiscFlag(HandleRef self, int value) { Record(self).Fields["MiscFlag"] = value; }
  internal static int CUniversalRecord_GetMiscFlag(HandleRef self) { return Record(self).Get<int>("MiscFlag"); }
}

}
