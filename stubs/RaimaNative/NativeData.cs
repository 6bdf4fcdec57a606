// Stand-in for the native formula-book and fandeck library behind the SWIG wrapper: the managed
// objects that its handles point to, and the databases it keeps. A database is its folder: the
// library keeps its content in one file there, formdata.dat (the data file the program looks for
// beside formbook.dbd), written as the database changes and read by every open, so what one process
// creates or adds, any later process reads back; a folder without it opens as not found.
// formdata.dat is the stand-in's own plain format: UTF-8 text, one line per item, the fields of a
// line separated by tabs (a backslash, tab, carriage return or line break inside a field is written
// \\, \t, \r, \n). The first line names the kind and never changes:
//   RaimaNative fandeck 1         a fandeck; each further line is one colour, in the order added:
//     C, name, number, native geometry (number), then 48 reflectances (fractions, invariant culture):
//     16 at 0/45, 16 sphere X-Rite, 16 sphere Colorgen
//   RaimaNative formula book 1    a formula book; each further line is one record as it was added
//     (CUniversalRecord, one formula of one colour in one product):
//     R, colour name, colour number, use, sheen, quality, base, can index, misc flags, message id,
//     formula book name, then per colorant slot in order (trailing empty slots left out): colorant
//     name, major, minor, sub-minor, sub-sub-minor quantity
namespace RaimaNet {

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

/// <summary>The handles the proxies hold: a number per live object.</summary>
internal static class NativeHeap {
  private static readonly Dictionary<long, object> Objects = new Dictionary<long, object>();
  private static long _next;

  internal static IntPtr Alloc(object value) {
    lock (Objects) {
      Objects[++_next] = value;
      return new IntPtr(_next);
    }
  }

  internal static T Get<T>(HandleRef handle) where T : class {
    return Get<T>(handle.Handle);
  }

  internal static T Get<T>(IntPtr handle) where T : class {
    lock (Objects) {
      object value;
      if (!Objects.TryGetValue(handle.ToInt64(), out value)) {
        throw new NullReferenceException("Invalid native handle " + handle);
      }
      return (T)value;
    }
  }

  internal static void Free(IntPtr handle) {
    object value;
    lock (Objects) {
      if (!Objects.TryGetValue(handle.ToInt64(), out value)) return;
      Objects.Remove(handle.ToInt64());
    }
    var owner = value as NativeObject;
    if (owner != null) owner.Release();
  }
}

/// <summary>An object whose array members are handed out as pointers.</summary>
internal abstract class NativeObject {
  private readonly Dictionary<Array, IntPtr> _pointers = new Dictionary<Array, IntPtr>();

  internal IntPtr Pointer(Array array) {
    IntPtr pointer;
    if (!_pointers.TryGetValue(array, out pointer)) {
      pointer = NativeHeap.Alloc(array);
      _pointers[array] = pointer;
    }
    return pointer;
  }

  internal virtual void Release() {
    foreach (var pointer in _pointers.Values) NativeHeap.Free(pointer);
    _pointers.Clear();
  }

  /// <summary>The deep copy a vector keeps when an item is added or read out of a database.</summary>
  internal abstract NativeObject Copy();

  protected static T[] Copy<T>(T[] array) { return (T[])array.Clone(); }
}

internal class FormulaData : NativeObject {
  internal string ProductLine = "";
  internal string Base = "";
  internal short[] Colorant = Enumerable.Repeat((short)-1, RaimaNetPINVOKE.MaxColorantsValue).ToArray();
  internal short[] Shot1 = new short[RaimaNetPINVOKE.MaxColorantsValue];
  internal short[] Shot2 = new short[RaimaNetPINVOKE.MaxColorantsValue];
  internal short[] HalfShot = new short[RaimaNetPINVOKE.MaxColorantsValue];
  internal short[] QuarterShot = new short[RaimaNetPINVOKE.MaxColorantsValue];
  internal float[] Cost = new float[3];
  internal short Quantity;
  internal short MiscFlags;
  internal short MessageID;

  internal override NativeObject Copy() {
    return new FormulaData { ProductLine = ProductLine, Base = Base, Colorant = Copy(Colorant), Shot1 = Copy(Shot1), Shot2 = Copy(Shot2),
      HalfShot = Copy(HalfShot), QuarterShot = Copy(QuarterShot), Cost = Copy(Cost), Quantity = Quantity, MiscFlags = MiscFlags, MessageID = MessageID };
  }
}

internal class ColorData : NativeObject {
  internal string Name = "";
  internal string Number = "";
  internal List<FormulaData> Formulas = new List<FormulaData>();
  private readonly List<IntPtr> _formulaHandles = new List<IntPtr>();

  internal IntPtr FormulaHandle(int index) {
    while (_formulaHandles.Count <= index) _formulaHandles.Add(NativeHeap.Alloc(Formulas[_formulaHandles.Count]));
    return _formulaHandles[index];
  }

  internal override void Release() {
    base.Release();
    foreach (var handle in _formulaHandles) NativeHeap.Free(handle);
    _formulaHandles.Clear();
  }

  internal override NativeObject Copy() {
    return new ColorData { Name = Name, Number = Number, Formulas = Formulas.Select(f => (FormulaData)f.Copy()).ToList() };
  }
}

internal class FandeckColorData : NativeObject {
  internal string Name = "";
  internal string Number = "";
  internal int Index;
  internal int NativeGeometry;
  internal float[][] Reflectances = { new float[16], new float[16], new float[16] };

  internal override NativeObject Copy() {
    return new FandeckColorData { Name = Name, Number = Number, Index = Index, NativeGeometry = NativeGeometry, Reflectances = Reflectances.Select(Copy).ToArray() };
  }
}

internal class ProductLineData : NativeObject {
  internal string ProductLine = "";
  internal string Option2 = "";
  internal string Option3 = "";

  internal override NativeObject Copy() {
    return new ProductLineData { ProductLine = ProductLine, Option2 = Option2, Option3 = Option3 };
  }
}

internal class ConfigData : NativeObject {
  internal string Name = "";
  internal string Version = "";
  internal string[] CanNames = Enumerable.Repeat("", RaimaNetPINVOKE.MaxCanSizesValue).ToArray();
  internal short[] CanMultiplier = new short[RaimaNetPINVOKE.MaxCanSizesValue];
  internal short ShotSize2;
  internal short HalfShotFlag;
  internal short QuarterShotFlag;
  internal short UnitType;

  internal override NativeObject Copy() {
    return new ConfigData { Name = Name, Version = Version, CanNames = Copy(CanNames), CanMultiplier = Copy(CanMultiplier),
      ShotSize2 = ShotSize2, HalfShotFlag = HalfShotFlag, QuarterShotFlag = QuarterShotFlag, UnitType = UnitType };
  }
}

internal class FormulaIdData : NativeObject {
  internal string Name = "";
  internal string Number = "";
  internal ushort Index;

  internal override NativeObject Copy() { return new FormulaIdData { Name = Name, Number = Number, Index = Index }; }
}

internal class SphereData : NativeObject {
  internal string FandeckCard = "";
  internal float[] SphereIn = new float[16];
  internal float[] SphereEx = new float[16];

  internal override NativeObject Copy() { return new SphereData { FandeckCard = FandeckCard, SphereIn = Copy(SphereIn), SphereEx = Copy(SphereEx) }; }
}

/// <summary>An installed database (name, path, part, version) or a can (name, short name, volume).</summary>
internal class TextData : NativeObject {
  internal string[] Values;
  internal float Volume;

  internal override NativeObject Copy() { return new TextData { Values = Copy(Values), Volume = Volume }; }
}

/// <summary>The flat record a formula book is written with: one colour, one product, one formula.</summary>
internal class UniversalRecordData : NativeObject {
  internal static readonly string[] HeaderFields = { "FormulaBookName", "DateCreated", "MajorTitle", "MajorUnit", "MajorPrefix", "MajorSuffix",
    "MinorTitle", "MinorUnit", "MinorPrefix", "MinorSuffix", "SubMinorTitle", "SubMinorUnit", "SubMinorPrefix", "SubMinorSuffix",
    "SubSubMinorTitle", "SubSubMinorUnit", "SubSubMinorPrefix", "SubSubMinorSuffix", "TerminationString", "ConfigSpare", "UsesDistinctCansizes" };

  internal readonly Dictionary<string, object> Fields = new Dictionary<string, object>();
  internal string[] ColorantNames = Enumerable.Repeat("", RaimaNetPINVOKE.MaxColorantsValue).ToArray();
  /// <summary>Major, minor, sub-minor and sub-sub-minor quantity per colorant slot.</summary>
  internal int[][] Quantities = { new int[RaimaNetPINVOKE.MaxColorantsValue], new int[RaimaNetPINVOKE.MaxColorantsValue], new int[RaimaNetPINVOKE.MaxColorantsValue], new int[RaimaNetPINVOKE.MaxColorantsValue] };
  internal bool[] CanAvailability = new bool[RaimaNetPINVOKE.MaxCanSizesValue];

  internal T Get<T>(string field) {
    object value;
    return Fields.TryGetValue(field, out value) ? (T)value : (typeof(T) == typeof(string) ? (T)(object)"" : default(T));
  }

  internal void ClearHeader() {
    foreach (var field in HeaderFields) Fields.Remove(field);
  }

  internal void ClearData() {
    foreach (var field in Fields.Keys.Except(HeaderFields).ToList()) Fields.Remove(field);
    ColorantNames = Enumerable.Repeat("", ColorantNames.Length).ToArray();
    foreach (var quantities in Quantities) Array.Clear(quantities, 0, quantities.Length);
    Array.Clear(CanAvailability, 0, CanAvailability.Length);
  }

  internal override NativeObject Copy() { throw new NotSupportedException("Records are not copied"); }
}

internal class VectorData : NativeObject {
  internal readonly List<IntPtr> Items = new List<IntPtr>();

  internal void Add(NativeObject item) { Items.Add(NativeHeap.Alloc(item.Copy())); }

  internal override void Release() {
    base.Release();
    foreach (var item in Items) NativeHeap.Free(item);
    Items.Clear();
  }

  internal override NativeObject Copy() { throw new NotSupportedException("Vectors are not copied"); }
}

/// <summary>A database folder: a fandeck or a formula book, as its formdata.dat holds it.</summary>
internal class NativeDatabase {
  internal const string DataFileName = "formdata.dat";
  private const string FandeckKind = "RaimaNative fandeck 1";
  private const string FormulaBookKind = "RaimaNative formula book 1";

  internal readonly string Path;
  internal readonly bool IsFandeck;
  internal readonly List<FandeckColorData> FandeckColors = new List<FandeckColorData>();
  internal readonly List<ColorData> Colors = new List<ColorData>();
  internal readonly List<string> Colorants = new List<string>();
  internal readonly List<TextData> Cans = new List<TextData>();
  internal readonly ConfigData Config = new ConfigData();

  private NativeDatabase(string path, bool isFandeck) {
    Path = path;
    IsFandeck = isFandeck;
  }

  private string DataFile { get { return System.IO.Path.Combine(Path, DataFileName); } }

  /// <summary>Starts an empty database in an existing folder, replacing one kept there.</summary>
  internal static NativeDatabase Create(string path, bool isFandeck) {
    if (string.IsNullOrEmpty(path) || !Directory.Exists(path)) return null;
    var database = new NativeDatabase(path, isFandeck);
    File.WriteAllText(database.DataFile, (isFandeck ? FandeckKind : FormulaBookKind) + "\n");
    return database;
  }

  /// <summary>The database of the folder as its file holds it; null when the folder holds none of this kind.</summary>
  internal static NativeDatabase Open(string path, bool isFandeck) {
    if (string.IsNullOrEmpty(path)) return null;
    var database = new NativeDatabase(path, isFandeck);
    if (!File.Exists(database.DataFile)) return null;
    var lines = File.ReadAllLines(database.DataFile);
    if (lines.Length == 0 || lines[0] != (isFandeck ? FandeckKind : FormulaBookKind)) return null;
    foreach (var fields in lines.Skip(1).Where(line => line != "").Select(Split)) {
      if (isFandeck && fields[0] == "C") database.FandeckColors.Add(ReadColor(fields, database.FandeckColors.Count));
      else if (!isFandeck && fields[0] == "R") database.AddRecord(ReadRecord(fields));
    }
    return database;
  }

  /// <summary>Adds a fandeck colour, numbered after the others, and writes it to the file.</summary>
  internal void AddFandeckColor(FandeckColorData color) {
    color.Index = FandeckColors.Count;
    FandeckColors.Add(color);
    Append(new[] { "C", color.Name, color.Number, color.NativeGeometry.ToString(CultureInfo.InvariantCulture) }
      .Concat(color.Reflectances.SelectMany(r => r).Select(r => r.ToString("R", CultureInfo.InvariantCulture))));
  }

  private static FandeckColorData ReadColor(string[] fields, int index) {
    var values = fields.Skip(4).Select(f => float.Parse(f, CultureInfo.InvariantCulture)).ToArray();
    return new FandeckColorData { Name = fields[1], Number = fields[2], Index = index, NativeGeometry = int.Parse(fields[3], CultureInfo.InvariantCulture),
      Reflectances = Enumerable.Range(0, 3).Select(g => values.Skip(16 * g).Take(16).ToArray()).ToArray() };
  }

  private static readonly string[] RecordTexts = { "ColorName", "ColorNumber", "Use", "Sheen", "Quality", "BaseName" };
  private static readonly string[] RecordNumbers = { "CanSize", "MiscFlag", "Spare" };

  /// <summary>Files one record (see AddRecord) and writes it to the file.</summary>
  internal bool WriteRecord(UniversalRecordData record) {
    if (!AddRecord(record)) return false;
    var slots = record.ColorantNames.Select((name, i) => new[] { name }.Concat(record.Quantities.Select(q => q[i].ToString(CultureInfo.InvariantCulture)))).ToList();
    while (slots.Count > 0 && string.IsNullOrEmpty(record.ColorantNames[slots.Count - 1])) slots.RemoveAt(slots.Count - 1);
    Append(new[] { "R" }.Concat(RecordTexts.Select(record.Get<string>)).Concat(RecordNumbers.Select(f => record.Get<int>(f).ToString(CultureInfo.InvariantCulture)))
      .Concat(new[] { record.Get<string>("FormulaBookName") }).Concat(slots.SelectMany(slot => slot)));
    return true;
  }

  private static UniversalRecordData ReadRecord(string[] fields) {
    var record = new UniversalRecordData();
    for (int i = 0; i < RecordTexts.Length; ++i) record.Fields[RecordTexts[i]] = fields[1 + i];
    for (int i = 0; i < RecordNumbers.Length; ++i) record.Fields[RecordNumbers[i]] = int.Parse(fields[7 + i], CultureInfo.InvariantCulture);
    if (fields[10] != "") record.Fields["FormulaBookName"] = fields[10];
    for (int slot = 0, at = 11; at + 4 < fields.Length; ++slot, at += 5) {
      record.ColorantNames[slot] = fields[at];
      for (int q = 0; q < 4; ++q) record.Quantities[q][slot] = int.Parse(fields[at + 1 + q], CultureInfo.InvariantCulture);
    }
    return record;
  }

  private void Append(IEnumerable<string> fields) {
    File.AppendAllText(DataFile, string.Join("\t", fields.Select(f => (f ?? "").Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\r", "\\r").Replace("\n", "\\n"))) + "\n");
  }

  private static string[] Split(string line) {
    return line.Split('\t').Select(field => Regex.Replace(field, @"\\(.)", m => m.Groups[1].Value == "t" ? "\t" : m.Groups[1].Value == "r" ? "\r" : m.Groups[1].Value == "n" ? "\n" : m.Groups[1].Value)).ToArray();
  }

  /// <summary>Files one record: the colour is found or added, the record's product becomes a formula.</summary>
  internal bool AddRecord(UniversalRecordData record) {
    var name = record.Get<string>("ColorName");
    var number = record.Get<string>("ColorNumber");
    if (name == "" && number == "") return false;

    var color = Colors.FirstOrDefault(c => c.Name == name && c.Number == number);
    if (color == null) {
      color = new ColorData { Name = name, Number = number };
      Colors.Add(color);
    }

    var formula = new FormulaData {
      ProductLine = ProductLine(record.Get<string>("Use"), record.Get<string>("Sheen"), record.Get<string>("Quality")),
      Base = record.Get<string>("BaseName"),
      Quantity = (short)record.Get<int>("CanSize"),
      MiscFlags = (short)record.Get<int>("MiscFlag"),
      MessageID = (short)record.Get<int>("Spare")
    };
    for (int i = 0; i < record.ColorantNames.Length; ++i) {
      if (string.IsNullOrEmpty(record.ColorantNames[i])) continue;
      if (!Colorants.Contains(record.ColorantNames[i])) Colorants.Add(record.ColorantNames[i]);
      formula.Colorant[i] = (short)Colorants.IndexOf(record.ColorantNames[i]);
      formula.Shot1[i] = (short)record.Quantities[0][i];
      formula.Shot2[i] = (short)record.Quantities[1][i];
      formula.HalfShot[i] = (short)record.Quantities[2][i];
      formula.QuarterShot[i] = (short)record.Quantities[3][i];
    }
    color.Formulas.Add(formula);

    if (record.Fields.ContainsKey("FormulaBookName")) Config.Name = record.Get<string>("FormulaBookName");
    return true;
  }

  /// <summary>The product options of a formula, written as "#option1$option2%option3".</summary>
  private static string ProductLine(string use, string sheen, string quality) {
    var productLine = "#" + use;
    if (sheen != "") productLine += "$" + sheen;
    if (sheen != "" && quality != "") productLine += "%" + quality;
    return productLine;
  }

  internal IEnumerable<ProductLineData> ProductLines() {
    return Colors.SelectMany(c => c.Formulas).Select(f => f.ProductLine).Distinct().Select(ProductLineOf);
  }

  internal static ProductLineData ProductLineOf(string productLine) {
    return new ProductLineData { ProductLine = Option(productLine, '#', '$'), Option2 = Option(productLine, '$', '%'), Option3 = Option(productLine, '%', '\0') };
  }

  private static string Option(string productLine, char start, char end) {
    var from = productLine.IndexOf(start);
    if (from < 0) return "";
    var to = end == '\0' ? -1 : productLine.IndexOf(end, from + 1);
    return to < 0 ? productLine.Substring(from + 1) : productLine.Substring(from + 1, to - from - 1);
  }
}

internal class FormBookSession { internal NativeDatabase Open; }

internal class FormulaBookDatabaseSession { internal string Path; internal NativeDatabase Open; }

}
